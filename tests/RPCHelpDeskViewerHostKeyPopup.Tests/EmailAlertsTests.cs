using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ViewerHostKeyPopup;
using Xunit;

namespace RPCHelpDeskViewerHostKeyPopup.Tests
{
    public class EmailAlertsTests : DataFolderTest
    {
        // A proxy on 127.0.0.1 that asks for Basic credentials, then refuses the tunnel; it records each request head.
        private static List<string> RunProxy(TcpListener listener)
        {
            List<string> requests = new List<string>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            StringBuilder head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            lock (requests) requests.Add(head.ToString());
                            string reply = head.ToString().Contains("Proxy-Authorization:")
                                ? "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                                : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"test\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                            byte[] bytes = Encoding.ASCII.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return requests;
        }

        [Fact]
        public void Restart_alert_goes_through_the_local_proxy_with_its_credentials()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            List<string> requests = RunProxy(listener);
            File.AppendAllText(Path.Combine(Folder, "RPCSettings.ini"),
                "[AT]\r\nViewerAT=token\r\n[LocalProxy]\r\nenableProxy=1\r\nIPAddress=127.0.0.1\r\nProxyPort=" + ((IPEndPoint)listener.LocalEndpoint).Port
                + "\r\nAuthentication=1\r\nProxyUsername=puser\r\nProxyPassword=ppass\r\n");

            string result = string.Empty;
            bool sent = new EmailAlerts().RestartComputer("PC1", "viewer-pt", ref result);
            listener.Stop();

            Assert.False(sent);
            Assert.Equal("Error", result);
            lock (requests)
            {
                Assert.StartsWith("CONNECT web1.helpdesk.example:443", requests[0]);
                Assert.Contains(requests, r => r.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("puser:ppass"))));
            }
        }
    }
}
