using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Windows.Input;
using System.Diagnostics;
using System.Text;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using System.Windows.Threading;
using System.Management;
using System.Printing;
using System.Collections.Concurrent;
using System.Windows.Documents;
using System.Security.AccessControl;
using System.Security.Principal;
using Newtonsoft.Json;
using Spire.Pdf;
using Spire.Pdf.Exporting.XPS.Schema;
using ObbeZa.Common;
using ObbeZa.Properties;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// This function is to switch to tcp by the Viewer if any lan conn issue occurs.
        /// </summary>
        private bool SwitchToTCPForLanFailCase(ref int retryCount)
        {
            // Polls IsLanConnSuccess, which is set elsewhere, every 100 ms until the LAN attempt
            // succeeds or a tick limit passes. Returns true only when the caller should retry over
            // TCP, with connType already set to TCP. retryCount is passed by ref, so the count
            // carries over between the caller's repeated calls.
            try
            {
                long WaitCounter = 0;
                while (!IsLanConnSuccess)
                {
                    Thread.Sleep(100);
                    WaitCounter += 1;
                    // WAN_TCP gets no TCP fallback here: after more than 30 ticks (about 3.1 s) it
                    // reports the failure and gives up, and continue skips the retry counting
                    // below.
                    if (App.connType == (int)ConnectionType.WAN_TCP)
                    {
                        if (WaitCounter > 30)
                        {
                            UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                            // Mouse.OverrideCursor belongs to the UI thread, so it is reset
                            // through the dispatcher before the method reports failure.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            });
                            return false;
                        }
                        continue;
                    }

                    // The limits differ by host type: more than 100 ticks (about 10 s) for a Mac
                    // host and more than 20 (about 2 s) for other hosts.
                    if ((App.ISHostMAC && WaitCounter > 100) || (!App.ISHostMAC && WaitCounter > 20))
                    {
                        retryCount += 1;
                        // Checked with ==, so from a starting count of 0 the first two timeouts
                        // switch to TCP and the third gives up. For example, a retryCount of 2 on
                        // entry becomes 3 and returns false.
                        if (retryCount == 3)
                        {
                            UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                            {
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            });
                            return false;
                        }
                        //To close previously started LAN thread
                        EventWaitHandle FT_evh1;
                        // Opens a named, system-wide manual-reset event and sets it, so every
                        // waiter on EVENT_REMOTE_FT_RETRY is released and the event stays
                        // signalled until something resets it.
                        FT_evh1 = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_REMOTE_FT_RETRY);
                        FT_evh1.Set();

                        System.Threading.Thread.Sleep(1000);
                        RPCFTLog.WriteLogFile("FT-Initiator : Connection trying through TCP.");
                        App.connType = (int)ConnectionType.TCP;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SwitchToTCPForLanFailCase : " + ex.ToString());
            }
            // Reached after an exception, and also when the loop ends because IsLanConnSuccess
            // became true. In both cases the caller gets false.
            return false;
        }

        #region NETWORKING

        /// <summary>
        /// This function is to Get the Viewer IP Address
        /// </summary>
        /// <returns>String value with the IP address</returns>
        public string GetLocalIPAddress()
        {
            string localIP = "";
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
                RPCFTLog.WriteLogFile("Exception while fetching address: " + ex.ToString());
            }

            return localIP;
        }

        #endregion "NETWORKING"

        /// <summary>
        /// The General Flow of this programm is initialized in this method.
        /// </summary>
        public void InitializeGeneralFlow(bool reconection = false)
        {
            // Handles both first connection and reconnection. The handshake through
            // ProtocolExchange is started here only when reconection is true, so a first
            // connection leaves that step to its caller.
            try
            {
                RPCFTLog.WriteLogFile("InitializeGeneralFlow reconection: " + reconection + ", connType : " + App.connType);
                App.suiteLaunch = true;

                // These flags are cleared before any attempt, so a success left over from an
                // earlier session cannot end the proxy loop or skip the WebSocket path.
                IsWSConnSuccess = false;
                IsLanConnSuccess = false;
                LANFailed = false;

                bSessionSwitchedToUDP = false;
                bRecievedUDPResposnseFromHost = false;

                IniFile ini = new IniFile("RPCSettings.ini");

                if (App.connType == (int)ConnectionType.WAN_TCP)
                {
                    // The outcome is read from IsLanConnSuccess afterwards. If it stays false,
                    // connType is overwritten with WAN and the broker path runs.
                    InitializeSuiteFTLanConnection(App.IP);
                }

                if (!IsLanConnSuccess)
                {
                    App.connType = (int)ConnectionType.WAN;
                    // The queue sets the order in which proxy numbers are tried; see
                    // InitializeBestProxyNumberQueue for the rotation.
                    Queue<int> proxyNumQueue = InitializeBestProxyNumberQueue();
                    int proxyNum = GetNextBestProxyNumber(ref proxyNumQueue);
                    // The queue always ends with 6, and GetNextBestProxyNumber returns 6 once it
                    // is empty, so the loop stops when the queue is used up. It also stops as soon
                    // as IsWSConnSuccess or IsHostLogOffState becomes true.
                    while (proxyNum <= 5 && (!IsWSConnSuccess && !IsHostLogOffState))
                    {
                        string proxyname = GetBestProxyToConnect(proxyNum);
                        RPCFTLog.WriteLogFile("InitializeGeneralFlow vproxy : " + proxyname);
                        // On a first connection, a proxy whose name matches viewerFTBestProxy is
                        // skipped once. The field is cleared in both branches, so it affects at
                        // most one pass.
                        if (!string.IsNullOrEmpty(viewerFTBestProxy))
                        {
                            if (proxyname == viewerFTBestProxy && !reconection)
                            {
                                RPCFTLog.WriteLogFile("InitializeGeneralFlow skip vproxy as previous proxy is same : " + proxyname);
                                viewerFTBestProxy = string.Empty;
                                // continue bypasses the GetNextBestProxyNumber call at the bottom
                                // of the loop, so proxyNum is unchanged. The next pass asks
                                // GetBestProxyToConnect for the same number, now with
                                // viewerFTBestProxy empty.
                                continue;
                            }
                            else
                            {
                                viewerFTBestProxy = string.Empty;
                            }
                        }

                        Stopwatch stopwatch = new Stopwatch();
                        stopwatch.Start();
                        // On success the client WebSocket is initialised. The loop condition then
                        // depends on IsWSConnSuccess, not on this return value.
                        if (WebsockBroker(proxyname, reconection))
                        {
                            RPCFTLog.WriteLogFile("InitializeClientSocketForWebSocket 2 : " + proxyNum.ToString());

                            InitializeClientSocketForWebSocket(true);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Broker Connection Failed : " + proxyNum.ToString());
                            // Each failed broker attempt is padded to at least 20 s. A failure
                            // after 3,500 ms sleeps 16,500 ms before the next proxy, while a
                            // failure after 25 s moves on at once.
                            if (stopwatch != null && stopwatch.IsRunning)
                            {
                                stopwatch.Stop();
                                int elapsedTime = (int)stopwatch.Elapsed.TotalMilliseconds;
                                stopwatch = null;
                                if (elapsedTime < 20000)
                                {
                                    int waitTimeToHitOtherBroker = 20000 - elapsedTime;
                                    if (waitTimeToHitOtherBroker > 0)
                                    {
                                        System.Threading.Thread.Sleep(waitTimeToHitOtherBroker);
                                    }
                                }
                            }
                            RPCFTLog.WriteLogFile("Broker Connection Retrying : " + proxyNum.ToString());
                        }
                        // Only the success path reaches here with a running stopwatch; on failure
                        // it was already stopped and set to null above.
                        if (stopwatch != null && stopwatch.IsRunning)
                        {
                            stopwatch.Stop();
                            stopwatch = null;
                        }
                        proxyNum = GetNextBestProxyNumber(ref proxyNumQueue);
                        // bFirstProxyConnection becomes false after the first attempt, whether or
                        // not that attempt succeeded.
                        bFirstProxyConnection = false;
                    }
                    // With bFirstConnection false, later calls to InitializeBestProxyNumberQueue
                    // build the two-round queue instead of the single round.
                    bFirstConnection = false;
                    // A logged-off host ends the attempt without the failure popup or the
                    // command-line message.
                    if (IsHostLogOffState)
                    {
                        RPCFTLog.WriteLogFile("Websocket Communication Failed when Host is Log Off State so return");
                        return;
                    }

                    if (!IsWSConnSuccess)
                    {
                        RPCFTLog.WriteLogFile("Websocket Communication Failed with Host So Exit");
                        UpdateMultipleTransferLogsUI("Connection failed");
                        // In the viewer UI, ShowConnectionFailedTryAgainPopup ends the process
                        // unless a failure popup is already open. The command-line viewer instead
                        // shows a try-later message and records the session end.
                        if (App.ViewerModule == ModuleType.ViewerUI)
                        {
                            AnalyticsData.GetInstance.CaptureOperationAnalytics("0", "ftu_connect_after_retry");

                            ShowConnectionFailedTryAgainPopup();

                            AnalyticsData.GetInstance.CaptureOperationAnalytics("0", "ftu_connect_after_retry");
                        }
                        else if (App.ViewerModule == ModuleType.CommandLine)
                        {
                            UpdateCMDUIOnConnectionLost(global::ObbeZa.Properties.strings.Text_TryLater);
                            UpdateSessionEndTime(false);
                            AnalyticsData.GetInstance.CaptureOperationAnalytics("0", " cmd_connect_after_retry");
                        }
                    }
                }
                // The single & on two bools gives the same result as && but always evaluates both
                // sides.
                if ((IsLanConnSuccess || IsWSConnSuccess) & reconection)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator InitializeGeneralFlow : reconection is " + reconection);
                    ProtocolExchange(false, reconection);
                }
                if (App.ViewerModule == ModuleType.ViewerUI)
                {
                    // BeginInvoke queues the text reset and does not wait for it, so this thread
                    // can return before the UI changes.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                      {
                          ReconnectionMessage.Text = "";
                      });
                }
            }
            catch (Exception ex)
            {
                // An exception stops the flow with only a log entry, and the connection flags keep
                // whatever values they held at that point.
                RPCFTLog.WriteLogFile("E @ InitializeGeneralFlow : " + ex.ToString());
            }
        }

        private Queue<int> InitializeBestProxyNumberQueue()
        {
            // proxyretrycount moves up by one per call and wraps, turning 11 into 0 and then 1. It
            // therefore ranges from 1 to 11 below and picks the proxy number tried first.
            if (proxyretrycount > 10)
            {
                proxyretrycount = 0;
            }
            proxyretrycount++;

            List<int> proxyNumList = new List<int>() { 1, 2, 3, 4, 5 };
            List<int> subList = new List<int>();
            // Single round: the list 1..5 is rotated to start at proxyretrycount. A value of 3
            // takes 3,4,5 from the tail and 1,2 from the head, giving 3,4,5,1,2,6. A value of 6
            // gives an empty tail and the whole list from the head.
            if (bFirstConnection)
            {
                subList.AddRange(proxyNumList.GetRange(proxyretrycount - 1, 6 - proxyretrycount));
            }
            else
            {
                // Later calls use 1..5 twice (ten entries), so each number from 1 to 5 appears
                // twice. A value of 3 gives 3,4,5,1,2,3,4,5 from the tail, then 1,2, then 6.
                proxyNumList.AddRange(new List<int>() { 1, 2, 3, 4, 5 });
                subList.AddRange(proxyNumList.GetRange(proxyretrycount - 1, 5 + 6 - proxyretrycount));
            }
            // The numbers before the start position are appended after the tail, which completes
            // the rotation.
            subList.AddRange(proxyNumList.GetRange(0, proxyretrycount - 1));
            // 6 acts as the terminator, because the caller's loop only runs for proxy numbers up
            // to 5.
            subList.Add(6);
            return new Queue<int>(subList);
        }

        private int GetNextBestProxyNumber(ref Queue<int> quelst)
        {
            // 6 is the default, so an empty queue or a failed dequeue ends the caller's proxy
            // loop. A dequeued 0 is also turned into 6 below.
            int proxyNum = 6;
            try
            {
                if (quelst.Count > 0)
                {
                    proxyNum = quelst.Dequeue();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetBestProxyNumber : " + ex.ToString());
            }

            if (proxyNum == 0)
            {
                proxyNum = 6;
            }

            return proxyNum;
        }

        void ShowConnectionFailedTryAgainPopup()
        {
            try
            {
                // Dispatcher.Invoke runs the dialog on the UI thread and blocks the caller. The
                // caller resumes only when a popup was already open; otherwise Environment.Exit
                // ends the process inside the delegate.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                {
                    Window mainWindow = this;
                    if (App.ViewerModule == ModuleType.ViewerUI && IsStartSession && App.suiteLaunch)
                    {
                        UpdateSessionEndTime(false);
                    }
                    // bIsFTStuckPopupOpen stops a second caller from opening another dialog. That
                    // caller returns without exiting, while the first dialog decides when the
                    // process ends.
                    if (bIsFTStuckPopupOpen)
                    {
                        RPCFTLog.WriteLogFile("ShowConnectionFailedTryAgainPopup FT Stuck Popup Already Open");
                        return;
                    }
                    bIsFTStuckPopupOpen = true;
                    // Only the de-DE culture gets OK and Cancel buttons. The dialog result is not
                    // read, so either button leads to exit with code 0.
                    if (CultureInfo.CurrentCulture.Name == "de-DE")
                    {
                        CommonUtilityFunctions.ShowMsgBox(mainWindow, global::ObbeZa.Properties.strings.Text_Connectionfailedtryagain, System.Windows.Forms.MessageBoxButtons.OKCancel, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(mainWindow, global::ObbeZa.Properties.strings.Text_Connectionfailedtryagain, System.Windows.Forms.MessageBoxButtons.OK, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                    }

                    System.Environment.Exit(0);
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ShowConnectionFailedTryAgainPopup : " + ex.ToString());
                // If showing the dialog throws, the process still exits with code 0.
                System.Environment.Exit(0);
            }
        }
        #region READINGSTRING

        /// <summary>
        /// This method is responsible for receiving CANCELCOPY and SERVERINFO  through Lan LANStringSocket. 
        /// </summary>
        void ReceiveForStringChannel()
        {
            // Runs until the channel closes, the socket is null or disconnected, or the thread is
            // aborted. connType is read again on each pass, so a change between LAN-type and
            // WebSocket-type connections switches the channel used by the next read. Any other
            // exception is logged and the loop carries on.
            while (true)
            {
                try
                {
                    if (App.connType == (int)ConnectionType.LAN || App.connType == (int)ConnectionType.WAN_TCP)
                    {
                        if (LANStringSocket != null)
                        {
                            if (LANStringSocket.Connected)
                            {
                                Byte[] readBytes = new byte[1];
                                RPCFTLog.WriteLogFile("FT-Initiator :: LAN String :: Ready to read CMD.");

                                // Reads exactly one command byte: m counts the bytes still missing
                                // and offsetByte = 1 - m places them, so with m = 1 the byte lands
                                // at index 0. A zero-byte read means the peer closed the socket,
                                // and the method returns.
                                int m = 1;
                                int n;
                                do
                                {
                                    int offsetByte = (1 - m);
                                    int i32BytesRead = LANStringSocket.Receive(readBytes, offsetByte, m, SocketFlags.None);
                                    if (i32BytesRead <= 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN Second closed by remote.");
                                        return;
                                    }
                                    m -= i32BytesRead;
                                } while (m > 0);
                                n = readBytes[0];

                                switch (n)
                                {
                                    case 44: //RPC_FT_CANCEL_ALLVIEWER_TO_HOST
                                        CloseFTWindow(true);
                                        RPCFTLog.WriteLogFile("Stop request From Host.");
                                        break;
                                    case 45: //RPC_FT_STOP_TRANSFER
                                        HostStopTransferClearTransfers();
                                        // The keys are copied so that the loop does not enumerate
                                        // App.stopFTDic directly while StopFileTransfer runs. Only
                                        // IDs not yet stopped and active in at least one direction
                                        // are stopped.
                                        List<int> tempTransferIDs = new List<int>(App.stopFTDic.Keys);
                                        foreach (int transferID in tempTransferIDs)
                                        {
                                            if (App.GetstopFT(transferID) == false)
                                            {
                                                if (GetViewerToHost(transferID) || GetHostToViewer(transferID))
                                                {
                                                    StopFileTransfer(transferID);
                                                }
                                            }
                                        }
                                        break;
                                    case 51: //RPC_FT_DRIVE_ACTION_REMOVED
                                        RPCFTLog.WriteLogFile("Received External drive removed command from host");

                                        try
                                        {
                                            // Read the driver name length
                                            byte[] lenBytes = new byte[4];
                                            // The payload after command 51 is a 4-byte length
                                            // followed by that many UTF-8 bytes of drive name.
                                            // Receive may return fewer bytes than asked, so the
                                            // loop repeats until all four arrive, and a zero-byte
                                            // read becomes a SocketException.
                                            int lenReceived = 0;
                                            while (lenReceived < 4)
                                            {
                                                int lenRead = LANStringSocket.Receive(lenBytes, lenReceived, 4 - lenReceived, SocketFlags.None);
                                                if (lenRead <= 0)
                                                {
                                                    throw new SocketException((int)SocketError.ConnectionReset);
                                                }
                                                lenReceived += lenRead;
                                            }
                                            // BitConverter reads the length in the machine's byte
                                            // order, little-endian on x86/x64 Windows, so the host
                                            // must send it that way. Negative values are rejected,
                                            // and 0 skips the read loop and gives an empty name.
                                            int driveNameLength = BitConverter.ToInt32(lenBytes, 0);
                                            if (driveNameLength < 0)
                                            {
                                                throw new InvalidDataException("Invalid drive name length: " + driveNameLength);
                                            }
                                            if (App.TestingLogEnable)
                                            { RPCFTLog.WriteLogFile($"Expecting driveName of length {driveNameLength}"); }
                                            // Read the driver name
                                            string receivedDrive;
                                            using (MemoryStream driverStream = new MemoryStream())
                                            {
                                                // The buffer is capped at 4096 bytes. A declared
                                                // length of 10,000 is therefore read as chunks of at
                                                // most 4096 into the MemoryStream until all 10,000
                                                // bytes have arrived.
                                                byte[] driverChunk = new byte[Math.Min(driveNameLength, 4096)];
                                                lenReceived = 0;
                                                while (lenReceived < driveNameLength)
                                                {
                                                    int chunkRead = LANStringSocket.Receive(driverChunk, 0, Math.Min(driverChunk.Length, driveNameLength - lenReceived), SocketFlags.None);
                                                    if (chunkRead <= 0)
                                                    {
                                                        throw new SocketException((int)SocketError.ConnectionReset);
                                                    }
                                                    driverStream.Write(driverChunk, 0, chunkRead);
                                                    lenReceived += chunkRead;
                                                }

                                                receivedDrive = Encoding.UTF8.GetString(driverStream.ToArray());
                                            }

                                            if (App.TestingLogEnable)
                                            { RPCFTLog.WriteLogFile("DriveName Received: " + receivedDrive); }

                                            // This loop blocks on socket reads, so
                                            // OnDriveActionChanged is queued to the application
                                            // dispatcher with BeginInvoke and not waited for.
                                            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                            {
                                                OnDriveActionChanged(receivedDrive, "Removed", DriveType.Removable, "Remote");
                                            }));
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure while reading the payload is logged, and
                                            // the loop goes on to read the next command byte.
                                            RPCFTLog.WriteLogFile("Error receiving CHECKEXTERNALDRIVE payload: " + ex.Message);
                                        }
                                        break;
                                    default:
                                        RPCFTLog.WriteLogFile("Unknown Message in second communication");
                                        break;
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("LAN Second not connected.");
                                break;
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN Second is null");
                            break;
                        }
                    }
                    else if (App.connType == (int)ConnectionType.TCP || App.connType == (int)ConnectionType.WAN)
                    {
                        if (webSock != null)
                        {
                            if (webSock.isConnected)
                            {
                                RPCFTLog.WriteLogFile("FT-Initiator :: WEBSOCK String :: Ready to read CMD.");

                                string jsonString = string.Empty;
                                // On this channel the commands arrive as decimal text instead of
                                // single bytes: "44", "45", or a string starting with "51" that
                                // carries underscore-separated fields.
                                jsonString = webSock.RecieveDataAsString(0);
                                RPCFTLog.WriteLogFileWSstring("string data : " + jsonString);
                                if (jsonString == 44.ToString()) //RPC_FT_CANCEL_ALLVIEWER_TO_HOST
                                {
                                    RPCFTLog.WriteLogFile("string data : " + jsonString);
                                    RPCFTLog.WriteLogFile("Stop request From Host.");
                                    CloseFTWindow(true);
                                }
                                else if (jsonString == 45.ToString()) // RPC_FT_STOP_TRANSFER from host-notified
                                {
                                    RPCFTLog.WriteLogFile("string data : " + jsonString);
                                    HostStopTransferClearTransfers();
                                    List<int> tempTransferIDs = new List<int>(App.stopFTDic.Keys);
                                    foreach (int transferID in tempTransferIDs)
                                    {
                                        if (App.GetstopFT(transferID) == false)
                                        {
                                            if (GetViewerToHost(transferID) || GetHostToViewer(transferID))
                                            {
                                                StopFileTransfer(transferID);
                                            }
                                        }
                                    }
                                }
                                else if (jsonString.StartsWith(51.ToString()))//51 RPC_FT_DRIVE_ACTION_REMOVED
                                {

                                    RPCFTLog.WriteLogFile("Received External drive removed command from host");
                                    RPCFTLog.WriteLogFile("string data : " + jsonString);
                                    // The drive name is the second underscore-separated field, so
                                    // "51_E:" gives "E:".
                                    var DriveKey = jsonString.Split('_');
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        OnDriveActionChanged(DriveKey[1], "Removed", DriveType.Removable, "Remote");
                                    }));
                                }
                                else
                                {
                                    // Any other string is treated as JSON for
                                    // ReadStringWebSocketData.
                                    ReadStringWebSocketData(jsonString);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("websock not connected.");
                                break;
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("websock is null");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    RPCFTLog.WriteLogFile("ReceiveForStringChannel was forcefully closed");
                    break;
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in ReceiveForStringChannel " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// This method is responsible for receiving WebSocket String Data
        /// </summary>
        /// <param name="json"></param>
        void ReadStringWebSocketData(string json) //String Channel Data
        {
            try
            {
                // A string that fails to parse leaves webSockData null and is dropped without a
                // log entry; a parsed message with an unknown protocol is logged.
                WebSockDataString webSockData = null;// Json Parse
                try
                {
                    webSockData = JsonConvert.DeserializeObject<WebSockDataString>(json);
                }
                catch (Exception)
                {
                }

                if (webSockData != null)
                {
                    switch (webSockData.protocol)
                    {
                        // The LAN endpoints message starts a UDP connection from the information
                        // field, and the port-failure message stops one. Both pass webSockData.con
                        // along.
                        case (int)RPC_FT_SCHEDULER_MESSAGE.RPC_FT_SEND_LAN_ENDPOINTS_TO_EACH_OTHER:// RPC_FT_SEND_LAN_ENDPOINTS_TO_EACH_OTHER = 137  From HOST
                            StartUDPConnection(webSockData.information, webSockData.con);
                            break;
                        case (int)RPC_FT_SCHEDULER_MESSAGE.RPC_FT_PORT_CONNECTION_FAILED:// RPC_FT_PORT_CONNECTION_FAILED = 138 From HOST
                            StopUdpConnection(webSockData.con);
                            break;
                        default:
                            RPCFTLog.WriteLogFile("Unknown type in second conn ReadStringWebSocketData received.");
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ReadStringWebSocketData : " + ex.ToString());
            }
        }
        #endregion READINGSTRING

        /// <summary>
        /// This function is to Exchange the Initial Protocols with the host socket.
        /// </summary>
        void ProtocolExchange(bool bViewerLaunch, bool bReconnection)
        {
            // Later steps depend on values set by earlier ones: App.m_iFTHostVersion from
            // SendViewerVer_GetHostVer drives the path limit, listing and name steps, and
            // RPC_FT_H_OSTYPE from SendViewer_OSType sets the byte order in SendFTLogSessionID.
            // Any exception ends the exchange and starts InitiateReconnection on its own thread.
            try
            {
                // Authentication is used only on WAN-type connections, when the product name
                // differs from the one compared here and bViewerLaunch is false; its failure ends
                // the exchange without further action. All other cases call
                // AuthenticationForViewerLaunch, whose result is not checked.
                if ((App.connType == (int)ConnectionType.WAN_TCP || App.connType == (int)ConnectionType.WAN))
                {
                    if (App.strProductname != "Helpdesk" && !bViewerLaunch)
                    {
                        if (App.IsPerformanceViewerFT)
                        {
                            AuthenticationForViewerLaunch();//Added for passsword prompt issue in PV launch
                        }
                        else
                        {
                            if (!Authentication(bReconnection))//Added for passsword prompt issue										
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        AuthenticationForViewerLaunch();
                    }
                }
                else
                {
                    AuthenticationForViewerLaunch();//Added for passsword prompt issue in PV launch
                }

                // This must run before GetMaxfilepathLen, the listing restore and SendViewerName,
                // because all three branch on App.m_iFTHostVersion.
                SendViewerVer_GetHostVer();
                if (App.ViewerModule == ModuleType.ViewerUI)
                {
                    SendViewer_OSType();
                    // GetMaxfilepathLen already stores into App.iMaxFilePathLength and returns it,
                    // so this assignment writes the same value back.
                    App.iMaxFilePathLength = GetMaxfilepathLen();

                    // Reconnection-LAN
                    if (App.connType == (int)ConnectionType.TCP || App.connType == (int)ConnectionType.WAN)
                    {
                        if (VersionCheckForDynamicClientServerSupport() && IsViewerAndHostSameNetwork())
                        {
                            SendLanConnectionRequest();

                            // connType is read again after SendLanConnectionRequest. Inside this
                            // TCP/WAN branch, the check passes only if connType has become WAN_TCP
                            // by that point.
                            if (App.connType == (int)ConnectionType.WAN_TCP)
                            {
                                TriggerUpdateSessionStartTimeEvent();
                            }
                        }
                    }

                    if (App.bSupportMultipleFT && bReconnection)
                    {
                        ClearViewerMainClassDic();
                    }


                    if (App.connType == (int)ConnectionType.TCP || App.connType == (int)ConnectionType.WAN || App.connType == (int)ConnectionType.DirectBroker)
                    {
                        // The best-proxy query runs only on first connection, while UDP pairing
                        // also runs on reconnection. When UDP pairing is skipped,
                        // TriggerUpdateSessionStartTimeEvent is called instead.
                        if (!bReconnection && VersionCheckForDynamicBestProxySupport())
                        {
                            GetLocalRemoteBestProxy();
                        }
                        // Reconnection - UDP
                        if (VersionCheckForUdpSupport() && !bLongRangeConnection)
                        {
                            StartSendUDPLocalPairInfoThread();
                        }
                        else
                        {
                            TriggerUpdateSessionStartTimeEvent();
                        }
                    }

                    // The session ID is requested only when VersionCheckForSessionId is
                    // non-negative and the product name differs from the one compared here.
                    if (VersionCheckForSessionId() >= 0)
                    {
                        if (App.strProductname != "Helpdesk")
                        {
                            SendFTLogSessionID();
                        }
                    }

                    // The remote listing is rebuilt on first connection or when
                    // IsLoadListingForReconnection is set, as the catch below does. Otherwise only
                    // the connecting overlay is hidden and the current listing stays.
                    if (!bReconnection || IsLoadListingForReconnection)
                    {
                        IniFileForUnicode iniDesc = new IniFileForUnicode("HostDesc.ini");
                        string HostMacID = App.hostMacID;
                        // The last remote folder is stored in HostDesc.ini under the host MAC ID.
                        // An empty or "Computer" value leads to the root view.
                        string path = iniDesc.ReadUnicodeData("FTRemotePath", HostMacID);
                        bool bCopyLastServerUI = false;

                        // Restoring the saved folder needs host version Version_1 or later and an
                        // accepting ack from SendInitialPath. A rejected path falls back to the
                        // root "Computer" view.
                        if (App.m_iFTHostVersion >= (int)FormatVersion.Version_1)
                        {
                            RPCFTLog.WriteLogFile("RemPath ProtocolExchange : " + path);
                            // if RemotePath - Computer then false, so populate Computer remote folder -1
                            if (!path.Equals("Computer") && !string.IsNullOrEmpty(path)
                                && SendInitialPath(path))
                            {
                                bCopyLastServerUI = true;
                            }
                        }
                        if (bCopyLastServerUI)
                        {
                            // The root is populated first without updating the previous path, and
                            // then the saved folder is opened.
                            PopulateComputerRemotePath(false);
                            PopulateRemoteFolders(path, true, true, false);
                        }
                        else
                        {
                            PopulateComputerRemotePath();
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {
                            if (App.ViewerModule == ModuleType.CommandLine)
                            {
                                CmdConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else if (App.ViewerModule == ModuleType.ViewerUI)
                            {
                                ConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            FTGrid.Opacity = 1;
                            NormalFT.Opacity = 1;
                        });
                    }

                    // Cleared after use, so a later reconnection reloads the listing only if
                    // another failure sets it again.
                    IsLoadListingForReconnection = false;

                    SendViewerName(); // For Host Scheduler 

                    CheckForSchedulerHostStartMsg(); // For Host Scheduler 

                    AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "ftu_connect_after_retry");

                    // With multiple transfers on reconnection, the sockets go through
                    // InitiateReconnectionForMultipleSocketConnection. Otherwise a second
                    // connection is started only on TCP/WAN, when the host version allows it,
                    // Flag_NeedWebSock2 is set and no second connection is up.
                    if (App.bSupportMultipleFT && bReconnection)
                    {
                        InitiateReconnectionForMultipleSocketConnection();
                    }
                    else
                    {
                        /*5.3.6.0 Dual Engine */
                        if (App.connType == (int)ConnectionType.TCP || App.connType == (int)ConnectionType.WAN)
                        {
                            if (VersionCheckForDualEngine() >= 0 && Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2())
                            {

                                RPCFTLog.WriteLogFile("Start Dual Engine : Start Connection");
                                Byte[] bStartFD = new byte[1];
                                // Byte 231 goes out on the primary connection just before
                                // StartParallel_SecTCPConnection, so the host is told before the
                                // viewer starts its side.
                                bStartFD[0] = 231; //RPC_SERVER_START_FT_SEC_TCP_CONN
                                SocketCommunication.GetInstance.Send((Byte[])bStartFD, 1, 0, false);
                                StartParallel_SecTCPConnection();
                            }
                        }
                    }

                    if (App.connType == (int)ConnectionType.TCP || App.connType == (int)ConnectionType.WAN)
                    {
                        // Slot 0 is marked free, and any running helper thread is aborted before a
                        // new one starts, so the old helper does not keep running next to the new
                        // one.
                        App.IsWebSocketFreeDic[0] = true;
                        if (WebSockDummyThread != null && WebSockDummyThread.IsAlive)
                        {
                            WebSockDummyThread.Abort();
                        }
                        WebSockDummyThread = new Thread(new ThreadStart(DummyThreadForWebsocket1));
                        WebSockDummyThread.SetApartmentState(ApartmentState.STA);
                        WebSockDummyThread.Start();
                    }
                    else if (App.connType == (int)ConnectionType.LAN || App.connType == (int)ConnectionType.WAN_TCP)
                    {
                        App.IsWebSocketFreeDic[0] = true;
                        if (LanSockDummyThread != null && LanSockDummyThread.IsAlive)
                        {
                            LanSockDummyThread.Abort();
                        }
                        LanSockDummyThread = new Thread(new ThreadStart(DummyThreadForLAN1));
                        LanSockDummyThread.SetApartmentState(ApartmentState.STA);
                        LanSockDummyThread.Start();
                    }

                    // Transfer indices 0 and 1 always resume, and 3 to 8 are added when multiple
                    // transfers are supported. Index 2 is in neither list.
                    List<int> transferId = new List<int>() { 0, 1 };

                    if (App.bSupportMultipleFT)
                    {
                        transferId.AddRange(new List<int>() { 3, 4, 5, 6, 7, 8 });
                    }

                    foreach (int dicindex in transferId)
                    {
                        SetResumeTransfer(dicindex, true);
                    }

                    IsLanConnectionFailedSwitchtoTCP = false;
                    RPCFTLog.WriteLogFile("Resume True");
                }
                else if (App.ViewerModule == ModuleType.CommandLine)
                {
                    SendViewerName(); // For Host Scheduler 
                    CheckForSchedulerHostStartMsg(); // For Host Scheduler 
                    AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "ftu_connect_after_retry");

                    StartCommandLineViewer(bReconnection);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the exchange starts a full reconnection on a new STA thread, so
                // this thread does not wait for it. IsLoadListingForReconnection makes the next
                // successful exchange rebuild the remote listing, and errors while starting the
                // thread are ignored.
                try
                {
                    IsLanConnectionFailedSwitchtoTCP = false;
                    IsLoadListingForReconnection = true;
                    Thread thread = new Thread(() =>
                    {
                        InitiateReconnection("ProtocolExchange", 0, ex.ToString());
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
                catch (Exception ex1)
                {
                }
            }
        }

        /// <summary>
        /// This function is to send the Viewer Version to Host and get Host Version
        /// </summary>
        void SendViewerVer_GetHostVer()
        {
            // && binds tighter than ||, so the test reads as (non-Mac host and iRPCVersionNo >
            // 7611) or (Mac host and > 764) or hostOsType "6" or "4". Otherwise no exchange
            // happens and App.m_iFTHostVersion keeps its earlier value.
            if (!App.ISHostMAC && (iRPCVersionNo) > 7611 || (App.ISHostMAC && (iRPCVersionNo) > 764) || App.hostOsType == "6" || App.hostOsType == "4")
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Viewer Version : [" + 19.ToString() + "]");
                try
                {
                    /* Sent FT viewer version to host */
                    Byte[] BytesToSend = new byte[1];
                    // Command byte 94 is followed by the viewer's FT version, 19, as a 4-byte
                    // integer in machine byte order. The host answers with its own 4-byte version.
                    BytesToSend[0] = 94;

                    SocketCommunication.GetInstance.Send((Byte[])BytesToSend, BytesToSend.Length, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(19), 4, 0, false);

                    /* Receive host version */
                    byte[] bReadFTHostVersion = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref bReadFTHostVersion, 4, 0, 0, false);
                    // If a socket error is caught before this line, the host version is not
                    // updated, and later checks use whatever App.m_iFTHostVersion held before.
                    App.m_iFTHostVersion = BitConverter.ToInt32(bReadFTHostVersion, 0);
                }
                catch (SocketException e)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : SocketException SendViewerVer_GetHostVer : " + e);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerVer_GetHostVer : " + ex);
                }

                RPCFTLog.WriteLogFile("FT-Initiator : Host Version : [" + App.m_iFTHostVersion + "]");
            }
            else
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Host RemotePC Version : [" + 19.ToString() + "] is Old, Stoped new features");
            }

        }

        /// <summary>
        /// This function is to send the Viewer OS Type to Host and get Host OS Type
        /// </summary>
        void SendViewer_OSType()
        {
            try
            {
                // The host version must be at least 7.6.21, or 7.6.15 for a Mac host, unless the
                // product-name or hostOsType "6"/"4" cases apply. For example, "7.6.18" passes on
                // a Mac host and fails otherwise. An unparsable hostVersion throws, and the
                // exception is logged without any OS-type exchange.
                Version InitialMAC = new Version("7.6.21");
                Version HostVersion = new Version(App.hostVersion);
                if (App.ISHostMAC)
                {
                    InitialMAC = new Version("7.6.15");
                }
                int result = HostVersion.CompareTo(InitialMAC);
                RPCFTLog.WriteLogFile("Sent OS type " + HostVersion + " " + InitialMAC);
                if (result >= 0 || App.strProductname == "Helpdesk" || App.hostOsType == "6" || App.hostOsType == "4")
                {
                    Byte[] bBytesToSend1 = new byte[1];
                    bBytesToSend1[0] = 224; //RPC_FT_SEND_VIEWER_OSTYPE

                    /* Send Viewer OS Type to Host */
                    SocketCommunication.GetInstance.Send(bBytesToSend1, bBytesToSend1.Length, 0, false);
                    // A count of 1 sends only the first of the four bytes from BitConverter, which
                    // is the low-order byte on little-endian machines, so RPC_FT_V_OSTYPE must fit
                    // in one byte.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPC_FT_V_OSTYPE), 1, 0, false);
                    RPCFTLog.WriteLogFile("Sent OS type");

                    /* Receive Host OS Type from Host */
                    byte[] bReadFTHostOSType = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref bReadFTHostOSType, 1, 0, 0, false);
                    // The host's one-byte reply is kept in RPC_FT_H_OSTYPE, which
                    // SendFTLogSessionID later uses to choose the byte order of the length field.
                    RPC_FT_H_OSTYPE = bReadFTHostOSType[0];
                    RPCFTLog.WriteLogFile("OS type Received : " + RPC_FT_H_OSTYPE);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewer_OSType : " + ex);
            }
        }

        int GetMaxfilepathLen()
        {
            // Sets the path limit from the host OS type code. "1" gives 248 up to host FT version
            // 13 and 32767 after it; "2" and "3" give 1024, "4" gives 248, and "6" gives 4096. Any
            // other code leaves the previous App.iMaxFilePathLength in place.
            if (App.hostOsType == "1")
            {
                if (App.m_iFTHostVersion <= 13)
                {
                    App.iMaxFilePathLength = 248;
                }
                else
                {
                    App.iMaxFilePathLength = 32767;
                }
            }
            if (App.hostOsType == "2")
            {
                App.iMaxFilePathLength = 1024;
            }
            if (App.hostOsType == "3")
            {
                App.iMaxFilePathLength = 1024;
            }
            if (App.hostOsType == "4")
            {
                App.iMaxFilePathLength = 248;
            }
            if (App.hostOsType == "6")
            {
                App.iMaxFilePathLength = 4096;
            }
            return App.iMaxFilePathLength;
        }

        /// <summary>
        /// This function is to Get Session Id from Host
        /// </summary>
        void SendFTLogSessionID()
        {
            // Runs only on TCP and LAN connections; WAN and WAN_TCP skip it. There is no try/catch
            // here, so a socket error propagates to the catch in ProtocolExchange, which starts a
            // reconnection.
            if (App.connType == (int)ConnectionType.TCP || App.connType == (int)ConnectionType.LAN)
            {
                Byte[] bBytesToSend1 = new byte[1];
                bBytesToSend1[0] = 233; //RPC_FT_SEND_FT_SESSIONID

                /* Sent Session Id Protocol */
                SocketCommunication.GetInstance.Send(bBytesToSend1, bBytesToSend1.Length, 0, false);
                RPCFTLog.WriteLogFile("Sent Session Id Protocol");

                string sessionID = string.Empty;
                int MsgLength = 0;
                byte[] bReadMsgLength = new byte[4];

                /* Receive Session Id Length */
                SocketCommunication.GetInstance.Receive(ref bReadMsgLength, 4, 0, 0, false);
                MsgLength = BitConverter.ToInt32(bReadMsgLength, 0);
                // Unless the host OS type byte is 7, the received length goes through SwapInt32
                // before it is used.
                if (RPC_FT_H_OSTYPE != 7) //RPC_FT_OSTYPE_WINDOWS
                {
                    MsgLength = SwapInt32(MsgLength);
                }
                RPCFTLog.WriteLogFile("Receive Session Id Len: " + MsgLength);

                // A zero or negative length means no session ID, so nothing more is read and
                // RPCSettings.ini is not written.
                if (MsgLength > 0)
                {
                    byte[] bSessionID = new byte[MsgLength];

                    /* Receive Session Id */
                    SocketCommunication.GetInstance.Receive(ref bSessionID, MsgLength, 0, 0, false);
                    sessionID = System.Text.Encoding.UTF8.GetString(bSessionID, 0, MsgLength);
                    RPCFTLog.WriteLogFile("Receive Session Id: " + sessionID);

                    /* Write Session Id to a File*/
                    IniFile ini = new IniFile("RPCSettings.ini");

                    // The ID is written to RPCSettings.ini under the FTSessionID key, together
                    // with App.hostMacID.
                    ini.Write("FTSessionID", sessionID, App.hostMacID);
                }
                else
                {
                    RPCFTLog.WriteLogFile("Receive Session Id: { Host didn't send the Session ID } ");
                }
            }
        }

        /// <summary>
        /// This function is to Send Initial Path to Host and get Ack
        /// </summary>
        /// <param name="sPath">string Value of the Path</param>
        bool SendInitialPath(string sPath)
        {
            try
            {
                // The navigation buttons (home, up, new folder) are enabled and delete is disabled
                // before the host answers, so these states apply even when the path is rejected.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    RemoteHome.IsEnabled = true;
                    RemoteHome.Opacity = 1;
                    RemoteFolderUp.IsEnabled = true;
                    RemoteFolderUp.Opacity = 1;
                    RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                    RightTopPanelCreateNewFolderBtn.Opacity = 1;
                    RightTopPanelDeleteBtn.IsEnabled = false;
                    RightTopPanelDeleteBtn.Opacity = .5;
                }));
                try
                {
                    // Request format: byte 91, then the path's UTF-8 byte length as a 4-byte
                    // integer in machine byte order without any swap, then the path bytes. For
                    // "D:\Docs" that is 7 bytes, so the length field is 7.
                    Byte[] BytesToSend = new byte[1];
                    BytesToSend[0] = 91;
                    RPCFTLog.WriteLogFile("RPC_FT_SEND_INITIALPATH : 91");
                    byte[] sPathConvertedToByte = Encoding.UTF8.GetBytes(sPath);
                    byte[] bytesToBeSent = BitConverter.GetBytes(sPathConvertedToByte.Length);
                    SocketCommunication.GetInstance.Send((Byte[])BytesToSend, BytesToSend.Length, 0, false);
                    SocketCommunication.GetInstance.Send(bytesToBeSent, bytesToBeSent.Length, 0, false);
                    SocketCommunication.GetInstance.Send(sPathConvertedToByte, sPathConvertedToByte.Length, 0, false);
                }
                catch (Exception ex)
                {
                    // A send failure is only logged, and the code still goes on to wait for the
                    // 4-byte ack below.
                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendInitialPath : " + ex);
                }

                /* Receive the Ack from Host*/
                byte[] readBytes = new byte[4];
                SocketCommunication.GetInstance.Receive(ref readBytes, 4, 0, 0, false);
                // Only an ack of 92 accepts the path. Any other value, or an exception while
                // receiving, returns false, and ProtocolExchange then shows the root view.
                int i32Ack = BitConverter.ToInt32(readBytes, 0);
                RPCFTLog.WriteLogFile("RPC_FT_SEND_INITIALPATH Ack : " + i32Ack);

                /* If the Ack is the RPC_FT_VALID_INIT_PATH then True else False */
                if (92 == i32Ack)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendInitialPath : [" + ex.ToString() + "]");
                return false;
            }
        }

        /// <summary>
        /// This function is to send Viewer Name to Host.
        /// </summary>
        void SendViewerName()
        {
            try
            {
                IniFile iniSetting = new IniFile("RPCSettings.ini");
                string ViewerName = string.Empty;

                // For the product name compared here, the viewer name comes from the "Assignme"
                // entry in RPCSettings.ini read with App.hostdesc; otherwise the machine name is
                // used. An empty value, or the command-line viewer, also falls back to the machine
                // name.
                if (App.strProductname == "Helpdesk")
                {
                    ViewerName = iniSetting.Read("Assignme", App.hostdesc);
                }
                else
                {
                    ViewerName = System.Environment.MachineName;
                }
                // Hosts below Version_1 are not sent a name at all.
                if (App.m_iFTHostVersion >= (int)FormatVersion.Version_1)
                {
                    if (String.IsNullOrEmpty(ViewerName))
                    {
                        ViewerName = System.Environment.MachineName;
                    }

                    if (App.ViewerModule == ModuleType.CommandLine)
                    {
                        ViewerName = System.Environment.MachineName;
                    }


                    Byte[] BytesToSend1 = new byte[1];
                    BytesToSend1[0] = 90;
                    byte[] b_ViewerName = Encoding.UTF8.GetBytes(ViewerName);
                    // Unlike SendInitialPath, the length here goes through SwapInt32 before
                    // conversion. A 12-character ASCII name is 12 UTF-8 bytes, and that 12 is what
                    // is swapped and sent after byte 90.
                    byte[] bytesToBeSent = BitConverter.GetBytes(SwapInt32(b_ViewerName.Length));
                    SocketCommunication.GetInstance.Send((Byte[])BytesToSend1, BytesToSend1.Length, 0, false);
                    SocketCommunication.GetInstance.Send(bytesToBeSent, bytesToBeSent.Length, 0, false);
                    SocketCommunication.GetInstance.Send(b_ViewerName, b_ViewerName.Length, 0, false);
                    RPCFTLog.WriteLogFile("FT-Initiator : Sending Viewer Name : " + ViewerName);
                }

            }
            catch (ArgumentOutOfRangeException e)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : ArgumentOutOfRangeException SendViewerName : " + e);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerName : " + ex);
            }

        }

        /// <summary>
        ///This section populate "Computer" in the remote path
        /// </summary>
        void PopulateComputerRemotePath(bool bUpdatePreviousPath = true)
        {
            // Lists the root "Computer" entry, then hides the connecting overlay and restores full
            // opacity on the UI thread. ProtocolExchange passes false for bUpdatePreviousPath when
            // it restores a saved folder.
            PopulateRemoteFolders("Computer", true, bUpdatePreviousPath, false);

            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
            {
                ConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                FTGrid.Opacity = 1;
                NormalFT.Opacity = 1;
            });
        }
    }
}
