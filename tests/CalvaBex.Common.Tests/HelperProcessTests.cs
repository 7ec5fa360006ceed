using System.Diagnostics;
using System.Threading;
using CalvaBex.Common;
using Xunit;

namespace CalvaBex.Common.Tests
{
    public class HelperProcessTests
    {
        [Fact]
        public void HelperProcessIsTrackedSignalledAndClosed()
        {
            var ftu = new RpcAppFTUConnect();
            var exited = new ManualResetEventSlim();
            ProcessItem exitedItem = null;
            ftu.OnProcessExit += item => { exitedItem = item; exited.Set(); };

            ftu.AddtoActiveProcessList("H1_download", new ProcessStartInfo("sleep", "30") { UseShellExecute = false });
            Assert.True(ftu.IsAppRunning("H1_download"));
            Assert.Equal(new[] { "H1_download" }, ftu.GetConnectedMachineIds());

            using (var abort = new EventWaitHandle(false, EventResetMode.AutoReset, "RPC-FTU-Abort-H1_download"))
            {
                ftu.AbortFTUClient("H1");
                Assert.True(abort.WaitOne(1000));
            }

            ftu.GetActiveProcess("H1_download").Instance.Kill();
            Assert.True(exited.Wait(5000));
            Assert.Equal("H1_download", exitedItem.StartParam.ReferenceID);
            Assert.True(SpinWait.SpinUntil(() => !ftu.IsAppRunning("H1_download"), 5000));
            Assert.False(ftu.IsActiveSession());
        }

        [Fact]
        public void HelperArgumentEndingInBackslashKeepsItsClosingQuote()
        {
            var param = new RpcAppChatFTUStartParam { Server = "relay1", UserName = @"CORP\", MachineId = "H1" };

            Assert.Equal(@"--appMode=client --url=""relay1"" --machineId=""H1"" --userName=""CORP\\""", param.GetAppFTUCommandClient());
        }
    }
}
