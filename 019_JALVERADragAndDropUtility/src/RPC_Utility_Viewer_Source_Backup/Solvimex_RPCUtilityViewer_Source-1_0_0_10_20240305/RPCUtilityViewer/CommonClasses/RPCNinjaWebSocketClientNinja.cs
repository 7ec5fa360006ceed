// RPCNinjaWebSocketClient is the Ninja.WebSockets based client of 014 (ObbeZa.RPCNinjaWebSocketClient, compiled in
// from 014): it falls back to this part's websocket-sharp RPCWebSocketClient when App.bUseOldWebsocket is set.
// The ObbeZa names that file reads are pointed here at this program's App flags, log and old client.
namespace ZalleRix.CommonClasses
{
    public class RPCNinjaWebSocketClient : ObbeZa.RPCNinjaWebSocketClient
    {
        public RPCNinjaWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, int con = 0)
            : base(url, urlProxy, usernameProxy, passwordProxy, con)
        {
        }
    }
}

namespace ObbeZa
{
    static class App
    {
        public static bool bUseOldWebsocket { get { return ZalleRix.App.bUseOldWebsocket; } }
        public static bool bByPassCertificateValidation { get { return ZalleRix.App.bByPassCertificateValidation; } }
        public static bool TestingLogEnable { get { return ZalleRix.App.TestingLogEnable; } }
    }

    static class RPCFTLog
    {
        public static void WriteLogFile(string text) { ZalleRix.RPCViewerDnDLog.WriteLogFile(text); }
        public static void WriteLogFileWSstring(string text) { ZalleRix.RPCViewerDnDLog.WriteLogFile(text); }
    }
}

namespace WebSocketClient
{
    public class RPCWebSocketClient : ZalleRix.CommonClasses.RPCWebSocketClient
    {
        public RPCWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, bool broker, int con)
            : base(url, urlProxy, usernameProxy, passwordProxy, con)
        {
        }
    }
}
