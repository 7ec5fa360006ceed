using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using ObbeZa;
using Xunit;

namespace RPCHelpDeskFTViewer.Tests
{
    // The UDP transfer channel: pair info exchanged, punch, then the byte stream in datagrams.
    public class UdpChannelTests
    {
        private static string Loopback(RPCUDPSocket s)
        {
            string info = s.GetUDPPairInfo(false);
            return "127.0.0.1:" + info.Substring(info.LastIndexOf(':') + 1);
        }

        [Fact]
        public void Two_ends_connect_and_carry_a_chunk_bigger_than_a_datagram()
        {
            using (RPCUDPSocket viewer = new RPCUDPSocket(3))
            using (RPCUDPSocket host = new RPCUDPSocket(3))
            {
                viewer.remotepairinfo = Loopback(host);
                host.remotepairinfo = Loopback(viewer);
                Task h = Task.Run(() => host.ConnectToHostUDP());
                viewer.ConnectToHostUDP();
                h.Wait(15000);
                Assert.True(viewer.IsConnected && host.IsConnected);

                byte[] chunk = new byte[150000];
                new Random(7).NextBytes(chunk);
                viewer.SendData(chunk, chunk.Length);
                byte[] header = null, body = null;
                host.RecieveDataAsBinary(ref header, 1000, 5000);
                host.RecieveDataAsBinary(ref body, chunk.Length - 1000, 5000);

                Assert.Equal(chunk, Combine(header, 1000, body, chunk.Length - 1000));
            }
        }

        [Fact]
        public void Without_an_answer_the_connection_fails_and_nothing_is_sent()
        {
            using (RPCUDPSocket viewer = new RPCUDPSocket())
            {
                viewer.remotepairinfo = "not an endpoint";
                viewer.ConnectToHostUDP();
                Assert.True(viewer.IsConnectionFailed);
                Assert.False(viewer.IsConnected);
                Assert.Throws<SocketException>(() => viewer.SendData(new byte[1], 1));
            }
        }

        private static byte[] Combine(byte[] a, int na, byte[] b, int nb)
        {
            byte[] r = new byte[na + nb];
            Buffer.BlockCopy(a, 0, r, 0, na);
            Buffer.BlockCopy(b, 0, r, na, nb);
            return r;
        }
    }
}
