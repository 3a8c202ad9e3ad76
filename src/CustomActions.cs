using System;
using System.IO;
using Microsoft.Win32;
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics;

namespace WIX_LifeView
{
	/// <summary>
	/// Custom actions for LifeView (dbExport) used in MSI installation packages
	/// </summary>
	public class CustomActions
	{
        #region Backup/Restore Actions

		/// <summary>
		/// Exports the previous version quotes to the new version folder before uninstalling the old version
		/// </summary>
		/// <param name="session">Session</param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult QuotesExport(Session session)
		{
			session.Log("Begin QuotesExport");
			try
			{
				string prevInstallPath = session["PREV_VER_DIR"];
				string installPath = session["APPDIR"];
				if (!System.IO.Directory.Exists(prevInstallPath))
				{
					return ActionResult.Success;  // if this is a fresh install, there is no previous build to export from
				}
				if (!System.IO.Directory.Exists(installPath))
				{
					return ActionResult.Success;
				}

				string clone = session["CHANNEL_NAME"];
				string majorSuffix = session["PREV_MAJOR_VER_SUFFIX"];

				string convertFolder = "dbconv";

				string cloneSuffix = "";
				if (clone == "ZALTANEX")
				{
					cloneSuffix = clone;
				}

				//Copy the previous version of quotes DB to the new install folder
				string quotesFileName = "Quotes.mdb";
				string newFileName = "Quotes" + majorSuffix +cloneSuffix+".mdb";
				string srcFilePathName = System.IO.Path.Combine(prevInstallPath, quotesFileName);
				string destFilePathName = System.IO.Path.Combine(installPath, newFileName);
				System.IO.File.Copy(srcFilePathName, destFilePathName, true);

				//copy the dbExport utility to the previous version folder - MOVE archives to new version folder
				string exportExe = "dbExport" + majorSuffix + cloneSuffix+".exe";
				srcFilePathName = System.IO.Path.Combine(installPath, exportExe);
				destFilePathName = System.IO.Path.Combine(prevInstallPath, exportExe);
				System.IO.File.Copy(srcFilePathName, destFilePathName, true);

				//Launch the dbExport utility to extract point data from quotes to json format files in the dbconv folder 
				string processArg = "0";
				if (clone == "ZALTANEX")
				{
					processArg = "1";
				}
				string instCulture = session["ProductLanguage"];
				string engLangCode = "1033";
				string param = "E " + processArg + " " + convertFolder + " 0";
				if (instCulture != engLangCode)
				{
					//Export using French
					param = param.Replace('E', 'F');
				}

				//Run this in a command shell at the previous version folder path
				string batchName = "dbExport.bat";
				string strBatchFilePathName = prevInstallPath + batchName;
				string strbat = "cd /d \"%~dp0\"";   // always batches built on windows!!!
				strbat += Environment.NewLine;
				strbat = strbat + exportExe + " " + param;

				//create a launch batch file in the previous version directory
				System.IO.File.WriteAllText(strBatchFilePathName, strbat);

				// Launch it once at the current version (old version) location to properly read the oLifeView registry (prev ver since path and values haven't been updated yet)
				launchProcess(strBatchFilePathName, "");       // ok to execute this batch here, the silent uninstall of LifeView hasn't occurred yet!

				// move the dbconv folder from old version location to new version location
				String oldPath = prevInstallPath + convertFolder + "\\";
				String newPath = installPath + convertFolder;
				if (System.IO.Directory.Exists(newPath))
				{
					System.IO.Directory.Delete(newPath, true);
				}
				System.IO.Directory.Move(oldPath, newPath);

				//delete the bat  - any files remaining in the ARCHIVE send will be deleted in custom clean up
				DeleteFile(destFilePathName);  // remove the dbExport exe copied to the previous version folder
				DeleteFile(strBatchFilePathName);   //remove the launch batch file
			}
			catch (IOException exc)
			{
				session.Log("LifeView Quotes Export Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

        
		/// <summary>
		/// Restores backup files in the previous version folder to the new version installation directory
		/// </summary>
		/// <param name="session">Session</param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult QuotesImport(Session session)
		{
			session.Log("Begin QuotesImport");
			
			try
			{
				//get the info from the archive folder and restore all files to the versioned path
				string majorSuffix = session["CURR_MAJOR_VER_SUFFIX"];
				string convertFolder = "dbconv";
				string installPath = session["APPDIR"];
				string convertFolderPath = installPath + convertFolder;
				if (!System.IO.Directory.Exists(convertFolderPath))
				{
					return ActionResult.Success;  // if there is no backup, downgrade or archive folder, nothing needs to be restored
				}
				string clone = session["CHANNEL_NAME"];
				string cloneSuffix = "";
				if (clone == "ZALTANEX")
				{
					cloneSuffix = clone;
				}

				string importExe = "dbImport" + majorSuffix + cloneSuffix + ".exe";
				string instCulture = session["ProductLanguage"];
				string engLangCode = "1033";
				string processArg = "0";
				if (clone == "ZALTANEX")
				{
					processArg = "1";
				}
				string param = "E " + processArg + " " + convertFolder + " 0";
				if (instCulture != engLangCode)
				{
					//Import using French
					param = param.Replace('E', 'F');
				}
				
				//create a launch batch file in the current version directory
				string batchName = "dbImport.bat";
				string strBatchFilePathName = installPath + batchName;
				string strbat = "cd /d \"%~dp0\"";   // always batches built on windows!!!
				strbat += Environment.NewLine;
				strbat = strbat + importExe + " " + param;  
				System.IO.File.WriteAllText(strBatchFilePathName, strbat);   // create this new now, overwriting existing contents 
				launchProcess(strBatchFilePathName, "");

				//delete the bat
				DeleteFile(strBatchFilePathName);   //remove the launch batch file
			}
			catch (IOException exc)
			{
				session.Log("LifeView Quotes Import Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		#endregion  Backup/Restore Actions

		#region LifeView Installation Actions

		/// <summary>
		/// Checks if an instance of LifeView.exe is running and if it is the same version as the MSI package
		/// </summary>
		/// <param name="session">Session</param>
		/// <returns>success</returns>
		[CustomAction]
		public static ActionResult LifeViewIsRunningCheck(Session session)
		{
			session.Log("Begin LifeViewIsRunningCheck");

			string clone = session["CHANNEL_NAME"];
			string currVer = session["PREV_MAJOR_VERSION"];  //this is the installed build, not the MSI build for upgrades - just going to be the currently running version through the WiX version attribute
			string fileName = "LifeView.exe";

			Process[] prs = Process.GetProcesses();
			for (int i = 0; i < prs.Length; i++)
			{
				string procName = prs[i].ProcessName + ".exe";
				if (procName == fileName)
				{
					FileVersionInfo fileVerInfo = prs[i].MainModule.FileVersionInfo;
					string getVersion = fileVerInfo.FileVersion;
					string[] verData = getVersion.Split(',');
					string v = "";
					int buildLen = 0;
					int count = 0;
					foreach(string nb in verData)
					{
						if (count < 2)
						{
							v += nb.Trim();  //truncate the microversion for display as we only compare the major/minor version, not the build to check if the version is the same: like  6.2.657.0  is displayed as 6.2 
						}
						count++;
						if (count == 1)
						{
							v += ".";
						}
					    if (count == 4)
						{
							buildLen = nb.Trim().Length;
						}
					}

					if (clone == "ZALTANEX")
					{
						if (buildLen < 3)
						{
							continue;
						}
					}
					else
					{
						if (buildLen == 3)
						{
							continue;
						}
					}
					//if the installed version (prev version as in prev install location - as the new MSI hasn't been installed yet) is the same as the build version, set IDYES (abort)
					if (String.Compare(currVer, v, true) == 0)
					{
						session["EXIT_INSTALLATION"] = "IDYes";
						return ActionResult.Success;
					}

				}
			}

			return ActionResult.Success;
		}

		
		/// <summary>
		/// Runs the previous version uninstaller with the silent install argument - /s
		/// </summary>
		/// <param name="session">MSI session object</param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult UninstallPreviousVersion(Session session)
		{
			session.Log("Begin UninstallPreviousVersion");
			
			try
			{
				string prevInstallPath = session["PREV_VER_DIR"];
				string prevIsWI = session["PREV_INSTALL_IS_WI"];
				if (!System.IO.Directory.Exists(prevInstallPath))  //no previous install
				{
					return ActionResult.Success;
				}
				string unWiseExe = "";
				string unWiseArgs = "";
				if (prevIsWI == "Yes")
				{
					return ActionResult.Success;   // so we can upgrade it from the previous version
				}
				else  //update2 or update3 for lv
				{
					unWiseExe = prevInstallPath + @"Unwise.exe";
					string wiseLog = prevInstallPath + "Install.log";
					unWiseArgs = "/s " + wiseLog;
				}
				launchProcess(unWiseExe,unWiseArgs);   //should uninstall
				
			}
			catch (IOException exc)
			{
				session.Log("Uninstall Previous Version Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult SetApplicationRegistryPermission(Session session)
		{
			session.Log("Begin SetApplicationRegistryPermission");

			try
			{
				string installPath = session["APPDIR"];
				if (!System.IO.Directory.Exists(installPath))
				{
					return ActionResult.Success;
				}
				string batchName = "SetRegistryPermission.bat";
				string strBatchFilePathName = installPath + batchName;
				launchProcess(strBatchFilePathName, "");
				
			}
			catch (IOException exc)
			{
				session.Log("SetAppRegistryPermission Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult RegisterDotNetAssemblies(Session session)
		{
			session.Log("Begin RegisterDotNetAssemblies");

			try
			{
				string installPath = session["APPDIR"];
				string regExe = "RegAsm.exe";
				string strPathfile = installPath + regExe;
				if (!System.IO.File.Exists(strPathfile))
				{
					return ActionResult.Success;
				}
				string batchName = "RegDotNetAssemblies.bat";
				strPathfile = installPath + batchName;
				if (!System.IO.File.Exists(strPathfile))
				{
					return ActionResult.Success;
				}
				launchProcess(strPathfile, "");

			}
			catch (IOException exc)
			{
				session.Log("RegisterDotNetAssemblies Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult UnregisterDotNetAssemblies(Session session)
		{
			session.Log("Begin UnRegisterDotNetAssemblies");

			try
			{
				string installPath = session["APPDIR"];
				string batchName = "UnregDotNetAssemblies.bat";
				string strPathfile = installPath + batchName;
				if (!System.IO.Directory.Exists(installPath))
				{
					return ActionResult.Success;
				}
				string strConstruct = "cd /d \"c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\\"";
				strConstruct += Environment.NewLine;
				strConstruct += "RegAsm.exe  /u \"%~dp0RemotingLifeViewServer.dll\"";
				strConstruct += Environment.NewLine;
				strConstruct += "RegAsm.exe  /u \"%~dp0eapp\\appvantageintegrator.dll\"";
				System.IO.File.WriteAllText(strPathfile, strConstruct);
				
				launchProcess(strPathfile, ""); //execute the bat
				DeleteFile(strPathfile);

			}
			catch (IOException exc)
			{
				session.Log("UnregisterDotNetAssemblies Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// Runs any task that must prepare the installation folder for the build - must use immediate command shells
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult CustomPrepTasks(Session session)
		{
			session.Log("Begin Custom Initialization");

			try
			{
				// Set the localization settings (language setting as defined in init setup form) from the current user
				string LocalizationLanguage = session["ProductLanguage"];
				if (LocalizationLanguage == "1033")
				{
					session["USER_LANGUAGE"] = "0";
				}
				else if (LocalizationLanguage == "1036")
				{
					session["USER_LANGUAGE"] = "1";
				}
				else
				{
					session["USER_LANGUAGE"] = "0";
				}


			}
			catch (IOException exc)
			{
				session.Log("LifeView Install Initialization Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// Runs any task needed after all installation tasks are complete, done before downgrade is handled
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult CustomCleanup(Session session)
		{
			session.Log("Begin Custom Cleanup");
			// Clean up after installation in the new version folder, after quotes are restored
			try
			{
				string installPath = session["APPDIR"];
				if (!System.IO.Directory.Exists(installPath))
				{
					return ActionResult.Success;
				}
				string baseName = "Regini.exe";
				string srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				baseName = "LifeView.ini";
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				baseName = "RegAsm.exe";
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				baseName = "RegDotNetAssemblies.bat";
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				baseName = "SetRegistryPermission.bat";
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				string previousInstall = session["PREV_VER_DIR"];
				if (System.IO.Directory.Exists(previousInstall))
				{
					string majorSuffix = session["CURR_MAJOR_VER_SUFFIX"];
					string clone = session["CHANNEL_NAME"];
					clone = clone == "ZALTANEX" ? clone : "";
					string exportSetup = majorSuffix + clone;
					baseName = "LifeView_" + exportSetup + "_Setup.exe";  // remove the setup from the downgrade version location
					srcFilePathName = previousInstall + baseName;
					DeleteFile(srcFilePathName);
				}
			}
			catch (IOException exc)
			{
				session.Log("LifeView Install Cleanup Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// Runs any uninstallation tasks needed after the previous version uninstalls (during the silent uninstall called from within the installer - a silent install does not make changes to the Windows registry)
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult CustomCleanup_UNINSTALL(Session session)
		{
			session.Log("Begin Custom Cleanup during uninstallation");
			// Clean up at new version installation location
			try
			{
				string installPath = session["APPDIR"];
				if (!System.IO.Directory.Exists(installPath))
				{
					return ActionResult.Success;
				}

				string clone = session["CHANNEL_NAME"];
				string baseName = "Version.xml";
				if (clone == "ZALTANEX")
				{
					baseName = baseName.Replace("Version", "Version_zaltanex");
				}
				string srcFilePathName = installPath + "Market\\" +baseName;
				DeleteFile(srcFilePathName);

				bool isEmpty = false;
				string majorSuffix = "";
				string path = installPath + "Market\\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}
				majorSuffix = session["PREV_MAJOR_VER_SUFFIX"];
				if (clone == "ZALTANEX")
				{
					baseName = "Quotes" + majorSuffix+clone+".mdb";
				}
				else
				{
					baseName = "Quotes" + majorSuffix+".mdb";
				}
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				baseName = "dbImport.bat";
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				baseName = "Patch.bat";        // remove old patch file
				srcFilePathName = installPath + baseName;
				DeleteFile(srcFilePathName);

				path = installPath + @"eApp\xml\";
				if (System.IO.Directory.Exists(path))
				{
					baseName = @"*.xml";
					DeleteFilesInDirectory(path, baseName);

					path = installPath + @"eApp\";
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}

				path = installPath + @"lifescripter\en\SaveData\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}

				path = installPath + @"lifescripter\en\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}

				path = installPath + @"lifescripter\fr\SaveData\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}

				path = installPath + @"lifescripter\fr\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}

				path = installPath + @"lifescripter\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}

				path = installPath + @"LSTest\";
				if (System.IO.Directory.Exists(path))
				{
					isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
					if (isEmpty)
					{
						System.IO.Directory.Delete(path);
					}
				}
				//--now cleanup any zaltara directories that are now empty: must always clean up the .tmp and pdf
				path = installPath;
				baseName = @"*.pdf";
				DeleteFilesInDirectory(path, baseName);
				path = installPath + @"\presentation\";
				if (System.IO.Directory.Exists(path))
				{
					baseName = @"*.*";
					DeleteFilesInDirectory(path, baseName);
				}
				path = installPath;
				baseName = @"*.tmp";
				DeleteFilesInDirectory(path, baseName);

				path = installPath;
				isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
				if (isEmpty)
				{
					System.IO.Directory.Delete(path);
				}
				string[] sArray = installPath.Split('\\');  // now remove the parent directory of the install folder if it is empty
				path = "";
				for (int i = 0; i < sArray.GetUpperBound(0) - 1; i++)
				{
					path += sArray[i] + "\\";
				}
				isEmpty = IsDirectoryEmpty(new DirectoryInfo(path));
				if (isEmpty)
				{
					System.IO.Directory.Delete(path);
				}

			}
			catch (IOException exc)
			{
				session.Log("LifeView Install Cleanup Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult SetFileAssociationRegistry(Session session)
		{
			session.Log("Begin Custom SetupCustomRegistry");

			try
			{
				//Set the file association keys
				string installPath = session["APPDIR"];
				if (!System.IO.Directory.Exists(installPath))
				{
					return ActionResult.Success;
				}

				string clone = session["CHANNEL_NAME"];

				//---zaltara Document key type
				string appDocKey = "LifeView.Document.2";
				if (clone == "ZALTANEX")
				{
					appDocKey = @"LifeViewZALTANEX.Document.2";
				}
				string fileExt = ".lvqi";
				if (clone == "ZALTANEX")
				{
					fileExt = ".lwqi";
				}
				string rootKey = @"HKEY_CLASSES_ROOT\" + fileExt;
				Registry.SetValue(rootKey, "", appDocKey);

				//---Document type display name
				string strValue = "zaltara LifeView Document";
				if (clone == "ZALTANEX")
				{
					strValue = "zaltara LifeView ZALTANEX Document";
				}
				rootKey = @"HKEY_CLASSES_ROOT\" + appDocKey;
				Registry.SetValue(rootKey, "", strValue);

				//---Document file icon
				strValue = installPath + "LifeView.exe,0";
				rootKey = @"HKEY_CLASSES_ROOT\" + appDocKey + @"\DefaultIcon";
				Registry.SetValue(rootKey, "", strValue);

				//---Document default command
				strValue = "\"" + installPath + "LifeView.exe\" \"%1\"";
				rootKey = @"HKEY_CLASSES_ROOT\" + appDocKey + @"\shell\open\command";
				Registry.SetValue(rootKey, "", strValue);
				


			}
			catch (IOException exc)
			{
				session.Log("LifeView Custom SetupCustomRegistry Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult RestoreRegistryData_Uninstall(Session session)
		{
			session.Log("Begin Custom ResetRegistry_Uninstall");

			try
			{
				//restore the language of user to previous version used (the new LifeView returns to "ENGLISH"/0 by default)
				string strValue = session["USER_LANGUAGE"];
				Registry.SetValue(@"HKEY_CURRENT_USER\Software\zaltara\Illustration Software\zaltara\Settings", "Language", strValue, RegistryValueKind.QWord);



				//Set the file association keys
				string clone = session["CHANNEL_NAME"];

				//---zaltara Document key type
				string appDocKey = "LifeView.Document.2";
				if (clone == "ZALTANEX")
				{
					appDocKey = @"LifeViewZALTANEX.Document.2";
				}
				string fileExt = ".lvqi";
				if (clone == "ZALTANEX")
				{
					fileExt = ".lwqi";
				}
				string rootKey = @"HKEY_CLASSES_ROOT\" + fileExt;
				Registry.SetValue(rootKey, "", appDocKey);

				//---Document type display name
				strValue = "zaltara LifeView Document";
				if (clone == "ZALTANEX")
				{
					strValue = "zaltara LifeView ZALTANEX Document";
				}
				rootKey = @"HKEY_CLASSES_ROOT\" + appDocKey;
				Registry.SetValue(rootKey, "", strValue);

				string installPath = session["APPDIR"];
				if (!System.IO.Directory.Exists(installPath))
				{
					installPath = "";
				}
				string prevInstallPath = session["PREV_VER_DIR"];
				if (!System.IO.Directory.Exists(prevInstallPath))
				{
					prevInstallPath = "";
				}

				//---Document file icon
				string iconValue = "";
				if (prevInstallPath.Length > 0)
				{
					iconValue = prevInstallPath + "LifeView.exe,0";
					rootKey = @"HKEY_CLASSES_ROOT\" + appDocKey + @"\DefaultIcon";
					Registry.SetValue(rootKey, "", iconValue);

					//---Document default command
					iconValue = "\"" + prevInstallPath + "LifeView.exe\" \"%1\"";
					rootKey = @"HKEY_CLASSES_ROOT\" + appDocKey + @"\shell\open\command";
					Registry.SetValue(rootKey, "", iconValue);
				}

				string currMajorVer = session["CURR_MAJOR_VERSION"];  //this is the currently installed version before the upgrade/downgrade install
				string prevMajorVer = session["PREV_MAJOR_VERSION"];  //this is the restored install after the upgrade/downgrade install - only update the version if one was present
				
				string regKey = "";
				RegistryKey localMach = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node");
				if (localMach != null)
				{
					regKey = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\zaltara\LifeView";
				}
				else
				{
					regKey = @"HKEY_LOCAL_MACHINE\Software\zaltara\LifeView";
				}
				
				if (prevInstallPath.Length > 0)
				{
					Registry.SetValue(regKey, "CurrentVersion", prevMajorVer);
				}

				// Restore the normal windows installer behaviour
				//https://msdn.microsoft.com/en-us/library/windows/desktop/aa368291(v=vs.85).aspx
				RegistryKey localMachInstaller = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Policies\Microsoft\Windows\Installer", true);
				if (localMachInstaller != null)
				{
					localMachInstaller.SetValue("SecureRepairPolicy", "2", RegistryValueKind.DWord);
					localMachInstaller.Close();
				}
			}
			catch (IOException exc)
			{
				session.Log("LifeView Custom RestoreRegistryData Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}


        #endregion LifeView Installation Actions

		#region Helpers

		/// <summary>
		/// Returns whether the specified file is read only
		/// </summary>
		/// <param name="FileName">Name of the file (including path)</param>
		/// <returns></returns>
		public static bool IsFileReadOnly(string FileName)
		{
			FileInfo info = new FileInfo(FileName);
			return info.IsReadOnly;
		}

		/// <summary>
		/// Sets the specified file read only or not based on the SetReadOnly parameter in this method
		/// </summary>
		/// <param name="FileName">Name of the file (including path)</param>
		/// <param name="SetReadOnly">True for read only, false for read/write access</param>
		/// <returns></returns>
		public static void SetFileReadAccess(string FileName, bool SetReadOnly)
		{
			FileInfo info = new FileInfo(FileName);
			info.IsReadOnly = SetReadOnly;
		}

		/// <summary>
		/// Deletes a file given the full path and fileName
		/// </summary>
		/// <param name="FileName">full path and FileName to use</param>
		public static void DeleteFile(string FileName)
		{
			//if it exists, get rid of it.
			if (System.IO.File.Exists(FileName))
			{
				System.IO.File.Delete(FileName);
			}
		}

		/// <summary>
		/// Deletes all files found in the specific directory - use * to delete all files
		/// </summary>
		/// <param name="path"></param>
		public static void DeleteFilesInDirectory(string path, string filter)
		{
			if (Directory.Exists(path))
			{
				foreach (string fil in System.IO.Directory.GetFiles(path, filter))
				{
					SetFileReadAccess(fil, false);
					System.IO.File.Delete(fil);
				}
			}
		}

		/// <summary>
		/// Confirms that the directory specified contains no files and no subdirectories
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		public static bool IsDirectoryEmpty(DirectoryInfo directory)
		{
			FileInfo[] files = directory.GetFiles();
			DirectoryInfo[] dirs = directory.GetDirectories();

			if (files.Length == 0 && dirs.Length == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Launches a process without a window and waits for it to exit.
		/// </summary>
		/// <param name="sProcessFullName">The full path and filename to given executable</param>
		/// <param name="sParam">the arguments to be applied to the process/program being run</param>
		/// <returns>bool</returns>
		public static Boolean launchProcess(string sProcessFullName, string sParam)
		{
			Boolean bLaunch = true;
			Process pLaunchProg = new Process();
			pLaunchProg.StartInfo.FileName = sProcessFullName;
			if (sParam.Length > 0)
			{
				pLaunchProg.StartInfo.Arguments = sParam;
			}
			pLaunchProg.StartInfo.CreateNoWindow = true;
			pLaunchProg.StartInfo.RedirectStandardOutput = true;
			pLaunchProg.StartInfo.RedirectStandardError = true;
			pLaunchProg.StartInfo.UseShellExecute = false;
			pLaunchProg.StartInfo.Verb = "runas";

			pLaunchProg.Start();

			// stderr is read on another thread while stdout is read here, both before the wait,
			// so a child that fills either pipe can't block while this waits for it to exit
			var errorRead = pLaunchProg.StandardError.ReadToEndAsync();
			pLaunchProg.StandardOutput.ReadToEnd();
			pLaunchProg.WaitForExit();
			errorRead.Wait();
			pLaunchProg.Close();
			return bLaunch;

		}
		#endregion Helpers

		#region MinorUpgradeExecution

		/// <summary>
		/// Checks the version of the patch being applied
		/// </summary>
		/// <param name="session"></param>
		/// <returns>ActionResult</returns>
		[CustomAction]
		public static ActionResult CheckIsMinorUpgrade(Session session)
		{
			session.Log("Begin MinorUpgradeTest");

			try
			{
				string microVersion = session["MICRO_VERSION"];  //the build version of the MSP (us/non-zaltanex) -routed through Install with setup info  
				string productChannel = session["CHANNEL_NAME"];
				string currInstallDir = session["REG_CURRENT_VER_DIR"];
				string currMicroVersion = session["REG_CURRENT_MICROVERSION"];
				string currIntVersion = session["REG_CURRENT_INTVER"];  //prev installed version/build in internal MSI format
				string mspIntVersion = session["ProductVersion"];  // this is the new target MSP internal version, NOT the installed version
				if (currInstallDir != "")   //if its NOT a fresh install, we're checking for minor's/patches
				{
					if (currMicroVersion == microVersion || microVersion != currMicroVersion)
					{
						session["DETECTED_MINOR_UPGRADE"] = "Yes";
					}
				}
			}
			catch (IOException exc)
			{
				session.Log("MinorUpgradeTest Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// during minor Upgrades within the same version/product (beta-1 > beta-deb(x) / beta-x > releaseX) --  restores the user language setting
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult MinorUpgradeCustomTasks(Session session)
		{
			session.Log("Begin MinorUpgradeCustomTasks");
			try
			{
				//restore the normal user_language
				string userLocale = session["REG_CURRENT_LANGUAGE"];
				userLocale = userLocale.Replace("#","");
				Boolean hasLang = userLocale == "0" || userLocale == "1";
				if (hasLang)
				{
					Registry.SetValue(@"HKEY_CURRENT_USER\Software\zaltara\Illustration Software\zaltara\Settings", "Language", userLocale, RegistryValueKind.QWord);
				}

			}
			catch (IOException exc)
			{
				session.Log("MinorUpgradeCustomTasks Action Error: " + exc.Message);
				return ActionResult.Success;
			}
			return ActionResult.Success;
		}

		#endregion  MinorUpgradeExecution
	}
}
