using CalvaBex.Common;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace CalvaBex.WebSockets
{
    /// <summary>
    /// Client WebSocket to the broker (websocket-sharp): connect, send, receive one message at a time,
    /// gunzip binary frames, keep the time of the broker's last sign of life.
    /// </summary>
    public class WebSocketManager
    {
        private WebSocket webSocket;
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        private CancellationTokenSource cancelSource = new CancellationTokenSource();
        private Timer pingTimer;
        private bool isClosing;

        /// <summary>Raised when the socket is closed by this side.</summary>
        public event Action OnClosed;

        /// <summary>Raised when the broker or the network closes the socket.</summary>
        public event Action OnWebSocketClosed;

        public DateTime LastPingTime { get; private set; } = DateTime.Now;

        public void SetCancelSource(CancellationTokenSource cancelSource)
        {
            this.cancelSource = cancelSource;
        }

        public Task<bool> ConnectAsync(string url)
        {
            return Task.Run(() =>
            {
                isClosing = false;
                var socket = new WebSocket(url);
                socket.OnMessage += WebSocket_OnMessage;
                socket.OnClose += WebSocket_OnClose;
                socket.OnError += (s, e) => LogWriter.Error("WebSocket error: " + e.Message);
                webSocket = socket;
                socket.Connect();
                bool connected = socket.ReadyState == WebSocketState.Open;
                if (connected)
                {
                    LastPingTime = DateTime.Now;
                    pingTimer = new Timer(x => ping(), null, 10000, 10000);
                }
                return connected;
            });
        }

        private void ping()
        {
            var socket = webSocket;
            if (socket != null && socket.ReadyState == WebSocketState.Open && socket.Ping())
            {
                LastPingTime = DateTime.Now;
            }
        }

        private void WebSocket_OnMessage(object sender, MessageEventArgs e)
        {
            LastPingTime = DateTime.Now;
            if (e.IsPing)
                return;
            received.Add(e.IsBinary ? gunzip(e.RawData) : e.Data);
        }

        private static string gunzip(byte[] data)
        {
            if (data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (var reader = new StreamReader(input, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            return Encoding.UTF8.GetString(data);
        }

        private void WebSocket_OnClose(object sender, CloseEventArgs e)
        {
            if (sender != webSocket)
                return;
            stopPing();
            if (isClosing)
            {
                OnClosed?.Invoke();
            }
            else
            {
                LogWriter.Info("WebSocket closed by the server: " + e.Code + " " + e.Reason);
                OnWebSocketClosed?.Invoke();
            }
        }

        private void stopPing()
        {
            if (pingTimer != null)
            {
                pingTimer.Dispose();
                pingTimer = null;
            }
        }

        public Task CloseAsync()
        {
            return Task.Run(() =>
            {
                var socket = webSocket;
                if (socket != null)
                {
                    isClosing = true;
                    stopPing();
                    if (socket.ReadyState == WebSocketState.Open || socket.ReadyState == WebSocketState.Connecting)
                    {
                        socket.Close();
                    }
                }
                string stale;
                while (received.TryTake(out stale)) { }
            });
        }

        public Task Send(string message)
        {
            var socket = webSocket;
            if (socket == null || socket.ReadyState != WebSocketState.Open)
                throw new InvalidOperationException("WebSocket is not connected");
            var completion = new TaskCompletionSource<bool>();
            socket.SendAsync(message, sent => completion.TrySetResult(sent));
            return completion.Task;
        }

        /// <summary>
        /// Waits for the next message; throws when the socket is closed or the cancel source is cancelled.
        /// </summary>
        public Task<string> Receive()
        {
            return Task.Run(() =>
            {
                var token = cancelSource.Token;
                while (true)
                {
                    string message;
                    if (received.TryTake(out message, 500, token))
                        return message;
                    var socket = webSocket;
                    if (socket == null || socket.ReadyState != WebSocketState.Open)
                        throw new InvalidOperationException("WebSocket is closed");
                }
            });
        }
    }
}
