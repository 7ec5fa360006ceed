using CalvaBex.Common;
using CalvaBex.Host;
using IxvaVan.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.Broker;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace HelpDeskPerformanceServiceUAC.Tests
{
    /// <summary>
    /// The host end as a viewer reaches it: 007's ViewerService and 006's MainService, both on the broker stand-in.
    /// The codec is not in the repo, so its start is where the test stops.
    /// </summary>
    public class MainServiceTests : IDisposable
    {
        private readonly BrokerStandIn broker = new BrokerStandIn("token-1");
        private readonly MainService host = new MainService();
        private readonly ViewerService viewer = new ViewerService();

        public MainServiceTests()
        {
            Environment.SetEnvironmentVariable("HELPDESK_BROKER_SCHEME", "http");
            TestStorage.UseFreshSettings(host);
            var hostSettings = new FileStorage();
            hostSettings.RegisterHost(new RegistrationData { EmailAddress = "ann@example.com", UserName = "topic-ann", BrokerServer = broker.Server, Token = "token-1", MachineID = "HOSTMAC" });
            hostSettings.RegisterAsHost(true);
            hostSettings.EnableHost(true);
            hostSettings.SetRegistrationValidHost(true);
            hostSettings.SetUDPEnabled(false);
            hostSettings.SetNearestServers(new ProxyServers { new ProxyServerModel { Name = "relay1", Domain = "relay.test:443", UseSSL = true, ResponseTime = 20 } });
            hostSettings.SetPersonalKey("1234");

            Global.ConnectionId = "c1";
            var registration = new RegistrationData { EmailAddress = "ann@example.com", UserName = "topic-ann", BrokerServer = broker.Url, Token = "token-1", MachineID = "AABBCC" };
            ViewerStorageFactory.DefaultStorage.Register(registration);
            viewer.ConnectionData = registration;
        }

        public void Dispose()
        {
            host.StopService();
            viewer.QuitConnection();
            viewer.Close().Wait();
            broker.Dispose();
        }

        [Fact]
        public async Task StartHost_WithTheHostsPersonalKeyReachesTheHostWhoseAnswerStartsTheViewer()
        {
            var refused = new TaskCompletionSource<ReceiveMessageModel>();
            var started = new TaskCompletionSource<ReceiveMessageModel>();
            viewer.OnAuthenticateHostResponse += m => refused.TrySetResult(m);
            viewer.OnHostStarted += m => started.TrySetResult(m);
            host.Start(new string[0]);
            Assert.True(await viewer.ConnectOnly());
            var listening = Task.Run(() => viewer.Listen());
            Assert.True(SpinWait.SpinUntil(() => broker.Connected.ContainsKey("PH_HOSTMAC"), 10000), "host not on the broker");
            Assert.Equal("PH", broker.Connected["PH_HOSTMAC"].Query["conn_type"]);
            Assert.Equal("ann@example.com", broker.Connected["PH_HOSTMAC"].Query["username"]);

            await viewer.Launch("PH_HOSTMAC", "topic-ann", "true", CredentialManager.Instance.encrypt("4321"), "", "", false, "", "conn-7", "203.0.113.9", "Office PC", "1", "0", "VIEWER");
            Assert.True(refused.Task.Wait(10000), "no authenticateHostResponse");
            var auth = refused.Task.Result.getParams();
            Assert.False(ReceiveMessageModel.GetBoolParam(auth, "isAuthenticated", true));
            Assert.True(ReceiveMessageModel.GetBoolParam(auth, "enablePersonalKeyAuth"));
            Assert.False(started.Task.IsCompleted);

            string personalKey = CredentialManager.Instance.encrypt("1234");
            await viewer.Launch("PH_HOSTMAC", "topic-ann", "true", personalKey, "", "", false, "", "conn-7", "203.0.113.9", "Office PC", "1", "0", "VIEWER");

            Assert.True(started.Task.Wait(10000), "no startViewer");
            var sent = JsonConvert.DeserializeObject<SendMessageModel>(broker.Received[2]).message_details;
            Assert.Equal("startHost", sent.getCommand());
            var delivered = sent.getParams();
            Assert.Equal("PH_HOSTMAC_PV_AABBCC_c1", delivered["machineId"]);
            Assert.Equal("topic-ann", delivered["userName"]);
            Assert.Equal(personalKey, delivered["personalKey"]);
            Assert.False(delivered.ContainsKey("userNameWin"));

            var answer = started.Task.Result;
            Assert.Equal("PH_HOSTMAC", answer.from_machine_id);
            Assert.Equal("startViewer", answer.getCommand());
            var read = answer.getParams();
            Assert.Equal("relay.test:443", ReceiveMessageModel.GetStringParam(read, "serverUrl"));
            Assert.True(ReceiveMessageModel.GetBoolParam(read, "useSSL"));
            Assert.Equal("conn-7", ReceiveMessageModel.GetStringParam(read, "connectionId"));
            Assert.Equal(ApplicationUtils.GetProductVersion(), ReceiveMessageModel.GetStringParam(read, "hostVersion"));
            Assert.Equal(20, ReceiveMessageModel.GetIntParam(read, "serverLatency"));
            Assert.False(ReceiveMessageModel.GetBoolParam(read, "enableUDP", true));
            Assert.True(ReceiveMessageModel.GetBoolParam(read, "enableChat"));
        }

        [Fact]
        public async Task StartFTUServer_OnAHostWhosePolicyTurnsFileTransferOffIsAnsweredWithTheFTUPolicyResponse()
        {
            string settingsPath = (string)typeof(FileStorage).GetField("settingsPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            JObject settings = JObject.Parse(File.ReadAllText(settingsPath));
            settings["features"]["policy_unique_id"] = "policy-7";
            settings["features"]["enableFileTransfer"] = false;
            File.WriteAllText(settingsPath, settings.ToString());

            var blocked = new TaskCompletionSource<ReceiveMessageModel>();
            var started = new TaskCompletionSource<ReceiveMessageModel>();
            viewer.OnFTUPolicyResponse += m => blocked.TrySetResult(m);
            viewer.OnStartFTUClient += m => started.TrySetResult(m);
            host.Start(new string[0]);
            Assert.True(await viewer.ConnectOnly());
            var listening = Task.Run(() => viewer.Listen());
            Assert.True(SpinWait.SpinUntil(() => broker.Connected.ContainsKey("PH_HOSTMAC"), 10000), "host not on the broker");

            await viewer.SendStartFileTransfer("PH_HOSTMAC", "topic-ann", "true", CredentialManager.Instance.encrypt("1234"), "", "", true, "", "conn-7", "203.0.113.9", "Office PC", "1");

            Assert.True(blocked.Task.Wait(10000), "no ftuPolicyResponse");
            var sent = JsonConvert.DeserializeObject<SendMessageModel>(broker.Received[0]).message_details;
            Assert.Equal("startFTUServer", sent.getCommand());
            Assert.Equal("1", sent.getParams()["enableFT"]);
            Assert.Equal("PH_HOSTMAC", blocked.Task.Result.from_machine_id);
            Assert.Equal("ftuPolicyResponse", blocked.Task.Result.getCommand());
            Assert.False(started.Task.IsCompleted);
        }
    }
}
