using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// The main window's state: the settings file, the tray icon, the host lists, the worker threads and the values
    /// that the other slices of IxvaVan share.
    /// </summary>
    public partial class IxvaVan : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public IniFile ini = new IniFile("RPCSettings.ini");
        public NotifyIcon notifyIcon;
        public ObriTo.RPC_Components.RPCViewer m_rpcViewer;
        private Server serverHandler;
        public WebSocketClient.RPCWebSocketClient webSockForHostList;
        private UpgradeBox upgradeBox;
        public NotificationBanner NotificationGeneral;
        public Login2FAuthentication objLogin2FAuthentication;
        public static string ThirdParty2FALoginResponse = string.Empty;

        private Thread SuiteWebsocketForRefreshThread, SuitePingThread, RenameReceiveEventthread, RemoveHostReceiveEventthread,
            FBMessageBroadCastEventthread, EndSessionReceiveEventthread, ViewerAutoRefreshThread, ViewerIncAutoRefreshThread,
            SendMessageToHostEventthread, AutoRefreshThread, ChangePersonalKeyEventThread, m_accMonitorThread, m_credentialMonitorThread;

        public List<HostListData> CompleteHostList = new List<HostListData>();
        public List<HostListData> OnlineList = new List<HostListData>();
        public List<HostListData> InsessionList = new List<HostListData>();
        public List<HostListData> OfflineList = new List<HostListData>();
        public List<HistoryHostList> HistoryHostList = new List<HistoryHostList>();
        public Queue<string> ChangeListQueue = new Queue<string>();
        public List<KeyValuePair<string, string>> CountryCodesList = new List<KeyValuePair<string, string>>();
        private List<string> StoredUsernameCompleteList = new List<string>();
        private List<string> StoredUsernameSearchList = new List<string>();
        private List<string> StoredSessionIDCompleteList = new List<string>();
        public Dictionary<string, string> groupsDictionary = new Dictionary<string, string>();
        public Dictionary<string, string> OnlineHoststryingConnection = new Dictionary<string, string>();
        public Dictionary<string, int> ViewerProcessIdForHostsDictionary = new Dictionary<string, int>();

        // [General Settings] Inactivity (minutes, 1440 = off) to the position of the inactivity slider
        private Dictionary<string, int> INA_Slider_Dic = new Dictionary<string, int>()
        {
            { "1440", 30 }, { "30", 38 }, { "60", 46 }, { "120", 54 }, { "180", 62 },
            { "240", 70 }, { "300", 78 }, { "360", 86 }, { "420", 94 }, { "480", 100 }
        };

        public HostListData ContextMenuClickedItem;
        public CollectionView NewAccountHostListView;
        public ScrollViewer SessionListViewScrollViewer, HistoryListViewScrollViewer;
        public Visibility SessionListViewPreviousScrollStatus, HistoryListViewPreviousScrollStatus;
        public DispatcherTimer NotificationCloseTimer, CompleteListCloseTimer, timerViewerClose, timerHostClose;
        private Regex regexEmail = new Regex(@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);

        public bool bSSOLogin, bSelfCompterOnline, isSearch, noInternet, IgnoreAutoRefresh, Intellisense, focusKeyDownUsername,
            preventDoubleRefresh, viewDefined, bCompleteListCount, NoHostForUser, IsThirdPartyLogin, updatingConnectionStatus,
            PreferenceLoaded, PreferenceLoading, isAdjustedScrollHeightWith190, isAdjustedScrollHeightWith226,
            DateTimeCurrentSortOder, SessionTypeCurrentSortOder;

        public string MACID = string.Empty, m_viewerUsername = string.Empty, m_viewerPassword = string.Empty, hostUserName = string.Empty,
            hostPassword = string.Empty, strParent_PT = string.Empty, strSubuser = string.Empty, SubUserGroup = string.Empty,
            AccountStatus = string.Empty, AutoConnectionID = string.Empty, HostOSVer = string.Empty;

        public int SelectedTab, WinOrMac, filterCount;
        private int HTTPTIMEOUT = 12000;
        public double leftprev, topprev;

        private bool _viewerLoggedIn, _instantAccessButtonEnabled;
        private int _numberOfHosts;
        private string _totalCount, _noListContent, _username, _setupUAccessContent;

        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
    }
}
