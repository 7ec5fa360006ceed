using System;
using System.Linq;

namespace ObbeZa
{
    // Constants and shared paths of the FT viewer
    public class RPCConstants
    {
        public enum MessageBoxType
        {
            OKBOX = 0,
            RETRYBOX = 1,
            CANCELBOX = 2,
            YESNOBOX = 3
        }

        // Current folder of the local (left) and remote (right) pane
        public static string LeftSourcePath = string.Empty;
        public static string RightSourcePath = string.Empty;

        // FileDetails.transfer_type / transfer_status values of the transfer report
        public const string FT_DOWNLOAD = "DOWNLOAD";
        public const string FT_SUCCESS = "SUCCESS";
        public const string FT_ABORTED = "ABORTED";

        // True when a host version such as "7.4" or "7.6.49" is later than minVersion; an empty or unreadable version is not
        public static bool IsHostVersionAbove(string hostVersion, string minVersion)
        {
            Version host;
            if (string.IsNullOrWhiteSpace(hostVersion) || !Version.TryParse(hostVersion.Trim().Contains(".") ? hostVersion.Trim() : hostVersion.Trim() + ".0", out host))
                return false;
            return host.CompareTo(new Version(minVersion)) > 0;
        }

        private static readonly Random random = new Random();

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }
    }
}
