/*
 * Sets up the LAN link used by the file transfer window and handles part of the left (local) pane.
 * A LAN link is two TCP sockets to one endpoint, a main one and then a string one: AcceptCallback
 * accepts both on a listener, and InitializeClientSocketForLan connects both outward. For dynamic
 * link types a one-byte echo check can reject the link. Otherwise UpdateElementsPostLanConnection
 * gives the main socket to SocketCommunication, starts the string receive thread and sets
 * IsLanConnSuccess, which InitializeDynamicClientSocketForLan polls from another thread. The
 * left-pane handlers delete local items on a worker thread, queue viewer-to-host transfers in
 * MultipleTransferQue, and map keys to delete, refresh, rename, search and open.
 */
#region S1

using GongSolutions.Wpf.DragDrop;

#endregion S1

#region S2

using Ninja.WebSockets;

#endregion S2

#region S3

using Spire.Pdf;

#endregion S3

#region S4

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using WebSocketSharp;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

#endregion S4

namespace ObbeZa
{
    #region FileTransferMainUI

    public partial class FileTransferMainUI : Window, INotifyPropertyChanged, IDropTarget, IDragSource
    {
        #region S1

        #region AcceptCallback

        /// <summary>
        /// Completion callback for an asynchronous accept whose state object must be the listening
        /// Socket. The first accepted connection becomes the main socket. The second is taken with
        /// a blocking Accept on the same listener, so the peer has to connect main first and string
        /// second, as InitializeClientSocketForLan does. Any exception, including a cast failure on
        /// AsyncState, is only logged, and IsLanConnSuccess stays unset.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                RPCFTLog.WriteLogFile("AcceptCallback LAN Connection Accept");
                Socket listener = (Socket)ar.AsyncState;
                LANMainSocket = listener.EndAccept(ar);
                RPCFTLog.WriteLogFile("Main LAN Connection Success AcceptCallback : " + LANMainSocket.Connected.ToString());
                if (LANMainSocket.Connected)
                {
                    // Timeouts of 20 s send and 25 s receive go only on the main socket here; the
                    // string socket keeps its defaults.
                    LANMainSocket.NoDelay = false;
                    SetTimeoutForSocket(LANMainSocket);

                    // Short pause before the second, blocking Accept; this thread waits there
                    // until the string connection arrives.
                    Thread.Sleep(50);

                    LANStringSocket = listener.Accept();
                    RPCFTLog.WriteLogFile("String LAN Connection Status AcceptCallback : " + LANStringSocket.Connected.ToString());

                    // The echo check runs only for the two dynamic link types and only when the
                    // peer version supports it. Static server/client links skip straight to the
                    // post-connection setup.
                    if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                    {
                        if (VersionCheckForLanACKAfterConnectionSupport())
                        {
                            bool IsValidated = ValidateLanConnectionWithHost();
                            if (!IsValidated)
                            {
                                // On a failed check the sockets stay open but
                                // UpdateElementsPostLanConnection is skipped, so IsLanConnSuccess
                                // is never set by this path.
                                return;
                            }
                        }
                    }

                    UpdateElementsPostLanConnection();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in AcceptCallback....." + ex.ToString());
            }
        }

        #endregion AcceptCallback

        #region InitializeClientSocketForLan

        /// <summary>
        /// Connects outward to IP:Port twice, first the main socket and then the string socket,
        /// which must match the accept order on the listening side. It does nothing when IP is null
        /// or empty or Port is 0. A malformed IP makes IPAddress.Parse throw, and a refused connect
        /// throws from Connect; both are caught and logged. This method blocks, which is why
        /// InitializeDynamicClientSocketForLan runs it on its own thread.
        /// </summary>
        public void InitializeClientSocketForLan(String IP, int Port)
        {
            try
            {
                if (!String.IsNullOrEmpty(IP) && Port != 0)
                {
                    new SocketPermission(NetworkAccess.Connect, TransportType.All, "", SocketPermission.AllPorts);
                    RPCFTLog.WriteLogFile("InitializeClientSocketForLan IP : " + IP + " , Port : " + Port.ToString());

                    IPEndPoint Loipe = new IPEndPoint(IPAddress.Parse(IP), Port);
                    LANMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (LANMainSocket != null)
                    {
                        LANMainSocket.NoDelay = false;
                        RPCFTLog.WriteLogFile("InitializeClientSocketForLan : waiting for Main Connection");
                        LANMainSocket.Connect(Loipe);
                        RPCFTLog.WriteLogFile("InitializeClientSocketForLan : Main Connection established : " + LANMainSocket.Connected.ToString());
                    }

                    if (LANMainSocket.Connected)
                    {
                        // The 100 ms gap gives the listener time to return from its first accept
                        // before the string socket connects to the same endpoint.
                        Thread.Sleep(100);
                        LANStringSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                        if (LANStringSocket != null)
                        {
                            LANStringSocket.NoDelay = false;
                            RPCFTLog.WriteLogFile("InitializeClientSocketForLan : waiting for String Socket Connection");
                            LANStringSocket.Connect(Loipe);
                            RPCFTLog.WriteLogFile("InitializeClientSocketForLan : String Socket Connection established : " + LANStringSocket.Connected.ToString());
                        }

                        // Same dynamic-only validation as in AcceptCallback; a failed echo leaves
                        // the link unused and IsLanConnSuccess false.
                        if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                        {
                            if (VersionCheckForLanACKAfterConnectionSupport())
                            {
                                bool IsValidated = ValidateLanConnectionWithHost();
                                if (!IsValidated)
                                {
                                    return;
                                }
                            }
                        }

                        UpdateElementsPostLanConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeClientSocketForLan : " + ex.ToString());
            }
        }

        /// <summary>
        /// Attempts a dynamic-client LAN link with a time limit. The connect runs on an STA worker
        /// thread while this thread polls IsLanConnSuccess every 100 ms. Polling stops on success,
        /// when LANFailed is set elsewhere, or after 30 polls, about 3 seconds. If the link is not
        /// up by then, the worker is aborted. The caller then reads IsLanConnSuccess; this method
        /// returns nothing.
        /// </summary>
        public void InitializeDynamicClientSocketForLan(String IP, int Port)
        {
            try
            {
                // These flags are reset before the worker starts so that a result from an earlier
                // attempt cannot end the wait loop early.
                lanConnectionType = LanConnectionType.dynamicclient;
                DynamicServerHostIPAdd = IP;
                IsLanConnSuccess = false;
                LANFailed = false;

                Thread DynamicClientLANThread = new Thread(() =>
                {
                    InitializeClientSocketForLan(IP, Port);
                });

                DynamicClientLANThread.SetApartmentState(ApartmentState.STA);
                DynamicClientLANThread.Start();

                // Example: if IsLanConnSuccess turns true during the 12th pass, the loop breaks
                // after about 1.1 s of sleeping. Otherwise the counter reaches 30 and the loop
                // exits after 29 sleeps.
                int iDynamicClientTimeout = 0;
                while (!LANFailed)
                {
                    iDynamicClientTimeout++;
                    if (IsLanConnSuccess)
                    {
                        break;
                    }
                    else if (iDynamicClientTimeout == 30)
                    {
                        RPCFTLog.WriteLogFile("DynamicClient 3 secs Timeout");
                        break;
                    }

                    Thread.Sleep(100);
                }

                RPCFTLog.WriteLogFile("DynamicClient Lan Connection Status : " + IsLanConnSuccess.ToString());

                if (!IsLanConnSuccess)
                {
                    try
                    {
                        // The abort is attempted only while the worker is still alive, for example
                        // when it is blocked in Connect. Any exception from Abort is ignored.
                        if (DynamicClientLANThread != null && DynamicClientLANThread.IsAlive)
                        {
                            DynamicClientLANThread.Abort();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeDynamicClientSocketForLan : " + ex.ToString());
            }
        }

        /// <summary>
        /// Final step shared by both connection paths, once the main and string sockets exist. It
        /// registers the main socket with the SocketCommunication singleton and, for the file
        /// transfer module, may switch the connection type from its TCP value to its LAN value. It
        /// also starts the string receive thread, may close the websocket, and may start the
        /// dual-engine listener. IsLanConnSuccess is set only after these steps, so a thread
        /// polling that flag sees a fully set up link.
        /// </summary>
        private void UpdateElementsPostLanConnection()
        {
            try
            {
                SocketCommunication.GetInstance.SetSocketObject(LANMainSocket);

                RPCFTLog.WriteLogFile("Lan Connection Success ConnType : " + App.connType.ToString());

                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                    {
                        // For dynamic links only, the connection type is rewritten from its TCP
                        // value to its LAN value: 2 becomes 1 and 4 becomes 3. Other values are
                        // left as they are.
                        if (App.connType == 2)
                        {
                            App.connType = 1;
                            RPCFTLog.WriteLogFile("Dynamic Lan Connection Viewer TCP to LAN");
                        }
                        else if (App.connType == 4)
                        {
                            App.connType = 3;
                            RPCFTLog.WriteLogFile("Dynamic Lan Connection Suite TCP to LAN");
                        }

                        RPCFTLog.WriteLogFile("Dynamic Lan Connection Success ConnType : " + App.connType.ToString());
                    }

                    if (lanConnectionType == LanConnectionType.server)
                    {
                        // Called from a socket thread, so the grid change is marshalled onto the
                        // UI thread.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            FTGrid.Opacity = 1;
                        });
                    }
                    // Aborts any earlier string-receive thread and starts a new one that reads the
                    // string channel.
                    LaunchMainChannelStringThread();

                    // After a dynamic link is up, the websocket is closed between two 100 ms
                    // pauses. Any error while closing is ignored.
                    if (lanConnectionType == LanConnectionType.dynamicserver || lanConnectionType == LanConnectionType.dynamicclient)
                    {
                        Thread.Sleep(100);
                        try
                        {
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        Thread.Sleep(100);
                    }

                    IsLanConnSuccess = true;

                    // The second (dual-engine) LAN listener starts only on the static server side,
                    // only when the peer version supports dual engine, and only when multiple
                    // simultaneous transfers are not enabled. It runs on its own thread because
                    // StartDualEngineLANConnection blocks in Accept.
                    if (lanConnectionType == LanConnectionType.server && VersionCheckForDualEngine() >= 0 && !App.bSupportMultipleFT)
                    {
                        RPCFTLog.WriteLogFile("Launch Second Lan Connection For Dual Engine Thread");
                        Thread SecondLANThread = new Thread(() => StartDualEngineLANConnection());
                        SecondLANThread.SetApartmentState(ApartmentState.STA);
                        SecondLANThread.Start();
                    }
                }
                else
                {
                    // For any module other than file transfer, the link is only marked successful.
                    IsLanConnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateElementsPostLanConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// One-byte echo check on the main socket. It sends a byte of value 68 and waits up to 1 s
        /// for one byte back. It returns true only if the byte read is also 68. A receive timeout
        /// or socket error is logged and gives false.
        /// </summary>
        private bool ValidateLanConnectionWithHost()
        {
            try
            {
                byte[] byteForAck = new byte[1];
                byteForAck[0] = Convert.ToByte(68);
                LANMainSocket.Send(byteForAck, 1, SocketFlags.None);

                // This 1000 ms receive timeout stays on the main socket after the method returns;
                // it replaces the 25000 ms value that SetTimeoutForSocket may have set.
                LANMainSocket.ReceiveTimeout = 1000;

                // Trace with these values: iLeftToRecv is 1 - 1 = 0, so Receive reads up to 1 byte
                // into offset 0. A result of 1 takes byteRecvFlag to 0 and the loop ends. A result
                // of 0 (peer closed) ends it at once, leaving the buffer's initial zero, so the
                // check below fails.
                int byteRecv = 1;
                int byteRecvFlag = 1;
                byte[] oMessageBuff = new byte[1];
                while (true)
                {
                    int iLeftToRecv = byteRecv - byteRecvFlag;
                    if (iLeftToRecv < 0)
                    {
                        break;
                    }

                    int iRecv = 0;
                    iRecv = LANMainSocket.Receive(oMessageBuff, iLeftToRecv, byteRecvFlag, SocketFlags.None);
                    if (iRecv <= 0)
                    {
                        break;
                    }
                    byteRecvFlag -= iRecv;
                    if (byteRecvFlag <= 0)
                    {
                        break;
                    }
                }

                if (oMessageBuff[0] == 68)
                {
                    RPCFTLog.WriteLogFile("Lan Connection Success and Validation Success");

                    return true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ValidateLanConnectionWithHost : " + ex.ToString());
            }
            RPCFTLog.WriteLogFile("Lan Connection Success But Validation Failed");

            return false;
        }

        /// <summary>
        /// Opens the dual-engine LAN listener on a port derived from App.port, waits in a blocking
        /// Accept for one peer, and registers that socket as SocketCommunication's second socket.
        /// Example: with App.port 5000, connection type 1 listens on 5022 and type 3 on 5010. For
        /// any other type iLANPort stays 0, which binds to a system-chosen port. Bind or Accept
        /// errors are only logged.
        /// </summary>
        public void StartDualEngineLANConnection()
        {
            try
            {
                int iLANPort = 0;
                if (App.connType == 1) //Viewer Dual Engine
                {
                    iLANPort = App.port + 22;
                }
                else if (App.connType == 3) // Suite Dual Engine
                {
                    iLANPort = App.port + 10;
                }

                RPCFTLog.WriteLogFile("Start Lan Dual Engine Lan Connection Port : " + iLANPort.ToString());
                Socket tempserver = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                if (tempserver != null)
                {
                    IPEndPoint myipe = new IPEndPoint(IPAddress.Any, iLANPort);
                    tempserver.Bind(myipe);
                    // The listener is a local variable and only the accepted socket is kept in
                    // LANDualSocket; close it with CloseLANDualSocketIfRunning.
                    tempserver.Listen(10);
                    LANDualSocket = tempserver.Accept();
                    RPCFTLog.WriteLogFile("Dual Engine Lan Connection Status : " + LANDualSocket.Connected.ToString());

                    SocketCommunication.GetInstance.SetSocketSecondObject(LANDualSocket);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartDualEngineLANConnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Keep-alive loop for the main LAN socket, meant to run on its own thread. It waits 20 s,
        /// then, every 20 s while App.IsFTUIOpen is true, sends one byte of value 171 through
        /// SocketCommunication. The byte is sent only when the file transfer channel is reported
        /// free, so it does not interleave with other sends. The loop ends for good once the main
        /// LAN socket is reported disconnected or a send throws.
        /// </summary>
        public void DummyThreadForLAN1()
        {
            try
            {
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsWebSocketFree((int)WEBSOCK_TYPE.File_Transfer))
                        {
                            if (SocketCommunication.GetInstance.CheckIfLanSock1Connected())
                            {
                                byte[] obByte = new byte[1];
                                obByte[0] = 171;
                                SocketCommunication.GetInstance.Send(obByte, 1, (int)WEBSOCK_TYPE.File_Transfer, false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Main Lansocket is disconnected so break");

                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForLAN1 : " + ex.ToString());

                        break;
                    }

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFileWSstring("IsLanSocket1Free : " + App.GetIsWebSocketFree((int)WEBSOCK_TYPE.File_Transfer).ToString());
                    }

                    Thread.Sleep(20000);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion InitializeClientSocketForLan

        #region Lan Connections

        #region GetOpenPort

        /// <summary>
        /// Returns the first port from 25100 to 27099 that has no active TCP listener on this
        /// machine and is not already in ConnectedLanPorts. The result is added to
        /// ConnectedLanPorts, so repeated calls hand out different ports even before anything binds
        /// them. Example: if 25100 is listening and 25101 was handed out earlier, the call returns
        /// 25102. If every port in the range is taken, it returns 0 and records 0.
        /// </summary>
        private int GetOpenPort()
        {
            int PORT_START = 25100;
            int PORT_END = 27100;

            List<int> tcpPos = (from p in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners() select p.Port).ToList();

            int unusedPort = 0;

            //get unused port sequentially
            for (int port = PORT_START; port < PORT_END; port++)
            {
                if (!tcpPos.Contains(port) && !ConnectedLanPorts.Contains(port))
                {
                    unusedPort = port;
                    break;
                }
            }

            ConnectedLanPorts.Add(unusedPort);

            return unusedPort;
        }

        #endregion GetOpenPort

        #region FTLanstruct

        /// <summary>
        /// Builds the HostDiscovery request that asks a host for a file transfer LAN connection on
        /// freePortForLAN. The port is stored through htonl so it goes out in network byte order.
        /// Fields that depend on the peer version are filled only when the matching version check
        /// returns zero or more: allow/deny support, local IP and email, proxy topic and token, and
        /// viewer id. Otherwise they keep their HostDiscovery defaults. FirstName comes from the
        /// "General Settings" section of JALVERASettings.ini.
        /// </summary>
        private HostDiscovery GetFTLanStruct(int freePortForLAN, string localIp)
        {
            HostDiscovery oDiscoveryData = new HostDiscovery();
            IniFile iniProps = new IniFile("JALVERASettings.ini");

            oDiscoveryData.m_hostDesc = App.hostMacID;
            oDiscoveryData.m_hostIP = string.Empty;
            oDiscoveryData.m_msgType = (int)MessageType.CONNC_REQ_FILETRANSFER;
            oDiscoveryData.m_userName = App.username;
            oDiscoveryData.m_port = htonl(freePortForLAN);
            oDiscoveryData.m_ViewerType = (int)ModuleIntType.FileTransfer; // Filetransfer
            string FirstName = iniProps.Read("FirstName", "General Settings");
            string ConnectedViewerEmail = App.ViewerEmailAddress;
            oDiscoveryData.m_firstName = FirstName;
            oDiscoveryData.m_hostOsname = App.hostOSUser;
            oDiscoveryData.m_hostOspass = App.hostOSPass;
            if (VersionCheckForAllowDeny() >= 0)
            {
                oDiscoveryData.m_allowDenySupport = 1;
            }
            else
            {
                oDiscoveryData.m_allowDenySupport = 0;
            }

            // m_reconnect is 1 only when the connection is a suite reconnect.
            if (App.SuiteReconnect)
            {
                oDiscoveryData.m_reconnect = 1;
            }
            else
            {
                oDiscoveryData.m_reconnect = 0;
            }

            oDiscoveryData.m_WinAutoLogin = 0;
            if (VersionCheckForSessionId() >= 0)
            {
                oDiscoveryData.m_LocalIP = localIp;
                oDiscoveryData.m_EmailID = ConnectedViewerEmail;
            }

            if (VersionCheckForLanValidation() >= 0)
            {
                oDiscoveryData.m_proxyTopic = App.proxyTopic;
                oDiscoveryData.m_viewerToken = App.token;
            }

            if (VersionCheckForManyToOne() >= 0)
            {
                oDiscoveryData.m_viewer_u_desc = App.viewermacid;
            }

            RPCFTLog.WriteLogFile("hostDiscovery.m_hostOsname: " + oDiscoveryData.m_allowDenySupport);
            RPCFTLog.WriteLogFile("hostDiscovery.m_hostOspass: " + oDiscoveryData.m_reconnect);
            return oDiscoveryData;
        }

        #endregion FTLanstruct

        #endregion Lan Connections

        #region Common Functions

        /// <summary>
        /// Marshals a blittable or sequential-layout struct into a byte array. It allocates
        /// unmanaged memory of Marshal.SizeOf bytes, copies the struct into it, copies that back
        /// into a managed array, and frees the memory. A null obj throws from GetType. A type
        /// without a marshalable layout throws from SizeOf, and in that case nothing has been
        /// allocated yet.
        /// </summary>
        public byte[] Serialize(object obj)
        {
            Type objType = obj.GetType();
            int size = Marshal.SizeOf(obj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(obj, buffer, false);
            byte[] bytes = new byte[size];
            Marshal.Copy(buffer, bytes, 0, size);
            Marshal.FreeHGlobal(buffer);
            return bytes;
        }

        /// <summary>
        /// Timeouts in milliseconds: blocking Send gives up after 20 s and Receive after 25 s, each
        /// with a SocketException.
        /// </summary>
        public void SetTimeoutForSocket(Socket sock)
        {
            sock.SendTimeout = 20000;
            sock.ReceiveTimeout = 25000;
        }

        #endregion Common Functions

        #endregion S1

        #region S2

        #region Thread Management S2

        #region AbortAllFTThreads

        /// <summary>
        /// Aborts the suite LAN thread if it is running. Exceptions from Abort are ignored; the
        /// field itself is left as it is.
        /// </summary>
        private void AbortSuiteFTLanThread()
        {
            try
            {
                if (SuiteFTLanThread != null && SuiteFTLanThread.IsAlive)
                {
                    SuiteFTLanThread.Abort();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion AbortAllFTThreads

        #region Main Channel String Thread management

        /// <summary>
        /// Abort-then-start keeps at most one string receive thread referenced by
        /// MainChannelStringThread. Each new LAN link replaces the reader of the previous one.
        /// </summary>
        private void LaunchMainChannelStringThread()
        {
            AbortMainChannelStringThread();
            StartMainChannelStringThread();
        }

        /// <summary>
        /// Exceptions raised by Abort are swallowed, so a thread that is already stopping does not
        /// stop the relaunch.
        /// </summary>
        private void AbortMainChannelStringThread()
        {
            try
            {
                if (MainChannelStringThread != null && MainChannelStringThread.IsAlive)
                {
                    MainChannelStringThread.Abort();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs ReceiveForStringChannel on a new STA thread and keeps it in MainChannelStringThread
        /// so that the next launch can abort it.
        /// </summary>
        private void StartMainChannelStringThread()
        {
            MainChannelStringThread = new Thread(() => ReceiveForStringChannel());
            MainChannelStringThread.SetApartmentState(ApartmentState.STA);
            MainChannelStringThread.Start();

            RPCFTLog.WriteLogFile("Launched Main Channel String Connection Thread");
        }

        #endregion Main Channel String Thread management

        #endregion Thread Management S2

        #region Socket Management

        #region CloseAndNullifyAllSockets

        /// <summary>
        /// Shutdown and Close are tried in one block, so an exception from Shutdown also skips
        /// Close. The field is set to null whether or not they succeed, and later null checks treat
        /// it as closed.
        /// </summary>
        private void CloseLanServerIfRunning()
        {
            try
            {
                if (LANServerSocket != null)
                {
                    LANServerSocket.Shutdown(SocketShutdown.Both);
                    LANServerSocket.Close();
                }
            }
            catch (Exception)
            {
            }
            LANServerSocket = null;
        }

        /// <summary>
        /// Same pattern for the main LAN socket: errors are ignored and the field always ends up
        /// null.
        /// </summary>
        private void CloseLanMainSocketIfRunning()
        {
            try
            {
                if (LANMainSocket != null)
                {
                    LANMainSocket.Shutdown(SocketShutdown.Both);
                    LANMainSocket.Close();
                }
            }
            catch (Exception)
            {
            }

            LANMainSocket = null;
        }

        /// <summary>
        /// Same pattern for the string LAN socket.
        /// </summary>
        private void CloseLANStringSocketIfRunning()
        {
            try
            {
                if (LANStringSocket != null)
                {
                    LANStringSocket.Shutdown(SocketShutdown.Both);
                    LANStringSocket.Close();
                }
            }
            catch (Exception)
            {
            }
            LANStringSocket = null;
        }

        /// <summary>
        /// Same pattern for the dual-engine socket accepted in StartDualEngineLANConnection.
        /// </summary>
        private void CloseLANDualSocketIfRunning()
        {
            try
            {
                if (LANDualSocket != null)
                {
                    LANDualSocket.Shutdown(SocketShutdown.Both);
                    LANDualSocket.Close();
                }
            }
            catch (Exception)
            {
            }
            LANDualSocket = null;
        }

        #endregion CloseAndNullifyAllSockets

        #endregion Socket Management

        #region ButtonHandles

        #region LEFTTOOLTIPBOXBUTTONHANDLE

        #region Right Click Menus

        #region LeftDelete_Click

        /// <summary>
        /// Deletes the selected local items after the user confirms. Deletion is refused at the
        /// "Computer" root and skipped when no context item is recorded. The selection is copied
        /// into a list on the UI thread before a worker thread starts, so the worker never reads
        /// the grid's live SelectedItems. When deletion finishes, the worker clears the last sort
        /// column's direction and calls DataGrid_Sorting on the dispatcher, which applies that sort
        /// again to the refreshed listing.
        /// </summary>
        private void LeftDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RPCConstants.LeftSourcePath == "Computer")
                {
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Couldnotdeletefolderfile, 1, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                    return;
                }

                if (LeftCurrentContextItem == null)
                {
                    RPCFTLog.WriteLogFile("LeftCurrentContextItem is null @ LeftDelete_Click");
                    return;
                }

                if (LeftFolderListing.SelectedItems != null && LeftFolderListing.SelectedItems.Count > 0)
                {
                    // ShowMsgBox with type 3 returns true only when the user confirms; any other
                    // answer leaves everything unchanged.
                    bool bDelMsgBoxResult = CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, 3, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));

                    if (bDelMsgBoxResult)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        List<FolderItem> SelectedItemForDelete = new List<FolderItem>();
                        System.Collections.IList currCellSelItemList = LeftFolderListing.SelectedItems;
                        SelectedItemForDelete = currCellSelItemList.Cast<FolderItem>().ToList();

                        if (SelectedItemForDelete != null && SelectedItemForDelete.Count > 0)
                        {
                            Thread DeleteItemsThread = new Thread(() =>
                                   {
                                       DeleteLocalItems(SelectedItemForDelete);
                                       System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                       {
                                           if (_lastSortedColumn != null)
                                           {
                                               _lastSortedColumn.SortDirection = null;
                                               DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                                           }
                                       }));
                                   });
                            DeleteItemsThread.SetApartmentState(ApartmentState.STA);
                            DeleteItemsThread.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftDelete_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the delete worker thread. For each item it checks the path status with
        /// LongFilePathHandler and deletes a folder only if it exists as a directory, or a file
        /// only if it exists as a file. Items that no longer exist are skipped. Only exceptions
        /// count as errors; the strErr text is not checked. It then reports the result and
        /// refreshes the left listing of LeftSourcePath.
        /// </summary>
        private void DeleteLocalItems(List<FolderItem> SelectedItemForDelete)
        {
            try
            {
                FolderItem oLeftCurrSelItem = null;
                // The item is remembered only for a single selection, so that messages can name
                // its path and say whether it was a folder or a file.
                if (SelectedItemForDelete.Count == 1)
                {
                    oLeftCurrSelItem = SelectedItemForDelete[0];
                }
                int iLocalDelError = 0;
                string strErr = string.Empty;
                foreach (FolderItem SelItem in SelectedItemForDelete)
                {
                    try
                    {
                        PathStatus pthStatus = LongFilePathHandler.LongPathFileStatus(SelItem.Path, out strErr);
                        if (SelItem.isFolder)
                        {
                            if (pthStatus == PathStatus.DirectoryExists)
                            {
                                LongFilePathHandler.DeleteLongPathDirectory(SelItem.Path, true, out strErr);
                            }
                        }
                        else if (pthStatus == PathStatus.FileExists)
                        {
                            LongFilePathHandler.DeleteFile(SelItem.Path, out strErr);
                        }
                    }
                    catch (Exception se)
                    {
                        iLocalDelError++;
                        RPCFTLog.WriteLogFile("Exeception in DeleteLocalItems 1 " + se.ToString());
                    }
                }

                // Example: with three items selected and one throwing, iLocalDelError is 1 but
                // oLeftCurrSelItem is null. The generic "Item could not be deleted" log line and
                // the single-item progress text are used. Two or more failures use the plural
                // progress text.
                if (iLocalDelError > 0)
                {
                    string sMsgError = string.Empty;
                    if (iLocalDelError == 1)
                    {
                        UpdateProgress(Properties.strings.Text_Couldnotdeletefolderfile, 0);
                        if (oLeftCurrSelItem != null)
                        {
                            if (oLeftCurrSelItem.isFolder)
                            {
                                UpdateMultipleTransferLogsUI("Folder path " + oLeftCurrSelItem.Path + " could not be deleted from local computer");
                                sMsgError = "Could not delete the folder";
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("File path " + oLeftCurrSelItem.Path + " could not be deleted from local computer");
                                sMsgError = "Could not delete the file";
                            }
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Item could not be deleted from local computer");
                            sMsgError = Properties.strings.Text_Couldnotdeletefolderfile;
                        }
                    }
                    else
                    {
                        UpdateProgress(Properties.strings.Text_Couldnotdeletefoldersfiles, 0);
                        UpdateMultipleTransferLogsUI("Items could not be deleted from local computer");
                        sMsgError = Properties.strings.Text_Couldnotdeletefolderfile;
                    }

                    if (!string.IsNullOrEmpty(sMsgError))
                    {
                        // The worker is not on the UI thread, so the error box is shown through
                        // the window's dispatcher.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, sMsgError, 1, "");
                        });
                    }
                }
                else
                {
                    if (SelectedItemForDelete.Count > 1)
                    {
                        UpdateProgress(Properties.strings.Text_foldersfilesdeletedsucessfully, 0);
                    }
                    else
                    {
                        UpdateProgress(Properties.strings.Text_folderfiledeletedsucessfully, 0);
                    }

                    if (oLeftCurrSelItem != null)
                    {
                        if (oLeftCurrSelItem.isFolder)
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + oLeftCurrSelItem.Path + " deleted from local computer");
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("File path " + oLeftCurrSelItem.Path + " deleted from local computer");
                        }
                    }
                    else
                    {
                        UpdateMultipleTransferLogsUI("Items deleted from local computer");
                    }
                }
                // The listing is refreshed in every case, so items that were deleted before a
                // failure disappear from the grid too.
                LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ DeleteLocalItems : " + ex.ToString());
            }
        }

        #endregion LeftDelete_Click

        private void LeftTopPanelDeleteBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LeftTopPanelDeleteBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The hand cursor is set only when the window's cursor is not the wait cursor. The same
        /// check in MouseLeave keeps a busy cursor in place.
        /// </summary>
        private void LeftTopPanelDeleteBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LeftTopPanelDeleteBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion Right Click Menus

        /// <summary>
        /// Queues a viewer-to-host transfer of the selected left-pane items into the current
        /// right-pane folder. Neither path may be empty, "\\" or the "Computer" root, and at least
        /// one item must be selected. A null sender marks the request as drag-and-drop.
        /// TransferIndex grows on every accepted click, but the queued index is 0 unless multiple
        /// simultaneous transfers are enabled, in which case the job is also added to the job count
        /// and job list.
        /// </summary>
        private void ViewerToHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RPCConstants.LeftSourcePath != "\\" && !RPCConstants.LeftSourcePath.TrimEnd('\\').Equals("Computer") && RPCConstants.LeftSourcePath != "")
                {
                    if (RPCConstants.RightSourcePath != "" && !RPCConstants.RightSourcePath.TrimEnd('\\').Equals("Computer") && RPCConstants.RightSourcePath != "\\")
                    {
                        if (LeftFolderListing.SelectedItems.Count != 0)
                        {
                            TransferIndex++;
                            RPCFTLog.WriteLogFile("ViewerToHost_Click : " + TransferIndex.ToString());
                            int iTransferIndex = (App.bSupportMultipleFT) ? TransferIndex : 0;

                            List<FolderItem> selectedUserFileAndFolderPath = new List<FolderItem>();
                            // After a single-item drag, the item at the dragged row index is sent
                            // instead of the grid's SelectedItem. An out-of-range index is caught
                            // and logged, and the request then goes out with an empty list.
                            if (m_bIsDragSingle && m_iLeftListIndex >= 0 && LeftFolderListing.SelectedItems.Count == 1)
                            {
                                try
                                {
                                    FolderItem folderItem = LeftFolderListing.Items[m_iLeftListIndex] as FolderItem;
                                    selectedUserFileAndFolderPath.Add(folderItem);
                                }
                                catch (Exception exx)
                                {
                                    RPCFTLog.WriteLogFile("Exception : ViewerToHost_Click :" + exx);
                                }
                            }
                            else
                            {
                                selectedUserFileAndFolderPath = LeftFolderListing.SelectedItems.Cast<FolderItem>().ToList();
                            }
                            // Drag state is reset here so that the next click uses the normal
                            // selection again.
                            m_bIsDragSingle = false;
                            m_iLeftListIndex = -1;

                            MultipleSelectedJson multipleItems = new MultipleSelectedJson();
                            multipleItems.TransferType = "v2h";
                            multipleItems.tansferindex = iTransferIndex;
                            multipleItems.SelectedInputList = selectedUserFileAndFolderPath;
                            multipleItems.LeftPath = RPCConstants.LeftSourcePath;
                            multipleItems.RightPath = RPCConstants.RightSourcePath;
                            if (sender == null)
                            {
                                multipleItems.DragnDrop = true;
                            }

                            MultipleTransferQue.GetInstance.EnqueMessage(multipleItems);

                            if (App.bSupportMultipleFT)
                            {
                                this.AddtoTotalNumberOfJobs(iTransferIndex);

                                UpdateMultipleTransferJobs();
                            }

                            RPCFTLog.WriteLogFile("ViewerToHost_Click EnqueMessage : " + iTransferIndex.ToString());
                        }
                        else
                        {
                            // With nothing selected, a hint appears in ReconnectionMessage and
                            // backupTimer is started with a 3 s interval; its tick handler is
                            // defined elsewhere.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                            {
                                ReconnectionMessage.Text = Properties.strings.Message_Selectfiles_folderstotransfer;

                                if (backupTimer != null)
                                {
                                    backupTimer.Interval = TimeSpan.FromMilliseconds(3000);
                                    backupTimer.IsEnabled = true;
                                    backupTimer.Tick += new EventHandler(backupTimer_Tick);
                                }
                            });
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvaliddestinationpath, 1, "");
                        });
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvalidsourcepaths, 1, "");
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ViewerToHost_Click : " + ex.ToString());
            }
        }

        #endregion LEFTTOOLTIPBOXBUTTONHANDLE

        #region LEFTFOLDERLISTINGDATAGRIDHANDLE

        #region LeftFolderListing_OnPreviewTextInput

        /// <summary>
        /// Type-to-search in the left grid while no cell is being edited. Space is ignored here
        /// because PreviewKeyDown sends it to FolderListingSearch. If the search throws, searchtext
        /// is cleared so the next keystroke starts a new search.
        /// </summary>
        private void LeftFolderListing_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (!LeftEdit)
                {
                    string stype = e.Text;
                    if (stype != " ")
                        FolderListingSearch(stype, "left");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_OnPreviewTextInput : " + ex.ToString());
                searchtext = String.Empty;
            }
        }

        #endregion LeftFolderListing_OnPreviewTextInput

        #region LeftFolderListing_KeyDown

        /// <summary>
        /// Bubbling key handler: Delete deletes, F5 refreshes, and F2 renames unless the pane shows
        /// the Computer root. If the current item cannot enter edit mode, the listing is reloaded
        /// instead.
        /// </summary>
        private void LeftFolderListing_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    LeftDelete_Click(sender, e);
                }
                else if (e.Key == Key.F5)
                {
                    LocalRefresh_Click(sender, e);
                }
                else if (e.Key == Key.F2)
                {
                    if (LeftHeader.Text.ToString() != Properties.strings.Header_Computer)
                    {
                        bool bIsInEditMode = SetCurrentItemInEditMode(true, sender);
                        if (!bIsInEditMode)
                        {
                            LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_KeyDown : " + ex.ToString());
            }
        }

        #endregion LeftFolderListing_KeyDown

        #region LeftFolderListing_PreviewKeyDown

        /// <summary>
        /// Tunneling key handler that runs before KeyDown. Delete and F5 are handled here and
        /// marked Handled, so the bubbling KeyDown handler does not run them a second time. It also
        /// tracks Ctrl (cleared in KeyUp), swallows Ctrl+Up and Ctrl+Left, sends R and space to the
        /// incremental search, and limits F2 rename to a single item outside the Computer root.
        /// </summary>
        private void LeftFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    LeftDelete_Click(sender, e);
                    e.Handled = true;
                }
                if (e.Key == Key.F5)
                {
                    LocalRefresh_Click(sender, e);
                    e.Handled = true;
                }

                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    IsCtlPressed = true;
                }

                if (e.Key == Key.Up)
                {
                    if (IsCtlPressed)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                if (e.Key == Key.Left)
                {
                    if (IsCtlPressed)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // R is searched from here and marked Handled when not editing; while a cell is
                // being edited it passes through to the cell.
                if (e.Key == Key.R)
                {
                    if (!LeftEdit)
                    {
                        e.Handled = true;
                        FolderListingSearch("R", "left");
                    }
                }

                if (e.Key == Key.Space)
                {
                    if (!LeftEdit)
                        FolderListingSearch(" ", "left");
                }

                // F2 is swallowed at the Computer root or when more than one item is selected,
                // since rename works on one item only.
                if (e.Key == Key.F2)
                {
                    if (LeftHeader.Text.ToString() == Properties.strings.Header_Computer || LeftFolderListing.SelectedItems.Count > 1)
                    {
                        e.Handled = true;
                    }
                    else if (LeftHeader.Text.ToString() != Properties.strings.Header_Computer)
                    {
                        bool bIsInEditMode = SetCurrentItemInEditMode(true, sender);
                        if (!bIsInEditMode)
                        {
                            LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                        }
                    }
                }
                else if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    // Enter works only with exactly one selected item. While ignoreEnter is set or
                    // a cell is in edit mode, the keystroke is let through and ignoreEnter is
                    // cleared, so one Enter is skipped after it is set.
                    if (LeftFolderListing.SelectedItems.Count == 1)
                    {
                        if (!ignoreEnter && !LeftCurrentCellEditMode)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (LeftFolderListing.SelectedItem != null)
                            {
                                FolderItem itemSelected = new FolderItem();
                                itemSelected = LeftFolderListing.SelectedItem as FolderItem;
                                // A folder becomes the new left path and header, is listed, and
                                // the last sort is applied again. A file is opened with
                                // Process.Start, which uses the shell's default handler for its
                                // path.
                                if (itemSelected.isFolder)
                                {
                                    string selectedItem = (LeftFolderListing.SelectedItem as FolderItem).Path;
                                    RPCConstants.LeftSourcePath = selectedItem;
                                    LeftHeader.Text = selectedItem;
                                    LocalFilesFolderListing(selectedItem, true, true);
                                    if (_lastSortedColumn != null && itemSelected.isFolder)
                                    {
                                        _lastSortedColumn.SortDirection = null;
                                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                                    }
                                }
                                else
                                {
                                    string selectedItem = (LeftFolderListing.SelectedItem as FolderItem).Path;
                                    RPCFTLog.WriteLogFile(itemSelected.Path + " is a file");
                                    Process.Start(selectedItem);
                                }
                            }
                            Mouse.OverrideCursor = Cursors.Arrow;
                            e.Handled = true;
                        }
                        else
                        {
                            ignoreEnter = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftDelete_Click : " + ex.ToString());
            }
        }

        #endregion LeftFolderListing_PreviewKeyDown

        #region LeftFolderListing_KeyUp

        /// <summary>
        /// Clears the Ctrl flag set in PreviewKeyDown, so Ctrl+Up and Ctrl+Left are blocked only
        /// while Ctrl is held.
        /// </summary>
        private void LeftFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    IsCtlPressed = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_KeyUp : " + ex.ToString());
            }
        }

        #endregion LeftFolderListing_KeyUp

        #endregion LEFTFOLDERLISTINGDATAGRIDHANDLE

        #endregion ButtonHandles
    }

    #endregion FileTransferMainUI

    #endregion S2
}
