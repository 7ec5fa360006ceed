/*
 * Holds one process-wide set of up to four connections, two TCP sockets and two RPC WebSocket
 * clients, and routes Send and Receive to one of them by App.connType and a channel number. LAN
 * modes use the Socket objects and the three WAN modes use the WebSocket clients. Con 0 picks the
 * first channel and any other value picks the second. Callers must hand connections in through
 * SetSocketObject or SetSocketSecondObject first; until then the matching field stays null and
 * calls return 0 or do nothing. Every caller shares these fields through GetInstance.
 */
using System.Net.Sockets;
using WebSocketClient;
using WebSocketClient_Con2;

namespace ObbeZa
{
    public class SocketCommunication
    {
        /// <summary>
        /// Guards the first creation of the shared instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static SocketCommunication instance = null;

        /// <summary>
        /// First LAN channel (Con 0); the next field is the LAN channel used for any nonzero Con.
        /// Both stay null until set from outside.
        /// </summary>
        System.Net.Sockets.Socket m_lanSock = null;
        System.Net.Sockets.Socket m_LanSocket2 = null;
        /// <summary>
        /// WebSocket channels for the WAN modes: the first serves Con 0 and the second serves any
        /// other Con value.
        /// </summary>
        RPCWebSocketClient m_WebSock = null;
        RPCWebSocketClient_Con2 m_WebSock2 = null;


        //constructor 
        private SocketCommunication()
        {
        }

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops a thread that waited on the lock from building a second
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
                        if (instance == null)
                        {
                            instance = new SocketCommunication();
                        }
                    }
                }
                return instance;

            }
        }

        /// <summary>
        /// Returns true when either the first LAN socket or the first WebSocket is connected; the
        /// second channels are not considered. A failure is logged only when the first WebSocket
        /// exists but is not connected, so nothing is logged when only a LAN socket is set.
        /// </summary>
        public bool CheckIfConnected()
        {
            bool bret1 = false, bret2 = false;
            if (m_lanSock != null && m_lanSock.Connected == true)
            {
                bret1 = true;
            }
            if (m_WebSock != null)
            {
                if (m_WebSock.isConnected == true)
                {
                    bret2 = true;
                }
                else
                {
                    RPCFTLog.WriteLogFile(" CheckIfConnected() : Failed");
                }
            }
            return (bret1 | bret2);
        }

        /// <summary>
        /// Overloads are picked by argument type at compile time; each call replaces the stored
        /// connection without closing the previous one.
        /// </summary>
        public void SetSocketObject(Socket sock)
        {
            m_lanSock = sock;
        }
        public void SetSocketObject(RPCWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }

        public void SetSocketObject(RPCWebSocketClient_Con2 webSock2)
        {
            m_WebSock2 = webSock2;
        }

        /// <summary>
        /// Stores the second LAN channel, which Receive and Send use when Con is nonzero.
        /// </summary>
        public void SetSocketSecondObject(Socket sock)
        {
            m_LanSocket2 = sock;
        }
        public bool checkIfConnectedForCon2()
        {
            if (m_WebSock2 != null && m_WebSock2.isConnected_Con2 == true)
            {
                return true;
            }
            return false;
        }

        public bool CheckIfLanConnectedForCon2()
        {
            if (m_LanSocket2 != null && m_LanSocket2.Connected == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads SizeToSend bytes and returns the count, or 0 on any failure. A negative timeOut
        /// means no time limit; zero or positive sets a 25-second limit on the LAN sockets and
        /// passes 0 to the WebSocket read. On the WAN path the array reference is replaced by the
        /// received message, which is why it is passed by ref. When connType matches no LAN or WAN
        /// mode nothing is read, and the result comes from the array as passed in.
        /// </summary>
        public int Receive(ref byte[] ArrToSend, int SizeToSend, int timeOut = 0, int Con = 0)
        {
            // local counts the bytes still missing, so SizeToSend - local is the offset where the
            // next read writes.
            int local = SizeToSend;
            if (SizeToSend <= 0)
            {
                return 0;
            }

            if (App.connType == (int)App.ConnectionTypes.LAN_FULL_MODE ||
                App.connType == (int)App.ConnectionTypes.LAN_LIGHT_MODE)
            {
                if (Con == 0)
                {
                    if (m_lanSock != null)
                    {
                        // Socket.ReceiveTimeout of 0 means no timeout, so a negative timeOut
                        // blocks until data arrives.
                        if (timeOut < 0)
                        {
                            m_lanSock.ReceiveTimeout = 0;
                        }
                        else
                        {
                            m_lanSock.ReceiveTimeout = 25000;
                        }
                        // Socket.Receive may return fewer bytes than asked, so the loop reads
                        // again at the next free offset. Example: SizeToSend 100 and a first read
                        // of 60 leave local at 40. The next read writes up to 40 bytes at offset
                        // 60, and the loop ends when local reaches 0.
                        do
                        {
                            int one = SizeToSend - local;
                            // A negative offset returns 0 either way; the message is logged only
                            // when the testing log is on.
                            if (one < 0)
                            {
                                if (!App.TestingLogEnable)
                                {
                                    return 0;
                                }
                                RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                return 0;
                            }
                            int two = 0;

                            two = m_lanSock.Receive(ArrToSend, one, local, System.Net.Sockets.SocketFlags.None);
                            // A zero return means the peer closed the connection, and the whole
                            // call then reports 0 even if part of the buffer was already filled.
                            if (two <= 0)
                            {
                                return 0;
                            }
                            local = local - two;
                        } while (local > 0);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("LAN: Socket null");
                        return 0;
                    }
                }
                else
                {
                    // Same read loop as for the first channel, run on the second LAN socket.
                    if (m_LanSocket2 != null)
                    {
                        if (timeOut < 0)
                        {
                            m_LanSocket2.ReceiveTimeout = 0;
                        }
                        else
                        {
                            m_LanSocket2.ReceiveTimeout = 25000;
                        }
                        do
                        {
                            int one = SizeToSend - local;
                            if (one < 0)
                            {
                                if (!App.TestingLogEnable)
                                {
                                    return 0;
                                }
                                RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                                return 0;
                            }
                            int two = 0;

                            two = m_LanSocket2.Receive(ArrToSend, one, local, System.Net.Sockets.SocketFlags.None);
                            if (two <= 0)
                            {
                                return 0;
                            }
                            local = local - two;
                        } while (local > 0);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("LAN: Socket null");
                        return 0;
                    }
                }
            }
            else if (App.connType == (int)App.ConnectionTypes.WAN_FULL_MODE ||
                     App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE ||
                     App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE_NONSSL)
            {
                // Each call returns one whole binary message instead of filling the caller's
                // buffer. It passes -1 for a negative timeOut and 0 otherwise.
                if (Con == 0)
                {
                    {
                        if (m_WebSock != null)
                        {
                            if (timeOut < 0)
                            {
                                ArrToSend = m_WebSock.RecieveDataAsBinary(-1);
                            }
                            else
                            {
                                ArrToSend = m_WebSock.RecieveDataAsBinary(0);
                            }
                            // A null message counts as failure.
                            if (ArrToSend == null)
                            {
                                RPCFTLog.WriteLogFile("ArrToReceive is null");
                                return 0;
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("WEBSOCK 1: Socket null");
                            return 0;
                        }
                    }
                }
                else
                {
                    {
                        if (m_WebSock2 != null)
                        {
                            if (timeOut < 0)
                            {
                                ArrToSend = m_WebSock2.RecieveDataAsBinary(-1);
                            }
                            else
                            {
                                ArrToSend = m_WebSock2.RecieveDataAsBinary(0);
                            }
                            if (ArrToSend == null)
                            {
                                RPCFTLog.WriteLogFile("ArrToReceive 2 is null");
                                return 0;
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("WEBSOCK 2: Socket null");
                            return 0;
                        }
                    }
                }
            }
            // The count is capped at SizeToSend. A 150-byte WebSocket message with SizeToSend 100
            // reports 100, though ArrToSend still holds all 150 bytes. On the LAN path the result
            // equals SizeToSend whenever the caller's array is at least that long.
            return ArrToSend == null ? 0 : System.Math.Min(ArrToSend.Length, SizeToSend);
        }

        /// <summary>
        /// Returns arr itself when it is no longer than size, otherwise a new array holding its
        /// first size bytes. For example, a 10-byte array with size 4 yields a new 4-byte copy.
        /// </summary>
        private static byte[] TrimToSize(byte[] arr, int size)
        {
            if (arr.Length <= size)
            {
                return arr;
            }
            byte[] result = new byte[size];
            System.Array.Copy(arr, result, size);
            return result;
        }

        /// <summary>
        /// Writes the first SizeToSend bytes of ArrToSend to the channel chosen by connType and
        /// Con. A zero or negative size, a null connection or an unmatched connType sends nothing,
        /// and this method raises no error for them.
        /// </summary>
        public void Send(byte[] ArrToSend, int SizeToSend, int Con = 0)
        {
            if (SizeToSend <= 0)
            {
                return;
            }
            if (App.connType == (int)App.ConnectionTypes.LAN_FULL_MODE ||
                App.connType == (int)App.ConnectionTypes.LAN_LIGHT_MODE)
            {
                if (Con == 0)
                {
                    if (m_lanSock != null)
                    {
                        // The byte count returned by Socket.Send is only logged; it is not
                        // compared with SizeToSend.
                        int intTotalSend = m_lanSock.Send(ArrToSend, SizeToSend, System.Net.Sockets.SocketFlags.None);
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("Total LAn Data sent: " + intTotalSend.ToString() + "ConnectionType" + Con);
                        }
                    }
                }
                else
                {
                    if (m_LanSocket2 != null)
                    {
                        int intTotalSend = m_LanSocket2.Send(ArrToSend, SizeToSend, System.Net.Sockets.SocketFlags.None);
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("Total LAn Data sent: " + intTotalSend.ToString() + "ConnectionType" + Con);
                        }
                    }
                }
            }
            else if (App.connType == (int)App.ConnectionTypes.WAN_FULL_MODE ||
                     App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE ||
                     App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE_NONSSL)
            {
                if (Con == 0)
                {
                    if (m_WebSock != null)
                    {
                        // Each WebSocket send is preceded by a 1 ms pause. SendData receives only
                        // an array, so the trim makes the message exactly SizeToSend bytes when
                        // the buffer is longer.
                        System.Threading.Thread.Sleep(1);
                        m_WebSock.SendData(TrimToSize(ArrToSend, SizeToSend));
                    }
                }
                else
                {
                    if (m_WebSock2 != null)
                    {
                        System.Threading.Thread.Sleep(1);
                        m_WebSock2.SendData(TrimToSize(ArrToSend, SizeToSend));
                    }
                }

            }
        }
    }
}
