/*
 * Plain data holder pairing a protocol number and a connection kind with one information string.
 */
using Newtonsoft.Json;

namespace ZalleRix
{
    public class WebSockDataString
    {

        public int     protocol      { get; set; } 
        public string   information   { get; set; }
        public int    con        { get; set; }  // LAN / TCP
    }
}
