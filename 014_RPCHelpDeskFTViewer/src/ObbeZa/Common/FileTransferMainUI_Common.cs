/*
 * Decides which protocol features the connected remote host supports, and opens and maintains the
 * proxy websocket connections used for file transfer. The version checks compare the host's
 * reported version, its file-transfer version number and its OS type against per-platform
 * thresholds. Most return a CompareTo-style sign (negative, zero or positive); the rest return a
 * bool. InitializeClientSocketForWebSocket builds both proxy URLs, connects the primary socket,
 * and stores the second URL in strUrl2. StartParallel_SecTCPConnection reads strUrl2, so it must
 * run afterwards. Both connect paths share the WSFailed, IsWSConnSuccess and Connectionestablished
 * flags. A successful suite connection starts a chain of background threads that reports the
 * session start to a web API and saves the returned session id in RPCSettings.ini.
 */
using System;
using System.Threading;
//using RPCFTViewer.FileTransfer;
using System.Windows;
using System.Windows.Forms;
using ObbeZa.Common;
//using ObbeZa.Common.Helper;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Windows.Controls;
using Newtonsoft.Json;
using WebSocketClient;
using System.Drawing.Printing;
using System.IO.Compression;

namespace ObbeZa
{
    public partial class FileTransferMainUI
    {
        #region Version Checks
        /// <summary>
        /// Returns the sign of hostVersion compared with 7.6.49, or with 7.6.34 for a Mac host.
        /// Android hosts get 1 without a comparison. Windows hosts must first pass an OS check, or
        /// the method returns -1. The Version constructor runs before any branch, so even an
        /// Android host needs a parseable hostVersion. Parse exceptions are not caught here and
        /// reach the caller.
        /// </summary>
        public int VersionCheckForUnicodeSupport()
        {
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.49");
            if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                r7675 = new Version("7.6.34");
            }
            IniFile file = new IniFile("RPCSettings.ini");
            if (App.hostOsType == AppConstants.hostOsTypeWindows)
            {
                // The host OS version is read from the HostOSDetails key in the INI section named
                // by the host's MAC id. It must have a major part above 5 and must not be exactly
                // 6.0. For example, "6.1" and "10.0" pass, while "6.0" and "5.1" return -1.
                string hostOSversion = file.Read("HostOSDetails", App.hostMacID);
                string[] hostOS = hostOSversion.Split(new char[] { '.' });
                if (int.Parse(hostOS[0]) > 5 && (int.Parse(hostOS[0]) != 6 || int.Parse(hostOS[1]) > 0))
                {
                    RPCFTLog.WriteLogFile("HostOS  [" + hostOSversion + " ] " + hostOS[0] + " " + hostOS[1]);
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostOS outside [" + hostOSversion + " ] " + hostOS[0] + " " + hostOS[1]);
                    return -1;
                }
            }
            else if (App.hostOsType == AppConstants.hostOsTypeAndroid)
            {
                return 1;
            }
            return current_version_no.CompareTo(r7675);
        }

        /// <summary>
        /// Same shape as VersionCheckForUnicodeSupport, with thresholds of 7.6.63 by default, 4.6.0
        /// for Chrome and 7.7.10 for Mac. There is no Android short-circuit, so Android hosts are
        /// compared against 7.6.63.
        /// </summary>
        public int VersionCheckForManyToOne()
        {
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.63");
            if (App.hostOsType == AppConstants.hostOsTypeChrome)
            {
                r7675 = new Version("4.6.0");
            }
            else if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                r7675 = new Version("7.7.10");
            }
            IniFile file = new IniFile("RPCSettings.ini");
            if (App.hostOsType == AppConstants.hostOsTypeWindows)
            {
                string hostOSversion = file.Read("HostOSDetails", App.hostMacID);
                string[] hostOS = hostOSversion.Split(new char[] { '.' });
                // The Windows OS gate matches the one in VersionCheckForUnicodeSupport: 6.0 and
                // anything below major 6 return -1 before the version comparison.
                if (int.Parse(hostOS[0]) > 5 && (int.Parse(hostOS[0]) != 6 || int.Parse(hostOS[1]) > 0))
                {
                    RPCFTLog.WriteLogFile("HostOS  [" + hostOSversion + " ] " + hostOS[0] + " " + hostOS[1]);
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostOS outside [" + hostOSversion + " ] " + hostOS[0] + " " + hostOS[1]);
                    return -1;
                }
            }
            return current_version_no.CompareTo(r7675);
        }

        public int VersionCheckForAckFix()
        {
            // VNC servers, Chrome and Android hosts return 1 before hostVersion is parsed. Only
            // these paths tolerate a malformed version string.
            if (RPC_FT_H_OSTYPE == (int)HostType.VNCServer || App.hostOsType == AppConstants.hostOsTypeChrome
                || App.hostOsType == AppConstants.hostOsTypeAndroid)
            {
                return 1;
            }
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.24");
            // Only the ISHostMAC flag lowers the threshold to 7.6.17 here. A host that is Mac by
            // hostOsType alone stays at 7.6.24, unlike the neighbouring checks.
            if (App.ISHostMAC)
            {
                r7675 = new Version("7.6.17");
            }
            return current_version_no.CompareTo(r7675);
        }

        /// <summary>
        /// Compares against 7.6.44, or 7.6.30 for Mac, with no OS-specific short-circuit. The
        /// comparison is logged and then returned.
        /// </summary>
        public int VersionCheckForAllowDeny()
        {
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.44");
            if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                r7675 = new Version("7.6.30");
            }
            RPCFTLog.WriteLogFile("Host Type " + App.ISHostMAC + App.hostOsType + "result" + current_version_no.CompareTo(r7675));
            return current_version_no.CompareTo(r7675);
        }

        /// <summary>
        /// Thresholds are 7.6.45 by default, 4.6.0 for Chrome, 7.6.31 for Mac and 1.0.5 for
        /// Android. UpdateSessionTimeToWeb calls the session start API only when this result is
        /// zero or more.
        /// </summary>
        public int VersionCheckForSessionId()
        {
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.45");
            if (App.hostOsType == AppConstants.hostOsTypeChrome)
            {
                r7675 = new Version("4.6.0");
            }
            else if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                r7675 = new Version("7.6.31");
            }
            else if (App.hostOsType == AppConstants.hostOsTypeAndroid)
            {
                r7675 = new Version("1.0.5");
            }
            return current_version_no.CompareTo(r7675);
        }
        /// <summary>
        /// Thresholds are 7.6.48 by default and 7.6.33 for Mac, with no other special cases.
        /// </summary>
        public int VersionCheckForLanValidation()
        {
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.48");
            if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                r7675 = new Version("7.6.33");
            }
            return current_version_no.CompareTo(r7675);
        }

        /// <summary>
        /// Only Mac hosts are compared, against 7.7.16. Every other host gets -1, so callers treat
        /// them as below the threshold.
        /// </summary>
        public int VersionCheckForRemoveEncryption()
        {
            if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                Version current_version_no = new Version(App.hostVersion);
                Version r7675 = new Version("7.7.16");
                return current_version_no.CompareTo(r7675);
            }
            return -1;
        }

        public int VersionCheckForDualEngine()
        {
            // VNC servers and Chrome hosts return 1 without a comparison. Others compare against
            // 7.6.33, or 7.6.25 for Mac.
            if (RPC_FT_H_OSTYPE == (int)HostType.VNCServer || App.hostOsType == AppConstants.hostOsTypeChrome)
            {
                return 1;
            }
            Version current_version_no = new Version(App.hostVersion);
            Version r7675 = new Version("7.6.33");
            if (App.ISHostMAC || App.hostOsType == AppConstants.hostOsTypeMAC)
            {
                r7675 = new Version("7.6.25");
            }
            return current_version_no.CompareTo(r7675);
        }

        /// <summary>
        /// The order of the checks decides the result. Big-chunk support returns -1 ahead of
        /// everything else. A Mac host with file-transfer version 8 or more then returns 1.
        /// ISHostMAC or a VNC server then returns -1. Only a Desktop host reaches the version
        /// comparison. For example, a Desktop host at 7.6.50 without big-chunk support gives a
        /// positive value, and any other host type gives -1.
        /// </summary>
        public int VersionCheckForAckAfter25Chunk()
        {
            if (VersionCheckForBigChunkTransfer())
                return -1;
            if (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= 8)
                return 1;
            if (App.ISHostMAC || RPC_FT_H_OSTYPE == (int)HostType.VNCServer)
            {
                return -1;
            }
            if (RPC_FT_H_OSTYPE == (int)HostType.Desktop)
            {
                Version current_version_no = new Version(App.hostVersion);
                Version r7675 = new Version("7.6.45");
                return current_version_no.CompareTo(r7675);
            }
            return -1;
        }

        /// <summary>
        /// Big-chunk support again returns -1 first. Windows hosts depend only on file-transfer
        /// version 5 or more: version 4 gives -1. Non-Windows hosts fall back to
        /// VersionCheckForAckAfter25Chunk.
        /// </summary>
        public int VersionCheckForAckAfter25ChunkForV2HResume()
        {
            if (VersionCheckForBigChunkTransfer())
                return -1;
            if (App.hostOsType == AppConstants.hostOsTypeWindows)
            {
                if (App.m_iFTHostVersion >= 5)
                    return 1;
            }
            else
                return VersionCheckForAckAfter25Chunk();
            return -1;
        }

        /// <summary>
        /// Each OS has its own minimum file-transfer version from HostDualEngineVersion. Any OS
        /// type not listed, such as an unmatched value, returns false.
        /// </summary>
        public bool VersionCheckForBigChunkTransfer()
        {
            if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= (int)HostDualEngineVersion.WIN_WEBRESUME)
                return true;
            if (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= (int)HostDualEngineVersion.MAC_WEBRESUME)
                return true;
            if (App.hostOsType == AppConstants.hostOsTypeAndroid && App.m_iFTHostVersion >= (int)HostDualEngineVersion.ANDROID_BIGCHUNK)
                return true;
            if (App.hostOsType == AppConstants.hostOsTypeChrome && App.m_iFTHostVersion >= (int)HostDualEngineVersion.LINUX_BIGCHUNK)
                return true;
            return false;
        }

        /// <summary>
        /// 20480 bytes is chosen only when the host supports big chunks and the older websocket
        /// implementation is not selected. Either condition failing gives 51200.
        /// </summary>
        public int GetBufferSize()
        {
            if (VersionCheckForBigChunkTransfer() && !App.bUseOldWebsocket)
            {
                //Big Chunk Transfer true, So chunksize 20KB
                return 20480;
            }
            else
            {
                //Big Chunk Transfer false, So chunksize 50KB
                return 51200; // 50 kb
            }
        }

        /// <summary>
        /// Builds an integer by stripping the dots from hostVersion, so "7.6.49" becomes 7649, and
        /// compares it with the enum value. Convert.ToInt32 throws on any non-digit, and nothing
        /// here catches it. Only Windows hosts can return true.
        /// </summary>
        public bool VersionCheckForOptimizedDeleteSupport()
        {
            int viewer_version_no = Convert.ToInt32(App.hostVersion.Replace(".", "").Trim());
            if (App.hostOsType == AppConstants.hostOsTypeWindows && viewer_version_no >= (int)HostSupportingVersion.WIN_OPTIMIZED_DELETE)
                return true;

            return false;
        }

        private bool VersionCheckForListJson()
        {
            // Android hosts qualify at any version. Windows and Chrome need file-transfer version
            // 2, and Mac needs 6.
            if ((App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= 2) ||
                (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= 6) ||
                (App.hostOsType == AppConstants.hostOsTypeChrome && App.m_iFTHostVersion >= 2) ||
                App.hostOsType == AppConstants.hostOsTypeAndroid)
                return true;

            return false;
        }

        public bool VersionCheckForUdpSupport()
        {
            // UDP is offered only in a 64-bit process, and only when the disable_ftp2p setting is
            // anything other than "1", an empty value included.
            if(System.Environment.Is64BitProcess)
            {
                IniFile udp_ftp2p = new IniFile("RPCSettings.ini");
                string no_udp = udp_ftp2p.Read("disable_ftp2p", "General Settings");
                if (no_udp != "1")
                {
                    if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= 5)
                        return true;
                    if (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= 8)
                        return true;
                    // Android shares the ANDROID_JSON_LIST threshold with
                    // VersionCheckForSupportJsonEnum.
                    if (App.hostOsType == AppConstants.hostOsTypeAndroid && App.m_iFTHostVersion >= (int)HostDualEngineVersion.ANDROID_JSON_LIST)
                        return true;
                    if (App.hostOsType == AppConstants.hostOsTypeChrome && App.m_iFTHostVersion >= (int)HostDualEngineVersion.LINUX_UDPSUPPORT)
                        return true;
                }
            }
            return false;
        }

        public bool VersionCheckForUdpDualEngine()
        {
            // Android hosts are not listed, so they always get false here. A 32-bit process gets
            // false for every host.
            if (System.Environment.Is64BitProcess)
            {
                if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= (int)HostDualEngineVersion.WIN_UDPDUALENGINE)
                    return true;
                if (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= (int)HostDualEngineVersion.MAC_UDPDUALENGINE)
                    return true;
                if (App.hostOsType == AppConstants.hostOsTypeChrome && App.m_iFTHostVersion >= (int)HostDualEngineVersion.LINUX_UDPDUALENGINE)
                    return true;
            }
            return false;
        }

        public bool VersionCheckForUDPReconnectionSupport()
        {
            // Like VersionCheckForUdpSupport, this needs a 64-bit process but does not read the
            // disable_ftp2p setting.
            if (System.Environment.Is64BitProcess)
            {
                if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= 5)
                    return true;
                if (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= 10)
                    return true;
                if (App.hostOsType == AppConstants.hostOsTypeAndroid && App.m_iFTHostVersion >= (int)HostDualEngineVersion.ANDROID_UDPRECONNECTION)
                    return true;
                if (App.hostOsType == AppConstants.hostOsTypeChrome && App.m_iFTHostVersion >= (int)HostDualEngineVersion.LINUX_UDPRECONNECTION)
                    return true;
            }
            return false;
        }

        public bool VersionCheckForMultipleTransferSupport()
        {
            try
            {
                // The dot-stripped version is parsed inside the try, so a malformed hostVersion is
                // logged and yields false instead of throwing.
                int viewer_version_no = Convert.ToInt32(App.hostVersion.Replace(".", "").Trim());
                if (App.strProductname == AppConstants.strProductnameRPC ||
                    App.strProductname == AppConstants.strProductnameRD)
                {
                    IniFile file = new IniFile("RPCSettings.ini");
                    // For the RPC and RD products, the Attended flag stored under the host's MAC
                    // section picks the threshold set. Attended hosts qualify only on Windows or
                    // Mac. Unattended hosts may also be Chrome. Any product other than these three
                    // falls through to false.
                    if ((file.Read("Attended", App.hostMacID) == "1"))
                    {
                        if ((App.hostOsType == AppConstants.hostOsTypeWindows && viewer_version_no >= (int)HostSupportingVersion.ATTENDED_MULTIPLETRANSFER_WIN) ||
                                    (App.hostOsType == AppConstants.hostOsTypeMAC && viewer_version_no >= (int)HostSupportingVersion.ATTENDED_MULTIPLETRANSFER_MAC))
                            return true;
                    }
                    else
                    {
                        if ((App.hostOsType == AppConstants.hostOsTypeWindows && viewer_version_no >= (int)HostSupportingVersion.UNATTENDED_MULTIPLETRANSFER_WIN) ||
                                    (App.hostOsType == AppConstants.hostOsTypeMAC && viewer_version_no >= (int)HostSupportingVersion.UNATTENDED_MULTIPLETRANSFER_MAC) ||
                            (App.hostOsType == AppConstants.hostOsTypeChrome && viewer_version_no >= (int)HostSupportingVersion.LINUX_UNATTENDED_MULTIPLETRANSFER))
                            return true;
                    }
                }
                else if (App.strProductname == AppConstants.strProductnameHelpdesk)
                {
                    if ((App.hostOsType == AppConstants.hostOsTypeWindows && viewer_version_no >= (int)HostSupportingVersion.HELPDESK_MULTIPLETRANSFER_WIN) ||
                            (App.hostOsType == AppConstants.hostOsTypeMAC && viewer_version_no >= (int)HostSupportingVersion.HELPDESK_MULTIPLETRANSFER_MAC))
                        return true;
                }
            }
            catch (Exception exe)
            {
                RPCFTLog.WriteLogFile("E @ VersionCheckForMultipleTransferSupport : " + exe.ToString());
            }
            return false;
        }

        public bool VersionCheckForMultipleFTConnectionIDChange()
        {
            // Inverted gate: every non-Windows host returns true, and a Windows host returns false
            // only below WIN_MULTIPLEFTLOGCONIDCHNAGE.
            if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion < (int)HostDualEngineVersion.WIN_MULTIPLEFTLOGCONIDCHNAGE)
                return false;
            else
                return true;
        }

        public bool VersionCheckForSupportJsonEnum()
        {
            if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= (int)HostDualEngineVersion.WIN_JSON_ENUM)
                return true;
            
            // The Mac threshold is the literal 11 rather than an enum value. The other platforms
            // use HostDualEngineVersion members.
            if (App.hostOsType == AppConstants.hostOsTypeMAC && App.m_iFTHostVersion >= 11)
                return true;

            if (App.hostOsType == AppConstants.hostOsTypeAndroid && App.m_iFTHostVersion >= (int)HostDualEngineVersion.ANDROID_JSON_LIST)
                return true;

            if (App.hostOsType == AppConstants.hostOsTypeChrome && App.m_iFTHostVersion >= (int)HostDualEngineVersion.LINUX_JSONENUM)
                return true;

            return false;
        }

        public bool VersionCheckForPortNumberMultipleLanConnection()
        {
            // Mac hosts are accepted at any version. Windows needs file-transfer version 8, and
            // everything else is rejected.
            if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= 8)
                return true;

            if (App.hostOsType == AppConstants.hostOsTypeMAC)
                return true;

            return false;
        }

        public bool VersionCheckForDynamicClientServerSupport()
        {
            // A disable_ftlan value of "1" in General Settings turns the feature off and is
            // logged. Otherwise only Windows hosts at WIN_PROXYLESSCONNECTION or above qualify.
            IniFile udp_ftp2p = new IniFile("RPCSettings.ini");
            string disable_ftlan = udp_ftp2p.Read("disable_ftlan", "General Settings");
            if (disable_ftlan != "1")
            {
                if ((App.hostOsType == AppConstants.hostOsTypeWindows) && App.m_iFTHostVersion >= (int)HostDualEngineVersion.WIN_PROXYLESSCONNECTION)
                    return true;
            }
            else
            {
                RPCFTLog.WriteLogFile("disable_ftlan : " + disable_ftlan);
            }
            return false;
        }

        public bool VersionCheckForDynamicBestProxySupport()
        {
            // Uses the same threshold as VersionCheckForDynamicClientServerSupport but ignores the
            // disable_ftlan setting, so the two can disagree when that setting is "1".
            if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= (int)HostDualEngineVersion.WIN_PROXYLESSCONNECTION)
                return true;

            return false;
        }

        public bool VersionCheckForLanACKAfterConnectionSupport()
        {
            if (App.hostOsType == AppConstants.hostOsTypeWindows && App.m_iFTHostVersion >= (int)HostDualEngineVersion.WIN_LANACKAFTERCONNECTION)
                return true;

            return false;
        }

        #endregion

        #region WebSocket

        /// <summary>
        /// Connects the primary websocket through the proxy and blocks the calling thread for up to
        /// about 20 seconds. On success the socket is handed to SocketCommunication. On timeout the
        /// failure goes to TimeOutForWS. Exceptions are logged and swallowed, so callers learn the
        /// outcome only from IsWSConnSuccess, WSFailed and Connectionestablished.
        /// </summary>
        public void InitializeClientSocketForWebSocket(bool Suitelaunch = false)
        {
            try
            {
                // Both flags are reset first, so values left over from an earlier attempt do not
                // leak into this one. StartParallel_SecTCPConnection also reads WSFailed.
                IsWSConnSuccess = false;
                WSFailed = false;
                if (!(Suitelaunch))
                {
                    App.suiteLaunch = false;
                }

                // With no proxy configured there is nothing to connect to. The connection type is
                // still recorded, WSFailed is set, and the method returns without calling
                // TimeOutForWS, so no suite reconnection is started.
                if (App.proxy == string.Empty)
                {
                    if (Suitelaunch)
                    {
                        App.connType = AppConstants.connType_suiteft;
                    }
                    else
                    {
                        App.connType = AppConstants.connType_viewerft;
                    }
                    WSFailed = true;
                    return;
                }

                string urlstr = string.Empty;
                string scPT = string.Empty;
                bool helpdeskenable = false;
                if (App.strProductname == AppConstants.strProductnameHelpdesk)
                {
                    helpdeskenable = true;
                }

                // The token owner is omitted when the proxy topic equals the host description, or
                // when OwnerTopicID is empty or equals the proxy topic. Only a different,
                // non-empty OwnerTopicID is sent.
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                {
                    scPT = string.Empty;
                }
                else if ((string.Compare(OwnerTopicID, App.proxyTopic) == 0) || String.IsNullOrEmpty(OwnerTopicID))
                {
                    scPT = string.Empty;
                }
                else
                {
                    scPT = OwnerTopicID;
                }

                // The two URLs differ only in the connection index: "" gives the _ft suffix and
                // "2" gives _ft2. The second URL is kept in strUrl2 for the later secondary
                // connection.
                urlstr = GetViewerWebsocketUrl(helpdeskenable, App.proxyTopic, scPT, "");
                strUrl2 = GetViewerWebsocketUrl(helpdeskenable, App.proxyTopic, scPT, "2");
                // The token is masked before logging so the log never holds it in full.
                RPCFTLog.WriteLogFile("wss url 1 :[" + MaskWebsocketToken(urlstr) + "]");
                RPCFTLog.WriteLogFile("wss url 2 :[" + MaskWebsocketToken(strUrl2) + "]");

                IniFile MYINI = new IniFile("RPCSettings.ini");
                string useMyProxy = string.Empty, proxyaddress = string.Empty, proxyport = string.Empty,
                                   proxyusername = string.Empty, proxypassword = string.Empty;
                string ProxyFullUrl = string.Empty;

                string proxyType = MYINI.Read("proxytype", "Proxy Settings");

                if (proxyType == "1" || proxyType == "2")
                {
                    proxyaddress = MYINI.Read("proxyip", "Proxy Settings");
                    proxyport = MYINI.Read("proxyport", "Proxy Settings");
                    proxyusername = MYINI.Read("username", "Proxy Settings");
                    proxypassword = MYINI.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(proxyaddress))
                    {
                        ProxyFullUrl = "http://" + proxyaddress + ":" + proxyport;
                    }
                }

                // A connected socket is reused as is. A missing or disconnected one is replaced
                // with a new client built from the current URL and proxy settings.
                if (webSock == null)
                {
                    webSock = new RPCNinjaWebSocketClient(urlstr, ProxyFullUrl, proxyusername, proxypassword);
                    RPCFTLog.WriteLogFile("new websocket.");
                }
                else if (!webSock.isConnected)
                {
                    webSock = new RPCNinjaWebSocketClient(urlstr, ProxyFullUrl, proxyusername, proxypassword);
                    RPCFTLog.WriteLogFile("websocket reconnection.");
                }
                else
                {
                    RPCFTLog.WriteLogFile("old websocket connection.");
                }

                // Polls every 200 ms. Because the loop breaks on the 100th pass before sleeping,
                // the wait is 99 × 200 ms = 19.8 s at most. The failure line is logged on passes
                // 1, 11, 21 and so on.
                int count = 0;
                while (!(webSock.isConnected))
                {
                    count++;
                    if (count % 10 == 1)
                    {
                        RPCFTLog.WriteLogFile("WSFailed");
                    }
                    if (count == (100))
                    {
                        RPCFTLog.WriteLogFile("WebSock 20 secs Timeout");
                        break;
                    }
                    Thread.Sleep(200);
                }
                if (webSock.isConnected == true)
                {
                    IsWSConnSuccess = true;
                    // UI elements belong to the dispatcher thread, so the grid's opacity is
                    // restored through Dispatcher.Invoke.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (System.Windows.Forms.MethodInvoker)delegate
                            {
                                FTGrid.Opacity = 1.0;
                            });

                    RPCFTLog.WriteLogFile("Websocket connection established.");
                    // Registering the socket with the SocketCommunication singleton is what makes
                    // later Send calls use it.
                    SocketCommunication.GetInstance.SetSocketObject(webSock);
                    if (Suitelaunch)
                    {
                        App.connType = AppConstants.connType_suiteft;
                    }
                    else
                    {
                        App.connType = AppConstants.connType_viewerft;
                    }
                    if (App.ViewerModule == ModuleType.MultipleTransfer)
                    {
                        UpdateMultipleTransferLogsUI("Connected");
                        //Starting the thread for main channel 
                        this.LaunchMainChannelStringThread();
                        UpdateConnectionStatus("");
                    }
                    RPCFTLog.WriteLogFile("SuiteReconnect: false");
                    App.SuiteReconnect = false;
                    Connectionestablished = true;
                    // The disconnect handler is attached only after a successful connection, so a
                    // failed attempt never triggers the reconnection logic in
                    // webSock_onDisconnected.
                    webSock.onDisconnected += new EventHandler(webSock_onDisconnected);

                    // Session time reporting runs only for suite-launched connections, and only
                    // for multiple-transfer or command-line viewers.
                    if ((App.ViewerModule == ModuleType.MultipleTransfer || App.ViewerModule == ModuleType.CommandLine) && App.connType == AppConstants.connType_suiteft)
                    {
                        CheckPreviousEndSessionAndCurrentStartTime();
                    }

                }
                else
                {
                    if (App.ViewerModule == ModuleType.MultipleTransfer && !Suitelaunch)
                    {
                        UpdateMultipleTransferLogsUI("Connection failed");
                    }
                    RPCFTLog.WriteLogFile("SuiteReconnect : " + Suitelaunch + " - WS Failed");
                    App.SuiteReconnect = false;
                    Connectionestablished = false;
                    // App.connType is not changed on this path. The reconnection branch in
                    // TimeOutForWS therefore depends on the value left by an earlier call.
                    TimeOutForWS();
                }
            }
            catch (Exception exe)
            {
                RPCFTLog.WriteLogFile("E @ InitializeClientSocketForWebSocket : " + exe.ToString());
            }
        }

        /// <summary>
        /// Cuts the string at the first "&amp;token=" and appends "&amp;token=***". For example,
        /// "...&amp;auth=true&amp;token=abc" becomes "...&amp;auth=true&amp;token=***". The
        /// "&amp;token_owner=" parameter does not match because "_owner" comes before its "=". The
        /// token is the last parameter in GetViewerWebsocketUrl, so no other parameter is lost. A
        /// null or empty URL is returned unchanged.
        /// </summary>
        private static string MaskWebsocketToken(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            int index = url.IndexOf("&token=", StringComparison.Ordinal);
            return index < 0 ? url : url.Substring(0, index) + "&token=***";
        }

        /// <summary>
        /// Assembles the proxy connect URL with parameters in this order: username, token_owner,
        /// action, machine_id, ping, auth, helpdesk and token. Only the machine id is URL-escaped.
        /// The proxy topic, token owner and token are appended as they are.
        /// </summary>
        public string GetViewerWebsocketUrl(bool isheldesk, string susername, string stokenowner, string conindex)
        {
            string sWebsocketUrl = string.Empty;
            string sHelpdesk = string.Empty;
            string sTokenOwner = string.Empty;
            string sConnIndex = string.Empty;
            string sPingEnable = string.Empty;
            if (isheldesk)
            {
                sHelpdesk = "&helpdesk=yes";
            }
            string sUserName = "username=" + susername;
            if (!String.IsNullOrEmpty(stokenowner))
            {
                sTokenOwner = "&token_owner=" + stokenowner;
            }
            // The connection suffix has no leading "&", so it extends the machine_id value.
            // Machine id M with index "2" becomes machine_id=M_ft2, or M_ftcl2 for the
            // command-line viewer.
            sConnIndex = "_ft" + conindex;
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                sConnIndex = "_ftcl" + conindex;
            }

            sPingEnable = "&ping=yes";
            string sAction = "&action=connect_to_host_machine";
            string sMachineId = "&machine_id=" + Uri.EscapeDataString(App.connFromMacIdOrHostdesc);
            string sAuth = "&auth=true";
            string sToken = "&token=" + App.token;
            // The whole URL is used as a format string with one empty argument. A brace in any
            // part would be read as a format item, and an unmatched brace makes string.Format
            // throw.
            return string.Format("wss://" + App.proxy + "/proxy/connect?" + sUserName + sTokenOwner + sAction + sMachineId + sConnIndex + sPingEnable + sAuth + sHelpdesk + sToken, "");
        }

        /// <summary>
        /// Handles a failed primary connection. It marks WSFailed, logs whether the proxy answers a
        /// ping, and closes the socket while ignoring any errors. The ping result is only logged
        /// and does not change the flow.
        /// </summary>
        private void TimeOutForWS()
        {
            RPCFTLog.WriteLogFile("WebSock Timeout");
            WSFailed = true;
            try
            {
                bool pingCheckProxy = App.PingHost(App.proxy);
                RPCFTLog.WriteLogFile("TimeOutForWS Ping to Proxy : " + App.proxy + " is " + pingCheckProxy.ToString());
            }
            catch (Exception exe)
            {
            }
            try
            {
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
            }
            catch (Exception e)
            {
            }
            // Only a first viewer-launched connection falls back to a suite reconnection on a new
            // thread. A failure during an ongoing viewer reconnection does not start another. The
            // reconnection flag is cleared in every case, so the next timeout is treated as a
            // first one.
            if (App.connType == AppConstants.connType_viewerft && !IsViewerFTReconnection)
            {
                IsFirstConnectionShiftToSuiteFT = true;
                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                if (SuiteReconnectionThread != null)
                    SuiteReconnectionThread.Start();
            }
            IsViewerFTReconnection = false;
        }

        /// <summary>
        /// One-shot timer callback that runs 20 s after StartParallel_SecTCPConnection starts
        /// waiting, on a thread-pool thread. Setting WSFailed is what ends that method's wait loop.
        /// The primary connection shares this flag, so a secondary timeout also marks WSFailed for
        /// everything that reads it.
        /// </summary>
        private void TimeOutForWS_Con2(object state)
        {
            if (webSock2 == null || !webSock2.isConnected)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    if (webSock2 != null)
                    {
                        webSock2.CloseConnection();
                    }
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock 2 Connection Success : timeout check");
            }
        }

        /// <summary>
        /// Opens the second websocket to strUrl2. It must run after
        /// InitializeClientSocketForWebSocket has set strUrl2 and reset WSFailed. A WSFailed still
        /// true from a failed primary attempt makes the wait loop exit at once and reports failure.
        /// </summary>
        public void StartParallel_SecTCPConnection()
        {
            try
            {
                IniFile MYINI = new IniFile("RPCSettings.ini");
                string proxyType = MYINI.Read("proxytype", "Proxy Settings");
                string ProxyFullUrl = string.Empty, username = string.Empty, password = string.Empty;
                if (proxyType == "1" || proxyType == "2")
                {
                    string proxyaddress = MYINI.Read("proxyip", "Proxy Settings");
                    string proxyport = MYINI.Read("proxyport", "Proxy Settings");
                    username = MYINI.Read("username", "Proxy Settings");
                    password = MYINI.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(proxyaddress))
                    {
                        ProxyFullUrl = "http://" + proxyaddress + ":" + proxyport;
                    }
                }

                if (webSock2 == null)
                {
                    // The extra constructor argument 2 is passed only for this secondary socket.
                    // Proxy settings are re-read from the INI file rather than reused from the
                    // primary connection.
                    webSock2 = new RPCNinjaWebSocketClient(strUrl2, ProxyFullUrl, username, password, 2);
                    RPCFTLog.WriteLogFile("new websocket 2.");
                }
                else if (!webSock2.isConnected)
                {
                    webSock2 = new RPCNinjaWebSocketClient(strUrl2, ProxyFullUrl, username, password, 2);
                    RPCFTLog.WriteLogFile("websocket 2 reconnection.");
                }
                else
                {
                    RPCFTLog.WriteLogFile("old websocket 2 connection.");
                }
                RPCFTLog.WriteLogFile("Waiting for websocket 2 connection.");
                // The timer is one-shot because its period is Timeout.Infinite. It fires after
                // 20000 ms whether or not the socket connected earlier, and in the connected case
                // it only logs.
                System.Threading.Timer timer = new System.Threading.Timer(this.TimeOutForWS_Con2, null, 20000, System.Threading.Timeout.Infinite);

                // Waits in 150 ms steps until the socket connects or the timer sets WSFailed.
                // There is no counter, so the timer alone bounds the wait.
                while (!(webSock2.isConnected))
                {
                    if (WSFailed)
                        break;
                    Thread.Sleep(150);
                }
                if (!WSFailed)
                {
                    IsWSConnSuccess = true;
                    RPCFTLog.WriteLogFile("Websocket 2 connection established.");
                    SocketCommunication.GetInstance.SetSecondSocketObject(webSock2);

                    Connectionestablished = true;
                    UpdateConnectionStatus("");
                    // Both sockets share webSock_onDisconnected, so losing either one runs the
                    // same teardown and reconnection path.
                    webSock2.onDisconnected += new EventHandler(webSock_onDisconnected);
                    if (App.connType == AppConstants.connType_viewerft || App.connType == AppConstants.connType_suiteft)
                    {
                        //Connection 2 : Dummy send request
                        byte[] open = new byte[] { 0xAB };
                        // The one-byte payload goes out on the second connection: the third
                        // argument is the connection index, the same position where the keep-alive
                        // loop passes CONNECTION_BUSY_INDEX_WS2. Index 1 is then marked busy in
                        // IsWebSocketFreeDic.
                        SocketCommunication.GetInstance.Send(open, 1, 1, false);
                        App.IsWebSocketFreeDic[1] = false;
                        // Any earlier keep-alive thread is aborted before a new one starts, so at
                        // most one runs for the second socket.
                        if (WebSockDummyThread2 != null)
                        {
                            if (WebSockDummyThread2.IsAlive)
                                WebSockDummyThread2.Abort();
                        }

                        WebSockDummyThread2 = new Thread(DummyThreadForWebsocket2);
                        WebSockDummyThread2.SetApartmentState(ApartmentState.STA);
                        WebSockDummyThread2.Start();
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("SuiteReconnect: false - WS Failed in Websocket 2");
                    App.SuiteReconnect = false;
                    Connectionestablished = false;
                }
            }
            catch (System.Exception se)
            {
                RPCFTLog.WriteLogFile("Exception while starting the second connection : " + se.Message);
                // Unlike the primary connect, failures here are logged and rethrown to the caller.
                throw se;
            }
        }

        /// <summary>
        /// Keep-alive loop for the second socket. It sends a one-byte payload every 20 s while the
        /// FT window is open, and the first send comes after an initial 20 s wait. A send happens
        /// only while the connection index is marked free, so a round is skipped while a transfer
        /// is using it. The loop ends if the socket is found disconnected or a send throws. The
        /// outer catch absorbs the abort raised when StartParallel_SecTCPConnection replaces this
        /// thread.
        /// </summary>
        public void DummyThreadForWebsocket2()
        {
            try
            {
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsWebSocketFree(SocketCommunication.CONNECTION_BUSY_INDEX_WS2))
                        {
                            if (SocketCommunication.GetInstance.CheckIfWebSock2Connected())
                            {
                                byte[] open = new byte[] { 0xAB };
                                SocketCommunication.GetInstance.Send(open, 1, SocketCommunication.CONNECTION_BUSY_INDEX_WS2, false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Dual Engine Websocket is disconnected so break");
                                break;
                            }

                        }
                    }
                    catch (Exception re)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForWebsocket2 : " + re.ToString());
                        break;
                    }
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFileWSstring("IsWebSocket2Free : " + App.GetIsWebSocketFree(SocketCommunication.CONNECTION_BUSY_INDEX_WS2));
                    }
                    Thread.Sleep(20000);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Shared disconnect handler for both websockets. The unsubscribe always targets webSock,
        /// whichever socket raised the event. For dynamic LAN client or server modes it returns
        /// before closing anything, leaving both sockets as they are.
        /// </summary>
        void webSock_onDisconnected(object sender, EventArgs e)
        {
            count++;
            webSock.onDisconnected -= this.webSock_onDisconnected;
            if (lanConnectionType == LanConnectionType.dynamicclient ||
                lanConnectionType == LanConnectionType.dynamicserver)
            {
                RPCFTLog.WriteLogFile("Ignore WebSock Disconnection on host end");
                return;
            }
            // Both sockets are closed together, so a drop of either channel tears down the whole
            // transfer connection.
            if (webSock != null)
            {
                webSock.CloseConnection();
            }
            if (webSock2 != null)
            {
                webSock2.CloseConnection();
            }
            RPCFTLog.WriteLogFile("WebSock Disconnected on host end.");
            try
            {
                bool pingCheckProxy = App.PingHost(App.proxy);
                RPCFTLog.WriteLogFile("Ping to Proxy : " + App.proxy + " is " + pingCheckProxy.ToString());
            }
            catch (Exception exe)
            {
            }
            // Further handling is skipped when connType is 5 or authentication has failed.
            // Otherwise the session end time is reported first when a session was started for a
            // suite-launched multiple-transfer viewer; IsStartSession is set by
            // UpdateSessionStartTime.
            if (App.connType != 5 && !App.AuthFailed)
            {
                bool bShowPopup = false;
                if (IsStartSession && App.suiteLaunch && App.ViewerModule == ModuleType.MultipleTransfer)
                {
                    UpdateSessionEndTime(false);
                }

                // Dispatcher.Invoke is synchronous, so the UI work (the command-line viewer's
                // disconnected state) finishes before reconnection starts below.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                (System.Windows.Forms.MethodInvoker)delegate
                {
                    if (App.ViewerModule == ModuleType.MultipleTransfer)
                    {
                        if (bShowPopup)
                        {
                            RPCFTLog.WriteLogFile("Show Connection Failed popup when Host Websocket Disconnected");
                            CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed, 0, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                            System.Environment.Exit(0);
                            System.Windows.Application.Current.Shutdown();
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }
                    }
                    else if (App.ViewerModule == ModuleType.CommandLine)
                    {
                        RPCFTLog.WriteLogFile("WebSock Disconnected on host end.");
                        UpdateCMDUIOnWebSocketDisconnected();
                    }
                });
                // Only multiple-transfer viewers reconnect automatically. The command-line viewer
                // ends with the UI update above.
                if (App.ViewerModule == ModuleType.MultipleTransfer)
                {
                    InitiateReconnection("webSock_onDisconnected", 0, "WebSock Disconnection on host end");
                }
            }
        }

        /// <summary>
        /// Tears down the printer websocket: unsubscribes, closes the socket and logs a proxy ping
        /// result. No reconnection or UI change follows.
        /// </summary>
        private void PrinterwebSock_onDisconnected(object sender, EventArgs e)
        {
            count++;
            PrinterwebSock.onDisconnected -= this.PrinterwebSock_onDisconnected;
            if (PrinterwebSock != null)
            {
                PrinterwebSock.CloseConnection();
            }
            RPCFTLog.WriteLogFile("Printer WebSock Disconnected on host end.");
            try
            {
                bool pingCheckProxy = App.PingHost(App.proxy);
                RPCFTLog.WriteLogFile("Ping to Proxy : " + App.proxy + " is " + pingCheckProxy.ToString());
            }
            catch (Exception exe)
            {
            }
        }

        /// <summary>
        /// Keep-alive loop for the primary socket, the same as DummyThreadForWebsocket2 but on
        /// CONNECTION_BUSY_INDEX_WS1: 20 s initial delay, a one-byte send only while the channel is
        /// free, and exit on disconnect or a send error.
        /// </summary>
        public void DummyThreadForWebsocket1()
        {
            try
            {
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsWebSocketFree(SocketCommunication.CONNECTION_BUSY_INDEX_WS1))
                        {
                            if (SocketCommunication.GetInstance.CheckIfWebSock1Connected())
                            {
                                byte[] open = new byte[] { 0xAB };
                                SocketCommunication.GetInstance.Send(open, 1, SocketCommunication.CONNECTION_BUSY_INDEX_WS1, false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Main Websocket is disconnected so break");
                                break;
                            }
                        }
                    }
                    catch (Exception re)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForWebsocket1 : " + re.ToString());
                        break;
                    }
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFileWSstring("IsWebSocket1Free : " + App.GetIsWebSocketFree(SocketCommunication.CONNECTION_BUSY_INDEX_WS1));
                    }
                    Thread.Sleep(20000);
                }
            }
            catch (Exception e)
            {
            }
        }

        #endregion

        #region Check Same Session Time or Not
        /// <summary>
        /// Hands session time reporting to a new STA thread so the connect path never waits on web
        /// calls. Performance-viewer FT sessions skip reporting entirely. An earlier reporting
        /// thread still running is aborted so only one sequence is active.
        /// </summary>
        private void CheckPreviousEndSessionAndCurrentStartTime()
        {
            try
            {
                if (App.IsPerformanceViewerFT)
                {
                    RPCFTLog.WriteLogFile("Ignore Session start api call for performance viewer FT");
                    return;
                }
                if (UpdateSessionTimeToWebThread != null)
                {
                    if (UpdateSessionTimeToWebThread.IsAlive)
                        UpdateSessionTimeToWebThread.Abort();
                }

                UpdateSessionTimeToWebThread = new Thread(UpdateSessionTimeToWeb);
                UpdateSessionTimeToWebThread.SetApartmentState(ApartmentState.STA);
                UpdateSessionTimeToWebThread.Start();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ CheckPreviousEndSessionAndCurrentStartTime : " + e.ToString());
            }
        }

        /// <summary>
        /// Runs when a suite launch with connType 3 is not a reconnect, or when the connection type
        /// is suite FT. It also requires a host that supports session ids and a product other than
        /// Helpdesk.
        /// </summary>
        private void UpdateSessionTimeToWeb()
        {
            try
            {
                RPCFTLog.WriteLogFile("Before UpdateSessionTimeToWeb");
                if ((App.suiteLaunch && !App.SuiteReconnect && App.connType == 3) || App.connType == AppConstants.connType_suiteft)
                {
                    if (VersionCheckForSessionId() >= 0 && App.strProductname != AppConstants.strProductnameHelpdesk)
                    {
                        IniFile MYINI = new IniFile("RPCSettings.ini");
                        string CMDExtension = string.Empty;
                        // The command-line viewer keeps its previous-session values under keys
                        // with a _CMD suffix. For example, PreviousEndTime_CMD and
                        // PreviousSessionId_CMD are kept apart from the multiple-transfer keys.
                        if (App.ViewerModule == ModuleType.CommandLine)
                        {
                            CMDExtension = "_CMD";
                        }
                        string previousendtimestring = "PreviousEndTime" + CMDExtension;
                        string previoussessionID = "PreviousSessionId" + CMDExtension;
                        string Previouslattime = MYINI.Read(previousendtimestring, "General Settings");
                        string PreviousSessionId = MYINI.Read(previoussessionID, "General Settings");

                        // A stored end time and session id mean an earlier session was never
                        // closed. It is closed synchronously with UpdateSessionEndTime(true)
                        // before the new start-time thread is launched, so the close is issued
                        // before the new start is reported.
                        if (!string.IsNullOrEmpty(Previouslattime) && !string.IsNullOrEmpty(PreviousSessionId))
                        {
                            RPCFTLog.WriteLogFile("Previous End Session time update before start");
                            UpdateSessionEndTime(true);
                        }

                        // Any earlier start-time thread still running is aborted, so at most one
                        // start-time report is in flight.
                        if (UpdateSessionStartTimeThread != null)
                        {
                            if (UpdateSessionStartTimeThread.IsAlive)
                                UpdateSessionStartTimeThread.Abort();
                        }

                        UpdateSessionStartTimeThread = new Thread(UpdateSessionStartTime);
                        UpdateSessionStartTimeThread.SetApartmentState(ApartmentState.STA);
                        UpdateSessionStartTimeThread.Start();
                    }
                }
                RPCFTLog.WriteLogFile("After UpdateSessionTimeToWeb");
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateSessionTimeToWeb : " + e.ToString());
            }
        }

        /// <summary>
        /// Calls the start-time API and stores the session id it returns. Failures of the POST or
        /// of parsing are logged or ignored and leave IsStartSession unchanged, so no end time is
        /// later sent for this connection.
        /// </summary>
        private void UpdateSessionStartTime()
        {
            try
            {
                RPCFTLog.WriteLogFile("Before UpdateSessionStartTime");
                if (App.connType == AppConstants.connType_viewerft || App.connType == AppConstants.connType_suiteft)
                {
                    // For multiple-transfer viewers on a viewer or suite connection,
                    // UpdateSessionStartTimeEvent runs before the POST is made.
                    if (App.ViewerModule == ModuleType.MultipleTransfer)
                    {
                        RPCFTLog.WriteLogFile("Wait UpdateSessionStartTime Start");
                        UpdateSessionStartTimeEvent();
                        RPCFTLog.WriteLogFile("Wait UpdateSessionStartTime End");
                    }
                }

                string sWebUrlStart = APIURLS.GetWebUrl(WebUrlEnum.UpdateStartTime);
                string sPostData = GetSessionStartTimePostData();
                WEBAPICALL webapi = new WEBAPICALL(30000);
                string responsestring = string.Empty;
                string sContentType = "application/x-www-form-urlencoded; charset=utf-8";
                string strContentLength1 = string.Empty, strtransferEncoding = string.Empty;
                // The body is form-URL-encoded. The response is handled only when ExecutePostURL
                // returns true; a false result skips straight to the final log line.
                if (webapi.ExecutePostURL(sWebUrlStart, sPostData, sContentType, ref responsestring, ref strContentLength1, ref strtransferEncoding))
                {
                    string sessionId = string.Empty;
                    StartTimeAPIV4 jsonSResponse = new StartTimeAPIV4();
                    // Malformed JSON is ignored, leaving the default-constructed object in place.
                    // The null check below covers a response that deserializes to null.
                    try
                    {
                        jsonSResponse = JsonConvert.DeserializeObject<StartTimeAPIV4>(responsestring);
                    }
                    catch (Exception)
                    {
                    }

                    if (jsonSResponse != null)
                    {
                        // A session id is accepted only when status is "OK", code is 200 and a
                        // message object is present. Any other response leaves sessionId empty.
                        if (jsonSResponse.status == "OK" && jsonSResponse.code == 200)
                        {
                            if (jsonSResponse.message != null)
                            {
                                sessionId = jsonSResponse.message.log_session_id;
                            }
                        }
                    }
                    RPCFTLog.WriteLogFile("response = " + responsestring + " session id = " + sessionId);

                    // The id is written to the host's MAC section, under FTSessionID for
                    // multiple-transfer viewers or CMDSessionID for command-line viewers.
                    // IsStartSession is then set, which webSock_onDisconnected checks before
                    // reporting an end time.
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        IniFile MYINI = new IniFile("RPCSettings.ini");
                        if (App.ViewerModule == ModuleType.MultipleTransfer)
                        {
                            MYINI.Write("FTSessionID", sessionId, App.hostMacID);
                        }
                        else if (App.ViewerModule == ModuleType.CommandLine)
                        {
                            MYINI.Write("CMDSessionID", sessionId, App.hostMacID);
                        }
                        IsStartSession = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Start time api given wrong result");
                    }
                }
                RPCFTLog.WriteLogFile("After UpdateSessionStartTime");
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateSessionStartTime : " + e.ToString());
            }
        }
        #endregion
    }
}
