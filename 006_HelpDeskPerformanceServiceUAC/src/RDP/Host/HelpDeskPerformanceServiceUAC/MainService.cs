using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CalvaBex.Common;
using CalvaBex.WebSockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Model;
using ObriTo.Service;

namespace CalvaBex.Host
{
    // The performance host service as run by HelpDeskPerformanceServiceUAC (user mode, UAC): loads the host settings,
    // connects to the broker as this machine while the registration is valid and the host enabled (again when the
    // registration changes), answers the viewers' startHost (after the personal key or Windows credentials), startChatServer,
    // startFTUServer (unless a policy blocks file transfer), restartHost, closeFTUServer, codecHostExit, viewerPingResult and
    // userWebSettingChange, tells the viewer when its session's codec exits or switches session, reports the sessions' access
    // logs to the web API, and closes the socket, the pipe servers and the processes it started when it is stopped.
    public class MainService
    {
        private const string connectUrl = "{0}/proxy/remotehosts?username={1}&action=connect&conn_type=PH&gzip_output=yes&machine_id={2}&token={3}&p_version={4}&p_os_version={5}&helpdesk=yes";
        private const string HostMachineIdPrefix = "PH_";

        private readonly RpcAppConnect rpcAppConnect = new RpcAppConnect();
        private readonly RpcAppChatConnect rpcAppChatConnect = new RpcAppChatConnect();
        private readonly RpcAppFTUConnect rpcAppFTUConnect = new RpcAppFTUConnect();
        private readonly NamedPipe namedPipe = new NamedPipe();
        private readonly RemotePCSessionLog sessionLog = new RemotePCSessionLog();
        private readonly object brokerLock = new object();
        private WebSocketManager commManager;
        private CancellationTokenSource cancelSource;
        private RegistrationData connectionData;

        public void Start(string[] args)
        {
            RpcAppDef.IsUAC_Mode = true;
            LogWriter.Info("***** Starting performance service (UAC) v" + ApplicationUtils.GetProductVersion() + " " + string.Join(" ", args ?? new string[0]) + " *****");

            StorageFactory.DefaultStorage.LoadSettings();
            namedPipe.PipeNotify += OnPipeNotify;
            rpcAppConnect.OnProcessExit += OnCodecExit;
            sessionLog.StartEndApiCallNotify = OnAccessLogReport;
            sessionLog.DeleteOldAccessLog();
            sessionLog.StartAccessLogChecking();
            CalvaBexNotifier.Instance.RegistrationStatusUpdated += OnRegistrationStatusUpdated;
            CalvaBexNotifier.Instance.FeatureStatusUpdated += OnFeatureStatusUpdated;
            SettingsFileMonitor.Instance.Start();
            LogWriter.Info("Registration valid: " + SettingsFileMonitor.Instance.IsRegistrationValid + ", host enabled: " + StorageFactory.DefaultStorage.IsHostEnabled());
            ConnectToBroker();
        }

        public void StopService()
        {
            LogWriter.Info("***** Stopping performance service (UAC) *****");
            SettingsFileMonitor.Instance.Stop();
            CalvaBexNotifier.Instance.RegistrationStatusUpdated -= OnRegistrationStatusUpdated;
            CalvaBexNotifier.Instance.FeatureStatusUpdated -= OnFeatureStatusUpdated;
            CloseBroker();
            namedPipe.PipeNotify -= OnPipeNotify;
            foreach (Pipe pipe in namedPipe.Pipes.ToArray())
            {
                namedPipe.ClosePipeServer(pipe);
            }
            rpcAppConnect.CloseAllApps();
            rpcAppChatConnect.CloseAllApps();
            rpcAppFTUConnect.CloseAllApps();
            sessionLog.RegisterEvents(false);
        }

        public string GetMachineId()
        {
            return HostMachineIdPrefix + connectionData.MachineID;
        }

        private void OnRegistrationStatusUpdated()
        {
            LogWriter.Info("Registration status updated, valid: " + SettingsFileMonitor.Instance.IsRegistrationValid);
            if (!SettingsFileMonitor.Instance.IsRegistrationValid)
            {
                rpcAppConnect.CloseAllApps();
            }
            ConnectToBroker();
        }

        private void OnFeatureStatusUpdated()
        {
            RpcAppFeatures features = StorageFactory.DefaultStorage.GetFeatures();
            LogWriter.Info("Feature settings updated: " + (features != null ? features.ToString() : "none"));
        }

        private void OnPipeNotify(Pipe pipe)
        {
            if (pipe.CodecConnectionStatus == CodecConnectionStatus.AdminCredential)
            {
                rpcAppConnect.ProcessAdminCredentialsReceived(pipe.AdminCredentials);
                return;
            }
            if (pipe.CodecConnectionStatus == CodecConnectionStatus.SessionQualityStatistic)
            {
                sessionLog.ProcessSessionQualityStatistics(pipe, pipe.SessionQualityStatistics);
            }
            if (pipe.CodecConnectionStatus == CodecConnectionStatus.RDPSwitchSession)
            {
                try
                {
                    Reply(new ReceiveMessageModel { from_machine_id = pipe.FromMachineId, from_username = pipe.ToUserName }, "passSessionId", new Dictionary<string, string>() { {"sessionId", pipe.RDPSessionId} });
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Sending passSessionId failed - " + ex.Message);
                }
            }
            sessionLog.SaveAccessLogData(pipe, pipe.Name);
        }

        private void OnCodecExit(ProcessItem item)
        {
            EndSession(item.StartParam.MachineId);
            try
            {
                Reply(new ReceiveMessageModel { from_machine_id = item.StartParam.FromMachineId, from_username = item.StartParam.ToUserName }, "codecViewerExit", new Dictionary<string, string>());
            }
            catch (Exception ex)
            {
                LogWriter.Error("Sending codecViewerExit failed - " + ex.Message);
            }
        }

        // The session's end time goes into its access log and its pipe server is closed.
        private void EndSession(string machineId)
        {
            Pipe pipe = namedPipe.GetPipeItem(machineId);
            if (pipe != null)
            {
                pipe.EndTime = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                sessionLog.SaveAccessLogData(pipe, pipe.Name);
                namedPipe.ClosePipeServer(pipe);
            }
        }

        // Reports a saved session to the web API: its start (the log id it answers goes to the session's pipe), a changed
        // connection type, its end. The reported end removes the file, as do a session that never started, a refused token
        // and the third failed try.
        private void OnAccessLogReport(Pipe pipe, string fileName)
        {
            Pipe live = namedPipe.GetPipeItem(pipe.Name);
            bool start = string.IsNullOrWhiteSpace(pipe.LogSessionId);
            bool end = !start && !string.IsNullOrWhiteSpace(pipe.EndTime);
            if (start && string.IsNullOrWhiteSpace(pipe.StartTime))
            {
                sessionLog.DeleteAccessLogData(fileName);
                return;
            }
            if (pipe.ApiCallInProgress || !(start || end || sessionLog.IsConnectionTypeChanged(pipe)))
            {
                return;
            }

            sessionLog.MarkApiCallProgress(pipe, true);
            try
            {
                BaseResponse response;
                if (start)
                {
                    response = CommunicationManager.Instance.UpdateStartTimeAsync(new LogStartTimeInput { Token = connectionData.Token, MachineId = GetMachineId(),
                        HostName = pipe.HostName, ViewerName = live?.ViewerName, StartTime = pipe.StartTime }, CancellationToken.None).Result;
                    if (response.IsSuccess())
                    {
                        pipe.LogSessionId = (string)JObject.Parse(((SuccessResponse)response).Message)["log_session_id"];
                        namedPipe.SetLogSessionId(pipe, pipe.LogSessionId);
                    }
                }
                else if (end)
                {
                    response = CommunicationManager.Instance.UpdateEndTimeAsync(new LogEndTimeInput { LogSesionID = pipe.LogSessionId, EndTime = pipe.EndTime, Latency = pipe.Latency }, CancellationToken.None).Result;
                    if (response.IsSuccess())
                    {
                        sessionLog.DeleteAccessLogData(fileName);
                        return;
                    }
                }
                else
                {
                    response = CommunicationManager.Instance.UpdateConnectionTypeAsync(new LogConnectionTypeInput { SessionLogId = pipe.LogSessionId, Token = connectionData.Token, ConnectionType = pipe.ConnectionType }, CancellationToken.None).Result;
                    if (response.IsSuccess())
                    {
                        pipe.CanProceedWithConnectionTypeApi = false;
                        if (live != null)
                        {
                            live.CanProceedWithConnectionTypeApi = false;
                        }
                    }
                }

                if (!response.IsSuccess())
                {
                    LogWriter.Error("Session log report failed for " + fileName + ": " + response);
                    pipe.RetryCount++;
                    if (sessionLog.ProcessDeleteLog(response.Code, pipe.RetryCount, fileName, 1) || sessionLog.ProcessDeleteLog(response.Code, pipe.RetryCount, fileName, 2))
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Reporting the session log failed - " + ex.Message);
            }
            sessionLog.MarkApiCallProgress(pipe, false);
        }

        #region Broker

        // Connects (again) as this machine when the stored registration is valid and the host enabled.
        private void ConnectToBroker()
        {
            lock (brokerLock)
            {
                CloseBroker();
                RegistrationData regData;
                if (!SettingsFileMonitor.Instance.IsRegistrationValid || !StorageFactory.DefaultStorage.IsHostEnabled()
                    || !StorageFactory.DefaultStorage.GetRegistrationDataHost(out regData))
                {
                    return;
                }

                connectionData = regData;
                string brokerServer = (Environment.GetEnvironmentVariable("HELPDESK_BROKER_SCHEME") == "http" ? "ws" : "wss") + "://" + regData.BrokerServer;
                string connectionUrl = string.Format(connectUrl, brokerServer, regData.GetTokenOwner(), GetMachineId(), regData.Token,
                    ApplicationUtils.GetProductVersion(), HttpUtility.UrlEncode(SystemUtils.GetOSVersion()));
                cancelSource = new CancellationTokenSource();
                commManager = new WebSocketManager();
                commManager.SetCancelSource(cancelSource);
                WebSocketManager manager = commManager;
                CancellationToken token = cancelSource.Token;
                Task.Run(() => Listen(manager, connectionUrl, token));
            }
        }

        private void CloseBroker()
        {
            lock (brokerLock)
            {
                if (commManager != null)
                {
                    cancelSource.Cancel();
                    commManager.CloseAsync().Wait();
                    commManager = null;
                }
            }
        }

        // Receives until the service stops or the registration changes; a lost connection is made again after 5 seconds.
        private async Task Listen(WebSocketManager manager, string connectionUrl, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (await manager.ConnectAsync(connectionUrl))
                    {
                        LogWriter.Info("Connected to the broker as " + GetMachineId());
                        while (true)
                        {
                            HandleMessage(await manager.Receive());
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Broker connection: " + ex.Message);
                }
                token.WaitHandle.WaitOne(5000);
            }
            await manager.CloseAsync();
        }

        private void HandleMessage(string response)
        {
            try
            {
                var message = JsonConvert.DeserializeObject<ReceiveMessageModel>(response);
                if (message == null || !message.isValid())
                {
                    return;
                }

                string command = message.getCommand();
                LogWriter.Info(command + " command received from machine id: " + message.from_machine_id);
                Dictionary<string, string> msgParams = message.getParams();
                switch (command)
                {
                    case "startHost":
                        StartHost(message, msgParams);
                        break;
                    case "startChatServer":
                        StartChatServer(message, msgParams);
                        break;
                    case "startFTUServer":
                        StartFTUServer(message, msgParams);
                        break;
                    case "restartHost":
                        rpcAppConnect.restartHost(ReceiveMessageModel.GetStringParam(msgParams, "restartMode", "0"), Process.GetCurrentProcess().SessionId);
                        break;
                    case "closeFTUServer":
                        rpcAppFTUConnect.CloseFTUServer(ReceiveMessageModel.GetStringParam(msgParams, "machineId"));
                        break;
                    case "codecHostExit":
                        rpcAppConnect.TermintaeRpcAppProcess(ReceiveMessageModel.GetStringParam(msgParams, "machineId"));
                        EndSession(ReceiveMessageModel.GetStringParam(msgParams, "machineId"));
                        break;
                    case "viewerPingResult":
                        namedPipe.SetViewerPingResult(ReceiveMessageModel.GetStringParam(msgParams, "viewerPingValue"), message.from_machine_id);
                        break;
                    case "userWebSettingChange":
                        namedPipe.SetRemotePrintStatus(ReceiveMessageModel.GetStringParam(msgParams, "enableRemotePrint") == "1", message.from_machine_id);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Handling broker message failed - " + ex.Message);
            }
        }

        // Answers the viewer that sent the message, through the broker.
        private void Reply(ReceiveMessageModel to, string command, Dictionary<string, string> msgParams)
        {
            SendMessageModel msg = new SendMessageModel()
            {
                message_type = "MESSAGE_TO",
                message_details = new MessageDetails(),
                to_machine_id = to.from_machine_id,
                to_username = to.getReplyToUserName()
            };
            msg.message_details.Set(command, msgParams);
            LogWriter.Info("Sending " + command + " to machine id: " + to.from_machine_id);
            commManager.Send(JsonConvert.SerializeObject(msg)).Wait();
        }

        #endregion

        #region Viewer commands

        // The relay the codec, chat and file-transfer servers meet the viewer on: the preferred one, else the nearest.
        private ProxyServerModel GetRelayServer()
        {
            ProxyServers servers = StorageFactory.DefaultStorage.NearestServers();
            if (servers == null || servers.Count == 0)
            {
                LogWriter.Error("No relay server in the proxy settings");
                return null;
            }
            servers.Sort();
            string preferred = StorageFactory.DefaultStorage.PrefferedRelayServer();
            return servers.Find(s => !string.IsNullOrWhiteSpace(preferred) && (s.Name == preferred || s.Domain == preferred)) ?? servers[0];
        }

        // When the host's settings ask for a personal key (enabled, with a key stored) or Windows authentication, the viewer's key
        // or Windows user and password, encrypted as the viewer sends them, must pass one of them; otherwise the viewer is told to
        // ask its user for them.
        private bool IsAuthenticated(ReceiveMessageModel message, Dictionary<string, string> msgParams)
        {
            HostAccessControlSettings access = StorageFactory.DefaultStorage.GetAccessControlSettings();
            string personalKey = ReceiveMessageModel.GetStringParam(msgParams, "personalKey");
            string userNameWin = ReceiveMessageModel.GetStringParam(msgParams, "userNameWin");
            string password = ReceiveMessageModel.GetStringParam(msgParams, "password");
            bool personalKeyAuth = access != null && access.EnablePersonalKeyAuthentication && !string.IsNullOrWhiteSpace(access.PersonalKey);
            bool windowsAuth = access != null && access.EnableWindowsAuthentication;
            if ((!personalKeyAuth && !windowsAuth)
                || (personalKeyAuth && !string.IsNullOrWhiteSpace(personalKey) && CredentialManager.Instance.decrypt(personalKey) == access.PersonalKey)
                || (windowsAuth && !string.IsNullOrWhiteSpace(userNameWin) && !string.IsNullOrWhiteSpace(password)
                    && SystemUtils.AuthenticateWindowsCredentials(CredentialManager.Instance.decrypt(userNameWin), CredentialManager.Instance.decrypt(password))))
            {
                return true;
            }

            LogWriter.Warning("Authentication failed for machine id: " + message.from_machine_id);
            Reply(message, "authenticateHostResponse", new Dictionary<string, string>()
            {
                {"isAuthenticated", false.ToString()},
                {"authenticatedType", string.IsNullOrWhiteSpace(userNameWin) ? "personalKey" : "windows"},
                {"enablePersonalKeyAuth", personalKeyAuth.ToString()},
                {"enableWindowsAuth", windowsAuth.ToString()},
                {"fileTransferAuth", ReceiveMessageModel.GetStringParam(msgParams, "fileTransferAuth", false.ToString())}
            });
            return false;
        }

        private void StartHost(ReceiveMessageModel message, Dictionary<string, string> msgParams)
        {
            if (!IsAuthenticated(message, msgParams))
            {
                return;
            }

            ProxyServerModel relay = GetRelayServer();
            if (relay == null)
            {
                Reply(message, "hostNotReady", new Dictionary<string, string>());
                return;
            }

            RpcAppFeatures features = StorageFactory.DefaultStorage.GetFeatures() ?? new RpcAppFeatures();
            string sessionKey = ReceiveMessageModel.GetStringParam(msgParams, "sessionKey");
            RpcAppStartParam param = new RpcAppStartParam
            {
                ReferenceID = message.from_machine_id,
                Url = relay.Domain,
                UseSSL = relay.UseSSL,
                MachineId = ReceiveMessageModel.GetStringParam(msgParams, "machineId"),
                ConnectionId = ReceiveMessageModel.GetStringParam(msgParams, "connectionId"),
                MachineDescription = ReceiveMessageModel.GetStringParam(msgParams, "hostName"),
                HostName = ReceiveMessageModel.GetStringParam(msgParams, "hostName"),
                RemoteVersion = ReceiveMessageModel.GetStringParam(msgParams, "viewerVersion"),
                RemoteOS = ReceiveMessageModel.GetStringParam(msgParams, "remoteOS"),
                UserName = ReceiveMessageModel.GetStringParam(msgParams, "userName"),
                ViewerName = ReceiveMessageModel.GetStringParam(msgParams, "viewerName"),
                ViewerIP = ReceiveMessageModel.GetStringParam(msgParams, "viewerIp"),
                BrowserId = ReceiveMessageModel.GetStringParam(msgParams, "browserId"),
                ViewerEmailId = ReceiveMessageModel.GetStringParam(msgParams, "registeredEmailId"),
                RemoteUserName = ReceiveMessageModel.GetStringParam(msgParams, "registeredEmailId", message.from_username),
                SessionKey = sessionKey,
                TokenOwner = connectionData.GetTokenOwner(),
                Token = connectionData.Token,
                UdpSwitchingDelay = StorageFactory.DefaultStorage.GetUDPSwitchingDelay(),
                ProxyServerDomain = relay.Domain,
                ProxyServerLatency = relay.ResponseTime.ToString(),
                FromMachineId = message.from_machine_id,
                ToUserName = message.getReplyToUserName(),
                AppFeatures = features,
                AccessControlSettings = StorageFactory.DefaultStorage.GetAccessControlSettings()
            };

            namedPipe.StartPipeServer(param);
            if (!rpcAppConnect.startHostApp(param))
            {
                LogWriter.Error("The host codec did not start for machine id: " + param.MachineId);
            }

            Dictionary<string, string> answer = new Dictionary<string, string>()
            {
                {"serverUrl", relay.Domain},
                {"useSSL", relay.UseSSL.ToString()},
                {"serverLatency", relay.ResponseTime.ToString()},
                {"connectionId", param.ConnectionId},
                {"hostVersion", ApplicationUtils.GetProductVersion()},
                {"enableUDP", features.EnableUDP.ToString()},
                {"enableChat", features.EnableChat.ToString()},
                {"enableTakeScreenshot", features.EnableTakeScreenshot.ToString()},
                {"enableWhiteboard", features.EnableWhiteboard.ToString()},
                {"enableClipboard", features.EnableClipboard.ToString()},
                {"enableBlockInput", features.EnableBlockInput.ToString()},
                {"enableRemoteSound", features.EnableRemoteSound.ToString()},
                {"enableBHS", features.EnableBHS.ToString()},
                {"lockOnSessionEnd", features.LockOnSessionEnd.ToString()},
                {"enableFT", features.EnableFileTransfer.ToString()},
                {"enableRestart", features.EnableRestart.ToString()},
                {"enableRecording", features.EnableRecording.ToString()},
                {"enableRemotePrint", features.EnableRemotePrint.ToString()},
                {"deploymentId", features.DeploymentId},
                {"policyUniqueId", features.PolicyUniqueId}
            };
            if (!string.IsNullOrWhiteSpace(sessionKey))
            {
                answer.Add("sessionKey", CredentialManager.Instance.encrypt(sessionKey));
            }
            Reply(message, "startViewer", answer);
        }

        private RpcAppChatFTUStartParam GetChatFTUStartParam(ReceiveMessageModel message, Dictionary<string, string> msgParams, ProxyServerModel relay, string suffix)
        {
            string machineId = ReceiveMessageModel.GetStringParam(msgParams, "machineId");
            return new RpcAppChatFTUStartParam
            {
                ReferenceID = machineId,
                MachineId = machineId + suffix,
                Server = relay.Domain,
                Token = connectionData.Token,
                TokenOwner = connectionData.GetTokenOwner(),
                ConnectionId = ReceiveMessageModel.GetStringParam(msgParams, "connectionId"),
                UserName = message.from_username,
                RemoteVersion = ReceiveMessageModel.GetStringParam(msgParams, "viewerVersion"),
                RemoteOS = ReceiveMessageModel.GetStringParam(msgParams, "remoteOS"),
                ViewerName = ReceiveMessageModel.GetStringParam(msgParams, "viewerName")
            };
        }

        // What the viewer's chat or file-transfer client needs to meet the server on the relay.
        private Dictionary<string, string> GetChatFTUAnswer(RpcAppChatFTUStartParam param)
        {
            return new Dictionary<string, string>()
            {
                {"serverUrl", param.Server},
                {"machineId", param.ReferenceID},
                {"connectionId", param.ConnectionId},
                {"hostVersion", ApplicationUtils.GetProductVersion()}
            };
        }

        private void StartChatServer(ReceiveMessageModel message, Dictionary<string, string> msgParams)
        {
            ProxyServerModel relay = GetRelayServer();
            if (relay == null)
            {
                Reply(message, "hostNotReadyChat", new Dictionary<string, string>());
                return;
            }

            RpcAppChatFTUStartParam param = GetChatFTUStartParam(message, msgParams, relay, "_Chat");
            rpcAppChatConnect.SetCurrentSessionId(Process.GetCurrentProcess().SessionId);
            rpcAppChatConnect.startChatAppServer(param);
            Reply(message, "startChatClient", GetChatFTUAnswer(param));
        }

        private void StartFTUServer(ReceiveMessageModel message, Dictionary<string, string> msgParams)
        {
            if (!IsAuthenticated(message, msgParams))
            {
                return;
            }

            RpcAppFeatures features = StorageFactory.DefaultStorage.GetFeatures() ?? new RpcAppFeatures();
            if (SystemUtils.PolicyPackageBlockFTU(features.PolicyUniqueId, ReceiveMessageModel.GetStringParam(msgParams, "enableFT") == "1", features.EnableFileTransfer))
            {
                Reply(message, "ftuPolicyResponse", new Dictionary<string, string>());
                return;
            }

            ProxyServerModel relay = GetRelayServer();
            if (relay == null)
            {
                Reply(message, "hostNotReadyFileTransfer", new Dictionary<string, string>());
                return;
            }

            RpcAppChatFTUStartParam param = GetChatFTUStartParam(message, msgParams, relay, "_download");
            rpcAppFTUConnect.SetCurrentSessionId(Process.GetCurrentProcess().SessionId);
            if (!rpcAppFTUConnect.startFTUAppServer(param))
            {
                LogWriter.Error("The file-transfer server did not start for machine id: " + param.MachineId);
            }
            Reply(message, "startFTUClient", GetChatFTUAnswer(param));
        }

        #endregion
    }
}
