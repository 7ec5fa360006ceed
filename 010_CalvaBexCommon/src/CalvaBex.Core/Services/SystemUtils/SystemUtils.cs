/*
 * Static helpers for the local Windows machine. They cover identity (device name, MAC-based
 * machine IDs, logged-in user, OS version) and networking (local IPv4, public IP from a web
 * service, connectivity polling). They also resolve companion executable paths under the RpcApp
 * folder, check credentials and administrator membership through Win32 token APIs, map
 * file-transfer policy to a mode number, and dump a dxdiag report. The methods are independent of
 * each other. Several catch and log exceptions and return an empty string, "Unknown" or false
 * rather than throwing. GetRpcAppDir is the root that the path helpers build on.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;

namespace CalvaBex.Common
{
    public class SystemUtils
    {
        /// <summary>
        /// A network logon checks the credentials without creating an interactive session, and
        /// provider 0 lets the system choose the logon provider.
        /// </summary>
        const int LOGON32_LOGON_NETWORK = 3;
        const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// SetLastError makes the Win32 error code available through Marshal.GetLastWin32Error
        /// after a failed logon.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool LogonUser(string username, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        public static string GetDeviceName()
        {
            string deviceName = Environment.MachineName;
            return deviceName;
        }

        /// <summary>
        /// This ID comes from the live MAC address, whereas GetViewerRegisteredMachineID uses the
        /// ID stored at registration. Both carry the PV_ prefix.
        /// </summary>
        public static string GetViewerLoginMachineID()
        {
            return "PV_" + GetMacAddress();
        }

        public static string GetViewerRegisteredMachineID()
        {
            RegistrationData regData = null;
            // Returns empty rather than a bare prefix when no registration data is stored.
            if (ViewerStorageFactory.DefaultStorage.GetRegistrationData(ref regData))
            {
                return "PV_" + regData.MachineID;
            }
            else 
                return string.Empty;
        }

        public static string GetMacAddress()
        {
            string macAddress = "";
            try
            {
                // Keeps only adapters whose PNP device id contains PCI\ and takes the first match.
                // Colons are stripped, so 00:1A:2B:3C:4D:5E becomes 001A2B3C4D5E.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["PNPDeviceID"].ToString().Contains("PCI\\"))
                    {
                        macAddress = queryObj["MACAddress"].ToString();
                        macAddress = macAddress.Replace(":", string.Empty);
                        break;
                    }
                }
            }
            catch {
                LogWriter.Error("Exception Fetching MACID with PNPDI");
            }
            // Fallback for when WMI failed or found no PCI adapter. It takes the first interface
            // whose physical address string is non-empty; that string already has no separators.
            // If no interface yields one, the result stays empty.
            if (string.IsNullOrWhiteSpace(macAddress))
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (!string.IsNullOrWhiteSpace(macAddress))
                    { 
                        break; 
                    }
                    IPInterfaceProperties properties = nic.GetIPProperties();
                    macAddress = nic.GetPhysicalAddress().ToString();
                }
            }
            if (string.IsNullOrEmpty(macAddress))
            {
                LogWriter.Debug("Could not get MAC address.");
            }
            return macAddress;
        }

        public static string GetLocalIPAddress()
        {
            string localIP = string.Empty; ;
            // Picks the first IPv4 entry among the host's DNS addresses and skips IPv6 ones.
            // Returns empty if there is none. DNS exceptions are not caught here.
            foreach (IPAddress ipAddrs in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ipAddrs.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ipAddrs.ToString();
                    break;
                }
            }
            return localIP;
        }

        /// <summary>
        /// Asks a remote service which address it sees and reads remoteIp from the JSON reply. Any
        /// network or parse failure is logged and yields an empty string.
        /// </summary>
        public static string GetPublicIPAddress() 
        {
            string publicIP = string.Empty;
            try
            {
                setSecurityProtocol();
                using (WebResponse wResponse = WebRequest.Create("https://web1.service.example/rpcnew/getRemoteIP").GetResponse())
                {
                    using (StreamReader strReader = new StreamReader(wResponse.GetResponseStream()))
                    {
                        string response = strReader.ReadToEnd();
                        var publicIPResult = JsonConvert.DeserializeObject<PublicIP>(response);
                        publicIP = publicIPResult.RemoteIP;

                        LogWriter.Info("Public IP of the machine successfully fetched: " + publicIP);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in fetching the public IP of the machine: " + ex.Message);
            }
            return publicIP;
        }

        /// <summary>
        /// Sets a process-wide option that enables TLS 1.0, 1.1 and 1.2 for WebRequest. A failure
        /// here is only logged.
        /// </summary>
        private static void setSecurityProtocol()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Setting ServicePointManager SecurityProtocol: " + ex.ToString());
            }
        }

        /// <summary>
        /// Makes up to maxStep requests and returns true at the first success. It sleeps delay
        /// milliseconds after each failure, including the last one. For example, maxStep 3 with
        /// delay 1000 can take about three seconds plus request time. maxStep 0 returns false at
        /// once.
        /// </summary>
        public static bool GetNetConnectionStatus(int maxStep, int delay)
        {
            bool isNetConnected = false;
            LogWriter.Debug("GetNetConnectionStatus - starts");
            for (int i = 0; i < maxStep; i++)
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        using (var response = client.OpenRead("https://web1.service.example/rpcnew/getRemoteIP"))
                        {
                            isNetConnected = true;
                            LogWriter.Debug("Net connnection sucess.");
                            break;
                        }
                    }
                }
                catch { }
                Thread.Sleep(delay);
            }
            LogWriter.Debug("GetNetConnectionStatus - completed");
            return isNetConnected;
        }

        /// <summary>
        /// Prefers an RpcApp folder next to the running binaries, and otherwise uses the registered
        /// install directory plus RpcApp. If neither is found it returns empty, and the path
        /// helpers below then produce relative paths such as Tools\RpcUtility.exe.
        /// </summary>
        public static string GetRpcAppDir()
        {
            string rpcAppDirName = "RpcApp";
            string rpcAppDir = AppDomain.CurrentDomain.BaseDirectory + rpcAppDirName;
            if (!Directory.Exists(rpcAppDir))
            {
                rpcAppDir = readInstallPath();
                if (!string.IsNullOrWhiteSpace(rpcAppDir))
                {
                    rpcAppDir = rpcAppDir + "\\" + rpcAppDirName;
                }
            }
            return rpcAppDir;
        }

        private static string readInstallPath()
        {
            // The default value of this App Paths key holds an executable path, and its directory
            // is returned. A missing key or value gives empty.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CalvaBexCodec", false);
            if (key != null)
            {
                object pathobj = key.GetValue("");
                if (pathobj != null)
                {
                    return Path.GetDirectoryName(pathobj.ToString());
                }
            }
            return string.Empty;
        }

        public static string GetRpcUtilityAppPath() 
        {
            // On 64-bit systems the utility is taken from the Tools subfolder; on other systems it
            // is taken from the RpcApp root.
            if (Environment.Is64BitOperatingSystem)
            {
                return Path.Combine(GetRpcAppDir(), "Tools", "RpcUtility.exe");
            }
            return Path.Combine(GetRpcAppDir(), "RpcUtility.exe");
        }

        /// <summary>
        /// Returns true only when Windows accepts this name and password for a network logon on
        /// this machine.
        /// </summary>
        public static bool AuthenticateWindowsCredentials(string userName, string password)
        {
            IntPtr tokenHandle = IntPtr.Zero;
            return LogonUser(userName, String.Empty, password,
                LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);
        }

        public static string GetLoggedInUserName()
        {
            string query = @"SELECT * FROM Win32_ComputerSystem";
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (var item in searcher.Get())
                    {
                        var itemData = item.GetPropertyValue("UserName");
                        if (null != itemData)
                        {
                            var split = itemData.ToString().Split(new string[] { @"\" }, StringSplitOptions.None);
                            if (split.Length == 2)
                            {
                                return split[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception occurred while getting logged in user name: " + ex.Message);
            }
            return "Unknown";
        }

        /// <summary>
        /// Returns the Version property of the first Win32_OperatingSystem instance, a dotted
        /// major.minor.build string, or empty on error.
        /// </summary>
        public static string GetOSVersion()
        {
            string osVersion = string.Empty;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_OperatingSystem")))
                {
                    foreach (ManagementObject managementObj in searcher.Get())
                    {
                        managementObj.Get();

                        osVersion = managementObj["Version"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception on getting OS Version: " + ex.ToString());
            }
            return osVersion;
        }

        public static string GetAccessDetailsNotificationFilepath()
        {
            return Path.Combine(GetRpcAppDir(), "Tools", "HelpDeskAccessNotifier.exe");
        }

        public static string GetRpcStickyNotesFilepath()
        {
            return Path.Combine(GetRpcAppDir(), "Tools", "HelpDeskStickyNotes.exe");
        }

        public static string GetRequestPermissionAppPath()
        {
            return Path.Combine(GetRpcAppDir(), "Tools", "RpcAccessPermissionNotifier.exe");
        }

        public static string GetScribblerOverlayFilepath()
        {
            return Path.Combine(GetRpcAppDir(), "ScribblerOverlay.exe");
        }

        /// <summary>
        /// Reports whether the current process's user belongs to Administrators, even when UAC has
        /// handed the process a filtered token.
        /// </summary>
        public static bool IsAdministrator()
        {
            bool isInAdminGroup = false;
            SafeTokenHandle accessToken = null;
            SafeTokenHandle safeAccessTokenHandle = null;
            IntPtr tokenInformation = IntPtr.Zero;
            IntPtr linkedTokenInformation = IntPtr.Zero;
            int returnLength = 0;

            // Every early return still passes through the finally block, which frees both
            // unmanaged buffers and closes both token handles.
            try
            {
                //Obtain access token of logged in Windows account and determine whether it is a member of the local administrators built-in group.
                if (!NativeMethod.OpenProcessToken(Process.GetCurrentProcess().Handle, (uint)TOKEN_ACCESS_LEVELS.Query, out accessToken))
                {
                    LogWriter.Error(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                    return false;
                }

                // From major version 6 on, an administrator may run with a limited token whose
                // Administrators SID is deny-only, so the elevation type is read first.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    returnLength = sizeof(int);
                    tokenInformation = Marshal.AllocHGlobal(returnLength);
                    if (tokenInformation == IntPtr.Zero)
                    {
                        LogWriter.Error(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                        return false;
                    }

                    if (!NativeMethod.GetTokenInformation(accessToken, TOKEN_INFORMATION_CLASS.TokenElevationType, tokenInformation, returnLength, out returnLength))
                    {
                        LogWriter.Error(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                        return false;
                    }

                    // For a limited token, the linked token is the full administrator token, so
                    // checking it tells whether this user belongs to the group.
                    if (Marshal.ReadInt32(tokenInformation) == (int)TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited)
                    {
                        returnLength = IntPtr.Size;
                        linkedTokenInformation = Marshal.AllocHGlobal(returnLength);
                        if (linkedTokenInformation == IntPtr.Zero)
                        {
                            LogWriter.Error(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                            return false;
                        }

                        if (!NativeMethod.GetTokenInformation(accessToken, TOKEN_INFORMATION_CLASS.TokenLinkedToken, linkedTokenInformation, returnLength, out returnLength))
                        {
                            LogWriter.Error(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                            return false;
                        }

                        // Wrapping the linked token in a SafeTokenHandle lets the finally block
                        // close it.
                        safeAccessTokenHandle = new SafeTokenHandle(Marshal.ReadIntPtr(linkedTokenInformation));
                    }
                }

                // CheckTokenMembership requires an impersonation token.  If we just got a linked token, it already is an impersonation token.
                // If we didn't get a linked token, then we must test if we are in the administrators group using an impersonation token.
                if (safeAccessTokenHandle == null)
                {
                    // Here the duplicate is made at identification level from the process token,
                    // and it is also closed in the finally block.
                    if (!NativeMethod.DuplicateToken(accessToken, SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, out safeAccessTokenHandle))
                    {
                        LogWriter.Error(new Win32Exception(Marshal.GetLastWin32Error()).Message);
                        return false;
                    }
                }

                // Check if the token to be checked contains admin SID.
                // http://msdn.microsoft.com/en-us/library/aa376389(VS.85).aspx:
                // To determine whether a SID is enabled in a token, that is, whether it has the SE_GROUP_ENABLED attribute, call CheckTokenMembership.
                WindowsIdentity identity = new WindowsIdentity(safeAccessTokenHandle.DangerousGetHandle());
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                isInAdminGroup = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            finally
            {
                // Centralized cleanup for all allocated resources.
                if (accessToken != null)
                {
                    accessToken.Close();
                    accessToken = null;
                }
                if (safeAccessTokenHandle != null)
                {
                    safeAccessTokenHandle.Close();
                    safeAccessTokenHandle = null;
                }
                if (tokenInformation != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(tokenInformation);
                    tokenInformation = IntPtr.Zero;
                }
                if (linkedTokenInformation != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(linkedTokenInformation);
                    linkedTokenInformation = IntPtr.Zero;
                }
            }

            return isInAdminGroup;
        }

        /// <summary>
        /// Policy Package - Block File transfer user setting 
        /// </summary>
        /// <param name="policy">Is Policy applied?</param>
        /// <param name="enableFileTransferUser">File transfer user setting</param>
        /// <param name="enableFileTransferPolicy">Policy Package attribute - BlockFileTransfer</param>
        /// <returns>0-> hide widgets without policy; 1-> show widgets without policy; 2 to 5-> combinations of user setting and policy attribute when a policy is applied</returns>
        public static int SetEnableFileTransferMode(bool policy, bool enableFileTransferUser, bool enableFileTransferPolicy)
        {
            int transfferMode = 0; // 0- default scenario when Policy is false;
            if (!policy)
            {
                // Without a policy the attribute is ignored, so a user setting of off gives 0
                // regardless of the attribute. With a policy, the mode is 2 through 5; for
                // example, user on with the attribute off gives 3. The four branches cover every
                // combination, so one of them always sets the mode.
                transfferMode = (enableFileTransferUser) ? 1 : 0;
            }
            else if (enableFileTransferUser && enableFileTransferPolicy)
            {
                transfferMode = 2;
            }
            else if (enableFileTransferUser && !enableFileTransferPolicy)
            {
                transfferMode = 3;
            }
            else if (!enableFileTransferUser && enableFileTransferPolicy)
            {
                transfferMode = 4;
            }
            else if (!enableFileTransferUser && !enableFileTransferPolicy)
            {
                transfferMode = 5;
            }
            return transfferMode;
        }

        /// <summary>
        /// A non-blank policyId counts as an applied policy. Modes 3 and 5 are exactly the cases
        /// where enableFileTransferPolicy is false, so the result is true whenever the attribute is
        /// false, whatever the user setting. A blank id gives false.
        /// </summary>
        public static bool PolicyPackageBlockFTU(string policyId, bool enableFileTransferUser, bool enableFileTransferPolicy)
        {
            if (!string.IsNullOrWhiteSpace(policyId))
            {
                int TransfferMode = SetEnableFileTransferMode(!string.IsNullOrWhiteSpace(policyId), enableFileTransferUser, enableFileTransferPolicy);
                return (TransfferMode == 3 || TransfferMode == 5);
            }
            return false;
        }

        /// <summary>
        /// Runs dxdiag without a window, using /t to write a text report to the quoted path, and
        /// blocks until dxdiag exits. Launch failures are only logged.
        /// </summary>
        public static void SaveDxDiagInfo(string outputFilePath) 
        {
            try
            {
                var pinfo = new Process
                {
                    StartInfo =
                    {
                        FileName = "dxdiag",
                        Arguments = "/t \"" + outputFilePath + "\"",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                pinfo.Start();
                pinfo.WaitForExit();
            }
            catch (Exception ex) 
            {
                LogWriter.Error("Exception in SaveDxDiagInfo: " + ex.Message);
            }
        }
    }
}
