using ObriTo;
using ObriTo.Performance;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class FileTransferLaunchTests
    {
        // The viewer's own copy writes the launch keys to RPCSettings.ini, with one HostBestProxy<n> per proxy of the host.
        [Fact]
        public void LaunchKeysAndBestProxiesGoToTheViewerSettings()
        {
            DataFolder.Use();
            var host = new FTConnectionDetails
            {
                hostMachineID = "M7",
                machineName = "Reception",
                machineOS = "1",
                hostIPAddress = "10.0.0.7",
                hostPublicIp = "198.51.100.7:5000",
                hostKey = "pk",
                bestProxy = "p2",
                hostProxyAddress = "p1,p2,p3"
            };

            FilleTransferMessageTo.Instance.PopulateIniValuesForFileTransferLaunch(host);

            var ini = new IniFile("RPCSettings.ini");
            Assert.Equal("198.51.100.7", ini.Read("hostpublicIP", "M7"));
            Assert.Equal("10.0.0.7", ini.Read("FTHostIPAddress", "M7"));
            Assert.Equal("p2", ini.Read("MessageToViaSuiteForFTBestProxy", "M7"));
            Assert.Equal("3", ini.Read("HostBestProxyCount", "M7"));
            Assert.Equal("p3", ini.Read("HostBestProxy3", "M7"));
            Assert.Equal("p1", ini.Read("HostBestProxy1", "Reception"));
        }
    }
}
