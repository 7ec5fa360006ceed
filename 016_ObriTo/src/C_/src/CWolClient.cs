/*
 * Builds a 102-byte wake-on-LAN magic packet from a 12-character hex MAC string and sends it over
 * UDP to every address a CBroadCastData object lists. BroadcastMagicPacket first checks the MAC
 * length, then calls prepareMagicPacket to fill the shared m_magicP buffer. It then opens one
 * broadcast-enabled datagram socket and sends that buffer to each address on the object's port.
 * The buffer is rewritten in place, so prepareMagicPacket must run before any send.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ObriTo
{
    class CWolClient
    {
        //
        // Private members
        //
        private String m_sMacAddr;
        /// <summary>
        /// 6 header bytes plus 16 copies of the 6-byte MAC: 6 + 16 * 6 = 102.
        /// </summary>
        private const Int32 MAGIC_PACKET_LENGTH = 102;
        /// <summary>
        /// Allocated once in the constructor and reused; each prepareMagicPacket call overwrites
        /// all 102 bytes.
        /// </summary>
        private Byte[] m_magicP;
      
        #region Public Interface
        public CWolClient(String sMacAddr)
        {
            m_sMacAddr = sMacAddr;
            m_magicP = new Byte[MAGIC_PACKET_LENGTH];
        }

        /// <summary>
        /// Broadcast Magic packet
        /// </summary>
        /// <param name="bcData">CBroadCast Data class</param>
        /// <returns>integer status code</returns>
        public int BroadcastMagicPacket(ref CBroadCastData bcData)
        {
            // Returns 0 only when the MAC has the wrong length. Otherwise it returns 1, even if
            // every send failed.
            Int32 ret = 1;
            RPCSuiteLog.WriteLogFile("rpc::WOL : mac address : " + m_sMacAddr);
            //
            // Validate mac address
            //
            if (m_sMacAddr.Length != 12)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Error: Invalid mac address");
                return 0;
            }

            //
            // Prepare Magic Packet
            //
            prepareMagicPacket();

            //
            // loop for each broadcast address int the list
            //
            Socket socketS = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Required so SendTo may target broadcast addresses such as x.x.x.255.
            socketS.EnableBroadcast = true;
            foreach(String str in bcData.GetList())
            {
                try
                {
                    // Errors are caught per address, so later addresses are still tried.
                    // IPAddress.Parse throws FormatException for a host name, and the general
                    // catch logs it.
                    IPEndPoint ip = new IPEndPoint(IPAddress.Parse(str), bcData.GetPort());                    
                    // Four sends per address with a 4-second sleep after each, so every address
                    // blocks the calling thread for about 16 seconds. Three addresses take about
                    // 48 seconds.
                    for (Int32 i=0;i<4;i++)
                    {
                        socketS.SendTo(m_magicP, ip);
                        Thread.Sleep(4000);
                    }
                    Console.WriteLine("rpc::WOL : magicP send to {0}", str);            
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Error: while broadcast to " + str);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught while broadcasting.");
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
                }
                catch (System.Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Error: while broadcast to " + str);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught while broadcasting.");
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
                }
                
            }
            RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast completed.");
            return ret;
        }
        #endregion

        #region Utils

        /// <summary>
        /// Prepare Magic Packet and write in m_magicP byte array
        /// </summary>
        /// <returns>integer, returns 1.</returns>
        public Int32 prepareMagicPacket()
        {
            Int32 ret = 1;
            //
            // Make header containing 0xFF 6 times
            //
            for (Int32 i = 0; i < 6; i++)
            {
                m_magicP[i] = 0xFF;
            }
            //
            // Convert mac address from ascii string to hexa
            //
            Int32 tmpInt;
            Byte[] tmp_i = new Byte[6];
            for (int i = 0; i < 6; i++)
            {
                // Reads two hex characters per byte, with no separators: "001A2B3C4D5E" gives
                // 0x00, 0x1A, 0x2B and so on. A non-hex character makes Convert.ToInt32 throw
                // FormatException. BroadcastMagicPacket calls this method outside its try blocks,
                // so that exception reaches its caller.
                tmpInt = Convert.ToInt32(m_sMacAddr.Substring(i * 2, 2), 16);
                tmp_i[i] = (Byte)tmpInt;
                // The first MAC copy goes directly to offsets 6..11, right after the header.
                m_magicP[6 + i] = (Byte)tmpInt;
                
            }
            //
            // Write mac address from above tmp_i[]
            // in magic packet buffer
            //
            for (Int32 i = 0; i < 15; i++)
            {
                for (Int32 j = 0; j < 6; j++)
                {
                    // Writes the remaining 15 copies: i = 0 fills offsets 12..17 and i = 14 fills
                    // 96..101, the last byte of the buffer.
                    m_magicP[(i + 2) * 6 + j] = tmp_i[j];
                   
                }                
            }
            
            return ret;
        }

        #endregion
    }
}
