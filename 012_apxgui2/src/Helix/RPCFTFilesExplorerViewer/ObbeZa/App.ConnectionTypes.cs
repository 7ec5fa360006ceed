namespace ObbeZa
{
    public partial class App
    {
        // The transports App.connType holds (1 viewer LAN, 2 viewer TCP/WebSocket, 3 suite LAN, 4 suite TCP, 5 printer over WebSocket).
        public enum ConnectionTypes
        {
            LAN_FULL_MODE = 1,
            WAN_FULL_MODE = 2,
            LAN_LIGHT_MODE = 3,
            WAN_LIGHT_MODE = 4,
            WAN_LIGHT_MODE_NONSSL = 5
        }
    }
}

namespace ObbeZa
{
    public partial class App
    {
        // Read by WebSocketClient.RPCWebSocketClient; the relay's certificate is checked unless this is set
        public static bool bByPassCertificateValidation = false;
    }
}
