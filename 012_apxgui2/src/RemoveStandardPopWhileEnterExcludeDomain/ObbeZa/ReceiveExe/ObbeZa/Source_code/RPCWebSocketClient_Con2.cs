using System;

namespace WebSocketClient_Con2
{
    // The WebSocket client of the second FT channel (the "_ft2" relay connection): the same client as
    // WebSocketClient.RPCWebSocketClient, opened as connection 1, with the _Con2 names its callers use.
    public class RPCWebSocketClient_Con2 : WebSocketClient.RPCWebSocketClient
    {
        public RPCWebSocketClient_Con2(string url, string urlProxy, string usernameProxy, string passwordProxy, bool broker = false)
            : base(url, urlProxy, usernameProxy, passwordProxy, broker, 1)
        {
        }

        public bool isConnected_Con2
        {
            get { return isConnected; }
        }

        public event EventHandler onDisconnected_Con2
        {
            add { onDisconnected += value; }
            remove { onDisconnected -= value; }
        }
    }
}
