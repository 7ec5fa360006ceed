using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CalvaBex.Common
{
    // Version and folder of the running program, and the Windows firewall rule check.
    public static class ApplicationUtils
    {
        public static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location); }
        }

        public static string GetProductVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
        }

        public static bool IsFirewallRuleExists(string ruleName, string applicationPath)
        {
            try
            {
                dynamic policy = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                foreach (dynamic rule in policy.Rules)
                {
                    if (string.Equals((string)rule.Name, ruleName, StringComparison.OrdinalIgnoreCase)
                        && string.Equals((string)rule.ApplicationName, applicationPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in checking the firewall rule " + ruleName + ": " + ex.Message);
            }
            return false;
        }
    }
}
