using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CalvaBex.Common;
using Xunit;

namespace CalvaBex.Common.Tests
{
    public class LogWriterTests
    {
        static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void QueuedLinesRollOverAndGoToTheConnectionFolder()
        {
            LogWriter.SetLogFileName("LogWriterTests");
            string file = LogWriter.GetLogFolderPath() + "\\LogWriterTests.log";
            Directory.CreateDirectory(LogWriter.GetLogFolderPath());
            File.WriteAllText(file, new string('x', 2 * 1024 * 1024));

            LogWriter.Info("after rollover");
            Assert.True(WaitFor(() => File.Exists(file) && new FileInfo(file).Length < 1024 && File.ReadAllText(file).Contains("INFOR: after rollover")));

            LogWriter.SetConnectionId("conn42");
            try
            {
                LogWriter.Error("in connection folder");
                string connFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + RpcAppDef.GetProductName(), "Logs", "conn42") + "\\LogWriterTests.log";
                Assert.True(WaitFor(() => File.Exists(connFile) && File.ReadAllText(connFile).Contains("ERROR: in connection folder")));
            }
            finally
            {
                LogWriter.SetConnectionId(null);
            }
        }

        [Fact]
        public void LinesAfterAFailedWriteAreStillWritten()
        {
            LogWriter.SetLogFileName("LogWriterBlocked");
            string file = LogWriter.GetLogFolderPath() + "\\LogWriterBlocked.log";
            Directory.CreateDirectory(LogWriter.GetLogFolderPath());
            File.Delete(file);
            Directory.CreateDirectory(file);
            LogWriter.Info("not written: a folder stands where the file goes");
            Thread.Sleep(500);
            Directory.Delete(file);

            LogWriter.Info("after the failed write");
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("INFOR: after the failed write")));
        }

        [Fact]
        public void CleanupDeletesOnlyOldDatedFolders()
        {
            string logs = LogWriter.GetLogFolderPath();
            string old = Path.Combine(logs, "25-01-2020");
            string recent = Path.Combine(logs, DateTime.Now.ToString("dd-MM-yyyy"));
            Directory.CreateDirectory(Path.Combine(old, "M1"));
            File.WriteAllText(Path.Combine(old, "M1", "exit_1.log"), "7");
            Directory.CreateDirectory(recent);

            LogWriter.CleanupCodecLogs();

            Assert.True(WaitFor(() => !Directory.Exists(old)), "old dated folder kept");
            Assert.True(Directory.Exists(recent));
        }
    }

    public class CodecCommandTests
    {
        [Fact]
        public void ViewerCommandLineCarriesTheGivenParameters()
        {
            string recording = Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(recording);
            var param = new RpcAppStartParam
            {
                Url = "127.0.0.1:8443", UseSSL = true, UserName = "topic1", MachineId = "H1", MachineDescription = "Desk \"A\"",
                Token = "tok", TokenOwner = "tech@example.com", SessionKey = "key", ConnectionId = "c1", InactivityTimeout = 15,
                HelpDeskConnectionId = "hd1", IsAttendedAcess = true, EnableRecording = true, SessionRecordingPath = recording,
                AppFeatures = new RpcAppFeatures { EnableUDP = true, EnableClipboard = false, EnableChat = true, EnableFileTransferMode = 3, PolicyUniqueId = "p9" }
            };

            string command = param.GetAppCommand("viewer");

            string start = "--enableConsole=1 --appMode=viewer --url=\"127.0.0.1:8443\" --useSSL=1 --userName=\"topic1\" --machineId=\"H1\" --machineDesc=\"Desk \\\"A\\\"\" --token=\"tok\" --enableUDP=1 --enableClipboard=0 --udpSwitchingDelay=3 --enableFileTransfer=3";
            Assert.Equal(start, command.Substring(0, Math.Min(start.Length, command.Length)));
            Assert.Contains(" --hostIP=127.0.0.1 --tokenOwner=\"tech@example.com\" --sessionKey=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("key")) + " --connectionId=\"c1\"", command);
            Assert.Contains(" --enableChat=1 ", command);
            Assert.Contains(" --inactivityTimeout=15 ", command);
            Assert.Contains(" --enableAutoRecording=1 --attendedAccess=1 --policyId=\"p9\" --helpDeskConnectionId=\"hd1\" --recordingPath=\"" + recording + "\"", command);
            Assert.Contains(" --parentProcessId=" + Process.GetCurrentProcess().Id, command);
            Assert.DoesNotContain("--remoteUserName", command);

            string host = param.GetAppCommand("host");
            Assert.Contains(" --hideWallpaper=0 --enableAutoLogin=0 --needPermission=0 --webLauncher=0 --remoteUserName=\"\"", host);
            Assert.DoesNotContain("--enableChat", host);
            Directory.Delete(recording);
        }

        [Fact]
        public void FileTransferModeFollowsUserSettingAndPolicy()
        {
            Assert.Equal(0, SystemUtils.SetEnableFileTransferMode(false, false, true));
            Assert.Equal(1, SystemUtils.SetEnableFileTransferMode(false, true, false));
            Assert.Equal(2, SystemUtils.SetEnableFileTransferMode(true, true, true));
            Assert.Equal(3, SystemUtils.SetEnableFileTransferMode(true, true, false));
            Assert.Equal(4, SystemUtils.SetEnableFileTransferMode(true, false, true));
            Assert.Equal(5, SystemUtils.SetEnableFileTransferMode(true, false, false));
            Assert.True(SystemUtils.PolicyPackageBlockFTU("p1", true, false));
            Assert.False(SystemUtils.PolicyPackageBlockFTU("p1", true, true));
            Assert.False(SystemUtils.PolicyPackageBlockFTU("", false, false));
            Assert.StartsWith("PV_", SystemUtils.GetViewerLoginMachineID());
            Assert.Equal(Environment.MachineName, SystemUtils.GetDeviceName());
        }
    }

    public class SessionLogTests
    {
        [Fact]
        public void AccessLogIsWrittenFoundRetriedAndDeleted()
        {
            using (var log = new RemotePCSessionLog())
            {
                string machine = "H" + Guid.NewGuid().ToString("N");
                var pipe = new Pipe { Name = machine, UniqueId = Guid.NewGuid().ToString(), HostName = "desk", StartTime = "2026-01-01 10:00:00", RetryCount = 0 };
                log.SaveAccessLogData(pipe, pipe.Name);
                Assert.True(log.IsLogfileExists(machine));
                Assert.Equal("desk", log.GetAccessLogData(pipe).HostName);

                string notified = null;
                log.StartEndApiCallNotify = (p, fileName) => { if (p.Name == machine) notified = fileName; };
                log.GetAccessLogDataOnSessionLogon();
                Assert.Equal(machine + "_" + pipe.UniqueId, notified);

                Assert.False(log.ProcessDeleteLog(500, 1, notified, 1));
                Assert.False(log.ProcessDeleteLog(500, 1, notified, 2));
                Assert.True(log.IsLogfileExists(machine));
                Assert.True(log.ProcessDeleteLog(401, 1, notified, 2));
                Assert.False(log.IsLogfileExists(machine));
            }
        }

        [Fact]
        public void QualityStatisticsAreParsed()
        {
            var log = new RemotePCSessionLog();
            var pipe = new Pipe { ConnectionType = "UDP", ProxyServer = "relay1", Latency = "40", ViewerPingResult = "12" };
            log.ProcessSessionQualityStatistics(pipe, "rtt:85encodetime:9capturetime:0encodetype:h264");
            var q = pipe.RPCSessionReconnectionLog;
            Assert.Equal(85, q.roundtrip_transfer_value);
            Assert.Equal(9, q.encode_time);
            Assert.Equal(1, q.capture_time);
            Assert.Equal("H264", q.encode_type);
            Assert.Equal(40, q.host_ping);
            Assert.Equal(12, q.viewer_ping);
        }
    }
}
