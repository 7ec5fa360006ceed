using CalvaBex.Common;
using IxvaVan.Common;
using Stubs.Broker;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace HelpDeskPerformanceViewer.Tests
{
    /// <summary>
    /// The broker connection as the machine list drives it: ViewerService over WebSocketManager against the broker stand-in.
    /// </summary>
    public class ViewerServiceTests : IDisposable
    {
        private readonly BrokerStandIn broker = new BrokerStandIn("token-1");
        private readonly ViewerService viewer = new ViewerService();

        public ViewerServiceTests()
        {
            TestStorage.UseFreshSettings();
            Global.ConnectionId = "c1";
            broker.AddHost("H1", "Office PC", "1", "g1");
            broker.AddHost("H2", "Lab PC", "0");
            var registration = new RegistrationData { EmailAddress = "ann@example.com", UserName = "topic-ann", BrokerServer = broker.Url, Token = "token-1", MachineID = "AABBCC" };
            ViewerStorageFactory.DefaultStorage.Register(registration);
            viewer.ConnectionData = registration;
        }

        public void Dispose()
        {
            viewer.QuitConnection();
            viewer.Close().Wait();
            broker.Dispose();
        }

        private static T waitFor<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(10000), "timed out");
            return source.Task.Result;
        }

        private async Task connectAndListen()
        {
            Assert.True(await viewer.ConnectOnly());
            var listening = Task.Run(() => viewer.Listen());
        }

        [Fact]
        public async Task Connect_ReceivesHostListAndItsChanges()
        {
            var full = new TaskCompletionSource<HostMachineModel>();
            var incremental = new TaskCompletionSource<HostMachineModel>();
            viewer.OnHostModelChanged += m => full.TrySetResult(m);
            viewer.OnIncrementalHostModelChanged += m => incremental.TrySetResult(m);

            await connectAndListen();

            var hosts = waitFor(full).host_details;
            var query = broker.Connected["PV_AABBCC_c1"].Query;
            Assert.Equal("ann@example.com", query["username"]);
            Assert.Equal("PV", query["conn_type"]);
            Assert.Equal("yes", query["incremental_update"]);
            Assert.Equal(new[] { "H1", "H2" }, hosts.ConvertAll(h => h.machine_id));
            Assert.Equal("Office PC", hosts[0].host_name);
            Assert.Equal("g1", hosts[0].group_info);

            broker.UpdateHost("H2", "1");
            var changed = waitFor(incremental).host_details;
            Assert.Equal("H2", changed[0].machine_id);
            Assert.Equal("1", changed[0].host_status);
            Assert.True(viewer.IsBrokerResponding());
        }

        [Fact]
        public async Task WrongToken_IsReportedAsInvalidAndStopsListening()
        {
            viewer.ConnectionData.Token = "stale";
            var invalid = new TaskCompletionSource<bool>();
            viewer.OnInvalidToken += () => invalid.TrySetResult(true);

            await connectAndListen();

            waitFor(invalid);
            Assert.True(viewer.IsInvalidToken());
            Assert.False(viewer.Connected);
        }

        [Fact]
        public async Task BrokerClosingTheSocket_IsReportedForReconnection()
        {
            var closed = new TaskCompletionSource<bool>();
            var listed = new TaskCompletionSource<bool>();
            viewer.OnWebSocketClosed += () => closed.TrySetResult(true);
            viewer.OnHostModelChanged += m => listed.TrySetResult(true);
            await connectAndListen();
            waitFor(listed);

            broker.CloseSocket("PV_AABBCC_c1");

            waitFor(closed);
            Assert.False(viewer.Connected);
        }
    }
}
