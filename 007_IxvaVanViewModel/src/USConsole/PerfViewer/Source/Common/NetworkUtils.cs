using CalvaBex.Common;
using System;
using System.Net.NetworkInformation;

namespace IxvaVan.Common
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Round trip in milliseconds of a ping to the server ("host", "host:port" or a URL); -1 when it fails.
        /// </summary>
        public static long GetPingTime(string server)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(server))
                    return -1;
                string host = server.Contains("://") ? new Uri(server).Host : server.Split(':')[0];
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(host, 3000);
                    return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in ping to " + server + ": " + e.Message);
                return -1;
            }
        }
    }
}
