using System.Web.Script.Serialization;
using WebSocketSharp;
using System.Security.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebSocketClient
{      
    enum SslProtocolsHack
    {
        Tls = SslProtocols.Tls,
        Tls11 = SslProtocols.Tls11,
        Tls12 = SslProtocols.Tls12
    }
}
