using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ObriTo
{
    /// <summary>Which kind of account is signed in; the web API base URL, which a setting may point elsewhere.</summary>
    public static class APIURLS
    {
        public static bool IsNewAccountLogin = false;

        /// <summary>Base of the helpdesk web API ([General Settings] HelpdeskAPIURL overrides it).</summary>
        public static string HelpdeskAPI
        {
            get
            {
                string url = new IniFile("RPCSettings.ini").Read("HelpdeskAPIURL", "General Settings");
                return string.IsNullOrEmpty(url) ? "https://web1.helpdesk.example/helpdesk-api/api/" : url.TrimEnd('/') + "/";
            }
        }
    }

    /// <summary>Role of the signed-in user, read by the window to enable the sub-user restrictions.</summary>
    public static class RPCApp
    {
        public static bool IsSubUser = false;
        public static string LoggedinUserAssignee = string.Empty;
    }

    public static class Program
    {
        public static int g_allowedHosts = 0;
    }

    public enum MachineStatus
    {
        OFFLINE = 0,
        ONLINE = 1,
        INSESSION = 2,
        MOVEDINGROUP = 3
    }

    /// <summary>Progress words that the performance viewer sends as "status|connectionId".</summary>
    public enum ConnectionProgressStatus
    {
        Connecting,
        Authenticating,
        AuthenticationCancelled,
        BrokerNotReady,
        HostNotReady,
        InvalidToken,
        ConnectionSuccess,
        HostInConnectionStateAsHostOffine,
        SwitchToRegularAsNoSuchHost,
        CodecInvalidTokenErrorSwitchToRegular,
        CodecWebsocketNotReadySwitchToRegular,
        Codec30TimeOutSwitchToRegular,
        Codec,
        CodecClosed,
        SendErrorReportStarted,
        PreviousErrorReportRequestInProgress,
        Codecpercentage,
        Codecuploadpath,
        Codecnoerrorreportstoupload,
        CodecErrorreportsendingfailed
    }

    /// <summary>Names of the Global\ events through which the viewer, its host-list service and its core viewers signal each other.</summary>
    public class PredefinedGlobalEvents
    {
        private static readonly object lockInstance = new object();
        private static PredefinedGlobalEvents instance;
        public static string PrefixForGlobalEvents = "RPCHD";

        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                lock (lockInstance)
                {
                    if (instance == null)
                    {
                        string prefix = new IniFile("RPCSettings.ini").Read("EventPrefix", "General Settings");
                        if (!string.IsNullOrEmpty(prefix))
                            PrefixForGlobalEvents = prefix;
                        instance = new PredefinedGlobalEvents();
                    }
                    return instance;
                }
            }
        }

        public string EVENT_FULL_REFRESH => @"Global\" + PrefixForGlobalEvents + "FullRefreshEvent";
        public string EVENT_INC_REFRESH => @"Global\" + PrefixForGlobalEvents + "IncRefreshEvent";
        public string EVENT_REMOVE_HOST => @"Global\" + PrefixForGlobalEvents + "RemoveHostEvent";
        public string EVENT_MESSAGE_TO_HOST => @"Global\" + PrefixForGlobalEvents + "MessageToHostEvent";
        public string EVENT_CHANGE_PK => @"Global\" + PrefixForGlobalEvents + "ChangePersonalKeyEvent";
        public string EVENT_SSO_CHANGE => @"Global\" + PrefixForGlobalEvents + "SSOChangeEvent";

        public string GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(string macID)
        {
            return @"Global\" + macID + "_" + PrefixForGlobalEvents + "PrintScreenEvent";
        }
    }

    /// <summary>The viewer's log under the name some files use.</summary>
    public static class Log
    {
        public static void WriteLogFile(string sExceptionName)
        {
            RPCSuiteLog.WriteLogFile(sExceptionName);
        }
    }

    public static class JALVERASuiteLog
    {
        public static void WriteLogFile(string sExceptionName)
        {
            RPCSuiteLog.WriteLogFile(sExceptionName);
        }
    }

    public static class RPCRegitryAPIs
    {
        /// <summary>Host key stored AES-encrypted (base64) in the settings; same key and IV as the file-transfer viewer.</summary>
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string value = string.Empty;
            if (string.IsNullOrEmpty(encryptedHostkey))
                return value;
            try
            {
                byte[] cipherBytes = Convert.FromBase64String(encryptedHostkey);
                using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
                using (ICryptoTransform transform = aesProvider.CreateDecryptor(Encoding.ASCII.GetBytes("AES_HOST_KEY_PLACEHOLDER_32BYTES"), Encoding.ASCII.GetBytes("IV_PLACEHOLDER16")))
                {
                    byte[] plainBytes = transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    value = Encoding.ASCII.GetString(plainBytes).TrimEnd('\0');
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.Message + "]");
            }
            return value;
        }
    }

    public static class ImpersonationUtils
    {
        /// <summary>Starts a program of the install folder for the signed-in desktop user; returns its process id.</summary>
        public static int LaunchAsCurrentUser(string commandLine, string exeName)
        {
            string arguments = commandLine.StartsWith(exeName) ? commandLine.Substring(exeName.Length).Trim() : commandLine;
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(App.InstallPath, exeName), arguments);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = App.InstallPath;
            return Process.Start(startInfo).Id;
        }
    }

    public class CountriesModel
    {
        public string status { get; set; }
        public int code { get; set; }
        public CountryListModel message { get; set; }
    }

    public class CountryListModel
    {
        public List<CountryModel> countryList { get; set; }
    }

    public class CountryModel
    {
        public string name { get; set; }
        public string calling_code { get; set; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OSVERSIONINFOEX
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
