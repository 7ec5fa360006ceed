/*
 * Runs one drag-and-drop or copy-paste file transfer between this viewer and a remote host from a
 * small progress window. The constructor starts a watchdog thread and a connection thread.
 * StartConnection picks the machine identifier and tries a LAN listener when the host version
 * allows it, then falls back to a proxied websocket. It then runs a fixed handshake (protocol, OS
 * type, version, session id) and starts an upload or download worker for the list of paths. Every
 * send and receive goes through the SocketCommunication singleton, which holds whichever transport
 * (LAN socket, websocket or UDP) was registered last; a second channel carries stop and abort
 * messages. Progress goes to the window and to INI keys suffixed with App.multipleCount, which a
 * native progress dialog loop reads back, and buffered JSON transfer logs are posted to a web API
 * before the process exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms ;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using ZalleRix.CommonClasses ;
using ZalleRix.Properties ;

using Ninja.WebSockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;

using Newtonsoft.Json;



using System.Web;
using System.Runtime.Remoting.Metadata;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Diagnostics;

namespace ZalleRix
{
    public partial class MainWindow : Window
    {
        #region local variable
        /// <summary>
        /// ThreadConnForLan runs InitializeSocketForLan; SecondConnForLan runs ReceiveForSecondConn
        /// and is aborted and replaced whenever a new second channel is started;
        /// SuiteReconnectionThread is only checked and aborted at the start of StartConnection.
        /// </summary>
        Thread SecondConnForLan = null, ThreadConnForLan = null, SuiteReconnectionThread = null;
        /// <summary>
        /// Set when an upload (viewer to host) starts; on close or on watchdog failure it selects
        /// the "UPLOAD" log type for WebAPIThreadLaunch and is then cleared.
        /// </summary>
        public static bool ViewerToHost = false;
        /// <summary>
        /// Set when a download (host to viewer) starts; it selects the "DOWNLOAD" log type on close
        /// when ViewerToHost is not set.
        /// </summary>
        public static bool HostToViewer = false;
        /// <summary>
        /// Keep-alive thread for the websocket, restarted by ProtocolExchange each time the
        /// handshake runs over a websocket.
        /// </summary>
        Thread WebSockDummyThread = null;

        /// <summary>
        /// UDP transport for connection index 0: created in SendUDPLocalPairInfo, given the host's
        /// pair info in StartUDPConnection, and registered with SocketCommunication once
        /// WaitForUdpConnection sees it connect.
        /// </summary>
        RPCUDPSocket udpsocket ;
        Thread SendUDPLocalPairInfoThread = null;
        Thread ConnectUDPThread = null;
        /// <summary>
        /// Set by the LAN accept thread once a host connects; StartConnection polls it to decide
        /// whether to skip the websocket fallback.
        /// </summary>
        public bool IsLanConnSuccess = false;
        /// <summary>
        /// Set only when InitializeClientSocketForWebSocket gets a connected websocket;
        /// StartConnection uses it to run the handshake and TimeOutForWS uses it to decide whether
        /// to exit.
        /// </summary>
        public bool IsWSConnSuccess = false;
        public bool LANFailed = false;
        /// <summary>
        /// Read every second by ShowFileCopyRate to show a failure line in the progress dialog; set
        /// when no proxy is configured or on websocket timeout.
        /// </summary>
        public bool WSFailed = false;
        /// <summary>
        /// Closed when StartConnection restarts, on close, and by ExecuteWithDelay.
        /// </summary>
        public Socket handler = null;
        /// <summary>
        /// Listening socket bound in InitializeSocketForLan; the same socket accepts both the
        /// primary and the second LAN connection.
        /// </summary>
        public Socket sListener = null;
        /// <summary>
        /// Primary accepted LAN socket that is registered as the transfer transport.
        /// </summary>
        public Socket listener = null;
        /// <summary>
        /// Second accepted LAN socket, used only for one-byte control messages (45 stop from host,
        /// 45 abort and 47 close to host).
        /// </summary>
        public Socket LANSecondSocket = null;
        Thread SecondLanconnThread = null;
        Thread UDPDummyThread = null;

        /// <summary>
        /// Websocket client to the proxy; besides carrying transfer data, the same connection
        /// serves as the second channel for text control messages.
        /// </summary>
        public RPCNinjaWebSocketClient webSock = null;

        /// <summary>
        /// Worker thread for the current transfer in either direction; any previous worker is
        /// aborted before a new one starts.
        /// </summary>
        Thread ViewerTohostThread;
        /// <summary>
        /// Set once a non-zero percentage is reported for a transfer that is not a viewer-side
        /// drag-and-drop or copy-paste.
        /// </summary>
        public bool bProgressDailog = false;
        public bool Connectionestablished;
        /// <summary>
        /// Total bytes of the transfer; UpdateProgress divides by it to get the percentage, so it
        /// must be set before progress is reported.
        /// </summary>
        public long TotalBackupSetSize;
        /// <summary>
        /// Running byte count that UpdateProgress adds each reported chunk to; it is never reset in
        /// the code shown.
        /// </summary>
        public long CurrentBackedUpSize;
        /// <summary>
        /// Host version with the dots removed, e.g. "7.6.22" becomes 7622; SendViewerVer_GetHostVer
        /// compares it against fixed four-digit thresholds.
        /// </summary>
        private int iRPCVersionNo;
        /// <summary>
        /// Static guard that makes OnClose run its shutdown sequence only once, even when several
        /// timers or events call it.
        /// </summary>
        public static bool bCloseFT = false;
        #endregion local variable

        #region Properties
        /// <summary>
        /// Incremented for each launched log-post thread so every entry in StartFTLOgAPIDict gets a
        /// unique key.
        /// </summary>
        public int APILOgCount = 0;
        /// <summary>
        /// Log-post threads keyed "LOgAPI" plus the counter; isWebApiThreadLive joins them so the
        /// process does not exit before the posts finish. ThreadH2VDND replaces it with a fresh
        /// dictionary.
        /// </summary>
        public Dictionary<string, Thread> StartFTLOgAPIDict = new Dictionary<string, Thread>();


        /// <summary>
        /// Held around ExecutePostURL so at most one log POST is in flight at a time across
        /// threads.
        /// </summary>
        public static readonly object FTLogAPICall_lock = new object();
        /// <summary>
        /// Host OS byte received in SendAndReceiveOSType; it decides byte swapping of the session
        /// id length, path conversion in WindowsPath and several version gates.
        /// </summary>
        public static int RPC_FT_H_OSTYPE = 0;
        
        #endregion Properties

        /// <summary>
        /// Win32 SendMessageTimeout, used by UserCloseForDragAndDrop to broadcast WM_SETTINGCHANGE
        /// with a 100 ms limit and SMTO_ABORTIFHUNG so a hung window cannot stall shutdown.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SendMessageTimeout(IntPtr hWnd, int Msg, IntPtr wParam, string lParam, uint fuFlags, uint uTimeout, IntPtr lpdwResult);
        private const int WM_SETTINGCHANGE = 0x001A;
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        private const int SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// Sets up the window and launches work; everything that blocks on the network runs on
        /// separate STA threads so the UI thread stays free.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Watchdog: it first checks the connection 65 seconds after startup and every 65
            // seconds after that, and exits the process when the transport is gone.
            Thread connectionCheckThread = new Thread(ConnectionCheck);
            connectionCheckThread.SetApartmentState(ApartmentState.STA);
            connectionCheckThread.Start();
            // Sets TLS 1.2 process-wide, so the websocket and later HTTPS log posts negotiate that
            // version.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Title = "CalvaBex";
            this.MinHeight = 70;
            this.Height = 70;
            this.Width = 300;
            this.MinWidth = 300;
            // Anchors the window to the bottom-right of the work area: with a 1920 by 1040 work
            // area, Left is 1920 - 300 = 1620 and Top is 1040 - 70 = 970.
            Rect workArea = SystemParameters.WorkArea;
            this.Left = workArea.Right - this.Width;
            this.Top = workArea.Bottom - this.Height;
            if (App.strProductname == "Helpdesk")
            {
                InitiatingLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk-logo.png", UriKind.Relative));
            }
            IniFile ini = new IniFile("RPCSettings.ini");
            // hostVersion must contain only digits and dots here; int.Parse throws on anything
            // else and the window would fail to construct. "7.6.63" becomes 7663.
            iRPCVersionNo = int.Parse(App.hostVersion.Replace(".", string.Empty));
            RPCViewerDnDLog.WriteLogFile("DND-Initiator : Host CalvaBex Version No : " + iRPCVersionNo.ToString());
            // StartConnection runs on its own thread because it blocks for seconds while polling
            // the LAN and websocket connections.
            Thread connectionThread = new Thread(() => { StartConnection(); });
            connectionThread.SetApartmentState(ApartmentState.STA);
            connectionThread.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Start Connection Method
        /// <summary>
        /// Chooses and opens a transport, then runs the handshake and transfer. LAN is tried first
        /// when VersionCheckForLAN allows it; on success the LAN accept thread runs the handshake
        /// itself and this method returns. Otherwise it tries the websocket and, if that connects,
        /// runs the handshake here. If both fail in a transfer mode, it shows a failure message and
        /// exits. The isReconnection argument is not read in the code shown.
        /// </summary>
        public void StartConnection(bool isReconnection = false)
        {
            try
            {
                RPCViewerDnDLog.WriteLogFile("App host App.strProductname :*** " + App.strProductname) ;
                // Host OS and attended mode are read from the section named by App.hostdesc. "2"
                // marks a Mac host and "6" a Linux host; these flags must be set before the
                // version checks below, which use them to pick thresholds.
                IniFile osMac = new IniFile("RPCSettings.ini");
                string OSFrmINI = osMac.Read("HostOS", App.hostdesc);
                string Attended = osMac.Read("Attended", App.hostdesc);
                if (OSFrmINI == "2")
                    App.ISHostMAC = true;

                if (OSFrmINI == "6")
                    App.IsHostLinux = true;

                // The result feeds the websocket machine_id. Hosts at or above the many-to-one
                // version (7.6.63 Windows, 7.7.10 Mac, any Linux) get viewer MACID + "_" + host
                // MAC id. Otherwise, for the "RPC" product name with Unicode support, attended
                // hosts use hostdesc and unattended ones use the host MAC id. Everything else uses
                // hostdesc.
                if (VersionCheckForManyToOne() >= 0)
                {
                    App.connFromMacIdOrHostdesc = App.MACID + "_" + App.hostMacID;

                }
                else if (App.strProductname == "RPC" && VersionCheckForUnicodeSupport() >= 0)
                {
                    if (Attended == "1")
                    {
                        App.connFromMacIdOrHostdesc = App.hostdesc;
                    }
                    else
                    {
                        App.connFromMacIdOrHostdesc = App.hostMacID;
                    }
                }
                else
                {
                    App.connFromMacIdOrHostdesc = App.hostdesc;
                }
               
                // Clears state from a previous attempt before reconnecting: a running reconnection
                // thread is aborted and any old handler socket is shut down and closed.
                if (SuiteReconnectionThread != null)
                {
                    if (SuiteReconnectionThread.IsAlive)
                    {
                        SuiteReconnectionThread.Abort();
                    }
                }
                if (handler != null)
                {
                    // Shutdown throws on a socket that is not connected; the error is ignored so
                    // Close still runs.
                    try
                    {
                        handler.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception) { }
                    handler.Close();
                }
                // LaunchedFromWeb is read from the first launcher section and, if that is empty,
                // from the second, which also decides the section the token owner is read from.
                string appName = "HelpDeskLauncher";
                string LaunchedFromWeb = osMac.Read("LaunchedFromWeb", appName);
                if (string.IsNullOrEmpty(LaunchedFromWeb))
                {
                    appName = "RPCAppLauncher";
                    LaunchedFromWeb = osMac.Read("LaunchedFromWeb", appName);
                }

                // A web launch takes the owner topic from TokenOwner and writes FALSE back so a
                // later desktop launch does not reuse it. A desktop launch looks up the owner
                // topic in the AT section under the stored user name. OwnerTopicID later feeds the
                // websocket URL and the log post.
                if (LaunchedFromWeb.Equals("TRUE"))
                {
                    OwnerTopicID = osMac.Read("TokenOwner",appName);
                    osMac.Write("LaunchedFromWeb", "FALSE", appName);
                }
                else
                {
                    string UserName = osMac.Read("Username", "DesktopIconClick");
                    OwnerTopicID = osMac.Read(UserName, "AT");
                }
                // Resets the shared progress rate to 0 so the progress dialog loop starts in its
                // "calculating" state instead of reading a value left by an earlier transfer.
                osMac.Write("DroppedFileTransferRate" + App.multipleCount, "0", "General Settings");
                // Only downloads (host to viewer) get the native progress dialog; it runs on its
                // own thread and polls the INI values written by UpdateProgress.
                if (App.H2VCopyAndPaste || App.H2VdragAndDrop)
                {
                    Thread FilecopyRate = new Thread(() => { this.ShowFileCopyRate("Calcute the Time"); });
                    FilecopyRate.Start();
                }
                 
                #region InitializeClientSocketForWebSocket
                App.ViewerLocalIP = GetLocalIPAddress();
                bool lanSuccess = true;
                // This loop runs at most once: it breaks when LAN is not allowed, returns on LAN
                // success, and clears lanSuccess on failure.
                while (lanSuccess)
                {
                    if (!VersionCheckForLAN())
                    {
                        break;
                    }
                    // InitializeSocketForLan blocks in Accept on its own thread; this thread polls
                    // IsLanConnSuccess 20 times at 100 ms, giving the host about 2 seconds to
                    // connect.
                    ThreadConnForLan = new Thread(InitializeSocketForLan);
                    ThreadConnForLan.SetApartmentState(ApartmentState.STA);
                    ThreadConnForLan.Start();

                    int lanCount = 0;
                    while (lanCount < 20)
                    {
                        if (IsLanConnSuccess)
                        {
                            break;
                        }
                        else
                        {
                            lanCount++;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    // On LAN success the accept thread has already started the handshake and
                    // transfer, so nothing more is done here.
                    if (IsLanConnSuccess)
                    {
                        return;
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("Initiator Connection Failed by LAN");
                        Thread.Sleep(500);
                        RPCViewerDnDLog.WriteLogFile("FT-Initiator : Connection trying through TCP.");
                        // Closing the listener makes the pending Accept on the LAN thread throw;
                        // that thread logs it and ends, which frees the port before the websocket
                        // attempt.
                        if (sListener != null)
                        {
                            sListener.Close();
                        }
                        lanSuccess = false;
                    }
                }

                // The websocket fallback blocks for up to about 54 seconds (24 s plus a 30 s
                // retry) before returning.
                InitializeClientSocketForWebSocket();
                if (IsWSConnSuccess)
                {
                    StartTransferPostConnection();
                }
                
                #endregion InitializeClientSocketForWebSocket

                // When both transports failed: in any transfer mode the failure text is shown for
                // 2 seconds and the process exits, so the cursor reset below only runs when no
                // transfer mode is set.
                if (!IsLanConnSuccess && !IsWSConnSuccess)
                {
                    RPCViewerDnDLog.WriteLogFile("TCP/LAN Connection Failed");
                    if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                        {

                            DnDCenterProgress.Text = strings.TextBlock_DnDCenterProgress_1;
                            DnDProgress.Text = strings.TextBlock_DnDCenterProgress_1;
                            DnDFile.Text = "";
                        });
                        Thread.Sleep(2000);
                        Environment.Exit(0);
                    }
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                       {
                           Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                       });
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ StartConnection: " + ex.ToString());
                // A failure while connType is 1 switches to 2 and retries once; because connType
                // is then 2, a second exception is only logged and does not recurse.
                if (App.connType == 1)
                {
                    App.connType = 2;
                    StartConnection();
                }
            }
        }

        /// <summary>
        /// The transfer starts only after the handshake; an authentication failure leaves the
        /// window showing the protocol error until its close timer fires.
        /// </summary>
        private void StartTransferPostConnection()
        {
            ProtocolExchange();
            if (!App.AuthFailed)
            {
                StartV2HorH2VTransfer();
            }
        }

        /// <summary>
        /// Watchdog loop on its own thread. Every 65 seconds it asks the singleton whether the
        /// transport is still connected. If not, it posts pending logs for the current direction,
        /// waits for all post threads, clears the direction flags and ends the process. Calls after
        /// Environment.Exit only matter if Exit throws; the catch shuts down through the UI
        /// dispatcher.
        /// </summary>
        private void ConnectionCheck()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(65000);
                if (!SocketCommunication.GetInstance.CheckIfConnected())
                {
                    RPCViewerDnDLog.WriteLogFile("ConnectionCheck : " + SocketCommunication.GetInstance.CheckIfConnected().ToString());
                    try
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection Check Aborted");
                        if (ViewerToHost)
                        {
                            WebAPIThreadLaunch("UPLOAD");
                        }
                        else if (HostToViewer)
                        {
                            WebAPIThreadLaunch("DOWNLOAD");
                        }

                        isWebApiThreadLive();
                        HostToViewer = false;
                        ViewerToHost = false;
                        Environment.Exit(0);
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                        Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("Exception while closing application @ConnectionCheck. [" + ex.ToString() + "]");
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                                              {
                                                  System.Windows.Application.Current.Shutdown();
                                                  Process.GetCurrentProcess().Kill();
                                              });
                    }
                }
            }
        }

        #endregion Start Conenction Method

        #region Second Conenction Methods
        /// <summary>
        /// Listens on the second channel for control messages until it disconnects. Over LAN
        /// (connType 1 or 3) it reads single bytes from LANSecondSocket. Over websocket (connType 2
        /// or 4) it reads text frames. Value 45 sets App.stopFT for the transfer code; other
        /// websocket text is treated as JSON for UDP pairing. An abort from another thread ends it
        /// through the ThreadAbortException handler, and a missing or failing socket ends it
        /// through the general catch.
        /// </summary>
        void ReceiveForSecondConn()
        {
            try
            {
                while (true)
                {
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (LANSecondSocket.Connected)
                        {
                            byte[] recieveData = new byte[1];
                            RPCViewerDnDLog.WriteLogFile("LAN : Ready to receive data in Second Connection.");
                            int totalBytesToReceive = 1;
                            // Receives exactly one byte: offset starts at 0 and advances by the
                            // bytes read. The loop repeats until the byte arrives or the socket
                            // reports it is disconnected.
                            do
                            {
                                int offset = 1 - totalBytesToReceive;
                                int i = LANSecondSocket.Receive(recieveData, offset, totalBytesToReceive, SocketFlags.None);
                                totalBytesToReceive -= i;

                                if (App.TestingLogEnable)
                                {
                                    RPCViewerDnDLog.WriteLogFile("LAN : R: " + i + " TBR: " + totalBytesToReceive);
                                }
                            } while (totalBytesToReceive > 0 && LANSecondSocket.Connected);

                            // Any byte other than 45 is only logged; the LAN second channel does
                            // not carry any other message.
                            if (recieveData[0] == Convert.ToByte(45))
                            {
                                RPCViewerDnDLog.WriteLogFile("Received 45 - Stop request From Host [V2H - LAN]");
                                App.stopFT = true;
                            }
                            else
                            {
                                RPCViewerDnDLog.WriteLogFile("Unknown Message in second communication");
                            }

                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile("LAN Socket not connected.");
                            break;
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            if (webSock.isConnected)
                            {
                                RPCViewerDnDLog.WriteLogFile("Websock : Ready to receive data in Second Connection.");
                                string readData = string.Empty;
                                // The receive lock keeps this string read from overlapping with
                                // any other string read that takes the same static lock.
                                lock (_lockWebsockStringRecieveObject)
                                {
                                    readData = webSock.RecieveDataAsString();
                                }
                                RPCViewerDnDLog.WriteLogFile("string data : " + readData);
                                // Over websocket the stop message is the decimal text "45", not a
                                // JSON object, matching what Send45 sends the other way.
                                if (readData == Convert.ToByte(45).ToString())
                                {
                                    RPCViewerDnDLog.WriteLogFile("Received 45 - Stop request From Host [V2H - Websocket]");
                                    App.stopFT = true;
                                }
                                else
                                {
                                    ReadStringWebSocketData(readData);
                                }
                            }
                            else
                            {
                                RPCViewerDnDLog.WriteLogFile("websock not connected.");
                                break;
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                RPCViewerDnDLog.WriteLogFile("Second connection was forcefully closed");
            }
            catch (Exception)
            {
                RPCViewerDnDLog.WriteLogFile("Second Connection Closed in ReceiveForSecondConn()");
            }
        }

        #endregion Second Conenction Methods

        #region Protocol Exchange Methods
        /// <summary>
        /// Handshake order matters: authentication must succeed first, the OS type sets
        /// RPC_FT_H_OSTYPE, the version exchange sets RPCConstants.m_iFTHostVersion, and the
        /// session-id gate reads both. The websocket part runs whether or not authentication
        /// succeeded.
        /// </summary>
        private void ProtocolExchange()
        {
            if (AuthenticationForViewerLaunch())
            {
                SendAndReceiveOSType();
                SendViewerVer_GetHostVer();
                if (VersionCheckForSessionID())
                {
                    SendFTLogSessionID();
                }
            }

            if (App.connType == 2 || App.connType == 4)
            {
                // A keep-alive from an earlier connection is aborted so only one thread sends
                // dummy bytes over the websocket.
                if (WebSockDummyThread != null && WebSockDummyThread.IsAlive)
                {
                    WebSockDummyThread.Abort();
                }

                WebSockDummyThread = new Thread(() => { DummyThreadForWebsocket1(); });
                WebSockDummyThread.SetApartmentState(ApartmentState.STA);
                WebSockDummyThread.Start();

                // UDP pairing is offered only when VersionCheckForUdpSupport passes: a 64-bit
                // process, UDP not disabled in the INI file, and a high enough host version. The
                // host's reply arrives as JSON on the second channel.
                if (VersionCheckForUdpSupport())
                {
                    if (SendUDPLocalPairInfoThread != null && SendUDPLocalPairInfoThread.IsAlive)
                    {
                        SendUDPLocalPairInfoThread.Abort();
                    }
                    SendUDPLocalPairInfoThread = new Thread(() => { SendUDPLocalPairInfo(0); });
                    SendUDPLocalPairInfoThread.SetApartmentState(ApartmentState.STA);
                    SendUDPLocalPairInfoThread.Start();
                }
            }
        }

        /// <summary>
        /// Resolves this machine's host name and returns the last IPv4 address in the list, or an
        /// empty string when there is no IPv4 address or the lookup throws.
        /// </summary>
        public string GetLocalIPAddress()
        {
            string localIP = string.Empty;
            try
            {
                IPHostEntry host;
                host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localIP = ip.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception while fetching address: " + ex.ToString());
            }
            return localIP;
        }

        /// <summary>
        /// Opcode 223 is followed by the 4-byte protocol version 1, and the host replies with a
        /// 4-byte integer. 0 means a mismatch: AuthFailed is set, an error is shown, and a
        /// 10-second DispatcherTimer ends in OnClose. 2 also marks the host as Mac. Any other
        /// non-zero value is accepted.
        /// </summary>
        private bool AuthenticationForViewerLaunch()
        {
            bool authSuccss = true;
            byte[] send_data = new byte[1];
            send_data[0] = Convert.ToByte(223);
            SocketCommunication.GetInstance.Send(send_data, 1 );

            // Sending App Protocol

            int iRPC_FT_VERSION = 1;
            // BitConverter uses machine byte order, which is little-endian on the x86 and x64
            // Windows machines this WPF code runs on.
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iRPC_FT_VERSION), 4);
            RPCViewerDnDLog.WriteLogFile("FT-Initiator : Protocol Sent [" + iRPC_FT_VERSION.ToString() + "]");
            byte[] recieveData = new byte[4];
            SocketCommunication.GetInstance.Receive(ref recieveData, 4);
            int iResult = BitConverter.ToInt32(recieveData, 0);
            RPCViewerDnDLog.WriteLogFile("FT-Initiator : Protocol Received [" + iResult + "]");
            if (iResult == 0)
            {
                App.AuthFailed = true;
                RPCViewerDnDLog.WriteLogFile("Protocol Mismatch");
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                {
                    DnDCenterProgress.Text = strings.TextBlock_DnDCenterProgress_2;
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                });

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                {
                    // The timer is created inside the dispatcher call so it is bound to the UI
                    // thread's dispatcher and can tick there.
                    System.Windows.Threading.DispatcherTimer timerHostFileTransferTime = new System.Windows.Threading.DispatcherTimer();
                    timerHostFileTransferTime.Interval = TimeSpan.FromSeconds(10); // configured for 10 seconds
                    timerHostFileTransferTime.Tick += new EventHandler(timer_Tick);
                    timerHostFileTransferTime.Start();
                });
                authSuccss = false;
            }
            else
            {
                if (iResult == 2)
                {
                    App.ISHostMAC = true;
                    RPCViewerDnDLog.WriteLogFile("MAC Host");
                }
                RPCViewerDnDLog.WriteLogFile("FT-Initiator : Protocol Matched");
            }

            return authSuccss;
        }

        /// <summary>
        /// Opcode 224 is sent, followed by the viewer's own OS byte 1. The host's one-byte OS type
        /// is stored in RPC_FT_H_OSTYPE for later path conversion and gates. It returns true on
        /// every path that does not throw.
        /// </summary>
        private bool SendAndReceiveOSType()
        {
            bool OSAuthSuccss = true;
            byte[] BufferPacket = new byte[1];
            BufferPacket[0] = Convert.ToByte(224);

            SocketCommunication.GetInstance.Send(BufferPacket, 1);

            //B1 = 1 means viewer OS type is windows
            BufferPacket[0] = Convert.ToByte(1);
            SocketCommunication.GetInstance.Send(BufferPacket, 1);

            RPCViewerDnDLog.WriteLogFile("FT-Initiator : Viewer OS info [" + 1.ToString() + "]");
            byte[] recieveData = new byte[1];
            SocketCommunication.GetInstance.Receive(ref recieveData, 1);

            RPC_FT_H_OSTYPE = recieveData[0];
            RPCViewerDnDLog.WriteLogFile("FT-Initiator : Host OS info [" + RPC_FT_H_OSTYPE.ToString() + "]");

            return OSAuthSuccss;
        }

        /// <summary>
        /// Exchanges feature versions only with hosts new enough to understand opcode 94. That
        /// means a non-Mac host above 7622, a Mac host above 7616, or any Ubuntu host. For example
        /// "7.6.22" on Windows gives 7622 and is skipped, while "7.6.23" is sent. When skipped or
        /// when the exchange throws, RPCConstants.m_iFTHostVersion keeps its earlier value, which
        /// every VersionCheckFor gate below reads.
        /// </summary>
        private void SendViewerVer_GetHostVer()
        {
            int iViewerVersion = 15;
            if (((!App.ISHostMAC && iRPCVersionNo > 7622) || (App.ISHostMAC && iRPCVersionNo > 7616)) || RPC_FT_H_OSTYPE == (int) OSTYPE.OSTYPE_UBUNTU)
            {
                
                RPCViewerDnDLog.WriteLogFile("FT-Initiator : Viewer Version : [" + iViewerVersion.ToString() + "]");
                try
                {
                    byte[] sendData = new byte[1];
                    sendData[0] = Convert.ToByte(94);
                    SocketCommunication.GetInstance.Send(sendData, 1);

                    // Sends viewer feature version 15 as 4 bytes; the host's 4-byte reply becomes
                    // the shared host feature version.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(iViewerVersion), 4);
                    byte[] recieveData = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref recieveData, 4);
                    RPCConstants.m_iFTHostVersion = BitConverter.ToInt32(recieveData, 0);

                }
                catch (SocketException ex)
                {
                    RPCViewerDnDLog.WriteLogFile("FT-Initiator : SocketException SendViewerVer_GetHostVer : " + ex);
                }
                catch (Exception e)
                {
                    RPCViewerDnDLog.WriteLogFile("FT-Initiator : Exception SendViewerVer_GetHostVer : " + e);
                }
                RPCViewerDnDLog.WriteLogFile("FT-Initiator : Host Version : [" + RPCConstants.m_iFTHostVersion + "]");
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("FT-Initiator : Host CalvaBex Version : [" + iViewerVersion.ToString() + "] is Old, Stoped new features");
            }

        }

        /// <summary>
        /// Sends this side's UDP pair info to the host as a LOCAL_PAIRINFO JSON message over the
        /// websocket. For con 0 it first disposes any old UDP socket and creates a new one that
        /// generates the info. Any other con value sends an empty information field. Only runs over
        /// a websocket transport, and errors are logged, not thrown.
        /// </summary>
        private void SendUDPLocalPairInfo(int con = 0)
        {
            try
            {
                if (App.connType == 2 || App.connType == 4)
                {
                    string local_pairinfo = string.Empty ;
                    if (con == 0)
                    {
                        try
                        {
                            if (udpsocket != null)
                            {
                                udpsocket.Dispose();
                            }
                        }
                        catch (Exception) { }
                        udpsocket = new RPCUDPSocket();
                        local_pairinfo = udpsocket.GetUDPPairInfo();
                    }

                    RPCViewerDnDLog.WriteLogFile("local pair info " + con + " : " + local_pairinfo);
                    if (webSock != null)
                    {
                        string sendData = JsonConvert.SerializeObject(new WebSockDataString { protocol = (int)WebSocketProtocol.LOCAL_PAIRINFO, con = con, information = local_pairinfo });
                        // Sends go under the static send lock so this JSON frame cannot interleave
                        // with other locked websocket sends.
                        lock (_lockWebsockStringSendObject)
                        {
                            webSock.SendData(sendData);
                            RPCViewerDnDLog.WriteLogFile("sent local pairinfo at SendUDPLocalPairInfo con : " + con);
                        }
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("websock is null at SendUDPLocalPairInfo");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ SendUDPLocalPairInfo : " + ex.ToString());
            }
        }

        /// <summary>
        /// Requests the transfer-log session id (opcode 233) on connType 1 or 2. The 4-byte length
        /// is byte-swapped for every host OS except Ubuntu. For example, bytes 00 00 00 24 read as
        /// 0x24000000 become 36 after SwapInt32. A positive length is followed by that many UTF-8
        /// bytes, stored under FTSessionID in the host MAC id section, where GetPostData reads it.
        /// </summary>
        private void SendFTLogSessionID()
        {
            if ((App.connType == 2) || (App.connType == 1) )
            {
                byte[] dataToSent = new byte[1];
                dataToSent[0] = Convert.ToByte(233);
                SocketCommunication.GetInstance.Send(dataToSent, 1);
                RPCViewerDnDLog.WriteLogFile("Sent Session Id Protocol");

                string sessionID = string.Empty;
                int sessionIDLength = 0;
                byte[] sessionID_baInfoLength = new byte[4];
                SocketCommunication.GetInstance.Receive(ref sessionID_baInfoLength, 4);
                sessionIDLength = BitConverter.ToInt32(sessionID_baInfoLength, 0);
                if (RPC_FT_H_OSTYPE != (int)OSTYPE.OSTYPE_UBUNTU)
                {
                    sessionIDLength = SwapInt32(sessionIDLength);
                }
                RPCViewerDnDLog.WriteLogFile("Receive Session Id Len: " + sessionIDLength);
                // A zero or negative length reads nothing more, so a missing id leaves the stream
                // aligned and later log posts are skipped.
                if (sessionIDLength > 0)
                {
                    byte[] sessionID_DataBuf = ReceiveSizedData(sessionIDLength);
                    sessionID = Encoding.UTF8.GetString(sessionID_DataBuf, 0, sessionIDLength);
                    RPCViewerDnDLog.WriteLogFile("Receive Session Id: " + sessionID);

                    IniFile ini = new IniFile("RPCSettings.ini");
                    ini.Write("FTSessionID", sessionID, App.hostMacID);
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("Receive Session Id: { Host didn't send the Session ID } ");
                }
            }
        }

        /// <summary>
        /// Reads exactly size bytes from the current transport in pieces of at most 64 KiB,
        /// assuming each Receive fills n bytes. For example, 150000 bytes is read as 65536, 65536
        /// and 18928. Size 0 returns an empty array, and a negative size throws when the chunk
        /// buffer is allocated, so callers check the length first.
        /// </summary>
        private byte[] ReceiveSizedData(int size)
        {
            const int chunkSize = 64 * 1024;
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(size, chunkSize)];
                int remaining = size;
                while (remaining > 0)
                {
                    int n = Math.Min(remaining, chunkSize);
                    SocketCommunication.GetInstance.Receive(ref chunk, n);
                    ms.Write(chunk, 0, n);
                    remaining -= n;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reverses the four bytes of an int by swapping each 16-bit half and exchanging the
        /// halves: 0x24000000 gives low half 0x0000 (stays 0) and high half 0x2400 (becomes
        /// 0x0024), so the result is 36.
        /// </summary>
        public static int SwapInt32(int v)
        {
            return (int)(((SwapInt16((Int16)v) & 0xFFFF) << 0x10) |
            (SwapInt16((Int16)(v >> 0x10)) & 0xFFFF));
        }
        /// <summary>
        /// Swaps the two bytes of a 16-bit value, e.g. 0x1234 becomes 0x3412; the mask after the
        /// shift drops the sign bits that an arithmetic shift of a negative value would bring in.
        /// </summary>
        public static Int16 SwapInt16(Int16 v)
        {
            return (Int16)(((v & 0xff) << 8) | ((v >> 8) & 0xff));
        }

        /// <summary>
        /// Listens for the host's LAN connection on App.IP. The port is App.port (default 5050)
        /// plus 15 per instance, so parallel instances do not collide: instance "2" uses 5050 + 30
        /// = 5080, and a non-numeric count counts as 0. After Accept it registers the socket, sets
        /// IsLanConnSuccess for StartConnection, runs the handshake and launches the transfer. It
        /// then starts SecondLanConn to accept the control connection on the same listener.
        /// </summary>
        private void InitializeSocketForLan()
        {
            try
            {
                RPCViewerDnDLog.WriteLogFile("LAN Connection Start");
                if (App.port == 0) App.port = 5050;
                if (App.IP != string.Empty && App.port != 0)
                {
                    RPCViewerDnDLog.WriteLogFile("Ip " + App.IP+ "App port"+App.port);
                    int MultipleInst = 0;
                    int PORT = 0;
                    int.TryParse(App.multipleCount, out MultipleInst);
                    RPCViewerDnDLog.WriteLogFile("MultipleCount_INT" + MultipleInst);
                    PORT = App.port + (MultipleInst * 15);
                    RPCViewerDnDLog.WriteLogFile("PORT_INT" + PORT);//now multiple initiator is possible

                    // IPAddress.Parse throws for a malformed App.IP; the outer catch logs it and
                    // the method ends without listening.
                    IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(App.IP), PORT);

                    SocketPermission permission = new SocketPermission(System.Net.NetworkAccess.Accept, TransportType.All, "", SocketPermission.AllPorts);
                    permission.Demand();
                    // Create a TCP/IP socket.
                    sListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    // ReuseAddress lets the port be bound again while an earlier socket on it is
                    // still closing, which matters when a transfer restarts quickly.
                    sListener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    if (sListener != null)
                    {

                        sListener.Bind(localEndPoint);

                        try
                        {
                            RPCViewerDnDLog.WriteLogFile("Listening for LAN Connection");
                            // Start listening for connections.
                            sListener.Listen(10);

                            RPCViewerDnDLog.WriteLogFile("LAN Connection Accept");

                            listener = null;
                            // Accept blocks this thread until the host connects or StartConnection
                            // closes sListener after its 2-second poll.
                            listener = sListener.Accept();
                            try
                            {
                                RPCViewerDnDLog.WriteLogFile("LAN Connection Successful : " + listener.Connected);
                                SocketCommunication.GetInstance.SetSocketObject(listener);

                                // This flag must be set before the handshake: StartConnection's
                                // poll only waits about 2 seconds, and the handshake can take
                                // longer.
                                IsLanConnSuccess = true;
                                StartTransferPostConnection();
                            }
                            catch (Exception ex)
                            {
                                RPCViewerDnDLog.WriteLogFile("Exception in AcceptCallback....." + ex.ToString());
                            }

                            // Started only after the handshake and transfer launch return, so the
                            // host's second connection is accepted after the first one is in use.
                            SecondLanconnThread = new Thread(new ThreadStart(SecondLanConn));
                            SecondLanconnThread.SetApartmentState(ApartmentState.STA);
                            if (SecondLanconnThread != null)
                            {
                                SecondLanconnThread.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCViewerDnDLog.WriteLogFile("Exception 1 in initializeSocketForLan.... " + ex.ToString());
                        }
                    }
                }            
            }
            catch (Exception LanEx)
            {
                RPCViewerDnDLog.WriteLogFile("Exception 2 in InitializeSocketForLan.... " + LanEx.ToString());
            }
        }


        /// <summary>
        /// Accepts the host's second LAN connection on the existing listener and starts
        /// ReceiveForSecondConn for it. The receiver thread starts even if Accept threw; with no
        /// socket, its general catch logs and it ends.
        /// </summary>
        public void SecondLanConn()
        {
            RPCViewerDnDLog.WriteLogFile("Launching the Second LAN Channel");

            try
            {
                sListener.Listen(5);

                LANSecondSocket = sListener.Accept();

                RPCViewerDnDLog.WriteLogFile("LAN Second Connection Status: " + LANSecondSocket.Connected);

            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("LAN Second Connection Exception : " + ex.ToString());
            }

            // Any earlier receiver thread is aborted so only one thread reads from the second
            // channel.
            if (SecondConnForLan != null)
            {
                if (SecondConnForLan.IsAlive)
                {
                    SecondConnForLan.Abort();
                }
            }

            SecondConnForLan = new Thread(() => { ReceiveForSecondConn(); });
            SecondConnForLan.SetApartmentState(ApartmentState.STA);
            if (SecondConnForLan != null)
            {
                SecondConnForLan.Start();
                RPCViewerDnDLog.WriteLogFile("Launched Abort Communication Thread");
            }
        }
        #endregion Second Conenction Methods

        #region Viewer-udp Methods
        /// <summary>
        /// Handles the host's LOCAL_PAIRINFO reply for con 0. It stores the remote pair info on
        /// udpsocket and, if the info is not empty, restarts WaitForUdpConnection on a fresh
        /// thread. udpsocket must already exist from SendUDPLocalPairInfo; otherwise the null
        /// access is caught and logged.
        /// </summary>
        private void StartUDPConnection(string remotepairinfo, int con = 0)
        {
            try
            {
                RPCViewerDnDLog.WriteLogFile("remote pair info " + con + " : " + remotepairinfo);
                if (con == 0)
                {
                    udpsocket.remotepairinfo = remotepairinfo;

                    try
                    {
                        if (ConnectUDPThread != null && ConnectUDPThread.IsAlive)
                        {
                            ConnectUDPThread.Abort();
                        }
                        if (!String.IsNullOrEmpty(remotepairinfo))
                        {
                            ConnectUDPThread = new Thread(() => { WaitForUdpConnection(0); });
                            ConnectUDPThread.SetApartmentState(ApartmentState.STA);
                            ConnectUDPThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("E @ WaitForUdpConnection Start : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ StartUDPConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Connects the UDP socket for con 0 and tells the host with a UDP_CONNECTED JSON message.
        /// It then polls every 100 ms until connected, failed, or 650 polls (about 65 s). On
        /// success UDP becomes the registered transport, subject to the timing check.
        /// </summary>
        private void WaitForUdpConnection(int con=0)
        {
            try
            {
                if (con == 0)
                {
                    udpsocket.ConnectToHostUDP();

                    string sendData = JsonConvert.SerializeObject(new WebSockDataString
                    {
                        protocol = (int)WebSocketProtocol.UDP_CONNECTED,
                        con= 0               
                    });

                    lock (_lockWebsockStringSendObject)
                    {
                        webSock.SendData(sendData);
                        RPCViewerDnDLog.WriteLogFile("sent 139 at WaitForUdpConnection : " + con);
                    }

                    int wait_count = 0;
                    while (!(udpsocket.IsConnected))
                    {
                        if (udpsocket.IsConnectionFailed)
                        {
                            RPCViewerDnDLog.WriteLogFile("Udp Connect Failed");
                            break;
                        }
                        Thread.Sleep(100);
                        wait_count++;
                        if (wait_count == 650)
                        {
                            RPCViewerDnDLog.WriteLogFile("Udp Connect TimeOut");
                            break;
                        }
                    }

                    if (udpsocket.IsConnected)
                    {
                        RPCViewerDnDLog.WriteLogFile("UDP Connection Success");
                        // Registration happens before the timing check; the flags and keep-alive
                        // below are set only when the check passes.
                        SocketCommunication.GetInstance.SetSocketObject(udpsocket);
                        RPCViewerDnDLog.WriteLogFile("UDPConnectionTime : " + udpsocket.UDPConnectionTime);
                        // With big-chunk hosts, a connection time outside 1 to 1399 ms ends the
                        // method here, so IsEnableUdpConnection stays false and the transfer
                        // threads do not set IsUdpConnection.
                        if (!GetResponseTimeAndIsUDPFast(udpsocket.UDPConnectionTime))
                        {
                            RPCViewerDnDLog.WriteLogFile("UDP RTT is slow so return");
                            return;
                        }
                        App.IsEnableUdpConnection = true;

                        // bSwitchToUdp is a one-shot signal consumed by SwichToUdpCheck, which
                        // clears it on read.
                        if (VersionCheckForUDPReconnectionSupport())
                        {
                            App.bSwitchToUdp = true;
                        }

                        App.IsUdpSocket1Free = true;
                        if (UDPDummyThread != null && UDPDummyThread.IsAlive)
                        {
                            UDPDummyThread.Abort();
                        }

                        UDPDummyThread = new Thread(() => { DummyThreadForUdpsocket(0); });
                        UDPDummyThread.SetApartmentState(ApartmentState.STA);
                        UDPDummyThread.Start();
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("UDP Connection Failed");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ WaitForUdpConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the con 0 UDP connection when the host sends UDP_KILL; other con values are
        /// ignored, and errors such as a null udpsocket are logged.
        /// </summary>
        private void StopUdpConnection(int con)
        {
            try
            {
                if (con == 0)
                {
                    udpsocket.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ StopUdpConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// UDP keep-alive: after a 20-second delay it sends one DUMMY_READ byte every 20 seconds,
        /// but only while IsUdpSocket1Free is set and the singleton reports the UDP socket
        /// connected. Per-iteration errors are logged and the loop goes on; an abort ends it
        /// through the outer catch.
        /// </summary>
        public void DummyThreadForUdpsocket(int con=0)
        {
            try
            {
                Thread.Sleep(20 * 1000);
                while (true)
                {
                    try
                    {
                        if (con == 0)
                        {
                            if ((App.IsUdpSocket1Free) && SocketCommunication.GetInstance.CheckIfUdpSock1Connected())
                            {
                                byte[] dummyData = new byte[1];
                                dummyData[0] = (byte)Protocol.DUMMY_READ;
                                SocketCommunication.GetInstance.Send(dummyData, 1, true);
                            }
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("IsUdpSocket1Free : " + App.IsUdpSocket1Free);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("E @ DummyThreadForUdpsocket : " + ex.ToString());
                    }
                    Thread.Sleep(20 * 1000);
                }
            }
            catch (Exception ex) { }
        }
        #endregion Viewer-udp Methods

        #region Viewer-Websocket Methods
        /// <summary>
        /// Connects to the proxy websocket with up to two attempts. The first attempt waits 120
        /// polls of 200 ms (24 s); after failure the client is closed, App.bUseOldWebsocket is set
        /// and the second attempt waits 150 polls (30 s). On success the websocket becomes the
        /// transport and also the second channel, and a disconnect handler is attached. With no
        /// proxy configured it returns at once with WSFailed set.
        /// </summary>
        private void InitializeClientSocketForWebSocket()
        {
            IsWSConnSuccess = false;
            WSFailed = false;
            bool reconn = true;
            string _url = string.Empty;
            RPCViewerDnDLog.WriteLogFile("proxy: " + App.proxy);
            RPCViewerDnDLog.WriteLogFile("pt: " + App.proxyTopic);

            if (App.proxy == string.Empty)
            {
                App.connType = 2;
                WSFailed = true;
                return;
            }

            RPCViewerDnDLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
            string hostownertopic = string.Empty;

            bool isheldesk = false;
            if(App.strProductname == "Helpdesk")
            {
                isheldesk = true;
            }

            

            // token_owner is left out when the proxy topic equals hostdesc, when the owner equals
            // the proxy topic, or when there is no owner; only a different, non-empty owner is
            // sent.
            if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                hostownertopic = string.Empty;
            else if((string.Compare(OwnerTopicID, App.proxyTopic) == 0) || string.IsNullOrEmpty(OwnerTopicID))
                hostownertopic = string.Empty;
            else
                hostownertopic = OwnerTopicID;

            _url = GetViewerWebsocketUrl(isheldesk,App.proxyTopic, hostownertopic);
            // Only the part before "&token=" is logged, so the token does not reach the log file.
            RPCViewerDnDLog.WriteLogFile("[ Wss URL] [" + _url.Split(new[] { "&token=" }, StringSplitOptions.None)[0] + "]");
            string proxy_uname = string.Empty;
            string proxy_password = string.Empty;
            string proxy_url = string.Empty;
            GetProxyCredentials(out proxy_uname, out proxy_password, out proxy_url);

            while (true)
            {
                // A new client is created when none exists or the old one is disconnected; a
                // still-connected client is reused.
                if (webSock == null)
                {
                    webSock = new RPCNinjaWebSocketClient(_url, proxy_url, proxy_uname, proxy_password,0);
                    RPCViewerDnDLog.WriteLogFile("new websocket.");
                }
                else if (!webSock.isConnected)
                {
                    webSock = new RPCNinjaWebSocketClient(_url, proxy_url, proxy_uname, proxy_password,0);
                    RPCViewerDnDLog.WriteLogFile("websocket reconnection.");
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("old websocket connection.");
                }

                RPCViewerDnDLog.WriteLogFile("Waiting for websocket connection.");
                int count = 0;
                int max_wait_count = 150;
                if (reconn)
                {
                    max_wait_count = 120;
                }
                while (!webSock.isConnected)
                {
                    count++;
                    // With count starting at 1, this logs on polls 1, 11, 21 and so on, about
                    // every 2 seconds, not on every poll.
                    if (count % 10 == 1)
                    {
                        RPCViewerDnDLog.WriteLogFile("WSFailed");
                    }
                    if (count == max_wait_count)
                    {
                        RPCViewerDnDLog.WriteLogFile("WebSock 30 secs Timeout");
                        break;
                    }
                    Thread.Sleep(200);
                }

                if (webSock.isConnected)
                {
                    IsWSConnSuccess = true;
                    RPCViewerDnDLog.WriteLogFile("Websocket connection established.");
                    // connType 2 is set after registration; ReceiveForSecondConn, Send45 and
                    // Send47 read it to choose the websocket path.
                    SocketCommunication.GetInstance.SetSocketObject(webSock);
                    App.connType = 2;
                    if (SecondConnForLan != null)
                    {
                        if (SecondConnForLan.IsAlive)
                        {
                            SecondConnForLan.Abort();
                        }
                    }
                    SecondConnForLan = new Thread(ReceiveForSecondConn);
                    SecondConnForLan.SetApartmentState(ApartmentState.STA);
                    if (SecondConnForLan != null)
                    {
                        SecondConnForLan.Start();
                        RPCViewerDnDLog.WriteLogFile("Launched Abort Communication Thread");
                    }

                    RPCViewerDnDLog.WriteLogFile("SuiteReconnect: false");
                    App.SuiteReconnect = false;
                    Connectionestablished = true;
                    // Subscribed only after a successful connection, so a failed attempt never
                    // triggers the close logic in webSock_onDisconnected.
                    webSock.onDisconnected += webSock_onDisconnected;
                    return;
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("InitializeClientSocketForWebSocket - WS Failed");
                    if (reconn)
                    {
                        RPCViewerDnDLog.WriteLogFile("InitializeClientSocketForWebSocket Retry connection with old socket");
                        reconn = false;
                        try
                        {
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                        }
                        catch (Exception) { }
                        webSock = null;
                        // GetBufferSize reads this flag and drops to 50 KiB chunks for the rest of
                        // the session once the retry path is taken.
                        App.bUseOldWebsocket = true;
                        WSFailed = false;

                    }
                    else
                    {
                        break;
                    }
                }
            }

            App.SuiteReconnect = false;
            Connectionestablished = false;
        }

        /// <summary>
        /// Builds the wss URL for the proxy's connect endpoint. The query order is username,
        /// optional token_owner, action, machine_id, auth, optional helpdesk flag, then token last
        /// so logging can cut it off. Only the machine id is URL-escaped. "_ft" plus the instance
        /// count is appended directly to the machine_id value so each instance uses a distinct id.
        /// </summary>
        private string GetViewerWebsocketUrl(bool isheldesk,string susername, string tokenowner)
        {
            string soption = string.Empty;
            string shelpdesk = string.Empty;
            string Tokenowner = string.Empty;

            string susernameManyToOne = "username=" + susername;
            if(!String.IsNullOrEmpty(tokenowner))
                Tokenowner = "&token_owner=" + tokenowner;

            string saction1 = "&action=connect_to_host_machine";
            string smacid = "&machine_id=" + Uri.EscapeDataString(App.connFromMacIdOrHostdesc);
            string multiplecount = "_ft"+App.multipleCount;
            string authorize = "&auth=true";

            if (isheldesk)
            {
                shelpdesk = "&helpdesk=yes";
            }
            

            string stoken = "&token=" + App.token;

         
            
            return string.Format("wss://" + App.proxy + "/proxy/connect?" + susernameManyToOne + Tokenowner  + saction1 + smacid + multiplecount + authorize + shelpdesk + stoken);
        }
        public void GetProxyCredentials(out string username, out string password, out string urlProxy)
        {
          
            IniFile ini = new IniFile("RPCSettings.ini");
            string proxyip = string.Empty;
            string proxyport = string.Empty;
            username = string.Empty;
            password = string.Empty;
            urlProxy = string.Empty;

            string proxytype = ini.Read("proxytype", "Proxy Settings");

            if (proxytype == "1" || proxytype == "2")
            {
                proxyip = ini.Read("proxyip", "Proxy Settings");
                proxyport = ini.Read("proxyport", "Proxy Settings");
                username = ini.Read("username", "Proxy Settings");
                password = ini.Read("password", "Proxy Settings");


                if (!string.IsNullOrEmpty(proxyip))
                {
                    urlProxy = "http://" + proxyip + ":" + proxyport;

                }
            }
        }
        #endregion Viewer-Websocket Methods

        /// <summary>
        /// Timer-style callback: if the websocket has not connected it shows the failure text,
        /// waits 5 seconds and exits with code 1; the close call after Exit only runs if Exit
        /// throws.
        /// </summary>
        private void TimeOutForWS(object state)
        {
            if (!IsWSConnSuccess)
            {
                RPCViewerDnDLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                {
                    DnDCenterProgress.Text = strings.TextBlock_DnDCenterProgress_2;
                    DnDProgress.Text = string.Empty;
                    DnDFile.Text = string.Empty;
                });
                System.Threading.Thread.Sleep(5000);
                try
                {
                    Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception ex) { }
                try
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (Exception) { }
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }

        /// <summary>
        /// Static locks shared by every instance: the receive lock wraps string reads in
        /// ReceiveForSecondConn, and the send lock wraps the JSON sends used for UDP pairing.
        /// </summary>
        private static object _lockWebsockStringRecieveObject = new object();
        private static object _lockWebsockStringSendObject = new object();
        /// <summary>
        /// Handles JSON control messages from the second channel. LOCAL_PAIRINFO starts the UDP
        /// connect with the host's pair info, and UDP_KILL closes the UDP connection. Text that
        /// does not deserialize becomes null and is ignored, and unknown protocol values are only
        /// logged.
        /// </summary>
        private void ReadStringWebSocketData(string json)
        {
            try
            {
                WebSockDataString deserialisedData = null;
                try
                {
                    deserialisedData = JsonConvert.DeserializeObject<WebSockDataString>(json);
                }
                catch (Exception) { }
                if (deserialisedData != null)
                {
                    switch (deserialisedData.protocol)
                    {
                        case (int)WebSocketProtocol.LOCAL_PAIRINFO:
                            StartUDPConnection(deserialisedData.information, deserialisedData.con) ;
                            break;
                        case (int)WebSocketProtocol.UDP_KILL:
                            StopUdpConnection(deserialisedData.con);
                            break;
                        default:
                            RPCViewerDnDLog.WriteLogFile("Unknown type in second conn ReadStringWebSocketData received.");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ ReadStringWebSocketData : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs when the host drops the websocket. The handler unsubscribes first so it cannot run
        /// twice for the same client, then closes the client. Only hosts with second-channel
        /// support (feature version 5 on Windows, 3 on Mac) make this end the process through
        /// OnClose.
        /// </summary>
        void webSock_onDisconnected(object sender, EventArgs e)
        {
            webSock.onDisconnected -= webSock_onDisconnected;
            if (webSock != null)
            {
                webSock.CloseConnection();
            }
            RPCViewerDnDLog.WriteLogFile("WebSock Disconnected on host end.");
            if (VersionCheckFor_LAN2Conn())
            {
                OnClose();
            }
        }

        /// <summary>
        /// Websocket keep-alive: after a 20-second delay it sends one DUMMY_READ byte every 20
        /// seconds while IsWebSocket1Free is set. The transfer threads clear that flag for the
        /// whole transfer, so these bytes are not sent in the middle of transfer data. Errors in
        /// one round are logged; an abort ends the loop.
        /// </summary>
        public void DummyThreadForWebsocket1()
        {
            try
            {
                Thread.Sleep(20 * 1000);
                while (true)
                {
                    try
                    {
                        if ((App.IsWebSocket1Free) && SocketCommunication.GetInstance.CheckIfWebSock1Connected())
                        {
                            byte[] dummyData = new byte[1];
                            dummyData[0] = (byte)Protocol.DUMMY_READ;
                            SocketCommunication.GetInstance.Send(dummyData, 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("E @ DummyThreadForWebsocket1 : " + ex.ToString());
                    }
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("IsWebSocket1Free : " + App.IsWebSocket1Free);
                    }
                    Thread.Sleep(20 * 1000);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Picks the direction from the mode flags in a fixed order: drag-and-drop, then copy-paste
        /// (both upload), then host-side copy, then host-side drag (both download). If no flag is
        /// set, no transfer starts.
        /// </summary>
        public void StartV2HorH2VTransfer()
        {
            if (App.dragAndDrop)
            {
                RPCViewerDnDLog.WriteLogFile("Drag and Drop 2");
                StartV2HDrop();
            }
            else if (App.CopyAndPaste)
            {
                RPCViewerDnDLog.WriteLogFile("Started StartCopyAndPaste ws");
                StartV2HDrop();
            }
            else if (App.H2VCopyAndPaste) //H2V
            {
                RPCViewerDnDLog.WriteLogFile("Start H2V Copy");
                StartH2VDrop();
            }
            else if (App.H2VdragAndDrop)
            {
                RPCViewerDnDLog.WriteLogFile("Start H2V DragNDrop");
                StartH2VDrop();
            }
        }

        #region V2H Methods
        /// <summary>
        /// Prepares an upload. The '|'-separated App.dragDropPath is split and trimmed into a
        /// CArchiveList, and FileTransferV2H runs it on a new worker thread. Split always returns
        /// at least one element, so an empty path string still produces one empty entry.
        /// </summary>
        private void StartV2HDrop()
        {
            try
            {

                ViewerToHost = true;

                string[] files = App.dragDropPath.Split('|');
                try
                {
                    for (int i = 0; i < files.Count(); i++)
                    {
                        files[i] = files[i].Trim();
                    }

                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("E @ StartV2HDrop 1 : " + ex.ToString());
                }

                if (files.Length > 0)
                {
                    var InputList = new CArchiveList();

                    foreach (var filePath in files)
                    {
                        InputList.add(filePath);
                    }

                    if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                    ViewerTohostThread = new Thread(() => { this.ThreadV2HDND(InputList); });
                    ViewerTohostThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ StartV2HDrop  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Marks the websocket busy so its keep-alive pauses, switches to UDP when it was enabled,
        /// and runs the upload. A failure in a viewer-side or host-copy mode closes the app through
        /// CloseAfterDragAndDrop. The free flags are restored afterwards so keep-alives resume.
        /// </summary>
        private void ThreadV2HDND(CArchiveList InputList)
        {
            App.IsWebSocket1Free = false;
            App.IsUdpSocket1Free = true;
            if (App.IsEnableUdpConnection)
            {
                App.IsUdpConnection = true;
            }
            try
            {
                FileTransferV2H FileTransferObj = new FileTransferV2H(this);
                FileTransferObj.DoUpload(InputList,true);
            }
            catch (Exception e)
            {
                if (App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                {
                    CloseAfterDragAndDrop();
                }
            }
            App.IsWebSocket1Free = true;
            App.IsUdpSocket1Free = true;
        }

        /// <summary>
        /// Tries the normal close, which notifies the host; if that throws, it falls back to
        /// shutting down and killing the process on the UI thread.
        /// </summary>
        private void CloseAfterDragAndDrop()
        {
            try
            {
                UserCloseForDragAndDrop();
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                {
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                });
            }
        }

        /// <summary>
        /// Sends byte 41 to the host over the current transport and broadcasts WM_SETTINGCHANGE. It
        /// then closes the sockets, aborts the worker and ends the process through the dispatcher.
        /// Each stage swallows its own errors so a dead connection does not stop the shutdown.
        /// </summary>
        public void UserCloseForDragAndDrop()
        {
            byte[] dataToSent = new byte[1];
            RPCViewerDnDLog.WriteLogFile("UserCloseForDragAndDrop Sent-41");
            dataToSent[0] = Convert.ToByte(41);

            try
            {
                SocketCommunication.GetInstance.Send(dataToSent, 1);

                SendMessageTimeout(HWND_BROADCAST, WM_SETTINGCHANGE, IntPtr.Zero, null, SMTO_ABORTIFHUNG, 100, IntPtr.Zero);
            }
            catch (Exception ex) { }

            try
            {
                if (handler != null)
                {
                    handler.Close();
                }

                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                if (ViewerTohostThread != null)
                {
                    if (ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                }
            }
            catch (Exception ex) { }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                                        {
                                            System.Windows.Application.Current.Shutdown();
                                            Process.GetCurrentProcess().Kill();
                                        });
        }

        /// <summary>
        /// Callback for the System.Threading.Timer created in EndOfDragAndDrop; it runs on a
        /// thread-pool thread.
        /// </summary>
        private void TimerCloseAfterDragAndDrop(object state)
        {
            CloseAfterDragAndDrop();
        }

        /// <summary>
        /// Finishes an upload. It shows the completion text, waits for pending log-post threads and
        /// clears ViewerToHost, then exits. The 5-second timer is a fallback that can only fire if
        /// Environment.Exit throws and the process keeps running. The ConvertSize result here is
        /// not used.
        /// </summary>
        public void EndOfDragAndDrop()
        {
            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
            {
                CenterDropStatus.Visibility = Visibility.Visible;
            });
            ConvertSize(TotalBackupSetSize, TotalBackupSetSize);
            string DisplayString1 = string.Empty;
            DisplayString1 = strings.String_DisplayString1;
            isWebApiThreadLive();
            ViewerToHost = false;
            RPCViewerDnDLog.WriteLogFile("DND V2H File(s) Transferred Finished");
            try
            {
                if (!string.IsNullOrEmpty(DisplayString1))
                {
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                    {
                        DnDCenterProgress.Text = DisplayString1;
                        DnDProgress.Text = DisplayString1;
                    });
                }
            }
            catch (Exception) { }
            new System.Threading.Timer(TimerCloseAfterDragAndDrop, null, 5000, System.Threading.Timeout.Infinite);
            try
            {
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception while closing the application : " + ex.Message);
            }
        }
        #endregion V2H Methods


        #region H2V Methods
        /// <summary>
        /// Prepares a download. Newer hosts (VersionCheck with 7.6.37 / 7.6.27 at or above 0) are
        /// asked for the path list with opcode 230. The reply is a 4-byte length, read without the
        /// byte swap used for the session id, followed by UTF-8 text; older hosts rely on
        /// App.readPathList set earlier. It then derives the source folder and destination folder
        /// and starts ThreadH2VDND.
        /// </summary>
        private void StartH2VDrop()
        {
            try
            {
                HostToViewer = true;

                string[] files = null;
                IniFile ini = new IniFile("RPCSettings.ini");
                var InputList = new CArchiveList();
                if (VersionCheck("7.6.37", "7.6.27") >= 0)
                {
                    byte[] sendData = new byte[1];
                    sendData[0] = Convert.ToByte(230);
                    SocketCommunication.GetInstance.Send(sendData, 1);
                    RPCViewerDnDLog.WriteLogFile("Protocol sent to get Dragged path");
                    byte[] recieveData = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref recieveData, 4);
                    int packetSize = BitConverter.ToInt32(recieveData, 0);
                    // A negative length is rejected before ReceiveSizedData would try to allocate
                    // a negative-size buffer; the exception is caught at the end of this method.
                    if (packetSize < 0)
                    {
                        throw new InvalidDataException("Invalid dragged path length: " + packetSize);
                    }
                    byte[] dataBuffer = ReceiveSizedData(packetSize);
                    App.readPathList = Encoding.UTF8.GetString(dataBuffer, 0, packetSize);
                }
                files = App.readPathList.Split(new[] { '|' });
                RPCViewerDnDLog.WriteLogFile("Dragged/Copied files path received from host: " + App.readPathList);
                try
                {
                    for (int i = 0; i < files.Count(); i++)
                    {
                        files[i] = files[i].Trim();
                    }
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception @ StartH2VDrop - Read Path : " + ex.ToString());
                }
                RPCViewerDnDLog.WriteLogFile("H2V Drop file list: " + files[0]);
                RPCViewerDnDLog.WriteLogFile("readPath count: " + (files.Count()));
                RPCViewerDnDLog.WriteLogFile("H2V Drag-1 file list: " + files[0]);
                string tmppath = string.Empty;
                tmppath = WindowsPath(files[0]);
                // Keeps everything up to and including the last backslash of the first path,
                // ignoring a trailing one. "C:\a\b\f.txt" gives "C:\a\b\", and "C:\a\sub\" gives
                // "C:\a\".
                RPCConstants.RightSourcePath = tmppath.Substring(0, tmppath.TrimEnd('\\').LastIndexOf("\\") + 1);
                Thread.Sleep(1000);

                // Fetching drop path (Left context Menu)
                RPCConstants.LeftSourcePath = App.dropPath;

                //drop path (Right context Menu)
                if (VersionCheck("7.6.37", "7.6.27") < 0 && string.IsNullOrEmpty(RPCConstants.LeftSourcePath))
                {
                    // Only hosts older than the path-request version fall back to the destination
                    // stored in the INI file.
                    RPCConstants.LeftSourcePath = ini.Read("H2VCopiedDestinationPath", "General Settings");
                }

                if ((String.IsNullOrEmpty(RPCConstants.LeftSourcePath)))
                {
                    RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                }

                // A dropPath of "<not a directory>" is not empty, so it skips the DesktopDirectory
                // fallback above and is replaced by the Desktop folder here.
                if (string.IsNullOrEmpty(RPCConstants.LeftSourcePath) || RPCConstants.LeftSourcePath == "<not a directory>")
                {
                    RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                }

                RPCViewerDnDLog.WriteLogFile("RPCConstants.LeftSourcePath1: " + RPCConstants.LeftSourcePath);
                
                RPCViewerDnDLog.WriteLogFile("RPCConstants.RightSourcePath: " + RPCConstants.RightSourcePath);

                if (files.Length > 0)
                {
                    InputList = new CArchiveList();

                    foreach (var filePath in files)
                    {
                        // Each host path is converted to a Windows-style path before it is queued,
                        // so FileTransferH2V receives backslash-separated paths.
                        InputList.add(WindowsPath(filePath));
                    }
                    if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                    ViewerTohostThread = new Thread(() => ThreadH2VDND(InputList)) ;                    
                    ViewerTohostThread.SetApartmentState(ApartmentState.STA);
                    ViewerTohostThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ StartH2VDrop : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the download on the worker thread with the same busy and free flag handling as the
        /// upload. It starts a fresh log-thread dictionary so isWebApiThreadLive only waits for
        /// this transfer's posts. Unlike the upload, a failure here is only logged.
        /// </summary>
        private void ThreadH2VDND(CArchiveList InputList)
        {
            App.IsWebSocket1Free = false;
            App.IsUdpSocket1Free = true;
            StartFTLOgAPIDict = new Dictionary<string, Thread>();
            if (App.IsEnableUdpConnection)
            {
                App.IsUdpConnection = true;
            }
            try
            {
                FileTransferH2V FileTransferObj = new FileTransferH2V(this);
                FileTransferObj.DoDownload(InputList) ;
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("FT exception " + ex.ToString()) ;
            }

            App.IsWebSocket1Free = true;
            App.IsUdpSocket1Free = true;
        }
        #endregion H2V Methods

        #region Calculate FileTransfer rate
        /// <summary>
        /// Formats a number of seconds. Below 60 it gives seconds; below 3600 it gives minutes and
        /// seconds, e.g. 125 gives 2 minutes 5 seconds. At or above 3600 it gives hours and minutes
        /// with seconds dropped: 3725 gives 62 minutes, then 1 hour 2 minutes. Unit words come from
        /// the localized strings.
        /// </summary>
        public string ConvertTime(long timeValue)
        {
            string timetoremaining = string.Empty;
            if (timeValue < 60)
            {
                timetoremaining = timeValue.ToString() + " "+strings.String_Seconds ;
            }
            else
            {
                long seconds = timeValue % 60;
                timeValue = timeValue / 60;
                if (timeValue < 60)
                {
                    timetoremaining = timeValue.ToString() + " "+strings.String_Minutes +" "+ seconds.ToString() +" "+strings.String_Seconds;
                    
                }
                else
                {
                    long minutes = timeValue % 60;
                    timeValue = timeValue / 60;
                    timetoremaining = timeValue.ToString() + " "+strings.String_Hours+" " + minutes.ToString() + " "+ strings.String_Minutes ;
                }
            }
            
            return timetoremaining;
        }

        /// <summary>
        /// Runs the native progress dialog on its own thread for downloads. Every second it reads
        /// the rate, time and path that UpdateProgress writes to the INI keys for this instance. It
        /// ends when the rate reaches 100 or CloseProgressBar marks the dialog complete. A
        /// non-numeric rate makes Convert.ToInt32 throw, and the catch then ends the dialog loop.
        /// </summary>
        private void ShowFileCopyRate(string path = "")
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                bool multipleInitSupported = false;
                // This comparison is strictly greater than, unlike the at-or-above check in
                // StartH2VDrop, so a host at exactly the threshold version re-reads the path on
                // every iteration.
                if (VersionCheck("7.6.37", "7.6.27") > 0)
                {
                    multipleInitSupported = true;
                }
                if (multipleInitSupported)
                {
                    path = ini.Read("DroppedFilePath" + App.multipleCount, "General Settings"); //Added multiple Instance changes
                }
                // Replaces the pd field so CloseProgressBar sets the completion flag on this
                // visible dialog instead of the instance created at construction.
                pd = new NativeProgressDialog();

                pd.Title = strings.Title_Pd;
                pd.CancelMessage = strings.String_Wait;
                pd.Maximum = 100;


                int currentFileSize = 0;
                string currentPath = App.dropPath.TrimEnd(new char[] { '\\' });
                pd.ShowDialog(NativeProgressDialog.PROGDLG.Normal);
                // BringFront runs on a separate STA thread so bringing the dialog forward does not
                // block this polling loop.
                Thread progress = new Thread(pd.BringFront);
                progress.SetApartmentState(ApartmentState.STA);
                progress.Start();

                while (currentFileSize < 100)
                {
                    if(WSFailed)
                    {
                        pd.Line1 = "Connection Failed";
                    }
                    System.Threading.Thread.Sleep(1000);

                    pd.Title = strings.Title_Pd;
                    string rateString = ini.Read("DroppedFileTransferRate" + App.multipleCount, "General Settings"); //Added multiple Instance changes
                    string timeString = ini.Read("DroppedFileTransferTime" + App.multipleCount, "General Settings"); //Added multiple Instance changes

                    if (!multipleInitSupported)
                    {
                        path = ini.Read("DroppedFilePath" + App.multipleCount, "General Settings"); //Added multiple Instance changes
                    }

                    if (!string.IsNullOrEmpty(rateString))
                    {
                        currentFileSize = Convert.ToInt32(rateString);
                    }

                    string path1 = App.CurrentPath;
                    string fileName = "";
                    // Strips the drop folder and its separator from the current file path: with
                    // dropPath "C:\Drop\" and current "C:\Drop\a\b.txt", currentPath is "C:\Drop"
                    // (7 characters) and fileName becomes "a\b.txt".
                    if (path1.Length > currentPath.Length)
                        fileName = path1.Substring(currentPath.Length + 1);


                    if (currentFileSize > 0)
                    {
                        pd.Line1 = strings.Line_Pd1 + "  " + fileName;
                    }
                    else
                    {
                        pd.Line1 = "Calculating time to copy the files " ;
                    }

                    if (currentFileSize > 0)
                    {
                        pd.Line2 = strings.Line_Pd2 + "  " + currentPath;
                    }
                    else
                    {
                        pd.Line2 = strings.String_CalculateTheTime;
                    }

                    if (currentFileSize > 0)
                    {
                        // These are literal comparisons, so they only match when the localized
                        // seconds word from ConvertTime is "Seconds". A value of "0 Seconds"
                        // leaves the previous time line shown, and "1 Seconds" drops the trailing
                        // 's'.
                        if (timeString != "0 Seconds")
                        {
                            if (timeString == "1 Seconds")
                            {
                                pd.Line3 = strings.Text_Timeremaining + " " + timeString.TrimEnd(new char[] { 's' });
                            }
                            else
                            {
                                pd.Line3 = strings.Text_Timeremaining + " " + timeString;
                            }
                        }
                    }
                    else
                    {
                        pd.Line3 = "";
                    }
                    pd.Value = Convert.ToUInt32(currentFileSize);


                    // After a cancel the dialog is closed and the host is told to abort, but the
                    // loop keeps polling until the transfer reports completion.
                    if (pd.HasUserCancelled)
                    {
                        RPCViewerDnDLog.WriteLogFile("User cancelled Operation");
                        pd.CloseDialog();
                        Send45();
                    }
                    if (pd.IsTransferCompleted)
                    {
                        RPCViewerDnDLog.WriteLogFile("Transfer Completed");
                        pd.Value = 100;
                        pd.CloseDialog();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ ShowFileCopyRate" + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the completion flag that ShowFileCopyRate checks once per second; the dialog closes
        /// on that loop's next pass, not immediately.
        /// </summary>
        public void CloseProgressBar()
        {
            RPCViewerDnDLog.WriteLogFile("Closing the Progress Bar");
            if (pd != null)
            {
                pd.IsTransferCompleted = true;
            }
        }
        /// <summary>
        /// Shows an error in the centre text and clears the progress and file lines; two dispatcher
        /// calls are made, both on the UI thread.
        /// </summary>
        public void UpdateDnDnCnPErrorMessage(string strErrorMsg)
        {
           
            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
            {
                CenterDropStatus.Visibility = Visibility.Collapsed;
            });
            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
           {
               DnDCenterProgress.Text = strErrorMsg;
               DnDProgress.Text = string.Empty;
               DnDFile.Text = string.Empty;
           });
        }

        /// <summary>
        /// Created with the window; ShowFileCopyRate replaces it with the dialog it shows.
        /// </summary>
        private NativeProgressDialog pd = new NativeProgressDialog();
        public string prevbackupPath = string.Empty;
        /// <summary>
        /// Called by the transfer code after each chunk. It adds currentSize to the running total
        /// and picks one of three states: in progress with elapsed time, no elapsed time yet, or
        /// done. It then updates the window and writes percentage, path and remaining time to the
        /// INI keys read by ShowFileCopyRate. A null or empty path, or a pressed stop button, only
        /// shows the centre status.
        /// </summary>
        public void UpdateProgress(string path, long currentSize, long originalSize,TimeSpan time,bool bRestore = false)
        {
            if (!string.IsNullOrEmpty(path) && !App.stopProgressOnstopClickFlag)
            {
                try
                {
                    String strDisplayString2 = string.Empty;
                    CurrentBackedUpSize += currentSize;
                    App.CurrentPath = path;
                    String DisplayString1 = string.Empty;
                    string DisplayString2 = string.Empty;
                    long percentage = 0;

                    
                    // Whole elapsed seconds built from the parts of the TimeSpan: 1 minute 5
                    // seconds gives 65. Fractions of a second are dropped.
                    long nSecond = time.Seconds + time.Minutes * 60 + time.Hours * 60 * 60 + (time.Days * 24 * 60 * 60);

                    // The division by TotalBackupSetSize below runs only here, where
                    // CurrentBackedUpSize is still below the total; with non-negative sizes, a
                    // zero total never reaches it.
                    if (CurrentBackedUpSize < TotalBackupSetSize && nSecond != 0)
                    {
                       long speed = CurrentBackedUpSize/nSecond;
                       long timeRemaining = 0;

                        // Remaining time is the bytes left divided by the average speed so far.
                        // With a total of 10,000,000, 2,000,000 done after 4 s: speed 500,000 B/s,
                        // 8,000,000 left, 16 s remaining, and 20%.
                        timeRemaining = speed > 0 ? (TotalBackupSetSize - CurrentBackedUpSize)/speed : 0;
                     
                        string timetoremaining = ConvertTime(timeRemaining);
                        IniFile inis = new IniFile("RPCSettings.ini");
                        inis.Write("DroppedFileTransferTime" + App.multipleCount, timetoremaining, "General Settings"); //Added multiple Instance changes
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                          {
                              CenterDropStatus.Visibility = Visibility.Collapsed;
                          });
                        if (prevbackupPath == string.Empty || prevbackupPath.Trim() != path.Trim())
                        {
                            prevbackupPath = path.Trim();
                        }

                        strDisplayString2 = path.Substring(path.LastIndexOf('\\') + 1);

                        percentage = CurrentBackedUpSize * 100 / TotalBackupSetSize;
                        string currentSizeInKB = ConvertSize(CurrentBackedUpSize, TotalBackupSetSize);

                        if (App.dragAndDrop || App.H2VdragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            if (bRestore)
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = strings.String_DisplayString3 + " - " + percentage + "%";
                                }
                                else
                                {
                                    DisplayString1 = strings.String_DisplayString3 +  " - "+ percentage + "%";
                                }
                            }
                            else
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = strings.String_DisplayString4 + " - " + percentage + "%";
                                }
                                else
                                {
                                    DisplayString1 = strings.String_DisplayString4 + " - " + percentage + "%";
                                }
                            }
                        }
                        DisplayString2 = strDisplayString2;


                    }
                    else if (nSecond == 0)
                    {
                        if (String.IsNullOrEmpty(path))
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                            {
                                CenterDropStatus.Visibility = Visibility.Visible;
                            });
                        }

                        if (App.dragAndDrop || App.H2VdragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            if (bRestore)
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = strings.String_DisplayString3 + "...";
                                }
                                else
                                {
                                    DisplayString1 = strings.String_DisplayString3 + "...";
                                }
                            }
                            else
                            {
                                if (App.dragAndDrop || App.H2VdragAndDrop)
                                {
                                    DisplayString1 = strings.String_DisplayString4 + "...";
                                }
                                else
                                {
                                    DisplayString1 = strings.String_DisplayString4 + "...";
                                }
                            }
                        }
                        DisplayString2 = path.Substring(path.LastIndexOf('\\') + 1);
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(path))
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                            {
                                CenterDropStatus.Visibility = Visibility.Visible;
                            });
                        }


                        string currentSizeInKB = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);

                        if (App.dragAndDrop || App.H2VdragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            long timeInSeconds = 1;
                            if (timeInSeconds > 0)
                            {
                                percentage = 100;
                                string timeinsec = ConvertTime(timeInSeconds);
                                IniFile ini1 = new IniFile("RPCSettings.ini");
                                ini1.Write("DroppedFileTransferTime" + App.multipleCount, timeinsec, "General Settings");//Added multiple Instance changes

                                currentSizeInKB = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);

                                if (bRestore)
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = strings.String_DisplayString5 + " - " + percentage + "%";
                                    }
                                    else
                                    {
                                        DisplayString1 = strings.String_DisplayString3 + " - " + percentage + "%";
                                    }
                                }
                                else
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = strings.String_DisplayString4 + " - " + percentage + "%";
                                    }
                                    else
                                    {
                                        DisplayString1 = strings.String_DisplayString4 + " - " + percentage + "%";
                                    }
                                }
                            }
                            else
                            {
                                if (bRestore)
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = strings.String_DisplayString3 + "...";
                                    }
                                    else
                                    {
                                        DisplayString1 = strings.String_DisplayString3 + "...";
                                    }
                                }
                                else
                                {
                                    if (App.dragAndDrop || App.H2VdragAndDrop)
                                    {
                                        DisplayString1 = strings.String_DisplayString4 + "...";
                                    }
                                    else
                                    {
                                        DisplayString1 = strings.String_DisplayString4 + "...";
                                    }
                                }
                            }
                            String strDisplayString3 = string.Empty;
                            if (strDisplayString2.Length > 50)
                            {
                                strDisplayString3 = strDisplayString2.Substring(0, 49) + "...";
                            }
                            else
                            {
                                strDisplayString3 = strDisplayString2;
                            }

                            DisplayString2 = strDisplayString3;
                            RPCViewerDnDLog.WriteLogFile("Drag and Drop Transfer Finished");
                        }
                        else if (App.CopyAndPaste || App.H2VCopyAndPaste)
                        {
                            long timeInSeconds = 1;
                            if (timeInSeconds > 0)
                            {
                                percentage = 100;
                                string timeinsec = ConvertTime(timeInSeconds);
                                currentSizeInKB = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);
                                
                                IniFile ini1 = new IniFile("RPCSettings.ini");
                                ini1.Write("DroppedFileTransferTime" + App.multipleCount, timeinsec, "General Settings");//Added multiple Instance changes

                                if (bRestore)
                                {
                                    DisplayString1 = strings.String_DisplayString3 + " - " + percentage + "%";
                                }
                                else
                                {
                                    DisplayString1 = strings.String_DisplayString4 + " - " + percentage + "%";
                                }
                            }
                            DisplayString2 = strDisplayString2;
                        }
                    }
                    // Integer division rounds small progress down to 0%, e.g. 50,000 of
                    // 10,000,000, and the no-time branch leaves 0 as well; both show the plain
                    // status text and the file name instead.
                    if (percentage == 0)
                    {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                            {
                                CenterDropStatus.Visibility = Visibility.Collapsed;
                            });

                            if (bRestore)
                            {
                                DisplayString1 = strings.String_DisplayString3;
                            }
                            else
                                DisplayString1 = strings.String_DisplayString4;
                            DisplayString2 = path.Substring(path.LastIndexOf('\\') + 1);

                    }
                    try
                    {
                        if (!string.IsNullOrEmpty(DisplayString1))
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                            {
                                DnDProgress.Text = DisplayString1;
                                DnDProgress.ToolTip = DisplayString1;
                                // Names longer than 50 characters are cut to 49 plus "..." for
                                // display, and the tooltip keeps the full name.
                                if (DisplayString2.Length > 50)
                                {
                                    string StrinTrim = DisplayString2.Substring(0, 49) + "...";
                                    DnDFile.Text = StrinTrim;
                                    DnDFile.ToolTip = DisplayString2;
                                }
                                else
                                {
                                    DnDFile.Text = DisplayString2;
                                    DnDFile.ToolTip = DisplayString2;
                                }
                               
                            });
                        }

                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("Exception updating comments: error " + ex.ToString());
                    }


                    // These INI writes are the channel to the progress dialog thread; the keys
                    // carry App.multipleCount so parallel instances do not overwrite each other.
                    IniFile ini = new IniFile("RPCSettings.ini");
                    ini.Write("DroppedFileTransferRate" + App.multipleCount, percentage.ToString(), "General Settings"); //Added multiple Instance changes
                    ini.Write("DroppedFilePath" + App.multipleCount, path.ToString(), "General Settings"); //Added multiple Instance changes

                    if (percentage > 0 && bProgressDailog == false && !App.dragAndDrop && !App.CopyAndPaste)
                    {
                        bProgressDailog = true;
                    }
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception updating comments: error " + ex.ToString());
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                {
                     CenterDropStatus.Visibility = Visibility.Visible;
                });
            }
        }

        #endregion Calculate FileTransfer rate

        #region Version Check
        /// <summary>
        /// LAN is offered only when connType is 1 and the host is not Linux. It also needs a
        /// Windows host at 7663 or above or a Mac host at 7711 or above, with versions read by
        /// dropping the dots, e.g. "7.6.63" gives 7663. &amp;&amp; binds tighter than ||, so each
        /// version applies only to its own OS.
        /// </summary>
        public bool VersionCheckForLAN()
        {
            if (App.IsHostLinux)
            {
                return false;
            }
            int currentCalvaBexVersion = Convert.ToInt32(App.hostVersion.Replace(".", "").Trim());
            if (App.connType == 1)
            {
                if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && currentCalvaBexVersion >= 7663 || 
                    App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && currentCalvaBexVersion >= 7711)
                    return true;
                   
            }
            return false;
        }
        
        /// <summary>
        /// UDP needs a 64-bit process and disable_ftp2p not set to "1", plus host feature version 3
        /// or above on Windows or 4 or above on Mac. Other host OS values never get UDP.
        /// </summary>
        public static bool VersionCheckForUdpSupport()
        {
            if ((Environment.Is64BitProcess) && new IniFile("RPCSettings.ini").Read("disable_ftp2p", "General Settings") != "1")
            {
                if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 3)
                    return true;
                else if (App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && RPCConstants.m_iFTHostVersion >= 4)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The transfer-log session id is used for Windows feature version 4 or above and Mac 2 or
        /// above, but never for the product name checked first.
        /// </summary>
        public bool VersionCheckForSessionID()
        {
            if (App.strProductname == "Helpdesk")
            {
                return false;
            }
            else if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 4)
            {
                return true;
            }
            else if (App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && RPCConstants.m_iFTHostVersion >= 2)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gates the second-channel protocol: Windows feature version 5 or above, Mac 3 or above.
        /// Without it Send45 falls back to OnClose, and a websocket disconnect does not end the
        /// process.
        /// </summary>
        public bool VersionCheckFor_LAN2Conn()
        {
            if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 5)
            {
                return true;
            }
            else if (App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && RPCConstants.m_iFTHostVersion >= 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same version thresholds as VersionCheckForUdpSupport but without the INI switch; it
        /// decides whether a UDP connection also sets the one-shot bSwitchToUdp signal.
        /// </summary>
        private bool VersionCheckForUDPReconnectionSupport()
        {
            if (Environment.Is64BitProcess)
            {
                if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 3)
                    return true;
                else if (App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && RPCConstants.m_iFTHostVersion >= 4)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Acks after every 25 chunks apply to Windows hosts from feature version 2 up to, but not
        /// including, the big-chunk version 6; e.g. version 4 returns true, version 6 false, and
        /// Mac hosts always return false.
        /// </summary>
        public bool VersionCheckForAckAfter25Chunk()
        {
            if (VersionCheckForBigChunkTransfer())
            {
                return false;
            }
            if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 2)
            {
                return true;
            }
           
             return false;
        }

        /// <summary>
        /// Same rule for resumed transfers, but starting at Windows feature version 3, so it holds
        /// only for versions 3 to 5.
        /// </summary>
        public  bool VersionCheckForAckAfter25ChunkForResume()
        {
             if (VersionCheckForBigChunkTransfer())
             {
                 return false;
             }

             if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 3)
             {
                 return true;
             }


            return false;
        }

        
        /// <summary>
        /// One-shot test-and-clear of the UDP switch signal: the first call after a UDP connection
        /// returns true and later calls return false. The read and the clear are two separate
        /// steps.
        /// </summary>
        public static bool SwichToUdpCheck()
        {
            if (App.bSwitchToUdp)
            {
                App.bSwitchToUdp = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the sign of comparing the host version with 7.6.63 (Windows) or 7.7.10 (Mac);
        /// Linux hosts always count as newer. Version compares parts as numbers, so "7.7.5" is
        /// below "7.7.10". A malformed hostVersion throws.
        /// </summary>
        public static int VersionCheckForManyToOne()
        {
            if (App.IsHostLinux)
            {
                return 1;
            }
            Version versionFor7623 = new Version("7.6.63");
            Version versionForRunningHost = new Version(App.hostVersion);
            if (App.ISHostMAC)
            {
                versionFor7623 = new Version("7.7.10");
            } 
            RPCViewerDnDLog.WriteLogFile("App host App.ISHostMAC :*** " + App.ISHostMAC);
            return versionForRunningHost.CompareTo(versionFor7623);
        }
        /// <summary>
        /// Compares the host version against 7.6.49 (Windows) or 7.6.34 (Mac); a result of 0 or
        /// above means the host takes the MAC-id or hostdesc identifier choice in StartConnection.
        /// </summary>
        public static int VersionCheckForUnicodeSupport()
        {
            Version versionFor7623 = new Version("7.6.49");
            Version versionForRunningHost = new Version(App.hostVersion);
            if (App.ISHostMAC)
            {
                versionFor7623 = new Version("7.6.34");
            }
            RPCViewerDnDLog.WriteLogFile("App host App.ISHostMAC :*** " + App.ISHostMAC)    ;
            return versionForRunningHost.CompareTo(versionFor7623);
        }
        /// <summary>
        /// Generic version comparison that uses the Mac threshold when the host is a Mac and the
        /// Windows one otherwise; callers test the sign of the result.
        /// </summary>
        public static int VersionCheck(string winVersion, string macVersion)
        {
            Version versionFor7623 = new Version(winVersion);
            Version versionForRunningHost = new Version(App.hostVersion);
            if (App.ISHostMAC)
            {
                versionFor7623 = new Version(macVersion);
            }
            return versionForRunningHost.CompareTo(versionFor7623);
        }

         /// <summary>
         /// Ubuntu hosts always count as newer; others are compared with 7.6.24 (Windows) or 7.6.17
         /// (Mac).
         /// </summary>
         public static int VersionCheckForAckFix()
        {
            if (RPC_FT_H_OSTYPE == (int)OSTYPE.OSTYPE_UBUNTU)
            {
                return 1;
            }
            Version versionFor7624 = new Version("7.6.24");
            Version versionForRunningHost = new Version(App.hostVersion);
            if (App.ISHostMAC)
            {
                versionFor7624 = new Version("7.6.17");
            }
            return versionForRunningHost.CompareTo(versionFor7624);
        }

         /// <summary>
         /// Only Mac hosts are compared, against 7.7.16; any other host gets -1, i.e. treated as
         /// older.
         /// </summary>
         public static int VersionCheckForRemoveEncryption()
         {
             if (App.ISHostMAC)
             {
                 Version versionForRunningHost = new Version(App.hostVersion);
                 Version versionFor7716 = new Version("7.7.16");
                 return versionForRunningHost.CompareTo(versionFor7716);
             }
             else
             {
                return -1;
             }
         }

         /// <summary>
         /// Big-chunk transfers need Windows feature version 6 or Mac 4; this also switches off the
         /// 25-chunk ack checks and tightens the UDP timing check.
         /// </summary>
         public bool VersionCheckForBigChunkTransfer()
         {
             if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 6)
             {
                 return true;
             }
             else if (App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && RPCConstants.m_iFTHostVersion >= 4)
             {
                 return true;
             }
             return false;
         }

         /// <summary>
         /// JSON enum support needs Windows feature version 7 or Mac 4.
         /// </summary>
         public bool VersionCheckForSupportJsonEnum()
         {
             if (App.host_OSType == ((int)OSTYPE.OSTYPE_WINDOWS).ToString() && RPCConstants.m_iFTHostVersion >= 7)
             {
                 return true;
             }
             else if (App.host_OSType == ((int)OSTYPE.OSTYPE_OSX).ToString() && RPCConstants.m_iFTHostVersion >= 4)
             {
                 return true;
             }
             return false;
         }
        #endregion Version Check

        #region Implementing Asynchronous Verifier
        //Added for implementing Asynchronous Verifier in Pipelining
        public void WaitForV2HChuckACK(int blockCount, ref int AdvancePacketCount, ref int AckCounter, ref Stopwatch TransferStopwatch,ref int ReceiveblockCount)
        {
            // Adaptive send window for uploads. AckCounter counts blocks sent but not yet
            // acknowledged, and AdvancePacketCount is the window size. Nothing is read until the
            // outstanding count reaches the window; then half the window, rounded up, of one-byte
            // acks is read and timed. A fast round trip grows the window, and a slow one shrinks
            // it and reads again.
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("V2H Wait for Ack Timer Start : " + blockCount + ", AdvancePacketCount : " + AdvancePacketCount + ", AckCounter : " + AckCounter + ", ReceiveblockCount : " + ReceiveblockCount);
            }

            if (AckCounter >= AdvancePacketCount)
            {
                TransferStopwatch.Reset();
                TransferStopwatch.Start();

                // Reads half the window, rounded up: a window of 5 reads 3 acks and a window of 1
                // reads 1, each with a 60-second receive timeout.
                int loopCount = (AdvancePacketCount + 1) / 2;
                for (int i = 1; i <= loopCount; i++)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("V2H Wait for Ack : " + i + ", AdvancePacketCount : " + AdvancePacketCount + ", AckCounter : " + AckCounter + ", ReceiveblockCount : " + ReceiveblockCount);
                    }

                    byte[] recieveData = new Byte[1];
                    SocketCommunication.GetInstance.Receive(ref recieveData, 1, 60000, true);
                    AckCounter = AckCounter - 1;
                    ReceiveblockCount = ReceiveblockCount + 1;

                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("V2H Ack Received : " + i + ", AdvancePacketCount : " + AdvancePacketCount + ", AckCounter : " + AckCounter + " -> " + recieveData[0]);
                    }
                }

                TransferStopwatch.Stop();
                double rtt = TransferStopwatch.Elapsed.TotalMilliseconds;
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("V2H Ack Received Timer End : " + blockCount + ", rtt : " + rtt + ", AdvancePacketCount : " + AdvancePacketCount + ", AckCounter : " + AckCounter);
                }

                int max_wait_time = 1000;
                // The time limit is 1000 ms, but only 500 ms while two or more blocks are still
                // unacknowledged, so a backlog shrinks the window sooner.
                if (AckCounter >= 2)
                {
                    max_wait_time = 500;
                }
                if (rtt < max_wait_time)
                {
                    // Growth is one step per fast round and capped at 10; e.g. a window of 4 with
                    // two acks read in 300 ms and two still outstanding (limit 500) becomes 5.
                    if (AdvancePacketCount < 10)
                    {
                        AdvancePacketCount = AdvancePacketCount + 1;

                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Increase AdvancePacketCount : " + AdvancePacketCount);
                        }
                    }
                }
                else
                {
                    if (AdvancePacketCount > 1)
                    {
                        // The window shrinks by one plus each full 100 ms over the limit. With a
                        // window of 6, after reading 3 acks in 1350 ms with 3 still outstanding
                        // (limit 500), the factor is 850 / 100 + 1 = 9 and the window drops to 1.
                        int factor = ((int)(rtt - max_wait_time) / 100) + 1;
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Decrease AdvancePacketCount delay : " + factor);
                        }
                        if (AdvancePacketCount - factor > 1)
                        {
                            AdvancePacketCount = AdvancePacketCount - factor;
                        }
                        else
                        {
                            AdvancePacketCount = 1;
                        }

                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Decrease AdvancePacketCount : " + AdvancePacketCount);
                        }
                        // The recursive call reads more acks only while the outstanding count is
                        // still at or above the smaller window; a window already at 1 is not
                        // shrunk and not re-read.
                        WaitForV2HChuckACK(blockCount, ref AdvancePacketCount, ref AckCounter, ref TransferStopwatch, ref ReceiveblockCount);
                    }
                }
            }
            else
            {
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("V2H Skip ACK Read");
                }
            }
        }

        public void WaitForV2HChuckEndACK(int blockCount, ref int AckCounter, ref int ReceiveblockCount)
        {
            // Drains every outstanding ack at the end of a transfer, one byte each with a
            // 60-second timeout; with AckCounter 0 nothing is read.
            for (int i = AckCounter; i >= 1; i--)
            {
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("V2H Wait for Ack End : " + blockCount + ", AckCounter : " + AckCounter + ", : " + i + ", ReceiveblockCount : " + ReceiveblockCount);
                }

                byte[] recieveData = new Byte[1];
                SocketCommunication.GetInstance.Receive(ref recieveData, 1, 60000, true);

                AckCounter = AckCounter - 1;
                ReceiveblockCount = ReceiveblockCount + 1;
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("V2H Ack End Received : " + blockCount + ", : " + i + " -> " + recieveData[0]);
                }
            }
        }
        #endregion Implementing Asynchronous Verifier

        #region Calculate Buffer Size
        /// <summary>
        /// Chunk size for transfers: 600 KiB only for big-chunk hosts when the websocket retry path
        /// was not taken, otherwise 50 KiB.
        /// </summary>
        public int GetBufferSize()
        {
            if (VersionCheckForBigChunkTransfer() && !App.bUseOldWebsocket)
            {
                return 600 * 1024;//614400
            }

            return 50 * 1024;//51200
        }

        /// <summary>
        /// For big-chunk hosts the UDP connection time must be between 1 and 1399 ms: 1400 or 0
        /// returns false. Older hosts accept any value.
        /// </summary>
        private bool GetResponseTimeAndIsUDPFast(int UDPConnectionTime)
        {
            if (VersionCheckForBigChunkTransfer())
            {
                if (UDPConnectionTime > 0 && UDPConnectionTime < 1400)
                {
                    return true ;
                }
                else
                {
                    return false ;
                }
            }
            return true ;
        }

        /// <summary>
        /// Measures a UDP round trip with the UDP_RTT opcode, a 4-byte length and a 100 KiB random
        /// payload, then waits for a one-byte reply. It returns the elapsed milliseconds, or -1
        /// when any step throws.
        /// </summary>
        private int GetResponseTimeForUDP()
        {
            try
            {
                int rtt_test_size = 100 * 1024;
                Random rndRTT = new Random();
                // Create a byte array and populate it with a bunch of random bytes.
                byte[] bytesRTT = new byte[rtt_test_size];
                using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
                {
                    // Fill the array with a random value.
                    rngCsp.GetBytes(bytesRTT);
                }

                Stopwatch sw = new Stopwatch();
                sw.Start();

                byte[] sendData = new byte[1];
                sendData[0] = (byte)Protocol.UDP_RTT;
                udpsocket.SendData(sendData, 1);
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("UDP RTT Sent " + (int)Protocol.UDP_RTT);
                }
                byte[] sendSizeData = BitConverter.GetBytes(bytesRTT.Length);

                udpsocket.SendData(sendSizeData, 4);
                udpsocket.SendData(bytesRTT, bytesRTT.Length);

                byte[] recieveData = new Byte[1];
                udpsocket.RecieveDataAsBinary(ref recieveData, 1, 0);
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("UDP RTT Received : " + recieveData[0]);
                }

                sw.Stop();

                //Calculate rtt
                int rtT = (int)sw.Elapsed.TotalMilliseconds;
                RPCViewerDnDLog.WriteLogFile("URTT : " + rtT);
                return rtT;
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ GetResponseTimeForUDP : " + ex.ToString());
            }
            return -1;
        }
        #endregion Calculate Buffer Size

        /// <summary>
        /// Flushes buffered JSON log entries when there are more than count of them, session ids
        /// are supported, and the product name is not the excluded one. The entries are copied and
        /// App.JsonArray is cleared, so each entry is sent once. They are joined into a JSON array,
        /// written to a file in the folder from Path.INI, and posted by a new thread tracked in
        /// StartFTLOgAPIDict.
        /// </summary>
        public void WebAPIThreadLaunch(string LogType, int count = 0)
        {

            string JsonFilePath;
            if (App.JsonArray.Count > count && VersionCheckForSessionID() && App.strProductname != "Helpdesk")
            {
                APILOgCount++;
                RPCViewerDnDLog.WriteLogFile("WEB API Thread Count : " + APILOgCount + " ///  File Count : " + App.JsonArray.Count() + " /// LogType : " + LogType);
                IniFile ini = new IniFile("Path.INI");

                List<string> listFTSFilesOnly = new List<string>(App.JsonArray);
                App.JsonArray.Clear();

                // Entries are joined as raw text, so each must already be valid JSON: {"a":1} and
                // {"b":2} give [{"a":1},{"b":2}], and an empty list would give [].
                string output = "[";

                foreach (string singleFTJson in listFTSFilesOnly)
                {
                    output += singleFTJson + ",";
                }

                output = output.TrimEnd(',') + "]";

                string path = ini.Read("path", "Path");
                string file = RPCConstants.RandomString(4) + "_ftdnd.json";
                // The folder path and file name are joined without a separator, so the stored path
                // must end with one; the four random characters keep files from concurrent
                // launches apart.
                JsonFilePath = path + file;
                File.WriteAllText(@JsonFilePath, output);


                string threadKey = "LOgAPI" + APILOgCount.ToString();
                Thread thrdLOgAPI = new Thread(() => { this.StartFTLOgAPI(JsonFilePath, LogType); });
                thrdLOgAPI.SetApartmentState(ApartmentState.STA);
                thrdLOgAPI.Start();
                StartFTLOgAPIDict.Add(threadKey, thrdLOgAPI);
            }
        }

        /// <summary>
        /// Reads the temporary JSON file into memory and deletes it before posting, so the file
        /// does not remain even if the post fails. It builds the query from GetPostData and posts
        /// to the fixed log endpoint under FTLogAPICall_lock. A missing session id gives an empty
        /// query and the post is skipped.
        /// </summary>
        public void StartFTLOgAPI(string JsonFilePath, string LogType)
        {
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("Json Filename - [" + JsonFilePath + "]");
            }

            string readTextJson = File.ReadAllText(@JsonFilePath);

            try
            {
                try
                {
                    File.Delete(@JsonFilePath);
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception while deleting json file : [" + ex.ToString() + "]");
                }

                string postData = GetPostData(LogType);

                if (!string.IsNullOrEmpty(postData))
                {
                    string sFTLOGResponse = string.Empty;

                    string webAPIURL = "https://web1.calvabex.example/rpcnew/api/v2/filetransfer/logs?" + postData;

                    lock (FTLogAPICall_lock)
                    {
                        ExecutePostURL(webAPIURL, readTextJson, ref sFTLOGResponse);
                    }
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("StartFTLogAPI Postdata is Empty");
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("E @ StartFTLogAPI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Posts the JSON body with a 30-second timeout and returns true only for HTTP 200, storing
        /// the body in response. Proxy credentials come from the INI file and the user agent
        /// carries ProductVersion. On a WebException the error body is logged and, if it parses as
        /// WEBAPIExecptionClass, its status and first error description are logged too.
        /// </summary>
        bool ExecutePostURL(string baseURL, string filesPostData, ref string response)
        {
            bool success = false;
            try
            {
                string Proxy_uname = string.Empty;
                string Proxy_password = string.Empty;

                GetProxyCredentials(ref Proxy_uname, ref Proxy_password);

                // allow only TLS 1.2
                IniFile ini = new IniFile("RPCSettings.ini");
                string version = ini.Read("ProductVersion", "General Settings");
                // Both the protocol and the certificate callback are process-wide settings in
                // ServicePointManager, so they also apply to any other HTTPS request made by this
                // process afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseURL);
                request.Timeout = 30000;
                request.Method = "POST";

                // The request keeps its default proxy and only adds the credentials from the INI
                // file, which are empty strings when no proxy type is configured.
                IWebProxy proxy = request.Proxy;
                request.Proxy = proxy;

                proxy.Credentials = new System.Net.NetworkCredential(Proxy_uname, Proxy_password);

                byte[] byteArray = Encoding.UTF8.GetBytes(filesPostData);

                request.ContentType = "application/json";
                request.ContentLength = byteArray.Length;
                request.UserAgent = "CalvaBex Windows:" + version;

                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();

                using (HttpWebResponse wr = (HttpWebResponse)request.GetResponse())
                {
                    if ((wr != null) && (wr.StatusCode == HttpStatusCode.OK))
                    {
                        StreamReader sr = new StreamReader(wr.GetResponseStream());
                        response = sr.ReadToEnd();

                        RPCViewerDnDLog.WriteLogFile("ExecutePostURL response : - [" + response + "]");
                        success = true;
                        wr.Close();
                        sr.Close();
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("ExecutePostURL webAPIExecption 1 : NO INTERNET");
                    }
                }
            }
            catch (WebException ex)
            {
                RPCViewerDnDLog.WriteLogFile("ExecutePostURL WebException");
                try
                {
                    if (ex != null)
                    {
                        RPCViewerDnDLog.WriteLogFile("ExecutePostURL WebException : " + ex.ToString());
                        if (ex.Response != null)
                        {
                            using (Stream stream = ex.Response.GetResponseStream())
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string webAPIexception = reader.ReadToEnd();
                                RPCViewerDnDLog.WriteLogFile("ExecutePostURL webAPIException 2 : " + webAPIexception);
                                WEBAPIExecptionClass webAPIExecptionObject = null;
                                try
                                {
                                    webAPIExecptionObject = JsonConvert.DeserializeObject<WEBAPIExecptionClass>(webAPIexception);
                                }
                                catch (Exception) { }

                                if (webAPIExecptionObject != null)
                                {
                                    RPCViewerDnDLog.WriteLogFile("ExecutePostURL webAPIExecptionStatus : " + webAPIExecptionObject.status);
                                    if (webAPIExecptionObject.errors != null && webAPIExecptionObject.errors.Count > 0)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("ExecutePostURL webAPIExecptionError : " + webAPIExecptionObject.errors[0].description);
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception excp)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception @ ExecutePostURL WebException " + excp.ToString());
                }

            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ ExecutePostURL " + ex.ToString());
                return success;
            }
            return success;
        }

        /// <summary>
        /// Set in StartConnection from the launch source; used as token_owner in both the websocket
        /// URL and the log post query.
        /// </summary>
        public string OwnerTopicID = string.Empty;

        /// <summary>
        /// Builds the URL-encoded query for the log post: session id, viewer token, token owner,
        /// viewer topic, transfer type, and a fixed status of SUCCESS. It returns an empty string
        /// when no session id was stored, which makes StartFTLOgAPI skip the post.
        /// </summary>
        private string GetPostData(string LogType)
        {
            string postData = string.Empty;
            IniFile ini1 = new IniFile("RPCSettings.ini");
            string SessionID = ini1.Read("FTSessionID", App.hostMacID);
            string UserName = ini1.Read("Username", "DesktopIconClick");
            string myPT = ini1.Read(UserName, "AT");
            string viewerAT = ini1.Read("ViewerAT", "AT");
            if (!String.IsNullOrEmpty(SessionID))
            {
                postData = HttpUtility.UrlEncode("session_id") + "=" + HttpUtility.UrlEncode(SessionID)
                                 + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAT)
                                 + "&" + HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID)
                                 + "&" + HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(myPT)
                                 + "&" + HttpUtility.UrlEncode("transfer_type") + "=" + HttpUtility.UrlEncode(LogType)
                                 + "&" + HttpUtility.UrlEncode("Trasnfer_status") + "=" + HttpUtility.UrlEncode("SUCCESS");
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("GetPostData - SessionID is empty");
            }

            return postData;
        }


        /// <summary>
        /// Blocks the caller until every log-post thread still running has finished, so exit paths
        /// call it before ending the process. It is skipped entirely when session ids are not
        /// supported, the same gate that stops threads from being launched.
        /// </summary>
        public void isWebApiThreadLive()
        {
            if (VersionCheckForSessionID())
            {
                foreach (KeyValuePair<string, Thread> entry in StartFTLOgAPIDict)
                {
                    if (entry.Value != null)
                    {
                        if (entry.Value.IsAlive)
                        {
                            entry.Value.Join();
                        }
                    }
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WEB API LOG Thread Completed : " + entry.Key);
                    }
                }
            }

        }
        /// <summary>
        /// Certificate callback for the log posts: it accepts a server certificate only when
        /// SslPolicyErrors is None and rejects everything else.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("Certificate validation error - RPCWebC");
                    // Do not allow this client to communicate with unauthenticated servers.
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Overload used by ExecutePostURL: it fills the user name and password only for proxytype
        /// "1" or "2" and otherwise leaves the caller's values untouched.
        /// </summary>
        public void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            IniFile ini = new IniFile("RPCSettings.ini");

            string proxytype = ini.Read("proxytype", "Proxy Settings");

            if (proxytype == "1" || proxytype == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }
        #region viewer close
        /// <summary>
        /// Shutdown sequence, guarded by the static bCloseFT so later callers return at once. It
        /// sets the stop flags and waits 1 second so worker threads can notice them, then closes
        /// the transports. It posts and waits for the pending logs of the current direction, aborts
        /// the worker and exits. If a step throws, the catch shuts down through the dispatcher
        /// instead.
        /// </summary>
        public void OnClose()
        {
            if (bCloseFT == true)
            {
                return;
            }
            RPCViewerDnDLog.WriteLogFile("DND FT Close()");
            try
            {
                bCloseFT = true;
                App.H2VFTClose = true;
                App.stopFT = true;
                System.Threading.Thread.Sleep(1000);

                if (handler != null)
                {
                    handler.Close();
                }
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }

                if (ViewerToHost)
                {
                    WebAPIThreadLaunch("UPLOAD");
                }
                else if (HostToViewer)
                {
                    WebAPIThreadLaunch("DOWNLOAD");
                }

                isWebApiThreadLive();
                RPCViewerDnDLog.WriteLogFile("Closing The DND ");

                if (ViewerTohostThread != null)
                {
                    if (ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                }
                HostToViewer = false;
                ViewerToHost = false;
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                                               {
                                                   System.Windows.Application.Current.Shutdown();
                                                   Process.GetCurrentProcess().Kill();
                                               });
            }
            System.Environment.Exit(0);
            // Reached only if Environment.Exit returns by throwing; it then shuts down and kills
            // the process on the UI thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                                        {
                                            RPCViewerDnDLog.WriteLogFile("User cancelled Operation - Closing DND-Viewer");
                                            System.Windows.Application.Current.Shutdown();
                                            Process.GetCurrentProcess().Kill();
                                        });
        }

        /// <summary>
        /// Sends close byte 37 over the current transport unless the close is for a download; send
        /// errors are ignored because the connection may already be gone.
        /// </summary>
        public void CloseFTWindow(bool bH2VClose = false)
        {
            if (!bH2VClose)
            {
                byte[] dataToSent = new byte[1];
                dataToSent[0] = Convert.ToByte(37);
                try
                {
                    SocketCommunication.GetInstance.Send(dataToSent, 1);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// UI-thread handler for the close control. It shows a stopping message that depends on the
        /// mode and starts a 10-second DispatcherTimer that calls OnClose. The timer would tick
        /// again every 10 seconds, but OnClose exits or returns early through bCloseFT.
        /// </summary>
        private void V2HDragDropClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                App.stopProgressOnstopClickFlag = true;// keeps other threads from updating the progress UI after a cancel

                CenterDropStatus.Visibility = Visibility.Visible;
                if (App.dragAndDrop || App.H2VdragAndDrop)
                {
                    DnDCenterProgress.Text = strings.TextBlock_DnDCenterProgress_4;
                    DnDProgress.Text = strings.TextBlock_DnDCenterProgress_4;
                }
                else
                {
                    DnDCenterProgress.Text = strings.TextBlock_DnDCenterProgress_5;
                    DnDProgress.Text = strings.TextBlock_DnDCenterProgress_5;
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ V2HDragDropClose_MouseDown [" + ex.ToString() + "]");
            }
            System.Windows.Threading.DispatcherTimer timerHostFileTransferTime = new System.Windows.Threading.DispatcherTimer();
            timerHostFileTransferTime.Interval = TimeSpan.FromSeconds(10); // configured for 10 seconds
            timerHostFileTransferTime.Tick += new EventHandler(timer_Tick);
            timerHostFileTransferTime.Start();
        }

        /// <summary>
        /// Shared tick handler for the auth-failure, close-button and retry-exhausted timers; all
        /// of them end in OnClose.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            OnClose();
        }

        #endregion viewer close

        private void V2HDragDropClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void V2HDragDropClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        /// <summary>
        /// DragMove lets the user drag the window by its body; it throws if the left button is no
        /// longer pressed, so the error is only logged.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ Window_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Asks the host to close over the second channel, only when the host supports it. connType
        /// 1 or 3 sends byte 47 on the second LAN socket. connType 2, 4 or 6 sends the decimal text
        /// of CLOSE_REQUEST_FROM_HOST over the websocket. Send errors are logged and nothing else
        /// happens.
        /// </summary>
        public void Send47()
        {
            if (VersionCheckFor_LAN2Conn() )
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (LANSecondSocket != null)
                    {
                        if (LANSecondSocket.Connected)
                        {
                            try
                            {
                                byte[] sendData11 = new byte[1];
                                sendData11[0] = Convert.ToByte(47);
                                LANSecondSocket.Send(sendData11, 1, SocketFlags.None);
                                RPCViewerDnDLog.WriteLogFile("Send 47 - Close Host Protocol - LAN");
                            }
                            catch (Exception ex)
                            {
                                RPCViewerDnDLog.WriteLogFile("Couldnot send close to Host as the socket was closed : Exception :- " + ex);
                            }
                        }
                    }
                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    if (webSock != null)
                    {
                        if (webSock.isConnected)
                        {
                            try
                            {

                                int closeRequestHost = (int)Protocol.CLOSE_REQUEST_FROM_HOST;
                                string message = closeRequestHost.ToString() ;
                                webSock.SendData(message);
                                RPCViewerDnDLog.WriteLogFile("Send 47 - Close Host Protocol - WebSocket");
                            }
                            catch (Exception ex)
                            {
                                RPCViewerDnDLog.WriteLogFile("Couldnot send close to Host as the WebSocket was closed : Exception :- " + ex);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tells the host to abort the transfer, the way Send47 sends close, but with byte 45 or
        /// the ABORT_FTP text. The LAN path waits 1 second after sending. Hosts without
        /// second-channel support cannot receive this, so the viewer closes itself through OnClose
        /// instead.
        /// </summary>
        public void Send45()
        {
            
            if (VersionCheckFor_LAN2Conn() )
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (LANSecondSocket != null)
                    {
                        if (LANSecondSocket.Connected)
                        {
                            try
                            {
                                byte[] sendData11 = new byte[1];
                                sendData11[0] = Convert.ToByte(45);
                                LANSecondSocket.Send(sendData11, 1, SocketFlags.None);
                                RPCViewerDnDLog.WriteLogFile("Sent 45 - [H2V Abort Protocol - LAN]");
                                Thread.Sleep(1000);
                                RPCViewerDnDLog.WriteLogFile("Second connection Closed.");
                            }
                            catch (Exception ex)
                            {
                                RPCViewerDnDLog.WriteLogFile("Couldnot send close to Host as the socket was closed : Exception :- " + ex);
                            }
                        }
                    }
                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    if (webSock != null)
                    {
                        if (webSock.isConnected)
                        {
                            try
                            {

                                int closeRequestHost = (int)Protocol.ABORT_FTP;
                                string message = closeRequestHost.ToString() ;
                                webSock.SendData(message);
                                RPCViewerDnDLog.WriteLogFile("Sent 45 - [H2V Abort Protocol - WebSocket]");
                            }
                            catch (Exception ex)
                            {
                                RPCViewerDnDLog.WriteLogFile("Couldnot send close to Host as the WebSocket was closed : Exception :- " + ex);
                            }
                        }
                    }
                }
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("H2V Abort - Old Viewer");
                OnClose();
            }
            
        }

        /// <summary>
        /// When the space check is on and there is no destination permission issue, it reads one
        /// status byte from the host; 0 sets abortInsufficientSpace, and any other value leaves it
        /// as it was.
        /// </summary>
        public void ReceiveSpaceDetails()
        {
            if (App.CheckForInsufficientSpace && (!App.V2HDestPerIssue))
            {
                byte[] recieveData = new Byte[1];
                SocketCommunication.GetInstance.Receive(ref recieveData, 1);
                if (recieveData[0] == 0)
                {
                    App.abortInsufficientSpace = true;
                }
            }
        }

        /// <summary>
        /// Retry helper for transfer loops. While nRetryCount is below 20 it increments the count,
        /// sets Retry, closes both transports, sleeps 5 seconds and returns false. So up to 20
        /// retries take about 100 seconds of waiting. Once the count reaches 20 it sets Retry false
        /// and abortFT, closes everything, shows the failure and ends the process, returning true
        /// only if the process survives that.
        /// </summary>
        public bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {
            if (nRetryCount < 20)
            {
                nRetryCount = nRetryCount + 1;
                Retry = true;
                if (handler != null)
                {
                    handler.Close();
                }
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                Thread.Sleep(5 * 1000);
                return false;
            }
            else
            {
                Retry = false;
                App.abortFT = true;
                if (handler != null)
                {
                    handler.Close();
                }
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
            {
                DnDCenterProgress.Text = strings.TextBlock_DnDCenterProgress_2;
                DnDProgress.Text = string.Empty;
                DnDFile.Text = string.Empty;
            });
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                {
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                });
                // The 10-second close timer is only reached if the dispatcher shutdown and kill
                // above return.
                System.Windows.Threading.DispatcherTimer timerHostFileTransferTime = new System.Windows.Threading.DispatcherTimer();
                timerHostFileTransferTime.Interval = TimeSpan.FromSeconds(10); // configured for 10 seconds
                timerHostFileTransferTime.Tick += new EventHandler(timer_Tick);
                timerHostFileTransferTime.Start();
                return true;
            }
        }
        #region FIleTransfer Convert Size

        /// <summary>
        /// Formats progress as the current size with a localized unit string, followed by the total
        /// size with a B, KB, MB or GB suffix and a period. Each division by 1024 is rounded to two
        /// decimals before the next unit test: 1,048,575 bytes is 1023.999 KB, which rounds to
        /// 1024.00, so it is shown as 1 MB. Zero sizes, or a current size above the total, return
        /// the localized fallback text.
        /// </summary>
        private string ConvertSize(long currentSize, long originalSize)
        {
            string currentPercentageStr = string.Empty;
            StringBuilder strFormatted = new StringBuilder();
            if (currentSize != 0 && originalSize != 0 && currentSize <= originalSize)
            {
                long currentFormatted = currentSize;
                if (currentFormatted < 1024) // Less than 1 KB
                {
                    strFormatted.Append(currentFormatted.ToString() + " " + strings.String_Boutof+ " ");
                }
                else
                {
                    decimal tempConverted = Convert.ToDecimal(currentFormatted);
                    tempConverted = Math.Round(tempConverted / 1024, 2);
                    if (tempConverted < 1024) // In KB
                    {
                        strFormatted.Append(tempConverted.ToString() + " "+strings.String_KBoutof + " ");
                    }
                    else
                    {
                        tempConverted = Math.Round(tempConverted / 1024, 2);
                        if (tempConverted < 1024) // In MB
                        {
                            strFormatted.Append(tempConverted.ToString() + " "+strings.String_MBoutof+" ");
                        }
                        else // In GB
                        {
                            tempConverted = Math.Round(tempConverted / 1024, 2);
                            strFormatted.Append(tempConverted.ToString() + " "+strings.String_GBoutof+" ");
                        }
                    }
                }

                long originalFormatted = originalSize;
                if (originalFormatted < 1024) // Less than 1 KB
                {
                    strFormatted.Append(originalFormatted.ToString() + " B.");
                }
                else
                {
                    decimal tempConverted = Convert.ToDecimal(originalFormatted);

                    tempConverted = Math.Round(tempConverted / 1024, 2);
                    if (tempConverted < 1024) // In KB
                    {
                        strFormatted.Append(tempConverted.ToString() + " KB.");
                    }
                    else
                    {
                        tempConverted = Math.Round(tempConverted / 1024, 2);
                        if (tempConverted < 1024) // In MB
                        {
                            strFormatted.Append(tempConverted.ToString() + " MB.");
                        }
                        else // In GB
                        {
                            tempConverted = Math.Round(tempConverted / 1024, 2);
                            strFormatted.Append(tempConverted.ToString() + " GB.");
                        }
                    }
                }
            }
            currentPercentageStr = strFormatted.ToString();
            if (currentPercentageStr == String.Empty)
            {
                currentPercentageStr = strings.String_strFormatted ;
            }
            return currentPercentageStr;
        }
        #endregion
        /// <summary>
        /// Shows a message in the centre and progress lines only in a transfer mode, and returns
        /// whether it did.
        /// </summary>
        public bool DispatcherUIUpdate(string textMessage)
        {
            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
            {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate()
                {
                    DnDCenterProgress.Text = textMessage;
                    DnDProgress.Text = textMessage;
                    DnDFile.Text = "";
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a host path to Windows form; paths from Windows hosts pass through unchanged.
        /// Otherwise '/' becomes '\' and leading backslashes are removed. Ubuntu paths stop there.
        /// For other hosts, a colon is inserted before the first backslash when there is none:
        /// "/Users/a/f.txt" becomes "Users:\a\f.txt", and a single letter "C" becomes "C:\". The
        /// root "/" becomes "\" and is returned unchanged.
        /// </summary>
        public string WindowsPath(string filepath)
        {
            if (RPC_FT_H_OSTYPE == (int)OSTYPE.OSTYPE_WINDOWS)
            {
                return filepath;
            }

            if (filepath.Contains('/'))// in case of copy and paste filepath is with ':' and '/' is to replace to get the windows path
            {
                filepath = filepath.Replace("\\", "").Replace(":", "");
            }
            filepath = filepath.Replace('/', '\\');
            if (filepath != "\\")
            {

                filepath = filepath.TrimStart('\\');
                if (RPC_FT_H_OSTYPE == (int)OSTYPE.OSTYPE_UBUNTU)
                {
                    return filepath;
                }
                if (!filepath.Contains(':'))
                {
                    int indexBackSlash = filepath.IndexOf('\\');
                    if (indexBackSlash != -1)
                    {
                        filepath = filepath.Insert(indexBackSlash, ":");
                    }
                    else if (filepath.Length == 1)
                    {
                        filepath = filepath.Insert(1, ":");
                        filepath = filepath.Insert(2, "\\");
                    }
                }
            }

            return filepath;
        }
    }
}
