using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using WebSocketClient;

namespace ObbeZa
{
    using NativeProgressDialog = ZalleRix.NativeProgressDialog;
    // The members of the Browser window that no slice declares: constructor, PropertyChanged, the drop-target members and the state the slices share
    public partial class Browser
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Browser()
        {
            InitializeComponent();
            ClientPipe = new NamedPipeClient { PipeName = App.strProductname == "Helpdesk" ? @"\\.\pipe\RPCHDFTViewerClientPipe" : @"\\.\pipe\RPCFTViewerClientPipe" };
            iniPath = new IniFile("RPCSettings.ini");
            new Thread(StopFileTransferEvent) { IsBackground = true }.Start();
            if (App.connType == 5)
            {
                // Printer mode: RPCFTViewer_Loaded starts no connection, StartConnection runs the print flow
                new Thread(initializeSocket) { IsBackground = true }.Start();
            }
            else
            {
                PopulateFolders("Computer");
            }
        }

        // Files dropped on a listing from outside the window are copied like the send button does
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.Copy;
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            if (dropInfo.VisualTarget == RightFolderListing)
                viewerToHost_Click(viewerToHost, new RoutedEventArgs());
            else if (dropInfo.VisualTarget == LeftFolderListing)
                hostToViewer_Click(hostToViewer, new RoutedEventArgs());
        }

        // Bound lists of the two panes
        private ObservableCollection<FolderItem> _leftFolderList = new ObservableCollection<FolderItem>();
        public ObservableCollection<FolderItem> LeftFolderList { get { return _leftFolderList; } set { _leftFolderList = value; NotifyPropertyChanged("LeftFolderList"); } }
        private ObservableCollection<FolderItem> _rightFolderList = new ObservableCollection<FolderItem>();
        public ObservableCollection<FolderItem> RightFolderList { get { return _rightFolderList; } set { _rightFolderList = value; NotifyPropertyChanged("RightFolderList"); } }
        public ObservableCollection<FolderItem> RemoteDropDownList { get; } = new ObservableCollection<FolderItem>();
        private ObservableCollection<FolderItem> RFoldersList = new ObservableCollection<FolderItem>();
        private ObservableCollection<FolderItem> RFilesList = new ObservableCollection<FolderItem>();
        private string _itemsCountMessage = string.Empty;
        public string ItemsCountMessage { get { return _itemsCountMessage; } set { _itemsCountMessage = value; NotifyPropertyChanged("ItemsCountMessage"); } }

        private FolderItem LeftCurrentContextItem;
        private FolderItem RightCurrentContextItem;
        private List<FileAttributeStruct> remoteFileList = new List<FileAttributeStruct>();
        private Dictionary<string, ImageSource> localIconCollection = new Dictionary<string, ImageSource>();
        private Dictionary<string, ImageSource> RemoteIconCollection = new Dictionary<string, ImageSource>();
        private Dictionary<string, string> localDropDownDict = new Dictionary<string, string>();
        private Dictionary<string, string> RemoteDropDownDict = new Dictionary<string, string>();

        // Connection state
        public Thread SuiteReconnectionThread;
        public bool Connectionestablished = false;
        private string OwnerTopicID = string.Empty;
        private string strUrl2 = string.Empty;
        private string allow_deny = "1";
        private string unicodesupport = "1";
        private RPCWebSocketClient newWebSockBroker;
        private Socket sListener;
        private Socket LanSocket2;
        private int LanPort;
        private Thread tlogoff;
        private Timer timerws;
        private Timer timelan;
        private bool IsHostLogOffState = false;
        private bool IsLanConnectionFailedSwitchtoTCP = false;
        private bool Flag_NeedWebSock2 = false;
        private bool IsFirstConnectionShiftToSuiteFT = false;
        private bool IsAllowedUser = false;
        private bool IsWaiting = false;
        private bool waitBeforeClose = false;
        private int proxyretrycount = 0;
        private int iRPCVersionNo = 0;
        private int RPC_FT_V_OSTYPE = 0;
        private string hostos = string.Empty;
        private string previousmsg = string.Empty;
        private string previouspath = string.Empty;
        public NamedPipeClient ClientPipe { get { return Rpcft_ClientIPC.ClientPipe; } set { Rpcft_ClientIPC.ClientPipe = value; } }
        private IniFile iniPath;
        private AESEncryptionTool encryptTool = new AESEncryptionTool();
        private CompressionHelper compressTool = new CompressionHelper();

        // Transfer, progress and backup state
        public NativeProgressDialog pd;
        private Stopwatch stopwatch = new Stopwatch();
        private DispatcherTimer printTimer;
        private DispatcherTimer backupTimer;
        public long TotalBackupSetSize = 0;
        public long TotalBackupFileCount = 0;
        private long CurrentBackedUpSize = 0;
        private long TotalSizeToSkipH2V = 0;
        public bool bOverrideCancelled = false;
        private bool bProgressDailog = false;
        private bool Isprogressbaropen = false;
        private bool IsShowProgreesbarOnlyforFt = false;
        private bool startresumefunctionality = false;
        private Dictionary<string, long> H2VBackupList = new Dictionary<string, long>();
        private Dictionary<string, long> FileSizeArray = new Dictionary<string, long>();
        private Dictionary<string, bool> skipFileListH2V = new Dictionary<string, bool>();
        private Dictionary<string, bool> ExistingItemDictionary = new Dictionary<string, bool>();
        private List<string> ExistingItemList = new List<string>();
        private List<string> RemoteItemsParentPathList = new List<string>();
        private string strH2VResumeFilePath = string.Empty;
        private string strH2VResumeFilePath_Con2 = string.Empty;
        private string prevbackupPath = string.Empty;
        private string finalDestination = string.Empty;
        private long m_Size = 0;
        private string m_strLMD = string.Empty;
        private bool isRemAllChkdForOvrride = false;
        private bool remDlgResultForOvrride = false;
        private bool isRemAllChkdForSkip = false;
        private bool remDlgResultForskip = false;
        private bool remDlgResultForOvrride_VTH = false;
        private bool remDlgResultForskip_VTH = false;
        private int count = 0;

        // Listing, rename and keyboard state
        private bool LeftEdit = false;
        private bool RightEdit = false;
        private bool IsCtlPressed = false;
        private bool IsManualKeyBoardFocus = false;
        private bool IsFolderAndFileInEditMode = false;
        private bool _isFolderInRename = false;
        private bool IsRenameCallMultipletime = false;
        private bool IsRightClickOnheader = false;
        private bool IsRightDropDownSelected = false;
        private bool IsPathChangedFromDropDown = false;
        private bool IsLocalLoadedFirstTime = false;
        private bool IsRemoteLoadedFirstTime = false;
        private bool isInsideSpecialFolder = false;
        private bool rightRemoteRename = false;
        private bool ignoreEnter = false;
        private string RemotefolderNewName = string.Empty;
        private int m_iLeftListIndex = -1;
        private int m_iRightListIndex = -1;
        private Point _startPoint;
        private double previousleftColumnWidth = 0;
        private double previousRightColumnWidth = 0;
        private double NameWidth = 0;
        private WindowState PreviousWindowstate = WindowState.Normal;

        // Printing
        private System.Drawing.Image objPrintImage;
        private FrameDimension objDimension;
        private int intPage = 0;

        // Values of the App.GetOSName constants that the slices use as sizes and shifts
        private const int VER_SUITE_TERMINAL = 0x00000010;
        private const int VER_SUITE_PERSONAL = 0x00000200;

        private IntPtr _Attributes = IntPtr.Zero;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll")]
        private static extern bool SetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll")]
        private static extern bool FindClose(IntPtr hFindFile);

        [DllImport("ws2_32.dll")]
        private static extern int htonl(int hostlong);

        // Progress line of the window: "Start" opens a transfer, then each call shows the current file, its rate and the percentage text
        public void OnProgressBarStatusChanged(string path, long rate, string percentage, int con)
        {
            Dispatcher.Invoke(() =>
            {
                if (path == "Start")
                {
                    Stop.Visibility = Visibility.Visible;
                    Progress.Text = string.Empty;
                }
                else
                {
                    Progress.Text = System.IO.Path.GetFileName(path.TrimEnd('\\')) + "  " + percentage;
                }
            });
        }

        // Selects the first item of a listing whose name starts with the typed text
        private void FolderListingSearch(string key, string side)
        {
            var listing = side == "left" ? LeftFolderListing : RightFolderListing;
            var list = side == "left" ? LeftFolderList : RightFolderList;
            foreach (FolderItem item in list)
            {
                if (!string.IsNullOrEmpty(item.DisplayName) && item.DisplayName.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    listing.SelectedItem = item;
                    listing.ScrollIntoView(item);
                    break;
                }
            }
        }
    }

    // The pipe to the core viewer, shared by every Browser slice
    public static class Rpcft_ClientIPC
    {
        public static NamedPipeClient ClientPipe;
    }

    // App.connType values by transport name
    public static class FTType
    {
        public const int TcpFileTransfer = (int)App.ConnectionTypes.LAN_FULL_MODE;
        public const int WebSocketFileTransfer = (int)App.ConnectionTypes.WAN_FULL_MODE;
        public const int TcpAndWebSocketFileTransfer = (int)App.ConnectionTypes.LAN_LIGHT_MODE;
        public const int EncryptedWebSocketFileTransfer = (int)App.ConnectionTypes.WAN_LIGHT_MODE;
    }

    // Opcodes of the remote printing flow
    public enum SocketCommand
    {
        RPC_HFT_CMD_PRINT = 54,
        RPC_HFT_CMD_PRINT_DONE = 55
    }

    // Message-box display types under the names some slices use
    public static class MsgBoxOption
    {
        public const int OK = (int)RPCConstants.MessageBoxType.OKBOX;
        public const int YesNo = (int)RPCConstants.MessageBoxType.YESNOBOX;
    }

    public static class UtilityMessageBoxButtons
    {
        public const int OKCancel = (int)RPCConstants.MessageBoxType.YESNOBOX;
    }

    // Mouse position relative to an element, read from Win32 (Mouse.GetPosition is stale during drag and drop)
    public static class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point { public int X; public int Y; }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse = new Win32Point();
            GetCursorPos(ref mouse);
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
