/*
 * Lists the remote computers a signed-in viewer can reach and drives connect, chat, file-transfer
 * and restart requests to them through a websocket service to a proxy server. Host lists pushed by
 * the service are merged into `connections`, split into groups for the bound view and narrowed by
 * search text and filter. Requests come either from view commands or from lines read on an
 * integration named pipe. Each request marks its item as awaiting a reply, and a one-second
 * dispatcher timer abandons any request that gets no host answer within 30 seconds. When a host
 * answers, a viewer process is launched, a per-connection named pipe relays its progress back into
 * the item, and status codes are echoed to the integration pipe client; two background threads
 * keep the service connected, and the end of a viewer session tears down its state and exits the
 * application.
 */
namespace IxvaVan.ViewModel
{
    using CalvaBex.Common;
    using CalvaBex.WebSockets;
    using IxvaVan.Common;
    using ObriTo.Service;
    using IxvaVan.Wrapper;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// State here is touched from the UI dispatcher, from service callbacks, from timers and from
    /// background threads. connectiondataAccessLock guards only the host-list swap in
    /// setHostDetails and the lookups in GetConnectionModel; other readers of connections use
    /// whatever list reference they find at the time.
    /// </summary>
    public class MachineDisplayViewModel : BaseViewModel
    {
        #region properties and Public Delegates

        /// <summary>
        /// The bound commands are created in RegisterEvents(true) and set back to null in
        /// RegisterEvents(false), so bindings see null both before registration and after teardown.
        /// </summary>
        public DelegateCommand ExpandCommand { get; set; }
        public DelegateCommand ConnectCommand { get; set; }
        public DelegateCommand ChatCommand { get; set; }
        public DelegateCommand FileTransferCommand { get; set; }
        public DelegateCommand RestartCommand { get; set; }
        public DelegateCommand ExtraItemCommand { get; set; }
        public DelegateCommand FilterCommand { get; set; }
        public DelegateCommand DisableNowCommand { get; set; }
        public DelegateCommand TopGridMouseEnterCommand { get; set; }

        /// <summary>
        /// Team groups returned by the group API. It is filled only for enterprise users on a full,
        /// non-attended refresh and is otherwise left as last fetched; setData and setDefaultGroup
        /// read it to sort hosts into groups.
        /// </summary>
        private List<ObriTo.Model.GroupResponse> groupsFetched = new List<ObriTo.Model.GroupResponse>();
        /// <summary>
        /// Seeded from storage at startup and refreshed by a background lookup;
        /// canStartDeepIntegration will not start the integration flow while it is blank.
        /// </summary>
        string ViewerPublicIPAddress;
        /// <summary>
        /// Unfiltered groups as last built by setData; SetGroupList copies from it on every search
        /// or filter change, and setMachines looks groups up in it by name.
        /// </summary>
        List<GroupWrapper> groupsTemp;
        private ObservableCollection<GroupWrapper> groups;
        string emailAddress;
        bool isRegistrationValid;

        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }
        public bool IsRegistrationValid
        {
            get { return isRegistrationValid; }
            set
            {
                isRegistrationValid = value;
                OnPropertyChanged("IsRegistrationValid");
            }
        }
        /// <summary>
        /// Supplied by the owning window: a forced logout used on an invalid token outside
        /// integration mode, an online/offline notice, and the step run after all sessions are
        /// closed on logout.
        /// </summary>
        public Action ForceLogOutAction { get; set; }
        public Action<bool> NetworkChangeNotify { get; set; }
        public Action LogOutAction { get; set; }

        #endregion

        #region private declaration
        string search;
        ConnectionItemModelWrapper selectedConnectionItemWrapper;
        /// <summary>
        /// Starts true so bindings show online until initialize reads the real network state.
        /// </summary>
        bool isOnline = true;
        ConnectionItemModel selectedConnectionItem;
        string restartMode;
        UserTypeInfo UserTypeInfo;
        UserComputerSetting UserComputerSetting;
        bool showLogoutStatus;
        bool noComputersAdded;
        /// <summary>
        /// Passed through to each window opened from here, the authentication and confirmation
        /// windows.
        /// </summary>
        Action<bool> TransparentScreenNotify;
        /// <summary>
        /// Guards the swap of connections in setHostDetails and the lookups by machine id, so a
        /// lookup cannot overlap that swap.
        /// </summary>
        readonly object connectiondataAccessLock = new object();
        /// <summary>
        /// Makes the started check in ConnectToProxyServerThread atomic, so two thread starts
        /// cannot both pass it.
        /// </summary>
        readonly object connectionLock = new object();
        FileTransferLogUtil fileTransferLogUtil = new FileTransferLogUtil();
        /// <summary>
        /// Serialises canStartDeepIntegration, whose callers run on different threads, so the
        /// integration flow is started only once.
        /// </summary>
        readonly object deepIntegrationLock = new object();
        /// <summary>
        /// Serialises persisting and re-reading computer settings when several setting updates
        /// arrive close together.
        /// </summary>
        readonly object userWebSettings = new object();
        S3CompatibleLogUploader SendErrorReoprt = new S3CompatibleLogUploader();
        /// <summary>
        /// Added in front of every machine id received from the server in setHostDetails. It is
        /// removed again where ids go to storage or the integration pipe, and added where pipe
        /// commands name a host. initialize clears it when a marker file sits next to the
        /// executable, and ids are then used exactly as received.
        /// </summary>
        string HostMachineIDPrefix = "PH_";
        /// <summary>
        /// Credentials of the last attempt. OnAuthenticationSuccess stores them in session settings
        /// only when their MachineId matches the host that answered; a new connect or transfer
        /// click clears them.
        /// </summary>
        LoginCredentialWrapper credentialLatest = null;
        /// <summary>
        /// Non-null from the moment an authentication window is requested;
        /// isAuthenticationWindowInitialized tests it, and several error paths push messages into
        /// it when present.
        /// </summary>
        AuthenticationViewModel AuthenticationViewModel = null;
        ViewerService viewerService = new ViewerService();
        RpcAppConnect rpcAppConnector = new RpcAppConnect();
        RpcAppChatConnect rpcAppChatConnector = new RpcAppChatConnect();
        RpcAppFTUConnect rpcAppFTUConnector = new RpcAppFTUConnect();
        /// <summary>
        /// Current host items. setHostDetails ends by assigning a newly sorted list here, and
        /// reconnectAttendedAccess replaces it with an empty one.
        /// </summary>
        List<ConnectionItemModel> connections = new List<ConnectionItemModel>();
        /// <summary>
        /// Items whose viewer has been started, one per machine id. They are kept so an exit
        /// callback or a later host refresh can still find the item's process and pipe after the
        /// item has left connections or been replaced there.
        /// </summary>
        List<ConnectionItemModel> connectionBackup = new List<ConnectionItemModel>();
        /// <summary>
        /// Kind of the last request started: true after a transfer click, false after a connect;
        /// SetConnectionProgressFlag is handed this value to decide which in-progress flag to
        /// clear.
        /// </summary>
        bool isFTUClicked = false;
        /// <summary>
        /// While a connect is pending, transfer clicks are ignored; while a transfer is pending,
        /// connect clicks are ignored.
        /// </summary>
        bool isConnectClickOnProgress = false;
        bool isFTUClickOnProgress = false;
        /// <summary>
        /// Start of the current attempt; WriteConnectionTimeLog logs the seconds elapsed since it.
        /// </summary>
        DateTime timerConnection;

        /// <summary>
        /// Maps a machine id to the decrypted session key from the host's start reply; the key is
        /// passed back on later launches to the same host.
        /// </summary>
        Dictionary<string, string> Sessionlist;
        /// <summary>
        /// Starts true, so the connect and monitor loops do not run until ConnectToProxyServer
        /// clears it; QuitConnection sets it again to stop them.
        /// </summary>
        private bool bQuitConnection = true;
        /// <summary>
        /// Stop flag for ReConnectToProxyServerThread; QuitConnection sets it and OnWebSocketClosed
        /// clears it just before starting that thread.
        /// </summary>
        private bool bQuitReConnection;
        List<Group> groupsSaved;
        string filterSelected;
        string noComputersMessage;
        /// <summary>
        /// Working list built by setHostDetails before it is sorted and published as connections.
        /// </summary>
        private List<ConnectionItemModel> connectionsTemp;
        /// <summary>
        /// Set when a receive fails and cleared on reconnect; while it is set,
        /// SetChatFTURestartStatus leaves the wait indicator showing.
        /// </summary>
        private bool isReconnectNeeded = false;
        /// <summary>
        /// Set by the first ConnectToProxyServerThread and cleared when that loop ends, so a second
        /// start returns at once unless a quit is pending.
        /// </summary>
        private bool connectionThreadStarted = false;
        /// <summary>
        /// True when a host list arrived before user plan data existed; checkforIsExpanded then
        /// forces the first group open.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Set once by canStartDeepIntegration. ProcessTimeoutInHelpDesk exits the app if it is
        /// still false 30 seconds after startup, and reconnectAttendedAccess resets it for a new
        /// host.
        /// </summary>
        private bool isDeepIntegrationFlowStarted = false;
        /// <summary>
        /// Result of the hardware monitor utility, passed to each viewer start; it stays 0 until
        /// the monitor thread returns a value.
        /// </summary>
        uint hardWareStatus = 0;

        /// <summary>
        /// Setting the text also refreshes the groups on a thread-pool task through OnSearch.
        /// </summary>
        public string Search
        {
            get { return search; }
            set
            {
                search = value;
                OnPropertyChanged("Search");
                OnSearch();
            }
        }

        public bool NoComputersAdded
        {
            get { return noComputersAdded; }
            set { noComputersAdded = value; OnPropertyChanged("NoComputersAdded"); }
        }

        public ObservableCollection<GroupWrapper> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                OnPropertyChanged("Groups");
            }
        }

        public bool ShowLogoutStatus
        {
            get { return showLogoutStatus; }
            set
            {
                showLogoutStatus = value;
                OnPropertyChanged("ShowLogoutStatus");
            }
        }

        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }
        /// <summary>
        /// Stamps the send time, flags the item and makes sure the one-second timer runs.
        /// connectionTimer_Tick abandons the request once more than 30 seconds pass without
        /// ClearResponseAwaiting; e.g. sent at 10:00:00, it is abandoned on the first tick after
        /// 10:00:30.
        /// </summary>
        private void SetResponseAwaiting(ConnectionItemModel info)
        {
            info.SendTime = DateTime.Now;
            info.IsResponseAwaiting = true;
            initializeConnectionTimer(true);

        }
        /// <summary>
        /// Tolerates null because callers may pass the result of a lookup that found no item.
        /// </summary>
        private void ClearResponseAwaiting(ConnectionItemModel info)
        {
            if (info != null)
                info.IsResponseAwaiting = false;
        }

        /// <summary>
        /// Returns true when a host reply arrives after the item's wait was already cleared by the
        /// timer or a cancel, or when the machine is not in the list. It then stops the flow,
        /// reports a transfer or connect timeout, may exit the web launcher, and closes any
        /// authentication window on the dispatcher. The ref parameter carries the looked-up item
        /// back to the caller.
        /// </summary>
        bool IsTimeout(ReceiveMessageModel receiveData, ref ConnectionItemModel info, bool isFTU)
        {
            if (!CanProceedWithStartCodec(receiveData, ref info))
            {
                StopConnectionFlow(receiveData.from_machine_id);
                SetConnectionProgressFlag(isFTUClicked);

                DeepIntegrationOutMessage connErrId = isFTU ? DeepIntegrationOutMessage.FTUAuthenticationTimedOut : DeepIntegrationOutMessage.ConnectRequestTimedOut;
                SendDeepIntegrationMsg(connErrId, info.HostDetail.machine_id);
                handleWebLauncherTimeout(connErrId);

                if (DeepIntegrationPipeServer != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AuthenticationViewModel?.CloseOnAuthenticated();
                    }));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears only one of the two in-progress flags; callers pass isFTUClicked, the kind of the
        /// last request started.
        /// </summary>
        private void SetConnectionProgressFlag(bool isFTU)
        {
            if (isFTU)
            {
                if (isFTUClickOnProgress)
                    isFTUClickOnProgress = false;
            }
            else if (isConnectClickOnProgress)
                isConnectClickOnProgress = false;
        }

        #endregion

        #region constructor
        /// <summary>
        /// The callbacks are stored before initializeandLoad runs, because loading may already
        /// invoke NetworkChangeNotify when the machine is offline.
        /// </summary>
        public MachineDisplayViewModel(Action forceLogOutAction, Action<bool> transparentScreenNotify, Action<bool> networkChangeNotify, Action logOutAction)
        {
            NetworkChangeNotify = networkChangeNotify;
            ForceLogOutAction = forceLogOutAction;
            TransparentScreenNotify = transparentScreenNotify;
            LogOutAction = logOutAction;
            initializeandLoad();
        }
        #endregion

        #region Load

        /// <summary>
        /// Read-loop exit flag for the integration pipe listener, set by ClosePipeStreamObjetcs.
        /// </summary>
        bool isDeepIntegrationPipeDisconnected = false;
        /// <summary>
        /// Assigned by the listener thread as soon as the pipe is created, before any client
        /// connects. Many paths test it for null to choose between sending a pipe status and
        /// showing a dialog.
        /// </summary>
        NamedPipeServerStream DeepIntegrationPipeServer;

        /// <summary>
        /// Handlers are wired first so no service event is missed once connecting starts. In
        /// attended access flow the host list, proxy connection and transfer-log check are skipped
        /// and only the log name changes; the integration pipe is started in both flows.
        /// </summary>
        void initializeandLoad()
        {
            RegisterEvents(true);
            processPublicIPThread();
            initialize();

            if (!Global.AttendedAccessflow)
            {
                loadInitialData();
                startConnectToProxyServer();
                StartFileTransferLogChecking(string.Empty);
            }
            else
            {
                LogWriter.SetLogFileName("RPCPerfAttendedViewer");
            }

            startDeepIntegrationPipeOnStartup();
        }

        /// <summary>
        /// A background thread, so it does not keep the process alive at exit; its result lands in
        /// hardWareStatus.
        /// </summary>
        public void startHardWareMonitorUtilityThread()
        {
            Thread HardWareMonitorUtilityThread = new Thread((x) =>
            {
                LaunchHardWareMonitorUtility();
            });
            HardWareMonitorUtilityThread.IsBackground = true;
            HardWareMonitorUtilityThread.Start();
        }

        /// <summary>
        /// The stored address is usable at once; the thread started with isStart true only queries
        /// the network when nothing was stored.
        /// </summary>
        private void processPublicIPThread()
        {
            ViewerPublicIPAddress = ViewerStorageFactory.DefaultStorage.GetIPAddress();
            startGetPublicIPThread(true);
        }

        /// <summary>
        /// Only for a positive integration level: the listener starts now, and 30 seconds later
        /// ProcessTimeoutInHelpDesk checks whether a session came up.
        /// </summary>
        private void startDeepIntegrationPipeOnStartup()
        {
            if (Global.IntegrationLevel > 0)
            {
                // Opening this pipe in deep integration main before the auto connect  
                int deepline = 1;
                StartDeepIntegrationPipeThread();
                // Start the timer only when perf is launched from integration software
                if (deepline != 0 || Global.Weblauncherflow)
                    Task.Delay(new TimeSpan(0, 0, 30)).ContinueWith(t => ProcessTimeoutInHelpDesk());
            }
        }

        /// <summary>
        /// Runs once, on a thread-pool continuation 30 seconds after startup. Unless the
        /// integration flow started and some item has status 2, the app reports ConnectionNotReady
        /// and exits. In web launcher flow an open authentication window or a pending host
        /// permission prompt skips the exit, and no later check follows.
        /// </summary>
        private void ProcessTimeoutInHelpDesk()
        {
            if (!isDeepIntegrationFlowStarted || !isConnected())
            {
                if (canBypassAppTimeout())
                    return;
                LogWriter.Info($"Timeout of 30 second triggered. Exiting the app");
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionNotReady, string.Empty);
                ExitApp();
            }
        }

        /// <summary>
        /// Status 2 is set once a viewer process is started for the item or is found running for
        /// it.
        /// </summary>
        private bool isConnected()
        {
            if (connections != null)
            {
                return connections.Any(x => x.ConnectionStatus == 2);
            }
            return false;
        }

        /// <summary>
        /// Only web launcher flow can bypass the startup timeout.
        /// </summary>
        private bool canBypassAppTimeout()
        {
            if (Global.Weblauncherflow)
            {
                if (isAuthenticationWindowInitialized() || isPermissionWaiting())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// "waiting" is the value showPermissionMsg stores when the host reports permission status
        /// 1005.
        /// </summary>
        private bool isPermissionWaiting()
        {
            if (connections != null)
            {
                return connections.Any(x => x.PermissionStatus == "waiting");
            }
            return false;
        }

        /// <summary>
        /// Registration data is loaded first so viewerService.ConnectionData exists before
        /// CallUserTypeApi needs it; the wait indicator stays on until SetChatFTURestartStatus
        /// clears it.
        /// </summary>
        void loadInitialData()
        {
            ShowWaitStatus = true;
            getRegistrationData();
            setUserTypeInfo();
            CallUserTypeApi();
        }

        /// <summary>
        /// Loads the cached plan and computer settings, logs the plan, then replaces missing
        /// objects with empty ones so later code can read their fields without null checks.
        /// </summary>
        void setUserTypeInfo()
        {
            ViewerStorageFactory.DefaultStorage.GetUserTypeInfoSetting(out UserTypeInfo);
            ViewerStorageFactory.DefaultStorage.GetUserComputerSetting(out UserComputerSetting);

            logCurrentUserPlanType();

            if (UserTypeInfo == null)
                UserTypeInfo = new CalvaBex.Common.UserTypeInfo();
            if (UserComputerSetting == null)
                UserComputerSetting = new CalvaBex.Common.UserComputerSetting();
        }

        private void logCurrentUserPlanType()
        {
            if (UserTypeInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(UserTypeInfo.PlanDesc))
                {
                    LogWriter.Info("Current user plan description: " + UserTypeInfo.PlanDesc.ToString());
                }
            }
        }

        /// <summary>
        /// Its prerequisites (plan data, public address, host list, service connection) arrive on
        /// different threads in any order, so each of those paths calls this. The first caller to
        /// find all of them present starts the flow, and the lock with isDeepIntegrationFlowStarted
        /// keeps it to one start.
        /// </summary>
        void canStartDeepIntegration()
        {
            lock (deepIntegrationLock)
            {
                if ((Global.IntegrationLevel > 0) && (UserTypeInfo != null) && (UserComputerSetting != null) &&
                        (!string.IsNullOrWhiteSpace(ViewerPublicIPAddress)) &&
                        (connections.Any()) && (viewerService.Connected) && !isDeepIntegrationFlowStarted)
                {
                    isDeepIntegrationFlowStarted = true;
                    startDeepIntegrationPipe();
                }
            }
        }
        /// <summary>
        /// Creates the session-key map, reads current network availability into IsOnline and the
        /// wait indicator, and starts the hardware monitor thread.
        /// </summary>
        void initialize()
        {
            Sessionlist = new Dictionary<string, string>();

            IsOnline = NetworkInterface.GetIsNetworkAvailable();
            ShowWaitStatus = IsOnline;

            // With this marker file present the machine id prefix is cleared, so server ids are
            // used unchanged.
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "helpdesktesting")))
            {
                HostMachineIDPrefix = string.Empty;
            }

            startHardWareMonitorUtilityThread();
        }

        /// <summary>
        /// StartDeepIntegrationPipeThread does nothing when the pipe already exists, so the main
        /// effect here is the automatic connect.
        /// </summary>
        void startDeepIntegrationPipe()
        {
            if (Global.IntegrationLevel > 0)
            {
                StartDeepIntegrationPipeThread();
                startHelpdeskConnection();
            }
        }

        /// <summary>
        /// Builds the same text an integration client would send, so one parser handles both:
        /// command value, "||", connection id. It splits to ["&lt;n&gt;", "", "&lt;id&gt;"], giving
        /// an empty client handle at index 1 and the host id at index 2.
        /// </summary>
        private void startHelpdeskConnection()
        {
            if (!string.IsNullOrWhiteSpace(Global.ConnectionId))
            {
                string message = ((int)CalvaBexPerformanceCommand.ConnectToHost).ToString() + "||" + Global.ConnectionId;
                processDeepIntegrationMessage(message);
            }
        }

        /// <summary>
        /// The address lookup runs on its own thread so the caller does not wait for it.
        /// </summary>
        void startGetPublicIPThread(bool isStart)
        {
            Thread thread = new Thread(() =>
            {
                OnGetPublicIPThreadStarted(isStart);
            });
            thread.Start();
        }

        private void OnGetPublicIPThreadStarted(bool isStart)
        {
            GetViewerPublicIPAddress(isStart);
        }

        /// <summary>
        /// Shows the logout progress state; the sessions themselves are closed by
        /// ProcessLoggingforConnectedItems.
        /// </summary>
        public void OnLogOut()
        {
            ShowLogoutStatus = true;
        }
        /// <summary>
        /// Resets the filter to "all" before any list is built. It connects only with valid
        /// registration, telling the owner first when offline; ConnectToProxyServer itself starts
        /// threads only when the network is available.
        /// </summary>
        void startConnectToProxyServer()
        {
            try
            {
                FilterSelected = "all";
                IsRegistrationValid = ViewerStorageFactory.DefaultStorage.IsRegistrationValid();
                if (IsRegistrationValid) // call Login 
                {
                    if (!IsOnline)
                    {
                        NetworkChangeNotify?.Invoke(IsOnline);
                    }
                    ConnectToProxyServer();
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception machine listing view start: " + e.Message);
            }
        }

        /// <summary>
        /// Used after a network restore: reconnect, then re-query the public address
        /// unconditionally.
        /// </summary>
        private void ConnectToProxyServerAndGetViewerPublicIP()
        {
            ConnectToProxyServer();
            startGetPublicIPThread(false);
        }

        /// <summary>
        /// With isStart false the address is always re-queried; with true only when nothing is
        /// cached. A blank lookup result is not saved and the stored value is reloaded instead. The
        /// startup call then tries canStartDeepIntegration, since the address is one of its
        /// prerequisites.
        /// </summary>
        void GetViewerPublicIPAddress(bool isStart)
        {
            if (!isStart || (isStart && string.IsNullOrWhiteSpace(ViewerPublicIPAddress)))
            {
                ViewerPublicIPAddress = SystemUtils.GetPublicIPAddress();
                if (!string.IsNullOrWhiteSpace(ViewerPublicIPAddress))
                {
                    ViewerStorageFactory.DefaultStorage.SetIPAddress(ViewerPublicIPAddress);
                }
                else
                {
                    ViewerPublicIPAddress = ViewerStorageFactory.DefaultStorage.GetIPAddress();
                }
            }

            if (isStart)
            {
                canStartDeepIntegration();
            }
        }

        /// <summary>
        /// The register branch wires the commands and all service, process-exit, network and log
        /// handlers. The unregister branch detaches the same handlers, drops the error-report
        /// uploader, closes all pipes and quits the proxy connection, which also ends the
        /// background loops.
        /// </summary>
        public override void RegisterEvents(bool isRegister)
        {
            base.RegisterEvents(isRegister);
            if (isRegister)
            {
                ExpandCommand = new DelegateCommand(x => { OnExpanded(x); });
                ConnectCommand = new DelegateCommand(x => { OnConnectClicked(x); });
                ExtraItemCommand = new DelegateCommand(x => { OnExtrtaClicked(x); });
                ChatCommand = new DelegateCommand(x => { OnChatClicked(x); });
                FileTransferCommand = new DelegateCommand(x => { OnFileTransferClicked(x); });
                RestartCommand = new DelegateCommand(x => { OnRestartClicked(x); });
                FilterCommand = new DelegateCommand(x => { OnFiltered(x); });
                DisableNowCommand = new DelegateCommand(x => { OnDisableNowClicked(x); });
                TopGridMouseEnterCommand = new DelegateCommand(x => { OnTopGridMouseEnter(x); });

                viewerService.OnHostStarted += ViewerService_OnHostStarted;
                viewerService.OnHostNotReady += ViewerService_OnHostNotReady;
                viewerService.OnBrokerNotReady += ViewerService_OnBrokerNotReady;
                viewerService.OnCodecViewerExitReceived += ViewerService_OnCodecViewerExitReceived;
                viewerService.OnRequestPermissionReceived += ViewerService_OnRequestPermissionReceived;

                rpcAppConnector.OnProcessExit += RpcAppConnector_OnViewerExit;
                viewerService.OnHostModelChanged += ViewerService_OnHostRefreshed;
                viewerService.OnWebSocketClosed += OnWebSocketClosed;
                viewerService.OnStartChatClient += ViewerService_OnChatStarted;
                viewerService.OnStartFTUClient += ViewerService_OnFTUStarted;
                viewerService.OnGetHostFeatures += ViewerService_OnGetHostFeatures;
                viewerService.OnInvalidToken += OnInvalidTokenReceived;
                viewerService.OnUserComputerSettingModelChanged += ViewerService_OnUserComputerSettingRefreshed;
                viewerService.OnIncrementalHostModelChanged += ViewerService_OnIncrementalHostRefreshed;
                viewerService.OnAuthenticateHostResponse += ViewerService_OnAuthenticateHostResponse;
                viewerService.OnError += ViewerService_OnReceiveOnceError;
                viewerService.OnReceiveHostSessionId += PassSessionId;
                viewerService.OnConnected += ViewerService_OnConnected;
                viewerService.OnFTULogOffResponse += ViewerService_OnFTULogOffResponse;
                viewerService.OnInvalidTokenResponse += ViewerService_OnInvalidTokenResponse;
                viewerService.OnHostNotReadyFTU += ViewerService_OnHostNotReadyFTU;
                viewerService.OnHostNotReadyChat += ViewerService_OnHostNotReadyChat;
                viewerService.OnFTUPolicyResponse += ViewerService_OnFTUPolicyResponse;

                rpcAppChatConnector.OnProcessExit += RpcAppConnector_OnChatExit;
                rpcAppFTUConnector.OnProcessExit += RpcAppConnector_OnFTUExit;

                NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

                fileTransferLogUtil.FileTransferLogRead += UpdateFileTransferAsync;
                SendErrorReoprt.LogNotify += OnErrorReportLogNotified;
            }
            else
            {
                LogWriter.Info("Viewer Closing");

                ExpandCommand = null;
                ConnectCommand = null;
                ExtraItemCommand = null;
                ChatCommand = null;
                FileTransferCommand = null;
                RestartCommand = null;
                FilterCommand = null;
                DisableNowCommand = null;
                TopGridMouseEnterCommand = null;

                initializeConnectionTimer(false);

                if (viewerService != null)
                {
                    viewerService.OnHostStarted -= ViewerService_OnHostStarted;
                    viewerService.OnHostNotReady -= ViewerService_OnHostNotReady;
                    viewerService.OnBrokerNotReady -= ViewerService_OnBrokerNotReady;
                    viewerService.OnCodecViewerExitReceived -= ViewerService_OnCodecViewerExitReceived;
                    viewerService.OnRequestPermissionReceived -= ViewerService_OnRequestPermissionReceived;
                    viewerService.OnHostModelChanged -= ViewerService_OnHostRefreshed;
                    viewerService.OnWebSocketClosed -= OnWebSocketClosed;
                    viewerService.OnStartChatClient -= ViewerService_OnChatStarted;
                    viewerService.OnStartFTUClient -= ViewerService_OnFTUStarted;
                    viewerService.OnGetHostFeatures -= ViewerService_OnGetHostFeatures;
                    viewerService.OnInvalidToken -= OnInvalidTokenReceived;
                    viewerService.OnUserComputerSettingModelChanged -= ViewerService_OnUserComputerSettingRefreshed;
                    viewerService.OnIncrementalHostModelChanged -= ViewerService_OnIncrementalHostRefreshed;
                    viewerService.OnAuthenticateHostResponse -= ViewerService_OnAuthenticateHostResponse;
                    viewerService.OnReceiveHostSessionId -= PassSessionId;
                    viewerService.OnError -= ViewerService_OnReceiveOnceError;
                    viewerService.OnConnected -= ViewerService_OnConnected;
                    viewerService.OnFTULogOffResponse -= ViewerService_OnFTULogOffResponse;
                    viewerService.OnInvalidTokenResponse -= ViewerService_OnInvalidTokenResponse;
                    viewerService.OnHostNotReadyFTU -= ViewerService_OnHostNotReadyFTU;
                    viewerService.OnHostNotReadyChat -= ViewerService_OnHostNotReadyChat;
                    viewerService.OnFTUPolicyResponse -= ViewerService_OnFTUPolicyResponse;
                }

                if (rpcAppConnector != null)
                {
                    rpcAppConnector.OnProcessExit -= RpcAppConnector_OnViewerExit;
                }
                if (rpcAppChatConnector != null)
                {
                    rpcAppChatConnector.OnProcessExit -= RpcAppConnector_OnChatExit;
                }
                if (rpcAppFTUConnector != null)
                {
                    rpcAppFTUConnector.OnProcessExit -= RpcAppConnector_OnFTUExit;
                }
                if (SendErrorReoprt != null)
                {
                    SendErrorReoprt.LogNotify -= OnErrorReportLogNotified;
                    SendErrorReoprt = null;
                }

                NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
                fileTransferLogUtil.FileTransferLogRead -= UpdateFileTransferAsync;

                ClosePipeStreamObjetcs();
                QuitConnection();
            }
        }

        /// <summary>
        /// The host reported the transfer blocked by policy; this warning is shown even when an
        /// integration pipe exists.
        /// </summary>
        private void ViewerService_OnFTUPolicyResponse(ReceiveMessageModel receiveData)
        {
            showFTUResponse(receiveData.from_machine_id, DeepIntegrationOutMessage.FTUErrorCheckPolicyPackage, "PolicyWarningMsg");
        }

        /// <summary>
        /// Reports over the pipe and then warns; ShowRpcMessageBox shows the dialog only when no
        /// integration pipe exists.
        /// </summary>
        private void ViewerService_OnHostNotReadyChat(ReceiveMessageModel receiveData)
        {
            ConnectionItemModel conn = GetConnectionModel(receiveData.from_machine_id);
            SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostNotReadyChat, conn.HostDetail.machine_id);
            ShowRpcMessageBox("RemoteMachineNotReadyChat");
        }

        private void ViewerService_OnHostNotReadyFTU(ReceiveMessageModel receiveData)
        {
            showFTUResponse(receiveData.from_machine_id, DeepIntegrationOutMessage.HostNotReadyFTU, "RemoteMachineNotReadyFTU");
        }

        private void ViewerService_OnFTULogOffResponse(ReceiveMessageModel receiveData)
        {
            showFTUResponse(receiveData.from_machine_id, DeepIntegrationOutMessage.FTUErrorCheckRemoteUserLogOff, "FileTransferLogOffMsg");
        }
        /// <summary>
        /// Ends a transfer attempt the host refused: clears the item's transfer flags, the
        /// in-progress flag and the reply wait, and reports the status. On the dispatcher any
        /// authentication window closes; the warning appears when there is no integration pipe, and
        /// for the log-off and policy cases even when there is one.
        /// </summary>
        void showFTUResponse(string machineId, DeepIntegrationOutMessage statusId, string resourceKey)
        {
            ConnectionItemModel conn = GetConnectionModel(machineId);
            conn.IsFTUConnected = false;
            conn.FTUConnectionInProgress = false;

            SetConnectionProgressFlag(isFTUClicked);
            ClearResponseAwaiting(conn);
            SendDeepIntegrationMsg(statusId, conn.HostDetail.machine_id);
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                AuthenticationViewModel?.CloseOnAuthenticated();
                if (DeepIntegrationPipeServer == null || statusId == DeepIntegrationOutMessage.FTUErrorCheckRemoteUserLogOff || statusId == DeepIntegrationOutMessage.FTUErrorCheckPolicyPackage)
                {
                    new WindowNavigator().ShowConfirmationWindow(ResourceLoader.Instance.LoadString("Warning"), ResourceLoader.Instance.LoadString(resourceKey), null, TransparentScreenNotify, Global.DeepClientAppHandle, true, false, ResourceLoader.Instance.LoadString("OK"));
                }
            }));
        }

        /// <summary>
        /// Uploads one transfer log record. HandleApiCallResponse then receives the success flag
        /// and code, both null when the call threw or returned nothing, and fileTransferLogUtil
        /// decides what happens to the record.
        /// </summary>
        async void UpdateFileTransferAsync(FileTransferLog fileTransferLog)
        {
            ObriTo.Model.LogFileTransfer logUploadInput = new ObriTo.Model.LogFileTransfer();
            CancellationToken token = GetCancellationToken();

            logUploadInput.SessionId = fileTransferLog.session_id;
            logUploadInput.Token = fileTransferLog.token;
            logUploadInput.ProxyTopic = fileTransferLog.proxy_topic;
            logUploadInput.Files = ObriTo.Model.FileDetail.ToList(fileTransferLog.files);

            ObriTo.Model.BaseResponse response = null;
            try
            {
                response = await CommunicationManager.Instance.UpdateFileTransferAsync(logUploadInput, token);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in UpdateFileTransferAsync api call: " + e.Message);
            }

            fileTransferLogUtil.HandleApiCallResponse(response?.IsSuccess(), response?.Code, fileTransferLog);
        }
        #endregion

        #region onnamedpipestuffs

        /// <summary>
        /// Entering the top area hides every open per-machine extra menu in the shown groups.
        /// </summary>
        private void OnTopGridMouseEnter(object param)
        {
            setShowExtrafalse(Groups.ToList());
        }
        void setShowExtrafalse(List<GroupWrapper> wrappers)
        {
            if (wrappers == null) return;
            wrappers.ForEach(w =>
            {
                w.Machines.FindAll(m => m.ShowExtra).ForEach(x => { x.ShowExtra = false; });
            });
        }
        /// <summary>
        /// Forwards the session id sent by the host to that host's viewer over its pipe as
        /// "&lt;command&gt;|&lt;id&gt;"; an empty id is sent when the parameter is missing.
        /// </summary>
        private void PassSessionId(ReceiveMessageModel receiveData)
        {
            LogWriter.Debug("Passing sessionID to viewerCodec");
            var selectedItem = GetConnectionModel(receiveData.from_machine_id);
            string sessionId = ReceiveMessageModel.GetStringParam(receiveData.getParams(), "sessionId", "");
            WriteToPipe(selectedItem.PipeServerStream, CalvaBexPerformanceGeneralCommands.ViewerSessionId, sessionId);
        }

        /// <summary>
        /// The message is the numeric command, "|", then the text, encoded as ASCII, so any
        /// non-ASCII character goes out as "?"; no line terminator is added.
        /// </summary>
        void WriteToPipe(NamedPipeServerStream pipe, CalvaBexPerformanceGeneralCommands command, string msg)
        {
            try
            {
                string newmsg = ((int)command) + "|" + msg;
                if (pipe != null)
                {
                    byte[] outBytes = System.Text.Encoding.ASCII.GetBytes(newmsg);
                    pipe.WriteAsync(outBytes, 0, outBytes.Length);
                    LogWriter.Info($"Message send to {pipe.GetImpersonationUserName()} pipe: " + newmsg);
                }
                else
                {
                    LogWriter.Error("Pipe object is null.Unable send message:" + newmsg);
                }
            }
            catch (Exception c)
            {
                LogWriter.Error("Exception in writing to pipe: " + c.Message);
            }
        }

        /// <summary>
        /// Outcome of the host checking submitted credentials. A rejection that arrives after the
        /// wait ended, or for an unknown machine, stops the flow and reports a cancel, transfer or
        /// connect as given by "fileTransferAuth" when present. Other rejections open a window with
        /// an error if none is open; otherwise they show, by priority, a lockout or
        /// too-many-attempts message with a countdown, a different-account message, or an
        /// invalid-secret message, and then flag the window as failed.
        /// </summary>
        private void ViewerService_OnAuthenticateHostResponse(ReceiveMessageModel receiveData)
        {
            Dictionary<string, string> dicconnect = receiveData.getParams();
            bool isAuthenticated = ReceiveMessageModel.GetBoolParam(dicconnect, "isAuthenticated", false);

            ConnectionItemModel connInfo = null;

            if (!isAuthenticated && !CanProceedWithStartCodec(receiveData, ref connInfo))
            {
                // Checking for any null so don't move or remove the below code. It should be get to null after stop flow only.

                StopConnectionFlow(receiveData.from_machine_id);
                bool isFTU = isFTUClickOnProgress;
                if (dicconnect.ContainsKey("fileTransferAuth"))
                {
                    isFTU = ReceiveMessageModel.GetBoolParam(dicconnect, "fileTransferAuth", false);
                }
                SendDeepIntegrationMsg(isFTU ? DeepIntegrationOutMessage.FTUAuthenticationCancelled : DeepIntegrationOutMessage.ConnectRequestCancelled, receiveData.from_machine_id);
                return;
            }

            ClearResponseAwaiting(connInfo);

            bool isLocked = ReceiveMessageModel.GetBoolParam(dicconnect, "isLocked", false);
            // A positive waitTime selects the lockout messages and is passed on as the countdown;
            // zero skips them.
            int waitTime = ReceiveMessageModel.GetIntParam(dicconnect, "waitTime", 0);
            string authenticatedType = ReceiveMessageModel.GetStringParam(dicconnect, "authenticatedType", "");
            bool hostLoggedInDifferentAccount = ReceiveMessageModel.GetBoolParam(dicconnect, "hostLoggedInDifferentAccount", false);

            if (!isAuthenticated)
            {
                LogWriter.Warning("Authentication failed!!");

                if (!isAuthenticationWindowInitialized())
                {
                    string errormsg = authenticatedType == "windows" ? ResourceLoader.Instance.LoadString("EnterValidWindowsCredentials") : ResourceLoader.Instance.LoadString("EnterValidPersonalKey");
                    bool enalePersonalKeyAuth = ReceiveMessageModel.GetBoolParam(dicconnect, "enablePersonalKeyAuth", false);
                    bool enaleWindowsAuth = ReceiveMessageModel.GetBoolParam(dicconnect, "enableWindowsAuth", false);
                    ShowAuthenticationWindow(enalePersonalKeyAuth, enaleWindowsAuth, receiveData.from_machine_id, true, errormsg);
                    return;
                }

                if (waitTime > 0)
                {
                    if (isLocked)
                    {
                        AuthenticationViewModel?.SetErrorWithWaitTime(ResourceLoader.Instance.LoadString("LockedAuthentication") + " ", waitTime);
                    }
                    else
                    {
                        AuthenticationViewModel?.SetErrorWithWaitTime(ResourceLoader.Instance.LoadString("TooManyFailedAttempts") + " ", waitTime);
                    }
                }
                else if ((authenticatedType == "windows") & hostLoggedInDifferentAccount)
                {
                    string errMsg = ResourceLoader.Instance.LoadString("HostLoggedInDiffUser");
                    AuthenticationViewModel?.SetErrorMessage(errMsg);
                }
                else
                {
                    var errMsgText = (authenticatedType == "windows") ? ResourceLoader.Instance.LoadString("IUOPassword") : ResourceLoader.Instance.LoadString("InvalidPersonalKey");
                    AuthenticationViewModel?.SetErrorMessage(errMsgText);
                }

                // Reached only when a window exists, since the branch above returned otherwise.
                this.AuthenticationViewModel.SetAuthenticationfailStatus(true);
            }
        }

        /// <summary>
        /// Remember-me path: when saved credentials cover a method the host supports (a personal
        /// key, or both user name and password), the launch starts straight away with them and the
        /// reply wait armed; otherwise the window is shown.
        /// </summary>
        void StartAuthentication(ConnectionItemModel connInfo, string machineId, bool supportPersonalKeyAuth, bool supportWindowsAuth)
        {
            SessionSettingAuthentication auth = GetSessionSettingAuthentication(machineId);
            if (auth != null && auth.Remember)
            {
                if ((supportPersonalKeyAuth && !string.IsNullOrWhiteSpace(auth.PersonalKey)) || (supportWindowsAuth && !string.IsNullOrWhiteSpace(auth.UserName) && !string.IsNullOrWhiteSpace(auth.Password)))
                {
                    LogWriter.Info("Session setting authentication remember me flow triggered");
                    SetResponseAwaiting(connInfo);
                    var credential = new LoginCredentialWrapper
                    {
                        IsRememberme = auth.Remember,
                        PersonalKeyEncrypted = auth.PersonalKey,
                        PersonalKeyEncryptedV2 = auth.PersonalKeyV2,
                        UserNameEncrypted = auth.UserName,
                        PasswordEncrypted = auth.Password,
                        MachineId = machineId
                    };
                    timerConnection = DateTime.Now;
                    LaunchHostFTU(selectedConnectionItem, getPersonalKey(connInfo, credential), credential.UserNameEncrypted, credential.PasswordEncrypted, isFTUClicked, GetSessionkey(machineId));
                    return;
                }
            }
            ShowAuthenticationWindow(supportPersonalKeyAuth, supportWindowsAuth, machineId);
        }

        /// <summary>
        /// flag10 carries the agent version and host_os the platform. The V2 encrypted key is used
        /// when the agent version is blank or counts as latest for its platform and a V2 key is
        /// saved; otherwise the older encrypted key is returned. Enum.Parse throws when the
        /// platform text is not a PlatformType name.
        /// </summary>
        private string getPersonalKey(ConnectionItemModel connInfo, LoginCredentialWrapper credential)
        {
            string agentversion = connInfo.HostDetail.flag10;
            string agentos = PlatformInfo.GetPlatformType(connInfo.HostDetail.host_os);

            bool isLatestversion = false;

            if (string.IsNullOrWhiteSpace(agentversion))
                isLatestversion = true;
            else
                isLatestversion = CredentialManager.Instance.IsLatestRemoteVersion(new VersionInfo(agentversion), (PlatformType)Enum.Parse(typeof(PlatformType), agentos));

            if (isLatestversion && !string.IsNullOrWhiteSpace(credential.PersonalKeyEncryptedV2))
                return credential.PersonalKeyEncryptedV2;

            return credential.PersonalKeyEncrypted;
        }

        /// <summary>
        /// Returns quietly for a machine no longer listed. A placeholder view model is assigned
        /// before the dispatcher call so isAuthenticationWindowInitialized is already true; the
        /// navigator replaces it through the out argument when the window opens.
        /// </summary>
        void ShowAuthenticationWindow(bool personalKeyAuth, bool windowsAuth, string machineId, bool isAuthenticationfail = false, string errormsg = "")
        {
            var hostDetail = GetConnectionModel(machineId);
            if (hostDetail == null)
                return;

            LogWriter.Debug("Showing authentication window");
            AuthenticationViewModel = new AuthenticationViewModel();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                new WindowNavigator().ShowAuthenticationWindow(hostDetail, out this.AuthenticationViewModel, GetCredentialWrapper(personalKeyAuth, windowsAuth, machineId), hostDetail.HostDetail.host_name, OnStartAuthentication, TransparentScreenNotify, OnAuthenticateWindowClosed, Global.DeepClientAppHandle, isAuthenticationfail, errormsg);
            }));
        }

        /// <summary>
        /// Settings are stored under the unprefixed id; the result is null when nothing was saved
        /// for the host.
        /// </summary>
        SessionSettingAuthentication GetSessionSettingAuthentication(string machineId)
        {
            machineId = machineId.Replace(HostMachineIDPrefix, string.Empty);
            SessionSettingAuthentication auth = null;

            SessionSetting sessionSetting = new SessionSetting();
            ViewerStorageFactory.DefaultStorage.GetSessionSetting(machineId, ref sessionSetting);
            if (sessionSetting != null && sessionSetting.Authentication != null)
                auth = sessionSetting.Authentication;

            if (auth != null)
                LogWriter.Debug("Session setting authentication file read successfully");

            return auth;
        }

        /// <summary>
        /// The Windows section starts expanded only when personal-key sign-in is not offered;
        /// remember-me defaults to on when nothing is saved for the host.
        /// </summary>
        LoginCredentialWrapper GetCredentialWrapper(bool enalePersonalKeyAuth, bool enaleWindowsAuth, string machineId)
        {
            SessionSettingAuthentication auth = GetSessionSettingAuthentication(machineId);

            return new LoginCredentialWrapper()
            {
                IsPersonalKeyAuthRequired = enalePersonalKeyAuth,
                IsWindowsAuthRequired = enaleWindowsAuth,
                WindowsAuthExpanded = !enalePersonalKeyAuth,
                IsRememberme = (auth != null) ? auth.Remember : true,
                MachineId = machineId
            };
        }

        /// <summary>
        /// Runs when the user closes the window. An earlier failed attempt wipes saved secrets, the
        /// item returns to idle with its progress text hidden, and a cancel is reported;
        /// FTUConnectionInProgress is read for that report before it is cleared. In web launcher
        /// flow the app then exits.
        /// </summary>
        void OnAuthenticateWindowClosed()
        {
            if (selectedConnectionItem != null)
            {
                clearSessionOnAuthWindowClose();
                selectedConnectionItem.ConnectionStatus = 0;
                if (selectedConnectionItemWrapper != null)
                {
                    selectedConnectionItemWrapper.ShowConnectionProgressMessage = false;
                }
                SendDeepIntegrationMsg(selectedConnectionItem.FTUConnectionInProgress ? DeepIntegrationOutMessage.FTUAuthenticationCancelled : DeepIntegrationOutMessage.ConnectRequestCancelled, selectedConnectionItem.HostDetail.machine_id);
                SetConnectionProgressFlag(isFTUClicked);
                selectedConnectionItem.FTUConnectionInProgress = false;
                ExitWeblauncher();
            }
        }

        /// <summary>
        /// After a failed attempt, saves a remember-me entry with no secrets through
        /// OnAuthenticationSuccess, replacing stored credentials so the next remember-me check
        /// finds none and shows the window again.
        /// </summary>
        private void clearSessionOnAuthWindowClose()
        {
            if (isAuthenticationWindowInitialized() && this.AuthenticationViewModel.IsAuthenticationfailed())
            {
                credentialLatest = new LoginCredentialWrapper();
                credentialLatest.MachineId = selectedConnectionItem.HostDetail.machine_id;
                credentialLatest.IsRememberme = true;
                OnAuthenticationSuccess(selectedConnectionItem.HostDetail.machine_id);
            }
        }

        /// <summary>
        /// Called by the window with the entered credentials. If the host has left the list the
        /// window shows an error; otherwise timing and the reply wait restart, the credentials are
        /// kept for saving on success, and the launch runs as connect or transfer according to
        /// isFTUClicked.
        /// </summary>
        void OnStartAuthentication(LoginCredentialWrapper authenticated)
        {
            LogWriter.Info("Authentication completed successfully. proceeding with start host command");
            ConnectionItemModel connInfo = GetConnectionModel(authenticated.MachineId);
            if (connInfo == null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string errMsg = ResourceLoader.Instance.LoadString("RemoteMachineNotAvailable");
                    AuthenticationViewModel?.SetErrorMessage(errMsg);
                }));
                return;
            }
            timerConnection = DateTime.Now;
            SetResponseAwaiting(connInfo);
            credentialLatest = authenticated;
            LaunchHostFTU(connInfo, authenticated.PersonalKeyEncrypted, authenticated.UserNameEncrypted, authenticated.PasswordEncrypted, isFTUClicked, GetSessionkey(connInfo.HostDetail.machine_id));
        }

        /// <summary>
        /// Incremental updates merge into the current items instead of rebuilding from an empty
        /// list.
        /// </summary>
        private void ViewerService_OnIncrementalHostRefreshed(HostMachineModel hostList)
        {
            setHostDetails(hostList, connections, true);
        }

        /// <summary>
        /// Persists the new settings and reads them back so the in-memory copy matches storage; for
        /// sub users, button visibility is refreshed and the change is pushed to each open viewer
        /// and its host.
        /// </summary>
        private void ViewerService_OnUserComputerSettingRefreshed(UserComputerSettingModel setting)
        {
            try
            {
                lock (userWebSettings)
                {
                    ViewerStorageFactory.DefaultStorage.SetUserComputerSetting(toUserComputerSetting(setting));

                    ViewerStorageFactory.DefaultStorage.GetUserComputerSetting(out UserComputerSetting);
                    if (isSubUser())
                    {
                        SetChatFTURestartStatus();
                        HandleUserComputerSettingChange();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception occurred at ViewerService_OnUserComputerSettingRefreshed" + e.Message);
            }
        }

        /// <summary>
        /// Case-insensitive match on the "sub user" type.
        /// </summary>
        private bool isSubUser()
        {
            return (UserTypeInfo != null) && !string.IsNullOrWhiteSpace(UserTypeInfo.UserType) && UserTypeInfo.UserType.ToLower().Equals("sub user");
        }

        /// <summary>
        /// For each item with an open viewer pipe, rewrites FileTransfer in a copy according to
        /// that host's policy and file-transfer flag, sends the copy to the viewer and notifies the
        /// host. The copy is shared across items, but FileTransfer is reassigned before each send.
        /// Transfer clients are then aborted if transfers are now off.
        /// </summary>
        private void HandleUserComputerSettingChange()
        {
            UserComputerSetting updatedSetting = UserComputerSetting.copy();

            connections.FindAll(x => x.PipeServerStream != null).ForEach(pipe =>
            {
                updatedSetting.FileTransfer = SystemUtils.SetEnableFileTransferMode(pipe.IsPolicy, UserComputerSetting.FileTransfer == "1", pipe.EnableFileTransfer).ToString();
                WriteToPipe(pipe, CalvaBexPerformanceGeneralCommands.UserWebSettingChanged, updatedSetting.ToString());
                Task.Run(async () => { await viewerService.SendUserWebSettingChange(pipe.HostDetail.machine_id, pipe.HostDetail.username, isRemotePrintEnabled()); });
            });

            AbortFTUClients();
        }

        /// <summary>
        /// A "0" file-transfer setting aborts every transfer client started by this viewer.
        /// </summary>
        private void AbortFTUClients()
        {
            if (UserComputerSetting.FileTransfer == "0")
                rpcAppFTUConnector.AbortFTUClients(viewerService.GetMachineId());
        }

        /// <summary>
        /// Integration mode reports over the pipe, then closes the main window at level 0 or exits
        /// the app at higher levels; outside integration mode the owner forces a logout.
        /// </summary>
        void OnInvalidTokenReceived()
        {
            try
            {
                if (Global.IntegrationMode)
                {
                    // Invalid token. Authentication to proxyserver failed
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.InvalidToken, string.Empty);
                    LogWriter.Info("Exiting the application due to error code 406 received");
                    if (Global.IntegrationLevel == 0)
                    {
                        MainWindowViewModel.CloseMainWindowOnSettingsMode();
                    }
                    else
                    {
                        ExitApp();
                    }
                }
                else
                {
                    ForceLogOutAction?.Invoke();
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in invalid token: " + e.Message);
            }
        }

        /// <summary>
        /// Stops each viewer pipe, flags the integration listener loop to end, closes its pipe and
        /// forgets the client handle; an exception is logged rather than thrown.
        /// </summary>
        void ClosePipeStreamObjetcs()
        {
            try
            {
                if (connections != null)
                {
                    connections.ForEach(x => StopPipeServer(x));
                }

                isDeepIntegrationPipeDisconnected = true;
                if (DeepIntegrationPipeServer != null)
                {
                    DeepIntegrationPipeServer.Close();
                }

                Global.DeepClientAppHandle = null;
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in closing the named pipe connection: " + e.Message);
            }
        }
        /// <summary>
        /// Flips the item's flag and disables the locally installed host through StorageFactory.
        /// </summary>
        void OnDisableNowClicked(object param)
        {
            ConnectionItemModel connInfo = (ConnectionItemModel)param;
            connInfo.IsDisableNow = !connInfo.IsDisableNow;
            StorageFactory.DefaultStorage.EnableHost(false);
        }

        /// <summary>
        /// Runs on the dispatcher because the flags are bound; a missing parameter counts as false.
        /// </summary>
        private void ViewerService_OnGetHostFeatures(ReceiveMessageModel receiveData)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectionItemModel connInfo = GetConnectionModel(receiveData.from_machine_id);
                if (connInfo != null)
                {
                    Dictionary<string, string> dicconnect = receiveData.getParams();
                    connInfo.IsChatShow = ReceiveMessageModel.GetBoolParam(dicconnect, "enableChat", false);
                    connInfo.IsFTUShow = ReceiveMessageModel.GetBoolParam(dicconnect, "enableFT", false);
                    connInfo.IsRestartShow = ReceiveMessageModel.GetBoolParam(dicconnect, "enableRestart", false);
                }
            }));
        }

        /// <summary>
        /// The host accepted the transfer request. When authentication was required and the wait
        /// already ended, the late reply is dropped as a timeout; otherwise the wait is cleared,
        /// the transfer client starts and the credentials are saved.
        /// </summary>
        void ViewerService_OnFTUStarted(ReceiveMessageModel receiveData)
        {
            SetConnectionProgressFlag(isFTUClicked);
            ConnectionItemModel connInfo = GetConnectionModel(receiveData.from_machine_id);
            resetPermissionMsg(connInfo);

            if (connInfo.IsAuthRequiredFTU && IsTimeout(receiveData, ref connInfo, true))
            {
                connInfo.FTUConnectionInProgress = false;
                return;
            }
            ClearResponseAwaiting(connInfo);
            startChatFTU(receiveData, false);
            OnAuthenticationSuccess(receiveData.from_machine_id);
        }

        void ViewerService_OnChatStarted(ReceiveMessageModel receiveData)
        {
            startChatFTU(receiveData, true);
        }

        /// <summary>
        /// Starts a chat or transfer client for the host named by the reply. The client machine id
        /// gets "_Chat" or "_download", e.g. "M1" becomes "M1_Chat". The transfer path also records
        /// the session key and marks the item connected, and each path reports its start over the
        /// pipe; errors are logged.
        /// </summary>
        void startChatFTU(ReceiveMessageModel receiveData, bool isChat)
        {
            try
            {
                Dictionary<string, string> dicconnect = receiveData.getParams();
                if (!dicconnect.ContainsKey("serverUrl") && !dicconnect.ContainsKey("machineId"))
                    return;

                string serverUrl = dicconnect["serverUrl"];
                string machineId = dicconnect["machineId"];
                if (string.IsNullOrWhiteSpace(serverUrl) && string.IsNullOrWhiteSpace(machineId))
                    return;

                string connectionId = ReceiveMessageModel.GetStringParam(dicconnect, "connectionId", "");
                string hostVersion = ReceiveMessageModel.GetStringParam(dicconnect, "hostVersion", "");

                RpcAppChatFTUStartParam chatFTustartParam = new RpcAppChatFTUStartParam();
                chatFTustartParam.ReferenceID = receiveData.from_machine_id;
                chatFTustartParam.Server = serverUrl;
                chatFTustartParam.MachineId = machineId + (isChat ? "_Chat" : "_download");
                chatFTustartParam.Token = this.viewerService.ConnectionData.Token;
                chatFTustartParam.ConnectionId = connectionId;

                var hostDetail = GetConnectionModel(chatFTustartParam.ReferenceID);
                if (hostDetail != null)
                {
                    chatFTustartParam.TokenOwner = viewerService.ConnectionData.GetTokenOwner();
                    chatFTustartParam.UserName = hostDetail.HostDetail.username;
                    if (isChat)
                    {
                        chatFTustartParam.HostName = hostDetail.HostDetail.host_name;
                        chatFTustartParam.RemoteVersion = hostVersion;
                        chatFTustartParam.RemoteOS = PlatformInfo.GetPlatformType(hostDetail.HostDetail.host_os);
                        rpcAppChatConnector.startChatAppClient(chatFTustartParam);
                        hostDetail.IsChatConnected = true;
                        SendDeepIntegrationMsg(DeepIntegrationOutMessage.ChatStarted, hostDetail.HostDetail.machine_id);
                    }
                    else
                    {
                        chatFTustartParam.HostName = GetHostName(chatFTustartParam.ReferenceID);
                        chatFTustartParam.RemoteVersion = hostVersion;
                        chatFTustartParam.ViewerName = GetViewerName();
                        chatFTustartParam.RemoteOS = PlatformInfo.GetPlatformType(hostDetail.HostDetail.host_os);
                        AddtoSessionlist(receiveData.from_machine_id, dicconnect);
                        rpcAppFTUConnector.startFTUAppClient(chatFTustartParam);
                        hostDetail.FTUConnectionInProgress = false;
                        hostDetail.IsFTUConnected = true;
                        SendDeepIntegrationMsg(DeepIntegrationOutMessage.FTUStarted, hostDetail.HostDetail.machine_id);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in chat ftu launching: " + e.Message);
            }
        }

        /// <summary>
        /// Empty when the id is not listed.
        /// </summary>
        private string GetHostName(string machineId)
        {
            var model = this.connections.Find(m => m.HostDetail.machine_id == machineId);
            if (model != null)
            {
                return model.HostDetail.host_name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Ignored while a transfer request is pending or the viewer executable is missing. The
        /// progress text is shown only for an online, idle, non-local item, the same test
        /// ConnectionActivity applies.
        /// </summary>
        void OnConnectClicked(object param)
        {
            if (isFTUClickOnProgress || !IsCodecAppExists())
                return;

            ConnectionItemModelWrapper connInfoModel = (ConnectionItemModelWrapper)param;
            if (connInfoModel == null)
                return;

            timerConnection = DateTime.Now;
            ConnectionItemModel connInfo = connInfoModel.ConnectionItem;
            setIsSelect(connInfoModel);
            if (connInfo.IsOnline)
            {
                if ((connInfo.ConnectionStatus == 0) && !connInfo.IsMyComputer)
                {
                    connInfoModel.ShowConnectionProgressMessage = true;
                }
            }
            ConnectionActivity(connInfo);
        }

        /// <summary>
        /// Any authentication window closes first; the warning itself appears only without an
        /// integration pipe, because integration clients receive the status over the pipe instead.
        /// </summary>
        private void ShowRpcMessageBox(string msg)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    AuthenticationViewModel?.CloseOnAuthenticated();
                    if (DeepIntegrationPipeServer == null)
                    {
                        new WindowNavigator().ShowConfirmationWindow(ResourceLoader.Instance.LoadString("Warning"), ResourceLoader.Instance.LoadString(msg), null, TransparentScreenNotify, Global.DeepClientAppHandle, true, false, ResourceLoader.Instance.LoadString("OK"));
                    }
                }));
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception while showing RpcMessage box" + e.Message);
            }
        }

        /// <summary>
        /// Reports ConnectionNotReady and warns when the viewer executable or its supporting files
        /// are missing.
        /// </summary>
        private bool IsCodecAppExists()
        {
            if (!rpcAppConnector.IsCodecFileExists())
            {
                LogWriter.Info($"Codec application or supporting files are missing in the RpcAPP folder path");
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionNotReady, string.Empty);
                ShowRpcMessageBox("CodecExeMissingMessage");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts only on an online, idle (status 0), non-local item; any other item gets its reason
        /// reported by setDeepIntegrationConnectionMsgs. The executable is re-checked for
        /// integration levels other than 0, since pipe requests reach this method without passing
        /// OnConnectClicked. Per-attempt state is reset, the item moves to status 1, and the launch
        /// goes out at once.
        /// </summary>
        private void ConnectionActivity(ConnectionItemModel connInfo)
        {
            if (connInfo.IsOnline && (connInfo.ConnectionStatus == 0) && !connInfo.IsMyComputer)
            {
                if (Global.IntegrationLevel == 0 || IsCodecAppExists())
                {
                    LogWriter.Info("Connect Launch start");

                    isConnectClickOnProgress = true;
                    isFTUClickOnProgress = false;
                    credentialLatest = null;
                    isFTUClicked = false;

                    this.AuthenticationViewModel = null;

                    connInfo.LogSesionId = string.Empty;
                    connInfo.ConnectionStatus = 1;
                    connInfo.StartTime = string.Empty;
                    connInfo.ConnectionType = "TCP";
                    connInfo.ConnectionIndication = 0;
                    connInfo.ConnectionIndication = 1;
                    connInfo.ConnectionProgressMessage = ResourceLoader.Instance.LoadString("Connecting...");
                    connInfo.ProcessId = 0;

                    resetPermissionMsg(connInfo);
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.Connecting, connInfo.HostDetail.machine_id);

                    // checkforAuthentication arms the reply wait and returns false, so the launch
                    // goes straight out without credentials.
                    if (!checkforAuthentication(connInfo, false))
                    {
                        LogWriter.Info("Authentication is not required. proceeding with start host command");
                        connInfo.IsAuthRequiredCodec = false;
                        LaunchHostFTU(connInfo, string.Empty, string.Empty, string.Empty, false, GetSessionkey(connInfo.HostDetail.machine_id));
                    }
                    else
                    {
                        connInfo.IsAuthRequiredCodec = true;
                    }
                }
            }
            else
            {
                setDeepIntegrationConnectionMsgs(connInfo);
            }
        }

        /// <summary>
        /// Hides any permission text left from an earlier attempt.
        /// </summary>
        private void resetPermissionMsg(ConnectionItemModel connInfo)
        {
            connInfo.IsShowPermissionMsg = false;
            connInfo.PermissionStatus = string.Empty;
        }

        private bool checkforAppRunning(string machineId, bool isFTU)
        {
            if (isFTU)
                return rpcAppConnector.IsAppRunning(machineId);
            else
                return rpcAppFTUConnector.IsAppRunning(machineId);
        }

        /// <summary>
        /// Unlike the stream overload, a missing pipe is skipped without logging.
        /// </summary>
        public void WriteToPipe(ConnectionItemModel connection, CalvaBexPerformanceGeneralCommands command, string msg)
        {
            try
            {
                if (connection.PipeServerStream != null)
                {
                    string newmsg = ((int)command) + "|" + msg;
                    var outBytes = Encoding.ASCII.GetBytes(newmsg);
                    connection.PipeServerStream.WriteAsync(outBytes, 0, outBytes.Length);
                    LogWriter.Info($"Message send to {connection.HostDetail.host_name} pipe: " + newmsg);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error($"Exception in writing to pipe: " + e.Message);
            }
        }

        /// <summary>
        /// Sends a chat request when none is pending or the last one is over 30 seconds old; e.g.
        /// sent at 10:00:00, a click at 10:00:20 only reports "in progress" and one at 10:00:31
        /// sends again.
        /// </summary>
        void OnChatClicked(object param)
        {
            if (!rpcAppChatConnector.IsChatExists())
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionNotReadyChat, string.Empty);
                ShowRpcMessageBox("ChatExeMissingMessage");
                return;
            }

            ConnectionItemModel connInfo = (ConnectionItemModel)param;
            if ((!connInfo.ChatConnectionInProgress) || (DateTime.Now.Subtract(connInfo.ChatSendTime).TotalSeconds > 30))
            {
                connInfo.ChatSendTime = DateTime.Now;
                connInfo.ChatConnectionInProgress = true;
                Task.Run(async () =>
                {
                    await StartChat(connInfo.HostDetail.machine_id, connInfo.HostDetail.username);
                });
            }
            else
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.ChatConnectionInProgress, connInfo.HostDetail.machine_id);
            }
        }
        /// <summary>
        /// Reports not-ready and warns when the transfer client is missing.
        /// </summary>
        private bool IsTransferClientExists()
        {
            if (!rpcAppFTUConnector.IsFTUClientExists())
            {
                LogWriter.Error($"Tranfer Client is missing in the installed path");
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionNotReadyFTU, string.Empty);
                ShowRpcMessageBox("TransferClientExeMissingMessage");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Ignored while a connect is pending; otherwise the wrapper becomes the selection and
        /// stale permission text is cleared.
        /// </summary>
        void OnFileTransferClicked(object param)
        {
            if (isConnectClickOnProgress)
                return;
            try
            {
                isConnectClickOnProgress = false;
                credentialLatest = null;
                ConnectionItemModelWrapper connInfoModel = (ConnectionItemModelWrapper)param;
                selectedConnectionItemWrapper = connInfoModel;
                resetPermissionMsg(connInfoModel.ConnectionItem);
                FileTransferActivity(connInfoModel.ConnectionItem);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in file transfer button click: " + e.Message);
            }
        }
        /// <summary>
        /// Same 30-second re-send rule as chat, keyed on FTUSendTime. A new request sets the
        /// in-progress flags, arms the reply wait and launches in transfer mode; an offline, local
        /// or still-pending item instead gets its reason reported by setDeepIntegrationFTUMsgs.
        /// </summary>
        private void FileTransferActivity(ConnectionItemModel ctn)
        {
            selectedConnectionItem = ctn;
            if (ctn.IsOnline)
            {
                if (!ctn.IsMyComputer)
                {
                    if (!selectedConnectionItem.FTUConnectionInProgress || (DateTime.Now.Subtract(selectedConnectionItem.FTUSendTime).TotalSeconds > 30))
                    {
                        if (!IsTransferClientExists())
                            return;

                        selectedConnectionItem.FTUSendTime = DateTime.Now;
                        selectedConnectionItem.FTUConnectionInProgress = true;
                        isFTUClickOnProgress = true;

                        isFTUClicked = true;

                        if (!checkforAuthentication(selectedConnectionItem, true))
                        {
                            LogWriter.Info("FTU Authentication is not required. proceeding with start host command");
                            selectedConnectionItem.IsAuthRequiredFTU = false;
                            LaunchHostFTU(selectedConnectionItem, string.Empty, string.Empty, string.Empty, true, GetSessionkey(selectedConnectionItem.HostDetail.machine_id));
                        }
                        else
                        {
                            selectedConnectionItem.IsAuthRequiredFTU = true;
                        }
                        return;
                    }
                }
            }
            setDeepIntegrationFTUMsgs(ctn);
            LogWriter.Info("Not proceeding with the ftu connection request as previous connection request already in progress");
        }

        /// <summary>
        /// The parameter text is the mode: "normal", or anything else for the other mode. The
        /// confirmation text reads selectedConnectionItem, so callers set it first.
        /// </summary>
        void OnRestartClicked(object param)
        {
            restartMode = param.ToString();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                new WindowNavigator().ShowConfirmationWindow(
                   ResourceLoader.Instance.LoadString("RestartRemoteComputer"),
                    setRestartMessage(restartMode),
                    OnRestartConfirmed, TransparentScreenNotify, Global.DeepClientAppHandle, true, true, "");
            }));
        }

        /// <summary>
        /// Builds the question with the target name, then the warning and the proceed prompt on
        /// separate lines.
        /// </summary>
        string setRestartMessage(string restartMode)
        {
            StringBuilder messagebox = new StringBuilder();
            string msg = restartMode == "normal" ? ResourceLoader.Instance.LoadString("DoYouWishRestart") : ResourceLoader.Instance.LoadString("DoYouWishRestartinSafemode");
            messagebox.Append(msg);
            messagebox.Append(" ");
            messagebox.Append(selectedConnectionItem.ComputerName);
            messagebox.Append("?");
            messagebox.AppendLine();
            messagebox.Append(ResourceLoader.Instance.LoadString("RetartConfirmationMsg"));
            messagebox.AppendLine();
            messagebox.Append(ResourceLoader.Instance.LoadString("DoYouWishProceed"));

            return messagebox.ToString();
        }

        /// <summary>
        /// Sends mode 0 for "normal" and 1 otherwise.
        /// </summary>
        void OnRestartConfirmed()
        {
            Task.Run(async () =>
            {
                await SendRestart(selectedConnectionItem.HostDetail.machine_id,
                    selectedConnectionItem.HostDetail.username, restartMode == "normal" ? 0 : 1);
            });
        }
        async Task SendRestart(string hostMachineID, string hostUserName, int restartMode)
        {
            await this.viewerService.SendRestart(hostMachineID, hostUserName, restartMode);
        }

        /// <summary>
        /// Adds the enterprise sign-in and transfer settings, which are empty for other users.
        /// </summary>
        async Task StartFileTransfer(string hostMachineID, string hostUserName, string personalKey, string winuserName, string winPassword, bool isFTU,
            string sessionKey, string connectionId, string viewerIP, string hostName)
        {
            await this.viewerService.SendStartFileTransfer(hostMachineID, hostUserName,
            isAuthNeeded(), personalKey, winuserName, winPassword,
            isFTU, sessionKey, connectionId, viewerIP, hostName,
            isFileTransferEnabled());
        }
        void OnFiltered(object param)
        {
            FilterSelected = param.ToString();
            OnSearch();
        }
        /// <summary>
        /// A new connection id is generated for every chat request.
        /// </summary>
        async Task StartChat(string hostMachineID, string hostUserName)
        {
            await this.viewerService.SendStartChat(hostMachineID, hostUserName, GetConnectionId(), GetViewerName());
        }

        /// <summary>
        /// Selects the item and opens its extra menu; OnTopGridMouseEnter closes it again.
        /// </summary>
        void OnExtrtaClicked(object param)
        {
            ConnectionItemModelWrapper connInfoModel = (ConnectionItemModelWrapper)param;
            setIsSelect(connInfoModel);
            connInfoModel.ShowExtra = true;
        }

        /// <summary>
        /// Sets both the wrapper and the item selection that later handlers, such as restart and
        /// the authentication window close, read.
        /// </summary>
        void setIsSelect(ConnectionItemModelWrapper connectionWrapper)
        {
            selectedConnectionItemWrapper = connectionWrapper;
            selectedConnectionItem = connectionWrapper.ConnectionItem;
            if (!selectedConnectionItem.IsSelect)
                selectedConnectionItem.IsSelect = true;
        }

        /// <summary>
        /// Passes the enterprise sign-in, transfer and remote print settings and the viewer name
        /// along with the credentials.
        /// </summary>
        async Task Launch(string hostMachineID, string userName, string personalKey,
            string winuserName, string winPassword, bool isFTU, string sessionKey, string connectionId, string hostName)
        {
            LogWriter.Info("Launch start");

            await this.viewerService.Launch(hostMachineID, userName, isAuthNeeded(), personalKey,
                                                winuserName, winPassword, isFTU, sessionKey, connectionId, ViewerPublicIPAddress, hostName, isFileTransferEnabled(),
                                                isRemotePrintEnabled(), GetViewerName());
        }

        /// <summary>
        /// Keeps only the credential the user was editing: with the personal key field focused the
        /// Windows name and password are blanked, with the user name field focused the key is
        /// blanked. With no window the values pass unchanged, and exceptions are swallowed.
        /// </summary>
        void CheckFocus(ref string winuserName, ref string winPassword, ref string personalKey)
        {
            try
            {
                if (AuthenticationViewModel?.IsPersonalKeyFocus == true)
                {
                    if ((!string.IsNullOrWhiteSpace(winuserName)) || (!string.IsNullOrWhiteSpace(winPassword)))
                    {
                        winuserName = string.Empty;
                        winPassword = string.Empty;
                    }
                }
                else if (AuthenticationViewModel?.IsUserNameFocus == true)
                {
                    if (!string.IsNullOrWhiteSpace(personalKey))
                    {
                        personalKey = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Empty for non-enterprise users, otherwise the stored setting.
        /// </summary>
        string isFileTransferEnabled()
        {
            try
            {
                return IsEnterpriseUser() ? UserComputerSetting.FileTransfer : string.Empty;
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in isFileTransferEnabled: " + e.Message);
            }
            return string.Empty;
        }

        string isRemotePrintEnabled()
        {
            try
            {
                if (IsEnterpriseUser())
                {
                    return UserComputerSetting.RemotePrint;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in isRemotePrintEnabled: " + e.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Also empty in attended access flow.
        /// </summary>
        string isAuthNeeded()
        {
            if (IsEnterpriseUser() && !Global.AttendedAccessflow)
                return UserComputerSetting.SysAuth;
            return string.Empty;
        }

        /// <summary>
        /// Unknown machines are ignored; otherwise the attempt is reported, reset and warned about
        /// on the dispatcher.
        /// </summary>
        void ViewerService_OnHostNotReady(string hostMachineId)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Not dismiss the authentication window
                var conn = GetConnectionModel(hostMachineId);
                if (conn != null)
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostNotReady, hostMachineId);
                    StopConnectionFlow(hostMachineId);
                    ClearResponseAwaiting(conn);
                    SetConnectionProgressFlag(isFTUClicked);
                    ShowRpcMessageBox("RemoteMachineNotReady");
                }
            }));
        }
        /// <summary>
        /// Unlike the host case, the warning shows even when the machine is no longer listed.
        /// </summary>
        void ViewerService_OnBrokerNotReady(string hostMachineId)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var conn = GetConnectionModel(hostMachineId);
                if (conn != null)
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.BrokerNotReady, hostMachineId);
                    StopConnectionFlow(hostMachineId);
                    ClearResponseAwaiting(conn);
                    SetConnectionProgressFlag(isFTUClicked);
                }
                ShowRpcMessageBox("BrokerNotReady");
            }));
        }

        /// <summary>
        /// Without an integration pipe a blocking message box names the host; the name is blank
        /// when the machine is no longer listed.
        /// </summary>
        void ViewerService_OnInvalidTokenResponse(string hostMachineId)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var conn = GetConnectionModel(hostMachineId);
                // stop connection flow - Check if any active authentication remember me connected loop flow
                if (conn != null)
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostInvalidToken, hostMachineId);
                    StopConnectionFlow(hostMachineId);
                    ClearResponseAwaiting(conn);
                    SetConnectionProgressFlag(isFTUClicked);
                }
                if (DeepIntegrationPipeServer == null)
                {
                    StringBuilder textMsg = new StringBuilder();
                    string hostInvalid = ResourceLoader.Instance.LoadString("HostInvalidToken");
                    string hostPls = ResourceLoader.Instance.LoadString("HostInvalidTokenReLogin");
                    textMsg.Append(hostInvalid + " ");
                    textMsg.Append(conn?.HostDetail.host_name + ". ");
                    textMsg.Append(hostPls);
                    MessageBox.Show(textMsg.ToString(), "HelpDesk Performance", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }));
        }

        /// <summary>
        /// The host asked this viewer to end. The chat client is closed through its named event,
        /// the transfer client keyed "&lt;host id&gt;_&lt;viewer id&gt;" is aborted, and the viewer
        /// receives the abort event; item teardown follows once the viewer process exit is
        /// reported.
        /// </summary>
        void ViewerService_OnCodecViewerExitReceived(string hostMachineId)
        {
            ConnectionItemModel info = GetConnectionModel(hostMachineId);
            if (info != null)
            {
                CloseChatApp(hostMachineId);
                if (info.IsFTUConnected)
                {
                    rpcAppFTUConnector.AbortFTUClient(info.HostDetail.machine_id + "_" + viewerService.GetMachineId());
                }
                SetCodecExitEvent(info, getCodecAbortEventName());
            }
        }

        /// <summary>
        /// Acts only while a chat client for the host is running.
        /// </summary>
        private void CloseChatApp(string hostMachineId)
        {
            if (rpcAppChatConnector.IsAppRunning(GetChatMachineId(hostMachineId)))
            {
                var conn = GetConnectionModel(hostMachineId);
                if (conn != null)
                {
                    conn.IsChatConnected = false;
                    SetChatExitEvent(GetChatMachineId(hostMachineId));
                }
            }
        }

        /// <summary>
        /// Going offline quits the proxy connection and its loops; coming back tells the service,
        /// reconnects and re-queries the public address.
        /// </summary>
        void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                IsOnline = e.IsAvailable;
                NetworkChangeNotify?.Invoke(IsOnline);
                ShowWaitStatus = IsOnline;
                if (!IsOnline)
                {
                    LogWriter.Info("Network lost Closing connection");
                    QuitConnection();
                }
                else
                {
                    LogWriter.Info("Network restored. Connecting back");
                    this.viewerService.NetworkAvailabilityChanged();
                    RestartConnection();
                }
            }
            catch (Exception c)
            {
                LogWriter.Error("Exception in network availability change: " + c.Message);
            }
        }

        /// <summary>
        /// Acts only with valid registration and a live network. bQuitReConnection is cleared after
        /// QuitConnection, which sets it; in the other order the new reconnect thread would stop at
        /// once.
        /// </summary>
        void OnWebSocketClosed()
        {
            LogWriter.Debug("OnWebSocketClosed");
            try
            {
                if (IsRegistrationValid)
                {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        LogWriter.Info("Reconnecting on WebSocket Close...");
                        ShowWaitStatus = IsOnline;
                        QuitConnection();
                        viewerService.RestartService();
                        bQuitReConnection = false;
                        Thread threadWSClosed = new Thread(ReConnectToProxyServerThread);
                        threadWSClosed.IsBackground = true;
                        threadWSClosed.Start();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in webSocket closed: " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilding runs on a thread-pool task rather than inside the service callback.
        /// </summary>
        void ViewerService_OnHostRefreshed(HostMachineModel obj)
        {
            if (obj != null)
            {
                Task.Run(() =>
                {
                    SetHostList(obj);
                });
            }
        }
        #endregion

        /// <summary>
        /// bQuitConnection is cleared before threads start so their loops run, and registration is
        /// reloaded so ConnectionData is current. Without a network nothing starts, and the
        /// availability handler reconnects later.
        /// </summary>
        void ConnectToProxyServer()
        {
            try
            {
                LogWriter.Debug("ConnectToProxyServer");
                bQuitConnection = false;
                getRegistrationData();
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    StartThreads();
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in Connection proxyserver thread start: " + e.Message);
            }
        }
        /// <summary>
        /// Registration supplies the shown email address and the service's connection data; nothing
        /// changes when storage returns null.
        /// </summary>
        void getRegistrationData()
        {
            CalvaBex.Common.RegistrationData registration = GetRegistrationData();
            if (registration != null)
            {
                EmailAddress = registration.EmailAddress;
                viewerService.ConnectionData = registration;
            }
        }
        #region DataConversion
        /// <summary>
        /// A full refresh starts from an empty working list, so hosts absent from the new list drop
        /// out, while passing the current list as temp lets existing items keep their state.
        /// </summary>
        void SetHostList(HostMachineModel hostList)
        {
            List<ConnectionItemModel> temp = connections;
            this.connectionsTemp = new List<ConnectionItemModel>();
            setHostDetails(hostList, temp);
        }

        /// <summary>
        /// Per host: the item for the locally installed host is marked as this computer, the id
        /// gets its prefix, an existing item with that id is reused or a new one made, and status
        /// and online state are derived. The list is then sorted by status and name, this computer
        /// is moved to the top, the result is swapped in under the lock, and groups are rebuilt or
        /// user plan data fetched first.
        /// </summary>
        void setHostDetails(HostMachineModel hostList, List<ConnectionItemModel> temp, bool isIncremental = false)
        {
            try
            {
                string hostMachineIdWithoutPrefix = GetHostMachineId();
                bool isDeleteNeeded = false;

                foreach (var hostDtl in hostList.host_details)
                {
                    bool isAddNeeded = true;
                    // Compared against the raw id, before the prefix is added below.
                    isDeleteNeeded = hostDtl.machine_id == hostMachineIdWithoutPrefix;
                    hostDtl.machine_id = HostMachineIDPrefix + hostDtl.machine_id;
                    ConnectionItemModel tempInfo = temp.Find(c => c.HostDetail.machine_id == hostDtl.machine_id);
                    ConnectionItemModel connInfo;
                    if (tempInfo != null)
                    {
                        connInfo = tempInfo;
                    }
                    else
                    {
                        connInfo = new ConnectionItemModel();
                    }

                    connInfo.ComputerName = hostDtl.host_name;
                    if (hostDtl.host_status == "0") // offline - do not show connect button
                    {
                        connInfo.ConnectionButtonVisibility = Visibility.Collapsed;
                    }
                    connInfo.HostDetail = hostDtl;
                    if (rpcAppConnector.IsAppRunning(hostDtl.machine_id))
                    {
                        connInfo.ConnectionStatus = 2;
                    }
                    else
                    {
                        // A pending connect (1) survives refreshes; otherwise status falls back to
                        // 0 when no viewer runs for the host.
                        connInfo.ConnectionStatus = connInfo.ConnectionStatus == 1 ? 1 : 0;
                    }
                    // Online only for host_os "1" or "2" together with host_status "1" or "2";
                    // e.g. host_os "1" with host_status "0" is offline.
                    connInfo.IsOnline = (((hostDtl.host_os == "1") || (hostDtl.host_os == "2")) && ((hostDtl.host_status == "1") || (hostDtl.host_status == "2")));

                    connInfo.IsMyComputer = isDeleteNeeded;
                    // Reattaches a replacement item to the pipe of a viewer that is still running.
                    setPipefromConnectionBackup(connInfo);
                    lock (connectiondataAccessLock)
                    {
                        if (!isIncremental)
                        {
                            int index = connectionsTemp.FindIndex(c => c.HostDetail.machine_id == hostDtl.machine_id);
                            if (index < 0)
                                connectionsTemp.Add(connInfo);
                            else
                                connectionsTemp[index] = connInfo;
                        }
                        else
                        {
                            int index = connectionsTemp.FindIndex(c => c.HostDetail.machine_id == hostDtl.machine_id);
                            if (index >= 0)
                            {
                                if (isAddNeeded)
                                    connectionsTemp[index] = connInfo;
                                else
                                    connectionsTemp.RemoveAt(index);
                            }
                            else
                            {
                                if (isAddNeeded)
                                    connectionsTemp.Add(connInfo);
                            }
                        }
                    }
                }

                // Sorts status strings descending, so "2" before "1" before "0", then names
                // ascending.
                connectionsTemp = connectionsTemp.OrderByDescending(o => o.HostDetail.host_status).ThenBy(x => x.HostDetail.host_name).ToList();
                ReArrangeMyComputerPosition();

                lock (connectiondataAccessLock)
                {
                    connections = connectionsTemp;
                    canStartDeepIntegration();
                }

                if (UserTypeInfo == null)
                {
                    isLoading = true;
                    GetUserType();
                }
                else
                {
                    isLoading = false;
                    GetGroupList(isIncremental);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in setting host details: " + e.Message);
            }
        }

        /// <summary>
        /// A newly created item for a host with a running viewer gets that viewer's pipe from the
        /// backup, so status messages and setting pushes still reach it.
        /// </summary>
        private void setPipefromConnectionBackup(ConnectionItemModel item)
        {
            if (item.PipeServerStream == null)
            {
                var itemStored = GetConnectionBackup(item.HostDetail.machine_id);
                if (itemStored != null && itemStored.PipeServerStream != null)
                {
                    item.PipeServerStream = itemStored.PipeServerStream;
                }
            }
        }

        /// <summary>
        /// Only when that computer's status is "1"; it then sits first in the list.
        /// </summary>
        void ReArrangeMyComputerPosition()
        {
            try
            {
                ConnectionItemModel info = connectionsTemp.Find(x => x.IsMyComputer && (x.HostDetail.host_status == "1"));
                if (info != null)
                {
                    int index = connectionsTemp.IndexOf(info);
                    connectionsTemp.RemoveAt(index);
                    connectionsTemp.Insert(0, info);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in rearranging mycomputer position: " + e.Message);
            }
        }

        /// <summary>
        /// The group API is called only for enterprise users on a full, non-attended refresh, and a
        /// failed call keeps the previous groups; setData is queued either way. The empty-list flag
        /// is set right away from the current host list and fetched groups.
        /// </summary>
        async void GetGroupList(bool isIncremental)
        {
            try
            {
                if (IsEnterpriseUser() && !isIncremental && !Global.AttendedAccessflow)
                {
                    ObriTo.Model.GetGroupInput groupInput = new ObriTo.Model.GetGroupInput();
                    CancellationToken token = GetCancellationToken();

                    groupInput.ProxyTopic = this.viewerService.ConnectionData.UserName;

                    // Groups api
                    try
                    {
                        var response = await CommunicationManager.Instance.GetGroupListAsync(groupInput, token);
                        if (response != null && response.IsSuccess())
                        {
                            var responseAuth = ((ObriTo.Model.SuccessResponse)response).GetResponseList<ObriTo.Model.GroupResponse>();
                            groupsFetched = responseAuth.ToList();
                        }
                    }
                    catch (Exception e)
                    {
                        LogWriter.Error("Exception in computer/groups api call: " + e.Message);
                    }
                    setData();
                }
                else
                {
                    setData();
                }

                NoComputersAdded = (connections.Count == 0) && (groupsFetched.Count == 0);
                if (NoComputersAdded)
                {
                    NoComputersMessage = ResourceLoader.Instance.LoadString("NoComputersAddedYet");
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in get group api call: " + e.Message);
            }
        }

        /// <summary>
        /// Runs on the dispatcher. One group per fetched team, then the default group "-2" for
        /// hosts in no fetched team; a stable sort moves "-1" and "-2" ahead of teams, and the
        /// recent group goes first. E.g. teams A and B with a default group give default, A, B,
        /// then recent, default, A, B.
        /// </summary>
        void setData()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    List<GroupWrapper> groups = new List<GroupWrapper>();
                    groupsSaved = ViewerStorageFactory.DefaultStorage.GetGroups();

                    groupsFetched.ToList().ForEach(x =>
                    {
                        List<ConnectionItemModel> group = connections.FindAll(m => m.HostDetail.group_info == x.TeamId);
                        groups.Add(new GroupWrapper
                        {
                            Id = x.TeamId,
                            Name = x.TeamName,
                            Machines = ConnectionItemModelToWrapper(group),
                            IsExpanded = GetLastExpandedStatus(groupsSaved, x.TeamId)
                        });
                    });
                    setDefaultGroup(groups);

                    // OrderBy on a bool places false first, so the special ids precede teams while
                    // teams keep their order.
                    groups = groups.OrderBy(x => x.Id != "-1" && x.Id != "-2").ToList();
                    var recent = setRecentGroup();
                    if (recent != null)
                        groups.Insert(0, recent);

                    groupsTemp = groups;
                    SetGroupList(groupsTemp);
                    SetChatFTURestartStatus();
                    if (!string.IsNullOrWhiteSpace(Search))
                    {
                        CheckNoComputersMessage();
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Error("Exception in setting data: " + e.Message);
                }
            }));
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in setting data: " + e.Message);
            }
        }

        /// <summary>
        /// New wrappers are created on each call, wrapping the same item objects.
        /// </summary>
        List<ConnectionItemModelWrapper> ConnectionItemModelToWrapper(List<ConnectionItemModel> connectionInfos)
        {

            var wrapper = new List<ConnectionItemModelWrapper>();
            connectionInfos.ForEach(connection =>
            {
                wrapper.Add(new ConnectionItemModelWrapper(connection));
            });
            return wrapper;

        }

        /// <summary>
        /// If the first shown group is collapsed and unknown to saved state, or this is the first
        /// load, it is opened and, when new, saved as expanded.
        /// </summary>
        void checkforIsExpanded(List<GroupWrapper> groups)
        {
            try
            {
                if ((groups.Count > 0) && !groups[0].IsExpanded)
                {
                    if ((groupsSaved == null) || (!groupsSaved.Exists(x => x.Id == groups[0].Id)) || isLoading)
                    {
                        groups[0].IsExpanded = true;
                        groups[0].MachineVisibility = Visibility.Visible;
                        if (!groupsSaved.Exists(x => x.Id == groups[0].Id))
                        {
                            ViewerStorageFactory.DefaultStorage.AddGroup(groups[0].Id, true);
                            groupsSaved = ViewerStorageFactory.DefaultStorage.GetGroups();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in group is expanded or not: " + e.Message);
            }
        }
        /// <summary>
        /// Falls back to the given default when the group has no saved state.
        /// </summary>
        bool GetLastExpandedStatus(List<Group> groupList, string groupId, bool isExpand = false)
        {
            if (groupList != null)
            {
                var previousGrp = groupList.Find(g => g.Id == groupId);
                if (previousGrp != null)
                    isExpand = previousGrp.IsExpanded;
            }
            return isExpand;
        }

        /// <summary>
        /// Up to ten hosts with a parseable last-session time, newest first; expanded by default.
        /// </summary>
        GroupWrapper setRecentGroup()
        {
            try
            {
                var connTemp = connections.FindAll(c => !string.IsNullOrWhiteSpace(c.HostDetail.viewer_last_session_time) && isValidDate(c.HostDetail.viewer_last_session_time));
                List<ConnectionItemModel> recent = connTemp.OrderByDescending(x => Convert.ToDateTime(x.HostDetail.viewer_last_session_time)).Take(10).ToList();
                if (recent.Count > 0)
                {
                    return new GroupWrapper()
                    {
                        Id = "-1",
                        Name = ResourceLoader.Instance.LoadString("RecentlyAccessed"),
                        Machines = ConnectionItemModelToWrapper(recent),
                        IsExpanded = GetLastExpandedStatus(groupsSaved, "-1", true)
                    };
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in setting recent group: " + e.Message);
            }

            return null;
        }

        bool isValidDate(string date)
        {
            DateTime result;
            return DateTime.TryParse(date, out result);
        }

        /// <summary>
        /// Hosts whose group id matches no fetched team, or every host when no teams were fetched.
        /// </summary>
        void setDefaultGroup(List<GroupWrapper> groups)
        {
            try
            {
                var connTemp = connections.Where(x => !groupsFetched.Any(y => x.HostDetail.group_info == y.TeamId));
                if ((connTemp != null) && connTemp.Any())
                {
                    groups.Add(new GroupWrapper()
                    {
                        Id = "-2",
                        Name = GetDefaultGroupName(connTemp.ToList()),
                        Machines = ConnectionItemModelToWrapper(connTemp.ToList()),
                        IsExpanded = GetLastExpandedStatus(groupsSaved, "-2", false)
                    });
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in setting default group: " + e.Message);
            }
        }

        /// <summary>
        /// For the listed consumer-style plans the name is the "MyComputers" resource for more than
        /// one host and "MyComputer" for exactly one; e.g. plan "Team" with three hosts gives
        /// "MyComputers". Other plans, or an empty list, keep "Default".
        /// </summary>
        string GetDefaultGroupName(List<ConnectionItemModel> list)
        {
            string groupName = ResourceLoader.Instance.LoadString("Default");
            var plan = GetUserPlanTye();
            if (!string.IsNullOrEmpty(plan))
            {
                var lowerCasePlanType = plan.ToLower();
                if (lowerCasePlanType == "consumer/soho" || lowerCasePlanType == "consumer" || lowerCasePlanType == "soho" || lowerCasePlanType == "team" || lowerCasePlanType == "free")
                {
                    if (list.Count > 1)
                    {
                        groupName = ResourceLoader.Instance.LoadString("MyComputers");
                    }
                    else if (list.Count == 1)
                    {
                        groupName = ResourceLoader.Instance.LoadString("MyComputer");
                    }
                }
            }
            return groupName;
        }

        private string GetUserPlanTye()
        {
            if (UserTypeInfo != null)
            {
                return UserTypeInfo.PlanDesc;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the process id from startViewerApp. Without a host version the process machine
        /// id and pipe name carry the item's connection id and the separate connection id is
        /// blanked; e.g. host H, viewer V, id C gives "H_V_C", while with a version it is "H_V".
        /// EncryptKeySelectMode is "1" only for host_os "2".
        /// </summary>
        protected int StartViewer(ConnectionItemModel info, string hostMachineId, string userName,
            string hostDescription, string serverUrl, bool useSSL, string sessionKey, string connectionId, string hostVersion,
            RpcAppFeatures appFeatures)
        {
            string machinetId = string.Empty;
            if (string.IsNullOrWhiteSpace(hostVersion))
            {
                machinetId = hostMachineId + "_" + viewerService.GetMachineId() + "_" + info.ConnectionId;
                connectionId = string.Empty;
            }
            else
            {
                machinetId = hostMachineId + "_" + viewerService.GetMachineId();
            }

            var param = new RpcAppStartParam
            {
                ReferenceID = hostMachineId,
                Url = serverUrl,
                UseSSL = useSSL,
                MachineId = machinetId,
                ConnectionId = connectionId,
                MachineDescription = hostDescription,
                UserName = userName,
                SessionKey = sessionKey,
                TokenOwner = viewerService.ConnectionData.GetTokenOwner(),
                Token = viewerService.ConnectionData.Token,
                AppFeatures = appFeatures,
                RemoteVersion = hostVersion,
                InactivityTimeout = ViewerStorageFactory.DefaultStorage.InactivityTimeout(),
                HostIP = info.HostPublicIP,
                ViewerName = GetViewerName(),
                EnableRecording = ViewerStorageFactory.DefaultStorage.EnableRecording(),
                EncryptKeySelectMode = info.HostDetail.host_os == "2" ? "1" : string.Empty,
                IsAttendedAcess = Global.AttendedAccessflow,
                HardwareStatus = hardWareStatus
            };

            setHelpdeskWeblauncherSpecificParams(param, appFeatures);
            return rpcAppConnector.startViewerApp(param);
        }

        /// <summary>
        /// A "recording" marker file next to the executable turns recording on. UDP is turned off
        /// when the firewall rule for the codec executable is not found.
        /// </summary>
        private void setHelpdeskWeblauncherSpecificParams(RpcAppStartParam param, RpcAppFeatures appFeatures)
        {
            if (!appFeatures.EnableRecording && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recording")))
            {
                appFeatures.EnableRecording = true;
            }
            param.SessionRecordingPath = ViewerStorageFactory.DefaultStorage.RecordingFilePath();
            param.HelpDeskConnectionId = Global.ConnectionId;
            var helpDeskCodecPath = Path.Combine(ApplicationUtils.AssemblyDirectory, "RpcApp", "RPCHelpDeskCodecEngine.exe");
            if (appFeatures != null)
            {
                if (!ApplicationUtils.IsFirewallRuleExists("RPCHelpDeskCodecEngineLauncher", helpDeskCodecPath))
                {
                    appFeatures.EnableUDP = false;
                }
            }
        }

        /// <summary>
        /// Falls back to the backup when the item is gone or its process id was already reset;
        /// OnCodecClosed then ignores the exit unless the process id matches.
        /// </summary>
        void RpcAppConnector_OnViewerExit(ProcessItem process)
        {
            try
            {
                LogWriter.Info($"Got viewer exited callback: " + process.Id.ToString());
                var connection = GetConnectionModel(process.StartParam.ReferenceID);
                if (connection == null || connection.ProcessId == 0)
                {
                    connection = GetConnectionBackup(process.StartParam.ReferenceID);
                }
                if (connection == null)
                {
                    LogWriter.Debug("No associated item found with the exited process");
                    return;
                }
                OnCodecClosed(connection, process.Id);
            }
            catch (Exception c)
            {
                LogWriter.Error("Exception in viewer exit: " + c.Message);
            }
        }

        /// <summary>
        /// Sends the session end time when a log session id exists and clears that id on success,
        /// so the end is not reported twice; the result is true in every case.
        /// </summary>
        async Task<bool> updateEndTimeAsync(ConnectionItemModel connInfo)
        {
            bool isDone = true;

            try
            {
                if (!string.IsNullOrWhiteSpace(connInfo.LogSesionId))
                {
                    ObriTo.Model.LogEndTimeInput endTimeInput = new ObriTo.Model.LogEndTimeInput();
                    endTimeInput.LogSesionID = connInfo.LogSesionId;
                    endTimeInput.EndTime = dateToUtc();
                    endTimeInput.Latency = connInfo.Latency.ToString();
                    CancellationToken token = GetCancellationToken();
                    try
                    {
                        var response = await CommunicationManager.Instance.UpdateEndTimeAsync(endTimeInput, token);
                        if (response != null && response.IsSuccess())
                        {
                            LogWriter.Debug("For the machine " + connInfo.HostDetail.machine_id + " api updateEndTime called with LogSesionId " + connInfo.LogSesionId);
                            connInfo.LogSesionId = string.Empty;
                        }
                    }
                    catch (Exception e)
                    {
                        LogWriter.Error("Exception in updateEndTime api call: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in updateEndTime api call: " + e.Message);
            }

            return isDone;
        }

        /// <summary>
        /// Ignored while another chat client for the same host is running.
        /// </summary>
        private void RpcAppConnector_OnChatExit(ProcessItem obj)
        {
            if (rpcAppChatConnector.IsAppRunning(GetChatMachineId(obj.StartParam.ReferenceID)))
                return;

            var connection = GetConnectionModel(obj.StartParam.ReferenceID);
            if (connection != null)
            {
                connection.IsChatConnected = false;
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.ChatClosed, connection.HostDetail.machine_id);
            }
        }

        /// <summary>
        /// Marks the transfer closed, asks the host to close its transfer server and reports; the
        /// session entry is then removed unless a process for the host still runs.
        /// </summary>
        private void RpcAppConnector_OnFTUExit(ProcessItem obj)
        {
            ConnectionItemModel info;
            try
            {
                info = GetConnectionModel(obj.StartParam.ReferenceID);
                if (info != null)
                {
                    info.IsFTUConnected = false;
                    Task.Run(async () =>
                    {
                        await viewerService.CloseFTUServer(info.HostDetail.machine_id, info.HostDetail.username);
                    });
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.FTUClosed, info.HostDetail.machine_id);
                }
                AddRemoveSessionlist(false, info.HostDetail.machine_id, string.Empty, true);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in FTU exit: " + e.Message);
            }
        }

        /// <summary>
        /// The host agreed to a viewer session. A viewer already running for the host is signalled
        /// to exit and forgotten, and the wait re-armed, so the new start proceeds; only otherwise,
        /// when authentication was required, a reply after the wait ended is dropped. Then features
        /// are read, the viewer launched, the item set to status 2, a fresh pipe opened, the
        /// session key recorded, credentials saved and the item backed up.
        /// </summary>
        void ViewerService_OnHostStarted(ReceiveMessageModel receiveData)
        {
            try
            {
                WriteConnectionTimeLog("Host responded, Viewer Starting");
                bool isCodecAppRunning = rpcAppConnector.IsAppRunning(receiveData.from_machine_id);

                SetConnectionProgressFlag(isFTUClicked);

                ConnectionItemModel info = GetConnectionModel(receiveData.from_machine_id);
                resetPermissionMsg(info);

                if (isCodecAppRunning)
                {
                    SetCodecExitEvent(info, "Global\\ExitCodecAbnormal_viewer");
                    rpcAppConnector.RemoveProcessItem(receiveData.from_machine_id);
                    SetResponseAwaiting(info);
                }

                if (!isCodecAppRunning && info.IsAuthRequiredCodec && IsTimeout(receiveData, ref info, false))
                {
                    return;
                }

                ClearResponseAwaiting(info);
                Dictionary<string, string> dicconnect = receiveData.getParams();
                string serverUrl = ReceiveMessageModel.GetStringParam(dicconnect, "serverUrl", "");
                bool useSSL = ReceiveMessageModel.GetBoolParam(dicconnect, "useSSL", true);
                // Without a server URL there is nothing to launch.
                if (string.IsNullOrEmpty(serverUrl))
                    return;

                info.ProcessId = 0;

                RpcAppFeatures appFeatures = new RpcAppFeatures();
                appFeatures.EnableUDP = ReceiveMessageModel.GetBoolParam(dicconnect, "enableUDP", false);
                appFeatures.EnableChat = ReceiveMessageModel.GetBoolParam(dicconnect, "enableChat", false);
                appFeatures.EnableTakeScreenshot = ReceiveMessageModel.GetBoolParam(dicconnect, "enableTakeScreenshot", false);
                appFeatures.EnableWhiteboard = ReceiveMessageModel.GetBoolParam(dicconnect, "enableWhiteboard", false);
                appFeatures.EnableClipboard = ReceiveMessageModel.GetBoolParam(dicconnect, "enableClipboard", false);
                appFeatures.EnableBlockInput = ReceiveMessageModel.GetBoolParam(dicconnect, "enableBlockInput", false);
                appFeatures.EnableRemoteSound = ReceiveMessageModel.GetBoolParam(dicconnect, "enableRemoteSound", false);
                appFeatures.EnableBHS = ReceiveMessageModel.GetBoolParam(dicconnect, "enableBHS", false);
                appFeatures.LockOnSessionEnd = ReceiveMessageModel.GetBoolParam(dicconnect, "lockOnSessionEnd", false);
                appFeatures.EnableWindowsAuthentication = isWindowsAuthEnabled(info);
                bool isFTU = ReceiveMessageModel.GetBoolParam(dicconnect, "enableFT", false);
                info.EnableFileTransfer = isFTU;
                // Enterprise users take restart, recording, remote print and transfer mode from
                // their own settings and the host's policy; other users take them from the host's
                // reply.
                if (IsEnterpriseUser())
                {
                    string deploymentId = ReceiveMessageModel.GetStringParam(dicconnect, "deploymentId", "");
                    string policyUniqueId = ReceiveMessageModel.GetStringParam(dicconnect, "policyUniqueId", "");

                    appFeatures.DeploymentId = deploymentId;
                    appFeatures.PolicyUniqueId = policyUniqueId;
                    info.IsPolicy = !string.IsNullOrWhiteSpace(policyUniqueId);

                    appFeatures.EnableRestart = !string.IsNullOrWhiteSpace(UserComputerSetting.RemoteReboot) && UserComputerSetting.RemoteReboot == "1";

                    appFeatures.EnableRecording = !string.IsNullOrWhiteSpace(UserComputerSetting.SessionRecording) && UserComputerSetting.SessionRecording == "1";
                    appFeatures.EnableRemotePrint = !string.IsNullOrWhiteSpace(UserComputerSetting.RemotePrint) && UserComputerSetting.RemotePrint == "1";
                    appFeatures.EnableFileTransferMode = SystemUtils.SetEnableFileTransferMode(!string.IsNullOrWhiteSpace(policyUniqueId), UserComputerSetting.FileTransfer == "1", isFTU);
                }
                else
                {
                    appFeatures.EnableRestart = ReceiveMessageModel.GetBoolParam(dicconnect, "enableRestart", false);
                    appFeatures.EnableRecording = ReceiveMessageModel.GetBoolParam(dicconnect, "enableRecording", false);
                    appFeatures.EnableRemotePrint = ReceiveMessageModel.GetBoolParam(dicconnect, "enableRemotePrint", false);
                    appFeatures.EnableFileTransferMode = SystemUtils.SetEnableFileTransferMode(false, isFTU, isFTU);
                }

                int latency = ReceiveMessageModel.GetIntParam(dicconnect, "serverLatency", 0);
                string connectionId = ReceiveMessageModel.GetStringParam(dicconnect, "connectionId", "");
                string hostVersion = ReceiveMessageModel.GetStringParam(dicconnect, "hostVersion", "");
                string sessionKey = ReceiveMessageModel.GetStringParam(dicconnect, "sessionKey", "");
                // The key arrives encrypted and is decrypted before use.
                sessionKey = !string.IsNullOrWhiteSpace(sessionKey) ? CredentialManager.Instance.decrypt(sessionKey) : sessionKey;

                info.HostPublicIP = ReceiveMessageModel.GetStringParam(dicconnect, "hostpublicIp", "");
                info.Latency = latency;
                info.ProxyServer = serverUrl;
                info.ProcessId = StartViewer(info, receiveData.from_machine_id, info.HostDetail.username, info.HostDetail.host_name, serverUrl, useSSL, sessionKey, connectionId, hostVersion, appFeatures);
                info.ConnectionStatus = 2;
                // In attended access flow the connection id is used once and blanked here.
                Global.ConnectionId = Global.AttendedAccessflow ? string.Empty : Global.ConnectionId;

                WriteConnectionTimeLog("Viewer started from Suite");
                // Any old pipe for the item is closed before the new one starts; the new name gets
                // an "RPC" prefix.
                StopPipeServer(info);
                StartPipeServer(info, "RPC" + getPipeName(info, hostVersion));

                AddtoSessionlist(receiveData.from_machine_id, dicconnect);
                OnAuthenticationSuccess(receiveData.from_machine_id);

                SetConnectionBackup(info);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in Host responded, Viewer Starting: " + e.Message);
            }
        }

        /// <summary>
        /// Pings the proxy server in the background and reports the time only if the item is still
        /// at status 2 when the ping ends.
        /// </summary>
        void getViewerPing(string proxyserver, ConnectionItemModel filter)
        {
            Task.Run(() =>
            {
                long time = NetworkUtils.GetPingTime(proxyserver);
                if (filter.ConnectionStatus == 2)
                {
                    Task.Run(async () =>
                    {
                        await viewerService.SendViewerPingResult(filter.HostDetail.machine_id, filter.HostDetail.username, time.ToString());
                    });
                }
            });
        }
        /// <summary>
        /// Opens or creates the named auto-reset event "&lt;prefix&gt;_&lt;host id&gt;_&lt;viewer
        /// id&gt;" and sets it, releasing a process waiting on that name; failures are logged.
        /// </summary>
        void SetCodecExitEvent(ConnectionItemModel info, string eventname)
        {
            string exiteventname = eventname + "_" + info.HostDetail.machine_id + "_" + viewerService.GetMachineId();
            try
            {
                EventWaitHandle exitcodecevent = new EventWaitHandle(false, EventResetMode.AutoReset, exiteventname);
                exitcodecevent.Set();
                LogWriter.Info($"Code exit event set with event name: " + exiteventname);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in setting the event named: " + exiteventname + " " + e.Message);
            }
        }

        /// <summary>
        /// Failures to open or set the event are ignored.
        /// </summary>
        void SetChatExitEvent(string chatMachineId)
        {
            string exiteventname = "RPC-Chat-Close-" + chatMachineId;
            try
            {
                EventWaitHandle exitchatevent = new EventWaitHandle(false, EventResetMode.AutoReset, exiteventname);
                exitchatevent.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same naming as the process machine id in StartViewer; colons are removed, e.g. "H:1_V"
        /// becomes "H1_V".
        /// </summary>
        string getPipeName(ConnectionItemModel info, string hostVersion)
        {
            var pipeName = string.IsNullOrWhiteSpace(hostVersion) ? info.HostDetail.machine_id + "_" + viewerService.GetMachineId() + "_" + info.ConnectionId :
                                    info.HostDetail.machine_id + "_" + viewerService.GetMachineId();
            return pipeName.Replace(":", string.Empty);
        }

        /// <summary>
        /// Returns the decrypted key, or empty when none was sent.
        /// </summary>
        string AddtoSessionlist(string machineId, Dictionary<string, string> startParams)
        {
            string sessionKey = ReceiveMessageModel.GetStringParam(startParams, "sessionKey", "");
            if (!string.IsNullOrWhiteSpace(sessionKey))
            {
                sessionKey = CredentialManager.Instance.decrypt(sessionKey);
                AddRemoveSessionlist(true, machineId, sessionKey);
            }
            return sessionKey;
        }

        /// <summary>
        /// Saves credentials only when the last attempt was for this machine. With remember-me off,
        /// only Remember=false is stored, wiping older secrets. The personal key field is encrypted
        /// here; the other fields are stored as already encrypted. The window closes on the
        /// dispatcher.
        /// </summary>
        void OnAuthenticationSuccess(string machineId)
        {
            try
            {
                if (credentialLatest != null)
                {
                    if (credentialLatest.MachineId.Equals(machineId))
                    {
                        LogWriter.Info("Authentication Success!!");
                        machineId = machineId.Replace(HostMachineIDPrefix, string.Empty);
                        SessionSetting sessionSetting = new SessionSetting();
                        ViewerStorageFactory.DefaultStorage.GetSessionSetting(machineId, ref sessionSetting);
                        if (sessionSetting == null)
                        {
                            sessionSetting = new SessionSetting();
                        }
                        SessionSettingAuthentication authSetting = new SessionSettingAuthentication();

                        sessionSetting.MachineName = machineId;

                        authSetting.Remember = credentialLatest.IsRememberme;
                        if (credentialLatest.IsRememberme)
                        {
                            if (!string.IsNullOrWhiteSpace(credentialLatest.PersonalKey))
                            {
                                authSetting.PersonalKey = CredentialManager.Instance.encrypt(credentialLatest.PersonalKey);
                            }
                            authSetting.PersonalKeyV2 = credentialLatest.PersonalKeyEncryptedV2;
                            authSetting.UserName = credentialLatest.UserNameEncrypted;
                            authSetting.Password = credentialLatest.PasswordEncrypted;
                        }
                        sessionSetting.Authentication = authSetting;
                        ViewerStorageFactory.DefaultStorage.SetSessionSetting(sessionSetting.MachineName, sessionSetting);

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AuthenticationViewModel?.CloseOnAuthenticated();
                        }));
                    }
                }
            }
            catch (Exception c)
            {
                LogWriter.Error("Exception in authentication success: " + c.Message);
            }
        }
        /// <summary>
        /// True only when the item exists and still awaits a reply; false once the timer or a
        /// cancel cleared the wait.
        /// </summary>
        bool CanProceedWithStartCodec(ReceiveMessageModel receiveData, ref ConnectionItemModel info)
        {
            bool proceed = false;
            info = GetConnectionModel(receiveData.from_machine_id);
            if (info != null)
            {
                proceed = info.IsResponseAwaiting;
                if (!proceed)
                {
                    LogWriter.Debug("Connection waiting period of 30 sec exceeded. Not proceeding.");
                }
            }
            return proceed;
        }
        /// <summary>
        /// Requires computer settings to be present and a case-insensitive "enterprise" plan.
        /// </summary>
        bool IsEnterpriseUser()
        {
            return (UserComputerSetting != null) && (UserTypeInfo != null) && !string.IsNullOrWhiteSpace(UserTypeInfo.PlanDesc) && UserTypeInfo.PlanDesc.ToLower().Equals("enterprise");
        }

        /// <summary>
        /// Resets the service, reconnects and re-queries the public address.
        /// </summary>
        void RestartConnection()
        {
            try
            {
                LogWriter.Info("Restart Connection...");
                ShowWaitStatus = IsOnline;
                viewerService.RestartService();
                ConnectToProxyServerAndGetViewerPublicIP();
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception connection restart: " + e.Message);
            }
        }

        /// <summary>
        /// Sets both quit flags so the connect, monitor and reconnect loops stop at their next
        /// check.
        /// </summary>
        void QuitConnection()
        {
            try
            {
                viewerService.QuitConnection();
                bQuitConnection = true;
                bQuitReConnection = true;
                Thread.Sleep(100);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception quit connection: " + e.Message);
            }
        }

        /// <summary>
        /// One loop at a time: returns when one runs and no quit is pending. Each pass connects if
        /// needed, sleeps a second after a failed connect, or blocks for one received message. On
        /// quit it clears the started flag and waits up to two seconds for the service to close.
        /// </summary>
        void ConnectToProxyServerThread()
        {
            LogWriter.Info("<<<ConnectToProxyServerThread Started>>>");
            lock (connectionLock)
            {
                if (connectionThreadStarted && !bQuitConnection)
                    return;
                connectionThreadStarted = true;
            }

            while (!bQuitConnection)
            {
                try
                {
                    if (!viewerService.Connected)
                    {
                        if (!bQuitConnection)
                        {
                            LogWriter.Debug("Connecting");
                            viewerService.ConnectOnly().Wait(viewerService.GetCancellationToken());
                        }
                    }

                    if (!viewerService.Connected)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    if (!bQuitConnection)
                    {
                        if (viewerService.Connected)
                        {
                            try
                            {
                                viewerService.ReceiveOnce().Wait(viewerService.GetCancellationToken());
                            }
                            catch (Exception e)
                            {
                                LogWriter.Error("ConnectToProxyServer - Error : " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Error("Error in connect thread:" + e.Message);
                }
            }
            connectionThreadStarted = false;
            try
            {
                viewerService.Close().Wait(2000);
            }
            catch
            {

            }
            LogWriter.Info("<<<ConnectToProxyServerThread End>>>");
        }

        /// <summary>
        /// While connected, every five seconds (ten 500 ms sleeps) checks the broker unless the
        /// token is invalid. If it does not respond, everything restarts and this thread ends,
        /// since the restart starts a new monitor.
        /// </summary>
        void ConnectionMonitorThread()
        {
            LogWriter.Info("<<<ConnectionMonitorThread Started>>>");
            while (!bQuitConnection)
            {
                try
                {
                    if (viewerService.Connected)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            Thread.Sleep(500);
                            if (bQuitConnection)
                                break;
                        }

                        if (!viewerService.IsInvalidToken())
                        {
                            if (!viewerService.IsBrokerResponding())
                            {
                                LogWriter.Error("Broker server connection is not responding for more than 30 seconds. Reconnecting....");
                                QuitnRestartConnection();
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Error("Error in connection monitor thread:" + e.Message);
                }
            }
            LogWriter.Info("<<<ConnectionMonitorThread End>>>");
        }

        /// <summary>
        /// Plan data is reloaded from storage before reconnecting.
        /// </summary>
        public void QuitnRestartConnection()
        {
            setUserTypeInfo();
            QuitConnection();
            RestartConnection();
        }

        /// <summary>
        /// Retries ConnectOnly with 500 ms pauses until connected or told to quit. Once connected,
        /// registration is reloaded and the regular threads start with bQuitConnection cleared.
        /// </summary>
        void ReConnectToProxyServerThread()
        {
            while (!bQuitReConnection)
            {
                bool isEnded = false;
                if (!viewerService.Connected)
                {
                    try
                    {
                        LogWriter.Info("Reconnecting WebSocket...");
                        viewerService.ConnectOnly().Wait(viewerService.GetCancellationToken());
                        Thread.Sleep(500);
                    }
                    catch (Exception e)
                    {
                        LogWriter.Error("Error in ReConnect thread:" + e.Message);
                    }
                }
                if (viewerService.Connected)
                {
                    isEnded = true;
                }

                if (isEnded)
                    break;
            }

            if (viewerService.Connected)
            {
                bQuitConnection = false;
                var registration = GetRegistrationData();
                EmailAddress = registration.EmailAddress;
                viewerService.ConnectionData = registration;
                StartThreads();
            }
        }

        /// <summary>
        /// Both are background threads, so they do not keep the process alive.
        /// </summary>
        void StartThreads()
        {
            Thread thread = new Thread(ConnectToProxyServerThread);
            thread.IsBackground = true;
            thread.Start();
            Thread monitorthread = new Thread(ConnectionMonitorThread);
            monitorthread.IsBackground = true;
            monitorthread.Start();
        }


        /// <summary>
        /// Ticks every second on the dispatcher; created lazily and stopped when nothing awaits a
        /// reply.
        /// </summary>
        DispatcherTimer connectionTimer;

        /// <summary>
        /// Created on first use and restarted when it was disabled.
        /// </summary>
        void initializeConnectionTimer(bool isStart)
        {
            if (isStart)
            {
                LogWriter.Debug("Connection waiting timer started");
                if (connectionTimer == null)
                {
                    connectionTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                    connectionTimer.Interval = TimeSpan.FromSeconds(1);
                    connectionTimer.Tick += connectionTimer_Tick;
                    connectionTimer.Start();
                }
                else if (!connectionTimer.IsEnabled)
                {
                    connectionTimer.IsEnabled = true;
                    connectionTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops itself when no item awaits. Each item waiting over 30 seconds (e.g. sent 12:00:00,
        /// first tick after 12:00:30) loses its wait; its flow stops unless a window is open with
        /// no integration pipe, where the window just shows a timeout message. The timeout is
        /// reported, transfer progress cleared, and web launcher flow may exit.
        /// </summary>
        void connectionTimer_Tick(object sender, EventArgs e)
        {
            if (!connections.Exists(conn => (conn.IsResponseAwaiting)) && (connectionTimer != null))
            {
                connectionTimer.IsEnabled = false;
                connectionTimer.Stop();
                return;
            }
            else
            {
                DateTime now = DateTime.Now;
                foreach (ConnectionItemModel info in connections)
                {
                    if (info.IsResponseAwaiting)
                    {
                        if (now.Subtract(info.SendTime).TotalSeconds > 30)
                        {
                            string machineId = info.HostDetail.machine_id;
                            if (!isAuthenticationWindowInitialized() || (DeepIntegrationPipeServer != null))
                            {
                                StopConnectionFlow(machineId);
                            }
                            ClearResponseAwaiting(info);
                            AuthenticationViewModel?.SetTimeOutMessage(machineId);
                            SetConnectionProgressFlag(isFTUClicked);
                            DeepIntegrationOutMessage status = info.FTUConnectionInProgress ? DeepIntegrationOutMessage.FTUAuthenticationTimedOut : DeepIntegrationOutMessage.ConnectRequestTimedOut;
                            SendDeepIntegrationMsg(status, machineId);

                            if (info.FTUConnectionInProgress)
                            {
                                info.FTUConnectionInProgress = false;
                            }
                            handleWebLauncherTimeout(status);

                            if (DeepIntegrationPipeServer != null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    AuthenticationViewModel?.CloseOnAuthenticated();
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exits only for a connect timeout in web launcher flow with a pipe, not for transfer
        /// timeouts.
        /// </summary>
        private void handleWebLauncherTimeout(DeepIntegrationOutMessage messageId)
        {
            if (Global.Weblauncherflow && DeepIntegrationPipeServer != null && messageId == DeepIntegrationOutMessage.ConnectRequestTimedOut)
            {
                ExitApp();
            }
        }
        /// <summary>
        /// Flips the group, refreshes the visibility of all shown groups and persists the new
        /// state.
        /// </summary>
        void OnExpanded(object x)
        {
            var groupWrap = (GroupWrapper)x;
            groupWrap.IsExpanded = !groupWrap.IsExpanded;
            Groups.ToList().ForEach(y =>
            {
                y.MachineVisibility = y.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            });
            ViewerStorageFactory.DefaultStorage.AddGroup(groupWrap.Id, groupWrap.IsExpanded);
            groupsSaved = ViewerStorageFactory.DefaultStorage.GetGroups();
        }

        /// <summary>
        /// Rebuilds from groupsTemp using the current Search and FilterSelected properties.
        /// </summary>
        void filterGroup(string search)
        {
            SetGroupList(groupsTemp);
            CheckNoComputersMessage();
        }

        /// <summary>
        /// Sets the empty flag and a "no results" message when no shown group has machines.
        /// </summary>
        private void CheckNoComputersMessage()
        {
            if (Groups != null)
            {
                NoComputersAdded = !Groups.Any(x => x.Machines.Any());
                if (NoComputersAdded)
                {
                    NoComputersMessage = ResourceLoader.Instance.LoadString("NoSearchResultFound");
                }
            }
        }

        /// <summary>
        /// Works on copies so groupsTemp stays unfiltered; groups left without matching machines
        /// are dropped and Groups is replaced by a new collection.
        /// </summary>
        void SetGroupList(List<GroupWrapper> groups)
        {
            if (groups == null)
                return;
            List<GroupWrapper> groupLocal = new List<GroupWrapper>();

            groups.ForEach(x =>
            {
                var y = x.CopyFrom();
                y.IsExpanded = GetLastExpandedStatus(groupsSaved, y.Id);
                setMachines(Search, y, FilterSelected);
                if (y.Machines.Any())
                    groupLocal.Add(y);
            });

            checkforIsExpanded(groupLocal);
            Groups = new ObservableCollection<GroupWrapper>(groupLocal);
        }

        /// <summary>
        /// The source group is found by name, so with duplicate names the first in groupsTemp is
        /// used; the count text reads e.g. "(3)".
        /// </summary>
        void setMachines(string search, GroupWrapper group, string filterType)
        {
            GroupWrapper temp = groupsTemp.Find(y => y.Name == group.Name);
            group.MachineVisibility = group.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            group.Machines = temp.GetMachines(search, filterType);
            group.TotalCount = "(" + group.Machines.Count.ToString() + ")";
        }

        /// <summary>
        /// Runs the refilter on the thread pool.
        /// </summary>
        private void OnSearch()
        {
            Task.Run(() =>
            {
                filterGroup(search);
            });
        }

        /// <summary>
        /// The exit flag is set before closing so the reader loop ends after its current read
        /// fails; clearing the reference makes later writes and backups skip it.
        /// </summary>
        void StopPipeServer(ConnectionItemModel connection)
        {
            try
            {
                if (connection.PipeServerStream != null)
                {
                    connection.IsPipeThreadExit = true;
                    connection.PipeServerStream.Close();
                    connection.PipeServerStream = null;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in Pipe Connection Close for the machine: " + connection.HostDetail.host_name + " " + e.Message);
            }
        }
        /// <summary>
        /// One background thread per viewer pipe.
        /// </summary>
        void StartPipeServer(ConnectionItemModel connection, string pipeName)
        {
            Thread thread = new Thread(() =>
            {
                connectionPipe(connection, pipeName);
            });
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// Single-instance, message-mode pipe stored on the item before waiting, so StopPipeServer
        /// can reach it. After a client connects, lines are read until the exit flag is set; blank
        /// reads pause 10 ms, and read errors are logged while the loop continues.
        /// </summary>
        void connectionPipe(ConnectionItemModel connection, string pipeName)
        {
            try
            {
                LogWriter.Info("Starting pipe server: " + pipeName);
                connection.IsPipeThreadExit = false;
                NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                connection.PipeServerStream = pipeServer;
                pipeServer.WaitForConnection();
                LogWriter.Info("Got pipe connection: " + pipeName);
                using (StreamReader sr = new StreamReader(pipeServer))
                {
                    while (!connection.IsPipeThreadExit)
                    {
                        try
                        {
                            string message = sr.ReadLine();
                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                ProcessConnectionStatus(message);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        catch (Exception e)
                        {
                            LogWriter.Error("Exception in pipe message received: " + pipeName + " - " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Warning("Exception in pipe connection: " + pipeName + " - " + e.Message);
            }
        }

        /// <summary>
        /// Needs exactly three "|" fields: status number, sender id, text. The sender id is cut at
        /// "_" plus the viewer id prefix to recover the host id; e.g.
        /// "&lt;n&gt;|H_&lt;prefix&gt;X|Connected" gives "H". Unknown hosts are ignored.
        /// </summary>
        void ProcessConnectionStatus(string message)
        {
            LogWriter.Info("Got pipe message: " + message);
            string[] slpitmsg = message.Split('|');

            if ((slpitmsg.Length > 2) && (slpitmsg.Length < 4))
            {
                string[] machine = slpitmsg[1].Split(new string[] { "_" + ViewerService.ViewerMachineIdPrefix }, StringSplitOptions.None);
                if (machine.Length > 0)
                {
                    string messageNo = slpitmsg[0];
                    string msg = slpitmsg[2];
                    ConnectionItemModel filter = GetConnectionModel(machine[0]);
                    if (filter != null)
                    {
                        ProcessConnectionStatus(messageNo, msg, filter);
                    }
                }
            }
        }

        /// <summary>
        /// Enum.Parse accepts any number, so an undefined code falls to the default branch;
        /// non-numeric text throws into the reader loop's catch. In the default branch, in-progress
        /// codes set indication 1, cancel or deny 2, success or grant 3, others keep it, and the
        /// text becomes the progress message.
        /// </summary>
        void ProcessConnectionStatus(string messageNo, string msg, ConnectionItemModel filter)
        {
            ConnectionProgressStatus statusType = (ConnectionProgressStatus)Enum.Parse(typeof(ConnectionProgressStatus), messageNo);
            switch (statusType)
            {
                case ConnectionProgressStatus.ConnectionSuccess:
                    WriteConnectionTimeLog(msg);
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionSuccess, filter.HostDetail.machine_id);
                    StopConnectionWaitingIndication(filter.HostDetail.machine_id);
                    break;

                case ConnectionProgressStatus.SetStartTime:
                    filter.StartTime = dateToUtc();
                    WriteConnectionTimeLog("First frame received in Codec");
                    getViewerPing(filter.ProxyServer, filter);
                    break;

                case ConnectionProgressStatus.ConnectionFlowUpdate:
                    WriteConnectionTimeLog(msg);
                    break;

                case ConnectionProgressStatus.ConnectionType:
                    filter.ConnectionType = msg;
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionType, filter.HostDetail.machine_id, msg);
                    break;

                case ConnectionProgressStatus.ChatStarted:
                    filter.IsChatConnected = true;
                    break;

                case ConnectionProgressStatus.ChatClosed:
                    filter.IsChatConnected = false;
                    break;

                case ConnectionProgressStatus.FTUStarted:
                    filter.IsFTUConnected = true;
                    break;

                case ConnectionProgressStatus.FTUClosed:
                    filter.IsFTUConnected = false;
                    break;

                case ConnectionProgressStatus.CodecClosed:
                    // The message text is the process id of the closed viewer.
                    OnCodecClosed(filter, Convert.ToInt32(msg));
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.CodecClosed, filter.HostDetail.machine_id);
                    break;

                case ConnectionProgressStatus.InvalidToken:
                    OnInvalidTokenReceived();
                    break;

                default:
                    if (statusType == ConnectionProgressStatus.Authenticating || statusType == ConnectionProgressStatus.WaitingforthePermission)
                        filter.ConnectionIndication = 1;
                    else if (statusType == ConnectionProgressStatus.AuthenticationCancelled || statusType == ConnectionProgressStatus.PermissionDenied)
                        filter.ConnectionIndication = 2;
                    else if (statusType == ConnectionProgressStatus.AuthenticationSuccess || statusType == ConnectionProgressStatus.PermissionGranted)
                        filter.ConnectionIndication = 3;

                    filter.ConnectionProgressMessage = msg;
                    break;
            }
        }

        /// <summary>
        /// Current time converted to UTC, formatted "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        string dateToUtc()
        {
            DateTime timeNow = DateTime.Now;
            timeNow = timeNow.ToUniversalTime();
            string result = timeNow.ToString("yyyy-MM-dd HH:mm:ss");
            return result;
        }

        /// <summary>
        /// Calls the user-type API only when cached plan or settings are missing; results are
        /// saved, read back, logged and may start the integration flow. A 401 reply is treated as
        /// an invalid token. Being async void, its errors are caught here.
        /// </summary>
        async void CallUserTypeApi()
        {
            try
            {
                if ((UserTypeInfo == null) || (UserComputerSetting == null))
                {
                    if (this.viewerService.ConnectionData != null)
                    {
                        ObriTo.Model.GetUserInput userInput = new ObriTo.Model.GetUserInput();
                        CancellationToken token = GetCancellationToken();
                        userInput.ProxyTopic = this.viewerService.ConnectionData.UserName;
                        var response = await CommunicationManager.Instance.GetUserTypeAsync(userInput, token);
                        if (response != null)
                        {
                            if (response.IsSuccess())
                            {
                                ObriTo.Model.UserTypeResponse userType = ((ObriTo.Model.SuccessResponse)response).GetResponse<ObriTo.Model.UserTypeResponse>();
                                ViewerStorageFactory.DefaultStorage.SetUserTypeInfoSetting(toUserTypeInfo(userType.UserTypeInfo));
                                ViewerStorageFactory.DefaultStorage.SetUserComputerSetting(toUserComputerSetting(userType.ComputerSettings));
                                ViewerStorageFactory.DefaultStorage.GetUserTypeInfoSetting(out UserTypeInfo);
                                ViewerStorageFactory.DefaultStorage.GetUserComputerSetting(out UserComputerSetting);
                                canStartDeepIntegration();
                                logCurrentUserPlanType();
                            }
                            else
                            {
                                if (response.Code == 401)
                                {
                                    LogWriter.Error("Exiting the application due to error code 401 received");
                                    OnInvalidTokenReceived();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in userType api call: " + e.Message);
            }
        }

        /// <summary>
        /// CallUserTypeApi is not awaited, so setData and GetGroupList run at once with whatever
        /// plan data is already at hand.
        /// </summary>
        void GetUserType()
        {
            try
            {
                CallUserTypeApi();
                setData();
                GetGroupList(false);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in userType api call: " + e.Message);
            }
        }

        /// <summary>
        /// Chat is always shown; transfer and restart follow the settings' "1" value, and all show
        /// when no settings exist. This overrides the flags set from host features. The wait
        /// indicator is cleared unless a reconnect is pending.
        /// </summary>
        void SetChatFTURestartStatus()
        {
            try
            {
                bool isChat = true;
                bool isFTU = true;
                bool isRestart = true;
                if (UserComputerSetting != null)
                {
                    isFTU = UserComputerSetting.FileTransfer == "1";
                    isRestart = UserComputerSetting.RemoteReboot == "1";
                }

                connections.ForEach(c =>
                {
                    c.IsChatShow = isChat;
                    c.IsFTUShow = isFTU;
                    c.IsRestartShow = isRestart;
                });

                if (!isReconnectNeeded)
                {
                    ShowWaitStatus = false;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in set chat FTU restart status: " + e.Message);
            }
        }

        /// <summary>
        /// The JSON must be an object of string values; missing keys leave the fields null.
        /// </summary>
        CalvaBex.Common.UserTypeInfo toUserTypeInfo(string json)
        {
            CalvaBex.Common.UserTypeInfo userInfo = new UserTypeInfo();
            var plainObject = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            if (plainObject != null)
            {
                userInfo.Topic = plainObject.FirstOrDefault(x => x.Key == "topic").Value;
                userInfo.FirstName = plainObject.FirstOrDefault(x => x.Key == "first_name").Value;
                userInfo.PlanDesc = plainObject.FirstOrDefault(x => x.Key == "plan_desc").Value;
            }
            return userInfo;
        }

        /// <summary>
        /// Copies the settings field by field from the API model.
        /// </summary>
        UserComputerSetting toUserComputerSetting(ObriTo.Model.ComputerSetting computerSettings)
        {
            return new UserComputerSetting
            {
                FileTransfer = computerSettings.FileTransfer,
                HideTray = computerSettings.HideTray,
                RemotePrint = computerSettings.RemotePrint,
                RemoteReboot = computerSettings.RemoteReboot,
                SysAuth = computerSettings.SysAuth,
                SessionRecording = computerSettings.SessionRecording,
            };
        }

        /// <summary>
        /// Same mapping, from the settings model pushed by the service.
        /// </summary>
        UserComputerSetting toUserComputerSetting(UserComputerSettingModel computerSettings)
        {
            return new UserComputerSetting
            {
                FileTransfer = computerSettings.file_transfer,
                HideTray = computerSettings.hide_tray,
                RemoteReboot = computerSettings.remote_reboot,
                SysAuth = computerSettings.sys_auth,
                SessionRecording = computerSettings.session_recording,
                RemotePrint = computerSettings.remote_print
            };
        }

        #endregion

        #region connectionstatus update

        /// <summary>
        /// A host can appear in several groups, e.g. its team and the recent group, so every
        /// group's wrapper for it has its progress text hidden.
        /// </summary>
        void StopConnectionFlow(string machineId)
        {
            try
            {
                ConnectionItemModel info = GetConnectionModel(machineId);
                if (info != null)
                {
                    info.ConnectionStatus = 0;
                    info.IsShowPermissionMsg = false;
                    info.PermissionStatus = string.Empty;
                    LogWriter.Info("Stopping the connection flow for the machine: " + info.ComputerName);
                }

                foreach (GroupWrapper group in Groups)
                {
                    ConnectionItemModelWrapper machineModel = group.Machines.Find(x => (x.MachineId == machineId));
                    if (machineModel != null)
                    {
                        machineModel.ShowConnectionProgressMessage = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in stop connection flow: " + e.Message);
            }
        }
        /// <summary>
        /// Same hiding as StopConnectionFlow, without touching item state.
        /// </summary>
        void StopConnectionWaitingIndication(string machineId)
        {
            if (Groups != null)
            {
                foreach (GroupWrapper group in Groups)
                {
                    ConnectionItemModelWrapper machineModel = group.Machines.Find(x => (x.MachineId == machineId));
                    if (machineModel != null)
                    {
                        machineModel.ShowConnectionProgressMessage = false;
                    }
                }
            }
        }

        #endregion

        #region deepintegrationpipe

        /// <summary>
        /// Credentials are trimmed by CheckFocus first. A transfer gets a fresh connection id that
        /// is not kept; a connect stores it on the item because StartViewer and getPipeName read it
        /// later.
        /// </summary>
        void LaunchHostFTU(ConnectionItemModel connInfo, string personalKey,
                            string winuserName, string winPassword, bool isFTU, string sessionKey)
        {
            CheckFocus(ref winuserName, ref winPassword, ref personalKey);
            if (isFTU)
                Task.Run(async () => { await StartFileTransfer(connInfo.HostDetail.machine_id, connInfo.HostDetail.username, personalKey, winuserName, winPassword, isFTU, sessionKey, GetConnectionId(), ViewerPublicIPAddress, connInfo.HostDetail.host_name); });
            else
            {
                connInfo.ConnectionId = GetConnectionId();
                Task.Run(async () => { await Launch(connInfo.HostDetail.machine_id, connInfo.HostDetail.username, personalKey, winuserName, winPassword, isFTU, sessionKey, connInfo.ConnectionId, connInfo.HostDetail.host_name); });
            }
        }
        /// <summary>
        /// Adding keeps the first key for a machine; removal happens only when no related process
        /// still runs.
        /// </summary>
        void AddRemoveSessionlist(bool isAdd, string machineId, string sessionKey = "", bool isFTU = false)
        {
            if (isAdd)
            {
                if (!Sessionlist.Where(x => x.Key == machineId).Any())
                {
                    Sessionlist.Add(machineId, sessionKey);
                }
            }
            else
            {
                if (!checkforAppRunning(machineId, isFTU))
                    Sessionlist.Remove(machineId);
            }
        }
        /// <summary>
        /// Null when the machine has no entry, since the default pair has a null value.
        /// </summary>
        string GetSessionkey(string machineId)
        {
            return Sessionlist.Where(x => x.Key == machineId).FirstOrDefault().Value;
        }
        /// <summary>
        /// Reads the locally installed host's settings.json under the common application data
        /// folder, opened with FileShare.ReadWrite so a process holding it open for writing does
        /// not block the read. Any failure, including a missing file, yields an empty id, so no
        /// item is marked as this computer.
        /// </summary>
        string GetHostMachineId()
        {
            string machineId = string.Empty;

            try
            {
                string rpcSettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HelpDesk Performance Host", "settings.json");
                CalvaBex.Common.Settings rpcSettings = new CalvaBex.Common.Settings();
                using (var file = new FileStream(rpcSettingsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(file))
                {
                    var serializer = new Newtonsoft.Json.JsonSerializer();
                    rpcSettings = (CalvaBex.Common.Settings)serializer.Deserialize(sr, typeof(CalvaBex.Common.Settings));
                }

                if (rpcSettings != null)
                {
                    machineId = rpcSettings.Registration.MachineID;
                }
            }
            catch (Exception)
            {
                LogWriter.Debug("No Performance host is installed in this machine");
            }

            return machineId;
        }

        /// <summary>
        /// Arms the reply wait and returns false, so callers launch straight away.
        /// </summary>
        bool checkforAuthentication(ConnectionItemModel connInfo, bool isFTU)
        {
            SetResponseAwaiting(connInfo);
            return false;
        }
        /// <summary>
        /// Non-enterprise users follow the host's flag3 being "1"; enterprise users follow their
        /// SysAuth setting being "1".
        /// </summary>
        bool isWindowsAuthEnabled(ConnectionItemModel connInfo)
        {
            try
            {
                return !IsEnterpriseUser() ? connInfo.HostDetail.flag3 == "1" : UserComputerSetting.SysAuth == "1";
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in isWindowsAuthEnabled: " + e.Message);
            }
            return false;
        }
        #endregion

        #region filter

        public string FilterSelected
        {
            get { return filterSelected; }
            set { filterSelected = value; OnPropertyChanged("FilterSelected"); }
        }
        public string NoComputersMessage
        {
            get { return noComputersMessage; }
            set { noComputersMessage = value; OnPropertyChanged("NoComputersMessage"); }
        }
        #endregion
        #region codecclose

        /// <summary>
        /// Acts only for the process the item last started, so the exit of a viewer replaced in
        /// ViewerService_OnHostStarted is logged and ignored.
        /// </summary>
        private async void OnCodecClosed(ConnectionItemModel info, int processId)
        {
            if (info != null)
            {
                if (info.ProcessId == processId)
                {
                    string machineId = info.HostDetail.machine_id;
                    rpcAppConnector.RemoveProcessItem(machineId);
                    await CodecCloseProcessing(info);
                }
                else
                {
                    LogWriter.Info("Could not find the connection item with process id: " + processId.ToString());
                }
            }
        }
        /// <summary>
        /// The process id is reset first, so a second exit report for the same process no longer
        /// matches in OnCodecClosed.
        /// </summary>
        private async Task<bool> CodecCloseProcessing(ConnectionItemModel info)
        {
            LogWriter.Info("Marking the item as not connected: " + info.ComputerName);
            info.ProcessId = 0;
            await StopCodecflow(info);
            return true;
        }

        /// <summary>
        /// Closes the pipe, drops the session entry unless a process runs, resets status and
        /// buttons, removes the backup, checks the transfer log for "&lt;host&gt;_&lt;viewer&gt;",
        /// tidies recordings, and then exits the app.
        /// </summary>
        private async Task<bool> StopCodecflow(ConnectionItemModel info)
        {
            bool isDone = true;
            string machineId = info.HostDetail.machine_id;
            StopPipeServer(info);
            AddRemoveSessionlist(false, machineId);
            StopConnectionFlow(machineId);
            enableChatFTUButtons(machineId);

            RemoveConnectionBackup(info);
            StartFileTransferLogChecking(machineId + "_" + viewerService.GetMachineId());

            AutoRecordingStorageProcessor.CheckforStorageCleanup();

            ExitApp(); // exit the app after the codec app closed
            return isDone;
        }

        /// <summary>
        /// Resets the chat and transfer flags only when their clients are no longer running.
        /// </summary>
        private void enableChatFTUButtons(string machineId)
        {
            ConnectionItemModel info = GetConnectionModel(machineId);
            if (info != null)
            {
                if (!rpcAppChatConnector.IsAppRunning(GetChatMachineId(machineId)))
                {
                    info.IsChatConnected = false;
                }
                if (!rpcAppFTUConnector.IsAppRunning(machineId))
                {
                    info.IsFTUConnected = false;
                }
            }
        }

        /// <summary>
        /// E.g. host H and viewer V give "H_V_Chat".
        /// </summary>
        private string GetChatMachineId(string machineId)
        {
            return machineId + "_" + viewerService.GetMachineId() + "_Chat";
        }

        /// <summary>
        /// Locked so a lookup cannot overlap the swap in setHostDetails.
        /// </summary>
        private ConnectionItemModel GetConnectionModel(string machineId)
        {
            lock (connectiondataAccessLock)
            {
                return connections.Find(c => c.HostDetail.machine_id == machineId);
            }
        }

        private CalvaBex.Common.RegistrationData GetRegistrationData()
        {
            var registration = new CalvaBex.Common.RegistrationData();
            ViewerStorageFactory.DefaultStorage.GetRegistrationData(ref registration);
            return registration;
        }

        /// <summary>
        /// True when any viewer, transfer or chat client session is active.
        /// </summary>
        public bool IsActiveSessionExists()
        {
            if (rpcAppConnector.IsActiveSession())
                return true;
            if (rpcAppFTUConnector.IsActiveSession())
                return true;
            return rpcAppChatConnector.IsActiveSession();
        }

        #endregion

        /// <summary>
        /// The receive loop failed; the wait indicator stays until ViewerService_OnConnected clears
        /// the flag.
        /// </summary>
        void ViewerService_OnReceiveOnceError()
        {
            isReconnectNeeded = true;
            ShowWaitStatus = IsOnline;
        }

        /// <summary>
        /// Timing reference is timerConnection, set at the click or the credential submit.
        /// </summary>
        void WriteConnectionTimeLog(string msg)
        {
            LogWriter.Info("Connection time " + (DateTime.Now - timerConnection).TotalSeconds.ToString() + " - " + msg);
        }

        /// <summary>
        /// The connection may be the last prerequisite for the integration flow.
        /// </summary>
        void ViewerService_OnConnected()
        {
            isReconnectNeeded = false;
            canStartDeepIntegration();
        }

        /// <summary>
        /// Replaces any earlier entry for the same machine.
        /// </summary>
        void SetConnectionBackup(ConnectionItemModel info)
        {
            ConnectionItemModel stored = connectionBackup.Find(x => x.HostDetail.machine_id == info.HostDetail.machine_id);
            if (stored != null)
            {
                connectionBackup.Remove(stored);
            }
            connectionBackup.Add(info);
        }

        ConnectionItemModel GetConnectionBackup(string machineId)
        {
            var info = connectionBackup.Find(x => x.HostDetail.machine_id == machineId);
            if (info != null)
            {
                return info;
            }
            return null;
        }

        void RemoveConnectionBackup(ConnectionItemModel info)
        {
            ConnectionItemModel stored = connectionBackup.Find(x => x.HostDetail.machine_id == info.HostDetail.machine_id);
            if (stored != null)
            {
                connectionBackup.Remove(stored);
            }
        }

        /// <summary>
        /// UTC time to the millisecond, 15 digits in "yyMMddHHmmssfff" form.
        /// </summary>
        string GetConnectionId()
        {
            return DateTime.UtcNow.ToString("yyMMddHHmmssfff");
        }

        public string Language
        {
            get { return ResourceLoader.Instance.GetLanguageSelected(); }
        }

        #region logoutstuff

        /// <summary>
        /// Shows the wait state, closes viewer and chat clients, aborts transfer clients, tears
        /// down connected items, then runs the owner's logout step.
        /// </summary>
        public async void ProcessLoggingforConnectedItems()
        {
            ShowWaitStatus = true;
            rpcAppConnector.CloseAllApps();
            rpcAppChatConnector.CloseAllApps();
            rpcAppFTUConnector.AbortFTUClients(viewerService.GetMachineId());
            await CodecClose();
            LogOutAction.Invoke();
        }

        /// <summary>
        /// Tears down every connected item concurrently and waits for all of them; the result is
        /// true in every case.
        /// </summary>
        public async Task<bool> CodecClose()
        {
            if (connections != null)
            {
                List<ConnectionItemModel> activeConnections = connections.FindAll(c => c.IsConnected);
                if (activeConnections.Any())
                {
                    List<Task<bool>> tasks = new List<Task<bool>>();
                    foreach (ConnectionItemModel connection in activeConnections)
                    {
                        tasks.Add(CodecCloseProcessing(connection));
                    }
                    foreach (bool task in await Task.WhenAll(tasks)) { }
                }
            }
            return true;
        }
        /// <summary>
        /// Only when a log exists; processing starts after two seconds for the given id, which is
        /// empty at startup.
        /// </summary>
        private void StartFileTransferLogChecking(string machineId)
        {
            if (fileTransferLogUtil.IsLogExists())
            {
                Task.Delay(2000).ContinueWith(t =>
                {
                    fileTransferLogUtil.ProcessFileTransferLog(machineId);
                });
            }
        }
        #endregion

        /// <summary>
        /// 1005 means waiting, 1006 denied, any other value timed out; denial and timeout reset the
        /// attempt and exit the web launcher.
        /// </summary>
        private void ViewerService_OnRequestPermissionReceived(ReceiveMessageModel receiveData)
        {
            string type = ReceiveMessageModel.GetStringParam(receiveData.getParams(), "permissionStatus", "");
            ConnectionItemModel connInfo = GetConnectionModel(receiveData.from_machine_id);
            if (connInfo != null)
            {
                switch (Convert.ToInt16(type))
                {
                    case 1005:
                        showPermissionMsg(connInfo, "waiting", DeepIntegrationOutMessage.WaitingforthePermission);
                        break;

                    case 1006:
                        showPermissionMsg(connInfo, "denied", DeepIntegrationOutMessage.PermissionDenied);
                        resetOnPermissionflow(connInfo, receiveData.from_machine_id);
                        ExitWeblauncher();
                        break;

                    default: // timedout
                        showPermissionMsg(connInfo, "timedout", DeepIntegrationOutMessage.PermissionDenied);
                        resetOnPermissionflow(connInfo, receiveData.from_machine_id);
                        ExitWeblauncher();
                        break;
                }
            }
        }

        /// <summary>
        /// The flow is stopped three seconds later, so the denial or timeout text stays visible
        /// that long.
        /// </summary>
        private void resetOnPermissionflow(ConnectionItemModel connection, string machineId)
        {
            connection.FTUConnectionInProgress = false;
            SetConnectionProgressFlag(isFTUClicked);
            ClearResponseAwaiting(connection);
            Task.Delay(3000).ContinueWith(t => StopConnectionFlow(machineId));
        }

        /// <summary>
        /// Credentials are saved at this point as well, then the status is reported.
        /// </summary>
        private void showPermissionMsg(ConnectionItemModel connInfo, string type, DeepIntegrationOutMessage status)
        {
            connInfo.IsShowPermissionMsg = true;
            connInfo.PermissionStatus = type;
            OnAuthenticationSuccess(connInfo.HostDetail.machine_id);
            SendDeepIntegrationMsg(status, connInfo.HostDetail.machine_id);
        }

        /// <summary>
        /// Host name of the online, supported entry marked as this computer, else
        /// Environment.MachineName.
        /// </summary>
        private string GetViewerName()
        {
            string viewerName = string.Empty;
            try
            {
                var myComputer = connections.Find(x => x.IsMyComputer && ((x.HostDetail.host_os == "1") || (x.HostDetail.host_os == "2")) && ((x.HostDetail.host_status == "1") || (x.HostDetail.host_status == "2")));
                if (myComputer != null)
                {
                    viewerName = myComputer.HostDetail.host_name;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in get viewer name: " + e.Message);
            }
            finally
            {
                if (string.IsNullOrWhiteSpace(viewerName))
                {
                    viewerName = Environment.MachineName;
                }
            }
            return viewerName;
        }

        /// <summary>
        /// Re-reads cached plan data from storage.
        /// </summary>
        public void OnUserTypeInfoChanged()
        {
            LogWriter.Info("User type info changed - resetting the user type data");
            this.setUserTypeInfo();
        }

        bool isAuthenticationWindowInitialized()
        {
            return (AuthenticationViewModel != null);
        }

        private void ExitWeblauncher()
        {
            if (Global.Weblauncherflow)
            {
                ExitApp();
            }
        }

        private string getCodecAbortEventName()
        {
            return "Global\\ExitCodecAbort_viewer";
        }

        private List<ConnectionItemModel> getActiveSessions()
        {
            return this.connections.FindAll(c => c.ConnectionStatus == 2);
        }

        #region integrate

        /// <summary>
        /// Starts the listener only when no integration pipe object exists yet.
        /// </summary>
        private void StartDeepIntegrationPipeThread()
        {
            if (DeepIntegrationPipeServer == null)
            {
                Thread thread = new Thread(() =>
                {
                    startInteGratedServer(GetDeepIntegrationPipeName());
                });
                thread.Start();
            }
        }

        /// <summary>
        /// E.g. with connection id "abc" outside attended flow the name is
        /// "RPC_DEEP_INTEGRATION_PIPE_abc"; without an id the suffix is omitted.
        /// </summary>
        string GetDeepIntegrationPipeName()
        {
            string deepintegrationpipename = (Global.AttendedAccessflow ? "RPC_ATTENDED_PIPE" : "RPC_DEEP_INTEGRATION_PIPE")
                                        + ((!string.IsNullOrWhiteSpace(Global.ConnectionId)) ? "_" + Global.ConnectionId : string.Empty);
            return deepintegrationpipename;
        }

        /// <summary>
        /// A single allow rule granting read and write to the current Windows user's SID.
        /// </summary>
        private PipeSecurity createSystemIOPipeSecurity()
        {
            var sid = WindowsIdentity.GetCurrent().User;
            var rule = new PipeAccessRule(sid, PipeAccessRights.ReadWrite, AccessControlType.Allow);
            PipeSecurity security = new PipeSecurity();
            security.SetAccessRule(rule);
            return security;
        }

        /// <summary>
        /// Single instance, message mode, using the current-user ACL from
        /// createSystemIOPipeSecurity. One client is served until ClosePipeStreamObjetcs; blank
        /// reads pause 10 ms. Any exception, including a failed create, ends the listener with a
        /// warning.
        /// </summary>
        private void startInteGratedServer(string pipeName)
        {
            try
            {
                LogWriter.Info("Starting pipe server: " + pipeName);
                PipeSecurity currentUser = createSystemIOPipeSecurity();
                DeepIntegrationPipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1,
                                        PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, currentUser, HandleInheritability.None);
                DeepIntegrationPipeServer.WaitForConnection();
                LogWriter.Info("Got pipe connection: " + pipeName);
                using (StreamReader sr = new StreamReader(DeepIntegrationPipeServer))
                {
                    while (!isDeepIntegrationPipeDisconnected)
                    {
                        string message = sr.ReadLine();
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            resetConnectionId();
                            processDeepIntegrationMessage(message);
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Warning("Exception in pipe connection: " + pipeName + " - " + e.Message);
            }
        }

        /// <summary>
        /// In attended access flow each incoming message clears the previous connection id.
        /// </summary>
        private void resetConnectionId()
        {
            if (Global.AttendedAccessflow)
            {
                Global.ConnectionId = string.Empty;
            }
        }

        /// <summary>
        /// The first "|" field is a command number; the other fields depend on the command. Except
        /// in attended flow with no connection id, commands are refused while the service is
        /// offline. An undefined number reaches the default branch and non-numeric text is logged
        /// as an error; the main window is then shown or hidden.
        /// </summary>
        private void processDeepIntegrationMessage(string msg)
        {
            try
            {
                LogWriter.Info("Deep integration message received: " + msg);
                string[] msgcontents = msg.Split('|');
                if (msgcontents.Length > 0)
                {
                    CalvaBexPerformanceCommand statusType = (CalvaBexPerformanceCommand)Enum.Parse(typeof(CalvaBexPerformanceCommand), msgcontents[0]);
                    if (!Global.AttendedAccessflow || (Global.AttendedAccessflow && !string.IsNullOrWhiteSpace(Global.ConnectionId)))
                    {
                        if (!isConnectionReady(statusType))
                        {
                            return;
                        }
                    }

                    switch (statusType)
                    {
                        case CalvaBexPerformanceCommand.ConnectToHost:
                            connectToHost(msgcontents);
                            break;

                        case CalvaBexPerformanceCommand.ConnectToChat:
                            connectToChat(msgcontents);
                            break;

                        case CalvaBexPerformanceCommand.ConnectToFTU:
                            connectToFTU(msgcontents);
                            break;

                        case CalvaBexPerformanceCommand.Restart:
                            restartOrRestartinSafemode(msgcontents, "normal");
                            break;

                        case CalvaBexPerformanceCommand.RestartSafeMode:
                            restartOrRestartinSafemode(msgcontents, "safemode");
                            break;

                        case CalvaBexPerformanceCommand.CloseConnection:
                            CloseConnection(msgcontents);
                            break;

                        case CalvaBexPerformanceCommand.SendErrorReport:
                            SendErrorReoprt.ProcessS3LogUpload(msgcontents);
                            break;

                        case CalvaBexPerformanceCommand.CloseFTUConnection:
                            CloseFTUConnection(msgcontents);
                            break;

                        case CalvaBexPerformanceCommand.ExitApp:
                            getActiveSessions()?.ForEach(session =>
                            {
                                SetCodecExitEvent(session, getCodecAbortEventName());
                            });
                            ExitApp();
                            break;

                        default:
                            LogWriter.Info("UnHandled message received in Deep Integration server.");
                            break;
                    }
                }
                ShowUIonDeepFlow();
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in deep integration: " + e.Message);
            }
        }

        /// <summary>
        /// Reports not-ready, for transfer or in general, when the service is disconnected.
        /// </summary>
        private bool isConnectionReady(CalvaBexPerformanceCommand statusType)
        {
            if (!viewerService.Connected)
            {
                if (statusType == CalvaBexPerformanceCommand.ConnectToFTU)
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionNotReadyFTU, string.Empty);
                }
                else
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.ConnectionNotReady, string.Empty);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Field 1 is the host id. Aborts a running transfer client and resets the item's transfer
        /// and wait state, including isFTUClicked.
        /// </summary>
        private void CloseFTUConnection(string[] pipemessage)
        {
            ConnectionItemModel connection = connections.Find(x => x.HostDetail.machine_id == HostMachineIDPrefix + pipemessage[1]);
            if (connection != null)
            {
                if (connection.IsFTUConnected)
                {
                    var machineId = connection.HostDetail.machine_id + "_" + viewerService.GetMachineId();
                    rpcAppFTUConnector.AbortFTUClient(machineId);
                }
                connection.IsFTUConnected = false;
                connection.FTUConnectionInProgress = false;

                SetConnectionProgressFlag(isFTUClicked);
                isFTUClicked = false;

                resetPermissionMsg(connection);
                ClearResponseAwaiting(connection);
            }
        }

        /// <summary>
        /// Field 1 is the host id. The host is told to exit; a running viewer is closed as if the
        /// host had ended it, otherwise a pending attempt is cancelled.
        /// </summary>
        private void CloseConnection(string[] pipemessage)
        {
            ConnectionItemModel info = connections.Find(x => x.HostDetail.machine_id == HostMachineIDPrefix + pipemessage[1]);
            if (info != null)
            {
                Task.Run(async () => { await viewerService.SendCodecHostExit(info.HostDetail.machine_id, info.HostDetail.username); });
                if (info.ConnectionStatus == 2)
                {
                    ViewerService_OnCodecViewerExitReceived(info.HostDetail.machine_id);
                }
                else
                {
                    StopConnectionFlow(info.HostDetail.machine_id);
                    ClearResponseAwaiting(info);
                    SetConnectionProgressFlag(isFTUClicked);
                }
            }
        }

        /// <summary>
        /// Field 1 is the client handle used as owner for dialogs, field 2 the host id; offline or
        /// unknown hosts are reported.
        /// </summary>
        private void restartOrRestartinSafemode(string[] pipemessage, string mode)
        {
            Global.DeepClientAppHandle = pipemessage[1];
            ConnectionItemModel connection = connections.Find(x => x.HostDetail.machine_id == HostMachineIDPrefix + pipemessage[2]);
            if (connection != null)
            {
                if (connection.IsOnline)
                {
                    selectedConnectionItem = connection;
                    OnRestartClicked(mode);
                }
                else
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostOffline, connection.HostDetail.machine_id);
                    LogWriter.Info("Host machine is not online. Not proceeding with deep integration restart request");
                }
            }
            else
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostDetailNotAvailable, pipemessage[2]);
                LogWriter.Info("No such host details found with the requested machine id");
            }
        }

        /// <summary>
        /// Field 1 is the client handle, field 2 the host id; already connected or in-progress
        /// transfers are reported instead of started.
        /// </summary>
        private void connectToFTU(string[] pipemessage)
        {
            Global.DeepClientAppHandle = pipemessage[1];
            ConnectionItemModel connection = connections.Find(x => x.HostDetail.machine_id == HostMachineIDPrefix + pipemessage[2]);
            if (connection != null)
            {
                if (connection.IsFTUConnected)
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.FTUConnected, connection.HostDetail.machine_id);
                    LogWriter.Info("FTU is already connected in this host machine. Not proceeding with deep integration ftu request");
                }
                else if (connection.FTUConnectionInProgress)
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.FTUConnectionInProgress, connection.HostDetail.machine_id);
                    LogWriter.Info("FTU connection is already in progress. Not proceeding with deep integration ftu request");
                }
                else
                {
                    FileTransferActivity(connection);
                }
            }
            else
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostDetailNotAvailableFTU, pipemessage[2]);
                LogWriter.Info("No such host details found with the requested machine id");
            }
        }

        /// <summary>
        /// Field 1 is the host id; chat requests carry no client handle.
        /// </summary>
        private void connectToChat(string[] pipemessage)
        {
            ConnectionItemModel connection = connections.Find(x => x.HostDetail.machine_id == HostMachineIDPrefix + pipemessage[1]);
            if (connection != null)
            {
                OnChatClicked(connection);
            }
            else
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostDetailNotAvailable, pipemessage[1]);
                LogWriter.Info("No such host details found with the requested machine id");
            }
        }

        /// <summary>
        /// Field 2 is the host id, except in attended access with no connection id yet, where it
        /// names the host to reconnect to.
        /// </summary>
        private void connectToHost(string[] pipemessage)
        {
            Global.DeepClientAppHandle = pipemessage[1];
            if (!Global.AttendedAccessflow || (Global.AttendedAccessflow && !string.IsNullOrWhiteSpace(Global.ConnectionId)))
            {
                ConnectionItemModel connection = connections.Find(x => x.HostDetail.machine_id == HostMachineIDPrefix + pipemessage[2]);
                if (connection != null)
                {
                    selectedConnectionItem = connection;
                    ConnectionActivity(connection);
                }
                else
                {
                    SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostDetailNotAvailable, pipemessage[2]);
                    LogWriter.Info("No such host details found with the requested machine id");
                }
            }
            else
            {
                connectToHostAttended(pipemessage);
            }
        }

        private void connectToHostAttended(string[] pipemessage)
        {
            if (Global.AttendedAccessflow)
            {
                reconnectAttendedAccess(pipemessage[2]);
            }
        }

        /// <summary>
        /// Resets state for a fresh load against the new host: threads may start again, the
        /// integration flow may restart, the host list is emptied and registration re-read;
        /// OnWebSocketClosed then quits and reconnects.
        /// </summary>
        private void reconnectAttendedAccess(string hostMachineId)
        {
            // Appending hostMachinteId as connection id to the setting web file so that the web setting will get stored will get stored to the specific connection file
            ViewerSettingsFileMonitor.Instance.AppendConnectionIdWithSettingsWeb(hostMachineId, Global.SettingsPath);

            connectionThreadStarted = false;
            isDeepIntegrationFlowStarted = false;
            connections = new List<ConnectionItemModel>();
            IsRegistrationValid = ViewerStorageFactory.DefaultStorage.IsRegistrationValid();
            loadInitialData();
            OnWebSocketClosed();

            // Updating connection id as host machine id only after updating the file name of the setting web file(user-{username}-{computername}.txt)
            Global.ConnectionId = hostMachineId;
        }

        /// <summary>
        /// A "Showui" file next to the executable shows the main window; otherwise the window is
        /// hidden.
        /// </summary>
        private void ShowUIonDeepFlow()
        {
            string showui = AppDomain.CurrentDomain.BaseDirectory + "\\Showui";
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (File.Exists(showui))
                {
                    if (Application.Current.MainWindow.Visibility != Visibility.Visible)
                        Application.Current.MainWindow.Show();
                }
                else if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                {
                    Application.Current.MainWindow.Hide();
                }

            }));
        }

        /// <summary>
        /// Helper processes are closed through ProcessLoggingforConnectedItems, then the process
        /// ends with exit code 0.
        /// </summary>
        public void ExitApp()
        {
            ProcessLoggingforConnectedItems();
            Environment.Exit(0);
        }

        /// <summary>
        /// Sends "&lt;status number&gt;[|&lt;unprefixed id&gt;][|&lt;text&gt;]" plus a newline when
        /// the pipe object exists, e.g. the prefixed id of host A with text "UDP" gives
        /// "&lt;n&gt;|A|UDP". The writer is flushed but not disposed, since disposing it would
        /// close the pipe; the status name is appended only to the logged copy.
        /// </summary>
        private void SendDeepIntegrationMsg(DeepIntegrationOutMessage statusId, string machineId, string msg = "")
        {
            try
            {
                if (DeepIntegrationPipeServer != null)
                {
                    string message = ((int)statusId).ToString();
                    if (!string.IsNullOrWhiteSpace(machineId))
                    {
                        machineId = machineId.Replace(HostMachineIDPrefix, "");
                        message = message + "|" + machineId;
                    }
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        message = message + "|" + msg;
                    }
                    StreamWriter sw = new StreamWriter(DeepIntegrationPipeServer);
                    sw.WriteLine(message);
                    sw.Flush();
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        message = message + "|" + statusId.ToString();
                    }
                    LogWriter.Info("Sending deep integration msg: " + message);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in deep integration: " + e.Message);
            }
        }

        /// <summary>
        /// Reports the first matching reason: in progress, offline, then this computer.
        /// </summary>
        private void setDeepIntegrationFTUMsgs(ConnectionItemModel info)
        {
            string msg = string.Empty;
            if (info.FTUConnectionInProgress)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.FTUConnectionInProgress, info.HostDetail.machine_id);
                msg = "ftu already in connecting state";
            }
            else if (!info.IsOnline)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostOfflineFTU, info.HostDetail.machine_id);
                msg = "host is offline";
            }
            else if (info.IsMyComputer)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostIsThisComputerFTU, info.HostDetail.machine_id);
                msg = "this computer machine id received";
            }
            LogWriter.Info("Not proceeding with the deep integration connection request as " + msg);
        }

        /// <summary>
        /// Reports the first matching reason: connecting, connected, offline, then this computer.
        /// </summary>
        private void setDeepIntegrationConnectionMsgs(ConnectionItemModel info)
        {
            string msg = string.Empty;
            if (info.ConnectionStatus == 1)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostConnectionInProgress, info.HostDetail.machine_id);
                msg = "host already in connecting state";
            }
            else if (info.ConnectionStatus == 2)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostConnected, info.HostDetail.machine_id);
                msg = "host already connected";
            }
            else if (!info.IsOnline)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostOffline, info.HostDetail.machine_id);
                msg = "host is offline";
            }
            else if (info.IsMyComputer)
            {
                SendDeepIntegrationMsg(DeepIntegrationOutMessage.HostIsThisComputer, info.HostDetail.machine_id);
                msg = "this computer machine id received";
            }
            LogWriter.Info("Not proceeding with the deep integration connection request as " + msg);
        }

        #endregion

        #region s3logupload

        /// <summary>
        /// A file-size status asks each connected host to upload its log with the message; other
        /// statuses are mapped and sent over the integration pipe.
        /// </summary>
        public void OnErrorReportLogNotified(int status, string message)
        {
            if (status == (int)CalvaBexPerformanceStatus.SendErrorReportFileSize)
            {
                var activeSessions = getActiveSessions();

                foreach (ConnectionItemModel session in activeSessions)
                {
                    Task.Run(async () =>
                    {
                        await viewerService.UploadHostLog(session.HostDetail.machine_id, session.HostDetail.username, message);
                    });
                }
            }
            else
            {
                SendDeepIntegrationMsg(S3ProgressStatusToConnectionStatus(status), string.Empty, message);
            }
        }

        /// <summary>
        /// Statuses without a mapping report "no log".
        /// </summary>
        private DeepIntegrationOutMessage S3ProgressStatusToConnectionStatus(int status)
        {
            DeepIntegrationOutMessage progress = DeepIntegrationOutMessage.SendErrorReportNoLog;
            switch ((S3ProgressStatus)Enum.Parse(typeof(S3ProgressStatus), status.ToString()))
            {
                case S3ProgressStatus.Started:
                    progress = DeepIntegrationOutMessage.SendErrorReportStartedProcessing;
                    break;

                case S3ProgressStatus.InProgress:
                    progress = DeepIntegrationOutMessage.SendErrorReportInProgress;
                    break;

                case S3ProgressStatus.NoLog:
                    progress = DeepIntegrationOutMessage.SendErrorReportNoLog;
                    break;

                case S3ProgressStatus.Failed:
                    progress = DeepIntegrationOutMessage.SendErrorReportFailed;
                    break;

                case S3ProgressStatus.Progress:
                    progress = DeepIntegrationOutMessage.SendErrorReportProgress;
                    break;

                case S3ProgressStatus.Completed:
                    progress = DeepIntegrationOutMessage.SendErrorReportSuccess;
                    break;
            }
            return progress;
        }
        #endregion

        /// <summary>
        /// A failure leaves hardWareStatus unchanged.
        /// </summary>
        private void LaunchHardWareMonitorUtility()
        {
            try
            {
                hardWareStatus = rpcAppConnector.LaunchHardWareMonitorUtility();
            }
            catch { }
        }
    }
}
