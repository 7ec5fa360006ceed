/*
 * Keeps a single WebSocket session to a broker server and uses it to send JSON commands to host
 * machines and to turn incoming messages into events. ConnectionData must be set first, because
 * the connect methods, GetMachineId and most senders read it directly. Connect or ConnectOnly
 * closes any old socket, builds the URL from connectUrl and opens the socket. Listen then calls
 * ReceiveOnce repeatedly, and ParseMessage matches each message against several message models and
 * raises the matching event. isConnected gates every send, and bInvalidToken records a rejected
 * token for IsInvalidToken. QuitConnection cancels the shared cancellation source, and
 * RestartService replaces it.
 */
using CalvaBex.Common;
using CalvaBex.WebSockets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace IxvaVan.Common
{
    public class ViewerService
    {
        /// <summary>
        /// Both connect methods, GetMachineId and the send methods read this without a null check,
        /// so assign it before calling any of them.
        /// </summary>
        public RegistrationData ConnectionData { get; set; }

        /// <summary>
        /// Placeholders in order: {0} broker server, {1} token owner, {2} GetMachineId(), {3}
        /// token, {4} product version, {5} OS version. Only the OS version is URL-encoded; every
        /// other value is inserted exactly as given.
        /// </summary>
        private const string connectUrl = "{0}/proxy/remotehosts?username={1}&action=connect&conn_type=PV&gzip_output=yes&machine_id={2}&token={3}&p_version={4}&p_os_version={5}&helpdesk=yes&incremental_update=yes";
        /// <summary>
        /// The one socket wrapper for all sends and receives; the constructor subscribes to its two
        /// close events and hands it the cancellation source.
        /// </summary>
        private WebSocketManager commManager = new WebSocketManager();
        /// <summary>
        /// Set only from a connect result. It is cleared by Close, by either close handler, by a
        /// 406 error, by a password reset message and by a failed ConnectOnly. Every send method
        /// checks it and silently sends nothing when it is false.
        /// </summary>
        private bool isConnected = false;
        public bool Connected { get { return isConnected; } }
        public event Action<ReceiveMessageModel> OnHostStarted;
        public event Action<string> OnHostNotReady;
        public event Action<string> OnBrokerNotReady;
        public event Action<string> OnCodecViewerExitReceived;
        public event Action<ReceiveMessageModel> OnRequestPermissionReceived;
        public event Action<HostMachineModel> OnHostModelChanged;
        public event Action<HostMachineModel> OnIncrementalHostModelChanged;
        public event Action OnWebSocketClosed;
        public event Action<ReceiveMessageModel> OnStartChatClient;
        public event Action<ReceiveMessageModel> OnStartFTUClient;
        public event Action<ReceiveMessageModel> OnGetHostFeatures;
        /// <summary>
        /// Set by a 406 error whose desc is in NoRetryErrorList, or by a password reset message.
        /// Only a successful ConnectOnly clears it; Connect leaves it unchanged.
        /// </summary>
        private bool bInvalidToken = false;
        public event Action OnInvalidToken;
        public event Action<UserComputerSettingModel> OnUserComputerSettingModelChanged;
        public event Action<ReceiveMessageModel> OnAuthenticateHostResponse;
        public event Action<ReceiveMessageModel> OnReceiveHostSessionId;
        public event Action<ReceiveMessageModel> OnFTULogOffResponse;
        public event Action<string> OnInvalidTokenResponse;
        public event Action<ReceiveMessageModel> OnHostNotReadyFTU;
        public event Action<ReceiveMessageModel> OnHostNotReadyChat;
        public event Action<ReceiveMessageModel> OnFTUPolicyResponse;
        /// <summary>
        /// Shared with commManager. QuitConnection cancels it, RestartService replaces it in both
        /// places, and GetCancellationToken hands out its current token.
        /// </summary>
        private CancellationTokenSource cancelSource;
        public event Action OnError;
        public event Action OnConnected;
        /// <summary>
        /// Static, so every instance shares it. It forms the first part of GetMachineId, for
        /// example "PV_" in "PV_M9_3".
        /// </summary>
        public static string ViewerMachineIdPrefix { get; set; } = "PV_";

        /// <summary>
        /// Matched against error.desc with exact, case-sensitive string equality. A 406 error with
        /// any other description still drops the connection and raises OnInvalidToken, but leaves
        /// bInvalidToken false.
        /// </summary>
        List<string> NoRetryErrorList = new List<string>() { "parameter 'token' too long", "invalid token", "required param 'token' not passed", "parameter 'proxy_topic' too short", "proxy topic mismatch" };

        /// <summary>
        /// The cancellation source is created and given to commManager before any connect, so
        /// QuitConnection takes effect from the first connection on.
        /// </summary>
        public ViewerService()
        {
            cancelSource = new CancellationTokenSource();
            commManager.OnClosed += CommManager_OnClosed;
            commManager.OnWebSocketClosed += CommManager_OnWebSocketClosed;
            commManager.SetCancelSource(cancelSource);
        }
        /// <summary>
        /// Only clears the flag; it raises no event of its own.
        /// </summary>
        private void CommManager_OnClosed()
        {
            LogWriter.Debug("CommManager_OnClosed");
            isConnected = false;
        }
        /// <summary>
        /// The flag is cleared only inside the subscriber check. With no subscriber to
        /// OnWebSocketClosed, isConnected keeps its previous value.
        /// </summary>
        private void CommManager_OnWebSocketClosed()
        {
            LogWriter.Debug("CommManager_OnWebSocketClosed");

            if (OnWebSocketClosed != null)
            {
                isConnected = false;
                OnWebSocketClosed();
            }
        }

        /// <summary>
        /// Opens the socket without reading any message; the caller starts Listen afterwards. Any
        /// exception, including one from building the URL, is caught. It then raises OnError and
        /// the method returns false, so callers only ever see the boolean.
        /// </summary>
        public async Task<bool> ConnectOnly()
        {
            try
            {
                // Closing first means a reconnect replaces the earlier socket. Close catches its
                // own exceptions, so a failed close does not stop the new attempt.
                await Close();

                var connectionUrl = string.Format(connectUrl, ConnectionData.BrokerServer, 
                    ConnectionData.GetTokenOwner(), this.GetMachineId(), ConnectionData.Token, 
                    ApplicationUtils.GetProductVersion(), HttpUtility.UrlEncode(SystemUtils.GetOSVersion()));
                var status = await commManager.ConnectAsync(connectionUrl);

                isConnected = status;

                if (isConnected)
                {
                    OnConnected?.Invoke();
                    // OnConnected subscribers run before this line, so IsInvalidToken called
                    // inside one of them still reports the old value.
                    bInvalidToken = false;
                }

            }
            catch (Exception ex)
            {
                if (OnError != null)
                {
                    OnError();
                }

                isConnected = false;
                LogWriter.Error("Error occured in Websocket Connection: " + ex.Message);
            }

            return isConnected;
        }

        /// <summary>
        /// Differs from ConnectOnly in three ways: exceptions are not caught, OnConnected is not
        /// raised, and bInvalidToken is not cleared. After connecting it reads one message at once.
        /// The result is isConnected after that read. For example, if the first message is a 406
        /// error, ParseMessage clears the flag and Connect returns false even though the socket
        /// opened.
        /// </summary>
        public async Task<bool> Connect()
        {
            await Close();

            var connectionUrl = string.Format(connectUrl, ConnectionData.BrokerServer,
                    ConnectionData.GetTokenOwner(), this.GetMachineId(), ConnectionData.Token, 
                    ApplicationUtils.GetProductVersion(), HttpUtility.UrlEncode(SystemUtils.GetOSVersion()));
            var status = await commManager.ConnectAsync(connectionUrl);
            isConnected = status;
            if (isConnected)
            {
                await ReceiveOnce();
            }

            return isConnected;
        }


        /// <summary>
        /// Returns false only when CloseAsync throws; in that case isConnected keeps whatever value
        /// it had.
        /// </summary>
        public async Task<bool> Close()
        {
            bool status = true;
            try
            {
                await commManager.CloseAsync();
                isConnected = false;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error occured in Close Connection - " + ex.Message);
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Reads the stored registration data fresh on every call, not ConnectionData. When the
        /// target host user differs from the stored user name, the stored email and user name are
        /// added as viewer fields. When they are equal, those fields stay unset.
        /// </summary>
        private void AppendLoginUserData(SendMessageModel msgData, string hostUserName)
        {
            RegistrationData regData = new RegistrationData();
            ViewerStorageFactory.DefaultStorage.GetRegistrationData(ref regData);

            if (hostUserName != regData.UserName)
            {
                msgData.message_details.viewer_username = regData.EmailAddress;
                msgData.message_details.viewer_topicid = regData.UserName;
            }
        }

        /// <summary>
        /// Builds and sends a "startHost" command to one host; nothing is sent and no error is
        /// raised when not connected. viewerIp, hostName and viewerName are added even when null.
        /// The Add-if helper drops the other optional values when they are blank. fileTransferAuth
        /// is always present, because bool.ToString() gives "True" or "False".
        /// </summary>
        public async Task Launch(string hostMachineID, string hostUserName, string isAuthNeeded, string personalKey,
            string winuserName, string winPassword, bool isFTU, string sessionKey, string connectionId, string viewerIp, string hostName,
            string fileTransferenabled, string remoteprintenabled, string viewerName)
        {
            if (isConnected)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                // Composite id is host id, "_", then GetMachineId(); for host "H1", MachineID "M9"
                // and Global.ConnectionId 3 it is "H1_PV_M9_3". Dictionary.Add throws on a
                // repeated key, so each key may appear only once in this method.
                param.Add("machineId", hostMachineID + "_" + GetMachineId());
                param.Add("userName", ConnectionData.UserName);
                param.Add("viewerVersion", ApplicationUtils.GetProductVersion());
                param.Add("remoteOS", "0");
                param.Add("viewerIp", viewerIp);
                param.Add("hostName", hostName);
                param.Add("viewerName", viewerName);
                AddifNotNullOrWhiteSpace(param, "registeredEmailId", ConnectionData.EmailAddress);
                AddifNotNullOrWhiteSpace(param, "fileTransferAuth", isFTU.ToString());
                AddifNotNullOrWhiteSpace(param, "enableAuth", isAuthNeeded);
                AddifNotNullOrWhiteSpace(param, "personalKey", personalKey);
                AddifNotNullOrWhiteSpace(param, "userNameWin", winuserName);
                AddifNotNullOrWhiteSpace(param, "password", winPassword);
                AddifNotNullOrWhiteSpace(param, "sessionKey", sessionKey);
                AddifNotNullOrWhiteSpace(param, "connectionId", connectionId);
                AddifNotNullOrWhiteSpace(param, "enableFT", fileTransferenabled);
                AddifNotNullOrWhiteSpace(param, "enableRemotePrint", remoteprintenabled);
                AddifNotNullOrWhiteSpace(param, "browserId", ConnectionData.BrowserID);

                SendMessageModel msg = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };


                msg.message_details.Set("startHost", param);
                AppendLoginUserData(msg, hostUserName);
                string message = JsonConvert.SerializeObject(msg);
                LogWriter.Info("Sending launch command to machine id: " + hostMachineID);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// Tries the message shapes in a fixed order: error, full host details, incremental host
        /// details, user computer settings, password reset, then a generic command. The first model
        /// whose isValid() passes handles the message, so reordering the checks changes which
        /// handler a payload reaches. A false return tells ReceiveOnce to stop listening. Only a
        /// 406 error or a password reset returns false. Blank input, unknown shapes and exceptions,
        /// which are logged, all return true.
        /// </summary>
        private bool ParseMessage(string response)
        {
            if (string.IsNullOrWhiteSpace(response)) return true;

            try
            {
                var error = JsonConvert.DeserializeObject<ErrorMessageModel>(response);
                // Any valid error message stops here. One with a code other than "406", or one
                // that isError() rejects, returns true and raises no event.
                if (error != null && error.isValid())
                {
                    var errorCode = error.error_code;
                    if (error.isError() && errorCode == "406")
                    {
                        LogWriter.Error("Got error message: " + response);
                        isConnected = false;

                        if (NoRetryErrorList.Contains(error.desc))
                        {
                            bInvalidToken = true;
                        }

                        if (OnInvalidToken != null)
                        {
                            OnInvalidToken();
                        }
                        return false;
                    }
                    return true;
                }

                // Full host details are checked before incremental ones, so a payload valid as
                // both is handled as full details.
                if (handleHostModelChange(response))
                {
                    return true;
                }

                if (handleIncrementalHostModelChange(response))
                {
                    return true;
                }


                if (handleUserComputerSettingChange(response))
                {
                    return true;
                }

                // Unlike the handlers above, a match here ends listening: the handler returns true
                // and ParseMessage turns that into false.
                if(handlePasswordReset(response))
                {
                    return false;
                }

                var resModel =
                    (ReceiveMessageModel)JsonConvert.DeserializeObject(response, typeof(ReceiveMessageModel));

                if (resModel != null && resModel.isValid())
                {

                    var command = resModel.getCommand();

                    // Commands not listed in the switch are only logged. A valid model with an
                    // empty command is dropped silently, and both cases return true.
                    if (!string.IsNullOrEmpty(command))
                    {
                        LogWriter.Info(command + " command received from machine id: " + resModel.from_machine_id + " Message: " + response);

                        switch (command)
                        {
                            // Commands wrapped in Task.Run have their handlers run on the thread
                            // pool, so the receive loop goes on at once. Cases that call the event
                            // directly run on the receiving path, so a slow subscriber holds up
                            // the next ReceiveOnce.
                            case "startViewer":
                                System.Threading.Tasks.Task.Run(() => { OnHostStarted(resModel); });
                                break;

                            case "hostNotReady":
                                OnHostNotReady(resModel.from_machine_id);
                                break;

                            case "startChatClient":
                                System.Threading.Tasks.Task.Run(() => { OnStartChatClient(resModel); });
                                break;

                            case "startFTUClient":
                                System.Threading.Tasks.Task.Run(() => { OnStartFTUClient(resModel); });
                                break;

                            case "hostFeatures":
                                OnGetHostFeatures(resModel);
                                break;

                            case "authenticateHostResponse":
                                System.Threading.Tasks.Task.Run(() => { OnAuthenticateHostResponse(resModel); });
                                break;
                            case "brokerNotReady":
                                OnBrokerNotReady(resModel.from_machine_id);
                                break;

                            case "codecViewerExit":
                                OnCodecViewerExitReceived(resModel.from_machine_id);
                                break;
                            case "requestPermissionNeeded":
                                OnRequestPermissionReceived(resModel);
                                break;

                            case "passSessionId": System.Threading.Tasks.Task.Run(() => { OnReceiveHostSessionId(resModel); });
                                break;

                            case "ftuLogOffResponse": System.Threading.Tasks.Task.Run(() => { OnFTULogOffResponse(resModel); });
                                break;

                            case "invalidToken": System.Threading.Tasks.Task.Run(() => { OnInvalidTokenResponse(resModel.from_machine_id); });
                                break;

                            case "hostNotReadyFileTransfer": System.Threading.Tasks.Task.Run(() => { OnHostNotReadyFTU(resModel); });
                                break;
                            case "hostNotReadyChat": System.Threading.Tasks.Task.Run(() => { OnHostNotReadyChat(resModel); });
                                break;
                            case "ftuPolicyResponse": System.Threading.Tasks.Task.Run(() => { OnFTUPolicyResponse(resModel); });
                                break;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Parsing Message Failed - " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Returns true whenever the payload is a valid HostMachineModel, even with no subscriber.
        /// The message is consumed either way and never reaches the later checks.
        /// </summary>
        private bool handleHostModelChange(string response)
        {
            HostMachineModel hostMachineDetails = JsonConvert.DeserializeObject<HostMachineModel>(response);
            if (hostMachineDetails != null && hostMachineDetails.isValid())
            {
                if (OnHostModelChanged != null)
                {
                    LogWriter.Info("Got host_details update");
                    OnHostModelChanged(hostMachineDetails);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as the host details handler: a valid payload is consumed whether or not
        /// anyone subscribes.
        /// </summary>
        private bool handleUserComputerSettingChange(string response)
        {
            UserComputerSettingModel userComputerSettingModel = JsonConvert.DeserializeObject<UserComputerSettingModel>(response);
            if (userComputerSettingModel != null && userComputerSettingModel.isValid())
            {
                if (OnUserComputerSettingModelChanged != null)
                {
                    LogWriter.Info("Got update_user_computer_settings update");
                    OnUserComputerSettingModelChanged(userComputerSettingModel);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// The incremental model is raised through an event typed HostMachineModel. It is logged at
        /// debug level, while full updates are logged at info level.
        /// </summary>
        private bool handleIncrementalHostModelChange(string response)
        {
            IncrementalHostMachineModel incrementalHostMachineDetails = JsonConvert.DeserializeObject<IncrementalHostMachineModel>(response);
            if (incrementalHostMachineDetails != null && incrementalHostMachineDetails.isValid())
            {
                if (OnIncrementalHostModelChanged != null)
                {
                    LogWriter.Debug("Got incremental_host_details update");
                    OnIncrementalHostModelChanged(incrementalHostMachineDetails);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Always sets bInvalidToken. The 406 path sets it only for descriptions in
        /// NoRetryErrorList.
        /// </summary>
        private bool handlePasswordReset(string response)
        {
            PasswordMessageModel passwordModel = JsonConvert.DeserializeObject<PasswordMessageModel>(response);
            if (passwordModel != null && passwordModel.isValid())
            {
                LogWriter.Error("Got password reset message: " + response);
                isConnected = false;
                bInvalidToken = true;

                if (OnInvalidToken != null)
                {
                    OnInvalidToken();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Waits for one message and parses it. There are two ways to get false. If ParseMessage
        /// returns false, the method returns at once, with no OnError, no pause and no Close. If
        /// the receive throws, OnError is raised, the thread pauses, and the socket is closed. A
        /// blank message counts as success.
        /// </summary>
        public async Task<bool> ReceiveOnce()
        {
            bool bStatus = true;
            try
            {
                string result = await commManager.Receive();
                LogWriter.Debug("Viewer received a message: " + result);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    // This early return skips the error block below, so a rejected token does not
                    // also raise OnError.
                    if (!ParseMessage(result))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error on ReceiveOnce: " + ex.Message);
                bStatus = false;
            }

            if (!bStatus)
            {
                if (OnError != null)
                {
                    OnError();
                }

                // Blocks the current thread for one second instead of awaiting, then closes the
                // socket.
                Thread.Sleep(1000);
                await Close();
            }


            return bStatus;
        }

        /// <summary>
        /// Handles one message per pass and awaits it before calling itself again, so messages are
        /// processed one at a time in arrival order. It stops when ReceiveOnce returns false, or
        /// when isConnected has become false before the next pass.
        /// </summary>
        public async Task Listen()
        {
            if (isConnected)
            {
                LogWriter.Debug("Websocket listening from viewer....");

                bool bStatus = await ReceiveOnce();
                if (!bStatus)
                {
                    return;
                }
                await Listen();
            }
        }

        /// <summary>
        /// The source stays cancelled until RestartService installs a new one.
        /// </summary>
        public void QuitConnection()
        {
            cancelSource.Cancel();
        }

        /// <summary>
        /// Tokens already taken from GetCancellationToken stay tied to the old, possibly cancelled,
        /// source.
        /// </summary>
        public void RestartService()
        {
            LogWriter.Debug("RestartService");
            cancelSource = new CancellationTokenSource();
            commManager.SetCancelSource(cancelSource);
        }

        public void NetworkAvailabilityChanged()
        {
        }


        /// <summary>
        /// Sends "startChatServer" with a fixed set of five fields and no optional ones; nothing is
        /// sent when not connected.
        /// </summary>
        public async Task SendStartChat(string hostMachineID, string hostUserName, string connectionId, string viewerName)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"machineId", hostMachineID+"_"+GetMachineId()},
                            {"connectionId", connectionId },
                            {"viewerName", viewerName},
                            {"viewerVersion",ApplicationUtils.GetProductVersion()},
                            {"remoteOS","0"}
                        };

                msgData.message_details.Set("startChatServer", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending start chat command : " + message);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// Sends "startFTUServer". viewerName is taken from the local machine name, not from a
        /// parameter. viewerIp and hostName are optional here, while Launch always includes them.
        /// remoteToken becomes empty when ConnectionData is null.
        /// </summary>
        public async Task SendStartFileTransfer(string hostMachineID, string hostUserName, string isAuthNeeded, string personalKey, string winuserName,
            string winPassword, bool isFTU, string sessionKey, string connectionId, string viewerIP, string hostName, string isFTUEnabled)
        {
            if (isConnected)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("machineId", hostMachineID + "_" + GetMachineId());
                param.Add("connectionId", connectionId);
                param.Add("viewerName", Environment.MachineName);
                param.Add("viewerVersion", ApplicationUtils.GetProductVersion());
                param.Add("remoteOS", "0");
                param.Add("remoteToken", ConnectionData != null ? ConnectionData.Token : string.Empty);
                AddifNotNullOrWhiteSpace(param, "personalKey", personalKey);
                AddifNotNullOrWhiteSpace(param, "userNameWin", winuserName);
                AddifNotNullOrWhiteSpace(param, "password", winPassword);
                AddifNotNullOrWhiteSpace(param, "enableAuth", isAuthNeeded);
                AddifNotNullOrWhiteSpace(param, "fileTransferAuth", isFTU.ToString());
                AddifNotNullOrWhiteSpace(param, "sessionKey", sessionKey);
                AddifNotNullOrWhiteSpace(param, "viewerIp", viewerIP);
                AddifNotNullOrWhiteSpace(param, "hostName", hostName);
                AddifNotNullOrWhiteSpace(param, "enableFT", isFTUEnabled);

                SendMessageModel msg = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                msg.message_details.Set("startFTUServer", param);
                AppendLoginUserData(msg, hostUserName);
                string message = JsonConvert.SerializeObject(msg);
                LogWriter.Debug("Sending start file transfer command to machine id: " + hostMachineID);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// restartMode is sent as its decimal string, for example 2 becomes "2".
        /// </summary>
        public async Task SendRestart(string hostMachineID, string hostUserName, int restartMode)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"restartMode",restartMode.ToString()},
                        };

                msgData.message_details.Set("restartHost", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending restart command : " + message);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// Sends "getHostFeatures" with an empty detail dictionary. ParseMessage raises
        /// OnGetHostFeatures for an incoming "hostFeatures" command.
        /// </summary>
        public async Task SendHostFeatures(string hostMachineID, string hostUserName)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>();

                msgData.message_details.Set("getHostFeatures", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending get host features command : " + message);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// Example: MachineID "M9" and Global.ConnectionId 3 give "PV_M9_3". The value depends on
        /// the static prefix and the current Global.ConnectionId, so it changes whenever either
        /// changes.
        /// </summary>
        public string GetMachineId()
        {
            return ViewerMachineIdPrefix + ConnectionData.MachineID + "_" + Global.ConnectionId;
        }

        /// <summary>
        /// Skips null, empty and whitespace-only values. A non-blank value whose key already exists
        /// makes Add throw.
        /// </summary>
        private void AddifNotNullOrWhiteSpace(Dictionary<string, string> param, string key, string value)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                param.Add(key, value);
            }
        }

        public CancellationToken GetCancellationToken()
        {
            return cancelSource.Token;
        }

        public bool IsInvalidToken()
        {
            return bInvalidToken;
        }

        /// <summary>
        /// True when the last ping was no more than 30 seconds ago by local clock. A ping 31
        /// seconds ago gives 31 &gt; 30, so false. A LastPingTime later than now gives a negative
        /// difference, so true.
        /// </summary>
        public bool IsBrokerResponding()
        {
            var diff = (DateTime.Now - commManager.LastPingTime).TotalSeconds;

            return diff <= 30;
        }

        /// <summary>
        /// The id carries a "_download" suffix, for example "H1_PV_M9_3_download".
        /// </summary>
        public async Task CloseFTUServer(string hostMachineID, string hostUserName)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"machineId", hostMachineID+"_"+GetMachineId()+ "_download"},
                        };

                msgData.message_details.Set("closeFTUServer", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending ftu server close command : " + message);
                await commManager.Send(message);
            }
        }

        public async Task SendCodecHostExit(string hostMachineID, string hostUserName)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"machineId", hostMachineID+"_"+GetMachineId()},
                        };

                msgData.message_details.Set("codecHostExit", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending codec host exit command : " + message);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// machineId here is the host id alone, not the composite id used by the other commands.
        /// </summary>
        public async Task UploadHostLog(string hostMachineID, string hostUserName, string logPath)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"logPath",logPath },
                            {"machineId",hostMachineID }
                        };

                msgData.message_details.Set("uploadHostLog", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending upload host log command : " + message);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// printEnabled is passed through as given, even when null or blank.
        /// </summary>
        public async Task SendUserWebSettingChange(string hostMachineID, string hostUserName, string printEnabled)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"enableRemotePrint",printEnabled },
                        };

                msgData.message_details.Set("userWebSettingChange", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending user web setting change command : " + message);
                await commManager.Send(message);
            }
        }

        /// <summary>
        /// Sends the ping value to the host as a "viewerPingResult" command.
        /// </summary>
        public async Task SendViewerPingResult(string hostMachineID, string hostUserName, string viewerPing)
        {
            if (isConnected)
            {
                SendMessageModel msgData = new SendMessageModel()
                {
                    message_type = "MESSAGE_TO",
                    message_details = new MessageDetails(),
                    to_machine_id = hostMachineID,
                    to_username = hostUserName
                };

                Dictionary<string, string> dict = new Dictionary<string, string>()
                        {
                            {"viewerPingValue", viewerPing}
                        };

                msgData.message_details.Set("viewerPingResult", dict);
                AppendLoginUserData(msgData, hostUserName);
                var message = JsonConvert.SerializeObject(msgData);
                LogWriter.Debug("Sending viewer ping result command : " + message);
                await commManager.Send(message);
            }
        }
    }
}
