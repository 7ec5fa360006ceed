/*
 * Describes a proxy server with its measured response time, ordered by that time, plus a URL and
 * latency pair mapped to JSON.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    [Serializable]
    public class ProxyServerModel : IComparable<ProxyServerModel>
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string IP { get; set; }
        public long ResponseTime { get; set; }
        public bool UseSSL { get; set; }

        public ProxyServerModel()
        {
            ResponseTime = 0;
        }

        public int CompareTo(ProxyServerModel obj)
        {
            // Orders by ascending ResponseTime, so sorting a list puts the fastest server first. A
            // null argument throws.
            return ResponseTime.CompareTo(obj.ResponseTime);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Name: " + Name);
            builder.Append(", Domain: " + Domain);
            builder.Append(", IP: " + IP);
            builder.Append(", ResponseTime: " + ResponseTime.ToString());
            builder.Append(", UseSSL: " + UseSSL.ToString());
            return builder.ToString();
        }
    }

    public class ProxyServerDetail
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("latency")]
        public long Latency { get; set; }
    }
}
