/*
 * Launches and stops the helper tools that run beside a remote session (a file-transfer server and
 * client, and a chat app) and builds the command line for the codec process. RpcAppFTUConnect and
 * RpcAppChatConnect start servers in the current user session through ProcessAsUser and record
 * their pid under ReferenceID. Clients are prepared as ProcessStartInfo and handed to the base
 * class's active-process list. Stopping looks up that list by machine id and then either kills the
 * process or signals named events. RpcAppStartParam turns its settings and an RpcAppFeatures into
 * an escaped argument string, and ProcessItem records one launched process and reads the exit code
 * it left in a log-folder file.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace CalvaBex.Common
{
    /// <summary>
    /// Manages the file-transfer tool pair. The server is started per machine in the user's session
    /// and tracked by pid, and the client is registered as start info. Both are stopped or aborted
    /// through named events or by killing the tracked process.
    /// </summary>
    public class RpcAppFTUConnect : RpcAppToolsConnectBase
    {
        /// <summary>
        /// Executable names are joined to the tools directory here, while the Is...Exists checks
        /// build the same file name under the app directory's Tools folder.
        /// </summary>
        private const string RPCFTUClientAppName = "TransferClient.exe";
        private const string RPCFTUServerAppName = "TransferServer.exe";
        private const int ERROR_ALREADY_EXISTS = 183;

        [DllImport("kernel32.dll", EntryPoint = "CreateMutex")]
        private static extern System.IntPtr CreateMutex(System.IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        /// <summary>
        /// Returns true only when LaunchInUserSession reports success, and any exception is logged
        /// and yields false. A server already tracked for the same machine id is killed before the
        /// new one is launched.
        /// </summary>
        public bool startFTUAppServer(RpcAppChatFTUStartParam param)
        {
            bool launched = false;
            try
            {
                CheckMutexAndSendCloseEvent(param.MachineId);
                string args = param.GetAppFTUCommandSever();
                // The executable path is wrapped in quotes so a tools directory containing spaces
                // stays one token; the arguments arrive already formatted from the parameter
                // object.
                var command = $"\"{Path.Combine(GetRpcAppToolsDir(), RPCFTUServerAppName)}\" {args}";
                int appPid = 0;
                // The process is created in the session returned by GetCurrentSessionId, and its
                // pid comes back through appPid.
                launched = ProcessAsUser.LaunchInUserSession(command, GetCurrentSessionId(), out appPid, 0, false);
                if (launched)
                {
                    // Registered under ReferenceID; the stop paths later look entries up by
                    // machine id through GetActiveProcess.
                    AddtoActiveProcessList(param.ReferenceID, appPid);
                    LogWriter.Info("FTU Server started with ReferenceID : " + param.MachineId);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception while starting FTU server: " + e.Message);
            }

            return launched;
        }

        /// <summary>
        /// Starts no process itself. It prepares start info with UseShellExecute off, so FileName
        /// is run directly rather than through the shell, and hands it to AddtoActiveProcessList
        /// under ReferenceID. Exceptions are logged and swallowed, so callers get no sign of
        /// failure.
        /// </summary>
        public void startFTUAppClient(RpcAppChatFTUStartParam param)
        {
            try
            {
                var psInfo = new ProcessStartInfo();
                psInfo.UseShellExecute = false;
                psInfo.FileName = $"\"{Path.Combine(GetRpcAppToolsDir(), RPCFTUClientAppName)}\"";
                psInfo.Arguments = param.GetAppFTUCommandClient();
                AddtoActiveProcessList(param.ReferenceID, psInfo);
            }
            catch (Exception exp)
            {
                LogWriter.Error("Exception while starting FTU client: " + exp.Message);
            }
        }

        /// <summary>
        /// Despite its name, this opens no mutex and sends no event: it finds the tracked process
        /// for the machine, kills it and blocks until it exits. Nothing happens when no live
        /// process is tracked, and errors, including a null machineId, are logged.
        /// </summary>
        public void CheckMutexAndSendCloseEvent(string machineId)
        {
            try
            {
                // Replace removes every occurrence, so both PC1_download and PC1 map to the key
                // PC1.
                string machine = machineId.Replace("_download", string.Empty);
                var process = GetActiveProcess(machine);
                if (process != null && process.Instance != null && process.Instance.Id > 0)
                {
                    LogWriter.Info("Terminating the FTU server app for machine: " + machineId);

                    var instance = process.Instance;
                    instance.Kill();
                    // WaitForExit has no timeout, so this call blocks until the killed process is
                    // gone before Dispose releases its handle.
                    instance.WaitForExit();
                    instance.Dispose();

                    LogWriter.Info("Successfully terminated the ftu server app");
                }
            }
            catch (Exception exp)
            {
                LogWriter.Error("FTU Server instance mutex checking error: " + exp.Message);
            }
        }

        /// <summary>
        /// Graceful stop: signals the server's named close event, then polls for up to about ten
        /// seconds for the tracked process to exit. Unlike CheckMutexAndSendCloseEvent, nothing is
        /// killed if the process keeps running.
        /// </summary>
        public void CloseFTUServer(string machineId)
        {
            try
            {
                // The Global\\ prefix puts the event in the global namespace, so a server in
                // another session can see it; the machine id is used unchanged here, with any
                // _download suffix kept.
                string eventName = "Global\\RPC-FTUS-Close-" + machineId;
                // Opens the event if it exists and creates it otherwise. With AutoReset, one Set
                // releases a single waiter. If no other process holds the event, closing this
                // handle discards the event and its signal.
                var closeEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                closeEvent.Set();
                closeEvent.Close();
                waitforAppExit(machineId);
            }
            catch (Exception exp)
            {
                LogWriter.Error("FTU Server close error: " + exp.Message);
            }
        }

        /// <summary>
        /// Returns after the process exits or after 100 checks spaced 100 ms apart, roughly ten
        /// seconds, without reporting which happened. A missing tracked item or an Id of 0 returns
        /// at once.
        /// </summary>
        private void waitforAppExit(string machineId)
        {
            try
            {
                LogWriter.Info("FTU wait for app exit checking started for machine: " + machineId);
                string machine = machineId.Replace("_download", string.Empty);
                var pItem = GetActiveProcess(machine);

                // A tracked item whose Instance is null throws here; the catch logs it and the
                // wait is skipped.
                if (pItem != null && pItem.Instance.Id != 0)
                {
                    int pid = pItem.Instance.Id;
                    var retryCount = 0;
                    // retryCount++ < 100 compares before incrementing, so the body runs for counts
                    // 0 through 99: 100 checks and at most 100 sleeps.
                    while (retryCount++ < 100)
                    {
                        if (!isProcessRunning(pid)) break;
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception exp)
            {
                LogWriter.Error("FTU Server checking for App Exit error: " + exp.Message);
            }
        }

        /// <summary>
        /// Treats a process as running while Process.GetProcessById can still resolve the id; the
        /// returned object only proves the lookup succeeded. Exception types other than the two
        /// caught propagate to the caller's catch.
        /// </summary>
        private bool isProcessRunning(int id)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has this id, which is
                // what ends the polling loop in waitforAppExit.
                var process = Process.GetProcessById(id);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Client abort events are named after the machine id plus _download. AbortFTUClients
        /// supplies ids of the form connectedId_viewerId, so connected H1 and viewer V9 give
        /// RPC-FTU-Abort-H1_V9_download.
        /// </summary>
        public void AbortFTUClient(string machineId)
        {
            try
            {
                SetAbortEvent(machineId + "_download");
            }
            catch (Exception exp)
            {
                LogWriter.Error("AbortFTUClient error: " + exp.Message);
            }
        }

        /// <summary>
        /// Aborts the download client for every machine the base class reports as connected,
        /// pairing each with viewerMachineId. Per-machine failures are caught inside
        /// AbortFTUClient, so only a failure from GetConnectedMachineIds reaches this catch.
        /// </summary>
        public void AbortFTUClients(string viewerMachineId)
        {
            try
            {
                var connectedMachineIds = GetConnectedMachineIds();
                connectedMachineIds.ForEach((id) =>
                {
                    AbortFTUClient(id + "_" + viewerMachineId);
                });
            }
            catch (Exception exp)
            {
                LogWriter.Error("AbortFTUClients error: " + exp.Message);
            }
        }

        /// <summary>
        /// Unlike the close event, this name has no Global\\ prefix, so it resolves in the caller's
        /// session namespace. The 100 ms pause after each Set makes AbortFTUClients take about 100
        /// ms per connected machine.
        /// </summary>
        private void SetAbortEvent(string machineId)
        {
            try
            {
                string eventName = "RPC-FTU-Abort-" + machineId;
                var abortEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                abortEvent.Set();
                abortEvent.Close();
                Thread.Sleep(100);
            }
            catch (Exception exp)
            {
                LogWriter.Error("AbortClientInstance error: " + exp.Message);
            }
        }

        /// <summary>
        /// Checks only that the server executable is present under the app directory's Tools
        /// folder, not whether it is running.
        /// </summary>
        public bool IsFTUServerExists()
        {
            var filePath = Path.Combine(SystemUtils.GetRpcAppDir(), "Tools", RPCFTUServerAppName);
            return File.Exists(filePath);
        }

        public bool IsFTUClientExists()
        {
            var filePath = Path.Combine(SystemUtils.GetRpcAppDir(), "Tools", RPCFTUClientAppName);
            return File.Exists(filePath);
        }

        public override string ServerName => "TransferServer";
    }

    /// <summary>
    /// Follows the same launch pattern as the transfer tool, but one Chat.exe serves both roles and
    /// only the argument string differs. No existing instance is stopped before a server launch,
    /// and running state is detected through a named mutex rather than the tracked process list.
    /// </summary>
    public class RpcAppChatConnect : RpcAppToolsConnectBase
    {
        private const string RPCChatAppName = "Chat.exe";

        public void startChatAppServer(RpcAppChatFTUStartParam param)
        {
            try
            {
                string args = param.GetAppChatCommandSever();
                var command = $"\"{Path.Combine(GetRpcAppToolsDir(), RPCChatAppName)}\" {args}";
                int appPid = 0;
                // Passes 5 where the transfer server passes 0. The outcome is not returned, so
                // callers cannot tell a failed launch from a successful one.
                bool result = ProcessAsUser.LaunchInUserSession(command, GetCurrentSessionId(), out appPid, 5, false);
                if (result)
                {
                    AddtoActiveProcessList(param.ReferenceID, appPid);
                    LogWriter.Debug("Chat Server started with args: " + args + " ,ReferenceID : " + param.ReferenceID);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception while starting chat server: " + e.Message);
            }
        }

        /// <summary>
        /// Builds start info for the chat client and registers it under ReferenceID; as with the
        /// transfer client, no process is started here.
        /// </summary>
        public void startChatAppClient(RpcAppChatFTUStartParam param)
        {
            try
            {
                var psInfo = new ProcessStartInfo();
                psInfo.UseShellExecute = false;
                psInfo.FileName = $"\"{Path.Combine(GetRpcAppToolsDir(), RPCChatAppName)}\"";
                string arguments = param.GetAppChatCommandClient();
                psInfo.Arguments = arguments;
                AddtoActiveProcessList(param.ReferenceID, psInfo);
                LogWriter.Debug("Starting chat client with arguments: " + arguments);
            }
            catch (Exception exp)
            {
                LogWriter.Error("Exception while starting chat client: " + exp.Message);
            }
        }

        /// <summary>
        /// Reports running only when a mutex named exactly machineId already exists.
        /// TryOpenExisting returns false when there is none, and any exception, such as access
        /// denied or an invalid name, also gives false.
        /// </summary>
        public override bool IsAppRunning(string machineId)
        {
            LogWriter.Debug(ServerName + " Proces exists checking with machineId : " + machineId);
            bool processExists = false;
            try
            {
                Mutex mutex;
                processExists = Mutex.TryOpenExisting(machineId, out mutex);
            }
            catch { }
            return processExists;
        }

        public bool IsChatExists()
        {
            var filePath = Path.Combine(SystemUtils.GetRpcAppDir(), "Tools", RPCChatAppName);
            return File.Exists(filePath);
        }

        public override string ServerName => "Chat";
    }

    /// <summary>
    /// Carries the settings for one codec session and formats them into its command line;
    /// SetRecordingPath rewrites SessionRecordingPath while the command is being built.
    /// </summary>
    public class RpcAppStartParam
    {
        public string ReferenceID { get; set; }
        public string Url { get; set; }
        public string MachineId { get; set; }
        public string ConnectionId { get; set; }
        public string MachineDescription { get; set; }
        public string RemoteVersion { get; set; }
        public string RemoteOS { get; set; }
        public string UserName { get; set; }
        public string TokenOwner { get; set; }
        public string Token { get; set; }
        public bool UseSSL { get; set; }
        public int UdpSwitchingDelay { get; set; }
        public string SessionRecordingPath { get; set; }
        public int InactivityTimeout { get; set; }
        public string EventExitCheckName { get; set; }
        public string SessionKey { get; set; }
        public string HostName { get; set; }
        public string ViewerName { get; set; }
        public string ViewerIP { get; set; }
        public string HostIP { get; set; }
        public string ProxyServerLatency { get; set; }
        public string ProxyServerDomain { get; set; }
        public string FromMachineId { get; set; }
        public string ToUserName { get; set; }
        public string HelpDeskConnectionId { get; set; }
        public string BrowserId { get; set; }
        public bool EnableRecording { get; set; }
        public string RemoteUserName { get; set; }
        public bool IsWebLauncher { get; set; }
        public bool IsAttendedAcess { get; set; }
        public uint HardwareStatus { get; set; }
        public string ViewerEmailId { get; set; }
        public string EncryptKeySelectMode { get; set; }
        public RpcAppFeatures AppFeatures { get; set; }
        public HostAccessControlSettings AccessControlSettings { get; set; }
        public EventWaitHandle EventExitCheck { get; set; }

        /// <summary>
        /// Builds one argument string: common flags first, then viewer-only or host-only flags
        /// chosen by an exact, case-sensitive match on appMode, then the key-select mode. Any other
        /// mode string gets only the common and trailing flags. Free-text values go through
        /// QuoteArgument, and flags read from a null AppFeatures fall back to 0.
        /// </summary>
        public string GetAppCommand(string appMode)
        {
            LogWriter.Info("Launching codec exe with machineId: " + MachineId);

            var command = new System.Text.StringBuilder();
            // --udpSwitchingDelay is the fixed value 3, and --enableFileTransfer carries the
            // integer EnableFileTransferMode rather than the EnableFileTransfer flag. A blank
            // HostIP becomes the unquoted loopback 127.0.0.1.
            command.Append("--enableConsole=1 --appMode=" + appMode +
                " --url=" + QuoteArgument(Url) + " --useSSL=" + (UseSSL ? "1" : "0") +
                " --userName=" + QuoteArgument(UserName) + " --machineId=" + QuoteArgument(MachineId) +
                " --machineDesc=" + QuoteArgument(MachineDescription) +
                " --token=" + QuoteArgument(Token) + " --enableUDP=" + ((AppFeatures != null && AppFeatures.EnableUDP) ? "1" : "0") +
                " --enableClipboard=" + ((AppFeatures != null && AppFeatures.EnableClipboard) ? "1" : "0") +
                " --udpSwitchingDelay=3" +
                " --enableFileTransfer=" + (AppFeatures != null ? AppFeatures.EnableFileTransferMode : 0).ToString() +
                " --enableRemotePrint=" + ((AppFeatures != null && AppFeatures.EnableRemotePrint) ? "1" : "0") +
                " --hostIP=" + ((!string.IsNullOrWhiteSpace(HostIP)) ? QuoteArgument(HostIP) : "127.0.0.1"));

            // Optional values are appended only when non-blank, so the flag is absent rather than
            // empty.
            if (!string.IsNullOrWhiteSpace(TokenOwner))
            {
                command.Append(" --tokenOwner=" + QuoteArgument(TokenOwner));
            }
            if (!string.IsNullOrWhiteSpace(SessionKey))
            {
                // The session key goes through CredentialManager's encode and is appended without
                // QuoteArgument.
                command.Append(" --sessionKey=" + CredentialManager.Instance.encode(SessionKey));
            }
            if (!string.IsNullOrWhiteSpace(ConnectionId))
            {
                command.Append(" --connectionId=" + QuoteArgument(ConnectionId));
            }
            if (!string.IsNullOrWhiteSpace(RemoteVersion))
            {
                command.Append(" --remoteVersion=" + QuoteArgument(RemoteVersion));
            }
            if (!string.IsNullOrWhiteSpace(ViewerName))
            {
                command.Append(" --viewerName=" + QuoteArgument(ViewerName));
            }
            // The current process id is sent as the codec's parent id, falling back to 0 if it
            // cannot be read.
            command.Append(" --parentProcessId=" + GetParentProcessId());
            command.Append(" --hardwareStatus=" + HardwareStatus.ToString());

            // In viewer mode, --inactivityTimeout always comes from InactivityTimeout and
            // --enableAutoLogin comes from AppFeatures, whereas host mode takes auto-login from
            // AccessControlSettings.
            if (appMode == "viewer")//only for viewer
            {
                command.Append(" --enableChat=" + ((AppFeatures != null && AppFeatures.EnableChat) ? "1" : "0") +
                    " --enableWhiteboard=" + ((AppFeatures != null && AppFeatures.EnableWhiteboard) ? "1" : "0") +
                    " --enableRecording=" + ((AppFeatures != null && AppFeatures.EnableRecording) ? "1" : "0") +
                    " --enableBHS=" + ((AppFeatures != null && AppFeatures.EnableBHS) ? "1" : "0") +
                    " --enableTakeScreenshot=" + ((AppFeatures != null && AppFeatures.EnableTakeScreenshot) ? "1" : "0") +
                    " --enableBlockRemoteInput=" + ((AppFeatures != null && AppFeatures.EnableBlockInput) ? "1" : "0") +
                    " --enableRestart=" + ((AppFeatures != null && AppFeatures.EnableRestart) ? "1" : "0") +
                    " --inactivityTimeout=" + InactivityTimeout.ToString() +
                    " --enableAutoLogin=" + ((AppFeatures != null && AppFeatures.EnableWindowsAuthentication) ? "1" : "0") +
                    " --enableRemoteSound=" + ((AppFeatures != null && AppFeatures.EnableRemoteSound) ? "1" : "0") +
                    " --enableLockOnSessionEnd=" + ((AppFeatures != null && AppFeatures.LockOnSessionEnd) ? "1" : "0") +
                    " --enableAutoRecording=" + ((EnableRecording) ? "1" : "0") +
                    " --attendedAccess=" + ((IsAttendedAcess) ? "1" : "0"));

                if (AppFeatures != null && !string.IsNullOrWhiteSpace(AppFeatures.DeploymentId))
                {
                    command.Append(" --deploymentId=" + QuoteArgument(AppFeatures.DeploymentId));
                }

                if (AppFeatures != null && !string.IsNullOrWhiteSpace(AppFeatures.PolicyUniqueId))
                {
                    command.Append(" --policyId=" + QuoteArgument(AppFeatures.PolicyUniqueId));
                }

                // Appended even when HelpDeskConnectionId is null, which QuoteArgument turns into
                // an empty quoted pair.
                command.Append(" --helpDeskConnectionId=" + QuoteArgument(HelpDeskConnectionId));

                SetRecordingPath(command); //only for viewer
            }

            if (appMode == "host")//only for host
            {
                command.Append(" --hideWallpaper=0");
                // Auto-login for the host follows AccessControlSettings; a null settings object
                // gives 0.
                command.Append(" --enableAutoLogin=" + ((AccessControlSettings != null && AccessControlSettings.EnableWindowsAuthentication) ? "1" : "0"));
                command.Append(" --needPermission=0");
                command.Append(" --webLauncher=" + ((IsWebLauncher) ? "1" : "0"));
                command.Append(" --remoteUserName=" + QuoteArgument(RemoteUserName));
                setIdleTimeoutHost(command); //only for host
            }

            if (!string.IsNullOrWhiteSpace(EncryptKeySelectMode))
            {
                command.Append(" --encryptKeySelectMode=" + QuoteArgument(EncryptKeySelectMode.ToString()));
            }

            return command.ToString();
        }

        /// <summary>
        /// Quotes one value so the standard Windows command-line parser reads it back as a single
        /// argument. Backslashes stay literal unless they come before a quote or before the closing
        /// quote, where they are doubled. Null and empty both give a bare pair of quotes.
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            var quoted = new System.Text.StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A non-quote character flushes the held backslashes unchanged. Before a quote
                // they become 2n+1, so the input a\"b yields "a\\\"b": the held backslash is
                // doubled and a third escapes the quote.
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            // Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
            // becomes "C:\dir\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Adds the host idle timeout only when the feature is on and IdleTimeoutMinute parses to a
        /// positive integer. The original string is appended, not the parsed number. Values such as
        /// 0, -5 or abc add nothing.
        /// </summary>
        private void setIdleTimeoutHost(System.Text.StringBuilder command)
        {
            int idleTimeoutMinute;
            if (AppFeatures != null && AppFeatures.IdleTimeoutStatus && !string.IsNullOrWhiteSpace(AppFeatures.IdleTimeoutMinute) && int.TryParse(AppFeatures.IdleTimeoutMinute, out idleTimeoutMinute) && idleTimeoutMinute > 0)
            {
                command.Append(" --inactivityTimeout=" + AppFeatures.IdleTimeoutMinute);
            }
        }

        /// <summary>
        /// Returns this process's id as text, or 0 if reading it throws.
        /// </summary>
        private string GetParentProcessId()
        {
            string pid = "0";
            try
            {
                pid = Process.GetCurrentProcess().Id.ToString();
            }
            catch (Exception exp)
            {
                LogWriter.Error("Exception in getting the current process id: " + exp.Message);
            }
            return pid;
        }

        /// <summary>
        /// Adds --recordingPath only when a non-blank path exists or can be created. Creation and
        /// permission failures are swallowed and simply leave the flag out.
        /// </summary>
        private void SetRecordingPath(System.Text.StringBuilder command)
        {
            if (!string.IsNullOrWhiteSpace(SessionRecordingPath))
            {
                if (!Directory.Exists(SessionRecordingPath))
                {
                    try
                    {
                        Directory.CreateDirectory(SessionRecordingPath);
                        ViewerFileStorage.GrantFileAccessToAllUsers(SessionRecordingPath);
                    }
                    catch { }
                }

                if (Directory.Exists(SessionRecordingPath))
                {
                    int lastIndex = SessionRecordingPath.LastIndexOf(@"\");
                    // Strips a single trailing backslash and stores the result back into
                    // SessionRecordingPath: D:\rec\ becomes D:\rec, and a root D:\ becomes D:.
                    SessionRecordingPath = ((lastIndex > -1) && ((lastIndex == (SessionRecordingPath.Length - 1)))) ? SessionRecordingPath.Substring(0, lastIndex) : SessionRecordingPath;
                    command.Append(" --recordingPath=" + QuoteArgument(SessionRecordingPath));
                }
            }
        }
    }

    /// <summary>
    /// Tracks one launched process with its start parameters, timing and outcome; Id names the
    /// exit-code file that GetExitCodeFromRpcCodecAndDeleteExitFile reads.
    /// </summary>
    public class ProcessItem
    {
        public System.Diagnostics.Process Instance { get; set; }
        public int Id { get; set; }
        public RpcAppStartParam StartParam { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int? ExitCode { get; set; }
        public bool IsNormalExit { get; set; }
        public bool IsHost { get; set; }
        public int SessionStarted { get; set; }

        public ProcessItem()
        {
            ExitCode = null;
            Instance = null;
            Id = 0;
        }

        /// <summary>
        /// Builds log folder\DD-MM-YYYY\MachineId from the date part of StartTime, with zero-padded
        /// day and month. StartParam and its MachineId must be set, or this throws.
        /// </summary>
        public string GetRpcCodecLogFolderPath()
        {
            var date = StartTime.Date;
            var folderName = date.Day.ToString("D2") + "-" + date.Month.ToString("D2") + "-" + date.Year.ToString("D4");
            return Path.Combine(LogWriter.GetLogFolderPath(), folderName, StartParam.MachineId.ToString());
        }

        /// <summary>
        /// Reads exit_Id.log from that folder, parses it as an integer and deletes the file, so a
        /// second call finds nothing and returns false. The file is deleted even when its text does
        /// not parse, in which case the result is false and the code is 0.
        /// </summary>
        public bool GetExitCodeFromRpcCodecAndDeleteExitFile(out int exitCodeFromFile)
        {
            bool result = false;
            exitCodeFromFile = 0;
            try
            {
                var exitCodePath = Path.Combine(GetRpcCodecLogFolderPath(), "exit_" + Id.ToString() + ".log");
                if (File.Exists(exitCodePath))
                {
                    // result is set before the delete, so if File.Delete throws after a good
                    // parse, the method still returns true with the parsed code.
                    result = int.TryParse(File.ReadAllText(exitCodePath), out exitCodeFromFile);
                    File.Delete(exitCodePath);
                }
            }
            catch (Exception exp)
            {
                LogWriter.Error("Error occured in GetExitCodeFromRpcCodec:" + exp.Message);
            }

            return result;
        }
    }
}
