/*
 * Implements Windows Installer custom actions as static methods that read session properties such
 * as APPDIR, PREV_VER_DIR and CHANNEL_NAME and then act on files, generated batch scripts, child
 * processes or the registry. Each action returns ActionResult.Success, including after a caught
 * IOException, so these steps report problems only through the session log. Session properties
 * carry state between actions: CustomPrepTasks stores USER_LANGUAGE, which
 * RestoreRegistryData_Uninstall later writes to the current user's settings. QuotesExport moves a
 * dbconv folder into APPDIR, and QuotesImport checks for that folder and processes it. Several
 * actions write a batch file next to a helper program, run it through launchProcess, which blocks
 * until the process exits, and then delete the batch file.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics;

namespace WIX_LifeView
{
    /// <summary>
    /// Holds only static members and no fields, so each action works from the session it is given
    /// and the files already on disk.
    /// </summary>
    public class CustomActions
    {
        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('QuotesExport', 1, 'WIX_LifeView.dll', 'QuotesExport');
        [CustomAction]
        public static ActionResult QuotesExport(Session session)
        {
            // Carries quotes data from the previous install into the new one in several steps. The
            // old Quotes.mdb is copied into APPDIR under a versioned name, and the new install's
            // export program is copied into the previous directory. That program is run there
            // through a generated batch file, and the resulting dbconv folder is moved into APPDIR
            // before the temporary program and batch file are removed.
            session.Log("Begin QuotesExport");

            try
            {
                string sPREV_VER_DIR = session["PREV_VER_DIR"];       //ex) C:\Program Files\zaltara\LifeView ZALTANEX\
                
                string sAPPDIR = session["APPDIR"];                   //ex) C:\Program Files\zaltara\LifeView ZALTANEX\

                // If either directory is missing there is nothing to carry over, so the action
                // ends with success and changes nothing.
                if (!Directory.Exists(sPREV_VER_DIR))
                    return ActionResult.Success;

                if (!Directory.Exists(sAPPDIR))
                    return ActionResult.Success;

                string sChannel_Name = session["CHANNEL_NAME"];       //ex) "ZALTANEX"

                string sPREV_MAJOR_VER_SUFFIX = session["PREV_MAJOR_VER_SUFFIX"];       //ex) "63"

                string sExeBaseName = "dbconv";
                // Only ZALTANEX adds a channel part to the export names. Example: suffix "63" and
                // ZALTANEX give Quotes63ZALTANEX.mdb and dbExport63ZALTANEX.exe, and other
                // channels give Quotes63.mdb and dbExport63.exe.
                string sChannelBaseName = (sChannel_Name == "ZALTANEX") ? sChannel_Name : "";
                string sBaseName = "Quotes.mdb";
                string sNewMDBBaseName = "Quotes" + sPREV_MAJOR_VER_SUFFIX + sChannelBaseName + ".mdb";

                // Path.Combine is used for the copies, but later paths are built by plain
                // concatenation, which relies on PREV_VER_DIR and APPDIR ending with a backslash,
                // as in the examples above.
                string sSrcFileFullName = Path.Combine(sPREV_VER_DIR,  sBaseName);
                string sDestFileFullName = Path.Combine(sAPPDIR, sNewMDBBaseName);

                // Overwrite is true, so a copy left by an earlier run is replaced. A missing
                // source raises FileNotFoundException, which is an IOException, so the catch below
                // logs it and returns success.
                File.Copy(sSrcFileFullName, sDestFileFullName, true);


                string sExeName = "dbExport" + sPREV_MAJOR_VER_SUFFIX + sChannelBaseName + ".exe";

                // The export program is taken from APPDIR, the new install, and copied beside the
                // old files so that the batch file can run it from the previous directory.
                string sOriginalExeFullName = Path.Combine(sAPPDIR, sExeName);

                string sTempExeFullName = Path.Combine(sPREV_VER_DIR, sExeName);

                File.Copy(sOriginalExeFullName, sTempExeFullName, true);


                // The export transfer digit is 1 only for the first named channel. Every other
                // channel value, including the second named channel, exports with 0.
                string sTransferTypeIsProductAndQuotation = "0";

                if (sChannel_Name == "ZALTANEX")
                    sTransferTypeIsProductAndQuotation = "1";

                string sLanguage = session["ProductLanguage"];
                string sEngLangCode = "1033";

                // Example: ZALTANEX in English gives "E 1 dbconv 0", and any other channel gives
                // "E 0 dbconv 0".
                string sCommand = "E " + sTransferTypeIsProductAndQuotation + " " + sExeBaseName + " 0";

                // Any ProductLanguage other than 1033 switches to the F form. Replace(char) is
                // case-sensitive and the rest of the command has no uppercase E, so only the
                // leading letter changes: French gives "F 0 dbconv 0".
                if (sLanguage != sEngLangCode)
                {
                    sCommand = sCommand.Replace('E', 'F');
                }


                string sBatFileBaseName = "dbExport.bat";
                string sExportBatFullName = sPREV_VER_DIR + sBatFileBaseName;


                // %~dp0 expands to the drive and folder of the batch file itself, and /d lets cd
                // switch drives. As a result, the program name on the next line resolves inside
                // PREV_VER_DIR whatever the installer's own working directory is.
                string sBatCmd = "cd /d \"%~dp0\"";
                sBatCmd += Environment.NewLine;
                sBatCmd += sExeName + " " + sCommand;


                File.WriteAllText(sExportBatFullName, sBatCmd);

                // launchProcess waits until the batch file and the program it starts have exited,
                // so the export has finished before its output folder is moved below.
                launchProcess(sExportBatFullName, "");


                string sSrcExportDBDir = sPREV_VER_DIR + sExeBaseName + "\\";
                string sDestExportDBDir = sAPPDIR + sExeBaseName;


                // Directory.Move throws when the destination already exists, so a dbconv folder
                // from an earlier run is deleted from APPDIR, with its contents, first.
                if (Directory.Exists(sDestExportDBDir))
                {
                    Directory.Delete(sDestExportDBDir, true);
                }


                // The source path ends with a backslash and the destination does not. The result
                // is APPDIR followed by dbconv, the exact string QuotesImport tests for.
                Directory.Move(sSrcExportDBDir, sDestExportDBDir);


                // These deletions run only when every earlier step succeeded. If any step throws,
                // the copied program and the batch file remain in the previous directory.
                DeleteFile(sTempExeFullName);
                DeleteFile(sExportBatFullName);


            }
            catch (System.IO.IOException E)
            {
                // Only IOException and its subclasses are caught here. An I/O failure during the
                // export is logged and does not stop the installation.
                session.Log("LifeView Quotes Export Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }

        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('QuotesImport', 1, 'WIX_LifeView.dll', 'QuotesImport');
        [CustomAction]
        public static ActionResult QuotesImport(Session session)
        {
            // Runs the current version's import program in APPDIR against the dbconv folder that
            // QuotesExport moved there. Without that folder there is nothing to import, and the
            // action ends at once with success.
            session.Log("Begin QuotesImport");

            try
            {
                string sExeVerSuffix = session["CURR_MAJOR_VER_SUFFIX"];       //ex) "63"
                string sExeBaseName = "dbconv";


                string sAppDataDir = session["APPDIR"];


                // This is APPDIR plus "dbconv" with no trailing backslash, the same string
                // QuotesExport used as its move destination.
                string sAppDataDBName = sAppDataDir + sExeBaseName;


                if (!Directory.Exists(sAppDataDBName))
                    return ActionResult.Success;


                string sChannel_Name = session["CHANNEL_NAME"];       //ex) "ZALTANEX"


                // Unlike the export names, both named channels append their channel name here.
                // Example: suffix "63" with the default channel gives dbImport63.exe.
                string sChannelBaseName = (sChannel_Name == "ZALTANEX" || sChannel_Name == "GW") ? sChannel_Name : "";

                string sExeName = "dbImport" + sExeVerSuffix + sChannelBaseName + ".exe";

                string sLanguage = session["ProductLanguage"];


                string sEngLangCode = "1033";

                string sTransferTypeIsProductAndQuotation = "0";

                // The transfer type is 0 for default channels, 1 for ZALTANEX and 2 for GW.
                if (sChannel_Name == "ZALTANEX")
                    sTransferTypeIsProductAndQuotation = "1";
                else if (sChannel_Name == "GW")
                    sTransferTypeIsProductAndQuotation = "2";

                // The command has the same layout as the export command, but the transfer digit
                // can also be 2. For the second named channel in English, the line is "E 2 dbconv
                // 0".
                string sCommand = "E " + sTransferTypeIsProductAndQuotation + " " + sExeBaseName + " 0";

                if (sLanguage != sEngLangCode)
                {
                    sCommand = sCommand.Replace('E', 'F');
                }


                string sBatFileBaseName = "dbImport.bat";
                // The batch file is written into APPDIR, so %~dp0 sets the working directory to
                // the folder that holds both the import program and dbconv.
                string sImportBatFullName = sAppDataDir + sBatFileBaseName;


                string sImportCmd = "cd /d \"%~dp0\"";
                sImportCmd += Environment.NewLine;
                sImportCmd += sExeName + " " + sCommand;


                File.WriteAllText(sImportBatFullName, sImportCmd);


                launchProcess(sImportBatFullName, "");


                // The batch file is removed only after launchProcess returns, which is after the
                // import process has exited.
                DeleteFile(sImportBatFullName);
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Quotes Import Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('LifeViewIsRunningCheck', 1, 'WIX_LifeView.dll', 'LifeViewIsRunningCheck');
        ///Checks if application is running
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
        [CustomAction]
        public static ActionResult LifeViewIsRunningCheck(Session session)
        {
            // Scans all running processes for the executable named in sLifeViewProcessName. When a
            // running copy of the matching channel has a version equal to PREV_MAJOR_VERSION, the
            // action sets EXIT_INSTALLATION to "IDYes"; the first such match ends the scan.
            session.Log("Begin LifeViewIsRunningCheck");

            string sChannel_Name = session["CHANNEL_NAME"];				        //ex) "ZALTANEX"
            string sPrevVersion = session["PREV_MAJOR_VERSION"];                //ex) "4.9.19.4"

            string sLifeViewProcessName = "LifeView.exe";

			Process[] plist = Process.GetProcesses();

			for (int i = 0; i < plist.Length; i++)
			{
                // ProcessName has no extension, so ".exe" is appended before the case-sensitive
                // comparison.
                if ((plist[i].ProcessName + ".exe") == sLifeViewProcessName)
                {
                    // MainModule gives the running image, and FileVersion is its version resource
                    // string, which is then split on commas.
                    string sFileVersion = plist[i].MainModule.FileVersionInfo.FileVersion;  //ex) "4.8.17,8"

                    string[] vertList = sFileVersion.Split(',');

                    string sVersionCheck = "";
                    int nConvVersionDigit = 0;
                    int nCount = 0;

                    // Keeps the first two fields joined by a dot and records the trimmed length of
                    // the fourth field. Example: "4, 9, 19, 104" gives sVersionCheck "4.9" and
                    // nConvVersionDigit 3.
                    foreach (string version in vertList)
                    {
                        if (nCount < 2)
                            sVersionCheck += version.Trim();

                        nCount++;

                        if (nCount == 1)
                            sVersionCheck += ".";

                        if (nCount == 4)
                            nConvVersionDigit = version.Trim().Length;
                    }

                    // ZALTANEX builds are recognised by a fourth field of at least 3 characters,
                    // and the other channels by one that is not exactly 3. A running copy of the
                    // other channel's build is skipped. A version with fewer than four fields
                    // leaves the length at 0.
                    if (sChannel_Name == "ZALTANEX")
                    {
                        if (nConvVersionDigit < 3)
                            continue;
                    }
                    else
                    {
                        if (nConvVersionDigit == 3)
                            continue;
                    }

                    // The comparison ignores case, and only a match of the whole string gives
                    // zero.
                    int nCheck = string.Compare(sPrevVersion, sVersionCheck, true);

                    if (nCheck == 0)
                    {
                        // The flag is raised here only. When no process matches, the action leaves
                        // EXIT_INSTALLATION as it was.
                        session["EXIT_INSTALLATION"] = "IDYes";
                        return ActionResult.Success;
                    }
                }
			}

            return ActionResult.Success;
        }


        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('UninstallPreviousVersion', 1, 'WIX_LifeView.dll', 'UninstallPreviousVersion');
		[CustomAction]
		public static ActionResult UninstallPreviousVersion(Session session)
		{
			// Removes an older install that was not made by Windows Installer, by running its
			// Unwise.exe silently against that install's log. Installs recorded as Windows
			// Installer ones are left alone.
			session.Log("Begin UninstallPreviousVersion");

			try
			{
                string sPREV_VER_DIR = session["PREV_VER_DIR"];    //ex. C:\Program Files\zaltara\LifeView 4.8.7 ZALTANEX\
                string sPrevInstallIsWI = session["PREV_INSTALL_IS_WI"];

                //Prev Version path is not exist that we don't need to do 
                if (!Directory.Exists(sPREV_VER_DIR))
                    return ActionResult.Success;

                string sUnwise_exe = "";
                string sParam = "";

                // Only the exact value "Yes" skips the uninstaller; any other value runs it.
                if (sPrevInstallIsWI == "Yes")
                {
                    return ActionResult.Success;
                }
                else
                {
                    sUnwise_exe = sPREV_VER_DIR + "Unwise.exe";
                    string sInstallLogFullPath = sPREV_VER_DIR + "Install.log";
                    // Example: PREV_VER_DIR "C:\Old\" gives the program C:\Old\Unwise.exe with the
                    // arguments "/s C:\Old\Install.log".
                    sParam = "/s " + sInstallLogFullPath;
                }
			
				// launchProcess blocks until the uninstaller exits, so the action returns only
				// after it has finished.
				launchProcess(sUnwise_exe,sParam);					
			}					
            catch (System.IO.IOException E)
			{
				session.Log("Uninstall Previous Version Action Error: " + E.Message);
				return ActionResult.Success;
			}

            return ActionResult.Success;
		}


        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('SetApplicationRegistryPermission', 1, 'WIX_LifeView.dll', 'SetApplicationRegistryPermission');
        [CustomAction]
        public static ActionResult SetApplicationRegistryPermission(Session session)
        {
            // Runs SetRegistryPermission.bat from APPDIR and waits for it to exit. The action
            // first checks only that APPDIR exists.
            session.Log("Begin SetApplicationRegistryPermission");

            try
            {
                string sAppDataDir = session["APPDIR"];

                if (!Directory.Exists(sAppDataDir))
                    return ActionResult.Success;
				
                string sBaseName = "SetRegistryPermission.bat";
                // Concatenation relies on APPDIR ending with a backslash.
                string sFullPath = sAppDataDir + sBaseName;
				
				launchProcess(sFullPath, "");
            }
            catch (System.IO.IOException E)
            {
                session.Log("SetAppRegistryPermission Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('RegisterDotNetAssemblies', 1, 'WIX_LifeView.dll', 'RegisterDotNetAssemblies');
        [CustomAction]
        public static ActionResult RegisterDotNetAssemblies(Session session)
        {
            // Runs RegDotNetAssemblies.bat from APPDIR, but only when both that batch file and a
            // RegAsm.exe copy are present there. If either is missing, the action ends with
            // success and makes no change.
            session.Log("Begin RegisterDotNetAssemblies");

            try
            {
                string sAppDir = session["APPDIR"];

                string sExe = "RegAsm.exe";
                string sFullName = sAppDir + sExe;

                if (!File.Exists(sFullName))
                {
                    return ActionResult.Success;
                }


                // sFullName is reused for the batch file path; the RegAsm.exe check above only
                // tests that the file is present.
                string sAssemblyBat = "RegDotNetAssemblies.bat";
                sFullName = sAppDir + sAssemblyBat;

                if (!File.Exists(sFullName))
                {
                    return ActionResult.Success;
                }

                
                launchProcess(sFullName, "");
            }
            catch (System.IO.IOException E)
            {
                session.Log("RegisterDotNetAssemblies Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('UnregisterDotNetAssemblies', 1, 'WIX_LifeView.dll', 'UnregisterDotNetAssemblies');
        [CustomAction]
        public static ActionResult UnregisterDotNetAssemblies(Session session)
        {
            // Writes a three-line batch file into APPDIR that unregisters two assemblies with
            // RegAsm, runs it, and deletes it afterwards.
            session.Log("Begin UnRegisterDotNetAssemblies");

            try
            {
                string sAppDir = session["APPDIR"];

                string sAssemblyBat = "UnregDotNetAssemblies.bat";
                string sFullName = sAppDir + sAssemblyBat;

                // Nothing touches the disk until APPDIR is known to exist.
                if (!Directory.Exists(sAppDir))
                    return ActionResult.Success;

                // The batch file changes into the .NET Framework 2.0 folder so that RegAsm.exe
                // resolves there. %~dp0 still expands to APPDIR, where the batch file lives, so
                // the DLL paths point into the install.
                string sBatCmd = "cd /d \"c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\\"";
                sBatCmd += Environment.NewLine;

                sBatCmd += "RegAsm.exe  /u \"%~dp0RemotingLifeViewServer.dll\"";
                sBatCmd += Environment.NewLine;

                // The last command has no trailing newline, so the file holds exactly the cd line
                // and the two unregister lines.
                sBatCmd += "RegAsm.exe  /u \"%~dp0eapp\\appvantageintegrator.dll\"";

                File.WriteAllText(sFullName, sBatCmd);

                launchProcess(sFullName, "");

                DeleteFile(sFullName);
            }
            catch (System.IO.IOException E)
            {
                session.Log("UnregisterDotNetAssemblies Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }

		
        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('CustomPrepTasks', 1, 'WIX_LifeView.dll', 'CustomPrepTasks');
        ///Custom Preparation Tasks
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
        [CustomAction]
        public static ActionResult CustomPrepTasks(Session session)
        {
            // Maps ProductLanguage to USER_LANGUAGE: 1033 gives "0" and 1036 gives "1".
            // RestoreRegistryData_Uninstall later reads this value and writes it to the registry.
            session.Log("Begin Custom Initialization");

            try
            {
                //currently ProductLanguage is reflected now, so I use ProductLanguage code.
                string sLanguage = session["ProductLanguage"];
                const int LanguageId_Eng = 1033;
                const int LanguageId_Fra = 1036;

                // The language constants are compared as strings, because session properties are
                // strings; a value such as " 1036" would fall through to the default.
                if (sLanguage == LanguageId_Eng.ToString())
                {
                    session["USER_LANGUAGE"] = "0";
                }
                else if (sLanguage == LanguageId_Fra.ToString())
                {
                    session["USER_LANGUAGE"] = "1";
                }
                else    //Eng is default
                {
                    session["USER_LANGUAGE"] = "0";
                }
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Install Initialization Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }

        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('CustomCleanup', 1, 'WIX_LifeView.dll', 'CustomCleanup');
        ///Custom cleanup
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
        [CustomAction]
        public static ActionResult CustomCleanup(Session session)
        {
            // Removes setup-only helper files from APPDIR. When the previous directory exists, it
            // also removes the setup program left there for the current version. DeleteFile skips
            // absent files, so the action can run again without error.
            session.Log("Begin Custom Cleanup");

            try
            {
                string sAppDataDir = session["APPDIR"];

                if (!Directory.Exists(sAppDataDir))
                    return ActionResult.Success;


                string sBaseName = "Regini.exe";
                DeleteFile(sAppDataDir + sBaseName);

                sBaseName = "LifeView.ini";
                DeleteFile(sAppDataDir + sBaseName);

                // RegAsm.exe and RegDotNetAssemblies.bat are the files RegisterDotNetAssemblies
                // needs, so this cleanup has to come after that action has run.
                sBaseName = "RegAsm.exe";
                DeleteFile(sAppDataDir + sBaseName);

                sBaseName = "RegDotNetAssemblies.bat";
                DeleteFile(sAppDataDir + sBaseName);

                sBaseName = "SetRegistryPermission.bat";
                DeleteFile(sAppDataDir + sBaseName);


                string sPrevVerDir = session["PREV_VER_DIR"];

                if (Directory.Exists(sPrevVerDir))
                {
                    string sCurrVersionSuffix = session["CURR_MAJOR_VER_SUFFIX"];   //84;
                    string sChannel_Name = session["CHANNEL_NAME"];
                    string sChannelBaseName = (sChannel_Name == "ZALTANEX" || sChannel_Name == "GW") ? sChannel_Name : "";
                    // Example: CURR_MAJOR_VER_SUFFIX "84" gives "84" for the default channel, and
                    // "84" followed by the channel name for either named channel.
                    string sVerSuffix = sCurrVersionSuffix + sChannelBaseName; 

                    sBaseName = "LifeView_" + sVerSuffix + "_Setup.exe";
                    DeleteFile(sPrevVerDir + sBaseName);
                }
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Install Cleanup Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('CustomCleanup_UNINSTALL', 1, 'WIX_LifeView.dll', 'CustomCleanup_UNINSTALL');
        ///Custom Cleanup during uninstallation
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
        [CustomAction]
        public static ActionResult CustomCleanup_UNINSTALL(Session session)
        {
            // Clears what remains in APPDIR after an uninstall. It deletes named files, then files
            // matched by pattern, then folders from the deepest level upward, removing each folder
            // only when it is already empty, and finishes with APPDIR and its parent.
            session.Log("Begin Custom Cleanup during uninstallation");

            try
            {
                string sAppDataDir = session["APPDIR"];             //ex) C:\Program Files\zaltara\LifeView 4.9.19.8 ZALTANEX/

                if (!Directory.Exists(sAppDataDir))
                    return ActionResult.Success;


                string sChannel_Name = session["CHANNEL_NAME"];       //ex) "ZALTANEX"

                string sBaseName = "Version.xml";

                // Example: ZALTANEX gives "Version_zaltanex.xml" and GW gives "Version_gw.xml".
                if (sChannel_Name == "ZALTANEX")
                    sBaseName = sBaseName.Replace("Version", "Version_zaltanex");
                else if (sChannel_Name == "GW")
                    sBaseName = sBaseName.Replace("Version", "Version_gw");

                DeleteFile(sAppDataDir + "Market\\" + sBaseName);

                string sRemainFileName = "";
                // Example: the default channel deletes Market\Version.xml before the Market folder
                // is tested for emptiness.
                string sRemainDirName = sAppDataDir + "Market\\";
                
                // Directory.Delete without the recursive flag fails on a non-empty folder. For
                // that reason, each folder is first checked with IsDirectoryEmpty after its files
                // have been deleted.
                if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
                    Directory.Delete(sRemainDirName);


				string sPREV_MAJOR_VER_SUFFIX = session["PREV_MAJOR_VER_SUFFIX"];       //ex) "63"

                // This matches the name QuotesExport gave the copied database: only ZALTANEX adds
                // its name, so GW's copy has the plain name.
                if (sChannel_Name == "ZALTANEX")
                    sBaseName = "Quotes" + sPREV_MAJOR_VER_SUFFIX + sChannel_Name + ".mdb";
                else if (sChannel_Name == "GW")
                    sBaseName = "Quotes" + sPREV_MAJOR_VER_SUFFIX + ".mdb";
                else
                    sBaseName = "Quotes" + sPREV_MAJOR_VER_SUFFIX + ".mdb";

                // This recomputes the copied database's name from PREV_MAJOR_VER_SUFFIX, the same
                // property QuotesExport used, so the right file is found.
                DeleteFile(sAppDataDir + sBaseName);

                sBaseName = "dbImport.bat";
                DeleteFile(sAppDataDir + sBaseName);

				sBaseName = "Patch.bat";
                DeleteFile(sAppDataDir + sBaseName);

                sBaseName = "Quotes.mdb";
                DeleteFile(sAppDataDir + sBaseName);

                sBaseName = "QuotesPatch.mdb";
                DeleteFile(sAppDataDir + sBaseName);


				sRemainDirName = sAppDataDir + "eApp\\xml\\";
				if (Directory.Exists(sRemainDirName))
				{
					sRemainFileName = "*.xml";
					DeleteFilesInDirectory(sRemainDirName, sRemainFileName);

					sRemainDirName = sAppDataDir + "eApp\\";
					if (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName)))
						Directory.Delete(sRemainDirName);
				}


				// Children are tested before their parents. SaveData must go first for its
				// language folder to become empty, and both language folders must go before
				// lifescripter.
				sRemainDirName = sAppDataDir + "lifescripter\\en\\SaveData\\";
				if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
					Directory.Delete(sRemainDirName);

				sRemainDirName = sAppDataDir + "lifescripter\\en\\";
				if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
					Directory.Delete(sRemainDirName);

				sRemainDirName = sAppDataDir + "lifescripter\\fr\\SaveData\\";
				if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
					Directory.Delete(sRemainDirName);

				sRemainDirName = sAppDataDir + "lifescripter\\fr\\";
				if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
					Directory.Delete(sRemainDirName);

				sRemainDirName = sAppDataDir + "lifescripter\\";
				if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
					Directory.Delete(sRemainDirName);

				sRemainDirName = sAppDataDir + "LSTest\\";
				if ((Directory.Exists(sRemainDirName)) && (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName))))
					Directory.Delete(sRemainDirName);

				
                sRemainDirName = sAppDataDir;
				sRemainFileName = "*.pdf";
				// The patterns apply to the top level of APPDIR only; files in subfolders are not
				// matched.
				DeleteFilesInDirectory(sRemainDirName, sRemainFileName);

				sRemainDirName = sAppDataDir + "\\presentation\\";
				if (Directory.Exists(sRemainDirName))
				{
					sRemainFileName = "*.*";
					DeleteFilesInDirectory(sRemainDirName, sRemainFileName);
					
					if (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName)))
						Directory.Delete(sRemainDirName);
				}

				sRemainDirName = sAppDataDir;
				sRemainFileName = "*.tmp";
				DeleteFilesInDirectory(sRemainDirName, sRemainFileName);

				
				sRemainDirName = sAppDataDir;
				// APPDIR is tested only after the pattern deletes above, since any leftover pdf or
				// tmp file would keep it non-empty.
				if (IsDirectoryEmpty(new DirectoryInfo(sRemainDirName)))
					Directory.Delete(sRemainDirName);

				// Finds APPDIR's parent by splitting the path on backslashes. Example: "C:\A\App\"
				// splits into "C:", "A", "App" and "", with upper bound 3, so the loop keeps two
				// parts and yields "C:\A\". This relies on the trailing backslash.
				string[] sDirParts = sAppDataDir.Split('\\');
	                   
				string sParentDirName = "";

				for (int i=0; i < sDirParts.GetUpperBound(0)-1; i++)
				{
					sParentDirName += sDirParts[i] + "\\";
				}

				// If the parent folder is missing, GetFiles throws DirectoryNotFoundException,
				// which is an IOException, so the catch logs it and returns success.
				if (IsDirectoryEmpty(new DirectoryInfo(sParentDirName)))
					Directory.Delete(sParentDirName);
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Install Cleanup Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('SetFileAssociationRegistry', 1, 'WIX_LifeView.dll', 'SetFileAssociationRegistry');
        [CustomAction]
        public static ActionResult SetFileAssociationRegistry(Session session)
        {
            // Registers the channel's document extension under HKEY_CLASSES_ROOT. The extension
            // key names the class, and the class key receives a description, an icon and an open
            // command that point at the executable in APPDIR.
            session.Log("Begin Custom SetupCustomRegistry");

            try
            {
                string sAppDataDir = session["APPDIR"];

                if (!Directory.Exists(sAppDataDir))
                    return ActionResult.Success;


                string sChannel_Name = session["CHANNEL_NAME"];       //ex) "ZALTANEX"

                string sClassName = "LifeView.Document.2";

                // The class name, extension and description are each chosen by the same channel
                // test, and any unlisted channel value uses the defaults.
                if (sChannel_Name == "ZALTANEX")
                    sClassName = "LifeViewZALTANEX.Document.2";
                else if (sChannel_Name == "GW")
                    sClassName = "LifeViewGW.Document.2";

				string sExtention = ".lvqi";
                if (sChannel_Name == "ZALTANEX")
                    sExtention = ".lwqi";
                else if (sChannel_Name == "GW")
                    sExtention = ".lgqi";

                // Registry.SetValue creates the key when it is missing, and the empty value name
                // sets the key's default value.
                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sExtention, "", sClassName);

                string sDescription = "zaltara LifeView Document";

                if (sChannel_Name == "ZALTANEX")
                    sDescription = "zaltara LifeView ZALTANEX Document";
                else if (sChannel_Name == "GW")
                    sDescription = "zaltara LifeView GW Document";

                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sClassName, "", sDescription);



                // ",0" selects the first icon in the executable, and "%1" in the command receives
                // the path of the document being opened.
                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sClassName + @"\DefaultIcon", "",
                                            sAppDataDir + "LifeView.exe,0");
                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sClassName + @"\shell\open\command", "",
                                            "\"" + sAppDataDir + "LifeView.exe\" \"%1\"");
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Custom SetupCustomRegistry Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('RestoreRegistryData_Uninstall', 1, 'WIX_LifeView.dll', 'RestoreRegistryData_Uninstall');
        ///Undo the relevant registry entries to the state before LifeView was uninstalled
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
        [CustomAction]
        public static ActionResult RestoreRegistryData_Uninstall(Session session)
        {
            // Rewrites several settings during uninstall: the user language, the file association,
            // the CurrentVersion value and the installer's SecureRepairPolicy. The file
            // association points back at the previous install's executable when PREV_VER_DIR still
            // exists.
            session.Log("Begin Custom ResetRegistry_Uninstall");

            try
            {
                string sRegKeyWow6432 = @"Software\Wow6432Node";

                string sUserLanguage = session["USER_LANGUAGE"];
                // The value is stored as a QWORD, so USER_LANGUAGE has to hold a number, such as
                // the "0" or "1" set by CustomPrepTasks.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\zaltara\Illustration Software\zaltara\Settings",
                                  "Language",
                                  sUserLanguage,
                                  RegistryValueKind.QWord);

				string sChannel_Name = session["CHANNEL_NAME"];				//ex) "ZALTANEX"

                string sClassName = "LifeView.Document.2";

                if (sChannel_Name == "ZALTANEX")
                    sClassName = "LifeViewZALTANEX.Document.2";
                else if (sChannel_Name == "GW")
                    sClassName = "LifeViewGW.Document.2";

				string sExtention = ".lvqi";
                if (sChannel_Name == "ZALTANEX")
                    sExtention = ".lwqi";
                else if (sChannel_Name == "GW")
                    sExtention = ".lgqi";

                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sExtention, "", sClassName);

                string sDescription = "zaltara LifeView Document";

                if (sChannel_Name == "ZALTANEX")
                    sDescription = "zaltara LifeView ZALTANEX Document";
                else if (sChannel_Name == "GW")
                    sDescription = "zaltara LifeView GW Document";

                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sClassName, "", sDescription);

                string sAppDataDir = session["APPDIR"];
                string sPrevVerDir = session["PREV_VER_DIR"];

                // Clearing the path makes the two Length checks below serve as the test for
                // whether a previous install is present.
                if (!Directory.Exists(sPrevVerDir))
                    sPrevVerDir = "";

                string sKeyValue = "";

                if (sPrevVerDir.Length > 0)
                {
                    sKeyValue = sPrevVerDir + @"LifeView.exe,0";
                    Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sClassName + @"\DefaultIcon", "", sKeyValue);

                    sKeyValue = "\"" + sPrevVerDir + "LifeView.exe\" \"%1\"";
                    Registry.SetValue(@"HKEY_CLASSES_ROOT\" + sClassName + @"\shell\open\command", "", sKeyValue);
                }

                string sCurrVersion = session["CURR_MAJOR_VERSION"];            //ex. "4.8.10"
                string sPrevVersion = session["PREV_MAJOR_VERSION"];            //ex. "4.8.7"

                string sKeyName = "";
                // When Software\Wow6432Node can be opened under HKEY_LOCAL_MACHINE, the value is
                // written beneath it; otherwise it goes under the plain Software key.
                if (Registry.LocalMachine.OpenSubKey(sRegKeyWow6432) != null)
                    sKeyName = "HKEY_LOCAL_MACHINE\\" + sRegKeyWow6432 + "\\zaltara\\LifeView";
                else
                    sKeyName = "HKEY_LOCAL_MACHINE" + "\\Software\\zaltara\\LifeView";

                if (sPrevVerDir.Length > 0)
                {
                    // Example: with PREV_MAJOR_VERSION "4.8.7" and the previous folder present,
                    // CurrentVersion becomes "4.8.7". Without that folder, the value is left as it
                    // is.
                    Registry.SetValue(sKeyName, "CurrentVersion", sPrevVersion);
                }

                // The policy key is opened for writing and changed only if it already exists.
                // OpenSubKey returns null for a missing key, and nothing is created.
                RegistryKey installKey = Registry.LocalMachine.OpenSubKey(@"Software\Policies\Microsoft\Windows\Installer", true);
                if (installKey != null)
                {
                    installKey.SetValue("SecureRepairPolicy", 2, RegistryValueKind.DWord);
                    installKey.Close();
                }
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Custom RestoreRegistryData Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('CheckIsMinorUpgrade', 1, 'WIX_LifeView.dll', 'CheckIsMinorUpgrade');
        ///MinorUpgradeTest
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
		[CustomAction]
		public static ActionResult CheckIsMinorUpgrade(Session session)
		{
			// Sets DETECTED_MINOR_UPGRADE to "Yes" when REG_CURRENT_VER_DIR names a previous
			// directory. When that property is empty, the flag is not touched.
			session.Log("Begin MinorUpgradeTest");

			try
			{
                string sMICRO_VER = session["MICRO_VERSION"];		//ex) "69", "70"

                string sChannel_Name = session["CHANNEL_NAME"];		//ex) "ZALTANEX"

                string sPrevDir = session["REG_CURRENT_VER_DIR"];			//ex) "C:\\Program Files\\zaltara\\LifeView 4.9.19.1\\"
                string sPrevVersion = session["REG_CURRENT_MICROVERSION"];	//ex) "0", "62"
                string sPrevIntVersion = session["REG_CURRENT_INTVER"];	//ex) "40801"

                //version number
                string sVersionNo = session["ProductVersion"];              //ex) 5.0.62

                if (sPrevDir != "")
                {
					if (sPrevVersion == sMICRO_VER)
					{
						session["DETECTED_MINOR_UPGRADE"] = "Yes";
					}
                    else if (sMICRO_VER != sPrevVersion)
                    {
                        session["DETECTED_MINOR_UPGRADE"] = "Yes";
                    }
				}
			}
            catch (System.IO.IOException E)
			{
				session.Log("MinorUpgradeTest Action Error: " + E.Message);
				return ActionResult.Success;
			}

            return ActionResult.Success;
		}


        ///<summary>
        ///INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('MinorUpgradeCustomTasks', 1, 'WIX_LifeView.dll', 'MinorUpgradeCustomTasks');
        ///Custom Preparation Tasks
        ///</summary>
        ///<param name="session"></param>
        ///<returns></returns>
        [CustomAction]
        public static ActionResult MinorUpgradeCustomTasks(Session session)
        {
            session.Log("Begin MinorUpgradeCustomTasks");

            try
            {
                // Copies the language found by the installer's registry search into the current
                // user's settings.
                string sRegCurrentLanguage = session["REG_CURRENT_LANGUAGE"];

                // Windows Installer registry searches return integer values with a leading "#", so
                // "#1" becomes "1". Only "0" or "1" is written; any other result leaves the
                // registry unchanged.
                sRegCurrentLanguage = sRegCurrentLanguage.Replace("#", "");

                if (sRegCurrentLanguage == "0" || sRegCurrentLanguage == "1")
                {
                    Registry.SetValue(@"HKEY_CURRENT_USER\Software\zaltara\Illustration Software\zaltara\Settings",
                                      "Language",
                                      sRegCurrentLanguage,
                                      RegistryValueKind.QWord);
                }
            }
            catch (System.IO.IOException E)
            {
                session.Log("MinorUpgradeCustomTasks Action Error: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        //INSERT INTO `CustomAction` (`Action`, `Type`, `Source`, `Target`) VALUES ('BackupQuotesForPatch', 1, 'WIX_LifeView.dll', 'BackupQuotesForPatch');
        [CustomAction]
        public static ActionResult BackupQuotesForPatch(Session session)
        {
            // Copies APPDIR\Quotes.mdb to QuotesPatch.mdb beside it, overwriting any older copy,
            // and does nothing when Quotes.mdb is absent. CustomCleanup_UNINSTALL deletes both
            // files during uninstall.
            session.Log("Begin Backup Quotes");

            try
            {
                string sAppDataDir = session["APPDIR"];

                if (!Directory.Exists(sAppDataDir))
                    return ActionResult.Success;
                
                string sBaseName = "Quotes.mdb";
				
                string sOrigin_MDBFile = "QuotesPatch.mdb";

                string sSrcFileFullName = Path.Combine(sAppDataDir,  sBaseName);
                string sDestFileFullName = Path.Combine(sAppDataDir, sOrigin_MDBFile);

                if (File.Exists(sSrcFileFullName))
                    File.Copy(sSrcFileFullName, sDestFileFullName, true);
            }
            catch (System.IO.IOException E)
            {
                session.Log("LifeView Install Backup Quotes for Patch: " + E.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }


        //custom check actions
        public static bool IsFileReadOnly(string FileName)
        {
            // Reads the read-only attribute through a new FileInfo, so the answer reflects the
            // file as it is at the time of the call.
            FileInfo oInfo = new FileInfo(FileName);

            return oInfo.IsReadOnly;
        }


        //Unset is ReadOnly flag
        public static void SetFileReadAccess(string FileName, bool SetReadOnly)
        {
            FileInfo oInfo = new FileInfo(FileName);
            
            // Passing false clears the attribute. DeleteFilesInDirectory relies on this, because
            // File.Delete refuses read-only files.
            oInfo.IsReadOnly = SetReadOnly;
        }

        public static void DeleteFile(string FileName)
        {
            // Absent files are skipped, which lets the cleanup actions list files that may never
            // have been created.
            if (File.Exists(FileName))
                File.Delete(FileName);
        }


        public static void DeleteFilesInDirectory(string path, string filter)
        {
            if (Directory.Exists(path))
            {
                // GetFiles searches only the top level of path and matches patterns such as
                // "*.pdf". The read-only flag is cleared first so that File.Delete does not throw
                // UnauthorizedAccessException.
                string[] files = Directory.GetFiles(path, filter);
                foreach (string file in files)
                {
                    SetFileReadAccess(file, false);
                    File.Delete(file);
                }
            }
        }


        public static bool IsDirectoryEmpty(DirectoryInfo directory)
        {
            // A folder counts as empty only when it has no files and no subfolders, hidden ones
            // included. A missing folder makes GetFiles throw DirectoryNotFoundException.
            FileInfo[] Files = directory.GetFiles();
            
            DirectoryInfo[] Directories = directory.GetDirectories();
            
            return (Files.Length == 0 && Directories.Length == 0);
        }


        public static bool launchProcess(string sProcessFullName, string sParam)
        {
            // Starts the program without a window, reads both of its output streams, and blocks
            // until it exits. The output and error text are read but not returned to the caller.
            bool bLaunch = true;

            var pstart = new Process();

            pstart.StartInfo.FileName = sProcessFullName;
            if (sParam.Length > 0)
            {
                pstart.StartInfo.Arguments = sParam;
            }

            pstart.StartInfo.CreateNoWindow = true;
            // this tells .net to capture the info for stdout and stderr streams.
            pstart.StartInfo.RedirectStandardOutput = true;
            pstart.StartInfo.RedirectStandardError = true;
            // required to capture stdout and stderr, otherwise program will just crash with an exception
            pstart.StartInfo.UseShellExecute = false;
            
            pstart.StartInfo.Verb = "runas";

            pstart.Start();

            // Standard error is read asynchronously while standard output is read to the end. This
            // way, a child that fills one pipe cannot stall while the other pipe is being drained.
            var errorTask = pstart.StandardError.ReadToEndAsync();
            string result = pstart.StandardOutput.ReadToEnd();

            // Waiting for exit after the reads ensures the process has ended before callers delete
            // batch files or move folders.
            pstart.WaitForExit();

            string error = errorTask.Result;
            pstart.Close();

            // bLaunch is never changed, so every call that returns gives true; a failed start
            // appears as an exception from Start instead.
            return bLaunch;
        }
    }
}
