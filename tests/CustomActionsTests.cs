/*
 * Runs each installer custom action directly against a Session built from a fresh handle, sets the
 * properties that action reads, then checks the files, folders, registry values and session
 * properties it leaves behind. Each test instance gets its own temp root and handle. The
 * constructor wipes the registry keys the actions write, and Dispose deletes the root, so no test
 * sees another's leftovers. Actions that write a batch and then start it are expected to throw
 * Win32Exception, and their tests inspect the batch text instead. Actions that run an existing
 * batch are given an executable shell script that leaves a ".ran" mark.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Xunit;

namespace WIX_LifeView.Tests
{
    /// <summary>
    /// Calls each custom action as Windows Installer would, with a real Session over the msi.dll
    /// stand-in. Each test has its own session handle and its own folders under sRoot.
    /// </summary>
    public class CustomActionsTests : IDisposable
    {
        /// <summary>
        /// Settings key where the tests for RestoreRegistryData_Uninstall and
        /// MinorUpgradeCustomTasks read back the Language value.
        /// </summary>
        const string sSettingsKey = @"HKEY_CURRENT_USER\Software\zaltara\Illustration Software\zaltara\Settings";

        /// <summary>
        /// Pre-incremented by each instance, so the first test gets handle 101, the next 102, and
        /// so on. No test shares a handle with another, or with the handle 1 that the example
        /// runner uses.
        /// </summary>
        static int nextHandle = 100;

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name is one plain folder
        /// segment. Dispose deletes this folder.
        /// </summary>
        readonly string sRoot = Path.Combine(Path.GetTempPath(), "lifeview-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run per instance, before the constructor body. Passing false for
        /// ownsHandle keeps the session from claiming the handle as its own.
        /// </summary>
        readonly Session session = Session.FromHandle((IntPtr)(++nextHandle), false);

        // The registry is shared by every test and run, so what the actions write is cleared first.
        public CustomActionsTests()
        {
            // DeleteSubKeyTree with throwOnMissingSubKey set to false treats an absent key as no
            // error, so a first run on a clean registry passes. The list covers the extension and
            // document class keys of all three channels.
            foreach (string sKey in new[] { ".lvqi", ".lwqi", ".lgqi", "LifeView.Document.2", "LifeViewZALTANEX.Document.2", "LifeViewGW.Document.2" })
                Registry.ClassesRoot.DeleteSubKeyTree(sKey, false);
            // Both the user and the machine vendor trees are cleared, along with the installer
            // policy key. The policy-key test asserts that this key is absent, so it must not
            // survive from an earlier test.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\zaltara", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\zaltara", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Policies\Microsoft\Windows\Installer", false);
        }

        /// <summary>
        /// xUnit calls this after each test. The deletion is recursive, so the nested folders built
        /// by Folder and Touch go with the root.
        /// </summary>
        public void Dispose()
        {
            // Tests that never call Folder or Touch create no root, so the folder is deleted only
            // if it exists.
            if (Directory.Exists(sRoot))
                Directory.Delete(sRoot, true);
        }

        // A folder under sRoot, returned with the trailing separator the actions expect.
        string Folder(string sName)
        {
            // Folder("prev") gives "<root>/prev/". Tests append file names straight onto the
            // result, and CreateDirectory also builds intermediate folders for nested names such
            // as "app/dbconv".
            string sPath = Path.Combine(sRoot, sName) + "/";
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        /// <summary>
        /// Returns its path, so calls can nest; the Install.log setup builds the log's text from
        /// the paths of the files it lists.
        /// </summary>
        static string Touch(string sPath, string sText = "x")
        {
            // Creates the parent folders first, so names like "Market/..." or "eApp/xml/a.xml"
            // need no separate Folder call.
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllText(sPath, sText);
            return sPath;
        }

        // A payload batch given as an executable script that leaves a mark beside itself.
        static void MarkingScript(string sPath)
        {
            // $0 is the script's own path, so the mark lands at the batch path plus ".ran".
            // WaitForExit ensures the execute bit is set before the action tries to run the
            // script.
            Touch(sPath, "#!/bin/sh\ntouch \"$0.ran\"\n");
            Process.Start("chmod", "+x \"" + sPath + "\"").WaitForExit();
        }

        // QuotesExport, QuotesImport and UnregisterDotNetAssemblies write a batch and start it.
        // Linux won't start a file without its execute bit, so the launch throws Win32Exception:
        // their tests check what was done before it, the batch's exact text included.

        [Theory]
        [InlineData("ZALTANEX", "1033", "Quotes63ZALTANEX.mdb", "dbExport63ZALTANEX.exe", "E 1 dbconv 0")]
        [InlineData("GW", "1033", "Quotes63.mdb", "dbExport63.exe", "E 0 dbconv 0")]
        [InlineData("", "1036", "Quotes63.mdb", "dbExport63.exe", "F 0 dbconv 0")]
        public void QuotesExport_CopiesQuotesAndExporterThenStartsBatch(string sChannel, string sLanguage, string sQuotes, string sExe, string sCommand)
        {
            // Rows give the expected mapping: language 1033 gives E and 1036 gives F. Only the
            // first row's channel gets the suffixed quotes file, the suffixed exporter and flag 1.
            string sPrev = Folder("prev"), sApp = Folder("app");
            Touch(sPrev + "Quotes.mdb", "quotes");
            Touch(sApp + sExe);
            session["PREV_VER_DIR"] = sPrev;
            session["APPDIR"] = sApp;
            session["CHANNEL_NAME"] = sChannel;
            session["PREV_MAJOR_VER_SUFFIX"] = "63";
            session["ProductLanguage"] = sLanguage;

            // Copying and batch writing happen before the launch, so their results can still be
            // checked after the throw.
            Assert.Throws<Win32Exception>(() => CustomActions.QuotesExport(session));

            // Quotes.mdb is copied from the previous folder into APPDIR under the channel's name,
            // and the exporter is copied the other way. The batch switches to its own folder
            // through %~dp0 and then runs the exporter.
            Assert.Equal("quotes", File.ReadAllText(sApp + sQuotes));
            Assert.True(File.Exists(sPrev + sExe));
            Assert.Equal("cd /d \"%~dp0\"" + Environment.NewLine + sExe + " " + sCommand, File.ReadAllText(sPrev + "dbExport.bat"));
        }

        [Fact]
        public void QuotesExport_WithoutPreviousFolderOrQuotes_DoesNothingAndSucceeds()
        {
            string sPrev = Folder("prev"), sApp = Folder("app");
            Touch(sApp + "dbExport63.exe");
            session["APPDIR"] = sApp;
            session["PREV_MAJOR_VER_SUFFIX"] = "63";

            // A previous folder that does not exist ends the action with Success and nothing
            // copied.
            session["PREV_VER_DIR"] = sRoot + "/none/";
            Assert.Equal(ActionResult.Success, CustomActions.QuotesExport(session));

            // Quotes.mdb is missing: the IOException is logged and the action still succeeds.
            session["PREV_VER_DIR"] = sPrev;
            Assert.Equal(ActionResult.Success, CustomActions.QuotesExport(session));
            // Neither copy happened: the previous folder stays empty, and APPDIR holds only the
            // exporter.
            Assert.Empty(Directory.GetFiles(sPrev));
            Assert.Single(Directory.GetFiles(sApp));
        }

        [Theory]
        [InlineData("", "1033", "dbImport84.exe E 0 dbconv 0")]
        [InlineData("ZALTANEX", "1033", "dbImport84ZALTANEX.exe E 1 dbconv 0")]
        [InlineData("GW", "1036", "dbImport84GW.exe F 2 dbconv 0")]
        public void QuotesImport_WritesImportBatchAndStartsIt(string sChannel, string sLanguage, string sCommand)
        {
            string sApp = Folder("app");
            // The dbconv subfolder is what lets the import proceed; the WithoutDbconv test leaves
            // it out.
            Folder("app/dbconv");
            session["APPDIR"] = sApp;
            session["CHANNEL_NAME"] = sChannel;
            session["CURR_MAJOR_VER_SUFFIX"] = "84";
            session["ProductLanguage"] = sLanguage;

            Assert.Throws<Win32Exception>(() => CustomActions.QuotesImport(session));

            // Unlike the export batch, this batch sits in APPDIR itself. Its second number is 0, 1
            // or 2 across the three rows' channels.
            Assert.Equal("cd /d \"%~dp0\"" + Environment.NewLine + sCommand, File.ReadAllText(sApp + "dbImport.bat"));
        }

        [Fact]
        public void QuotesImport_WithoutDbconv_DoesNothing()
        {
            string sApp = Folder("app");
            session["APPDIR"] = sApp;

            // Without dbconv the action still returns Success, but it writes no batch.
            Assert.Equal(ActionResult.Success, CustomActions.QuotesImport(session));
            Assert.False(File.Exists(sApp + "dbImport.bat"));
        }

        [Fact]
        public void LifeViewIsRunningCheck_WithNoLifeViewRunning_LeavesExitUnset()
        {
            // No matching process is running here, so the property is expected to stay unset, and
            // an unset property reads back as "".
            session["PREV_MAJOR_VERSION"] = "4.9";

            Assert.Equal(ActionResult.Success, CustomActions.LifeViewIsRunningCheck(session));
            Assert.Equal("", session["EXIT_INSTALLATION"]);
        }

        [Theory]
        [InlineData("No", new[] { "Unwise.exe" })]
        [InlineData("Yes", new[] { "Install.log", "Unwise.exe", "LifeView.exe", "Quotes.mdb" })]
        public void UninstallPreviousVersion_RunsUnwiseOnlyForOlderSetups(string sIsWI, string[] sLeft)
        {
            string sPrev = Folder("prev");
            // Copies the uninstaller build from the test output folder, so that executable must be
            // built alongside the tests.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Unwise.exe"), sPrev + "Unwise.exe");
            // The inner Touch calls create both files first; their paths, one per line, become the
            // log's text.
            Touch(sPrev + "Install.log", Touch(sPrev + "LifeView.exe") + "\n" + Touch(sPrev + "Quotes.mdb") + "\n");
            session["PREV_VER_DIR"] = sPrev;
            session["PREV_INSTALL_IS_WI"] = sIsWI;

            Assert.Equal(ActionResult.Success, CustomActions.UninstallPreviousVersion(session));

            // With "No" the previous setup was not Windows Installer, so the uninstaller runs and
            // deletes the two listed files and the log, leaving only itself. With "Yes" all four
            // files remain. The count check rules out anything extra.
            Assert.Equal(sLeft.Length, Directory.GetFiles(sPrev).Length);
            foreach (string sName in sLeft)
                Assert.True(File.Exists(sPrev + sName), sName);
        }

        [Fact]
        public void UninstallPreviousVersion_WithoutPreviousFolder_DoesNothing()
        {
            // A missing previous folder gives Success with nothing run.
            session["PREV_VER_DIR"] = sRoot + "/none/";

            Assert.Equal(ActionResult.Success, CustomActions.UninstallPreviousVersion(session));
        }

        [Fact]
        public void SetApplicationRegistryPermission_RunsPermissionBatch()
        {
            string sApp = Folder("app");
            // The assert runs right after the call returns, so it relies on the batch having
            // finished by then.
            MarkingScript(sApp + "SetRegistryPermission.bat");
            session["APPDIR"] = sApp;

            Assert.Equal(ActionResult.Success, CustomActions.SetApplicationRegistryPermission(session));
            Assert.True(File.Exists(sApp + "SetRegistryPermission.bat.ran"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RegisterDotNetAssemblies_RunsBatchOnlyBesideRegAsm(bool bRegAsm)
        {
            string sApp = Folder("app");
            // The same script is present in both rows; only the presence of RegAsm.exe decides
            // whether the mark appears.
            MarkingScript(sApp + "RegDotNetAssemblies.bat");
            if (bRegAsm)
                Touch(sApp + "RegAsm.exe");
            session["APPDIR"] = sApp;

            Assert.Equal(ActionResult.Success, CustomActions.RegisterDotNetAssemblies(session));
            Assert.Equal(bRegAsm, File.Exists(sApp + "RegDotNetAssemblies.bat.ran"));
        }

        [Fact]
        public void UnregisterDotNetAssemblies_WritesUnregisterBatchAndStartsIt()
        {
            string sApp = Folder("app");
            session["APPDIR"] = sApp;

            Assert.Throws<Win32Exception>(() => CustomActions.UnregisterDotNetAssemblies(session));

            // The batch changes to the framework folder and unregisters two assemblies found
            // relative to APPDIR through %~dp0. The double space after RegAsm.exe is part of the
            // expected text.
            Assert.Equal("cd /d \"c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\\"" + Environment.NewLine
                       + "RegAsm.exe  /u \"%~dp0RemotingLifeViewServer.dll\"" + Environment.NewLine
                       + "RegAsm.exe  /u \"%~dp0eapp\\appvantageintegrator.dll\"",
                         File.ReadAllText(sApp + "UnregDotNetAssemblies.bat"));
        }

        [Theory]
        [InlineData("1033", "0")]
        [InlineData("1036", "1")]
        [InlineData("1031", "0")]
        public void CustomPrepTasks_SetsUserLanguage(string sLanguage, string sUserLanguage)
        {
            // 1036 maps to "1"; both other languages tested, 1033 and 1031, map to "0".
            session["ProductLanguage"] = sLanguage;

            Assert.Equal(ActionResult.Success, CustomActions.CustomPrepTasks(session));
            Assert.Equal(sUserLanguage, session["USER_LANGUAGE"]);
        }

        [Fact]
        public void CustomCleanup_DeletesSetupHelpersAndPreviousSetup()
        {
            string sApp = Folder("app"), sPrev = Folder("prev");
            // All five helper files should go while the application exe stays. In the previous
            // folder, only the setup whose name carries suffix and channel ("84GW") is removed;
            // the one with "84" alone stays.
            foreach (string sName in new[] { "Regini.exe", "LifeView.ini", "RegAsm.exe", "RegDotNetAssemblies.bat", "SetRegistryPermission.bat" })
                Touch(sApp + sName);
            Touch(sApp + "LifeView.exe");
            Touch(sPrev + "LifeView_84GW_Setup.exe");
            Touch(sPrev + "LifeView_84_Setup.exe");
            session["APPDIR"] = sApp;
            session["PREV_VER_DIR"] = sPrev;
            session["CURR_MAJOR_VER_SUFFIX"] = "84";
            session["CHANNEL_NAME"] = "GW";

            Assert.Equal(ActionResult.Success, CustomActions.CustomCleanup(session));

            // GetFiles returns paths built on the given folder string, so they compare equal to
            // sApp plus the name.
            Assert.Equal(new[] { sApp + "LifeView.exe" }, Directory.GetFiles(sApp));
            Assert.Equal(new[] { sPrev + "LifeView_84_Setup.exe" }, Directory.GetFiles(sPrev));
        }

        // CustomCleanup_UNINSTALL finds APPDIR's parent by splitting on '\', so APPDIR is given
        // with a '\' before its last folder; MONO_IOMAP=all reads it as '/'.

        [Fact]
        public void CustomCleanup_UNINSTALL_DeletesLeftoversButKeepsFolderWithUsersFile()
        {
            // A two-level folder gives the app folder a parent that the action may remove.
            string sApp = Folder("zaltara/LifeView");
            // Covers the channel's Market file, the previous suffix's quotes file, batches, patch
            // backups, files found only by extension, and folder contents such as eApp/xml and
            // presentation.
            string[] sGone = { "Market/Version_gw.xml", "Quotes63.mdb", "dbImport.bat", "Patch.bat", "Quotes.mdb", "QuotesPatch.mdb",
                               "eApp/xml/a.xml", "report.pdf", "work.tmp", "presentation/deck.ppt" };
            foreach (string sName in sGone)
                Touch(sApp + sName);
            // A file the action does not know about, which keeps the app folder alive.
            Touch(sApp + "MyNotes.txt");
            session["APPDIR"] = sRoot + "/zaltara\\LifeView\\";
            session["CHANNEL_NAME"] = "GW";
            session["PREV_MAJOR_VER_SUFFIX"] = "63";

            Assert.Equal(ActionResult.Success, CustomActions.CustomCleanup_UNINSTALL(session));

            foreach (string sName in sGone)
                Assert.False(File.Exists(sApp + sName), sName);
            // Only eApp survives as a subfolder, and its emptied xml folder is kept too; Market
            // and presentation are removed.
            Assert.Equal(new[] { sApp + "eApp" }, Directory.GetDirectories(sApp));
            Assert.True(Directory.Exists(sApp + "eApp/xml"));
            Assert.True(File.Exists(sApp + "MyNotes.txt"));
        }

        [Fact]
        public void CustomCleanup_UNINSTALL_RemovesEmptiedFoldersThenAppFolderAndParent()
        {
            string sApp = Folder("zaltara/LifeView");
            // Here every file belongs to the action's own lists, and the language SaveData and
            // LSTest folders are empty. So once emptied folders are removed, the app folder and
            // its parent go as well.
            Touch(sApp + "Market/Version_zaltanex.xml");
            Touch(sApp + "Quotes63ZALTANEX.mdb");
            Folder("zaltara/LifeView/lifescripter/en/SaveData");
            Folder("zaltara/LifeView/lifescripter/fr/SaveData");
            Folder("zaltara/LifeView/LSTest");
            Touch(sApp + "presentation/deck.ppt");
            session["APPDIR"] = sRoot + "/zaltara\\LifeView\\";
            session["CHANNEL_NAME"] = "ZALTANEX";
            session["PREV_MAJOR_VER_SUFFIX"] = "63";

            Assert.Equal(ActionResult.Success, CustomActions.CustomCleanup_UNINSTALL(session));

            Assert.False(Directory.Exists(sRoot + "/zaltara"));
        }

        [Theory]
        [InlineData("", ".lvqi", "LifeView.Document.2", "zaltara LifeView Document")]
        [InlineData("ZALTANEX", ".lwqi", "LifeViewZALTANEX.Document.2", "zaltara LifeView ZALTANEX Document")]
        [InlineData("GW", ".lgqi", "LifeViewGW.Document.2", "zaltara LifeView GW Document")]
        public void SetFileAssociationRegistry_AssociatesChannelDocuments(string sChannel, string sExtention, string sClassName, string sDescription)
        {
            string sApp = Folder("app");
            session["APPDIR"] = sApp;
            session["CHANNEL_NAME"] = sChannel;

            Assert.Equal(ActionResult.Success, CustomActions.SetFileAssociationRegistry(session));

            string sClassKey = @"HKEY_CLASSES_ROOT\" + sClassName;
            // Each row maps a channel to its extension, class name and description. The
            // extension's default value names the class, the icon uses index 0 of the exe, and the
            // open command quotes both the exe path and %1.
            Assert.Equal(sClassName, Registry.GetValue(@"HKEY_CLASSES_ROOT\" + sExtention, "", null));
            Assert.Equal(sDescription, Registry.GetValue(sClassKey, "", null));
            Assert.Equal(sApp + "LifeView.exe,0", Registry.GetValue(sClassKey + @"\DefaultIcon", "", null));
            Assert.Equal("\"" + sApp + "LifeView.exe\" \"%1\"", Registry.GetValue(sClassKey + @"\shell\open\command", "", null));
        }

        [Fact]
        public void RestoreRegistryData_Uninstall_PointsBackAtPreviousVersion()
        {
            string sPrev = Folder("prev");
            // The policy key is created so the action has somewhere to write SecureRepairPolicy;
            // the test after this one leaves it out.
            Registry.LocalMachine.CreateSubKey(@"Software\Policies\Microsoft\Windows\Installer").Close();
            session["USER_LANGUAGE"] = "1";
            session["CHANNEL_NAME"] = "ZALTANEX";
            session["PREV_VER_DIR"] = sPrev;
            session["PREV_MAJOR_VERSION"] = "4.8.7";

            Assert.Equal(ActionResult.Success, CustomActions.RestoreRegistryData_Uninstall(session));

            string sClassKey = @"HKEY_CLASSES_ROOT\LifeViewZALTANEX.Document.2";
            // GetValue returns long for a QWORD and int for a DWORD. So Language is expected as
            // QWORD 1 from USER_LANGUAGE "1", and SecureRepairPolicy as DWORD 2.
            Assert.Equal(1L, Registry.GetValue(sSettingsKey, "Language", null));
            Assert.Equal("LifeViewZALTANEX.Document.2", Registry.GetValue(@"HKEY_CLASSES_ROOT\.lwqi", "", null));
            Assert.Equal("zaltara LifeView ZALTANEX Document", Registry.GetValue(sClassKey, "", null));
            // The association now points at the previous folder's exe rather than the one this
            // install set.
            Assert.Equal(sPrev + "LifeView.exe,0", Registry.GetValue(sClassKey + @"\DefaultIcon", "", null));
            Assert.Equal("\"" + sPrev + "LifeView.exe\" \"%1\"", Registry.GetValue(sClassKey + @"\shell\open\command", "", null));
            // CurrentVersion is copied from PREV_MAJOR_VERSION.
            Assert.Equal("4.8.7", Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\zaltara\LifeView", "CurrentVersion", null));
            Assert.Equal(2, Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\Installer", "SecureRepairPolicy", null));
        }

        [Fact]
        public void RestoreRegistryData_Uninstall_WithoutPreviousFolderOrPolicyKey_LeavesThemAlone()
        {
            // A marker value that shows the association is left untouched when the previous folder
            // is missing.
            Registry.SetValue(@"HKEY_CLASSES_ROOT\LifeView.Document.2\DefaultIcon", "", "kept");
            session["USER_LANGUAGE"] = "0";
            session["PREV_VER_DIR"] = sRoot + "/none/";
            session["PREV_MAJOR_VERSION"] = "4.8.7";

            Assert.Equal(ActionResult.Success, CustomActions.RestoreRegistryData_Uninstall(session));

            Assert.Equal("kept", Registry.GetValue(@"HKEY_CLASSES_ROOT\LifeView.Document.2\DefaultIcon", "", null));
            Assert.Null(Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\zaltara\LifeView", "CurrentVersion", null));
            // The action must not create the policy key itself.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Policies\Microsoft\Windows\Installer"));
        }

        [Theory]
        [InlineData(@"C:\Program Files\zaltara\LifeView 4.9.19.1\", "Yes")]
        [InlineData("", "")]
        public void CheckIsMinorUpgrade_DetectsInstalledVersion(string sCurrentDir, string sDetected)
        {
            // A non-empty directory gives "Yes", and an empty one leaves the property empty.
            session["REG_CURRENT_VER_DIR"] = sCurrentDir;

            Assert.Equal(ActionResult.Success, CustomActions.CheckIsMinorUpgrade(session));
            Assert.Equal(sDetected, session["DETECTED_MINOR_UPGRADE"]);
        }

        [Theory]
        [InlineData("#1", 1L)]
        [InlineData("#2", null)]
        public void MinorUpgradeCustomTasks_WritesOnlyEnglishOrFrench(string sRegLanguage, object oLanguage)
        {
            // Values carry the "#" prefix that Windows Installer gives DWORD registry reads. "#1"
            // leads to QWORD 1, while "#2" writes nothing, so GetValue falls back to null.
            session["REG_CURRENT_LANGUAGE"] = sRegLanguage;

            Assert.Equal(ActionResult.Success, CustomActions.MinorUpgradeCustomTasks(session));
            Assert.Equal(oLanguage, Registry.GetValue(sSettingsKey, "Language", null));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BackupQuotesForPatch_CopiesQuotesOverOldBackup(bool bQuotes)
        {
            string sApp = Folder("app");
            // The old backup holds "old". When Quotes.mdb exists it overwrites the backup with
            // "new"; otherwise the old backup stays.
            Touch(sApp + "QuotesPatch.mdb", "old");
            if (bQuotes)
                Touch(sApp + "Quotes.mdb", "new");
            session["APPDIR"] = sApp;

            Assert.Equal(ActionResult.Success, CustomActions.BackupQuotesForPatch(session));
            Assert.Equal(bQuotes ? "new" : "old", File.ReadAllText(sApp + "QuotesPatch.mdb"));
        }
    }
}
