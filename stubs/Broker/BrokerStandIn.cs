// Stand-in for the broker's /proxy/remotehosts WebSocket (a server that commands other machines, not in the first commit).
// It listens on 127.0.0.1; the registration's broker server points at it. A client with the right token gets the account's
// host list (gzip, as gzip_output=yes asks) and later changes; a wrong token gets error 406. A MESSAGE_TO goes to the client
// connected under to_machine_id, with the sender's machine id and user name, as the broker hands it on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Stubs.Broker
{
    public class BrokerStandIn : IDisposable
    {
        public class Session : WebSocketBehavior
        {
            public BrokerStandIn Broker;
            public NameValueCollection Query;

            protected override void OnOpen()
            {
                Query = Context.QueryString;
                Broker.onOpen(this);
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
        public readonly string Token;
        public readonly int Port;
        public readonly List<JObject> HostDetails = new List<JObject>();
        /// <summary>The clients connected with the right token, by the machine_id they connected with.</summary>
        public readonly ConcurrentDictionary<string, Session> Connected = new ConcurrentDictionary<string, Session>();
        /// <summary>Every text the clients sent.</summary>
        public readonly List<string> Received = new List<string>();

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

        /// <summary>The broker server as the login answer gives it (no scheme).</summary>
        public string Server { get { return "127.0.0.1:" + Port; } }

        public string Url { get { return "ws://" + Server; } }

        public void AddHost(string machineId, string name, string status, string group = "")
        {
            HostDetails.Add(JObject.FromObject(new { machine_id = machineId, username = "host-" + machineId, host_name = name, host_os = "1", host_status = status, group_info = group }));
        }

        private void onOpen(Session opened)
        {
            if (opened.Query["token"] != Token)
            {
                opened.SendText(JsonConvert.SerializeObject(new { status = "error", error_code = "406", desc = "invalid token" }));
                return;
            }
            Connected[opened.Query["machine_id"]] = opened;
            opened.SendBytes(gzip(JsonConvert.SerializeObject(new { host_details = HostDetails })));
        }

        /// <summary>A host came online or changed: the connected clients get it as an incremental update.</summary>
        public void UpdateHost(string machineId, string status)
        {
            JObject host = HostDetails.Find(h => (string)h["machine_id"] == machineId);
            host["host_status"] = status;
            byte[] update = gzip(JsonConvert.SerializeObject(new { incremental_host_details = new[] { host } }));
            foreach (Session session in Connected.Values)
                session.SendBytes(update);
        }

        public void CloseSocket(string machineId)
        {
            Connected[machineId].CloseSocket();
        }

        private void onMessage(Session from, string text)
        {
            lock (Received)
                Received.Add(text);
            JObject message = JObject.Parse(text);
            Session to;
            Connected.TryGetValue((string)message["to_machine_id"] ?? "", out to);
            if ((string)message["message_type"] != "MESSAGE_TO" || to == null)
                return;
            JObject details = (JObject)message["message_details"] ?? new JObject();
            var delivered = new JObject { ["msg"] = details["msg"], ["from_machine_id"] = from.Query["machine_id"], ["from_username"] = from.Query["username"] };
            foreach (string key in new[] { "viewer_username", "viewer_topicid" })
                if (details[key] != null)
                    delivered[key] = details[key];
            to.SendText(delivered.ToString(Formatting.None));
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
