/*
 * Routes byte sends and receives over one of three transports: a plain Socket, a web-socket client
 * or a UDP socket. App.connType chooses between them, and for connType 2, 4 or 5 so do the
 * transfer flag and App.IsUdpConnection. Callers register each transport through the
 * SetSocketObject overloads on the shared GetInstance object, then call Send and Receive. A
 * transport left unregistered is skipped or logged rather than raising. The connection checks read
 * each transport's own flag.
 */
using System;
using System.Net.Sockets;

namespace ZalleRix.CommonClasses
{
    public class SocketCommunication
    {
        /// <summary>
        /// Created on the first GetInstance read. The constructor is public, so other instances can
        /// exist, and they do not share these fields.
        /// </summary>
        private static SocketCommunication instance;
        Socket m_lanSock;
        RPCNinjaWebSocketClient m_WebSock;
        RPCUDPSocket m_UDPSock;

        public SocketCommunication()
        {
        }
        public static SocketCommunication GetInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocketCommunication();
                }
                return instance;
            }
        }
        public void SetSocketObject(Socket sock)
        {
            m_lanSock = sock;
        }
        public void SetSocketObject(RPCNinjaWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }
        public void SetSocketObject(RPCUDPSocket udpSock)
        {
            m_UDPSock = udpSock;
        }
        /// <summary>
        /// True when any registered transport reports connected; an unregistered one counts as not
        /// connected.
        /// </summary>
        public bool CheckIfConnected()
        {
            bool bRet1 = false, bRet2 = false, bRet3 = false;
            if (m_lanSock != null && m_lanSock.Connected == true) { bRet1 = true; }
            if (m_WebSock != null && m_WebSock.isConnected == true) { bRet2 = true; }
            if (m_UDPSock != null && m_UDPSock.IsConnected == true) { bRet3 = true; }
            return (bRet1|bRet2|bRet3);
        }

        public bool CheckIfWebSock1Connected()
        {
            if(m_WebSock != null)
            {
                if(m_WebSock.isConnected == true)
                {
                    return true;
                }
                else
                {
                    // If channel closed due to timeout disconnect is reported by remote end....
                    // but when remote end also gets disconnected due to some reason, both disconnect 
                    // message is lost. and both websockets becomes close and we have no way to know that.
                    // Ack may also help to detect this, but if ack get lost also, this also fails
                    try
                    {
                        // The ping result is only written to the log; the method still returns
                        // false for a web socket that is not connected.
                        bool retVal = App.PingHost(App.proxy);
                        RPCViewerDnDLog.WriteLogFile("CheckIfWebSock1Connected Ping to Proxy : " + App.proxy + " is "+ retVal);
                    }
                    catch (Exception)
                    { }
                }
            }
            RPCViewerDnDLog.WriteLogFile("CheckIfWebSock1Connected : Failed");
            return false;
        }

        public bool CheckIfUdpSock1Connected()
        {
            if (m_UDPSock != null && m_UDPSock.IsConnected == true)
            {
                return true;
            }
            RPCViewerDnDLog.WriteLogFile("CheckIfUdpSock1Connected : Failed");
            return false;
        }


        /// <summary>
        /// Fills ArrToSend with SizeToSend bytes from the transport that App.connType selects. A
        /// non-positive SizeToSend, or a connType other than 1 to 5, returns without reading. On
        /// the web-socket path ArrToSend is replaced by the whole next message, whose length need
        /// not equal SizeToSend; the UDP path fills it by reference.
        /// </summary>
        public void Receive(ref byte[] ArrToSend, int SizeToSend, int timeOut = 0, bool transfer = false)
        {
            int nLeft = SizeToSend;
            
            if (SizeToSend > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (m_lanSock != null)
                    {
                        if (timeOut < 0)
                        {
                            // A ReceiveTimeout of 0 disables the socket's timeout, so a negative
                            // timeOut waits without limit.
                            m_lanSock.ReceiveTimeout = 0;
                            do
                            {
                                // Each pass reads into the part not yet filled. With SizeToSend
                                // 100 and 60 bytes on the first read, nLeft drops to 40, and the
                                // next read starts at offset 60 for up to 40 bytes. The buffer
                                // must hold at least SizeToSend bytes.
                                int nNextOffset = (SizeToSend - nLeft);

                                if (nNextOffset < 0)
                                {
                                    if (App.TestingLogEnable)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("Error: Data Received More than Required");
                                    }
                                    return;
                                }

                                int nRecieved = m_lanSock.Receive(ArrToSend, nNextOffset, nLeft, SocketFlags.None);
                                // Turned into a ConnectionReset SocketException so callers handle
                                // a closed peer like any other socket failure.
                                if (nRecieved == 0) { throw new SocketException((int)SocketError.ConnectionReset); } // the peer closed the connection
                                nLeft -= nRecieved;
                            }
                            while (nLeft > 0);
                        }
                        else
                        {
                            // A positive timeOut is used as milliseconds, and the default 0
                            // becomes 20000 ms. When it expires, Socket.Receive throws a
                            // SocketException partway through the loop.
                            if (timeOut > 0)
                            {
                                m_lanSock.ReceiveTimeout = timeOut;
                            }
                            else
                            {
                                m_lanSock.ReceiveTimeout = 20000;
                            }
                            do
                            {
                                int nNextOffset = (SizeToSend - nLeft);

                                if (nNextOffset < 0)
                                {
                                    if (App.TestingLogEnable)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("Error: Data Received More than Required");
                                    }
                                    return;
                                }

                                int nRecieved = 0;

                                nRecieved = m_lanSock.Receive(ArrToSend, nNextOffset, nLeft, SocketFlags.None);

                                if (nRecieved == 0) { throw new SocketException((int)SocketError.ConnectionReset); } // the peer closed the connection
                                nLeft -= nRecieved;
                            }
                            while (nLeft > 0);
                        }
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("LAN: Socket null");
                    }
                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    // UDP is used only when transfer and App.IsUdpConnection are both true;
                    // everything else for these connection types goes over the web socket.
                    if (transfer && App.IsUdpConnection)  // only for udp transfer in wan mode
                    {
                        if (m_UDPSock != null)
                        {
                            if (timeOut < 0)
                            {
                                m_UDPSock.RecieveDataAsBinary(ref ArrToSend, SizeToSend, -1); // -1 is for ignoring the timer latency
                            }
                            else
                            {
                                m_UDPSock.RecieveDataAsBinary(ref ArrToSend, SizeToSend); // 0 is for timer latency
                            }
                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile("UDPSOCK 1 : Socket null");
                        }

                    }
                    else
                    {

                        if (m_WebSock != null)
                        {
                            if (timeOut < 0)
                            {
                                ArrToSend = m_WebSock.RecieveDataAsBinary(-1);// -1 disable time out
                            }
                            else
                            {
                                // timeOut, including the default 0, is passed through unchanged.
                                ArrToSend = m_WebSock.RecieveDataAsBinary(timeOut);
                            }
                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile("WEBSOCK : Socket null");
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Uses the same routing as Receive. The Socket sends the first SizeToSend bytes, but the
        /// web-socket path hands over the whole array, so there SizeToSend only needs to be
        /// positive. An unregistered Socket or web socket is skipped silently, unlike the logged
        /// UDP case.
        /// </summary>
        public void Send(byte[] ArrToSend, int SizeToSend, bool transfer = false)
        {
            if (SizeToSend > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (m_lanSock != null)
                    {
                        m_lanSock.Send(ArrToSend, SizeToSend, SocketFlags.None);
                    }
               }
                else if(App.connType == 2 || App.connType == 4 || App.connType == 5) 
                {

                    if (transfer && App.IsUdpConnection)  // only for udp transfer in wan mode
                    {
                        if (m_UDPSock != null)
                        {
                            m_UDPSock.SendData(ArrToSend, SizeToSend);
                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile("UDPSOCK : Socket null");
                        }
                    }
                    else // transfer == false or lan sockets
                    {
                        if (m_WebSock != null)
                        {
                            m_WebSock.SendData(ArrToSend);
                        }
                    }
                }
            }
        }
    }
}
