using System.IO;

namespace Unwise
{
    /// <summary>
    /// Stand-in for Unwise.exe, the uninstaller that an older, non-Windows-Installer setup left
    /// beside its program; written from its caller, UninstallPreviousVersion, alone.
    /// "Unwise.exe /s LOG" silently removes each file that a line of LOG names (a full path a
    /// line), then LOG itself. It prints nothing and exits 0.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string sInstallLog = args[1];

            foreach (string sLine in File.ReadAllLines(sInstallLog))
            {
                string sFileName = sLine.Trim();
                if (sFileName.Length > 0 && File.Exists(sFileName))
                    File.Delete(sFileName);
            }

            File.Delete(sInstallLog);
            return 0;
        }
    }
}
