// FileTransferMainUI: the members its 25 slices (and the engines) use but that no slice declares: connection state and
// sockets, threads, locks, flags, icon caches, printer preferences, the nested wire types (as the older Browser window
// has them in 012/ZALLETRO, HostFileDetails with the drive fields the JSON listing sends), P/Invoke, and the small
// helpers whose logic lives in CommonEnum or in the older Browser slices.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObbeZa
{
    public partial class FileTransferMainUI
    {
        #region Nested wire types

        // One entry of the JSON listing (opcode 0xEE): nType 0 file, 1 folder, 4 drive.
        public class HostFileDetails
        {
            public int nType;
            public String m_name;
            public String lsize;
            public String m_lmd;
            public String m_FullPath;
            public byte[] imageBytes;
            public string driveType;
            public bool isBitlocked;
        };

        // LAN request sent by UDP to the host service (port 5960).
        [StructLayout(LayoutKind.Sequential)]
        public class HostDiscovery
        {
            public int m_msgType;
            public int m_ViewerType;
            public int m_port;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String m_hostIP;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String m_userName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_hostDesc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_firstName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_hostOsname;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_hostOspass;
            public int m_WinAutoLogin;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public String m_LocalIP;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public String m_EmailID;
            public int m_allowDenySupport;
            public int m_reconnect;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_proxyTopic;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
            public String m_viewerToken;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public String m_viewer_u_desc;
        };

        // One record of the binary listing (opcode 6).
        [StructLayout(LayoutKind.Sequential)]
        public class HtoVStruct
        {
            public int nType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public String lsize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_lmd;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_FullPath;
        };

        // Runs the action once the calls have paused for the interval.
        public class DebounceDispatcher
        {
            private DispatcherTimer timer;

            public void Debounce(int interval, Action<object> action, object param = null,
                DispatcherPriority priority = DispatcherPriority.ApplicationIdle, Dispatcher disp = null)
            {
                timer?.Stop();
                timer = null;
                if (disp == null)
                    disp = Dispatcher.CurrentDispatcher;
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority, (s, e) =>
                {
                    if (timer == null)
                        return;
                    timer?.Stop();
                    timer = null;
                    action.Invoke(param);
                }, disp);
                timer.Start();
            }
        }

        private delegate void NoArgDelegate();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        private const uint SIID_DESKTOPPC = 94;

        #endregion

        #region P/Invoke

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetStockIconInfo(uint siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("ws2_32.dll")]
        private static extern int htonl(int hostlong);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindNextFileW")]
        public static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        #endregion

        #region Connection state

        public RPCNinjaWebSocketClient webSock, webSock2;
        public Socket LANStringSocket, LANMainSocket, LANServerSocket, LANDualSocket;
        public RPCUDPSocket udpsocket, udpsocket2;
        public LanConnectionType lanConnectionType = LanConnectionType.none;
        public NamedPipeServer ServerPipe;
        public NamedPipeClient ClientPipe, ClientPipeWithSuite;
        private ObbeZa.FolderWatcher.DriveMonitorService driveMonitor;
        private FileSystemWatcher LocalWatcher;

        public int RPC_FT_H_OSTYPE = 0;
        public bool bSessionSwitchedToUDP = false;
        private bool IsLanConnSuccess, LANFailed, IsLanConnectionFailedSwitchtoTCP, IsFirstConnectionShiftToSuiteFT, bLongRangeConnection;
        private bool IsViewerFTReconnection, IsLoadListingForReconnection, IsHostLogOffState, IsStartSession, SessionEndUpdated;
        private bool bRecievedUDPResposnseFromHost, Flag_NeedWebSock2, bIsFTStuckPopupOpen, bCloseFT, waitBeforeClose;
        private bool IsAllowedUser;
        private int count, proxyretrycount, iRPCVersionNo, updconnectionretry, updsecondconnectionretry;

        private Thread SuiteReconnectionThread, tlogoff, WebSockDummyThread, WebSockDummyThread2, UDPDummyThread, UDPDummyThread2;
        private Thread ConnectUDPThread, ConnectUDPThread2, CheckUDPHostResponseThread, SendUDPLocalPairInfoThread, MainChannelStringThread;
        private Thread LanSockDummyThread, SuiteFTLanThread, UpdateSessionTimeToWebThread, UpdateSessionStartTimeThread;
        private Thread WriteOutputThread, ReceiveCommandLineDataThread;

        private readonly object lockObj = new object();
        private readonly object _lockObject_size = new object();
        private readonly object _lockSend75Object = new object();
        private readonly object _lockReconnectionObject = new object();
        private readonly object _lockObject_throttle = new object();
        private readonly object _ResumeTransferDictLock = new object();
        private readonly object FTLogAPICall_lockObject = new object();
        public static readonly object _lockObject_filecount = new object();
        public static readonly object _lockLanSecondSendObject = new object();

        #endregion

        #region Listing and UI state

        public bool IsCtlPressed, IsFolderAndFileInEditMode, RightEdit, isEnterpressed, iscellSizechanged;
        private bool IsManualKeyBoardFocus, LeftEdit, anyWhereClick, LeftCurrentCellEditMode, RightCurrentCellEditMode;
        private bool bRemoteHeaderChangeFromListing, bLocalHeaderChangeFromListing, IsRightClickOnheader, IsRenameCallMultipletime;
        private bool IsRemoteLoadedFirstTime, rightRemoteRename, m_bIsDragSingle, ignoreEnter, bMarkEnabled;
        private int TransferIndex = 0;
        private DataGridColumn _lastSortedColumn, _RightlastSortedColumn;
        private ListSortDirection _lastSortDirection, _RightlastSortDirection;
        private double LeftNamecol, RightNamecol, LeftNamecoulmwidth, RightNamecoulmnwidth;
        private ImageSource LocalRemotePCImage;
        private Dictionary<string, ImageSource> LocalSpecialIconCollection = new Dictionary<string, ImageSource>();
        private Dictionary<string, ImageSource> RemoteSpecialIconCollection = new Dictionary<string, ImageSource>();
        private Dictionary<string, ImageSource> SpecialIconCollection = new Dictionary<string, ImageSource>();
        private Dictionary<string, RemoteDriveInfo> RemoteComboBoxIconCollection = new Dictionary<string, RemoteDriveInfo>();
        private Dictionary<string, string> LocaltoRemoteSpecialIconPathsMapping = new Dictionary<string, string>();
        private ObservableCollection<FolderItem> RFoldersList = new ObservableCollection<FolderItem>();
        private ObservableCollection<FolderItem> RFilesList = new ObservableCollection<FolderItem>();
        public ContextMenu originalContextMenu;
        private string RemotefolderNewName = string.Empty;

        #endregion

        #region Command-line console state

        private bool bCmdForExit, bConnectClick, bIsDisconnectClicked, bIsSynced, bRunWriteOutputThread;
        private string lastInput = string.Empty;
        private StringBuilder sbConsoleText = new StringBuilder();
        private BackgroundWorker retainLinesWorker;
        private DispatcherTimer _updateTimer;
        // Pause of the console writer between two output batches, in milliseconds.
        private int MaxLines = 100;

        #endregion

        #region Printing

        private System.Drawing.Image objPrintImage;
        private FrameDimension objDimension;
        private static int currentPage;
        private int intPage;
        private string temppath = string.Empty;
        private static Random rand9 = new Random();

        // Printer preferences written by PrinterDailog and read when a print job is sent.
        public static bool Landscape, color, duplex, isCollate;
        public static System.Printing.PageOrientation Orientation;
        public static System.Drawing.Printing.PaperSize Papersize;
        public static RectangleF bounds;
        public static float hardMarginX, hardMarginY;
        public static string paper_size_name = string.Empty;
        public static int paper_count, pages_PerSheet;

        #endregion

        #region Helpers

        // Helpers whose logic the files keep in CommonEnum.
        public string WindowsPath(string filepath)
        {
            return CommonEnum.GetInstance.WindowsPath(filepath);
        }

        public string ValidateFilePath(string tempPath)
        {
            return CommonEnum.GetInstance.ValidateFilePath(tempPath);
        }

        public bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {
            return CommonEnum.GetInstance.IsSpecialCharacter(hostDes, ref IsUnicodeSpecialString);
        }

        private bool IsLetterWithDiacritics(char c)
        {
            return CommonEnum.GetInstance.IsLetterWithDiacritics(c);
        }

        // Host descriptions with characters outside plain ASCII go to the host as Base64 (as in the older Browser.2).
        private string ConvertToBase64(string HostDes)
        {
            if (CommonEnum.GetInstance.IsSpecialCharacterS(HostDes))
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostDes));
            return HostDes;
        }

        // Counterpart of App.DecryptPasswords: the command-line arguments are Base64 of UTF-8.
        private void EncryptPasswords(string plainPwd, out string encPwd)
        {
            encPwd = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPwd ?? string.Empty));
        }

        public static Int32 SwapInt32(Int32 v)
        {
            return (int)(((v & 0xff) << 24) | ((v & 0xff00) << 8) | ((v >> 8) & 0xff00) | ((v >> 24) & 0xff));
        }

        // Free bytes of the drive that holds path (drivename is its root, e.g. "C:\").
        public long GetDriveFreeSpace(string drivename, string path)
        {
            try
            {
                string root = !string.IsNullOrEmpty(drivename) ? drivename : Path.GetPathRoot(path);
                DriveInfo drive = new DriveInfo(root);
                return drive.AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetDriveFreeSpace : " + ex.Message);
                return -1;
            }
        }

        // Roots of the fixed drives that hold Windows or programs (shown with the drive's own name in the listing).
        private List<string> GetSystemDrives()
        {
            List<string> drives = new List<string>();
            try
            {
                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    if (d.DriveType == DriveType.Fixed)
                        drives.Add(d.Name.TrimEnd('\\'));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetSystemDrives : " + ex.Message);
            }
            return drives;
        }

        // Deletes FT log files older than 30 days from the data folder.
        private void ClearOlderFTLogs()
        {
            try
            {
                foreach (string file in LongFilePathHandler.GetFilteredFiles(App.dataPath))
                {
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-30))
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ClearOlderFTLogs : " + ex.ToString());
            }
        }

        // A scheduler host (App.IsSchedulerHost) tells the user when the session is allowed to end.
        private void CheckForSchedulerHostStartMsg()
        {
            try
            {
                if (App.IsSchedulerHost && App.IsShowSchedulerNofications && !string.IsNullOrEmpty(App.ScheduledEndTime))
                {
                    RPCFTLog.WriteLogFile("Scheduler host : " + App.ScheduledStartTime + " - " + App.ScheduledEndTime);
                    UpdateProgress("Scheduled session : " + App.ScheduledStartTime + " - " + App.ScheduledEndTime, 0);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckForSchedulerHostStartMsg : " + ex.ToString());
            }
        }

        #endregion

        #region Authentication handshake (as the older Browser.2 / Browser.3 hold it)

        // Personal-key authentication, then protocol exchange: opcode 0xDF with the viewer protocol value; the host
        // answers 0 (mismatch), 2 or 4 (Mac host) or another value (matched).
        private bool Authentication(bool bReconnection)
        {
            bool status = HostKeyAuthentication(bReconnection);
            if (!status)
                return false;
            byte[] arrbyte = new byte[1] { 0xDF };
            SocketCommunication.GetInstance.Send(arrbyte, 1, 0);
            int viewerProtocolVal = 1;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(viewerProtocolVal), 4, 0);
            RPCFTLog.WriteLogFile("FT-Initiator : Authentication : Viewer Protocol Value [" + viewerProtocolVal + "]");

            byte[] hostProtocol = new byte[4];
            SocketCommunication.GetInstance.Receive(ref hostProtocol, 4, 0, 0);
            int remoteVal = BitConverter.ToInt32(hostProtocol, 0);
            RPCFTLog.WriteLogFile("FT-Initiator : Authentication : Host Protocol Value : " + remoteVal);
            if (remoteVal == 0)
            {
                App.AuthFailed = true;
                RPCFTLog.WriteLogFile("Protocol Mismatch");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CommonUtilityFunctions.ShowMsgBox(this, ObbeZa.Properties.strings.Message_AnerroroccurredTryagain, 1, ProductInfo.Name);
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
                return false;
            }
            if (remoteVal == 2 || remoteVal == 4)
            {
                if (remoteVal == 2)
                    App.CheckForInsufficientSpace = false;
                App.ISHostMAC = true;
                RPCFTLog.WriteLogFile("MAC Host");
            }
            RPCFTLog.WriteLogFile("FT-Initiator : Protocol Matched");
            return true;
        }

        // Launch from the Performance viewer (already authenticated): opcode 223 with the protocol value.
        private bool AuthenticationForViewerLaunch()
        {
            byte[] bytProtocol = new byte[1] { 223 };
            SocketCommunication.GetInstance.Send(bytProtocol, 1);
            int intProtocol = 1;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(intProtocol), 4);
            RPCFTLog.WriteLogFile("FT-Initiator : Protocol Value [" + intProtocol + "]");
            byte[] result = new byte[4];
            SocketCommunication.GetInstance.Receive(ref result, 4);
            int noResult = BitConverter.ToInt32(result, 0);
            RPCFTLog.WriteLogFile("FT-Initiator : AuthenticationForViewerLaunch : Host Protocol Value : " + noResult);
            if (noResult == 0)
            {
                App.AuthFailed = true;
                RPCFTLog.WriteLogFile("Protocol Mismatch");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CommonUtilityFunctions.ShowMsgBox(this, ObbeZa.Properties.strings.Message_AnerroroccurredTryagain, 1, ProductInfo.Name);
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
                return false;
            }
            if (noResult == 2 || noResult == 4)
            {
                App.ISHostMAC = true;
                RPCFTLog.WriteLogFile("MAC Host");
            }
            return true;
        }

        #endregion
    }
}
