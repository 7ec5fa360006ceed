/*
 * JSON shape of the public-IP reply, mapping remoteIp onto RemoteIP.
 */
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    public class PublicIP
    {
        public PublicIP() { }

        [JsonProperty("remoteIp")]
        public string RemoteIP { get; set; }
    }
}
