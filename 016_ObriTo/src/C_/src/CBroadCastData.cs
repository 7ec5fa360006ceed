/*
 * Builds the list of destination addresses and the UDP port that the wake-on-LAN sender walks
 * through. The constructor does one of two things. In public mode it seeds the list with one
 * caller-given name. Otherwise it derives broadcast addresses from this machine's IPv4 addresses.
 * AddIPAddress can append more entries afterwards. CWolClient.BroadcastMagicPacket reads GetList
 * and GetPort and sends to each entry in list order. Lookup failures are logged, not thrown, so a
 * failed lookup leaves a shorter list instead of stopping construction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ObriTo
{
    class CBroadCastData
    {
        /// <summary>
        /// True when the target is a named public host. In that case the local broadcast addresses
        /// are not loaded.
        /// </summary>
        private Boolean m_bPublicDmn;
        /// <summary>
        /// Destination strings in insertion order. Duplicates are kept, and nothing is validated
        /// until the sender parses each entry.
        /// </summary>
        private List<String> m_sBCastLst;
        private Int32 m_nPort;

        #region Public Interface
        /// <summary>
        /// CTOR
        /// </summary>
        public CBroadCastData(Int32 nPort = 9, Boolean bPbDmn = false, String sDmnName = "0")
        {
            m_nPort = nPort;
            m_bPublicDmn = bPbDmn;
            m_sBCastLst = new List<string>();
            // The name is added only when bPbDmn is true and sDmnName differs from the "0"
            // default. A public-mode object built without a name therefore starts with an empty
            // list and needs AddIPAddress.
            if ((bPbDmn == true) && (sDmnName != "0"))
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast to public domain");
                m_sBCastLst.Add(sDmnName);
            }
            // In local mode any sDmnName is ignored, and the list comes only from the host's own
            // addresses.
            if (m_bPublicDmn == false)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast to local network");
                load_local_broadcast_address_list();
            }
        }

        /// <summary>
        /// Appends the value as given, with no parsing or duplicate check. A value that is not an
        /// IP literal is only rejected when the sender calls IPAddress.Parse, where it is logged
        /// and skipped.
        /// </summary>
        public void AddIPAddress(String sIPAddr)
        {
            m_sBCastLst.Add(sIPAddr);
        }

        public List<String> GetList()
        {
            // Returns a copy, so callers can change the returned list without touching this
            // object's list.
            List<String> sReturnLst = new List<string>();
            foreach (String str in m_sBCastLst)
                sReturnLst.Add(str);
            return sReturnLst;
        }

        public Int32 GetPort()
        {
            return m_nPort;
        }

        public void SetPort(Int32 nPort)
        {
            m_nPort = nPort;
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Always returns 1. Success or failure shows only in the log and in how many entries were
        /// added.
        /// </summary>
        private Int32 load_local_broadcast_address_list()
        {
            Int32 ret = 1;
            String sHostName = String.Empty;
            try
            {
                // If this throws, sHostName stays String.Empty and the lookup below still runs
                // with that value.
                sHostName = System.Net.Dns.GetHostName();
                RPCSuiteLog.WriteLogFile("rpc::WOL : Computer name : " + sHostName);                
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            try
            {
                IPAddress[] hostIPs = Dns.GetHostEntry(sHostName).AddressList;
                String lIp = String.Empty;
                foreach (IPAddress hostIP in hostIPs)
                { 
                    // Keeps only IPv4 addresses and skips IPv6 ones.
                    if (hostIP.AddressFamily.ToString() == "InterNetwork")
                    {
                        lIp = String.Empty;
                        lIp = hostIP.ToString();
                        RPCSuiteLog.WriteLogFile("rpc::WOL : IP Address : " + lIp);                        
                        if (lIp.Length > 0)
                        {
                            String subnet = lIp.Substring(0, lIp.LastIndexOf('.'));
                            m_sBCastLst.Add(subnet + ".255");
                            m_sBCastLst.Add(subnet + ".127");
                            RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast Address : " + subnet + ".255");
                            RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast Address : " + subnet + ".127");
                        }
                    }
                }
            }
            catch(System.ArgumentNullException ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentOutOfRangeException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            } 
            catch (System.Net.Sockets.SocketException ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (System.ArgumentException ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            return ret;
        }

        #endregion
    }
}
