/*
 * Starts the file-transfer viewer process. OnStartup reads INI settings and decodes Base64
 * command-line arguments into public static fields that the rest of the program reads. It then
 * takes a named global mutex so that only one viewer runs per viewer/host pair and mode. Helpers
 * name the Windows version by combining Environment.OSVersion with the product type from native
 * GetVersionEx, choose a MAC address from WMI or the network interfaces, and compare the host
 * version against unicode-support thresholds. Because the state is static, OnStartup must finish
 * before other code reads IP, port, connType, hostVersion or MACID.
 */
using System;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Globalization;
using Newtonsoft.Json.Linq;
// using WPFFolderBrowser;
using Spire.Pdf;
using Spire.Pdf.Exporting.XPS;
using Spire.Pdf.Security;
using System.Printing;
// using XPSPrintLib;
// using XPSPrintLib.Enums;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Printing.IndexedProperties;
using System.Windows.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Size = System.Windows.Size;
using Orientation = System.Windows.Controls.Orientation;
using MessageBox = System.Windows.MessageBox;
using RichTextBox = System.Windows.Controls.RichTextBox;
using Application = System.Windows.Application;
using Exception = System.Exception;
using Path = System.IO.Path;

using System.Printing.Interop;
using System.IO.Packaging;

namespace ObbeZa
{
    /// <summary>
    /// Flat record describing one transfer. Newtonsoft serializes it in CreateJsonArray, and no
    /// attribute renames the properties, so the snake_case property names become the JSON keys
    /// unchanged. Every value, sizes included, is a string.
    /// </summary>
    public class FileDetails
    {
        public string file_name { get; set; }
        public string viewer_ip { get; set; }
        public string file_size { get; set; }
        public string transferred_size { get; set; }
        public string transfer_type { get; set; }
        public string transfer_status { get; set; }
        public string viewer_type { get; set; }

        public string machine_id { get; set; }

        public string host_name { get; set; }
        public string host_ip { get; set; }
        public string viewer_name { get; set; }
    }

    public partial class App : Application
    {
        /// <summary>
        /// Count of command-line arguments. OnStartup uses it to choose the argument layout:
        /// exactly 4, or 8 and more; any other count leaves the connection fields at their
        /// defaults.
        /// </summary>
        public static int NoOfArguements = 0;
        public static string IP = string.Empty;
        /// <summary>
        /// Decoded from the second argument. Nonzero values get 33 added, so an argument decoding
        /// to "5900" gives 5933; a value of 0 stays 0.
        /// </summary>
        public static int port = 0;
        public static bool IsServer = false;
        /// <summary>
        /// Ranges from 0 to 5. Any unrecognised value becomes 0; 5 selects the alternate mutex-name
        /// prefix and a default proxy in OnStartup.
        /// </summary>
        public static int connType = 0;
        public static string username = string.Empty;
        /// <summary>
        /// Decoded from argument 5. It is the key for the host's entries in RPCSettings.ini and
        /// forms the second half of the single-instance mutex name.
        /// </summary>
        public static string hostMacID = string.Empty;
        public static string connFromMacIdOrHostdesc = string.Empty;
        public static string hostdesc = string.Empty;
        public static string Viewerdesc = string.Empty;
        public static string encodinghostdesc = string.Empty;
        /// <summary>
        /// bunicode is forced false in OnStartup, so this ends up holding the same decoded argument
        /// 6 as hostdesc.
        /// </summary>
        public static string decodedhostdesc = string.Empty;
        public static string hostkey = string.Empty;
        public static string proxyTopic = string.Empty;
        public static string token = string.Empty;
        public static string proxy = string.Empty;
        public static string dataPath = string.Empty;
        public static string scriptHostDesc = string.Empty;
        public static string WebSocketBroker = string.Empty;
        /// <summary>
        /// Decoded from argument 8. VersionCheckForUnicodeSupportA parses it with System.Version,
        /// so it must be in dotted numeric form such as "7.6.49".
        /// </summary>
        public static string hostVersion = string.Empty;
        //Viewer Side local IP is added to RFTDATA 
        public static string ViewerLocalIP = string.Empty;

        public static bool bunicode = false;
        public static string viewermacid = string.Empty;
        public static string hostOSUser = string.Empty;
        public static string hostOSPass = string.Empty;
        public static bool V2HDestPerIssue = false;
        public static bool V2HPartialTransferFailure = false;
        public static bool H2VPartialTransferFailure = false;
        public static bool V2HReadFailure = false;
        public static bool abortFT = false;
        public static bool stopFT = false;
        public static bool H2VStop = false;
        public static bool ISHostMAC = false;
        public static bool abortInsufficientSpace = false;
        /// <summary>
        /// Starts true. OnStartup clears it for particular mode and connection-type combinations
        /// parsed from arguments 2 and 3.
        /// </summary>
        public static bool CheckForInsufficientSpace = true;
        public static bool error = false;
        public static bool dragAndDrop = false;

        public static bool H2VdragAndDrop = false;
        public static string dragDropPath = string.Empty;
        public static string CopiedItemsPath = string.Empty;
        public static bool suiteLaunch = true;
        public static bool SuiteReconnect = false; //When Suite receives reconnect, this is used to disable CheckForInsufficientSpace.

        public static bool AuthFailed = false;
        public static bool TestingLogEnable = false;
        public static bool CopyAndPaste = false;
        public static bool H2VCopyAndPaste = false;
        public static bool bFipsAlgorithm = false;

        /// <summary>
        /// Written only by IsWindows8andAbove, which only ever sets it to true, never back to
        /// false.
        /// </summary>
        public static bool IsWindows8orAbove = false;
        /// <summary>
        /// This viewer's MAC address as chosen by GetMACAddress in OnStartup, or the value
        /// previously stored in RPCSettings.ini when none is found.
        /// </summary>
        public static string MACID = string.Empty;

        // RPCWINBROKER02667
        public static string strProductname = string.Empty;

        /// <summary>
        /// Read from RPCSettings.ini under the key hostMacID. The shown code compares it with "1",
        /// "2" and "6".
        /// </summary>
        public static string hostOsType;
        /// <summary>
        /// Values of OSVERSIONINFOEX.wProductType. GetOSName treats any value other than server or
        /// domain controller, including 0, as a workstation.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        /// <summary>
        /// Bit flags for the wSuiteMask field of OSVERSIONINFOEX.
        /// </summary>
        private const int VER_SUITE_SMALLBUSINESS = 0x00000001;
        private const int VER_SUITE_ENTERPRISE = 0x00000002;
        private const int VER_SUITE_TERMINAL = 0x00000010;
        private const int VER_SUITE_DATACENTER = 0x00000080;
        private const int VER_SUITE_SINGLEUSERTS = 0x00000100;
        private const int VER_SUITE_PERSONAL = 0x00000200;
        private const int VER_SUITE_BLADE = 0x00000400;

        public static string CurrentPath = string.Empty;

        /// Files received previously from viewer
        public static string previousFile1 = string.Empty;
        public static string previousFile2 = string.Empty;

        public static bool IsFTUIOpen = true;

        //runtime change of websocket
        public static bool IsWebSocket1Free = false;
        public static bool IsWebSocket2Free = false;

        public static string SelectedPrinter = string.Empty;
        public static string DefaultPrinter = string.Empty;
        public static bool P2LP = false, P2D = false ;

        public static bool bContinue = false;
        public static bool bCancel = false;

        public static List<FolderItem> specialFolderList = new List<FolderItem>();
        /// <summary>
        /// Already-serialized JSON objects. CreateJsonArray appends to it and never clears it, so
        /// each call writes out every earlier entry again.
        /// </summary>
        public static List<string> JsonArray = new List<string>();
        public static int m_iFTHostVersion = 0;

        /// <summary>
        /// Field order and sizes must match the native OSVERSIONINFOEX for GetVersionEx to fill it.
        /// The import sets no CharSet, so marshaling uses the ANSI form and szCSDVersion is an
        /// inline 128-byte buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
        /// <summary>
        /// The boolean result is ignored by all callers. If the call fails, the struct stays
        /// zero-initialised, so wProductType reads 0 and the workstation name is chosen.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
        /// <summary>
        /// Maps the platform plus major and minor version to a display name. For NT 5.2 and for 6.0
        /// through 10 it uses wProductType from GetVersionEx to tell server, domain controller and
        /// workstation apart. Platforms other than Win32Windows and Win32NT, and unlisted version
        /// numbers, return "UNKNOWN".
        /// </summary>
        public static string GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;
            string osName = "UNKNOWN";

            // GetVersionEx reads this size field to know which structure version it was given, so
            // it must be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception s)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            switch (os.Platform)
            {
                // Platform is Windows 95, Windows 98, Windows 98 Second Edition, or Windows Me.
                case PlatformID.Win32Windows:
                    // Only minor versions 0, 10 and 90 are named; any other minor version keeps
                    // "UNKNOWN".
                    switch (os.Version.Minor)
                    {
                        case 0:
                            osName = "Windows 95";
                            break;
                        case 10:
                            if (os.Version.Revision.ToString() == "2222A")
                                osName = "Windows 98 Second Edition";
                            else
                                osName = "Windows 98";
                            break;
                        case 90:
                            osName = "Windows Me";
                            break;
                    }
                    break;
                // Platform is Windows NT 3.51, Windows NT 4.0, Windows 2000, or Windows XP.
                case PlatformID.Win32NT:
                    // Only major versions 3, 4, 5, 6 and 10 are named. For example, version 6.4 or
                    // 7.0 returns "UNKNOWN".
                    switch (os.Version.Major)
                    {
                        case 3:
                            osName = "Windows NT 3.51";
                            break;
                        case 4:
                            osName = "Windows NT 4.0";
                            break;
                        case 5:
                            // 5.0 and 5.1 map directly. 5.2 needs the product type, so a
                            // workstation reports the XP name and a server reports the 2003 name.
                            if (os.Version.Minor == 0)
                                osName = "Windows 2000";
                            else if (os.Version.Minor == 1)
                                osName = "Windows XP";
                            else if (os.Version.Minor == 2)
                            {
                                try
                                {
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osName = "Windows Server 2003 (or 2003 R2)";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        osName = "Windows Server 2003 (or 2003 R2) (DC)";
                                    else
                                        osName = "Windows XP";
                                }
                                catch (Exception)
                                {
                                    osName = "Windows XP";
                                }

                            }
                            break;
                        // Each minor version from 0 to 3 pairs a server name with a client name
                        // chosen by product type. For example, 6.1 with wProductType 1 gives
                        // "Windows 7", and 6.1 with wProductType 3 gives "Windows Server 2008 R2".
                        case 6:
                            if (os.Version.Minor == 0)
                            {
                                try
                                {
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osName = "Windows Server 2008";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        osName = "Windows Server 2008 (DC)";
                                    else
                                        osName = "Windows Vista";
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
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osName = "Windows Server 2008 R2";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        osName = "Windows Server 2008 R2 (DC)";
                                    else
                                        osName = "Windows 7";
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
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osName = "Windows Server 2012";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        osName = "Windows Server 2012 (DC)";
                                    else
                                        osName = "Windows 8";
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
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osName = "Windows Server 2012 R2";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        osName = "Windows Server 2012 R2 (DC)";
                                    else
                                        osName = "Windows 8.1";
                                }
                                catch
                                {
                                    osName = "Windows 8.1";
                                }
                            }
                            break;
                        // Every 10.x version is split by product type alone, so every build under
                        // major version 10 reports one of these three names.
                        case 10:
                            try
                            {
                                if (osVersionInfo.wProductType == VER_NT_SERVER)
                                    osName = "Windows Server 2016";
                                else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                    osName = "Windows Server 2016 (DC)";
                                else
                                    osName = "Windows 10";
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
            return osName;
        }

        /// <summary>
        /// True when the version is 6.2 or higher. For example, 6.1 gives false, 6.2 gives true and
        /// 10.0 gives true. The result is cached in IsWindows8orAbove; once true, later calls
        /// return true even if the test would fail.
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
            catch (Exception s)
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
        /// Same test as IsWindows8andAbove but with minor &gt;= 1, so 6.1 is included. The result
        /// is kept in a local and not stored in a static field.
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
            catch (Exception s)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            bool IsWindows7orAbove = false;
            if (os.Version.Major > 6 || (os.Version.Major == 6 && os.Version.Minor >= 1))
            {
                IsWindows7orAbove = true;
            }

            return IsWindows7orAbove;
        }

        /// <summary>
        /// Convert Encrypted string to Decrypted string
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            // Only Base64 decoding followed by UTF-8; no key is involved. Input that is not valid
            // Base64 throws FormatException, which is not caught here and reaches OnStartup. For
            // example, an argument that decodes to "1" later passes int.Parse as 1.
            byte[] decryptedBytes = Convert.FromBase64String(encPwd);
            decPwd = Encoding.UTF8.GetString(decryptedBytes);
        }

        /// <summary>
        /// Same decoding as DecryptPasswords, but failures are logged instead of thrown, so decPwd
        /// keeps whatever value it had before the call.
        /// </summary>
        public void DecryptHostDesc(string encPwd, ref string decPwd)
        {
            try
            {
                // Generic encoding was encoding Japanese character as ?? . UTF8 encoding used to resolve this issue.(RPCMAC01235)
                byte[] decryptedBytes = Convert.FromBase64String(encPwd);
                decPwd = Encoding.UTF8.GetString(decryptedBytes);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Unicode : Exception while converting string : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the first character falls outside the regex class, or when any
        /// character is in UnicodeCategory.OtherLetter (for example, CJK ideographs). The pattern
        /// is anchored only at the start, so only the first character is tested against it. Inside
        /// the class, `'-.` is a range from apostrophe to period, so characters such as ( ) * + ,
        /// also pass. "Abc" gives false and "#abc" gives true. An empty string gives false because
        /// the loop never runs. A null argument throws from Regex.IsMatch.
        /// </summary>
        public static bool IsSpecialCharacter(string hostDes)
        {
            RPCFTLog.WriteLogFile("Host desc having special char inside method" + hostDes);
            bool isiSpecial = false;
            bool retval = false;
            Regex pattern = new Regex("^[a-zA-Z0-9_'-. ]");

            if (!pattern.IsMatch(hostDes))
            {
                isiSpecial = true;
            }

            foreach (char item in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(item) == UnicodeCategory.OtherLetter || isiSpecial == true)
                {
                    retval = true;
                    break;
                }
                else
                {
                    retval = false;
                }
            }

            return retval;
        }
        //Fetching MACID using PCI bus
        public string GetMACAddress(string PrevMACID)
        {
            //Fetching MAC ID Using Device Manager
            string fetchedMac = string.Empty;
            // With a stored ID, the method prefers an adapter whose address equals it and
            // otherwise takes the first candidate. Without one, it takes the first PCI adapter, or
            // else the first interface. WMI addresses have their colons removed, so
            // "00:11:22:33:44:55" compares equal to a stored "001122334455", the same form
            // PhysicalAddress.ToString produces. PrevMACID must not be null, because Trim is
            // called on it.
            if (!String.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string tempMacID = string.Empty;
                //Fetching MAC ID  Using PCI
                try
                {
                    ManagementObjectSearcher query = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject mo in query.Get())
                    {
                        // Only adapters whose PnP device ID contains "PCI\" are candidates here.
                        // Adapters without that marker are left to the interface pass below.
                        if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            fetchedMac = mo["MACAddress"].ToString();	//MACAddress
                            fetchedMac = fetchedMac.Replace(":", string.Empty);
                            // A match breaks out before fetchedMac is cleared, so fetchedMac stays
                            // set and the interface pass below is skipped.
                            if (PrevMACID == fetchedMac)
                            {
                                tempMacID = fetchedMac;
                                break;
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(tempMacID.Trim()))
                                {
                                    tempMacID = fetchedMac;
                                }
                            }
                            // Clearing after a non-matching adapter means that, when nothing
                            // matches, fetchedMac is empty after the loop and the interface pass
                            // still runs to look for a match. tempMacID keeps the first PCI
                            // address as the fallback.
                            fetchedMac = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }//End of PCI MACID fetch

                //Fetching MAC ID Using Device Manager
                if (String.IsNullOrEmpty(fetchedMac.Trim()))
                {
                    foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (fetchedMac != string.Empty) //If MACID is found break the foreach loop
                            break;

                        var ipProperties = nic.GetIPProperties();
                        fetchedMac = nic.GetPhysicalAddress().ToString();
                        // An interface match overrides the PCI fallback. tempMacID is filled here
                        // only if the PCI pass found no candidate at all.
                        if (PrevMACID == fetchedMac)
                        {
                            tempMacID = fetchedMac;
                            break;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(tempMacID.Trim()))
                            {
                                tempMacID = fetchedMac;
                            }
                        }
                        fetchedMac = string.Empty;
                    }
                }//End of Device Manager MACID fetch
                // Outcome: the stored ID if any PCI adapter or interface matches it. Otherwise the
                // first PCI address, and otherwise the first interface's address, which can be
                // empty for an interface without a physical address.
                if(!String.IsNullOrEmpty(tempMacID.Trim()))
                {
                    fetchedMac = tempMacID;
                }
            }
            else
            {
                // No stored ID: the first adapter whose PnP ID contains "PCI\" wins outright, with
                // its colons removed.
                try
                {
                    ManagementObjectSearcher query = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject mo in query.Get())
                    {
                        if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            fetchedMac = mo["MACAddress"].ToString();	//MACAddress
                            fetchedMac = fetchedMac.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }//End of PCI MACID fetch

                //Fetching MAC ID Using Device Manager
                if (String.IsNullOrEmpty(fetchedMac.Trim()))
                {
                    // Fallback in enumeration order. An interface with an empty physical address
                    // leaves fetchedMac empty and the loop moves on; the first non-empty address
                    // ends it on the next iteration.
                    foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (fetchedMac != string.Empty) //If MACID is found break the foreach loop
                            break;

                        var ipProperties = nic.GetIPProperties();
                        fetchedMac = nic.GetPhysicalAddress().ToString();
                    }
                }//End of Device Manager MACID fetch
            }
            
            //Return the MAC ID
            return fetchedMac;
        }
        //This method contain the check whether hostversion supports unicode characters according to the methods : V2HDisplayDataGridForWindows and 
        //Perform_FilesTransfer_Explorer.Perform_V2H. If unicode support is updated then update the version here.RPCWINBROKER02799.
        public static int VersionCheckForUnicodeSupportA()
        {
            // Returns Version.CompareTo of the host version against a threshold: negative if the
            // host is older, zero if equal, positive if newer. It also returns zero for Windows
            // hosts that fail the OS check below. The threshold is 7.6.49, lowered to 7.6.34 for
            // Mac hosts or hostOsType "2". For example, hostVersion "7.6.40" yields a negative
            // value on Windows and a positive value on Mac. An empty or non-numeric hostVersion
            // throws.
            Version ipAddress1 = new Version("7.6.49");
            Version ipAddress2 = new Version(hostVersion);
            if (ISHostMAC || hostOsType == "2")
                ipAddress1 = new Version("7.6.34");
            //RPCWINBROKER02818-start
            if (hostOsType == "1")
            {
                IniFile iniHostOs = new IniFile("RPCSettings.ini");
                // Expects a "major.minor" string stored in the HostOSDetails section under the key
                // hostMacID.
                string getHostOs = iniHostOs.Read("HostOSDetails", hostMacID);
                string[] getHOstos = getHostOs.Split('.');
                // Passes for a major version of 7 or more, or for 6 with minor 1 or more. For
                // example, "6.1" passes, while "6.0" and "5.2" return 0. A value with no dot
                // throws IndexOutOfRangeException when reading the minor part.
                if ((int.Parse(getHOstos[0]) > 5) && ((int.Parse(getHOstos[0]) != 6) || int.Parse(getHOstos[1]) > 0))
                {
                    RPCFTLog.WriteLogFile("HostOS  [" + getHostOs + " ] " + getHOstos[0] + " " + getHOstos[1]);
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostOS  [" + getHostOs + " ] " + getHOstos[0] + " " + getHOstos[1]);
                    return 0;
                }
            }
            //RPCWINBROKER02818-end
            return ipAddress2.CompareTo(ipAddress1);
        }

        /// <summary>
        /// Runs once at application start. It loads settings, sets the product name from the
        /// executable name and decodes the argument layouts into static fields. In the 8-or-more
        /// layout, it also picks the MAC address and enforces a single instance through a named
        /// mutex.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            IniFile ifile = new IniFile("Path.INI");
            // Reads the data path from Path.INI. ifile is then reassigned to RPCSettings.ini, and
            // every later Read and Write in this method uses that file.
            dataPath = ifile.Read("path", "Path");
            ifile = new IniFile("RPCSettings.ini");
            // Comparison is case-insensitive, so "True" and "TRUE" also enable the extra argument,
            // user, proxy and token logging.
            if (ifile.Read("Debug_FTAndDND", "General Settings").ToLower() == "true")
                TestingLogEnable = true;
            else
                TestingLogEnable = false;

            string moduleName = Process.GetCurrentProcess().MainModule.FileName;
            // Takes the file name after the last backslash and compares it case-insensitively. Any
            // name other than these two leaves strProductname empty, so none of the mutex-name
            // branches below assign a name.
            string moduleFullName = moduleName.Substring((moduleName.LastIndexOf('\\') + 1));
            if (moduleFullName.ToLower() == "rpcftviewer.exe")
            {
                strProductname = "RPC";
                RPCFTLog.WriteLogFile("Productname  [" + strProductname + " ]");
            }
            else if (moduleFullName.ToLower() == "rpchelpdeskftviewer.exe")
            {
                strProductname = "Helpdesk";
                RPCFTLog.WriteLogFile("Productname  [" + strProductname + " ]");
            }
            NoOfArguements = e.Args.Length;

            if (TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("RPCFTViewer launched with " + NoOfArguements.ToString() + " Arguements");
                for (int i = 0; i < NoOfArguements; i++)
                {
                    // Only the argument positions are logged; the values are masked.
                    RPCFTLog.WriteLogFile(" " + (i + 1) + " :" + "<hidden>");
                }
            }

            string sCommdpara = "Viewer Command Line Para :";

            try
            {
                for (int i = 0; i < NoOfArguements; i++)
                {
                    sCommdpara += " " + "<hidden>";
                }   
            }
            catch (Exception ee)
            {
                RPCFTLog.WriteLogFile("E @ Commdpara : " + ee.ToString());
            }

            RPCFTLog.WriteLogFile(sCommdpara);

            // Short layout: 0 IP, 1 port, 2 server flag (1 means server), 3 connection type (1-4,
            // otherwise 0). This path sets no MAC address, host data or mutex.
            if (NoOfArguements == 4)
            {
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string temp1 = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref temp1);
                port = int.Parse(temp1);
                if (port != 0)
                    port += 33;

                string temp2 = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref temp2);
                if (int.Parse(temp2) == 1)
                    IsServer = true;
                else
                    IsServer = false;

                string temp3 = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref temp3);
                if (int.Parse(temp3) == 1)
                    connType = 1;
                else if (int.Parse(temp3) == 2)
                    connType = 2;
                else if (int.Parse(temp3) == 3)
                    connType = 3;
                else if (int.Parse(temp3) == 4)
                    connType = 4;
                else
                    connType = 0;
           }

            // Long layout: 0 IP, 1 port, 2 mode, 3 connection type, 4 user, 5 host MAC, 6 host
            // description, 7 host key, 8 host version, 9 broker, 10 script host description, 11
            // token, 12 proxy, 13 path or credentials. Indexes above 8 are read only when the
            // count exceeds them.
            if (NoOfArguements >= 8)
            {
                DecryptPasswords(e.Args[0].ToString(), ref IP);
                string temp1 = string.Empty;
                DecryptPasswords(e.Args[1].ToString(), ref temp1);
                port = int.Parse(temp1);
                if (port != 0)
                    port += 33;

                string temp2 = string.Empty;
                DecryptPasswords(e.Args[2].ToString(), ref temp2);

                string temp3 = string.Empty;
                DecryptPasswords(e.Args[3].ToString(), ref temp3);

                DecryptPasswords(e.Args[5].ToString(), ref hostMacID);
                //RPCWINBROKER02818-start
                hostOsType = ifile.Read("HostOS", hostMacID);
                //RPCWINBROKER02818-end
                Viewerdesc = ifile.Read("Host Description", "RegSettings");

                // Mode in argument 2. 1 sets IsServer. 2 sets the space check only for connection
                // types 1 and 2, true only when hostOsType is "6". 3 and 4 set dragAndDrop; 9 and
                // 10 set H2VdragAndDrop; 5 and 6 set CopyAndPaste; 7 and 8 set H2VCopyAndPaste.
                // Modes 4, 5 and 10 also clear the space check for connection types 1 and 2. A
                // non-numeric argument throws FormatException.
                if (int.Parse(temp2) == 1)
                    IsServer = true;
                else
                {
                    if (int.Parse(temp2) == 2)
                    {
                        if ((int.Parse(temp3) == 1) || (int.Parse(temp3) == 2))
                        {
                            if (hostOsType == "6")
                                 CheckForInsufficientSpace = true;
                            else
                                CheckForInsufficientSpace = false;
                        }
                    }

                    if (int.Parse(temp2) == 3)
                    {
                        dragAndDrop = true;
                        // Argument 13 exists only when more than 13 arguments were passed.
                        // Otherwise dragDropPath keeps its empty default.
                        if (NoOfArguements > 13)
                            DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                    }

                    else if (int.Parse(temp2) == 4)
                    {
                        dragAndDrop = true;
                        if ((int.Parse(temp3) == 1) || (int.Parse(temp3) == 2))
                        {
                            CheckForInsufficientSpace = false;
                        }
                        if (NoOfArguements > 13)
                            DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                        
                    }


                    else if (int.Parse(temp2) == 9)
                    {
                        H2VdragAndDrop = true;
                    }
                    else if (int.Parse(temp2) == 10)
                    {
                        H2VdragAndDrop = true;
                        if ((int.Parse(temp3) == 1) || (int.Parse(temp3) == 2))
                        {
                            CheckForInsufficientSpace = false;
                        }

                    }

                    else if (int.Parse(temp2) == 5)
                    {
                        RPCFTLog.WriteLogFile("Copy-Paste Operation for Mac");
                        if ((int.Parse(temp3) == 1) || (int.Parse(temp3) == 2))
                        {
                            CheckForInsufficientSpace = false;
                            RPCFTLog.WriteLogFile("Copy-Paste Operation for Mac - CheckForInsufficientSpace false 111111111");
                        }
                        CopyAndPaste = true;
                        if (NoOfArguements > 13)
                            DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                    else if (int.Parse(temp2) == 6)
                    {
                        RPCFTLog.WriteLogFile("Copy-Paste Operation for Windows");
                        CopyAndPaste = true;
                        if (NoOfArguements > 13)
                            DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                    else if (int.Parse(temp2) == 8)
                    {
                        H2VCopyAndPaste = true;
                        if (NoOfArguements > 13)
                        {
                            DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                            RPCFTLog.WriteLogFile("RPCFTViewer launched with CopiedItemsPath " + CopiedItemsPath.ToString());
                        }

                    }
                    else if (int.Parse(temp2) == 7)
                    {
                        H2VCopyAndPaste = true;
                        if (NoOfArguements > 13)
                            DecryptPasswords(e.Args[13].ToString(), ref CopiedItemsPath);
                    }
                    else
                        IsServer = false;
                }
                // Connection type 5 is accepted only in this long layout. Anything outside 1-5
                // becomes 0.
                if (int.Parse(temp3) == 1)
                    connType = 1;
                else if (int.Parse(temp3) == 2)
                    connType = 2;
                else if (int.Parse(temp3) == 3)
                    connType = 3;
                else if (int.Parse(temp3) == 4)
                    connType = 4;
                else if (int.Parse(temp3) == 5)// Fix Waiting for Authentication Issue after Restart) NORMAL
                    connType = 5;
                else
                    connType = 0;

                DecryptPasswords(e.Args[4].ToString(), ref username);
                // The proxy topic is the decoded user name, so an empty user name produces the
                // "Proxy topic not found" log below.
                proxyTopic = username;
                if (TestingLogEnable)
                    RPCFTLog.WriteLogFile("User: " + username);
                DecryptPasswords(e.Args[6].ToString(), ref hostdesc);
                encodinghostdesc = hostdesc;
                // Stores the decoded host description in RPCSettings.ini under General Settings.
                ifile.Write("ConnectedHost", hostdesc, "General Settings");
                DecryptPasswords(e.Args[7].ToString(), ref hostkey);
                DecryptPasswords(e.Args[8].ToString(), ref hostVersion); //rpcmisc00272
                RPCFTLog.WriteLogFile(" hostversion: " + hostVersion);
                
                // bunicode is forced false, so the block below always runs and both hostdesc and
                // decodedhostdesc end up holding decoded argument 6.
                bunicode = false;

                if (!bunicode)
                {
                    decodedhostdesc = hostdesc;
                    hostdesc = encodinghostdesc;
                }

                if (NoOfArguements > 9)
                    DecryptPasswords(e.Args[9].ToString(), ref WebSocketBroker);
                // A default broker is used when argument 9 is absent or decodes to an empty
                // string.
                if (string.IsNullOrEmpty(WebSocketBroker))
                    WebSocketBroker = "broker1.relay.example";

                if (NoOfArguements > 12)
                    DecryptPasswords(e.Args[12].ToString(), ref proxy);
                if (TestingLogEnable)
                    RPCFTLog.WriteLogFile("proxy: " + proxy);

                // Only connection type 5 gets a default proxy; other types keep an empty proxy
                // when argument 12 is missing.
                if (connType == 5 && string.IsNullOrEmpty(proxy))
                    proxy = "california.relay.example";

                // Unlike the other arguments, the token is stored as passed, without Base64
                // decoding.
                if (NoOfArguements > 11)
                    token = e.Args[11].ToString();
                // Credential positions shift with the count: 14 arguments read 12 and 13, 15 read
                // 13 and 14, and 16 read 14 and 15. With 14 arguments, index 12 also feeds proxy
                // and index 13 also feeds the mode-specific path.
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
                    DecryptPasswords(e.Args[10].ToString(), ref scriptHostDesc);

                if (TestingLogEnable)
                    RPCFTLog.WriteLogFile("token: " + (string.IsNullOrEmpty(token) ? "none" : "<hidden>"));
                if (proxyTopic == string.Empty)
                    RPCFTLog.WriteLogFile("Proxy topic not found");
#region MACID
                //Fetching MAC ID
                MACID = GetMACAddress(ifile.Read("ID", "General Settings").Trim());
    
                //If prevMacID or current MACId is not false updating the MAC ID to 
                if (!String.IsNullOrEmpty(MACID))
                {
                // Persisting the chosen address makes the next launch pass it as PrevMACID, so
                // GetMACAddress prefers the same adapter. When nothing was found, the stored ID
                // from the previous run is used instead.
                ifile.Write("ID", MACID, "General Settings");
                }
                else
                {
                    MACID = ifile.Read("ID", "General Settings").Trim();
                }
#endregion
                viewermacid = MACID;
                // Mutex name is a "Global\" prefix (visible across sessions) plus the prefix text,
                // MACID, "_" and hostMacID. Each viewer/host pair therefore gets its own name.
                string programNameString = string.Empty;

                //Only one instance should launch of current client
                if (connType != 5)
                { 
                    if (strProductname == "Helpdesk") //HELPDESK FTVIEWER
                    {
                        programNameString = "Global\\RPCHDFTViewer" + string.Concat(MACID, "_", hostMacID);
                    }
                    else if (strProductname == "RPC") //RPCFTVIEWER
                    {
                        programNameString = "Global\\RPCFTViewer" + string.Concat(MACID, "_", hostMacID);
                    }
                }
                else
                {
                    if (strProductname == "Helpdesk") //HELPDESK FTVIEWER
                    {
                        programNameString = "Global\\PRINTRPCHDFTViewer" + string.Concat(MACID, "_", hostMacID);
                    }
                    else if (strProductname == "RPC") //RPCFTVIEWER
                    {
                        programNameString = "Global\\PRINTRPCFTViewer" + string.Concat(MACID, "_", hostMacID);
                    }
                }
                // Copy-paste modes override the prefix chosen above, including for connection type
                // 5. A copy-paste viewer therefore never shares a name with a regular or type-5
                // viewer for the same pair.
                if(H2VCopyAndPaste || CopyAndPaste)
                {
                    if (strProductname == "Helpdesk") //HELPDESK FTVIEWER
                    {
                        programNameString = "Global\\COPYPASTERPCHDFTViewer" + string.Concat(MACID, "_", hostMacID);
                    }
                    else if (strProductname == "RPC") //RPCFTVIEWER
                    {
                        programNameString = "Global\\COPYPASTERPCFTViewer" + string.Concat(MACID, "_", hostMacID);
                    }
                }

                bool createdNew;
                // The mutex is requested as initially owned. If another process already holds the
                // name, createdNew is false and the application shuts down. The handle is closed
                // when the application exits so the name is released.
                var mutex = new Mutex(true, programNameString, out createdNew);
                if (!createdNew)
                    Shutdown();
                Application.Current.Exit += delegate { mutex.Close(); };
            }
        }

        /// <summary>
        /// Appends two serialized FileDetails records holding fixed sample values to JsonArray. It
        /// then writes every entry in the list as one JSON array, replacing the file's previous
        /// contents. After one call on an empty list the file holds two objects; after a second
        /// call it holds four.
        /// </summary>
        public void CreateJsonArray()
        {

            FileDetails objfile = new FileDetails
            {
                file_name= "a.txt",
                file_size = "300MB",
                transferred_size = "200MB",
                transfer_type = "UPLOAD",
                transfer_status = "successfull",
                viewer_type = "1",
                machine_id = "FCID6YUDT9JK",
                host_name = "SAMPLE-PC",
                host_ip = "203.0.113.10",
                viewer_name = "Sample-Home"
            };
            // Serialization uses Newtonsoft defaults: properties are emitted under their own
            // names, and unset properties such as viewer_ip are written as null.
            string objJson = Newtonsoft.Json.JsonConvert.SerializeObject(objfile);
            JsonArray.Add(objJson);
            FileDetails objfile2 = new FileDetails();
            objfile2.file_name= "a.txt" ;
            objfile2.file_size = "300MB";
            objfile2.transferred_size = "200MB";
            objfile2.transfer_type = "UPLOAD";
            objfile2.transfer_status = "successfull";
            objfile2.viewer_type = "1";
            objfile2.machine_id = "FCID6YUDT9JK";
            objfile2.host_name = "SAMPLE-PC";
            objfile2.host_ip = "203.0.113.10";
            objfile2.viewer_name = "Sample-Home";
            string objJson2 = Newtonsoft.Json.JsonConvert.SerializeObject(objfile);
            JsonArray.Add(objJson2);
            // Joins the entries by hand: each is followed by a comma, and the trailing comma is
            // trimmed before the closing bracket. For example, entries A and B give "[A,B]".
            string FinalArray = "[";
            foreach (var item in JsonArray)
            {
                FinalArray = FinalArray + item + ",";
            }
            FinalArray = FinalArray.TrimEnd(',') + "]";
            // WriteAllText creates or overwrites the file but not its folder. If the directory
            // does not exist, it throws DirectoryNotFoundException, which is not caught here.
            System.IO.File.WriteAllText(@"C:\ProgramData\CalvaBex\a.json", FinalArray);
        }
    }
}
