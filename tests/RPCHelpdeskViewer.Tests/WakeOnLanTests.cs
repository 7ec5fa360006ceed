using System.Linq;
using System.Net;
using System.Net.Sockets;
using ObriTo;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class WakeOnLanTests
    {
        // The magic packet (6 x 0xFF, then the MAC 16 times) reaches a UDP listener at the address and port given.
        [Fact]
        public void MagicPacketReachesTheListener()
        {
            DataFolder.Use();
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                var target = new CBroadCastData(port, true, "127.0.0.1");

                Assert.Equal(1, new CWolClient("001122AABBCC").BroadcastMagicPacket(ref target));

                IPEndPoint from = null;
                byte[] packet = listener.Receive(ref from);
                byte[] mac = { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
                Assert.Equal(102, packet.Length);
                Assert.All(packet.Take(6), b => Assert.Equal(0xFF, b));
                for (int i = 0; i < 16; i++)
                    Assert.Equal(mac, packet.Skip(6 + i * 6).Take(6).ToArray());
            }
        }

        [Fact]
        public void InvalidMacAddressSendsNothing()
        {
            DataFolder.Use();
            var target = new CBroadCastData(9, true, "127.0.0.1");
            Assert.Equal(0, new CWolClient("0011").BroadcastMagicPacket(ref target));
        }
    }
}
