/*
 * Starts a viewer process for file transfer, printing or a command line, and holds its
 * process-wide state in static fields. OnStartup reads several INI files and picks a product label
 * from the executable name. It then base64-decodes positional command-line arguments and reads
 * per-host settings from the INI section named by the host MAC id. When eight or more arguments
 * are given, it also installs exception logging and kills any older process of the same name
 * serving the same host. The per-index flag dictionaries are read through the static getters,
 * changed by the UDP switch helpers and emptied per index by ClearAllValuesFromDicAfterTransfer.
 */
using Microsoft.Win32;
using ObbeZa;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;

namespace ObbeZa
{
    public partial class App : Application
    {
        #region variables

        public static System.Windows.WindowState FTMainWindowState;
        /// <summary>
        /// Set first thing in OnStartup. A count of 0 makes the process exit, exactly 4 takes the
        /// short parsing path, and 8 or more takes the full path, the only one that finishes
        /// booting.
        /// </summary>
        public static int NoOfArguements = 0;
        /// <summary>
        /// In the four-argument path IP is the decoded first argument. With eight or more arguments
        /// it is replaced by FTHostIPAddress from the host's INI section. hostOsType is the HostOS
        /// value from that section and is compared as text, such as "2", "4" or "6".
        /// </summary>
        public static string IP = string.Empty, hostOsType = string.Empty;
        /// <summary>
        /// port is the decoded second argument plus 33 when it is nonzero, so 5000 becomes 5033.
        /// The eight-argument path later overwrites it with 6003.
        /// </summary>
        public static int port = 0, iAuthRetry = 0;
        /// <summary>
        /// Set true only when the decoded third argument is 1. The four-argument path sets it false
        /// for any other value. The full path sets it false only for mode values it does not
        /// handle, and modes 2 to 10 leave it as it was.
        /// </summary>
        public static bool IsServer = false;
        /// <summary>
        /// Normalized connection type. In the full path, values 1 to 5 stay as decoded, 9 and 11
        /// fold into 3, 10 and 12 fold into 4, and anything else becomes 0. ViewerModule and
        /// IsPerformanceViewerFT keep what the folded codes meant.
        /// </summary>
        public static int connType = 0;
        /// <summary>
        /// Only a default, because OnStartup replaces it with the ProductVersion value read from
        /// the settings INI.
        /// </summary>
        public static string ProductVersion = "7.6.90";
        /// <summary>
        /// username comes from argument 4 and is also copied to proxyTopic. hostMacID comes from
        /// argument 5 and names the INI section used for every per-host setting read at startup.
        /// </summary>
        public static string username = string.Empty, hostMacID = string.Empty, connFromMacIdOrHostdesc = string.Empty, hostdesc = string.Empty, Viewerdesc = string.Empty;
        /// <summary>
        /// After startup both fields hold the same decoded host description as hostdesc.
        /// </summary>
        public static string encodinghostdesc = string.Empty, decodedhostdesc = string.Empty;
        /// <summary>
        /// hostkey is decoded argument 7. OrginalHostkey is that value base64-decoded a second time
        /// when the host's IsHostPKUnicode flag is "1", and otherwise a plain copy of it.
        /// </summary>
        public static string hostkey = string.Empty, OrginalHostkey = string.Empty;
        /// <summary>
        /// True only when the host section's ispkdefault value is exactly "true".
        /// </summary>
        public static bool IsPersonalKeyDefault = false;
        /// <summary>
        /// token is copied from argument 11 without decoding. proxy comes from argument 12 unless
        /// there are exactly 14 arguments, and may be replaced by a suite best proxy.
        /// FreePortFromSuite is set only for connection type 3.
        /// </summary>
        public static string proxyTopic = string.Empty, token = string.Empty, proxy = string.Empty, FreePortFromSuite = string.Empty;
        public static string BestViewerAndHostProxy = string.Empty;
        public static string dataPath = string.Empty;
        public static string scriptHostDesc = string.Empty;
        /// <summary>
        /// Decoded from argument 9; a built-in broker name is used when that argument is absent or
        /// decodes to empty text.
        /// </summary>
        public static string WebSocketBroker = string.Empty;
        public static string hostVersion = string.Empty;

        /// <summary>
        /// Per-transfer status flags keyed by an int index. A missing key reads as false through
        /// the matching getter, and ClearAllValuesFromDicAfterTransfer removes the index from all
        /// thirteen of these dictionaries.
        /// </summary>
        public static Dictionary<int, bool> V2HDestPerIssueDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VPartialTransferFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VSourcePerIssueDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HReadFailureDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> abortFTDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> stopFTDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VStopDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HSkippedFilesDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VSkippedFilesDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VUnsupportedFilesDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> abortInsufficientSpaceDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> FileNotExistDic = new Dictionary<int, bool>();

        /// <summary>
        /// Starts true. The full startup path sets it false for modes 2, 4, 5 and 10 when the
        /// connection type is 1 or 2; mode 2 also requires that the host OS is neither "6" nor "4".
        /// </summary>
        public static bool CheckForInsufficientSpace = true;

        /// <summary>
        /// dragDropPath is decoded from argument 13 for modes 3 and 4. CopiedItemsPath is decoded
        /// from the same slot for modes 5 to 8. Each is read only when there are more than 13
        /// arguments.
        /// </summary>
        public static string dragDropPath = string.Empty;
        public static string CopiedItemsPath = string.Empty;
        /// <summary>
        /// The two log flags are set when debugftlog or createdebugftlog reads "1" in General
        /// Settings.
        /// </summary>
        public static bool suiteLaunch = true, SuiteReconnect = false, AuthFailed = false, TestingLogEnable=false, CreateMultipleLogEnable = false, bFipsAlgorithm = false;
        /// <summary>
        /// Written only by IsWindows8andAbove, and only ever set to true.
        /// </summary>
        public static bool IsWindows8orAbove = false;

        /// <summary>
        /// ViewerLocalIP - Copies Viewer IP from JALVERASettings, used while viewer local ip (display & info msg) 
        /// ViewerPublicIP - Copies Viewer IP from JALVERASettings, used while viewer public ip (Viewer Log)
        /// HostPublicIP - Copies Host PublicIP from HostsSettings, used while displaying host public ip (Host Log)
        /// </summary>
        public static string ViewerLocalIP = string.Empty, ViewerPublicIP = string.Empty, HostPublicIP = string.Empty;
        public static string ViewerHostDec = string.Empty;
        /// <summary>
        /// Copy of MACID made during boot, after MACID has been read or computed.
        /// </summary>
        public static string viewermacid = string.Empty;
        /// <summary>
        /// Read from the ID key in General Settings. When that key is empty, the id is computed by
        /// GetMACAddress and written back, so later launches reuse the same value.
        /// </summary>
        public static String MACID = string.Empty;
        /// <summary>
        /// The host OS credentials come from the last two arguments when there are exactly 14, 15
        /// or 16 arguments; otherwise they stay empty.
        /// </summary>
        public static String hostOSUser = string.Empty;
        public static String hostOSPass = string.Empty;
        public static string EnteredUserName = string.Empty;
        public static string strProductname = String.Empty;
        public static string ViewerEmailAddress = string.Empty;

        /// <summary>
        /// True only for the command-line module when the host OS value is "2".
        /// </summary>
        public static bool ISHostMAC = false;

        public static string CurrentPath = String.Empty;

        #region Multiple File Transfer

        public static string previousFile1 = String.Empty, previousFile2 = String.Empty;

        public static bool IsFTUIOpen = true;

        public static bool IsCMDUIOpen = true;

        /// <summary>
        /// Per-connection socket state keyed by connection index. The check helpers set
        /// IsWebSocketFreeDic and IsUdpSocketFreeDic to opposite values for a connection; only
        /// UpdateSocketFreeDic sets both true.
        /// </summary>
        public static Dictionary<int, bool> IsWebSocketFreeDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> IsUdpSocketFreeDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> IsUdpConnectionDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> IsEnableUdpConnectionDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> V2HSwitchToUdpDic = new Dictionary<int, bool>();
        public static Dictionary<int, bool> H2VSwitchToUdpDic = new Dictionary<int, bool>();


        #endregion

        public static List<FolderItem> specialFolderList = new List<FolderItem>();
        public static List<string> JsonArray = new List<string>();

        /// <summary>
        /// Built during boot from a product and module prefix, MACID, an underscore and hostMacID.
        /// It stays empty when the product label is empty.
        /// </summary>
        public static string uniqueid = string.Empty;

        /// <summary>
        /// Computed from the raw arguments before the product label is chosen, so it depends only
        /// on the event prefix, the connection type argument and the host description argument.
        /// </summary>
        public static string FtViewerLogFileName = string.Empty;
        public static bool bSupportMultipleFT = true;

        public static bool bUseOldWebsocket = false;
        public static bool bByPassCertificateValidation = false;

        /// <summary>
        /// Both values are base64-decoded from General Settings and read as ASCII text.
        /// </summary>
        public static string LanDataIV = string.Empty, LanDatayek = string.Empty;

        /////////////////////////////////////////
        /// CMD
        /// 
        public static bool CMDLaunch = true;
        /// <summary>
        /// Stays FileTransfer unless the connection type is 5 (Printer) or 9 or 10 (CommandLine).
        /// </summary>
        public static ModuleType ViewerModule = ModuleType.FileTransfer;
        public static CmdReconnect ReconnectionHost = CmdReconnect.Reconnect;
        public static bool bCmdCloseCalled = false;
        public static bool bDummyThreadResponse = true;
        public static bool bUserConnect = true;
        public static readonly object objLock = new object();
        /// <summary>
        /// Suite
        /// </summary>
        public static bool IsPerformanceViewerFT = false;
        /// <summary>
        /// Set from one-shot flags in the host's INI section, which OnStartup deletes right after
        /// reading.
        /// </summary>
        public static bool IsMessageToViaSuite = false;
        public static bool IsMessageToViaSuitePipe = false;
        /// <summary>
        /// Filled by ParseSchedulerHostDetails from keys that carry an _ft or _cl suffix for suite
        /// connections.
        /// </summary>
        public static bool IsSchedulerHost = false, IsShowSchedulerNofications = false;
        public static string ResourceUid = string.Empty, SchedulerUid = string.Empty, ResourceSettings = string.Empty; 
        public static string SchedulerSettings = string.Empty, ScheduledStartTime = string.Empty, ScheduledEndTime = string.Empty;
        public static string SessionDisconnectOnScheduleEnd = string.Empty;
        /// <summary>
        /// Parsed only for suite connections that are not performance viewers and whose
        /// session-disconnect flag is "1". int.TryParse leaves it at 0 when the text is not a
        /// number.
        /// </summary>
        public static int NotifyUserBeforeSessionEndMinutes = 0;
        public static string SelectedPrinter = string.Empty, DefaultPrinter = string.Empty;
        public static bool P2LP = false;
        public static bool P2D = false;
        /////////////////////////////////////
        /// DataPath Access
        /// 
        public static bool bContinue = false;
        public static bool bCancel = false;
        /// <summary>
        /// Host version Above 7555
        /// </summary>
        public static int m_iFTHostVersion = 0;
        public static int iMaxFilePathLength = 248;
        #endregion FIELDS

        #region OS info

        /// <summary>
        /// Managed form of the Win32 extended version record that GetVersionEx fills. Field order
        /// and sizes must match the native layout, and szCSDVersion is marshaled inline as a
        /// 128-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {

            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        /// <summary>
        /// Declared without a CharSet, so the ANSI form of the record is marshaled. The size placed
        /// in dwOSVersionInfoSize is therefore taken from this same struct.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Values of wProductType that GetOSName compares: workstation, domain controller and
        /// server.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /**
        * returns the os name with edition
        * @return 
        */
        public static string GetOSName()
        {
            // Builds a readable Windows name from Environment.OSVersion. Platform and major/minor
            // select the family; for NT 5.2, 6.0 to 6.3 and 10 the wProductType from GetVersionEx
            // separates server, domain controller and workstation names. Versions not listed, such
            // as NT 5.3, return "UNKNOWN".
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();

            OperatingSystem os = Environment.OSVersion;

            // GetVersionEx reads this size to learn which record layout it is filling, so it has
            // to be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            // If the call throws, the record stays zeroed. A wProductType of 0 matches neither
            // server constant, so every branch below falls to its workstation name.
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            String osName = "UNKNOWN";
            switch (os.Platform)
            {
                case System.PlatformID.Win32Windows:
                    {
                        switch (os.Version.Minor)
                        {
                            case 0:
                                osName = "Windows 95";
                                break;

                            case 10:
                                if (os.Version.Revision.ToString() == "2222A")
                                {
                                    osName = "Windows 98 Second Edition";
                                }
                                else
                                {
                                    osName = "Windows 98";
                                }
                                break;

                            case 90:
                                osName = "Windows Me";
                                break;
                        }

                        break;
                    }

                case PlatformID.Win32NT:
                    {
                        switch (os.Version.Major)
                        {
                            case 3:
                                osName = "Windows NT 3.51";
                                break;

                            case 4:
                                osName = "Windows NT 4.0";
                                break;

                            case 5:
                                if (os.Version.Minor == 0)
                                {
                                    osName = "Windows 2000";
                                }
                                else if (os.Version.Minor == 1)
                                {
                                    osName = "Windows XP";
                                }
                                else if (os.Version.Minor == 2)
                                {
                                    try
                                    {
                                        // For example, version 5.2 with wProductType 3 gives the
                                        // Server 2003 name, 2 gives the domain controller name and
                                        // 1 gives "Windows XP".
                                        if (osVersionInfo.wProductType == (byte)VER_NT_SERVER)
                                        {
                                            osName = "Windows Server 2003 (or 2003 R2)";
                                        }
                                        else if (osVersionInfo.wProductType == (byte)VER_NT_DOMAIN_CONTROLLER)
                                        {
                                            osName = "Windows Server 2003 (or 2003 R2) (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows XP";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        osName = "Windows XP";
                                    }
                                }
                                break;
                            case 6:
                                if (os.Version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == (byte)VER_NT_SERVER)
                                        {
                                            osName = "Windows Server 2008";
                                        }
                                        else if (osVersionInfo.wProductType == (byte)VER_NT_DOMAIN_CONTROLLER)
                                        {
                                            osName = "Windows Server 2008 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows Vista";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        osName = "Windows Vista";
                                    }
                                }
                                else if (os.Version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == (byte)VER_NT_SERVER)
                                        {
                                            osName = "Windows Server 2008 R2";
                                        }
                                        else if (osVersionInfo.wProductType == (byte)VER_NT_DOMAIN_CONTROLLER)
                                        {
                                            osName = "Windows Server 2008 R2 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows 7";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        osName = "Windows 7";
                                    }
                                }
                                else if (os.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == (byte)VER_NT_SERVER)
                                        {
                                            osName = "Windows Server 2012";
                                        }
                                        else if (osVersionInfo.wProductType == (byte)VER_NT_DOMAIN_CONTROLLER)
                                        {
                                            osName = "Windows Server 2012 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows 8";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        osName = "Windows 8";
                                    }
                                }
                                else if (os.Version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == (byte)VER_NT_SERVER)
                                        {
                                            osName = "Windows Server 2012 R2";
                                        }
                                        else if (osVersionInfo.wProductType == (byte)VER_NT_DOMAIN_CONTROLLER)
                                        {
                                            osName = "Windows Server 2012 R2 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows 8.1";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        osName = "Windows 8.1";
                                    }
                                }
                                break;

                            // Windows 10 or Windows Server 2016
                            case 10:
                                try
                                {
                                    if (osVersionInfo.wProductType == (byte)VER_NT_SERVER)
                                    {
                                        osName = "Windows Server 2016";
                                    }
                                    else if (osVersionInfo.wProductType == (byte)VER_NT_DOMAIN_CONTROLLER)
                                    {
                                        osName = "Windows Server 2016 (DC)";
                                    }
                                    else
                                    {
                                        osName = "Windows 10";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("exception differentiating server from workstation: " + ex.Message);
                                    osName = "Windows 10";
                                }
                                break;

                        }
                        break;
                    }
            }
            return osName;
        }
        /// <summary>
        /// Counts major above 6, or 6 with minor above 1, as Windows 8 or later: 6.2 and 10.0 set
        /// the flag and 6.1 does not. The result is kept in a static that is only ever set true, so
        /// once it is true every later call returns true.
        /// </summary>
        public static bool IsWindows8andAbove()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();

            OperatingSystem os = Environment.OSVersion;

            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            if (os.Version.Major > 6 || (os.Version.Major == 6 && os.Version.Minor > 1))
            {
                IsWindows8orAbove = true;
            }

            return IsWindows8orAbove;
        }

        /// <summary>
        /// Gives its answer from Environment.OSVersion alone; a failing GetVersionEx call is only
        /// logged.
        /// </summary>
        public static bool IsWindows7andAbove()

        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();

            OperatingSystem os = Environment.OSVersion;

            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            if (os.Version.Major >= 6 || (os.Version.Major == 6 && os.Version.Minor >= 1))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region methods

        /// <summary>
        /// Decodes encPwd from base64 to bytes and reads those bytes as UTF-8 into decPwd; for
        /// example "MQ==" yields "1". Convert.FromBase64String throws FormatException on input that
        /// is not valid base64. Nothing in OnStartup's argument parsing catches that exception.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] data = Convert.FromBase64String(encPwd);
            decPwd = System.Text.ASCIIEncoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Returns true when the first character of hostDes is outside the regex class, or when any
        /// character is in the Unicode OtherLetter category, such as a CJK ideograph. "Host1"
        /// returns false. An empty string fails the regex, but the loop never runs, so it also
        /// returns false. A null argument throws in the regex match.
        /// </summary>
        public static bool IsSpecialCharacter(string hostDes)
        {
            RPCFTLog.WriteLogFile("Host desc having special char inside method" + hostDes);
            bool isNotSpecialCharacter = false;
            bool isHostDescHavingSpecialChar = false;
            // The pattern is anchored with ^ and has no quantifier, so IsMatch looks only at the
            // first character.
            Regex specialCharacterHK = new Regex(@"^[a-zA-Z0-9 _'-.]");

            if (!specialCharacterHK.IsMatch(hostDes))
            {
                isNotSpecialCharacter = true;
            }

            foreach (char txt in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(txt) == UnicodeCategory.OtherLetter || isNotSpecialCharacter == true)
                {
                    isHostDescHavingSpecialChar = true;
                    break;
                }
                else
                {
                    isHostDescHavingSpecialChar = false;
                }

            }
            return isHostDescHavingSpecialChar;
        }

        /// <summary>
        /// Returns a MAC address as hex digits without separators. With a previous id it prefers an
        /// adapter matching that id, then the first PCI adapter from WMI, then the first network
        /// interface. With an empty previous id it takes the first PCI adapter, falling back to
        /// network interfaces. OnStartup calls it with an empty id.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        {
            string MACID = string.Empty;

            // PrevMACID.Trim() throws on null, so callers must pass a string, empty or not.
            if(!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string strMACID = string.Empty;
                try
                {
                    // WMI query over Win32_NetworkAdapter; only rows whose PNPDeviceID contains
                    // PCI\ are used, so virtual or USB-enumerated adapters with other device ids
                    // are skipped.
                    ManagementObjectSearcher mObj = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject o in mObj.Get())
                    {
                        if (o["PNPDeviceID"].ToString().Contains(@"PCI\"))
                        {
                            MACID = o["MACAddress"].ToString();
                            // Colons are removed so the WMI form matches
                            // PhysicalAddress.ToString(), which has no separators;
                            // "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF".
                            MACID = MACID.Replace(":", string.Empty);
                            if (PrevMACID == MACID)
                            {
                                strMACID = MACID;
                                break;
                            }
                            else if (String.IsNullOrEmpty(strMACID.Trim()))
                            {
                                strMACID = MACID;
                            }
                            // MACID is cleared after each non-matching adapter, so it is nonempty
                            // after the loop only on an exact match. Without a match, the
                            // interface pass below runs even when a WMI candidate is already held
                            // in strMACID.
                            MACID = string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }
                if (String.IsNullOrEmpty(MACID.Trim()))
                {
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (MACID != string.Empty)
                        {
                            break;
                        }
                        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                        MACID = nic.GetPhysicalAddress().ToString();
                        if (PrevMACID == MACID)
                        {
                            strMACID = MACID;
                            break;
                        }
                        else if (String.IsNullOrEmpty(strMACID.Trim()))
                        {
                            // strMACID keeps the first candidate seen across both passes, so a WMI
                            // PCI adapter found earlier wins over any interface here.
                            strMACID = MACID;
                        }
                        MACID = string.Empty;
                    }
                }
                // Final choice, in order: an exact match, the first WMI PCI adapter, then the
                // first interface address.
                if (!string.IsNullOrEmpty(strMACID.Trim()))
                {
                    MACID = strMACID;
                }
            }
            else
            {
                try
                {
                    ManagementObjectSearcher mObj = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject o in mObj.Get())
                    {
                        if (o["PNPDeviceID"].ToString().Contains(@"PCI\"))
                        {
                            // Takes the first PCI adapter and stops scanning.
                            MACID = o["MACAddress"].ToString();
                            MACID = MACID.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }
                if (String.IsNullOrEmpty(MACID.Trim()))
                {
                    // The loop ends once an interface yields nonempty address text; an interface
                    // whose physical address is empty lets the loop move on to the next one.
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (MACID != string.Empty)
                        {
                            break;
                        }
                        IPInterfaceProperties adapterProperties = nic.GetIPProperties();
                        MACID = nic.GetPhysicalAddress().ToString();
                    }
                }
            }
            return MACID;
        }
        #region Exception

        void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Logs the exception and marks it handled, so the dispatcher continues instead of
            // ending the application. A failure while logging is logged in its own short form.
            try
            {
                RPCFTLog.WriteLogFile("Application_DispatcherUnhandledException [" + e.Exception.ToString() + "]");

                e.Handled = true;
            }
            catch(Exception ecep)
            {
                RPCFTLog.WriteLogFile("Exception @ Application_DispatcherUnhandledException [" + (ecep.InnerException ?? ecep).Message.ToString() + "]");
            }
        }

        private void SetupUnhandledExceptionHandling()
        {
            // Registers three handlers, for AppDomain, unobserved task and dispatcher exceptions,
            // and each one writes to the log. Application.Dispatcher belongs to the thread that
            // created the application, so this registration reaches the UI dispatcher even though
            // OnStartup runs it on a separate thread.
            try
            {
                // Catch exceptions from all threads in the AppDomain.
                AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                        ShowUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException", false);

                // Catch exceptions from each AppDomain that uses a task scheduler for async operations.
                TaskScheduler.UnobservedTaskException += (sender, args) =>
                        ShowUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException", false);

                // Catch exceptions from a single specific UI dispatcher thread.
                Dispatcher.UnhandledException += (sender, args) =>
                {
                    // If we are debugging, let Visual Studio handle the exception and take us to the code that threw it.
                    if (!Debugger.IsAttached)
                    {
                        // Marked handled only without a debugger; with a debugger attached the
                        // exception is left unhandled.
                        args.Handled = true;
                        ShowUnhandledException(args.Exception, "Dispatcher.UnhandledException", true);
                    }
                };
            }
            catch (Exception ecep)
            {
                RPCFTLog.WriteLogFile("SetupUnhandledExceptionHandling  [" + ecep.ToString() + "]");
            }
        }

        private void ShowUnhandledException(Exception e, string unhandledExceptionType, bool promptUserForShutdown)
        {
            // Writes the full exception text, including the stack trace, to the log.
            RPCFTLog.WriteLogFile("Application Unhandled exception  [" + e.ToString() + "]");
        }

        #endregion Exception
        #endregion methods

        /// <summary>
        /// WPF allows OverrideMetadata for a property on a given type only once, so this flag keeps
        /// ChangeLanguage from calling it twice.
        /// </summary>
        private static bool languageMetadataOverridden = false;

        public static void ChangeLanguage(string cultureCode)
        {
            // Sets the culture on the calling thread only. The CultureInfo constructor throws for
            // an unknown culture code.
            var culture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // The first call sets the default Language for all FrameworkElements created
            // afterward, without changing windows already open. Later calls instead set Language
            // on each window already open.
            if (!languageMetadataOverridden)
            {
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
                languageMetadataOverridden = true;
            }
            else if (Current != null)
            {
                foreach (Window window in Current.Windows)
                {
                    window.Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);
                }
            }
        
            // A confirmation box is shown on every call.
            MessageBox.Show("Language changed to: " + culture.DisplayName);
        }

        protected override void OnStartup(StartupEventArgs e)
        {

            // Path.INI supplies dataPath before anything else is read.
            IniFile inifile = new IniFile("Path.INI");
            dataPath = inifile.Read("path", "Path");

            #region

            // Keeps the text after the last backslash of the module path, so "C:\x\y.exe" gives
            // "y.exe". It is used both for the product label and to strip this file name from
            // other processes' command lines.
            string pname = Process.GetCurrentProcess().MainModule.FileName;
            string Filename = pname.Substring(pname.LastIndexOf('\\') + 1);

            inifile = new IniFile("JALVERASettings.ini");
            // A value of exactly "1" turns on each debug log flag; any other value leaves it
            // false.
            if (inifile.Read("debugftlog", "General Settings") == "1")
            {
                TestingLogEnable = true;
            }
            if (inifile.Read("createdebugftlog", "General Settings") == "1")
            {
                CreateMultipleLogEnable = true;
            }
            ThemeListener.GetInstance.ApplyThemeFromIni();
            // The event prefix must be applied before GetLogFileName, because the log file name
            // starts with ProductInfo.PrefixForGlobalEvents.
            string strEventPrefix = inifile.Read("EventPrefix", "General Settings");
            if (!string.IsNullOrEmpty(strEventPrefix))
            {
                ProductInfo.PrefixForGlobalEvents = strEventPrefix;
            }

            FtViewerLogFileName = GetLogFileName(e.Args);

            // Compared in lower case. An executable name outside these five leaves strProductname
            // empty, and then boot builds no uniqueid.
            if (Filename.ToLower() == "pelvelix.exe")
            {
                strProductname = "Helpdesk";
            }
            else if (Filename.ToLower() == "obbeza.exe" || Filename.ToLower() == "rpccmdviewer.exe")
            {
                strProductname = "RPC";
            }
            else if (Filename.ToLower() == "rdftviewer.exe" || Filename.ToLower() == "rdcmdviewer.exe")
            {
                strProductname = "RD";
                ProductInfo.Name = "RemoteDesktop";
                ProductInfo.ImagePrefix = "RD";
                ProductInfo.ProductType = ProductTypeEnum.RemoteDesktop;
            }
            
            #endregion

            #region PreProcess
            NoOfArguements = e.Args.Length;

            RPCFTLog.WriteLogFile("***** Viewer FT Started - NOA : " + NoOfArguements.ToString() + "*****");
            RPCFTLog.WriteLogFile("EventPrefix  : [ " + strEventPrefix + " ]");
            RPCFTLog.WriteLogFile("Productname  [" + strProductname + " ]");
            ProductVersion = inifile.Read("ProductVersion", "General Settings");
            RPCFTLog.WriteLogFile("ProductVersion : " + ProductVersion);
            
            string strCMDPara = "Viewer Command Line Para :";
            try
            {
                for (int i = 0; i < NoOfArguements; i++)
                {
                    strCMDPara = strCMDPara + " " + e.Args[i].ToString();
                }
            }
            catch (Exception ecep)
            {
                RPCFTLog.WriteLogFile("E @ Commdpara : " + ecep.ToString());
            }
            RPCFTLog.WriteLogFile(strCMDPara);

            // With no arguments the process ends immediately with exit code 0.
            if (NoOfArguements == 0)
            {
                RPCFTLog.WriteLogFile("FTViewer Launched with Zero Command Line Args so Exit");
                Environment.Exit(0);
            }

            // Short layout: IP, port, mode and connection type, each base64 encoded. This path
            // sets only those fields and never reaches the boot steps, which sit inside the
            // eight-argument branch.
            if (NoOfArguements == 4)
            {
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string sPort = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref sPort);
                // Int32.Parse throws when the decoded text is not a whole number.
                port = Int32.Parse(sPort);
                if (port != 0)
                {
                    port = port + 33;
                }
                string sIsServer = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref sIsServer);
                if (Int32.Parse(sIsServer) == 1)
                {
                    IsServer = true;
                }
                else
                {
                    IsServer = false;
                }
                string sconnType = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref sconnType);
                if (Int32.Parse(sconnType) == 1)
                {
                    connType = 1;
                }
                else if (Int32.Parse(sconnType) == 2)
                {
                    connType = 2;
                }
                else if (Int32.Parse(sconnType) == 3)
                {
                    connType = 3;
                }
                else if (Int32.Parse(sconnType) == 4)
                {
                    connType = 4;
                }
                else
                {
                    connType = 0; // unknown
                }
            }

            // Full layout: 0 IP, 1 port, 2 mode, 3 connection type, 4 username, 5 host MAC id, 6
            // host description, 7 host key, 8 host version. Optional slots follow from 9 onward
            // according to the argument count.
            if (NoOfArguements >= 8)
            {
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string sPort = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref sPort);
                port = Int32.Parse(sPort);
                if (port != 0)
                {
                    port = port + 33;
                }
                string sIsServer = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref sIsServer);
                string sconnType = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref sconnType);
                // The host MAC id is decoded early because the HostOS lookup and every later
                // per-host read use it as the INI section name.
                DecryptPasswords(e.Args[5].ToString(), ref hostMacID);
                hostOsType = inifile.Read("HostOS", hostMacID);
                IniFileForUnicode iconFile = new IniFileForUnicode("HostDesc.ini");
                Viewerdesc = iconFile.ReadUnicodeData("Host Description", "RegSettings");
                // The decoded mode selects IsServer, the free-space check and which path, if any,
                // argument 13 fills. Mode 9 changes nothing, and unknown modes set IsServer false.
                if (Int32.Parse(sIsServer) == 1)
                {
                    IsServer = true;
                }
                else if (Int32.Parse(sIsServer) == 2)
                {
                    if (Int32.Parse(sconnType) == 1 || Int32.Parse(sconnType) == 2)
                    { //this is disabled when host os type is MAC.
                        if (hostOsType != "6" && hostOsType != "4") //  6 is for android device, 4 is for ios device. 
                        {
                            CheckForInsufficientSpace = false;//this OS type is mac host (2).
                        }

                    }
                }
                else if (Int32.Parse(sIsServer) == 3)
                {
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                    }
                }
                else if (Int32.Parse(sIsServer) == 4)
                {
                    if (Int32.Parse(sconnType) == 1 || Int32.Parse(sconnType) == 2)
                    { //this is disabled when host os type is MAC.
                        CheckForInsufficientSpace = false;//this OS type is mac host (2).

                    }
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                    }
                }
                else if (Int32.Parse(sIsServer) == 9)
                {
                    //do nothing
                }
                else if (Int32.Parse(sIsServer) == 10)
                {
                    if (Int32.Parse(sconnType) == 1 || Int32.Parse(sconnType) == 2)
                    { //this is disabled when host os type is MAC.
                        CheckForInsufficientSpace = false;//this OS type is mac host (2).

                    }
                }
                else if (Int32.Parse(sIsServer) == 5)
                {
                    RPCFTLog.WriteLogFile("Copy-Paste Operation for Mac");
                    if (Int32.Parse(sconnType) == 1 || Int32.Parse(sconnType) == 2)
                    { //this is disabled when host os type is MAC.
                        CheckForInsufficientSpace = false;//this OS type is mac host (2).
                        RPCFTLog.WriteLogFile("Copy-Paste Operation for Mac - CheckForInsufficientSpace false 111111111");
                    }
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                }
                else if (Int32.Parse(sIsServer) == 6)
                {
                    RPCFTLog.WriteLogFile("Copy-Paste Operation for Windows");
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                }
                else if (Int32.Parse(sIsServer) == 8)
                {
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                        RPCFTLog.WriteLogFile("ObbeZa launched with CopiedItemsPath " + CopiedItemsPath.ToString());
                    }
                }
                else if (Int32.Parse(sIsServer) == 7)
                {
                    if (NoOfArguements > 13)
                    {
                        DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                }

                else
                {
                    IsServer = false;
                }
                // Only the listed codes are kept; 6, 7, 8 and anything above 12 become 0.
                if (Int32.Parse(sconnType) == 1)
                {
                    connType = 1;
                }
                else if (Int32.Parse(sconnType) == 2)
                {
                    connType = 2;
                }
                else if (Int32.Parse(sconnType) == 3)
                {
                    connType = 3;
                }
                else if (Int32.Parse(sconnType) == 4)
                {
                    connType = 4;
                }
                else if (Int32.Parse(sconnType) == 5)
                {
                    connType = 5;
                }
                else if (Int32.Parse(sconnType) == 9)
                {
                    connType = 9;
                }
                else if (Int32.Parse(sconnType) == 10)
                {
                    connType = 10;
                }
                else if (Int32.Parse(sconnType) == 11)
                {
                    connType = 11;
                }
                else if (Int32.Parse(sconnType) == 12)
                {
                    connType = 12;
                }
                else
                {
                    connType = 0; // unknown
                }

                // Logs the connection type and folds the command-line and performance codes into
                // the suite codes. For example, 10 becomes 4 with ViewerModule set to CommandLine,
                // and 11 becomes 3 with IsPerformanceViewerFT set.
                if (connType == 1)
                {
                    RPCFTLog.WriteLogFile("Viewer LAN");
                }
                else if (connType == 2)
                {
                    RPCFTLog.WriteLogFile("Viewer TCP");
                }
                else if (connType == 3)
                {
                    RPCFTLog.WriteLogFile("Suite LAN");
                }
                else if (connType == 4)
                {
                    RPCFTLog.WriteLogFile("Suite TCP");
                }
                else if (connType == 5)
                {
                    RPCFTLog.WriteLogFile("Printer TCP");
                    ViewerModule = ModuleType.Printer;
                }
                else if (connType == 9)
                {
                    RPCFTLog.WriteLogFile("CMD LAN");
                    connType = 3;
                    ViewerModule = ModuleType.CommandLine;
                }
                else if (connType == 10)
                {
                    RPCFTLog.WriteLogFile("CMD TCP");
                    connType = 4;
                    ViewerModule = ModuleType.CommandLine;
                }
                else if (connType == 11)
                {
                    RPCFTLog.WriteLogFile("Suite LAN - Performance");
                    connType = 3;
                    IsPerformanceViewerFT = true;
                }
                else if (connType == 12)
                {
                    RPCFTLog.WriteLogFile("Suite TCP - Performance");
                    connType = 4;
                    IsPerformanceViewerFT = true;
                }
                // username doubles as the proxy topic; an empty value is only logged further down.
                DecryptPasswords(e.Args[4].ToString(), ref username);
                proxyTopic = username;
                DecryptPasswords(e.Args[6].ToString(), ref hostdesc);
                encodinghostdesc = hostdesc;
                // The decoded host description is written to ConnectedHost in General Settings on
                // every full launch.
                inifile.Write("ConnectedHost", hostdesc, "General Settings");
                DecryptPasswords(e.Args[7].ToString(), ref hostkey);
                // When IsHostPKUnicode is "1", the key carries a second layer of base64, which is
                // removed here.
                if (inifile.Read("IsHostPKUnicode", hostMacID) == "1")
                {
                    DecryptPasswords(hostkey, ref OrginalHostkey);
                }
                else
                {
                    OrginalHostkey = hostkey;
                }
                if (inifile.Read("ispkdefault", hostMacID) == "true")
                {
                    IsPersonalKeyDefault = true;
                }
                DecryptPasswords(e.Args[8].ToString(), ref hostVersion);
                RPCFTLog.WriteLogFile("Hostversion: " + hostVersion);
                string strIsHostDescUnicode = inifile.Read("flag5", hostMacID);
                string strHostOS = inifile.Read("HostOS", hostMacID);

                // decodedhostdesc, encodinghostdesc and hostdesc all hold the same decoded text
                // after these assignments.
                decodedhostdesc = hostdesc;
                
                hostdesc = encodinghostdesc;

                // Optional slots are read by count: 9 broker, 10 script host description, 11
                // token, 12 proxy and 13 onward for paths or credentials.
                if (NoOfArguements > 9)
                {
                    DecryptPasswords(e.Args[9].ToString(), ref WebSocketBroker);
                }

                if (string.IsNullOrEmpty(WebSocketBroker))
                {
                    WebSocketBroker = "broker1.example";
                }

                // With exactly 14 arguments, slots 12 and 13 hold credentials rather than a proxy,
                // so the proxy is skipped for that count.
                if (NoOfArguements > 12 && NoOfArguements != 14)
                {
                    DecryptPasswords(e.Args[12].ToString(), ref proxy);
                }

                // Printer connections fall back to a built-in proxy name when none was given.
                if (connType == 5 && string.IsNullOrEmpty(proxy))
                {
                    proxy = "california.example";
                }

                if (NoOfArguements > 11)
                {
                    token = e.Args[11].ToString();
                }

                // The credentials are always the last two slots. For example, with 15 arguments
                // the user is slot 13 and the password slot 14, while slot 12 still gives the
                // proxy.
                if (NoOfArguements == 14)
                {
                    DecryptPasswords(e.Args[12].ToString(), ref hostOSUser);
                    DecryptPasswords(e.Args[13].ToString(), ref hostOSPass);
                }
                if (NoOfArguements == 15)
                {
                    DecryptPasswords(e.Args[13].ToString(), ref hostOSUser);
                    DecryptPasswords(e.Args[14].ToString(), ref hostOSPass);
                }
                if (NoOfArguements == 16)
                {
                    DecryptPasswords(e.Args[14].ToString(), ref hostOSUser);
                    DecryptPasswords(e.Args[15].ToString(), ref hostOSPass);
                }

                if (NoOfArguements > 10)
                {
                    DecryptPasswords(e.Args[10].ToString(), ref scriptHostDesc);
                }
                if (proxyTopic == string.Empty)
                {
                    RPCFTLog.WriteLogFile("Proxy topic not found");
                }
                // The stored id is trimmed first; an empty result triggers GetMACAddress and a
                // write-back, so the id stays stable across launches.
                MACID = inifile.Read( "ID", "General Settings" ).Trim();
                if (string.IsNullOrEmpty(MACID))
                {
                    MACID = GetMACAddress(MACID);
                    inifile.Write("ID", MACID, "General Settings");
                }
                ViewerPublicIP = inifile.Read("IP", "General Settings");
                HostPublicIP = inifile.Read("hostpublicIP", hostMacID);
                // Falls back to ProfileName when either the unicode host description or
                // ServiceType is empty.
                ViewerHostDec = iconFile.ReadUnicodeData("Host Description", "RegSettings");
                string strProdType = inifile.Read("ServiceType", "General Settings");
                if (string.IsNullOrEmpty(ViewerHostDec) || string.IsNullOrEmpty(strProdType))
                {
                    ViewerHostDec = inifile.Read("ProfileName", "General Settings");
                }
                if (ViewerModule == ModuleType.CommandLine && hostOsType == "2")
                {
                    ISHostMAC = true;
                }
                // The IP and port decoded from arguments 0 and 1 are replaced here by the per-host
                // INI address and the fixed port 6003.
                IP = inifile.Read("FTHostIPAddress", hostMacID);
                port = 6003;
                // Convert.FromBase64String throws FormatException on text that is not valid
                // base64, and nothing here catches it.
                byte[] LanDataIVbyte = System.Convert.FromBase64String(inifile.Read("LanDataIV", "General Settings"));
                LanDataIV = System.Text.Encoding.ASCII.GetString(LanDataIVbyte);
                byte[] LanDatayekbyte = System.Convert.FromBase64String(inifile.Read("LANDataYek", "General Settings"));
                LanDatayek = System.Text.Encoding.ASCII.GetString(LanDatayekbyte);
                string strBypassCert = inifile.Read("cv", "General Settings");
                // Certificate bypass turns on when cv has any nonempty value other than "1"; an
                // absent or empty cv leaves it off.
                if (!string.IsNullOrEmpty(strBypassCert) && strBypassCert != "1")
                {
                    bByPassCertificateValidation = true;
                }

                #region Suite

                // These suite keys are one-shot: each is deleted right after reading, so only this
                // launch sees it. The suite's best proxy replaces any proxy from the arguments,
                // and a free port is read only for connection type 3.
                if (inifile.Read("MessageToViaSuiteForFT", hostMacID) == "1")
                {
                    RPCFTLog.WriteLogFile("Message To Via Suite for FT");
                    IsMessageToViaSuite = true;
                    inifile.DeleteKey("MessageToViaSuiteForFT", hostMacID);
                    string bestProxy = inifile.Read("MessageToViaSuiteForFTBestProxy", hostMacID);
                    inifile.DeleteKey("MessageToViaSuiteForFTBestProxy", hostMacID);
                    proxy = bestProxy;
                    RPCFTLog.WriteLogFile("Message To Via Suite for FT best proxy : " + bestProxy);
                    if (connType == 3)
                    {
                        string freePort = inifile.Read("MessageToViaSuiteForFTFreePort", hostMacID);
                        inifile.DeleteKey("MessageToViaSuiteForFTFreePort", hostMacID);
                        FreePortFromSuite = freePort;
                        RPCFTLog.WriteLogFile("Message To Via Suite for FT free port : " + FreePortFromSuite);
                    }
                }

                if (inifile.Read("MessageToViaSuitePipeForFT", hostMacID) == "1")
                {
                    RPCFTLog.WriteLogFile("Message To Via Suite for FT via Pipe");
                    IsMessageToViaSuitePipe = true;
                    inifile.DeleteKey("MessageToViaSuitePipeForFT", hostMacID);
                }

                string strFTAppLauncher = inifile.Read("FTAppLauncher", hostMacID);
                RPCFTLog.WriteLogFile("FT AppLauncher Connection : " + strFTAppLauncher);
                // For an app-launcher connection the flag is consumed and the email comes from the
                // host section; otherwise the email comes from the DesktopIconClick section.
                if (strFTAppLauncher == "1")
                {
                    inifile.DeleteKey("FTAppLauncher", hostMacID);
                    App.ViewerEmailAddress = inifile.Read("FTAppLauncherEmailID", hostMacID);
                }
                else
                {
                    ViewerEmailAddress = inifile.Read("Username", "DesktopIconClick");
                }
                RPCFTLog.WriteLogFile("Viewer Email Address read");
                // Printer viewers skip the scheduler settings.
                if (ViewerModule == ModuleType.FileTransfer || ViewerModule == ModuleType.CommandLine)
                {
                    this.ParseSchedulerHostDetails();
                }

                #endregion

                #endregion PreProcess

                #region App booting
                
                // The handlers are registered from a new STA thread that starts and returns
                // without being joined.
                Thread thread = new Thread(SetupUnhandledExceptionHandling);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                viewermacid = MACID;

                string strCheckFTWithMAC = string.Empty;
                
                // Example: a file-transfer viewer with MACID M and host id H gets a name of the
                // form Global\ plus a product prefix, M, an underscore and H. The uniqueid uses
                // the same M_H pair with its own prefix.
                if (ViewerModule == ModuleType.FileTransfer)
                {
                    if (strProductname == "Helpdesk")
                    {
                        strCheckFTWithMAC = "Global\\RPCHDFTViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_RPCHD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RPC")
                    {
                        strCheckFTWithMAC = "Global\\ObbeZa" + MACID + "_" + hostMacID;
                        uniqueid = "_JALVERA_" + MACID + "_" + hostMacID;

                    }
                    else if (strProductname == "RD")
                    {
                        strCheckFTWithMAC = "Global\\RDFTViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_RD_" + MACID + "_" + hostMacID;

                    }
                }
                else if (ViewerModule == ModuleType.Printer)
                {
                    if (strProductname == "Helpdesk")
                    {
                        strCheckFTWithMAC = "Global\\PRINTRPCHDFTViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_PRINTRPCHD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RPC")
                    {
                        strCheckFTWithMAC = "Global\\PRINTObbeZa" + MACID + "_" + hostMacID;
                        uniqueid = "_PRINTRPC_" + MACID + "_" + hostMacID;

                    }
                    else if (strProductname == "RD")
                    {
                        strCheckFTWithMAC = "Global\\PRINTRDFTViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_PRINTRD_" + MACID + "_" + hostMacID;

                    }
                }
                else if (ViewerModule == ModuleType.CommandLine)
                {
                    if (strProductname == "Helpdesk")
                    {
                        strCheckFTWithMAC = "Global\\RPCHDFTCMDViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_RPCCMDHD_" + MACID + "_" + hostMacID;
                    }
                    else if (strProductname == "RPC")
                    {
                        strCheckFTWithMAC = "Global\\RPCFTCMDViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_RPCCMD_" + MACID + "_" + hostMacID;

                    }
                    else if (strProductname == "RD")
                    {
                        strCheckFTWithMAC = "Global\\RDFTCMDViewer" + MACID + "_" + hostMacID;
                        uniqueid = "_RDCMD_" + MACID + "_" + hostMacID;

                    }
                }


                // Looks for other processes with the same name and compares a host key from their
                // command lines with this process's key. A matching process is killed so that only
                // one viewer serves a host. Any exception ends the scan and is logged.
                try
                {
                    Process current = Process.GetCurrentProcess();
                    int pid = current.Id;
                    RPCFTLog.WriteLogFile("ftviewer processid : " + pid.ToString());
                    string thisPara = GetUniqueID(e.Args);
                    foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                    {
                        if (current.Id != process.Id)
                        {
                            string[] processCommandArgs = GetCommandLineArgs(process, Filename, pname);
                            string currentProcessPara = GetUniqueID(processCommandArgs);
                            // Both keys must be nonempty. Printer launches, with connection type
                            // "5", produce an empty key, so they never kill or get killed here.
                            if (!string.IsNullOrEmpty(thisPara) && !string.IsNullOrEmpty(currentProcessPara) && thisPara == currentProcessPara)
                            {
                                RPCFTLog.WriteLogFile("Close Existing Process");
                                process.Kill();
                                RPCFTLog.WriteLogFile("Close Existing Process Wait for Exit");
                              
                                // Waits at most 2000 ms for the killed process to exit, then
                                // continues whether or not it has exited.
                                process.WaitForExit(2000);
                                RPCFTLog.WriteLogFile("Closed Existing Process");
                            }
                        }
                    }
                }
                catch (Exception ecep)
                {
                    RPCFTLog.WriteLogFile("E @ Closing Existing Process : " + ecep.ToString());
                }

                #endregion Application Booting
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void ParseSchedulerHostDetails()
        {

            try
            {
                // Reads the scheduler keys from the host's INI section; scheduler fields are
                // filled only when is_scheduler_host is "1". Any exception, such as an INI read
                // failure, is logged and leaves the remaining fields as they were.
                IniFile inifile = new IniFile("JALVERASettings.ini");
                // Suite connections (3 or 4) read keys suffixed _ft or _cl by module, so
                // file-transfer and command-line sessions to one host keep separate settings;
                // other connections use the bare key names.
                string _suffix = string.Empty;
                //suite
                if (connType == 3 || connType == 4)
                {
                    if (ViewerModule == ModuleType.FileTransfer)
                    {
                        _suffix = "_ft";
                    }
                    else if (ViewerModule == ModuleType.CommandLine)
                    {
                        _suffix = "_cl";
                    }
                }

                string strIsSchedulerHost = inifile.Read("is_scheduler_host" + _suffix, hostMacID);
                RPCFTLog.WriteLogFile("sIsSchedulerHost : " + strIsSchedulerHost);
                if (strIsSchedulerHost == "1")
                {
                    IsSchedulerHost = true;
                    ResourceUid = inifile.Read("resource_unique_id" + _suffix, hostMacID);
                    SchedulerUid = inifile.Read("scheduler_unique_id" + _suffix, hostMacID);
                    ResourceSettings = inifile.Read("resource_settings" + _suffix, hostMacID);
                    SchedulerSettings = inifile.Read("scheduler_settings" + _suffix, hostMacID);
                    ScheduledStartTime = inifile.Read("scheduled_start_time" + _suffix, hostMacID);
                    ScheduledEndTime = inifile.Read("scheduled_end_time" + _suffix, hostMacID);
                    SessionDisconnectOnScheduleEnd = inifile.Read("session_disconnect_on_schedule_end" + _suffix, hostMacID);
                    RPCFTLog.WriteLogFile("Resource : " + hostMacID + " - " + ResourceUid + ", " + SchedulerUid + ", " + ResourceSettings);
                    RPCFTLog.WriteLogFile("Scheduler : " + hostMacID + " - " + ResourceUid + ", " + SchedulerUid + ", " + SchedulerSettings);
                    RPCFTLog.WriteLogFile("Launch Time : " + hostMacID + " - " + ScheduledStartTime + ", " + ScheduledEndTime);
                    // Notifications are shown only for suite sessions that are not performance
                    // viewers.
                    if (connType == 3 || connType == 4)
                    {
                        if (!IsPerformanceViewerFT)
                        {
                            IsShowSchedulerNofications = true;
                            if (SessionDisconnectOnScheduleEnd == "1")
                            {
                                int.TryParse(inifile.Read("notify_user_before_session_end_minutes" + _suffix, hostMacID), out NotifyUserBeforeSessionEndMinutes);
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ ParseSchedulerHostDetails : " + e.ToString());
            }

        }

        /// <summary>
        /// Gets the unique ID.
        /// </summary>
        /// <param name="cmdArgs">The command arguments.</param>
        /// <returns></returns>
        private string GetUniqueID(string[] cmdArgs)
        {
            // Builds the key used to find duplicate viewers: the decoded host MAC id from slot 5,
            // plus "_CMD" when slot 3 decodes to "9" or "10". Connection type "5" skips the MAC
            // id, so printer launches get an empty key, and command-line launches never match
            // file-transfer launches to the same host.
            string result = string.Empty;
            string mac = string.Empty;
            string type = string.Empty;
            if (cmdArgs.Length > 3)
            {
                // A slot that is not valid base64 throws here, and the caller's try block catches
                // it.
                DecryptPasswords(cmdArgs[3].ToString(), ref type);
            }

            if (type != "5" && cmdArgs.Length > 5)
            {
                DecryptPasswords(cmdArgs[5].ToString(), ref mac);
            }

            if (!string.IsNullOrEmpty(mac))
            {
                result = mac;
            }

            if (type == "9" || type == "10")
            {
                result += "_CMD";
            }

            RPCFTLog.WriteLogFile("result : " + result);
            return result;
        }

        /// <summary>
        /// Get Command Line arguments from process
        /// </summary>
        private string[] GetCommandLineArgs(Process process, string Filename, string strMadulename)
        {
            try
            {
                // Removes the full module path, then the bare file name and the quotes, then
                // splits on spaces. Base64 text contains no spaces, so each encoded argument comes
                // out as one element. If no command line is found, Replace throws on null, and the
                // catch returns an empty array, whose key is empty.
                return ExtractCommandLineFromWin32(process).Replace(strMadulename, "").Replace(Filename, "").Replace("\"", "").Trim().Split(' ');
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ GetCommandLineArgs : " + e.ToString());
            }
            return new string[]
            {

            };
        }

        /// <summary>
        /// Extract command line from win32_process
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                // Queries WMI for the process's command line. The result is null when the row or
                // its CommandLine value is missing, for example after the process has exited or
                // when it cannot be read.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        ManagementObject mo = (ManagementObject)collection.Cast<ManagementBaseObject>().SingleOrDefault();
                        return mo?["CommandLine"]?.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + e.ToString());
            }
            return String.Empty;
        }

        /// <summary>
        /// remove special charecters
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            // Null, empty or whitespace names, and names that become empty after trimming, all
            // return "default".
            if (string.IsNullOrWhiteSpace(name))
            {
                return "default";
            }

            // Every character that is invalid in a file name is escaped for use inside a regex
            // character class and replaced with "_". For example, "  a:b  " becomes "a_b" once
            // trimmed. The result is cut to 100 characters.
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string regexInvalid = $"[{invalidChars}]";

            // Replace invalid characters with "_"
            string sanitized = Regex.Replace(name, regexInvalid, "_");

            // Prevent weird names
            sanitized = sanitized.Trim();

            // Avoid empty after sanitization
            if (string.IsNullOrEmpty(sanitized))
            {
                return "default";
            }

            // Limit length to avoid overly long folder names
            if (sanitized.Length > 100)
            {
                sanitized = sanitized.Substring(0, 100);
            }

            return sanitized;
        }


        /// <summary>
        /// Builds the log file name: prefix plus "FTlogfile", prefix plus "FTPrinterlogfile" for
        /// type "5", or prefix plus "CMDlogfile" for types "9" and "10", then "_" and the host
        /// description. Only the command-line form sanitizes the description; for example, "a/b"
        /// gives prefix + "CMDlogfile_a_b". If decoding throws, the name stays prefix + "FTlogfile"
        /// without the suffix.
        /// </summary>
        private string GetLogFileName(string[] cmdArgs)
        {
            string result = ProductInfo.PrefixForGlobalEvents + "FTlogfile";
            try
            {
                string type = string.Empty;
                string hostdesc = string.Empty;
                if (cmdArgs.Length > 3)
                {
                    DecryptPasswords(cmdArgs[3].ToString(), ref type);
                }

                if (cmdArgs.Length > 6)
                {
                    DecryptPasswords(cmdArgs[6].ToString(), ref hostdesc);
                }

                if (type == "5")
                {
                    result = ProductInfo.PrefixForGlobalEvents + "FTPrinterlogfile";
                }
                else if (type == "9" || type == "10")
                {
                    string host = SanitizeFileName(hostdesc);
                    result = ProductInfo.PrefixForGlobalEvents + "CMDlogfile";
                    hostdesc = host;
                }
                
                result = result + "_" + hostdesc;
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Sends a single ICMP echo and returns true only for IPStatus.Success. Timeouts and
        /// unreachable replies return false, and exceptions such as a failed name lookup are logged
        /// and also return false.
        /// </summary>
        public static bool PingHost(string nameOrAddress)
        {
            try
            {
                using (Ping pinger = new Ping())
                {
                    PingReply reply = pinger.Send(nameOrAddress);
                    if (reply.Status == IPStatus.Success)
                        return true;
                }
            }
            catch (Exception ecep)
            {
                RPCFTLog.WriteLogFile("E @ PingHost : " + ecep.ToString());
            }
            return false;
        }

        /// <summary>
        /// Each getter returns false for an index with no entry, so callers can query an index
        /// before any flag has been set.
        /// </summary>
        public static bool GetV2HDestPerIssue(int index)
        {
            return V2HDestPerIssueDic.ContainsKey(index) && V2HDestPerIssueDic[index];
        }

        public static bool GetH2VSourcePerIssueDic(int index)
        {
            return H2VSourcePerIssueDic.ContainsKey(index) && H2VSourcePerIssueDic[index];
        }

        public static bool GetV2HPartialTransferFailure(int index)
        {
            return V2HPartialTransferFailureDic.ContainsKey(index) && V2HPartialTransferFailureDic[index];
        }

        public static bool GetH2VPartialTransferFailure(int index)
        {
            return H2VPartialTransferFailureDic.ContainsKey(index) && H2VPartialTransferFailureDic[index];
        }

        public static bool GetV2HReadFailure(int index)
        {
            return V2HReadFailureDic.ContainsKey(index) && V2HReadFailureDic[index];
        }

        public static bool GetFileNotExist(int index)
        {
            return FileNotExistDic.ContainsKey(index) && FileNotExistDic[index];
        }

        public static bool GetabortFT(int index)
        {
            return abortFTDic.ContainsKey(index) && abortFTDic[index];
        }

        public static bool GetstopFT(int index)
        {
            return stopFTDic.ContainsKey(index) && stopFTDic[index];
        }

        public static bool GetH2VStop(int index)
        {
            return H2VStopDic.ContainsKey(index) && H2VStopDic[index];
        }

        public static bool GetabortInsufficientSpace(int index)
        {
            return abortInsufficientSpaceDic.ContainsKey(index) && abortInsufficientSpaceDic[index];
        }

        public static bool GetV2HSkippedFiles(int index)
        {
            return V2HSkippedFilesDic.ContainsKey(index) && V2HSkippedFilesDic[index];
        }

        public static bool GetH2VSkippedFiles(int index)
        {
            return H2VSkippedFilesDic.ContainsKey(index) && H2VSkippedFilesDic[index];
        }

        public static bool GetH2VUnsupportedFiles(int index)
        {
            return H2VUnsupportedFilesDic.ContainsKey(index) && H2VUnsupportedFilesDic[index];
        }



        public static bool GetIsWebSocketFree(int index)
        {
            return IsWebSocketFreeDic.ContainsKey(index) && IsWebSocketFreeDic[index];
        }

        public static bool GetIsUdpSocketFree(int index)
        {
            return IsUdpSocketFreeDic.ContainsKey(index) && IsUdpSocketFreeDic[index];
        }

        public static bool GetIsUdpConnection(int index)
        {
            return IsUdpConnectionDic.ContainsKey(index) && IsUdpConnectionDic[index];
        }

        /// <summary>
        /// When the connection is flagged as UDP, the UDP socket is marked busy and the websocket
        /// free; otherwise the reverse.
        /// </summary>
        public static void CheckIsUdpConnection(int con)
        {
            if (GetIsUdpConnection(con))
            {
                IsUdpSocketFreeDic[con] = false;
                IsWebSocketFreeDic[con] = true;
            }
            else
            {
                IsUdpSocketFreeDic[con] = true;
                IsWebSocketFreeDic[con] = false;
            }
        }



        public static bool GetIsEnableUdpConnection(int index)
        {
            return IsEnableUdpConnectionDic.ContainsKey(index) && IsEnableUdpConnectionDic[index];
        }

        /// <summary>
        /// When UDP is enabled for the connection, it is also marked as a UDP connection with the
        /// websocket free and the UDP socket busy. Otherwise the websocket is busy and the UDP
        /// socket free, and IsUdpConnectionDic is left unchanged.
        /// </summary>
        public static void CheckIsEnableUdpConnection(int con)
        {
            if (GetIsEnableUdpConnection(con))
            {
                IsUdpConnectionDic[con] = true;
                IsWebSocketFreeDic[con] = true;
                IsUdpSocketFreeDic[con] = false;
            }
            else
            {
                IsWebSocketFreeDic[con] = false;
                IsUdpSocketFreeDic[con] = true;
            }
        }

        /// <summary>
        /// Marks both sockets of the connection free at once.
        /// </summary>
        public static void UpdateSocketFreeDic(int con)
        {
            IsWebSocketFreeDic[con] = true;
            IsUdpSocketFreeDic[con] = true;
        }

        public static bool GetV2HSwitchToUdp(int index)
        {
            return V2HSwitchToUdpDic.ContainsKey(index) && V2HSwitchToUdpDic[index];
        }

        /// <summary>
        /// Consumes a pending viewer-to-host switch request: the request flag is cleared, so the
        /// switch happens only once. UDP is then enabled and selected, with the UDP socket busy and
        /// the websocket free. Without a pending request nothing changes.
        /// </summary>
        public static void CheckV2HSwitchToUdp(int con)
        {
            if (GetV2HSwitchToUdp(con))
            {
                V2HSwitchToUdpDic[con] = false;
                IsEnableUdpConnectionDic[con] = true;
                IsUdpConnectionDic[con] = true;
                IsUdpSocketFreeDic[con] = false;
                IsWebSocketFreeDic[con] = true;
                RPCFTLog.WriteLogFile("V2H Switch to UDP : " + con.ToString());
            }
        }

        /// <summary>
        /// Same one-time switch as CheckV2HSwitchToUdp, driven by the host-to-viewer request flag.
        /// </summary>
        public static void CheckH2VSwitchToUdp(int con)
        {
            if (GetH2VSwitchToUdp(con))
            {
                H2VSwitchToUdpDic[con] = false;
                IsEnableUdpConnectionDic[con] = true;
                IsUdpConnectionDic[con] = true;
                IsUdpSocketFreeDic[con] = false;
                IsWebSocketFreeDic[con] = true;
                RPCFTLog.WriteLogFile("H2V Switch to UDP : " + con.ToString());
            }
        }

        public static bool GetH2VSwitchToUdp(int index)
        {
            return H2VSwitchToUdpDic.ContainsKey(index) && H2VSwitchToUdpDic[index];
        }

        /// <summary>
        /// Removes the index from all thirteen transfer status dictionaries, so the getters read
        /// false if the index is reused for a later transfer. The socket and UDP dictionaries are
        /// left as they are.
        /// </summary>
        public static void ClearAllValuesFromDicAfterTransfer(int index)
        {
            if (V2HDestPerIssueDic.ContainsKey(index))
            {
                V2HDestPerIssueDic.Remove(index);
            }

            if(H2VSourcePerIssueDic.ContainsKey(index))
            {
                H2VSourcePerIssueDic.Remove(index);
            }

            if(V2HPartialTransferFailureDic.ContainsKey(index))
            {
                V2HPartialTransferFailureDic.Remove(index);
            }

            if(H2VPartialTransferFailureDic.ContainsKey(index))
            {
                H2VPartialTransferFailureDic.Remove(index);
            }

            if (V2HReadFailureDic.ContainsKey(index))
            {
                V2HReadFailureDic.Remove(index);
            }

            if (FileNotExistDic.ContainsKey(index))
            {
                FileNotExistDic.Remove(index);
            }

            if (abortFTDic.ContainsKey(index))
            {
                abortFTDic.Remove(index);
            }

            if (stopFTDic.ContainsKey(index))
            {
                stopFTDic.Remove(index);
            }

            if (H2VStopDic.ContainsKey(index))
            {
                H2VStopDic.Remove(index);
            }

            if (abortInsufficientSpaceDic.ContainsKey(index))
            {
                abortInsufficientSpaceDic.Remove(index);
            }

            if (V2HSkippedFilesDic.ContainsKey(index))
            {
                V2HSkippedFilesDic.Remove(index);
            }

            if (H2VSkippedFilesDic.ContainsKey(index))
            {
                H2VSkippedFilesDic.Remove(index);
            }

            if (H2VUnsupportedFilesDic.ContainsKey(index))
            {
                H2VUnsupportedFilesDic.Remove(index);
            }
        }
    }
}
