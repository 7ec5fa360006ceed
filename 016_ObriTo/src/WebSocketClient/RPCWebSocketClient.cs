using System;
using System.Collections.Concurrent;
using System.Security.Authentication;
using System.Threading;
using ObriTo;

namespace WebSocketClient
{
    /// <summary>
    /// The viewer's connection to the broker (wss://&lt;broker&gt;/proxy/remotehosts?...): connects on construction,
    /// sends text messages and queues the text it receives.
    /// </summary>
    public class RPCWebSocketClient
    {
        private WebSocketSharp.WebSocket ws;
        private readonly ConcurrentQueue<string> _textMessageQueue = new ConcurrentQueue<string>();
        public bool isConnected;

        public RPCWebSocketClient(string url)
        {
            try
            {
                ws = new WebSocketSharp.WebSocket(url);
                ws.OnMessage += (s, e) =>
                {
                    if (e.Data == null)
                        return;
                    if (e.Data.Contains("\"error_code\":\"404\""))
                        isConnected = false;
                    else if (e.Data.Contains("\"success_code\":\"202\""))
                        isConnected = true;
                    else
                        _textMessageQueue.Enqueue(e.Data);
                };
                ws.OnClose += (s, e) => { isConnected = false; };
                ws.OnError += (s, e) => { isConnected = false; RPCSuiteLog.WriteLogFile("RPCWebSocketClient error : " + e.Message); };
                if (url.StartsWith("wss", StringComparison.OrdinalIgnoreCase))
                    ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                ws.Connect();
                isConnected = ws.ReadyState == WebSocketSharp.WebSocketState.Open;
            }
            catch (Exception e)
            {
                isConnected = false;
                RPCSuiteLog.WriteLogFile("RPCWebSocketClient() ex : " + e.Message);
            }
        }

        public void SendData(string data)
        {
            if (ws != null && ws.ReadyState == WebSocketSharp.WebSocketState.Open)
                ws.Send(data);
        }

        /// <summary>Waits for the next text message; empty when the connection is gone.</summary>
        public string RecieveDataAsString()
        {
            string message;
            while (!_textMessageQueue.TryDequeue(out message))
            {
                if (ws == null || ws.ReadyState != WebSocketSharp.WebSocketState.Open)
                    return string.Empty;
                Thread.Sleep(50);
            }
            return message;
        }

        public void CloseConnection()
        {
            isConnected = false;
            if (ws != null)
                ws.Close();
        }
    }
}
