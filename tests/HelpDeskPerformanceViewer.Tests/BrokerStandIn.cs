using CalvaBex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace HelpDeskPerformanceViewer.Tests
{
    /// <summary>
    /// Stand-in of the broker's /proxy/remotehosts WebSocket on 127.0.0.1 (the registration's broker server points at it).
    /// A viewer with the right token gets the account's host list (gzip, as gzip_output=yes asks) and later changes;
    /// a wrong token gets error 406. MESSAGE_TO messages are handed to the addressed host (Hosts[id]), whose answer
    /// comes back to the viewer as the host's message.
    /// </summary>
    public class BrokerStandIn : IDisposable
    {
        public class Session : WebSocketBehavior
        {
            public BrokerStandIn Broker;

            protected override void OnOpen()
            {
                Broker.onOpen(this, Context.QueryString["token"]);
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Broker.onMessage(this, e.Data);
            }

            public void SendText(string text) { Send(text); }
            public void SendBytes(byte[] data) { Send(data); }
            public void CloseSocket() { Sessions.CloseSession(ID); }
        }

        private readonly WebSocketServer server;
        private Session session;
        public readonly string Token;
        public readonly int Port;
        public readonly List<JObject> HostDetails = new List<JObject>();
        public readonly Dictionary<string, Func<ReceiveMessageModel, string>> Hosts = new Dictionary<string, Func<ReceiveMessageModel, string>>();
        public readonly List<string> Received = new List<string>();
        public System.Collections.Specialized.NameValueCollection ConnectQuery;

        public BrokerStandIn(string token)
        {
            Token = token;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new WebSocketServer(IPAddress.Loopback, Port);
            server.AddWebSocketService<Session>("/proxy/remotehosts", () => new Session { Broker = this });
            server.Start();
        }

        public string Url { get { return "ws://127.0.0.1:" + Port; } }

        public void AddHost(string machineId, string name, string status, string group = "")
        {
            HostDetails.Add(JObject.FromObject(new { machine_id = machineId, username = "host-" + machineId, host_name = name, host_os = "1", host_status = status, group_info = group }));
        }

        private void onOpen(Session opened, string token)
        {
            session = opened;
            ConnectQuery = opened.Context.QueryString;
            if (token != Token)
            {
                opened.SendText(JsonConvert.SerializeObject(new { status = "error", error_code = "406", desc = "invalid token" }));
                return;
            }
            opened.SendBytes(gzip(JsonConvert.SerializeObject(new { host_details = HostDetails })));
        }

        /// <summary>A host came online or changed: the viewer gets it as an incremental update.</summary>
        public void UpdateHost(string machineId, string status)
        {
            JObject host = HostDetails.Find(h => (string)h["machine_id"] == machineId);
            host["host_status"] = status;
            session.SendBytes(gzip(JsonConvert.SerializeObject(new { incremental_host_details = new[] { host } })));
        }

        public void CloseViewerSocket()
        {
            session.CloseSocket();
        }

        private void onMessage(Session from, string text)
        {
            lock (Received)
                Received.Add(text);
            var message = JsonConvert.DeserializeObject<SendMessageModel>(text);
            Func<ReceiveMessageModel, string> host;
            if (message.message_type == "MESSAGE_TO" && Hosts.TryGetValue(message.to_machine_id, out host))
            {
                var delivered = new ReceiveMessageModel { msg = message.message_details.msg, from_machine_id = ConnectQuery["machine_id"], from_username = ConnectQuery["username"] };
                string answer = host(delivered);
                if (answer != null)
                {
                    from.SendText(JsonConvert.SerializeObject(new { msg = answer, from_machine_id = message.to_machine_id, from_username = message.to_username }));
                }
            }
        }

        private static byte[] gzip(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
