using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CalvaBex.Common
{
    // The slices that only the performance viewer (007) uses. Settings store: the settings file it reads
    // (a web launcher or integrating program names its own) and the recording size limit.
    public partial class ViewerFileStorage
    {
        public static string SettingsPath
        {
            get { return settingsPath; }
            set { settingsPath = value; }
        }

        // preferenceSettings.recording_size_limit in MB (written by the web settings), 0 when there is none.
        public long RecordingSizeLimit()
        {
            lock (fileLock)
            {
                try
                {
                    if (File.Exists(settingsPath))
                    {
                        JToken limit = JObject.Parse(File.ReadAllText(settingsPath)).SelectToken("preferenceSettings.recording_size_limit");
                        long value;
                        if (limit != null && long.TryParse(limit.ToString(), out value))
                            return value;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Error reading the recording size limit: " + ex.Message);
                }
                return 0;
            }
        }
    }

    public static partial class ApplicationUtils
    {
        // True when Windows Firewall has the named rule for this program (netsh advfirewall).
        public static bool IsFirewallRuleExists(string ruleName, string programPath)
        {
            try
            {
                var startInfo = new ProcessStartInfo("netsh", "advfirewall firewall show rule name=\"" + ruleName + "\" verbose")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 && output.IndexOf(programPath, StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error checking firewall rule " + ruleName + ": " + ex.Message);
                return false;
            }
        }
    }
}
