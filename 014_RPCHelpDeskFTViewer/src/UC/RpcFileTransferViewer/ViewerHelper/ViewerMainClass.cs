/*
 * Sets up and watches one numbered transfer channel of the viewer. It builds the channel's
 * transport: a LAN TCP link (listening or connecting out), a WebSocket through a proxy URL, or a
 * UDP pair negotiated over the owner's WebSocket. The connected socket is registered with the
 * SocketCommunication singleton under the channel index, and a keepalive thread sends the byte 171
 * every 20 seconds while App reports the channel free. A thread started by the constructor waits
 * on a named system event for this channel; when it fires, it sets the matching stop flag in App
 * and sends a stop message over the active transport. Most branches key on App.connType (1 and 3
 * LAN, 2 and 4 WebSocket) and on BInstance, the owning FileTransferMainUI. BInstance also holds
 * the per-channel dictionary of these instances, which a UDP connect on channel 3 extends to
 * channels 4 to 8.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
//using RPCFTViewer.Logs;
using ObbeZa;
using ObbeZa.Common;
//using RPCFTViewer.IJSJsonClass;

namespace ObbeZa
{
    /// <summary>
    /// One instance per channel index. The index keys App's per-channel dictionaries, the
    /// SocketCommunication registration, the named stop event and every log prefix.
    /// </summary>
    public class ViewerMainClass : IDisposable
    {

        #region Lan
        /// <summary>
        /// Connected TCP socket for LAN modes. It is set by Accept on the listener thread or by
        /// Connect on the client thread, and set back to null by CloseAllSockets and
        /// CloseLanSocketIfRunning.
        /// </summary>
        public Socket LanSocket = null;
        /// <summary>
        /// Written by the accept or connect worker thread and polled by WaitForLanConnection on the
        /// calling thread. Both init paths reset it to false before starting their worker.
        /// </summary>
        public bool IsLanConnSuccess = false;
        Thread LanSockDummyThread = null;
        /// <summary>
        /// Kept in a field so the waiting thread can close the listener after the wait, whether or
        /// not a host connected.
        /// </summary>
        Socket LanListener = null;
        #endregion
        #region UDP
        /// <summary>
        /// Replaced on every SendUDPLocalPairInfo call. StartUDPConnection and StopUdpConnection
        /// dereference it, so the pair-info step must have run on this instance first; otherwise
        /// their first access throws and is only logged.
        /// </summary>
        RPCUDPSocket udpsocket = null;
        public bool IsUDPConnSuccess = false;
        Thread UDPDummyThread = null;
        Thread SendUDPLocalPairInfoThread = null;
        Thread ConnectUDPThread = null;
        /// <summary>
        /// Counts UDP attempts across the retry chain in WaitForUdpConnection. It is reset to zero
        /// on success; once it reaches five, a failure schedules no further retry.
        /// </summary>
        int updconnectionretry = 0;
        #endregion
        #region WebSocket
        /// <summary>
        /// This channel's own WebSocket, separate from BInstance.webSock, which this class uses to
        /// send JSON control messages such as UDP pair info and the fallback stop message.
        /// </summary>
        public RPCNinjaWebSocketClient webSockClient = null;
        public bool IsWSConnSuccess = false;
        Thread WebSockDummyThread = null;
        #endregion

        /// <summary>
        /// Channel number. Channel 3 drives the UDP fan-out to 4 to 8, and channels 3, 5, 7 and 4,
        /// 6, 8 use different direction lookups when a UDP connect succeeds.
        /// </summary>
        int index = 0;
        FileTransferMainUI BInstance;
        /// <summary>
        /// When true, a successful UDP connect on channel 3 skips starting channels 4 to 8. It is
        /// cleared after every successful UDP connect.
        /// </summary>
        public bool bIsReconnection = false;

        /// <summary>
        /// Runs StopFileTransferEvent for as long as the instance lives.
        /// </summary>
        Thread StopFileTransferThread = null;

        /// <summary>
        /// Starts the stop-event thread at once, so every instance, including those created by
        /// StartMultipleUDPConnections, listens for its stop signal from creation.
        /// </summary>
        public ViewerMainClass(FileTransferMainUI MainInstance, int i)
        {
            try
            {
                BInstance = MainInstance;
                index = i;
                updconnectionretry = 0;
                // The lambda reads index when the thread runs; index is assigned on the line
                // above, before Start, so the event name uses the right channel.
                StopFileTransferThread = new Thread(() => StopFileTransferEvent());
                StopFileTransferThread.SetApartmentState(ApartmentState.STA);
                StopFileTransferThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ ViewerMainClass : " + ex.ToString());
            }
        }


        /// <summary>
        /// Sets up the transport chosen by App.connType. If it connected, sends the byte 171
        /// through SocketCommunication, marks the channel not free in App.IsWebSocketFreeDic and
        /// restarts the keepalive thread. Returns true only on that path. Types 1 and 3 go through
        /// the LAN setup and 2 and 4 through the WebSocket setup, with 4 passing true as the first
        /// argument. A failed connect, or an exception, returns false.
        /// </summary>
        public bool StartConnection(int FreePort, string vproxy)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartConnection -> " + index.ToString());
                if (App.connType == 1)
                {
                    InitializeMultipleLanConnection(FreePort);
                }
                else if (App.connType == 2)
                {
                    InitializeClientSocketForWebSocket(false, vproxy);
                }
                else if (App.connType == 3)
                {
                    InitializeMultipleLanConnection(FreePort);
                }
                else if (App.connType == 4)
                {
                    InitializeClientSocketForWebSocket(true, vproxy);
                }
                // The success test follows the transport family, and each init method resets its
                // own flag to false before trying, so a stale success from an earlier call is not
                // reported.
                if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    if (IsWSConnSuccess == true)
                    {
                        // The last argument false matches the LAN and WebSocket keepalives; only
                        // the UDP keepalive passes true.
                        byte[] bData = new byte[] { 171 };
                        SocketCommunication.GetInstance.Send(bData, 1, index,false);
                        // The keepalive thread sends only while App.GetIsWebSocketFree(index) is
                        // true, so marking the channel not free holds off pings until other code
                        // marks it free again.
                        App.IsWebSocketFreeDic[index] = false;
                        try
                        {
                            // Any earlier keepalive thread is aborted first so one channel does
                            // not end up with two ping loops; errors from the abort are ignored.
                            if (WebSockDummyThread != null && WebSockDummyThread.IsAlive)
                            {
                                WebSockDummyThread.Abort();
                            }
                        }
                        catch (Exception)
                        {
                        }

                        WebSockDummyThread = new Thread(DummyThreadForWebsocket);
                        WebSockDummyThread.SetApartmentState(ApartmentState.STA);
                        WebSockDummyThread.Start();

                        return true;
                    }
                }
                else if (App.connType == 1 || App.connType == 3)
                {
                    // Same sequence as the WebSocket branch, but the success flag and keepalive
                    // thread are the LAN ones.
                    if (IsLanConnSuccess == true)
                    {
                        byte[] bData = new byte[] { 171 };
                        SocketCommunication.GetInstance.Send(bData, 1, index,false);
                        App.IsWebSocketFreeDic[index] = false;
                        try
                        {
                            if (LanSockDummyThread != null && LanSockDummyThread.IsAlive)
                            {
                                LanSockDummyThread.Abort();
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // The LAN keepalive checks LAN connectivity through SocketCommunication
                        // before each ping and ends when the socket is gone.
                        LanSockDummyThread = new Thread(DummyThreadForLansocket);
                        LanSockDummyThread.SetApartmentState(ApartmentState.STA);
                        LanSockDummyThread.Start();
                        return true;
                    }
                }                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ StartConnection : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Opens or creates a manual-reset named event and waits on it in a loop. The name joins
        /// the stop-event prefix, App.uniqueid, an underscore and the channel index; unique id abc
        /// on channel 3 gives the prefix followed by abc_3. Each signal is reset and turned into
        /// one StopFileTransferProgressbar call. If creating the event throws, it retries after one
        /// second and gives up on the fifth failure.
        /// </summary>
        private void StopFileTransferEvent()
        {
            int nRetry = 0;
            while (true)
            {
                try
                {
                    // ManualReset keeps the event signalled until Reset is called, so the Reset
                    // after WaitOne is what stops a single signal from running the stop logic over
                    // and over.
                    EventWaitHandle stopFileTransferEvt = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + index.ToString());
                    while (true)
                    {
                        try
                        {
                            stopFileTransferEvt.WaitOne();
                            stopFileTransferEvt.Reset();
                            RPCFTLog.WriteLogFile(index.ToString() + " -> StopFileTransferEvent Triggered");
                            // Maps the channel index to the transfer index that the stop
                            // dictionaries and direction checks use.
                            int itransferindex = BInstance.GetIndexWithChannel(index);
                            RPCFTLog.WriteLogFile(index.ToString() + " -> StopFileTransferEvent itransferindex : " + itransferindex.ToString());
                            // Errors inside one stop are logged by the inner catch and the loop
                            // waits for the next signal, so one failed stop does not end the
                            // listener.
                            StopFileTransferProgressbar(itransferindex);
                        }
                        catch (ThreadAbortException)
                        {
                            stopFileTransferEvt.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> StopFileTransferEvent : Exception at StopFileTransferEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Each failed creation sleeps one second. nRetry values 1 to 4 continue and 5
                    // breaks, so there are five attempts in all before the thread exits.
                    Thread.Sleep(1000);
                    nRetry++;
                    RPCFTLog.WriteLogFile(index.ToString() + " -> StopFileTransferEvent : Exception while creating  event (" + nRetry + ") at WaitForWindowCloseEvent: " + ex.Message);
                    if (nRetry < 5)
                    {
                        continue;
                    }
                    break;
                }
            }

        }
        /// <summary>
        /// Finds the transfer direction, checking host-to-viewer before viewer-to-host. It sets the
        /// matching stop flag in App, waits 100 ms, then tells the remote side over the active
        /// transport. If neither direction matches, it only ends the transfer in the owner's UI. A
        /// per-channel WebSocket that exists but is disconnected gets only a log line, with no
        /// fallback to the owner's socket.
        /// </summary>
        private void StopFileTransferProgressbar(int itansferindex)
        {
            try
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> FileTransfer aborted by user");
                if (BInstance.GetHostToViewer(itansferindex))
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> H2V FileTransfer aborted by user");
                    // The flag is keyed by transfer index, not channel index, and is set before
                    // any message goes out.
                    App.H2VStopDic[itansferindex] = true;
                    System.Threading.Thread.Sleep(100);
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (BInstance.LANStringSocket != null)
                        {
                            if (BInstance.LANStringSocket.Connected)
                            {
                                // Holding the owner's shared lock keeps the byte 71 and the
                                // length-prefixed JSON that follows together on the socket,
                                // provided every other sender on LANStringSocket takes the same
                                // lock.
                                lock (FileTransferMainUI._lockLanSecondSendObject)
                                {
                                    byte[] bData = new byte[] { 71 };
                                    BInstance.LANStringSocket.Send(bData, 1, SocketFlags.None);
                                    // The JSON carries the channel index as con, while the stop
                                    // flag above used the transfer index.
                                    SendStopProtocolviaSecondLan(index);
                                    RPCFTLog.WriteLogFile(index.ToString() + " -> LAN : H2V FileTransfer aborted by user");
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> LAN : H2V Lan socket not connected");
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> H2V FileTransfer LANSecondSocket is null");
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSockClient != null)
                        {
                            if (webSockClient.isConnected)
                            {
                                // 45.ToString() sends the two-character text 45 as a plain
                                // message, not the JSON form used on the owner's socket.
                                webSockClient.SendData(45.ToString());
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WS : H2V FileTransfer aborted by user");
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WS : H2V webSockClient is not connected");
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> WS : H2V webSockClient is null");
                            // With no per-channel client, the stop goes as JSON over the owner's
                            // webSock instead.
                            if (BInstance.webSock.isConnected)
                            {
                                SendStopProtocolviaMainWebSock(index);
                                RPCFTLog.WriteLogFile(index.ToString() + " -> json WS : H2V FileTransfer aborted by user");
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WS : H2V Main webSock is not connected");
                            }
                        }
                    }
                }
                else if (BInstance.GetViewerToHost(itansferindex))
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> V2H FileTransfer aborted by user");
                    // Viewer-to-host stops use App.stopFTDic rather than H2VStopDic; the messages
                    // sent afterwards are the same as in the host-to-viewer branch.
                    App.stopFTDic[itansferindex] = true;
                    System.Threading.Thread.Sleep(100);
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (BInstance.LANStringSocket != null)
                        {
                            if (BInstance.LANStringSocket.Connected)
                            {
                                lock (FileTransferMainUI._lockLanSecondSendObject)
                                {
                                    byte[] bData = new byte[] { 71 };
                                    BInstance.LANStringSocket.Send(bData, 1, SocketFlags.None);
                                    SendStopProtocolviaSecondLan(index);
                                    RPCFTLog.WriteLogFile(index.ToString() + " -> LAN : V2H FileTransfer aborted by user");
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> LAN : V2H Lan socket not connected");
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> V2H FileTransfer LANSecondSocket is null");
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSockClient != null)
                        {
                            if (webSockClient.isConnected)
                            {
                                webSockClient.SendData(45.ToString());
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WS : V2H FileTransfer aborted by user");
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WS : V2H webSockClient is not connected");
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> WS : V2H webSockClient is null");
                            if (BInstance.webSock.isConnected)
                            {
                                SendStopProtocolviaMainWebSock(index);
                                RPCFTLog.WriteLogFile(index.ToString() + " -> json WS : V2H FileTransfer aborted by user");
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WS : V2H Main webSock is not connected");
                            }
                        }
                    }
                }
                else
                {
                    // Neither direction check matched the transfer index, so nothing is sent and
                    // only the UI's end-of-transfer update runs.
                    RPCFTLog.WriteLogFile(index.ToString() + " -> UNKNOWN Stop.");
                    BInstance.UpdateMultipleTransferEnd(itansferindex);                    
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> Exception in StopFileTransferProgressbar " + ex.ToString());
            }
        }
        /// <summary>
        /// Frames the JSON as a four-byte length followed by the UTF-8 bytes. BitConverter writes
        /// the length in the machine's byte order, little-endian on x86 and x64, so a 30-byte
        /// payload is preceded by 1E 00 00 00. Both callers hold the LAN send lock across this call
        /// and the byte sent before it.
        /// </summary>
        private void SendStopProtocolviaSecondLan(int con)
        {
            var stopxfer = new LanSecondJson()
            {
                protocol = 45,
                con = con
            };

            string dataString = JsonConvert.SerializeObject(stopxfer);
            byte[] SendingBuffer = Encoding.UTF8.GetBytes(dataString);
            // The length is the UTF-8 byte count, not the character count, so non-ASCII text still
            // frames correctly.
            int Totalsize = SendingBuffer.Length;
            BInstance.LANStringSocket.Send(BitConverter.GetBytes(Totalsize), 4, SocketFlags.None);
            BInstance.LANStringSocket.Send(SendingBuffer, Totalsize, SocketFlags.None);
        }

        /// <summary>
        /// Same protocol 45 and con fields as the LAN form, sent as one JSON text message on the
        /// owner's webSock with no length prefix.
        /// </summary>
        private void SendStopProtocolviaMainWebSock(int con)
        {
            var stopxfer = new WebSockDataString()
            {
                protocol = 45,
                con = con
            };

            string jsonString = JsonConvert.SerializeObject(stopxfer);        
            BInstance.webSock.SendData(jsonString);
            
        }

        #region Close All Sockets
        /// <summary>
        /// Closes this channel's WebSocket, LAN socket and UDP socket, then clears the three
        /// references and IsUDPConnSuccess. IsLanConnSuccess and IsWSConnSuccess keep their values,
        /// and the keepalive and stop-event threads are not stopped here.
        /// </summary>
        public void CloseAllSockets()
        {
            try
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> CloseAllSockets");
                if (webSockClient != null)
                {
                    webSockClient.CloseConnection();
                }
                // LAN shutdown has its own try, so a failure there still lets the UDP socket be
                // closed and the references cleared.
                try
                {
                    if (LanSocket != null)
                    {
                        LanSocket.Shutdown(SocketShutdown.Both);
                        LanSocket.Close();
                    }
                }
                catch (Exception)
                {
                }
                if (udpsocket != null)
                {
                    udpsocket.CloseConnection();
                }
                webSockClient = null;
                LanSocket = null;
                udpsocket = null;
                IsUDPConnSuccess = false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ CloseAllSockets : " + ex.ToString());
            }
        }
        #endregion

        #region Lan Socket
        /// <summary>
        /// Drops any previous LAN socket, then listens for server and dynamicserver, or connects to
        /// BInstance.DynamicServerHostIPAdd for dynamicclient. Any other lanConnectionType leaves
        /// the channel unconnected and IsLanConnSuccess unchanged.
        /// </summary>
        public void InitializeMultipleLanConnection(int FreePort)
        {
            CloseLanSocketIfRunning();
            if (BInstance.lanConnectionType == LanConnectionType.server)
            {
                InitializeServerSocketForLan(FreePort);
            }
            else if (BInstance.lanConnectionType == LanConnectionType.dynamicserver)
            {
                InitializeServerSocketForLan(FreePort);
            }
            else if (BInstance.lanConnectionType == LanConnectionType.dynamicclient)
            {
                // In client mode FreePort is used as the remote port.
                InitializeClientSocketForLan(BInstance.DynamicServerHostIPAdd, FreePort);
            }
        }
        /// <summary>
        /// Runs the blocking Accept on a separate thread and waits up to about ten seconds. The
        /// listener is then closed either way, which makes a still-pending Accept on the worker
        /// fail. On success only the accepted socket is kept and registered with
        /// SocketCommunication for this channel; on timeout the worker is also aborted if it is
        /// still alive.
        /// </summary>
        private void InitializeServerSocketForLan(int FreePort)
        {
            try
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> Start InitializeServerSocketForLan");
                // Reset before the worker starts so a success flag from an earlier attempt is not
                // taken for this one.
                IsLanConnSuccess = false;
                Thread acceptThread = new Thread(() => AcceptLanConnectionFromHost(FreePort));
                acceptThread.SetApartmentState(ApartmentState.STA);
                acceptThread.Start();

                WaitForLanConnection();
                try
                {
                    if (LanListener != null)
                    {
                        LanListener.Close();
                    }
                }
                catch (Exception)
                {
                }
                LanListener = null;
                if (IsLanConnSuccess)
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Lan Connection Success.");
                    // From here SocketCommunication sends for this channel go through the accepted
                    // LAN socket.
                    SocketCommunication.GetInstance.SetSocketObject(LanSocket, index);
                 

                }
                else
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Lan Connection Failed.");
                    if(acceptThread != null && acceptThread.IsAlive )
                    {
                        acceptThread.Abort();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ InitializeClientSocketForLanSocket : " + ex.ToString());
            }
        }
        /// <summary>
        /// Polls the flag every 200 ms. The count reaches 50 after 49 sleeps, about 9.8 seconds,
        /// and the loop gives up; log lines are written at counts 1, 11, 21, 31 and 41. It returns
        /// nothing, so callers read IsLanConnSuccess afterwards.
        /// </summary>
        private void WaitForLanConnection()
        {
            int count = 0;
            while (!IsLanConnSuccess)
            {
                count++;
                if (count % 10 == 1)
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> LanFailed");
                }
                if (count == 50)//10sec                
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Lan 10 secs Timeout");
                    break;
                }
                System.Threading.Thread.Sleep(200);
            }
        }
        /// <summary>
        /// A positive FreePort is used as the port. Otherwise connType 1 uses App.port + 22 + index
        /// and connType 3 uses App.port + 10 + index; App.port 5000 on channel 3 gives 5025 for
        /// type 1 and 5013 for type 3. One connection is accepted, and the caller closes the
        /// listener after its wait.
        /// </summary>
        private void AcceptLanConnectionFromHost(int FreePort)
        {
            try
            {
                Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                // Stored before Bind so the waiting thread can close it on timeout even while
                // Accept is blocking.
                LanListener = listener;
                int Port = 0;

                if (FreePort > 0)
                {
                    Port = FreePort;
                }
                else if (App.connType == 1)
                {
                    Port = App.port + 22 + index;
                }
                else if (App.connType == 3)
                {
                    Port = App.port + 10 + index;
                }
                RPCFTLog.WriteLogFile(index.ToString() + " -> Accept Lan Connection From Host with port : " + Port.ToString());
                if (listener != null)
                {
                    IPEndPoint EndPoint = new IPEndPoint(IPAddress.Any, Port);
                    listener.Bind(EndPoint);
                    // Backlog of 10, though only the first queued connection is accepted.
                    listener.Listen(10);
                    LanSocket = listener.Accept();
                    // NoDelay false keeps Nagle's algorithm on, so small writes such as the
                    // one-byte pings may be coalesced.
                    LanSocket.NoDelay = false;
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Lan Connection Status : " + LanSocket.Connected.ToString());
                    // Set only after Accept returned and LanSocket was assigned, which ends the
                    // caller's polling loop.
                    IsLanConnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ AcceptLanConnectionFromHost : " + ex.ToString());
            }
        }


        /// <summary>
        /// Client counterpart of the server setup. It connects on a worker thread, waits the same
        /// nine to ten seconds, registers LanSocket on success and aborts the worker on timeout.
        /// There is no listener to close on this path.
        /// </summary>
        public void InitializeClientSocketForLan(string IP, int Port)
        {
            try
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> Start InitializeClientSocketForLan");
                IsLanConnSuccess = false;

                Thread lanThread = new Thread(() => LanConnectionToHost(IP, Port));
                lanThread.SetApartmentState(ApartmentState.STA);
                lanThread.Start();

                WaitForLanConnection();
                if (IsLanConnSuccess)
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Lan Connection Success.");
                    SocketCommunication.GetInstance.SetSocketObject(LanSocket, index);

                }
                else
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Lan Connection Failed.");
                    if (lanThread != null && lanThread.IsAlive)
                    {
                        lanThread.Abort();
                    }

                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ InitializeClientSocketForLan : " + ex.ToString());
            }

        }

        /// <summary>
        /// Does nothing when IP is null or empty or Port is 0, and the caller's wait then times
        /// out. IPAddress.Parse accepts only literal addresses, so a host name throws here and the
        /// error is logged.
        /// </summary>
        public void LanConnectionToHost(string IP, int Port)
        {
            try
            {
                if (!string.IsNullOrEmpty(IP) && Port != 0)
                {
                    SocketPermission permission;
                    permission = new SocketPermission(NetworkAccess.Connect,
                            TransportType.All, "", SocketPermission.AllPorts);
                    RPCFTLog.WriteLogFile(index.ToString() + " -> LanConnectionToHost IP : " + IP + " , Port : " + Port.ToString());
                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(IP), Port);
                    // Assigned before Connect, so the field holds an unconnected socket during the
                    // attempt and keeps it if Connect fails.
                    LanSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);

                    if (LanSocket != null)
                    {
                        LanSocket.NoDelay = false;
                        RPCFTLog.WriteLogFile(index.ToString() + " -> LanConnectionToHost : waiting for Connection");
                        // Blocks until the connection is made or refused; the caller's timeout
                        // does not cancel it, only the abort of this thread does.
                        LanSocket.Connect(remoteEP);
                        RPCFTLog.WriteLogFile(index.ToString() + " -> LanConnectionToHost : Connection established : " + LanSocket.Connected.ToString());
                        IsLanConnSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LanConnectionToHost : " + ex.ToString());
            }
        }


        /// <summary>
        /// Shutdown throws on a socket that never connected. The empty catch keeps that from
        /// skipping the null assignment after it, which runs in every case.
        /// </summary>
        private void CloseLanSocketIfRunning()
        {
            try
            {
                if (LanSocket != null)
                {
                    LanSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    LanSocket.Close();
                }
            }
            catch (Exception)
            {
            }
            LanSocket = null;
        }

        /// <summary>
        /// Keepalive: waits 20 seconds, then every 20 seconds while App.IsFTUIOpen, sends the byte
        /// 171 if the channel is free and the LAN socket is still connected. It exits on a
        /// disconnected socket or on any exception; StartConnection starts a fresh one on the next
        /// successful LAN connect.
        /// </summary>
        private void DummyThreadForLansocket()
        {
            try
            {
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        // A busy channel skips the ping without ending the loop; only a lost
                        // connection or an error ends it.
                        if (App.GetIsWebSocketFree(index))
                        {
                            if (SocketCommunication.GetInstance.CheckIfLanSockConnected(index))
                            {
                                byte[] bData = new byte[] { 171 };
                                SocketCommunication.GetInstance.Send(bData, 1, index,false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> LanSocket is disconnected so break");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> E @ DummyThreadForLansocket : " + ex.ToString());
                        break;
                    }
                    // Runs after the try, so with testing logs on an error in the free-state read
                    // here is caught by the outer catch and ends the thread quietly.
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFileWSstring(index.ToString() + " -> IsWebSocketFree : " + App.GetIsWebSocketFree(index).ToString());
                    }
                    Thread.Sleep(20000);
                }
            }
            catch (Exception ex)
            {
            }

        }
        #endregion

        #region UDP Socket
        /// <summary>
        /// Runs the pair-info step on a fresh thread, aborting any earlier one.
        /// StartMultipleUDPConnections calls it for channels 4 to 8.
        /// </summary>
        public void StartSendUDPLocalPairInfoThread()
        {
            try
            {
                if (SendUDPLocalPairInfoThread != null && SendUDPLocalPairInfoThread.IsAlive)
                {
                    SendUDPLocalPairInfoThread.Abort();
                }
                SendUDPLocalPairInfoThread = new Thread(() => SendUDPLocalPairInfo());
                SendUDPLocalPairInfoThread.SetApartmentState(ApartmentState.STA);
                SendUDPLocalPairInfoThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ StartSendUDPLocalPairInfoThread : " + ex.ToString());
            }
        }
        /// <summary>
        /// First step of UDP setup. It disposes any previous UDP socket, creates a new one for this
        /// channel, asks it for its local pair info, and sends that as JSON protocol 137, with con
        /// set to the channel, over the owner's webSock. StartUDPConnection later hands the remote
        /// pair info to this same udpsocket. WaitForUdpConnection also calls this directly on its
        /// retry path.
        /// </summary>
        private void SendUDPLocalPairInfo()
        {
            try
            {
                string msg = string.Empty;
                try
                {
                    if (udpsocket != null)
                    {
                        udpsocket.Dispose();
                    }
                }
                catch (Exception e)
                {
                }
                // A new socket object on every call, so remote pair info stored on an earlier
                // socket is not carried over.
                udpsocket = new RPCUDPSocket(index);
                msg = udpsocket.GetUDPPairInfo(false);
                RPCFTLog.WriteLogFileWSstring("local pair info " + index.ToString() + " : " + msg);
                // Without an owner WebSocket the new socket is still created but no pair info is
                // sent.
                if (BInstance.webSock != null)
                {
                    var udpPairInfo = new WebSockDataString()
                    {
                        protocol = 137,
                        con = index,                       
                        information = msg
                    };

                    string jsonString = JsonConvert.SerializeObject(udpPairInfo);
                    BInstance.webSock.SendData(jsonString);

                    RPCFTLog.WriteLogFile("sent local pairinfo at SendUDPLocalPairInfo con : " + index.ToString());

                }
                else
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> websock is null at SendUDPLocalPairInfo");
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ SendUDPLocalPairInfo ex : " + ex.ToString());
            }
        }
        /// <summary>
        /// Stores the remote pair info on the socket made by SendUDPLocalPairInfo, then starts
        /// WaitForUdpConnection on a new thread, aborting any earlier one. A null or empty string
        /// is stored but starts nothing.
        /// </summary>
        public void StartUDPConnection(string remotepairinfo)
        {
            try
            {
                RPCFTLog.WriteLogFileWSstring("mainclass remote pair info " + index.ToString() + " : " + remotepairinfo);
                udpsocket.remotepairinfo = remotepairinfo;
                try
                {
                    if (ConnectUDPThread != null && ConnectUDPThread.IsAlive)
                    {
                        ConnectUDPThread.Abort();
                    }                    

                    if (!string.IsNullOrEmpty(remotepairinfo))
                    {
                        ConnectUDPThread = new Thread(() => WaitForUdpConnection());
                        ConnectUDPThread.SetApartmentState(ApartmentState.STA);
                        ConnectUDPThread.Start();
                    }                    
                    
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ ViewerMainClass WaitForUdpConnection Start : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ViewerMainClass StartUDPConnection ex : " + ex.ToString());
            }
        }
        /// <summary>
        /// Counts the attempt, starts the UDP connect, sends JSON protocol 139 for this channel
        /// over the owner's webSock, then polls every 100 ms. Polling stops when the socket
        /// connects, reports failure, or reaches 650 polls, about 65 seconds. Success registers the
        /// socket and sets App flags; failure may schedule a retry.
        /// </summary>
        private void WaitForUdpConnection()
        {
            try
            {
                updconnectionretry++;
                udpsocket.ConnectToHostUDP();

                var udpPairInfo = new WebSockDataString()
                {
                    protocol = 139,
                    con = index
                };

                string jsonString = JsonConvert.SerializeObject(udpPairInfo);
                // Sent right after the connect starts and before the polling begins.
                BInstance.webSock.SendData(jsonString);

                RPCFTLog.WriteLogFile(index.ToString() + " -> Sent 139 at WaitForUdpConnection");

                int count = 0;
                while (!udpsocket.IsConnected)
                {
                    if (udpsocket.IsConnectionFailed)
                    {
                        RPCFTLog.WriteLogFile("Udp Connect Failed at try : " + updconnectionretry.ToString() + ", con : " + index.ToString());
                        break;
                    }
                    Thread.Sleep(100);
                    count++;
                    // 650 polls of 100 ms each give about 65 seconds before the attempt counts as
                    // timed out.
                    if (count == 650)
                    {
                        RPCFTLog.WriteLogFile("Udp Connect TimeOut at try : " + updconnectionretry.ToString() + ", con : " + index.ToString());
                        break;
                    }
                }
                

                if (udpsocket.IsConnected)
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> UDP Connection Success");
                    updconnectionretry = 0;
                    // Registered before the channel-3 speed check below, so it stays registered
                    // even when that check makes the method return early.
                    SocketCommunication.GetInstance.SetSocketObject(udpsocket, index);

                    // Channel 3 also checks the connection time. If GetResponseTimeAndIsUDPFast
                    // rejects it, the session start time is still updated, but the method returns
                    // before setting any flag, starting the keepalive or fanning out to other
                    // channels.
                    if (index == 3)
                    {                        
                        RPCFTLog.WriteLogFile(index.ToString() + " -> UDPConnectionTime : " + udpsocket.UDPConnectionTime.ToString());
                        if (GetResponseTimeAndIsUDPFast(udpsocket.UDPConnectionTime))
                        {                           
                            // The owner is told the session switched to UDP only on this accepted
                            // path; both paths fire the start-time event.
                            BInstance.bSessionSwitchedToUDP = true;
                            BInstance.TriggerUpdateSessionStartTimeEvent();
                            
                        }
                        else
                        {
                            BInstance.TriggerUpdateSessionStartTimeEvent();
                            RPCFTLog.WriteLogFile(index.ToString() + " -> UDP RTT is slow so return");
                            return;
                        }
                    }

                    IsUDPConnSuccess = true;                    
                    App.IsEnableUdpConnectionDic[index] = true;
                    // The transfer index picks which switch flag to set below; the log line
                    // appears only for positive values.
                    var itransferindex = BInstance.GetIndexWithChannel(index);
                    if (itransferindex > 0)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> UDP Connection itransferindex : " + itransferindex.ToString());
                    }

                    // With reconnection support, a channel whose transfer is viewer-to-host gets
                    // V2HSwitchToUdpDic, host-to-viewer gets H2VSwitchToUdpDic, and one with
                    // neither gets IsUdpConnectionDic. Channels 3, 5 and 7 use the plain direction
                    // checks and 4, 6 and 8 the Dual ones; other channel numbers set no flag here.
                    if (BInstance.VersionCheckForUDPReconnectionSupport())
                    {
                        if (index == 3 || index == 5 || index == 7)
                        {
                            if (BInstance.GetViewerToHost(itransferindex))
                            {
                                App.V2HSwitchToUdpDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> V2HSwitchToUdp");
                            }
                            else if (BInstance.GetHostToViewer(itransferindex))
                            {
                                App.H2VSwitchToUdpDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> H2VSwitchToUdp");
                            }
                            else
                            {
                                App.IsUdpConnectionDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> IsUdpConnection");
                            }
                        }
                        else if (index == 4 || index == 6 || index == 8)
                        {
                            if (BInstance.GetViewerToHostDual(itransferindex))
                            {
                                App.V2HSwitchToUdpDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> V2HSwitchToUdp");
                            }
                            else if (BInstance.GetHostToViewerDual(itransferindex))
                            {
                                App.H2VSwitchToUdpDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> H2VSwitchToUdp");
                            }
                            else
                            {
                                App.IsUdpConnectionDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> IsUdpConnection");
                            }
                        }
                    }
                    else
                    {
                        // Without reconnection support only a channel with no transfer in either
                        // direction is marked as UDP; a channel mid-transfer is left unmarked.
                        if (index == 3 || index == 5 || index == 7)
                        {
                            if (!BInstance.GetViewerToHost(itransferindex) && !BInstance.GetHostToViewer(itransferindex))
                            {
                                App.IsUdpConnectionDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> IsUdpConnection");
                            }
                        }
                        else if (index == 4 || index == 6 || index == 8)
                        {
                            if (!BInstance.GetViewerToHostDual(itransferindex) && !BInstance.GetHostToViewerDual(itransferindex))
                            {
                                App.IsUdpConnectionDic[index] = true;
                                RPCFTLog.WriteLogFile(index.ToString() + " -> IsUdpConnection");
                            }
                        }
                    }

                    // Marks the UDP channel free, so its keepalive may send once its first
                    // 20-second wait ends.
                    App.IsUdpSocketFreeDic[index] = true;

                    try
                    {
                        // An earlier UDP keepalive is aborted so reconnects do not stack ping
                        // loops.
                        if (UDPDummyThread != null && UDPDummyThread.IsAlive)
                        {
                            UDPDummyThread.Abort();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    UDPDummyThread = new Thread(() =>DummyThreadForUdpsocket());
                    UDPDummyThread.SetApartmentState(ApartmentState.STA);
                    UDPDummyThread.Start();

                    // Fan-out from channel 3 when bIsReconnection is false: channels 5 and 7
                    // always, plus 4, 6 and 8 if the dual-engine check passes. That gives the
                    // start order 4, 5, 6, 7, 8 or just 5, 7.
                    if (index == 3 && bIsReconnection == false)
                    {
                        var udpdual = BInstance.VersionCheckForUdpDualEngine();
                        if (udpdual)
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> Start Parallel UDP Socket : 4");
                            StartMultipleUDPConnections(4);
                        }
                        StartMultipleUDPConnections(5);
                        if (udpdual)
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> Start Parallel UDP Socket : 6");
                            StartMultipleUDPConnections(6);
                        }
                        StartMultipleUDPConnections(7);
                        if (udpdual)
                        {
                            RPCFTLog.WriteLogFile(index.ToString() + " -> Start Parallel UDP Socket : 8");
                            StartMultipleUDPConnections(8);
                        }
                    }

                    // Cleared so the next success on this instance fans out again unless the flag
                    // is set true before then.
                    bIsReconnection = false;
                }
                else
                {
                    // Failure path: closes the socket, sleeps 60 seconds on this thread, then
                    // calls SendUDPLocalPairInfo directly, which recreates udpsocket and resends
                    // protocol 137. The counter is not reset here, so attempts 1 to 4 each wait
                    // and resend, and attempt 5 only writes the final log line.
                    RPCFTLog.WriteLogFile(index.ToString() + " -> UDP Connection Failed : " + updconnectionretry.ToString());
                    if (updconnectionretry < 5)
                    {
                        udpsocket.CloseConnection();
                        Thread.Sleep(60000);
                        SendUDPLocalPairInfo();
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> UDP Connection Failed after All Retries");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ WaitForUdpConnection : " + ex.ToString());
            }
        }
        /// <summary>
        /// Reuses the owner's instance for that channel if the dictionary has one. Otherwise it
        /// creates and stores a new one, which starts that channel's stop-event thread, and then
        /// starts its pair-info step. The other channels run their own WaitForUdpConnection, and
        /// because their index is not 3 they do not fan out further.
        /// </summary>
        private void StartMultipleUDPConnections(int ichannelnumber)
        {
            try
            {
                if (BInstance.ViewerMainClassDic.ContainsKey(ichannelnumber) == false)
                {
                    BInstance.ViewerMainClassDic[ichannelnumber] = new ViewerMainClass(BInstance, ichannelnumber);
                }
                BInstance.ViewerMainClassDic[ichannelnumber].StartSendUDPLocalPairInfoThread();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ StartMultipleUDPConnections : " + ex.ToString());
            }
        }
        /// <summary>
        /// Closes the UDP socket but keeps the reference and IsUDPConnSuccess; a null socket throws
        /// and the error is only logged.
        /// </summary>
        public  void StopUdpConnection()
        {
            try
            {
                udpsocket.CloseConnection();
                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ StopUdpConnection : " + ex.ToString());
            }
        }
        /// <summary>
        /// UDP keepalive: same 20-second timing as the LAN one. It checks App.GetIsUdpSocketFree
        /// and UDP connectivity and passes true as the last Send argument. Here the testing log
        /// sits inside the try, so an error there is logged and ends the loop.
        /// </summary>
        public void DummyThreadForUdpsocket()
        {
            try
            {
                
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsUdpSocketFree(index))
                        {
                            if (SocketCommunication.GetInstance.CheckIfUdpSockConnected(index))
                            {
                                byte[] bData = new byte[] { 171 };
                                SocketCommunication.GetInstance.Send(bData, 1, index,true);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> UdpSocket is disconnected so break");
                                break;
                            }
                        }

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFileWSstring(index.ToString() + " -> IsUdpSocketFree : " + App.GetIsUdpSocketFree(index).ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> E @ DummyThreadForUdpsocket : " + ex.ToString());
                        break;
                    }
                    Thread.Sleep(20000);
                }
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// When the big-chunk version check passes, accepts only times strictly between 0 and 1400:
        /// 900 passes, while 0 and 1400 fail. Otherwise every value, including 0, is accepted.
        /// </summary>
        private bool GetResponseTimeAndIsUDPFast(int UDPConnectionTime)
        {
            if (BInstance.VersionCheckForBigChunkTransfer())
            {
                if (UDPConnectionTime > 0 && UDPConnectionTime < 1400)
                    return true;
                else
                    return false;
            }
            else
            {
                // allow UDP by default
                return true;
            }
        }
        #endregion

        #region Websocket
        /// <summary>
        /// Builds this channel's proxy URL, reads proxy settings, and creates a WebSocket client
        /// unless a connected one already exists. It then polls every 200 ms while the main socket
        /// checked by CheckIfSock1Connected stays up. On success it registers the client with
        /// SocketCommunication and subscribes to its disconnect event; otherwise it closes the
        /// client.
        /// </summary>
        private void InitializeClientSocketForWebSocket(bool SuiteLaunch, string vproxy)
        {
            try
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> Starting WebSocket Connection.");
                // Reset before trying so StartConnection cannot report a success left over from an
                // earlier call.
                IsWSConnSuccess = false;
                string websocketUrl = string.Empty;
                string websocketToken_Owner = string.Empty;
                // Set from the product name; when true the URL gains the helpdesk parameter.
                bool heldesk = false;
                if (App.strProductname == "Helpdesk")
                {
                    heldesk = true;
                }

                // token_owner is left out when proxyTopic equals hostdesc, or when the owner topic
                // is empty or equals proxyTopic. Only an owner topic that differs from both is
                // sent.
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                {
                    websocketToken_Owner = string.Empty;
                }
                else if (string.Compare(BInstance.OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(BInstance.OwnerTopicID))
                {
                    websocketToken_Owner = string.Empty;
                }
                else
                {
                    websocketToken_Owner = BInstance.OwnerTopicID;
                }
                websocketUrl = GetViewerWebsocketUrl(
                heldesk,
                App.proxyTopic,
                websocketToken_Owner,
                index, vproxy);

                // The logged copy has the token replaced by ****. The IsNullOrEmpty check keeps
                // Replace from being called with a null or empty search value, which it rejects.
                string websocketUrlForLog = string.IsNullOrEmpty(App.token) ? websocketUrl : websocketUrl.Replace(App.token, "****");
                RPCFTLog.WriteLogFile("wss url :[" + websocketUrlForLog + "]");
                string proxyusername = string.Empty;
                string proxypassword = string.Empty;
                string proxy = string.Empty;
                GetProxyCredentials(out proxyusername, out proxypassword, out proxy);
                // An existing client is kept only while it is connected; otherwise a new one is
                // built from the current URL and proxy settings.
                if (webSockClient == null)
                {
                    webSockClient = new RPCNinjaWebSocketClient(websocketUrl, proxy, proxyusername, proxypassword, index);
                }
                else if (!webSockClient.isConnected)
                {
                    webSockClient = new RPCNinjaWebSocketClient(websocketUrl, proxy, proxyusername, proxypassword, index);
                }

                RPCFTLog.WriteLogFile(index.ToString() + " -> Waiting for WebSocket Connection.");
                var count = 0;
                var bMainWebSockConnected = SocketCommunication.GetInstance.CheckIfSock1Connected();
                // The wait also ends as soon as the main connection reports down, and the failure
                // log then shows bMainWebSockConnected as false.
                while (!webSockClient.isConnected & bMainWebSockConnected)
                {
                    count++;
                    if (count % 10 == 1)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> WSFailed");
                    }
                    // Count 100 is reached after 99 sleeps of 200 ms, about 19.8 seconds.
                    if (count == 100)//20sec
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> WebSock 20 secs Timeout");
                        break;
                    }
                    Thread.Sleep(200);
                    bMainWebSockConnected = SocketCommunication.GetInstance.CheckIfSock1Connected();
                }

                if (webSockClient.isConnected)
                {
                    IsWSConnSuccess = true;

                    RPCFTLog.WriteLogFile(index.ToString() + " -> WebSocket Connection Success.");
                    SocketCommunication.GetInstance.SetSocketObject(webSockClient, index);
                    // Attached only after a successful connect; the handler removes itself on its
                    // first call.
                    webSockClient.onDisconnected += webSockClient_onDisconnected;
                    

                }
                else
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> WebSocket Connection Failed After 10 secs Wait , bMainWebSockConnected : " + bMainWebSockConnected);
                    try
                    {
                        if (webSockClient != null)
                        {
                            // The failed client is closed, but the field still holds it, so the
                            // next call replaces it because it is not connected.
                            webSockClient.CloseConnection();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    if (bMainWebSockConnected)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> WebSocket Connection Failed");
                        
                    }

                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> E @ initializeClientSocketForWebSocket : " + ex.ToString());
            }
        }

        public String GetViewerWebsocketUrl(bool isheldesk,
                                            String susername,
                                            String stokenowner,
                                            int conindex,string vproxy)
        {            
            string strheldesk = string.Empty;
            string input_token_owner = string.Empty;
            string strusername = string.Empty;
            string secondaryindex = string.Empty;            
            string ping = string.Empty;
            if (isheldesk)
            {
                strheldesk = "&helpdesk=yes";
            }
            string nusername = "username=" + susername;
            if (!string.IsNullOrEmpty(stokenowner))
            {
                input_token_owner = "&token_owner=" + stokenowner;
            }
            if(BInstance.VersionCheckForMultipleFTConnectionIDChange())
            {
                strusername = "_mft";
            }
            else
            {
                strusername = "_ft";
            }
            
            // The channel index becomes part of the machine_id value, giving each channel its own
            // identifier on the proxy.
            strusername += conindex.ToString();
            ping = "&ping=yes";
            string action = "&action=connect_to_host_machine";
            string machineid = "&machine_id=" + Uri.EscapeDataString(App.connFromMacIdOrHostdesc);
            string viewer = "&auth=true";
            string token = "&token=" + App.token;
           
            return string.Format(@"wss://" + vproxy + "/proxy/connect?" + nusername + input_token_owner + action + machineid + strusername + ping + viewer + strheldesk + token);
        }
        public void GetProxyCredentials(out string username, out string password, out string urlProxy)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string ip = string.Empty;
            string port = string.Empty;
            username = string.Empty;
            password = string.Empty;
            urlProxy = string.Empty;
            string iproxytype = ini.Read("proxytype", "Proxy Settings");
            if (iproxytype == "1" || iproxytype == "2")
            {
                ip = ini.Read("proxyip", "Proxy Settings");
                port = ini.Read("proxyport", "Proxy Settings");
                username = ini.Read("username", "Proxy Settings");
                password = ini.Read("password", "Proxy Settings");
                if (!string.IsNullOrEmpty(ip))
                {
                    urlProxy = "http://" + ip + ":" + port;
                }

            }
        }
        /// <summary>
        /// Detaches itself first so it runs once per subscription, logs whether App.proxy answers a
        /// ping, then closes this channel's client. The field is not cleared here; a later
        /// InitializeClientSocketForWebSocket replaces it because it is no longer connected.
        /// </summary>
        private void webSockClient_onDisconnected(object sender, EventArgs e)
        {
            webSockClient.onDisconnected -= webSockClient_onDisconnected;
            if (webSockClient != null)
            {
                RPCFTLog.WriteLogFile(index.ToString() + " -> WebSock Disconnected on Host end");
                try
                {
                    bool success = App.PingHost(App.proxy);
                    RPCFTLog.WriteLogFile(index.ToString() + " -> Ping to Proxy : " + App.proxy + " is " + success.ToString());
                }
                catch (Exception ex)
                {
                }
                try
                {
                    if (webSockClient != null)
                    {
                        webSockClient.CloseConnection();
                    }
                }
                catch (Exception exx)
                {
                    RPCFTLog.WriteLogFile(index.ToString() + " -> webSockClient_onDisconnected : Exception :" + exx?.ToString());
                }

            }
        }
        /// <summary>
        /// WebSocket keepalive: same 20-second timing and exit rules as the LAN version, but
        /// connectivity is checked through CheckIfWebSockConnected for this channel.
        /// </summary>
        private void DummyThreadForWebsocket()
        {

            try
            {
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsWebSocketFree(index))
                        {

                            if (SocketCommunication.GetInstance.CheckIfWebSockConnected(index))
                            {
                                byte[] bData = new byte[] { 171 };
                                SocketCommunication.GetInstance.Send(bData, 1, index,false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(index.ToString() + " -> WebSocket is disconnected so break");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(index.ToString() + " -> E @ DummyThreadForWebsocket : " + ex.ToString());
                        break;
                    }
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFileWSstring(index.ToString() + " -> IsWebSocketFree : " + App.GetIsWebSocketFree(index).ToString());
                    }
                    Thread.Sleep(20000);
                }
            }
            catch (Exception ex)
            {
            }
        }

       

        #endregion

        /// <summary>
        /// Only sets the disposed flag; it closes no sockets and stops no threads. Sockets are
        /// closed by CloseAllSockets.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #region IDisposable Support
        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        #endregion
    }
}
