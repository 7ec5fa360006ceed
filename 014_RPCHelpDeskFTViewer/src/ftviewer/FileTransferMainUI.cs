/*
 * Runs the file transfer window and chooses its mode from App.ViewerModule: a two-pane
 * multiple-transfer file browser, a remote print view, or a command line view. In browser mode the
 * constructor creates the named pipes and the drive monitor, fills the local listing and starts
 * three message-reading threads. The Loaded handler then starts a thread that launches a
 * BackgroundWorker to call InitializeSocket. Per-transfer state is kept in dictionaries keyed by
 * an integer transfer index, which StopFileTransfer, ExecuteWithDelay and the close paths read.
 * UserClose, CloseFTWindow and OnClose each close the sockets, abort the live transfer threads and
 * end the process.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using DataObject = System.Windows.DataObject;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TreeView = System.Windows.Controls.TreeView;
//using ZlibNET;
using GongSolutions.Wpf.DragDrop;
using System.Resources;
using Microsoft.Win32;
using ObbeZa.Common;
using System.Windows.Controls.Primitives;
using ObbeZa.FolderWatcher;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Spire.Pdf;
using System.Printing;
using System.Windows.Xps.Serialization;
using WebSocketSharp;
using System.Security.Permissions;
using System.Threading.Tasks;
using Ninja.WebSockets;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, GongSolutions.Wpf.DragDrop.IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Closes each of the two sockets only when it exists and reports itself connected. Every
        /// failure is swallowed, so an error on the first socket still lets the second one close
        /// and the dictionaries be cleared.
        /// </summary>
        public void CloseExistingWebSockets()
        {
            // Close WebSocket 1
            try
            {
                // The outer try covers the isConnected read itself, and the inner one covers
                // CloseConnection.
                if (webSock != null && webSock.isConnected)
                {
                    try
                    {
                        webSock.CloseConnection();
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            // Close WebSocket 2
            try
            {
                if (webSock2 != null && webSock2.isConnected)
                {
                    try
                    {
                        webSock2.CloseConnection();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            // Clear non-thread safe dictionaries
            ClearViewerMainClassDic();
        }
        /// <summary>
        /// Sets the stop flag for one transfer in the dictionary for its direction: host-to-viewer
        /// is checked first, then viewer-to-host. If the index is in neither, no flag is set, but
        /// the panels are still re-enabled.
        /// </summary>
        private void StopFileTransfer(int itansferindex)
        {
            if(GetHostToViewer(itansferindex))
            {
                App.H2VStopDic[itansferindex] = true;
            }
            else if(GetViewerToHost(itansferindex))
            {
                App.stopFTDic[itansferindex] = true;
            }
            // Dispatcher.Invoke blocks until the UI thread has run the block, so this method can
            // be called from a transfer thread. It turns hit testing back on for both panels, both
            // refresh buttons and both listings.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                LeftTopPanel.IsHitTestVisible = true;
                RightTopPanel.IsHitTestVisible = true;
                LocalRefresh.IsHitTestVisible = true;
                RemoteRefresh.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
                LeftFolderListing.IsHitTestVisible = true;
            }));
        }
        /// <summary>
        /// Strips the extended-length prefix. "\\?\UNC\srv\share\a" loses its 8-character
        /// "\\?\UNC\" and gets "\\" put back, giving "\\srv\share\a". "\\?\C:\a" loses its first 4
        /// characters and becomes "C:\a". Any other path is returned unchanged, and a null path
        /// throws at StartsWith.
        /// </summary>
        public string NormalizePath(string sFilePath)
        {
            string result = sFilePath;
            if (result.StartsWith(@"\\?\"))
            {
                if (result.StartsWith(@"\\?\UNC\"))
                {
                    result = @"\\" + result.Substring(8);
                }
                else
                {
                    result = result.Substring(4);
                }
            }

            return result;
        }
        /// <summary>
        /// Returns true when the path holds any of the listed control or reserved characters. The
        /// path is normalized first because the '?' in an extended-length prefix would otherwise
        /// always match. ':' and '\' are not in the set, so drive letters and separators pass.
        /// </summary>
        public bool IsPathDoesntSupportWindows(string sFilePath)
        {
            char[] invalidChars = { '\u0007', '\b', '\f', '\n', '\r', '\t', '\v', '\0', '/', '*', '?', '"', '<', '>', '|' };

            return (NormalizePath(sFilePath).IndexOfAny(invalidChars) != -1);
        }

        /// <summary>
        /// Cleared in the constructor.
        /// </summary>
        private bool _isFolderInRename { get; set; }


        private double previousleftColumnWidth { get; set; }
        private double previousRightColumnWidth { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes raising the event a no-op when nothing is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setter raises PropertyChanged so that bindings pick up a replaced collection. The
        /// constructor assigns MultipleFTListView.ItemsSource directly to whatever instance is
        /// current at that moment.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProgressBarViewModel> MultipleFTList
        {
            get => _multipleFTList;
            set
            {
                _multipleFTList = value;
                NotifyPropertyChanged(nameof(MultipleFTList));
            }
        }

        /// <summary>
        /// ConcurrentQueue lets several threads enqueue and dequeue strings without a lock.
        /// </summary>
        public ConcurrentQueue<string> responseQue = new ConcurrentQueue<string>();
        /// <summary>
        /// The semaphore starts at a count of zero, so the first WaitOne blocks until some Release.
        /// A Release that would push the count past 20000 throws SemaphoreFullException.
        /// </summary>
        public Semaphore semaphore = new Semaphore(0, 20000);
        public bool bConnected = true;
        private string _logText = string.Empty;
        private int iTimerInterval = 300;
        private CommandHistory commandHistory = new CommandHistory();
        private CircularBuffer logBuffer = new CircularBuffer(500, 114);
        public string allow_deny = "1";
        public string unicodesupport = "0";
        public string OwnerTopicID = string.Empty;
        private bool bFirstConnection = true;
        private bool bFirstProxyConnection = true;
        private string viewerFTBestProxy = string.Empty;
        private List<int> ConnectedLanPorts = new List<int>();
        public string DynamicServerHostIPAdd = string.Empty;

        #region LEFT Mini FT Panel - WPF
        public FolderItem LeftCurrentContextItem = new FolderItem();       // Current context menu item
        private Dictionary<string, ImageSource> localIconCollection = new Dictionary<string, ImageSource>();
        private Dictionary<string, ImageSource> localIconDriveCollection = new Dictionary<string, ImageSource>();
        public bool IsLocalNotInRoot = true;

        public Dictionary<string, string> localDropDownDict = new Dictionary<string, string>();
        public ObservableCollection<FolderItem> localDropDownList = new ObservableCollection<FolderItem>();
        public ObservableCollection<FolderItem> _folderList = new ObservableCollection<FolderItem>();
        public ImageSource _leftComboBoxImage = new BitmapImage(new Uri("/Images/MultipleFT/local-computer.png", UriKind.Relative));
        public string _localItemsCount = string.Empty;
        public string _localItemsSelectedCount = string.Empty;
        public string _localItemsSelectedSize = string.Empty;
        private Stack<string> PreviousLocalFolderPaths = new Stack<string>();
        private string sPreviousLocalQueuePath = string.Empty;
        #endregion

        #region RIGHT Mini FT Panel - WPF
        Dictionary<string, ImageSource> RemoteIconCollection = new Dictionary<string, ImageSource>();
        public ObservableCollection<FolderItem> _RfolderList = new ObservableCollection<FolderItem>();
        public ImageSource _rightComboBoxImage = new BitmapImage(new Uri("/Images/MultipleFT/remote-computer.png", UriKind.Relative));
        public string _remoteItemsCount = string.Empty;
        public string _remoteItemsSelectedCount = string.Empty;
        public string _remoteItemsSelectedSize = string.Empty;
        public bool IsRemoteNotInRoot = true;

        public Dictionary<string, string> RemoteDropDownDict = new Dictionary<string, string>();
        public Dictionary<string, bool> RemoteDropDownDrivesDict = new Dictionary<string, bool>();
        public ObservableCollection<FolderItem> remoteDropDownList = new ObservableCollection<FolderItem>();
        private Stack<string> PreviousRemoteFolderPaths = new Stack<string>();
        private string sPreviousRemoteQueuePath = string.Empty;
        #endregion

        #region Search
        string searchtext = string.Empty;
        DebounceDispatcher debounceTimer = new DebounceDispatcher();
        DebounceDispatcher debounceTimerTextReset = new DebounceDispatcher();
        System.Windows.Threading.DispatcherTimer printTimer = new System.Windows.Threading.DispatcherTimer();
        #endregion
        public FolderItem RightCurrentContextItem = new FolderItem();       // Current context menu item
        private bool bIsChannel1Free = true;
        private bool bIsChannel2Free = true;
        private bool bIsChannel3Free = true;
        public string strUrl2 = string.Empty;

        #region MULTIPLE FT DATA STRUCTURE

        /// <summary>
        /// Per-transfer state, each dictionary keyed by the integer transfer index. These are plain
        /// Dictionary instances, so concurrent writes from several threads need outside locking.
        /// </summary>
        public Dictionary<int, bool> Flag_NeedWebSockDic = new Dictionary<int, bool>();
        private Dictionary<int, bool> TotalNumberOfJobsDic = new Dictionary<int, bool>();
        private Dictionary<int, bool> TotalNumberOfJobsCompletedDic = new Dictionary<int, bool>();
        private Dictionary<int, bool> TotalNumberOfJobsFailedDic = new Dictionary<int, bool>();

        private Dictionary<int, ThrottleDispatcher> throttleDispatcherTimerForProgressSetUIUpdateDic = new Dictionary<int, ThrottleDispatcher>();
        public Dictionary<int, bool> ViewerToHostDic = new Dictionary<int, bool>();
        public Dictionary<int, bool> HostToViewerDic = new Dictionary<int, bool>();

        public Dictionary<int, bool> ViewerToHostDualDic = new Dictionary<int, bool>();
        public Dictionary<int, bool> HostToViewerDualDic = new Dictionary<int, bool>();

        /// <summary>
        /// UserClose and OnClose walk both of these dictionaries and abort every thread that is
        /// still alive.
        /// </summary>
        public Dictionary<int, Thread> ViewerTohostThreadDic = new Dictionary<int, Thread>();
        public Dictionary<int, Thread> HostToViewerThreadDic = new Dictionary<int, Thread>();


        /// <summary>
        /// Byte and file counters per transfer, kept as long so that sizes above 2 GB fit.
        /// </summary>
        public Dictionary<int, long> TotalBackupSetSizeDic = new Dictionary<int, long>();
        public Dictionary<int, long> CurrentBackedUpSizeDic = new Dictionary<int, long>();
        public Dictionary<int, long> TotalBackupFileCountDic = new Dictionary<int, long>();
        public Dictionary<int, long> CurrentBackupFileCountDic = new Dictionary<int, long>();
        public Dictionary<int, long> RemainingTimeDic = new Dictionary<int, long>();

        public string prevbackupPath = string.Empty;
        private string previousmsg = string.Empty;
        public int RPC_FT_V_OSTYPE = 1;
        private int m_iLeftListIndex = -1;
        private int m_iRightListIndex = -1;
        /// <summary>
        /// Written only under _ResumeTransferDictLock in SetResumeTransfer. GetResumeTransfer reads
        /// it without taking that lock.
        /// </summary>
        public Dictionary<int, bool> ResumeTransferDic = new Dictionary<int, bool>();
        private string previouspath = string.Empty;
        private List<string> SystemDrivers = new List<string>();
        public Dictionary<int, ViewerMainClass> ViewerMainClassDic = new Dictionary<int, ViewerMainClass>();
        System.Windows.Threading.DispatcherTimer backupTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Backing field for MultipleFTList. It starts as an empty collection, so the constructor's
        /// ItemsSource assignment never receives null.
        /// </summary>
        private ObservableCollection<ProgressBarViewModel> _multipleFTList = new ObservableCollection<ProgressBarViewModel>();

        #endregion

        #region Windowsstates
        private int SW_RESTORE = 9;
        #endregion
        /// <summary>
        /// The whole body runs inside one try. Any exception is logged and the window is still
        /// constructed, with the rest of the setup for that mode skipped.
        /// </summary>
        public FileTransferMainUI()
        {
            try
            {
                InitializeComponent();
                NetworkMonitor.GetInstance.LaunchNetWorkMonitor(this);
                // Sets the protocol for ServicePointManager-based connections across the whole
                // process, not only for this window.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                if (App.ViewerModule is ModuleType.None)
                {
                    RPCFTLog.WriteLogFile("File Transfer :: Start");
                    StateChanged += MainWindowStateChangeRaised;
                    if (App.IsMessageToViaSuitePipe == true)
                    {
                        CreatePipeWithSuiteForMsgTo();
                    }

                    // Removes the dots from the host version and parses what is left, so "5.2.1"
                    // becomes 521. A non-numeric or null version throws here, and the outer catch
                    // then skips the whole rest of this branch's setup.
                    iRPCVersionNo = int.Parse(App.hostVersion.Replace(".", string.Empty));
                    RPCFTLog.WriteLogFile($"FT-Initiator : Host CalvaBex Version No : {iRPCVersionNo}");

                    // A label longer than 41 characters is cut to its first 32 characters plus
                    // "...", and the full text goes into the tooltip. A 50-character text
                    // therefore shows as 35 characters. Texts of up to 41 characters are shown in
                    // full.
                    if (CancelConfirmation.Text.ToString().Length > 41)
                    {
                        CancelConfirmation.ToolTip = CancelConfirmation.Text.ToString();
                        CancelConfirmation.Text = CancelConfirmation.Text.ToString().Substring(0, 32) + "...";
                    }
                    else
                    {
                        CancelConfirmation.Text = CancelConfirmation.Text;
                    }

                    _isFolderInRename = false;

                    if (App.strProductname == "Helpdesk")
                    {
                        this.Title = global::ObbeZa.Properties.strings.Title_FileTransfer + " - " + "Helpdesk";
                    }

                    // The pipes are created before the listing is filled. They are only created
                    // for connection types 1 and 2.
                    CreatePipeWithCoreViewer();

                    LocalRemotePCImage = GetLocalAndRemotePCIcon();
                    LeftComboBoxImage = LocalRemotePCImage;
                    RightComboBoxImage = LocalRemotePCImage;
                    // Drive add and remove events reach OnDriveActionChanged, which stops affected
                    // transfers and refreshes the local listing.
                    driveMonitor = new DriveMonitorService();
                    driveMonitor.DriveAction += OnDriveActionChanged;
                    SystemDrivers = GetSystemDrives();
                    PopulateLocalListing();
                    
                    // The three reader threads are started with the default IsBackground value of
                    // false, so the runtime does not end them on its own. The close paths end the
                    // process through Environment.Exit or Process.Kill.
                    Thread CheckForSuiteStatusInFileTransferThread = new Thread(() => StopFileTransferEvent(0));
                    CheckForSuiteStatusInFileTransferThread.SetApartmentState(ApartmentState.STA);
                    CheckForSuiteStatusInFileTransferThread.Start();

                    Thread readviewerclientmessage = new Thread(() => ReadTransferMessages());
                    readviewerclientmessage.SetApartmentState(ApartmentState.STA);
                    readviewerclientmessage.Start();

                    Thread readviewerclientmessagewait = new Thread(() => ReadTransferWaitMessages());
                    readviewerclientmessagewait.SetApartmentState(ApartmentState.STA);
                    readviewerclientmessagewait.Start();

                    // Binds the list view to the collection instance that exists now.
                    MultipleFTListView.ItemsSource = MultipleFTList;
                }
                else if (App.ViewerModule is ModuleType.Printer)
                {
                    // Printer mode hides ChromeWindowGrid and goes straight to StartRemotePrint.
                    // No pipes or reader threads are created in this mode.
                    this.Title = string.Format(global::ObbeZa.Properties.strings.CalvaBexHeader, ProductInfo.Name);
                    RPCFTLog.WriteLogFile("Remote printing FT");
                    ChromeWindowGrid.Visibility = Visibility.Collapsed;
                    StartRemotePrint();
                }
                else if (App.ViewerModule is ModuleType.CommandLine)
                {
                    RPCFTLog.WriteLogFile("Command Line Utility Viewer :: Start");

                    // Parses the version the same way as browser mode, so a bad version string
                    // skips the command line UI setup too.
                    iRPCVersionNo = int.Parse(App.hostVersion.Replace(".", string.Empty));
                    RPCFTLog.WriteLogFile($"Command Line-Initiator : Host CalvaBex Version No : {iRPCVersionNo}");

                    if (App.IsMessageToViaSuitePipe == true)
                    {
                        CreatePipeWithSuiteForMsgTo();
                    }

                    UpdateCommandLineUIOnStart();
                    UpdateCommandlineUIEventsOnStart();
                }

                // Branding is applied after whichever mode branch ran. Its own try means a missing
                // image resource is only logged and does not stop the foreground call below.
                if (App.strProductname == "Helpdesk")
                {

                    try
                    {
                        this.RemotePrintLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                        this.Icon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.RelativeOrAbsolute)).Stream);
                        this.RemoteComputer.Source = new BitmapImage(new Uri("/Images/MultipleFT/remote-computer-HD.png", UriKind.Relative));
                        this.FTHeaderLogo.Source = new BitmapImage(new Uri("/Images/MultipleFT/FTHeaderhelpdeskLogo.png", UriKind.Relative));
                        this.FTHeaderLogo.Width = 18;
                        this.FTHeaderLogo.Height = 18;
                        btnConnect1.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception g)
                    {
                        RPCFTLog.WriteLogFile(g.ToString());
                    }
                }
                
                try
                {
                    // Connection type 5 skips bringing the window to the front. The bool that
                    // SetForegroundWindow returns is discarded.
                    if (App.connType != 5)
                    {
                        _ = SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
                    }
                }
                catch (Exception focusEx)
                {
                    RPCFTLog.WriteLogFile("E @ SetForegroundWindow : " + focusEx.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ FileTransferMainUI : {ex}");
            }
        }


        /// <summary>
        /// Does nothing unless App.connType is 1 or 2. In that case the server pipe is started
        /// first and then the client pipe, with names picked by App.strProductname. Any exception
        /// is logged, and the window carries on without the pipes.
        /// </summary>
        private void CreatePipeWithCoreViewer()
        {
            try
            {
                if (App.connType == 1 || App.connType == 2)
                {
                    this.ServerPipe = new NamedPipeServer(this);

                    if (App.strProductname == "Helpdesk")
                    {
                        this.ServerPipe.PipeName = @"\\.\pipe\RPCHDFTViewerServerPipe";
                    }
                    else if (App.strProductname == "RPC")
                    {
                        this.ServerPipe.PipeName = @"\\.\pipe\RPCFTViewerServerPipe";
                    }
                    else if (App.strProductname == "RD")
                    {
                        this.ServerPipe.PipeName = @"\\.\pipe\RDFTViewerServerPipe";
                    }
                    this.ServerPipe.Start();

                    this.ClientPipe = new NamedPipeClient();
					if (App.strProductname == "Helpdesk")
                    {
                        this.ClientPipe.PipeName = @"\\.\pipe\RPCHDFTViewerClientPipe";
                    }
                    else if (App.strProductname == "RPC")
                    {
                        this.ClientPipe.PipeName = @"\\.\pipe\RPCFTViewerClientPipe";
                    }
                    else if (App.strProductname == "RD")
                    {
                        this.ClientPipe.PipeName = @"\\.\pipe\RDFTViewerClientPipe";
                    }
                    this.ClientPipe.Start();
                    RPCFTLog.WriteLogFile("Pipes Created");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreatePipeWithCoreViewer : " + ex.ToString());
            }

            return;
        }

        /// <summary>
        /// Builds the client pipe name from a product prefix plus a suffix read from
        /// RPCSettings.ini, then starts the pipe. It returns false in every case, whether it
        /// succeeds or fails, and the callers shown here ignore the result.
        /// </summary>
        private bool CreatePipeWithSuiteForMsgTo()
        {
            try
            {
                this.ClientPipeWithSuite = new NamedPipeClient();
                IniFile ini = new IniFile("RPCSettings.ini");
                var sPipeSuffix = ini.Read("Pipe", "General Settings");
                if (App.strProductname == "RPC")
                {
                    this.ClientPipeWithSuite.PipeName = @"\\.\pipe\RPC" + sPipeSuffix;
                }
                else if (App.strProductname == "RD")
                {
                    this.ClientPipeWithSuite.PipeName = @"\\.\pipe\RD" + sPipeSuffix;
                }
                else if (App.strProductname == "Helpdesk")
                {
                    this.ClientPipeWithSuite.PipeName = @"\\.\pipe\RPCHD" + sPipeSuffix;
                }
                this.ClientPipeWithSuite.Start();
                RPCFTLog.WriteLogFile("Pipe with Suite Created");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CreatePipeWithSuiteForMsgTo : " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Only the browser and command line modes act on Loaded. In browser mode,
        /// App.bSupportMultipleFT is set from the version check before CheckForMultipleFTGrid runs.
        /// Log cleanup only starts when App.TestingLogEnable is set.
        /// </summary>
        private void RPCFTViewer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.ViewerModule == ModuleType.None || App.ViewerModule == ModuleType.CommandLine)
                {
                    if (App.ViewerModule == ModuleType.None)
                    {
                        PopulateUIOnLoad();
                        App.bSupportMultipleFT = VersionCheckForMultipleTransferSupport();
                        
                        CheckForMultipleFTGrid();
                        if(App.TestingLogEnable)
                        {
                            Thread LogsDeletionInFTThread = new Thread(() => ClearOlderFTLogs());
                            LogsDeletionInFTThread.SetApartmentState(ApartmentState.STA);
                            LogsDeletionInFTThread.Start();
                        } 
                    }
                    ThemeListener.GetInstance.SetThemeToTitleBar(Application.Current.MainWindow, "");
                    // To ensure the Window is focused when launching, we set Topmost to true momentarily
                    this.Topmost = true;
                    this.Topmost = false;

                    // LaunchUI runs on a new STA thread whose only job is to start a
                    // BackgroundWorker. InitializeSocket therefore runs on a thread-pool thread,
                    // and this STA thread ends right after RunWorkerAsync returns.
                    Thread initializeSocketThread = new Thread(new ParameterizedThreadStart(LaunchUI));
                    initializeSocketThread.SetApartmentState(ApartmentState.STA);
                    initializeSocketThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ RPCFTViewer_Loaded : {ex}");
            }
        }
        /// <summary>
        /// Reading the machine name has its own try, so a failure keeps the earlier App.Viewerdesc
        /// value and the labels are still filled.
        /// </summary>
        private void PopulateUIOnLoad()
        {
            try
            {
                Title = global::ObbeZa.Properties.strings.Title_FileTransfer + " : " + App.hostdesc;
                try
                {
                    App.Viewerdesc = System.Environment.MachineName;
                }
                catch (Exception)
                {
                }
                string strH2V = global::ObbeZa.Properties.strings.String_File_Transfer;
                FileTransferTitle.Text = strH2V + " " + App.hostdesc;
                LocalComputerName.Text = App.Viewerdesc;
                RemoteComputerName.Text = App.hostdesc;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ PopulateUIOnLoad : {ex}");
            }
        }

        private void LaunchUI(object obj)
        {
            try
            {
                RPCFTLog.WriteLogFile("Launching InitializeSocketThread");
                // No RunWorkerCompleted handler is attached here. That is why worker_DoWork logs
                // its own exceptions, which would otherwise go unobserved.
                BackgroundWorker _worker = new BackgroundWorker();
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"Exception in Launching UI : {ex}");
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                InitializeSocket();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"Exception in worker_DoWork : {ex}");
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first and yields each matching element before its
        /// descendants. It is lazy, so the walk only happens as the caller enumerates. A null root
        /// yields nothing. VisualTreeHelper is bound to the dispatcher thread, so the result must
        /// be enumerated on the UI thread.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Both branches can run in one call: a suite launch restarts the general flow, and
        /// connection type 2 is then switched to 4 before StartConnection. SuiteReconnectionThread
        /// is cleared only on the normal path, not when an exception is caught.
        /// </summary>
        public void StartSuiteReconnection()
        {
            try
            {
                if (App.suiteLaunch)
                {
                    RPCFTLog.WriteLogFile("SuiteReconnect: true");
                    App.SuiteReconnect = true;
                    RPCFTLog.WriteLogFile("initializeGeneralFlow 2");
                    InitializeGeneralFlow(true);
                }
                if (App.connType == 2)
                {
                    App.connType = 4;
                    RPCFTLog.WriteLogFile("StartConnection 1");
                    StartConnection(true);
                }
                SuiteReconnectionThread = null;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ StartSuiteReconnection : {ex}");
            }
        }
        /// <summary>
        /// The caller keeps both counters across calls through the ref parameters. While fewer than
        /// 100 retries have been used, each call adds one, sleeps 5000 ms and returns false. A
        /// count of 99 becomes 100 and still returns false, and the next call gives up and returns
        /// true. The full series of retries therefore waits about 500 seconds.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount, int itansferindex)
        {
            if ((nRetryCount < 100))
            {
                nRetryCount = nRetryCount + 1;
                Retry = true;
                // Index 0 is the main transfer. Its LAN socket is closed before every retry.
                if (itansferindex == 0)
                { CloseLanMainSocketIfRunning(); }
                Thread.Sleep(5000);
                return false;
            }
            else
            {
                Retry = false;
                // Giving up flags the transfer in App.abortFTDic. For index 0 it also reports the
                // error and calls OnClose, which ends the process. For any other index the failure
                // is only logged.
                App.abortFTDic[itansferindex] = true;
                if (itansferindex == 0)
                {
                    CloseLanMainSocketIfRunning();
                    if (webSock != null)
                        webSock.CloseConnection();
                    RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                    UpdateProgress(global::ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain, 0);
                    OnClose();
                }
                else
                {
                    RPCFTLog.WriteLogFile("File transfer aborted @ ExecuteWithDelay : " + itansferindex);
                }
                return true;
            }
        }
        private void backupTimer_Tick(object sender, EventArgs e)
        {
            // Clears the reconnection notice text each time the timer fires.
            ReconnectionMessage.Text = string.Empty;
        }
        public void UserClose(bool exit = true)
        {
            try
            {
                RPCFTLog.WriteLogFile("UserClose Send 47");
                // Sends the single command byte 47 and then waits 100 ms before teardown starts. A
                // failed send is ignored so that closing still goes ahead.
                byte[] buffer = new byte[1];
                buffer[0] = 47;
                try
                {
                    SocketCommunication.GetInstance.Send(buffer, 1);
                    Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
                if (App.ViewerModule is ModuleType.None)
                {
                    // Stop File Transfer
                    try
                    {
                        // The core viewer is told only when it was not a suite launch and the pipe
                        // exists. Unlike OnClose, this null check avoids an exception here.
                        if (!App.suiteLaunch && ClientPipe != null)
                        {
                            ClientPipe.WriteMessage("106|FT Closed");
                        }
                    }
                    catch (Exception)
                    {
                    }
                    bCloseFT = true;
                    CloseLanMainSocketIfRunning();
                    if(webSock != null)
                        webSock.CloseConnection();
                    AbortSuiteFTLanThread();

                    // The keys are copied into a new list so the dictionary can change while the
                    // loop runs without breaking the enumeration. Thread.Abort raises
                    // ThreadAbortException inside each live thread.
                    foreach (int key in new List<int>(ViewerTohostThreadDic.Keys))
                    {
                        Thread Viewertohostthread = GetViewerTohostThread(key);
                        if (Viewertohostthread != null)
                        {
                            if (Viewertohostthread.IsAlive) { Viewertohostthread.Abort(); }
                        }
                    }
                    foreach (int key in new List<int>(HostToViewerThreadDic.Keys))
                    {
                        Thread Viewertohostthread = GetHostToViewerThread(key);
                        if (Viewertohostthread != null)
                        {
                            if (Viewertohostthread.IsAlive) { Viewertohostthread.Abort(); }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ UserClose : {ex}");
            }
            RPCFTLog.WriteLogFile($"End User Closing : {exit}");
            // With exit false, this method only runs the teardown and the process keeps running.
            if (exit)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Sends command byte 37 first unless the close was started from the host-to-viewer side,
        /// then always runs OnClose.
        /// </summary>
        public void CloseFTWindow(bool bH2VClose = false)
        {
            if (!bH2VClose)
            {
                byte[] buffer = new byte[1];
                buffer[0] = 37;
                try
                {
                    SocketCommunication.GetInstance.Send(buffer, 1);
                }
                catch (Exception)
                {
                }
            }
            OnClose();
        }

        /// <summary>
        /// Runs the same teardown as UserClose, then ends the process on the UI thread with
        /// Shutdown followed by Kill. If any step throws, the catch ends the process at once and
        /// the remaining teardown steps are skipped.
        /// </summary>
        public void OnClose()
        {
            try
            {
                // Stop File Transfer
                if (!App.suiteLaunch)
                {
                    // Assumes ClientPipe exists whenever this is not a suite launch. A null pipe
                    // throws here, which sends control to the catch.
                    ClientPipe.WriteMessage("106|FT Closed");
                }
                bCloseFT = true;
                CloseLanMainSocketIfRunning();
                if(webSock != null)
                    webSock.CloseConnection();
                AbortSuiteFTLanThread();

                foreach (int key in new List<int>(ViewerTohostThreadDic.Keys))
                {
                    Thread Viewertohostthread = GetViewerTohostThread(key);
                    if (Viewertohostthread != null)
                    {
                        if (Viewertohostthread.IsAlive) { Viewertohostthread.Abort(); }
                    }
                }
                foreach (int key in new List<int>(HostToViewerThreadDic.Keys))
                {
                    Thread Viewertohostthread = GetHostToViewerThread(key);
                    if (Viewertohostthread != null)
                    {
                        if (Viewertohostthread.IsAlive) { Viewertohostthread.Abort(); }
                    }
                }
            }
            catch (Exception)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }));
            }

            // Kill runs right after Shutdown, so the process ends even while the foreground reader
            // threads are still running.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }));

        }

        /// <summary>
        /// Queues an empty delegate at ApplicationIdle priority. BeginInvoke does not wait, so this
        /// returns at once and the delegate runs after the higher-priority work already queued.
        /// </summary>
        public void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate { return; }));
        }
        public bool GetResumeTransfer(int index)
        {
            // An index that was never set reads as false.
            return ResumeTransferDic.ContainsKey(index) ? ResumeTransferDic[index] : false;
        }
        public void SetResumeTransfer(int index, bool value)
        {
            // Removing the key before adding it makes this an insert-or-replace, so a repeated
            // index never throws on Add.
            lock (_ResumeTransferDictLock)
            {
                if (ResumeTransferDic.ContainsKey(index))
                {
                    ResumeTransferDic.Remove(index);
                }
                ResumeTransferDic.Add(index, value);
            }
        }

        /// <summary>
        /// The event type and drive name come from whatever raises the event. Only "Removed" stops
        /// transfers, but every event type can lead to a refresh of the local listing.
        /// </summary>
        private void OnDriveActionChanged(string driveName, string eventType, DriveType type, string triggeredFrom = "Local")
        {
            RPCFTLog.WriteLogFile($"{triggeredFrom} Drive({type}) {driveName} {eventType}: ");
            if (eventType == "Removed")
            {
                // Picks the running transfers whose local or remote path starts with the drive
                // name, ignoring case, so "E:\" matches "e:\data\a.txt". ToList takes a snapshot
                // on the calling thread, and the task below works only on that copy.
                var stuckTransfers = MultipleFTList
                    .Where(vm => vm.IsTransferGoingOn && (
                        (!string.IsNullOrEmpty(vm.LocalPath) && vm.LocalPath.StartsWith(driveName, StringComparison.OrdinalIgnoreCase)) ||
                        (!string.IsNullOrEmpty(vm.RemotePath) && vm.RemotePath.StartsWith(driveName, StringComparison.OrdinalIgnoreCase))))
                    .ToList();
                if (stuckTransfers.Count > 0 )
                {
                    RPCFTLog.WriteLogFile("Stoping the on going FT in " + driveName + " drive");
                    // BeginInvoke shows the error box without waiting, so the stop signals below
                    // are not held up by the dialog.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CommonUtilityFunctions.ShowMsgBox(Application.Current.MainWindow, global::ObbeZa.Properties.strings.String_FtExternalDrive_ErrorMsg, 1, global::ObbeZa.Properties.strings.Text_Error_cap);
                    }));
                    
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        foreach (var vm in stuckTransfers)
                        {
                            int itransferindex = vm.TransferIndex;
                            // Marks the transfer as having a missing file before signalling stop.
                            App.FileNotExistDic[itransferindex] = true;
                            // The event name is the stop prefix, the unique id, an underscore and
                            // the channel number, for example prefix + id + "_2" for channel 2.
                            // Any thread or process that opened the same named event sees the Set.
                            string eventName = string.Format("{0}{1}_{2}", PredefinedGlobalEvents.EVENT_STOP_FT, App.uniqueid, vm.ChannelNumber);
                            try
                            {
                                using (var evt = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
                                {
                                    RPCFTLog.WriteLogFile($"Signaling stop for channel {vm.ChannelNumber} on drive {driveName}");
                                    evt.Set();
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile($"Failed to signal stop for {eventName}: {ex}");
                            }
                            // Invoke waits for the UI thread, so each transfer is marked aborted
                            // in the list before the next one is signalled.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                UpdateMultipleTransferCommentsUI(itransferindex, Properties.strings.Text_Filetransferaborted , true);
                            }));
                        }
                    });
                    
                }
            }
            // Refreshes the local side only when the event came from the local monitor and the
            // left header text contains "Computer".
            if (triggeredFrom == "Local" && LeftHeader.Text.ToString().Contains("Computer"))
            {
                LocalRefresh_Click(null, null);
            }
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The default folder is the user's Documents folder plus the product name, and it is
            // created if it does not exist. A failure to create it is not caught here.
            string DefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + ProductInfo.Name;
            Microsoft.Win32.SaveFileDialog file_dlg = new Microsoft.Win32.SaveFileDialog();
            file_dlg.Filter = "Text Files(*.txt)|*.txt|All(*.*)|*";
            // The file name carries the host description and a timestamp in yyyyMMdd_HHmmss form,
            // so each save suggests a new name.
            file_dlg.FileName = "Commandline_" + App.hostdesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

            if (Directory.Exists(DefaultPath))
            {
                file_dlg.InitialDirectory = DefaultPath;
            }
            else
            {
                Directory.CreateDirectory(DefaultPath);
                file_dlg.InitialDirectory = DefaultPath;
            }
            // Text is written only if the user confirms. WriteAllText replaces any existing file
            // of the chosen name.
            if (file_dlg.ShowDialog() == true)
            {
                string consoleText = GetFullConsoleText();

                File.WriteAllText(file_dlg.FileName, consoleText);
            }

        }

    }
}
