using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlmeVio.Tests
{
    public class FilleTransferMessageToTests
    {
        static FTConnectionDetails Host() => new FTConnectionDetails
        {
            isLanConnection = true,
            hostIPAddress = "192.168.1.20",
            hostUserTopic = "topic-1",
            hostMachineID = "M100",
            machineName = "Front Desk",
            machineOS = "1",
            HostOS = 1,
            iHostVersion = 7700,
            hostVersion = "7.7.0",
            hostOSVersion = "10.0",
            hostKey = "key123",
            brokerIP = "broker.local",
            accessToken = "TOKEN",
            hostPublicIp = "203.0.113.5:443",
            bestProxy = "proxy1",
            emailID = "tech@example.com",
            viewerProxyTopic = "viewer-topic"
        };

        [Fact]
        public void CommandLineDecodesBackToTheConnection()
        {
            var ft = new FilleTransferMessageTo();
            string[] args = ft.GetFTCommandLineParameters(Host()).Split(' ');

            Assert.Equal(12, args.Length);
            Assert.Equal(new[] { "192.168.1.20", "0", "1", "3", "topic-1", "M100", "Front Desk", "key123", "7.7.0", "broker.local", "Front Desk" },
                args.Take(11).Select(ft.DecryptCommandLinePara).ToArray());
            Assert.Equal("TOKEN", args[11]);
        }

        // Outside the LAN and for the performance viewer the connection type changes; a Windows login adds two arguments,
        // the user in DOMAIN\user form; a host key with '|' is encoded twice; no host key gives "0".
        [Fact]
        public void CommandLineBranches()
        {
            var ft = new FilleTransferMessageTo();
            FTConnectionDetails host = Host();
            host.isLanConnection = false;
            host.isPerformanceViewerFT = true;
            host.hostWinUserName = "anna@CORP";
            host.hostWinPassword = "pw";
            host.hostKey = "a|b";
            string[] args = ft.GetFTCommandLineParameters(host).Split(' ');

            Assert.Equal(14, args.Length);
            Assert.Equal("0", ft.DecryptCommandLinePara(args[2]));
            Assert.Equal("12", ft.DecryptCommandLinePara(args[3]));
            Assert.Equal("a|b", ft.DecryptCommandLinePara(ft.DecryptCommandLinePara(args[7])));
            Assert.Equal(@"CORP\anna", ft.DecryptCommandLinePara(args[12]));
            Assert.Equal("pw", ft.DecryptCommandLinePara(args[13]));

            host.isLanConnection = true;
            host.hostKey = "";
            args = ft.GetFTCommandLineParameters(host).Split(' ');
            Assert.Equal("11", ft.DecryptCommandLinePara(args[3]));
            Assert.Equal("0", args[7]);
        }

        [Fact]
        public void PayloadAsksTheHostForFileTransfer()
        {
            DataFolder.Use();
            FTConnectionDetails host = Host();
            host.hostWinPassword = "secret";
            JObject payload = JObject.Parse(new FilleTransferMessageTo().GetViewerPayLoadForTCP(host));

            Assert.Equal("MESSAGE_TO", (string)payload["message_type"]);
            Assert.Equal("M100", (string)payload["to_machine_id"]);
            Assert.Equal("topic-1", (string)payload["to_username"]);
            JToken details = payload["message_details"];
            Assert.Equal("connect", (string)details["type"]);
            Assert.Equal("Front Desk", (string)details["hostdesc"]);
            Assert.Equal("2", (string)details["conntype"]);
            Assert.Equal("proxy1", (string)details["vproxy"]);
            Assert.Equal("secret", (string)details["hostOspass"]);
            Assert.Equal("0", (string)details["use_old_websocket"]);
        }

        [Fact]
        public void LaunchKeysAreWrittenForTheFileTransferViewer()
        {
            DataFolder.Use();
            new FilleTransferMessageTo().PopulateIniValuesForFileTransferLaunch(Host());

            var ini = new IniFile("JALVERASettings.ini");
            Assert.Equal("203.0.113.5", ini.Read("hostpublicIP", "M100"));
            Assert.Equal("203.0.113.5", ini.Read("hostpublicIP", "Front Desk"));
            Assert.Equal("1", ini.Read("HostOS", "M100"));
            Assert.Equal("192.168.1.20", ini.Read("FTHostIPAddress", "M100"));
            Assert.Equal("0", ini.Read("IsHostPKUnicode", "M100"));
            Assert.Equal("1", ini.Read("FTAppLauncher", "M100"));
            Assert.Equal("tech@example.com", ini.Read("FTAppLauncherEmailID", "M100"));
            Assert.Equal("TRUE", ini.Read("LaunchedFromWeb", "HelpDeskLauncher"));
            Assert.Equal("viewer-topic", ini.Read("TokenOwner", "HelpDeskLauncher"));
        }
    }
}
