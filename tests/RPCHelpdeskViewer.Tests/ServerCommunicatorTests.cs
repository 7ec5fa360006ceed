using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using ObriTo;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class ServerCommunicatorTests
    {
        // Stand-in of the account server on 127.0.0.1: answers the sign-in form (id, username, password) for one account.
        sealed class AccountServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            public NameValueCollection LastForm;

            public AccountServer()
            {
                Url = "http://127.0.0.1:" + (19000 + new Random().Next(1000)) + "/hd/api/login/validateLogin/";
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    LastForm = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    string answer = LastForm["username"] == "tech@example.com" && LastForm["password"] == "right"
                        ? "{\"error\":\"0\",\"access_token\":\"AT-1\",\"proxy_topic\":\"TOPIC-1\",\"plan_type\":\"Team\",\"broker_server\":\"broker.local\",\"hosts_allowed\":\"5\",\"expires_in\":\"3600\"}"
                        : "{\"error\":\"-1\"}";
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }

            public void Dispose() { listener.Stop(); }
        }

        static AccountServer Start()
        {
            DataFolder.Use();
            var server = new AccountServer();
            new IniFile("RPCSettings.ini").Write("AuthenticateURL", server.Url, "General Settings");
            return server;
        }

        [Fact]
        public void SignInStoresTheTokensOfTheAccount()
        {
            using (AccountServer server = Start())
            {
                Assert.Equal(1, new ServerCommunicator().Login("MAC1", "tech@example.com", "right"));

                var ini = new IniFile("RPCSettings.ini");
                Assert.Equal("MAC1", server.LastForm["id"]);
                Assert.Equal("AT-1", ini.Read("ViewerAT", "AT"));
                Assert.Equal("TOPIC-1", ini.Read("tech@example.com", "AT"));
                Assert.Equal("Team", ini.Read("PlanType", "General Settings"));
                Assert.Equal("broker.local", ini.Read("WB", "Broker"));
                string token = null;
                Assert.True(new ServerCommunicator().CheckIfATValid(ref token));
                Assert.Equal("AT-1", token);
            }
        }

        // A rejected password gives the server's code and stores no token; no server at all gives -11 (no connection).
        [Fact]
        public void RejectedOrUnreachableSignIn()
        {
            using (AccountServer server = Start())
            {
                Assert.Equal(-1, new ServerCommunicator().Login("MAC1", "tech@example.com", "wrong"));
                string token = null;
                Assert.False(new ServerCommunicator().CheckIfATValid(ref token));
            }
            new IniFile("RPCSettings.ini").Write("AuthenticateURL", "http://127.0.0.1:9/none", "General Settings");
            Assert.Equal(-11, new ServerCommunicator().Login("MAC1", "tech@example.com", "right"));
        }
    }
}
