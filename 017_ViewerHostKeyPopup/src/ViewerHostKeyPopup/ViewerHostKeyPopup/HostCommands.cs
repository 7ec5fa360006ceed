using System;
using System.Diagnostics;
using ViewerHostKeyPopup;

namespace TalroLorCommands
{
    /// <summary>
    /// System commands the popup runs for the host: restart (optionally into safe mode with networking) after 30 seconds.
    /// </summary>
    public static class HostCommands
    {
        public static void Restart(bool safeMode)
        {
            if (safeMode)
            {
                Run("bcdedit.exe", "/set {current} safeboot network");
            }
            Run("shutdown.exe", "/r /f /t 30");
        }

        public static int Run(string fileName, string arguments)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    Log.WriteLogFile("Command : " + fileName + " " + arguments + " exit code " + process.ExitCode);
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Command " + fileName + " : " + ex.Message);
                return -1;
            }
        }
    }
}
