/*
 * Keeps one shared registry of connection objects and routes framed reads and writes through them:
 * raw LAN sockets, websocket clients, UDP sockets and a printer websocket. Channel 0 uses the
 * first fixed slots, channel 1 the second slots, and any other channel number looks up the
 * per-index dictionaries. Send and Receive pick the transport from App.connType: 1 or 3 for LAN, 2
 * or 4 for websocket or UDP, 5 for the printer websocket. Callers register objects with the
 * setters before traffic flows. The Check methods report liveness and log failures. The length
 * helpers frame data as a 4-byte count followed by the payload.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace ObbeZa
{
    public class SocketCommunication
    {
        /// <summary>
        /// Guards only the creation of the singleton in GetInstance; Send and Receive take no lock.
        /// </summary>
        private static readonly object _lock = new object();
        // Channels of the two file-transfer websockets (_ft and _ft2).
        public const int CONNECTION_BUSY_INDEX_WS1 = 0;
        public const int CONNECTION_BUSY_INDEX_WS2 = 1;


        /// <summary>
        /// Channel 0 LAN socket; m_LanSocket2 below serves channel 1.
        /// </summary>
        private Socket m_lanSock = null;
        private Socket m_LanSocket2 = null;

        /// <summary>
        /// Per-index slots for channels other than 0 and 1. Send and Receive read them with the
        /// indexer, so a channel number that was never registered throws KeyNotFoundException
        /// rather than logging "Socket null".
        /// </summary>
        private Dictionary<int, RPCNinjaWebSocketClient> m_WebSockDic = new Dictionary<int, RPCNinjaWebSocketClient>();
        private Dictionary<int, RPCUDPSocket> m_UDPSockDic = new Dictionary<int, RPCUDPSocket>();
        private Dictionary<int, Socket> m_LanSockDic = new Dictionary<int, Socket>();

        private RPCNinjaWebSocketClient m_WebSock = null;
        private RPCNinjaWebSocketClient m_WebSock2 = null;

        /// <summary>
        /// Used only when App.connType is 5, whatever channel number is passed.
        /// </summary>
        private WebSocketClient.RPCWebSocketClient m_PrinterWebSock = null;

        private RPCUDPSocket m_UDPSock = null;
        private RPCUDPSocket m_UDPSock2 = null;

        

        /// <summary>
        /// Created lazily by GetInstance and never replaced afterwards.
        /// </summary>
        private static SocketCommunication instance = null;


        /// <summary>
        /// Private so that GetInstance is the only way to obtain the object.
        /// </summary>
        private SocketCommunication()
        {
        }


        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both passed the outer test from each creating an
        /// instance.
        /// </summary>
        public static SocketCommunication GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lock)
                    {
                        if(instance == null)
                            instance = new SocketCommunication();
                    }
                }
                return instance;
            }
        }


        /// <summary>
        /// Each setter overwrites the reference in its slot; the previous object is not closed
        /// here.
        /// </summary>
        public void SetSocketObject(System.Net.Sockets.Socket sock)
        {
            m_lanSock = sock;
        }

        /// <summary>
        /// Storing index 0 or 1 here does not affect Send or Receive, which use the fixed slots for
        /// those channels; only CheckIfSockConnected and CheckIfLanSockConnected read this
        /// dictionary for every index.
        /// </summary>
        public void SetSocketObject(System.Net.Sockets.Socket sock, int index)
        {
            m_LanSockDic[index] = sock;
        }

        public void SetSocketObject(RPCNinjaWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }

        public void SetPrinterSocketObject(WebSocketClient.RPCWebSocketClient webSock)
        {
            m_PrinterWebSock = webSock;
        }

        public void SetSocketObject(RPCNinjaWebSocketClient webSock,int index)
        {
            m_WebSockDic[index] = webSock;
        }

        public void SetSocketObject(RPCUDPSocket udpSock)
        {
            m_UDPSock = udpSock;
        }

        public void SetSocketObject(RPCUDPSocket udpSock, int index)
        {
            m_UDPSockDic[index] = udpSock;
        }

        public void SetSecondSocketObject(RPCNinjaWebSocketClient webSock2)
        {
            m_WebSock2 = webSock2;
        }

        public void SetSocketSecondObject(System.Net.Sockets.Socket sock)
        {
             m_LanSocket2 = sock;
        }

        public void SetSocketSecondObject(RPCUDPSocket sock)
        {
            m_UDPSock2 = sock;
        }
       

        /// <summary>
        /// Returns true if any of the channel-0 LAN, websocket or UDP objects is connected. Each
        /// object is tested independently, so a stale LAN socket can still make the result true
        /// while the websocket is down.
        /// </summary>
        public  bool CheckIfConnected()
        {
            bool bLan = false;
            bool bWeb = false;
            bool bUdp = false;

            if (m_lanSock != null && m_lanSock.Connected)
                 bLan = true;

            if (m_WebSock != null)
            {
                if (m_WebSock.isConnected)
                    bWeb = true;
                else
                {
                    // A failed websocket triggers a ping to App.proxy only to log reachability.
                    // Any exception from the ping is swallowed so that the check itself never
                    // throws.
                    RPCFTLog.WriteLogFile(" CheckIfConnected() : Failed");
                    try
                    {
                        bool bPinged = App.PingHost(App.proxy);
                        RPCFTLog.WriteLogFile("CheckIfConnected Ping to Proxy : " + App.proxy + " is " + bPinged);

                    }
                    catch (Exception)
                    {

                    }
                }
            }

            if (m_UDPSock != null && m_UDPSock.IsConnected)
                bUdp = true;
            



                // The non-short-circuit OR is harmless here, because all three flags are already
                // computed.
                return bLan | bWeb | bUdp;
        }


        /// <summary>
        /// Pings the proxy for the log only when a websocket exists but is disconnected. A null
        /// socket goes straight to the failure log.
        /// </summary>
        public bool CheckIfWebSock1Connected()
        {
            if (m_WebSock != null)
            {
                if (m_WebSock.isConnected)
                    return true;
                else
                {
                    try
                    {
                        bool bPinged = App.PingHost(App.proxy);
                        RPCFTLog.WriteLogFile("CheckIfWebSock1Connected Ping to Proxy : " + App.proxy + " is " + bPinged);

                    }
                    catch (Exception)
                    {

                    }
                }

            }
            RPCFTLog.WriteLogFile("CheckIfWebSock1Connected : Failed");
            return false;
        }



        /// <summary>
        /// Unlike the channel-0 check, this one does no proxy ping.
        /// </summary>
        public bool CheckIfWebSock2Connected()
        {
            if (m_WebSock2 != null && m_WebSock2.isConnected)
                return true;

            RPCFTLog.WriteLogFile("CheckIfWebSock2Connected : Failed");
            return false;
        }

        /// <summary>
        /// Reads only the websocket dictionary, so channel 0 or 1 registered through the fixed-slot
        /// setters reports false here.
        /// </summary>
        public bool CheckIfWebSockConnected(int index)
        {
            if (m_WebSockDic.ContainsKey(index) && m_WebSockDic[index] != null && m_WebSockDic[index].isConnected)
                return true;

            RPCFTLog.WriteLogFile(index.ToString() + " -> CheckIfWebSockConnected : Failed");
            return false;
        }


        public bool CheckIfUdpSock1Connected()
        {
            if (m_UDPSock != null)
            {
                if (m_UDPSock.IsConnected)
                {
                    return true;
                }
            }
            RPCFTLog.WriteLogFile("CheckIfUdpSock1Connected : Failed");
            return false;
        }


        public bool CheckIfUdpSock2Connected()
        {
            if (m_UDPSock2 != null && m_UDPSock2.IsConnected)
                return true;

            RPCFTLog.WriteLogFile("CheckIfUdpSock2Connected : Failed");
            return false;
        }

        /// <summary>
        /// Channels 0 and 1 are redirected to the fixed UDP slots, and every other index goes to
        /// the dictionary. This mirrors how Send and Receive choose the UDP object.
        /// </summary>
        public bool CheckIfUdpSockConnected(int index)
        {
            if (index == 0)
                return CheckIfUdpSock1Connected();

            if (index == 1)
                return CheckIfUdpSock2Connected();

            if (m_UDPSockDic.ContainsKey(index) && m_UDPSockDic[index] != null && m_UDPSockDic[index].IsConnected)
                return true;

            RPCFTLog.WriteLogFile("CheckIfUdpSockConnected : Failed -> " + index);
            return false;
        }




        /// <summary>
        /// Same test as CheckIfWebSock2Connected but without writing a failure log.
        /// </summary>
        public bool checkIfConnectedForCon2()
        {
            if (m_WebSock2 != null && m_WebSock2.isConnected)
                return true ;

            return false;
        }

        public bool CheckIfLanConnectedForCon2()
        {
            if (m_LanSocket2 != null && m_LanSocket2.Connected)
                return true;

            return false;
        }

        /// <summary>
        /// Tries the websocket, UDP and LAN dictionaries in that order and returns true on the
        /// first connected entry for the index. It never looks at the fixed slots.
        /// </summary>
        public bool CheckIfSockConnected(int index)
        {
            if (m_WebSockDic.ContainsKey(index) && m_WebSockDic[index] != null && m_WebSockDic[index].isConnected)
                return true;

            if (m_UDPSockDic.ContainsKey(index) && m_UDPSockDic[index] != null && m_UDPSockDic[index].IsConnected)
                return true;

            if (m_LanSockDic.ContainsKey(index) && m_LanSockDic[index] != null && m_LanSockDic[index].Connected)
                return true;

            RPCFTLog.WriteLogFile(index.ToString() + " -> CheckIfSockConnected : Failed");
            return false;
        }



        /// <summary>
        /// Chooses what to test from App.connType, matching Send: 1 or 3 tests the LAN socket, and
        /// every other value tests the channel-0 websocket.
        /// </summary>
        public bool CheckIfSock1Connected()
        {
            if (App.connType == 1 || App.connType == 3)
            {
                if (m_lanSock != null && m_lanSock.Connected)
                    return true;
            }
            else
            {
                if (m_WebSock != null)
                {
                    if (m_WebSock.isConnected)
                        return true;
                }
            }
            RPCFTLog.WriteLogFile("CheckIfSock1Connected : Failed");
            return false;
        }


        /// <summary>
        /// On a disconnected socket it pings the proxy from GetProxyToPing for logging. A null
        /// socket skips the ping.
        /// </summary>
        public bool CheckIfLanSock1Connected()
        {
            if (m_lanSock != null)
            {
                if (m_lanSock.Connected)
                {
                    return true;
                }
                else
                {
                    try
                    {
                        // Any failure while resolving or pinging the proxy, including in
                        // GetProxyToPing, is caught by the empty handler below.
                        string proxy = GetProxyToPing();

                        bool bPinged = App.PingHost(proxy);
                        RPCFTLog.WriteLogFile("CheckIfLanSock1Connected Ping to Proxy : " + proxy + " is " + bPinged);

                    }
                    catch (Exception)
                    {

                    }
                }
            }
            RPCFTLog.WriteLogFile("CheckIfLanSock1Connected : Failed");
            return false;
        }

        /// <summary>
        /// Same logic as CheckIfLanSock1Connected, but applied to the dictionary entry for the
        /// given index.
        /// </summary>
        public bool CheckIfLanSockConnected(int index)
        {
            if (m_LanSockDic.ContainsKey(index) && m_LanSockDic[index] != null)
            {
                if (m_LanSockDic[index].Connected)
                {
                    return true;
                }
                else
                {
                    try
                    {
                        string proxy = GetProxyToPing();

                        bool bPinged = App.PingHost(proxy);
                        RPCFTLog.WriteLogFile("CheckIfLanSockConnected Ping to Proxy : " + proxy + " is " + bPinged);

                    }
                    catch (Exception)
                    {

                    }
                }
            }
            RPCFTLog.WriteLogFile(index.ToString() + " -> CheckIfLanSockConnected : Failed");
            return false;
        }


        /// <summary>
        /// Prefers App.proxy. If that is empty, it reads a value from RPCSettings.ini for
        /// App.hostMacID and drops any text after the last colon, so "host:443" becomes "host".
        /// </summary>
        private string GetProxyToPing()
        {
            string proxy = App.proxy;

            if (string.IsNullOrEmpty(proxy))
            {
                IniFile MyIni = new IniFile("RPCSettings.ini");

                

                // HostBestProxy1 is tried first, and HostBestProxy is the fallback when it is
                // empty.
                proxy = MyIni.Read("HostBestProxy1", App.hostMacID);
                if (string.IsNullOrEmpty(proxy))
                    proxy = MyIni.Read("HostBestProxy", App.hostMacID);


                int index = proxy.LastIndexOf(":");

                // The test is index > 0, so a colon in the first position is left in place.
                if (index > 0)
                    proxy = proxy.Substring(0, index);
            }

            return proxy;
        }


        /// <summary>
        /// Reads SizeToSend bytes for channel Con into ArrToSend. A size of 0 or less does nothing,
        /// and so does an App.connType outside 1 to 5. A timeOut below 0 means wait indefinitely.
        /// On the LAN path the buffer must hold at least SizeToSend bytes. On the websocket and UDP
        /// paths the result is placed in ArrToSend through the ref, and a websocket read replaces
        /// the array with whatever it returns, whose length may differ from SizeToSend.
        /// </summary>
        public void Receive(ref byte[]ArrToSend,int SizeToSend,int timeOut=0,int Con=0, bool transfer=false)
        {

            // Holds the bytes still missing; SizeToSend - SizeToReceive is therefore the offset at
            // which the next chunk lands.
            int SizeToReceive = SizeToSend;
            if (SizeToSend > 0)
            {
                                
                if (App.connType == 1 || App.connType == 3)
                {
                    if (Con == 0)
                    {
                        if (m_lanSock != null)
                        {
                            // A timeout of 0 on a .NET Socket means no limit. Any non-negative
                            // timeOut gives a fixed 25000 ms; the value passed is not used as a
                            // duration.
                            if (timeOut < 0) // only if -1
                            {
                                m_lanSock.ReceiveTimeout = 0;
                                do
                                {
                                    // Example: for 10 bytes, a first read of 4 leaves
                                    // SizeToReceive at 6, so the next read starts at offset 4 with
                                    // room for 6. The loop ends when SizeToReceive reaches 0.
                                    int Size = SizeToSend - SizeToReceive;
                                    // Guards against the offset going negative, which happens only
                                    // if SizeToReceive ever rises above SizeToSend.
                                    if (Size < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        break;
                                    }

                                    int ReceivedSize = m_lanSock.Receive(ArrToSend, Size, SizeToReceive, SocketFlags.None);
                                    // A read of zero bytes on a connected stream socket means the
                                    // peer closed it. Turning that into a SocketException stops
                                    // the loop from spinning forever on a dead connection.
                                    if (ReceivedSize == 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN: Connection closed by peer");
                                        throw new SocketException((int)SocketError.ConnectionReset);
                                    }
                                    SizeToReceive -= ReceivedSize;

                                }
                                while (SizeToReceive > 0);

                            }
                            else
                            {
                                // If no data arrives within 25 s, the blocking Receive throws a
                                // SocketException to the caller.
                                m_lanSock.ReceiveTimeout = 25000;

                                do
                                {
                                    int Size = SizeToSend - SizeToReceive;
                                    if (Size < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        break;
                                    }

                                    int ReceivedSize = 0;
                                    ReceivedSize = m_lanSock.Receive(ArrToSend, Size, SizeToReceive, SocketFlags.None);
                                    if (ReceivedSize == 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN: Connection closed by peer");
                                        throw new SocketException((int)SocketError.ConnectionReset);
                                    }
                                    SizeToReceive -= ReceivedSize;

                                }
                                while (SizeToReceive > 0);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        }
                    }
                    else if (Con == 1)
                    {
                        // Same receive loop as channel 0, run on the second LAN socket.
                        if (m_LanSocket2 != null)
                        {
                            if (timeOut < 0) // only if -1
                            {
                                m_LanSocket2.ReceiveTimeout = 0;
                                do
                                {
                                    int Size = SizeToSend - SizeToReceive;
                                    if (Size < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        break;
                                    }

                                    int ReceivedSize = m_LanSocket2.Receive(ArrToSend, Size, SizeToReceive, SocketFlags.None);
                                    if (ReceivedSize == 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN: Connection closed by peer");
                                        throw new SocketException((int)SocketError.ConnectionReset);
                                    }
                                    SizeToReceive -= ReceivedSize;

                                }
                                while (SizeToReceive > 0);

                            }
                            else
                            {
                                m_LanSocket2.ReceiveTimeout = 25000;

                                do
                                {
                                    int Size = SizeToSend - SizeToReceive;
                                    if (Size < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        break;
                                    }

                                    int ReceivedSize = 0;
                                    ReceivedSize = m_LanSocket2.Receive(ArrToSend, Size, SizeToReceive, SocketFlags.None);
                                    if (ReceivedSize == 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN: Connection closed by peer");
                                        throw new SocketException((int)SocketError.ConnectionReset);
                                    }
                                    SizeToReceive -= ReceivedSize;

                                }
                                while (SizeToReceive > 0);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        }
                    }
                    else
                    {
                        // For other channels, the indexer throws when Con was never registered
                        // through SetSocketObject(sock, index).
                        if (m_LanSockDic[Con] != null)
                        {
                            if (timeOut < 0) // only if -1
                            {
                                m_LanSockDic[Con].ReceiveTimeout = 0;
                                do
                                {
                                    int Size = SizeToSend - SizeToReceive;
                                    if (Size < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        break;
                                    }

                                    int ReceivedSize = m_LanSockDic[Con].Receive(ArrToSend, Size, SizeToReceive, SocketFlags.None);
                                    if (ReceivedSize == 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN: Connection closed by peer");
                                        throw new SocketException((int)SocketError.ConnectionReset);
                                    }
                                    SizeToReceive -= ReceivedSize;

                                }
                                while (SizeToReceive > 0);

                            }
                            else
                            {
                                m_LanSockDic[Con].ReceiveTimeout = 25000;

                                do
                                {
                                    int Size = SizeToSend - SizeToReceive;
                                    if (Size < 0)
                                    {
                                        if (App.TestingLogEnable)
                                        {
                                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                        }
                                        break;
                                    }

                                    int ReceivedSize = 0;
                                    ReceivedSize = m_LanSockDic[Con].Receive(ArrToSend, Size, SizeToReceive, SocketFlags.None);
                                    if (ReceivedSize == 0)
                                    {
                                        RPCFTLog.WriteLogFile("LAN: Connection closed by peer");
                                        throw new SocketException((int)SocketError.ConnectionReset);
                                    }
                                    SizeToReceive -= ReceivedSize;

                                }
                                while (SizeToReceive > 0);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        }
                    }
                }
                else if (App.connType == 2 || App.connType == 4)
                {
                    if (Con == 0)
                    {
                        // UDP is used only when the caller marks the call as a transfer and App
                        // reports this channel as UDP. Otherwise the websocket path is taken, even
                        // on a transfer.
                        if (transfer == true && App.GetIsUdpConnection(Con))
                        {
                            if (m_UDPSock != null)
                            {
                                if (timeOut < 0) // only if -1
                                {
                                    // The UDP object is handed the expected size and either -1 or
                                    // 0 as its timeout; the caller's positive timeOut is not
                                    // passed on.
                                    m_UDPSock.RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1);
                                }
                                else
                                {
                                    m_UDPSock.RecieveDataAsBinary(ref ArrToSend, SizeToSend, 0);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 1 : Socket null");
                            }
                        }
                        else if (m_WebSock != null)
                        {
                            // The websocket returns its own array, which replaces ArrToSend.
                            if (timeOut < 0)
                                ArrToSend = m_WebSock.RecieveDataAsBinary(-1);
                            else
                                ArrToSend = m_WebSock.RecieveDataAsBinary(timeOut);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("WEBSOCK 1 : Socket null");
                        }
                    }
                    else if (Con == 1)
                    {
                        if (transfer == true && App.GetIsUdpConnection(Con))
                        {
                            if (m_UDPSock2 != null)
                            {
                                if (timeOut < 0) // only if -1
                                {
                                    m_UDPSock2.RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1);
                                }
                                else
                                {
                                    m_UDPSock2.RecieveDataAsBinary(ref ArrToSend, SizeToSend, 0);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 2 : Socket null");
                            }
                        }
                        else if (m_WebSock2 != null)
                        {
                            // For channel 1 a non-negative timeOut is passed as 0 instead of
                            // timeOut, unlike channels 0 and 2 or more.
                            if (timeOut < 0)
                                ArrToSend = m_WebSock2.RecieveDataAsBinary(-1);
                            else
                                ArrToSend = m_WebSock2.RecieveDataAsBinary(0);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("WEBSOCK 2 : Socket null");
                        }
                    }
                    else
                    {
                        if (transfer== true && App.GetIsUdpConnection(Con))
                        {
                            if (m_UDPSockDic[Con] != null)
                            {
                                if(timeOut < 0) // only if -1
                                {
                                    m_UDPSockDic[Con].RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1);
                                }
                                else
                                {
                                    m_UDPSockDic[Con].RecieveDataAsBinary(ref ArrToSend, SizeToSend, 0);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK Socket null -> : " + Con);
                            }
                        }
                        else if (m_WebSockDic[Con] != null)
                        {
                            if (timeOut < 0)
                                ArrToSend = m_WebSockDic[Con].RecieveDataAsBinary(-1);
                            else
                                ArrToSend = m_WebSockDic[Con].RecieveDataAsBinary(timeOut);
                            // A null result from the websocket is logged only on this dictionary
                            // path. The caller still receives the null in ArrToSend.
                            if (ArrToSend == null)
                                RPCFTLog.WriteLogFile("ArrToReceive " + Con +  " is null");
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("WEBSOCK " + Con + " : Socket null");
                        }
                    }
                }
                else if (App.connType == 5)
                {
                    // The printer websocket ignores Con and transfer.
                    if (m_PrinterWebSock != null)
                    {
                        if (timeOut < 0)
                            ArrToSend = m_PrinterWebSock.RecieveDataAsBinary(-1);
                        else
                            ArrToSend = m_PrinterWebSock.RecieveDataAsBinary(timeOut);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Printer WEBSOCK 1 : Socket null");
                    }
                }


            }
        }

       
        /// <summary>
        /// Writes SizeToSend bytes of ArrToSend to channel Con, using the same App.connType and
        /// channel routing as Receive, so both ends of an exchange must agree on Con and transfer.
        /// A size of 0 or less sends nothing. On the LAN path a null socket is skipped silently,
        /// and an unregistered channel of 2 or more throws KeyNotFoundException.
        /// </summary>
        public void Send(byte [] ArrToSend,int SizeToSend,int Con=0, bool transfer = false)
        {
            if (SizeToSend > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (Con == 0)
                    {
                        if (m_lanSock != null)
                            m_lanSock.Send(ArrToSend, SizeToSend, SocketFlags.None);
                    }
                    else if (Con==1)
                    {
                        if (m_LanSocket2 != null)
                            m_LanSocket2.Send(ArrToSend, SizeToSend, SocketFlags.None);
                    }
                    else
                    {
                        if (m_LanSockDic[Con] != null)
                            m_LanSockDic[Con].Send(ArrToSend, SizeToSend, SocketFlags.None);
                    }
                }
                else if (App.connType == 2 || App.connType == 4)
                {
                    if (Con == 0)
                    {
                        // The same UDP test as in Receive. A sender and receiver that evaluate it
                        // differently would use different transports.
                        if (transfer == true && App.GetIsUdpConnection(Con))
                        {
                            if (m_UDPSock != null)
                                m_UDPSock.SendData(ArrToSend, SizeToSend);
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 1 : Socket null");
                            }
                        }
                        else if (m_WebSock != null)
                        {
                            // A 1 ms pause precedes websocket sends on channels 0 and 1 and on the
                            // printer socket; dictionary websockets send without it.
                            System.Threading.Thread.Sleep(1);
                            // The websocket sends the whole array, so SizeToSend only gates the
                            // call here. Callers must pass an array of exactly the intended
                            // length.
                            m_WebSock.SendData(ArrToSend);
                        }
                    }
                    else if (Con==1)
                    {
                        if (transfer == true && App.GetIsUdpConnection(Con))
                        {
                            if (m_UDPSock2 != null)
                                m_UDPSock2.SendData(ArrToSend, SizeToSend);
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK 2 : Socket null");
                            }
                        }
                        else if (m_WebSock2 != null)
                        {
                            System.Threading.Thread.Sleep(1);
                            m_WebSock2.SendData(ArrToSend);
                        }
                    }
                    else
                    {

                        if (transfer == true && App.GetIsUdpConnection(Con))
                        {
                            if (m_UDPSockDic[Con] != null)
                                m_UDPSockDic[Con].SendData(ArrToSend, SizeToSend);
                            else
                            {
                                RPCFTLog.WriteLogFile("UDPSOCK Socket null -> : " + Con);
                            }
                        }
                        else if (m_WebSockDic[Con] != null)
                        {
                            m_WebSockDic[Con].SendData(ArrToSend);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("WEBSOCK: (send) Socket null -> " + Con);
                        }
                    }
                }
                else if (App.connType == 5)
                {
                    if (m_PrinterWebSock != null)
                    {
                        System.Threading.Thread.Sleep(1);
                        m_PrinterWebSock.SendData(ArrToSend);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Printer WEBSOCK : send Socket null");
                    }
                }


            }
        }


        /// <summary>
        /// Sends a single-byte code through Send with the same routing.
        /// </summary>
        public void SendOneByteProtocol(int protocol, int con, bool bUDPtransfer)
        {
            byte[] sprotValue = new Byte[1];
            // The unchecked cast keeps only the low 8 bits, so 258 is sent as 2 and -1 as 255.
            sprotValue[0] = unchecked((byte)protocol);
            Send(sprotValue, 1, con, bUDPtransfer);
        }

        public void SendIntValue(int value, int con, bool bUDPtransfer)
        {
            // BitConverter uses the machine's byte order. The matching reader,
            // ReceiveByteArrayWithLength, decodes with BitConverter too, so both ends must share
            // that order.
            byte[] byteVal = BitConverter.GetBytes(value);
            Send(byteVal, 4, con, bUDPtransfer);
        }

        public void SendLongValue(long value, int con, bool bUDPtransfer)
        {
            byte[] byteVal = BitConverter.GetBytes(value);
            Send(byteVal, 8, con, bUDPtransfer);
        }

        /// <summary>
        /// Encodes the string as UTF-8 and frames it by byte count, not character count. A
        /// two-character string with one multi-byte character therefore gets a length above 2.
        /// </summary>
        public void SendStringAsByteArrayWithLength(string value, int con, bool bUDPtransfer)
        {
            var byteArr = System.Text.Encoding.UTF8.GetBytes(value);
            SendByteArrayWithLength(byteArr, con, bUDPtransfer);
        }

        /// <summary>
        /// Framing: a 4-byte length from SendIntValue, then the payload. An empty array sends only
        /// the length, because Send skips a size of 0.
        /// </summary>
        public void SendByteArrayWithLength(byte[] byteArr, int con, bool bUDPtransfer)
        {
            SendIntValue(byteArr.Length, con, bUDPtransfer);
            Send(byteArr, byteArr.Length, con, bUDPtransfer);
        }


        /// <summary>
        /// Reverses SendByteArrayWithLength: it reads a 4-byte length, then that many bytes.
        /// byteArrlen receives the decoded length, even when it is 0 or negative.
        /// </summary>
        public byte [] ReceiveByteArrayWithLength(int con, bool bUDPtransfer, ref int byteArrlen)
        {
            byte[] byteVal = new byte[4];
            // A timeout of 0 here gives the LAN path its 25 s limit. On the websocket path byteVal
            // is replaced by the received message, and ToInt32 needs at least 4 bytes in it.
            Receive(ref byteVal, 4, 0, con, bUDPtransfer);

             byteArrlen = BitConverter.ToInt32(byteVal, 0);

            // A length of zero or below returns an empty array without reading further.
            if(byteArrlen > 0)
            {
                byte[] rbyteArr = new byte[byteArrlen];
                // On the websocket path rbyteArr is replaced by the incoming message, so its
                // length comes from that message rather than from byteArrlen.
                Receive(ref rbyteArr, byteArrlen, 0, con, bUDPtransfer);
                return rbyteArr;
            }
            else
            {
                return new byte[0];
            }
        }
    }
}
