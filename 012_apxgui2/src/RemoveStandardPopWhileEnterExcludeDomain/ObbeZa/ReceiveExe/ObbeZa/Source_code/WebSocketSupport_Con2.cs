using WebSocketSharp;
using System.Security.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace WebSocketClient_Con2
{
    enum SslProtocolsHack
    {
        Tls = SslProtocols.Tls,
        Tls11 = SslProtocols.Tls11,
        Tls12 = SslProtocols.Tls12
    }
}
