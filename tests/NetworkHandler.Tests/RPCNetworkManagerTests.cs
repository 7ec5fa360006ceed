using System.Linq;
using System.Net.NetworkInformation;
using NetworkHandler;
using Xunit;

namespace NetworkHandler.Tests
{
    public class RPCNetworkManagerTests
    {
        // The first interface that is up, multicast-capable and has received packets is the one reported.
        static NetworkInterface Active() =>
            NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.SupportsMulticast
                && n.GetIPv4Statistics().UnicastPacketsReceived >= 1 && n.OperationalStatus == OperationalStatus.Up);

        [Fact]
        public void ReportsTypeSpeedAndConnectivityOfThisMachine()
        {
            INetworkManager manager = new RPCNetworkManager();
            NetworkInterface active = Active();

            Assert.Equal(active?.Name ?? "", manager.GetRPCNetworkType());
            Assert.Equal(active?.Speed ?? 0, manager.GetRPCNetworkSpeed());
            Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), manager.GetNetworkConnectivityStatus());
        }
    }
}
