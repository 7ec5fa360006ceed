// Stand-in for the Ninja.WebSockets package (not served here): WebSocketClientFactory.ConnectAsync over the framework's ClientWebSocket.
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ninja.WebSockets
{
    public class WebSocketClientOptions
    {
        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(20);
    }

    public class WebSocketClientFactory
    {
        // Opens a client WebSocket to the given ws:// or wss:// address and hands back the open socket.
        public async Task<WebSocket> ConnectAsync(Uri uri, WebSocketClientOptions options, CancellationToken token)
        {
            ClientWebSocket socket = new ClientWebSocket();
            if (options != null)
                socket.Options.KeepAliveInterval = options.KeepAliveInterval;
            await socket.ConnectAsync(uri, token).ConfigureAwait(false);
            return socket;
        }
    }
}
