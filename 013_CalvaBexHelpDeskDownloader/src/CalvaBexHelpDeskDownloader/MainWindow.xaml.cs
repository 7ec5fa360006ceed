/*
 * Acts as a silent, flag-driven helper for the main product, run as one WPF window whose
 * constructor picks a single job from static flags on App and performs it. The jobs include
 * downloading and silently running redistributables and product setups, installing or removing
 * codec and 360 components, restarting services, and launching UIs as the desktop user. Downloads
 * go through WebClient.DownloadFileAsync, and each DownloadFileCompleted handler chains into a
 * matching install, extract or copy method. Those steps share the exeName, dllPath and
 * App.dataPath fields, read settings from RPCSettings.ini and Path.INI through IniFile, and signal
 * named global events to other processes. Most paths end with Close followed by Environment.Exit,
 * so each run does one job and then quits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Net;
using System.Windows.Input;
using System.IO.Compression;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Script.Serialization;
using System.Threading;
using System.Reflection;
using System.Security.Principal;
using System.Management;

namespace RPCDownloader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Prefix for the User-Agent header that RenamePostRequest sends; the product version read
        /// from settings is appended to it, so a ProductVersion of 1.2 gives this text followed
        /// directly by 1.2.
        /// </summary>
        public string AGENT = "CalvaBex Windows:";
        /// <summary>
        /// Process IDs of the cmd shells started by ExecuteCommand. ExecuteCommand starts them with
        /// cmd /K, which keeps each shell open after its command ends, so callers kill every listed
        /// ID and then clear the list once they are done with the commands.
        /// </summary>
        public static List<int> ProcessIDList = new List<int>();
        /// <summary>
        /// Setup URL picked by button_Click from the product name and RPCType, then passed to the
        /// WebClient download it starts.
        /// </summary>
        string DownloadURL = string.Empty;
        /// <summary>
        /// File name of whichever download is in progress. A Download* method sets it before
        /// starting the async download, and the completion and install methods read it again to
        /// find the file, so only one download flow can use it at a time without the name being
        /// overwritten.
        /// </summary>
        string exeName = string.Empty;
        /// <summary>
        /// Installer file name used by DownloadAndInstallMicrosoftEdgeWebview2Setup and read again
        /// by InstallWebView2Setup; it gains a random suffix when the old file could not be
        /// deleted.
        /// </summary>
        string WebViewExeName = string.Empty;
        /// <summary>
        /// Shared generator for RandomString, seeded from the current tick count cast to int, used
        /// to build fallback file and folder names.
        /// </summary>
        public static Random random = new Random((int)DateTime.Now.Ticks); 
        /// <summary>
        /// Local file the dll download writes to and CopyDllToAppPath copies from; DownloadPdfdll
        /// sets it to the ProgramData copy and DownloaddllinTempPath may move it into a random temp
        /// folder.
        /// </summary>
        public string dllPath = string.Empty;
        /// <summary>
        /// Program Files destination that DownloadPdfdll uses for its direct copy; CopyDllToAppPath
        /// works out its own destination in a local variable of the same name.
        /// </summary>
        public string dllDestPath = string.Empty;
        public int HTTPTIMEOUT = 12000;
        /// <summary>
        /// Set to true by CallBriveDor360 just before it calls Download360 for a fresh 360 install.
        /// </summary>
        public bool b360Installing = false;

        /// <summary>
        /// Parameterless delegate type that Refresh hands to Dispatcher.Invoke.
        /// </summary>
        private delegate void NoArgDelegate();
        /// <summary>
        /// Forces pending UI work to run by synchronously invoking an empty delegate at
        /// ApplicationIdle priority: Invoke does not return until the dispatcher reaches idle
        /// priority, so queued layout and render work at higher priorities runs first and text or
        /// visibility changes show at once. Any exception is swallowed, so a failed refresh never
        /// stops the caller.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            try
            {
                obj.Dispatcher.Invoke(

                                            DispatcherPriority.ApplicationIdle,
                                            new NoArgDelegate(delegate { /* DO NOTHING! Just kick it */ })
                                        );

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Runs the whole job for this launch. Flags are tested in a fixed order and the first true
        /// one wins; most branches end the process themselves, while the download branches return
        /// and let the completion handlers close the window later.
        /// </summary>
        public MainWindow()
        {
            // Must run before any named element such as the logos or Information is touched,
            // because it creates those elements from the XAML.
            InitializeComponent();
            // Blocks for one second before any work starts; the window is still being built and is
            // not yet shown.
            System.Threading.Thread.Sleep(1000);
            try
            {
                // Exactly "HelpDesk" shows the HelpDesk logo; any other product name, including an
                // empty one, shows the other logo.
                if (App.strProductname == "HelpDesk")
                {
                    HelpDeskProductLogo.Visibility = Visibility.Visible;
                    RPCProductLogo.Visibility = Visibility.Hidden;
                }
                else
                {
                    HelpDeskProductLogo.Visibility = Visibility.Hidden;
                    RPCProductLogo.Visibility = Visibility.Visible;
                }
                // Text longer than 31 characters is cut to its first 29 plus "..." and the full
                // text moves to the tooltip; a 40-character text shows as 32 characters, while 30-
                // or 31-character texts show in full.
                if (RPCDownloader.Properties.strings.String_1.ToString().Length > 31)
                {
                    Information.Text = RPCDownloader.Properties.strings.String_1.Substring(0, 29) + "...";
                    Information.ToolTip = RPCDownloader.Properties.strings.String_1;
                }
                else
                    Information.Text = RPCDownloader.Properties.strings.String_1;

                // These modes run with no visible window; the redistributable, suite-launch and
                // viewer-launch jobs are meant to happen in the background.
                if (App.bVcredist || App.bSuiteLaunch || App.bViewerUILaunch || App.bhdViewer || App.bVcredist2008 || App.bPrinterVcredist)
                    this.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
            }
            // Enables TLS 1.0, 1.1 and 1.2 for every later web request in this process; several
            // download methods set the same value again before their own requests.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Redistributable modes are checked first and each ends with return, so none of the
            // later branches can run when one of these flags is set.
            if (App.bVcredist)
            {
                // The log call is the first sign of this mode in the log; the helper it goes to is
                // also used for informational lines, not just errors.
                Log.WriteErrorLog("Downloader launched for VSredist");
                // The Vcredist key in General Settings is the installed marker; InstallVcredist
                // writes "1" there after launching the installer, so later launches skip the
                // download.
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                // An empty marker means the redistributable has not been installed from here yet,
                // so the download starts; any non-empty value counts as installed.
                if (string.IsNullOrEmpty(myIniFile.Read("Vcredist", "General Settings")))
                {
                    string Vcredistlink = string.Empty;

                    // The choice follows the operating system's bitness, not this process's, so a
                    // 32-bit build of this program on a 64-bit Windows still fetches the x64
                    // package.
                    if (System.Environment.Is64BitOperatingSystem)
                        Vcredistlink = "https://static.downloads-cdn.example/downloads/rpc/vc12r/vcredist_x64.exe";
                    else
                        Vcredistlink = "https://static.downloads-cdn.example/downloads/rpc/vc12r/vcredist_x86.exe";

                    // Starts an async download and returns at once; the window stays alive until
                    // vcredist_DownloadFileCompleted and InstallVcredist close it.
                    DownloadVCR12(Vcredistlink);
                }
                else
                    Log.WriteErrorLog("Visual studio redistributable already installed. ");

                // Ends the constructor without closing anything; in the download case closing is
                // left to the completion handlers.
                return;
            }
            else if (App.bPrinterVcredist)
            {
                // Same marker-then-download pattern as the Vcredist branch, but the key is
                // PrinterVSredist and only a 64-bit package exists.
                Log.WriteErrorLog("Downloader launched for printer VSredist");
                // Settings file that holds the PrinterVSredist marker for this branch.
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                // Only an empty marker starts the download; any stored value is taken as already
                // installed.
                if (string.IsNullOrEmpty(myIniFile.Read("PrinterVSredist", "General Settings")))
                {
                    // Stays empty on a 32-bit system because only an x64 URL is given below.
                    string Vcredistlink = string.Empty;

                    // Only a 64-bit OS gets a URL here; on 32-bit systems the link stays empty.
                    if (System.Environment.Is64BitOperatingSystem)
                        Vcredistlink = "https://download.downloads-cdn.example/downloads/WindowsPrinter/VC_redist.x64.exe";

                    // An empty link means a 32-bit OS, which has no package, so the window closes
                    // instead of downloading.
                    if (string.IsNullOrEmpty(Vcredistlink))
                        Close();
                    else
                        DownloadPrinterVCRedist(Vcredistlink);
                }
                else
                    Log.WriteErrorLog("Visual studio printer redistributable already installed. ");

                // Leaves the constructor; the download handlers or the Close above end this mode.
                return;
            }
            else if (App.bVcredist2008)
            {
                // Same pattern again for the 2008 redistributable, keyed on Vcredist2008 and also
                // x64 only.
                Log.WriteErrorLog("Downloader launched for VSredist2008");
                // Settings file that holds the Vcredist2008 marker.
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                // Empty marker starts the download; InstallVcredist2008 later writes "1" here.
                if (string.IsNullOrEmpty(myIniFile.Read("Vcredist2008", "General Settings")))
                {
                    // Remains empty on 32-bit systems, which closes the window below.
                    string Vcredistlink = string.Empty;

                    // Only a 64-bit OS gets a download link for this package.
                    if (System.Environment.Is64BitOperatingSystem)
                        Vcredistlink = "https://download.downloads-cdn.example/downloads/redis/vcredist2008_x64.exe";

                    // With no link the window just closes; otherwise DownloadVCR2008 starts the
                    // async download.
                    if (string.IsNullOrEmpty(Vcredistlink))
                        Close();
                    else
                        DownloadVCR2008(Vcredistlink);
                }
                else
                    Log.WriteErrorLog("Visual studio redistributable already installed. ");

                // Returns without exiting the process; the 2008 download chain closes the window
                // when it finishes.
                return;
            }
            else if (!App.bAutoServiceStop)
            {
                // Service monitor mode: after a two-second pause, CheckRPCServiceStatus starts
                // RPCService if it is stopped and configured, or creates it if it cannot be found,
                // then the process exits.
                if (App.bServiceMonitor == true)
                {
                    System.Threading.Thread.Sleep(2000);
                    // May block for a long time, because StartService keeps retrying for up to
                    // roughly twenty minutes.
                    CheckRPCServiceStatus();
                    this.Close();
                    // Environment.Exit ends the process at once regardless of other threads or
                    // windows, so the return after it is not reached.
                    System.Environment.Exit(0);
                    return;
                }         
                else if (App.bPdfdll == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Before DownloadPdfdll");
                        // Any exception from starting the dll work is logged and the constructor
                        // returns, leaving the window open.
                        DownloadPdfdll();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog(" E @ DownloadPdfdll [" + ex.ToString() + "]");
                    }
                }
                else if (App.bWebView == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Start check webView Installed");
                        // Folder of the running executable; the setup file is expected directly
                        // inside it.
                        string sBaseDir = AppDomain.CurrentDomain.BaseDirectory;
                        // Counts two-second waits; the loop checks for the file up to eleven
                        // times, so it gives up after about twenty seconds.
                        int count = 0;
                        while (true)
                        {
                            // BaseDirectory ends with a separator, so plain concatenation gives a
                            // full file path.
                            string fileFullPath = sBaseDir + "MicrosoftEdgeWebview2Setup.exe";
                            if (File.Exists(fileFullPath))
                            {
                                // The installer is started but not awaited, so the process can
                                // exit while the installation is still running.
                                if (!IsMicrosoftEdgeWebview2SetupInstalled())
                                    System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = fileFullPath, Arguments = "/silent /install" });
                                // Leaves the loop once the file has been found, whether or not the
                                // installer was started.
                                break;
                            }
                            else
                            {
                                // At count 10 there have been ten waits, so the loop stops without
                                // installing anything.
                                if (count >= 10)
                                    break;
                                // Two seconds between checks gives another process time to place
                                // the setup file.
                                System.Threading.Thread.Sleep(2000);
                                count++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ IsMicrosoftEdgeWebview2SetupInstalled checked [" + ex.ToString() + "]");
                    }
                    // Reached after success, a timeout or an exception, so this mode always ends
                    // the process here.
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                } 
                else if (App.bSS == true)
                {
                    Log.WriteErrorLog("Launch downloader for Checking Service Status");
                    // Does nothing if the service executable is missing beside this program;
                    // otherwise it queues an sc create that is not awaited.
                    this.CreateRPCService();
                    // 120000 ms is two minutes, time for the sc create shell to finish before the
                    // status is checked.
                    System.Threading.Thread.Sleep(120000);
                    // If the service still cannot be found, this call tries to create and start it
                    // again.
                    this.CheckRPCServiceStatus();
                    Log.WriteErrorLog("Service Status Checking done");
                    try
                    {
                        // The shells were started with cmd /K and stay open, so they are killed by
                        // ID and the list is emptied.
                        if (ProcessIDList.Count > 0)
                        {
                            foreach (int id in ProcessIDList)
                            {
                                KillProcess(id);
                            }
                            ProcessIDList.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ clear process id lst [" + ex.ToString() + "]");
                    }
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                }
                else if (App.bMSIUninstall == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Received MSI Uninstall event");
                        // Failures of single products are handled inside UninstallRPCMSI, so one
                        // failing product does not stop the others.
                        this.UninstallMSIWrapper();
                        Log.WriteErrorLog("After MSI Uninstall event");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While UninstallMSIWrapper [" + ex.ToString() + "]");
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                }
                else if (App.bCHUninstall == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for codec uninstall");
                        // Starts the uninstaller without waiting, so the process may exit before
                        // the uninstall finishes.
                        this.UninstallCodec();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While uninstalling CodecHost [" + ex.ToString() + "]");
                    }
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                }
                else if (App.bBriveDorUninstall == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for uninstall360");
                        // Reads the uninstall command from the registry and falls back to fixed
                        // uninstaller paths if that read throws.
                        this.Uninstall360FromUninst();
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While Uninstall360FromUninst [" + ex.ToString() + "]");
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bCVUninstall == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for uninstall codec viewer");
                        // Launches uninstallers without waiting, so removal may still be running
                        // when the process ends.
                        this.UninstallCodecViewer();
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ Uninstall CodecViewer [" + ex.ToString() + "]");
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bCodec == true)
                {
                    Log.WriteErrorLog("codec download calling from service ");
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                }
                else if (App.bCodecAutoupdate == true)
                {
                    Log.WriteErrorLog("Codec download called for auto update ");
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                }
                else if (App.bCodecViewerAutoupdate == true)
                {
                    Log.WriteErrorLog("CodecViewer download called for auto update ");
                    this.Close();
                    System.Environment.Exit(0);
                    return;
                }
                else if (App.bCodecViewerDownload == true)
                {
                    Log.WriteErrorLog("CodecViewer download called for download");

                    try
                    {
                        // Kills every running process with this name before its services are
                        // stopped and deleted; failures are logged and the mode carries on.
                        Process[] RPCUIPRocess = Process.GetProcessesByName("ViewerService");
                        if (RPCUIPRocess.Length != 0)
                        {
                            foreach (Process process in RPCUIPRocess)
                            {
                                process.Kill();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While killing RPCViewerService [" + ex.ToString() + "]");
                    }
                    // Each command runs in its own elevated, hidden cmd shell and is not awaited;
                    // only the one-second sleep below separates starting them from killing those
                    // shells.
                    ExecuteCommand("sc stop ViewerService");
                    ExecuteCommand("sc delete ViewerService");
                    ExecuteCommand("sc stop RPCViewerService");
                    ExecuteCommand("sc delete RPCViewerService");
                    Thread.Sleep(1000);

                    try
                    {
                        // Kills the four cmd shells just started, since cmd /K leaves them
                        // running.
                        foreach (int id in ProcessIDList)
                        {
                            KillProcess(id);
                        }
                        ProcessIDList.Clear();

                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ While killing cmd [" + ex.ToString() + "]");
                    }

                    // Queues DownloadCodecViewer with BeginInvoke, so the work runs after the
                    // constructor returns.
                    CallCodecViewerDownload();
                    return;
                }
                else if (App.b360 == true)
                {
                    Log.WriteErrorLog("Downloader launched for 360");

                    IniFile myIniFile = new IniFile("RPCSettings.ini");
                    // RPCType and HostUser decide which section supplies the user name below.
                    string strRPCType = myIniFile.Read("RPCType", "General Settings");
                    string strHostUser = myIniFile.Read("HostUser", "General Settings");
                    string strUsername = string.Empty;
                    try
                    {
                        // User name lookup used throughout this file: a host first uses
                        // RegSettings; if that is empty, HostUser "0" or empty selects
                        // RPCEnterprise, any other value selects DesktopIconClick; non-host types
                        // use DesktopIconClick directly. The same lookup is repeated in several
                        // methods and must stay in step with them.
                        if (strRPCType == "host")
                        {
                            strUsername = myIniFile.Read("Username", "RegSettings");
                            if (string.IsNullOrEmpty(strUsername))
                            {
                                if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                                {
                                    strUsername = myIniFile.Read("Username", "RPCEnterprise");
                                }
                                else
                                {
                                    strUsername = myIniFile.Read("Username", "DesktopIconClick");
                                }
                            }
                        }
                        else
                        {
                            strUsername = myIniFile.Read("Username", "DesktopIconClick");
                        }

                        Log.WriteErrorLog("CalvaBexType [" + strRPCType + "] HostUser [" + strHostUser + "] user [" + strUsername + "]");
                        // The cloud_backup JSON lives in an INI section named after the user, so
                        // an empty user name reads from a section with an empty name.
                        string cloudbackupjson = myIniFile.Read("cloud_backup", strUsername);
                       
                        // Logs only whether the JSON exists, so its contents stay out of the log.
                        Log.WriteErrorLog("Cloudbackupjson [" + (string.IsNullOrEmpty(cloudbackupjson) ? "empty" : "available") + "]");
                        if (!string.IsNullOrEmpty(cloudbackupjson))
                        {
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            // Raises the serializer's size limit to the largest int, so a large
                            // stored JSON is not rejected for exceeding the default maximum
                            // length.
                            js.MaxJsonLength = Int32.MaxValue;
                            // Malformed JSON throws here and is handled by the catch below in the
                            // same way as an empty value.
                            Cloudbackup ser = js.Deserialize<Cloudbackup>(cloudbackupjson);
                            Log.WriteErrorLog("Cloudbackup status [" + ser.status + "]");
                            // "1" means install and "0" means uninstall; any other status starts
                            // nothing and the constructor returns with the window open.
                            if (ser.status == "1")
                            {
                                Thread install360Thread;
                                // BriveDor360Install only queues its work back onto the UI
                                // dispatcher, so this thread ends almost at once.
                                install360Thread = new Thread(new ThreadStart(this.BriveDor360Install));
                                // Both worker threads are created as STA, so work on them follows
                                // single-threaded apartment rules.
                                install360Thread.SetApartmentState(ApartmentState.STA);
                                install360Thread.Start();
                            }
                            else if (ser.status == "0")
                            {
                                Thread Uninstall360;
                                // Uninstall360 runs its sleeps on this worker thread, so the UI
                                // thread is not blocked while it waits.
                                Uninstall360 = new Thread(new ThreadStart(this.Uninstall360));
                                Uninstall360.SetApartmentState(ApartmentState.STA);
                                Uninstall360.Start();
                            }
                        }
                        else
                        {
                            // flag7 "2" records that the 360 setup failed, under the same user
                            // section the JSON was read from.
                            myIniFile.Write("flag7", "2", strUsername);
                            Log.WriteErrorLog("BriveDor360 Setup installation not succeded");
                            // Global\ makes the named event visible across sessions, and manual
                            // reset keeps it signalled after Set, so every process waiting on this
                            // name is released.
                            EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            objEvent.Set();
                            Log.WriteErrorLog("Cloudbackupjson null, so closing exe");
                            // Pauses two seconds after signalling before closing and exiting.
                            System.Threading.Thread.Sleep(2000);

                            this.Close();
                            System.Environment.Exit(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception while BriveDor360 command process [" + ex.ToString() + "]");
                        myIniFile.Write("flag7", "2", strUsername);
                        Log.WriteErrorLog("BriveDor360 Setup installation not succeded");
                        EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                        objEvent.Set();
                        Log.WriteErrorLog("Cloudbackupjson null, so closing exe");
                        System.Threading.Thread.Sleep(2000);

                        this.Close();
                        System.Environment.Exit(0);
                    }
                    return;
                }
                else if (App.b360Uninstall == true)
                {
                    Log.WriteErrorLog("Downloader launched for Uninstall BriveDor360");
                    try
                    {
                        Thread Uninstall360;
                        Uninstall360 = new Thread(new ThreadStart(this.Uninstall360));
                        Uninstall360.SetApartmentState(ApartmentState.STA);
                        // Thread start failures are logged and the constructor returns with the
                        // window still open.
                        Uninstall360.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ Uninstall BriveDor360 [" + ex.ToString() + "]");
                    }
                }
                else if (App.bServicehealthCheck == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for Service healthcheck");
                        bool bInsession = false;
                        IniFile mIni = new IniFile("RPCSettings.ini");
                        // Either InSession or InstantInSession set to "1" counts as an active
                        // session.
                        if (mIni.Read("InSession", "General Settings") == "1" || mIni.Read("InstantInSession", "General Settings") == "1")
                            bInsession = true;

                        if (!bInsession)
                        {
                            Log.WriteErrorLog("Checking Service healthcheck");
                            // RestartService only kills the service process; the
                            // CheckRPCServiceStatus call after the one-minute wait starts it again
                            // if it is stopped and configured.
                            RestartService();
                            System.Threading.Thread.Sleep(60000);
                            CheckRPCServiceStatus();
                            // Stops and starts the service named ViewerService, waiting up to a
                            // minute for each change.
                            RestartViewerService("ViewerService");
                            // Total run time for this mode is therefore at least two minutes.
                            System.Threading.Thread.Sleep(60000);
                            Log.WriteErrorLog("Checking Service healthcheck done");
                        }
                        else
                            Log.WriteErrorLog("Service healthcheck cancelled because host is in session");

                        // Ends the process whether the check ran or was skipped.
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception while Service healthcheck [" + ex.ToString() + "]");
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bSuiteLaunch == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for SuiteLaunch");
                        IniFile myIniFile = new IniFile("RPCSettings.ini");
                        string strType = myIniFile.Read("RPCType", "General Settings");
                        Log.WriteErrorLog("launching UI + RPCType [" + strType + "]");
                        // Folder of this executable with a trailing backslash, so UI file names
                        // can be appended directly.
                        string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\";
                        int RunDesktopUser = 0;
                        // Host installs choose between two UIs from the deployment ID and install
                        // flags; every other type launches the UIU program.
                        if (strType == "host")
                        {
                            // Waits three seconds before looking for running UI processes.
                            System.Threading.Thread.Sleep(3000);
                            // A non-empty DeployementID selects the UIU program below; an empty
                            // one selects the host UI.
                            string strDepID = myIniFile.Read("DeployementID", "RPCEnterprise").Trim();
                            string strOverrideInstall = myIniFile.Read("OverrideInstall", "General Settings").Trim();
                            string strFreshInstall = myIniFile.Read("FreshInstall", "General Settings").Trim();

                            // Case order matters: with an empty deployment ID, OverrideInstall "1"
                            // is tested before FreshInstall "1"; if both flags are "1" case 1
                            // runs. Combinations that match no case launch nothing and the process
                            // still exits.
                            if (string.IsNullOrEmpty(strDepID) && strOverrideInstall == "1")
                            {
                                Log.WriteErrorLog("Case 1  Launching Ragular Host UI");
                                if (File.Exists(strPath + "CalvaBexHostUI.exe"))
                                {
                                    bool bCheck = false;
                                    // Skips the launch if any instance of the host UI is already
                                    // running, to avoid a second copy.
                                    if (Process.GetProcessesByName("CalvaBexHostUI").Length == 0)
                                    {
                                        bCheck = false;
                                        Log.WriteErrorLog("CalvaBexHostUI not running, so launching UI");
                                    }
                                    else
                                    {
                                        bCheck = true;
                                        Log.WriteErrorLog("CalvaBexHostUI running, so avoiding Launching");
                                    }
                                    if (!bCheck)
                                    {
                                        // RunAsDesktopUser returns an int and only 1 counts as
                                        // success; any other value leads to a direct Process.Start
                                        // in this process's context.
                                        RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("CalvaBexHostUI.exe", string.Empty, strPath);
                                        if (RunDesktopUser != 1)
                                        {
                                            System.Diagnostics.Process.Start(new ProcessStartInfo(strPath + "CalvaBexHostUI.exe"));
                                            Log.WriteErrorLog("Case 1 launch desktopuser failed, so launching Full]");
                                        }
                                    }
                                }
                            }
                            else if (string.IsNullOrEmpty(strDepID) && strFreshInstall == "1")
                            {
                                // Same launch as case 1, reached when the install is fresh rather
                                // than an override.
                                Log.WriteErrorLog(" Case 2 Launching Ragular Host UI");
                                bool bCheck = false;
                                // Checks for a running host UI before checking that the file
                                // exists.
                                if (Process.GetProcessesByName("CalvaBexHostUI").Length == 0)
                                {
                                    bCheck = false;
                                    Log.WriteErrorLog("CalvaBexHostUI not running, so launching UI");
                                }
                                else
                                {
                                    bCheck = true;
                                    Log.WriteErrorLog("CalvaBexHostUI running, so avoiding Launching");
                                }
                                if (!bCheck)
                                {
                                    if (File.Exists(strPath + "CalvaBexHostUI.exe"))
                                    {
                                        RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("CalvaBexHostUI.exe", string.Empty, strPath);
                                        if (RunDesktopUser != 1)
                                        {
                                            System.Diagnostics.Process.Start(new ProcessStartInfo(strPath + "CalvaBexHostUI.exe"));
                                            Log.WriteErrorLog("Case 2 launch desktopuser failed, so launching Full]");
                                        }
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(strDepID) && (strFreshInstall == "1"))
                            {
                                // Deployment ID present with a fresh install launches the UIU
                                // program.
                                Log.WriteErrorLog("Case 3 Launching Ent CalvaBexUIU ");
                                bool bCheck = false;
                                if (Process.GetProcessesByName("CalvaBexUIU").Length == 0)
                                {
                                    bCheck = false;
                                    Log.WriteErrorLog("UI not running, so launching UI");
                                }
                                else
                                {
                                    bCheck = true;
                                    Log.WriteErrorLog("UI running, so avoiding Launching");
                                }
                                if (!bCheck)
                                {
                                    if (File.Exists(strPath + "CalvaBexUIU.exe"))
                                    {
                                        // Launched as the desktop user first; a result other than
                                        // 1 falls back to a direct start.
                                        RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("CalvaBexUIU.exe", string.Empty, strPath);
                                        if (RunDesktopUser != 1)
                                        {
                                            System.Diagnostics.Process.Start(new ProcessStartInfo(strPath + "CalvaBexUIU.exe"));
                                            Log.WriteErrorLog("Case 3 launch desktopuser failed, so launching HostUI]");
                                        }
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(strDepID) && (strOverrideInstall == "1"))
                            {
                                // Deployment ID present with an override install; same launch as
                                // case 3.
                                Log.WriteErrorLog("Case 4 Launching CalvaBexUIU ]");
                                bool bCheck = false;
                                if (Process.GetProcessesByName("CalvaBexUIU").Length == 0)
                                {
                                    bCheck = false;
                                    Log.WriteErrorLog("UI not running, so launching UI");
                                }
                                else
                                {
                                    bCheck = true;
                                    Log.WriteErrorLog("UI running, so avoiding Launching");
                                }
                                if (!bCheck)
                                {
                                    if (File.Exists(strPath + "CalvaBexUIU.exe"))
                                    {
                                        // Same desktop-user launch with direct-start fallback.
                                        RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("CalvaBexUIU.exe", string.Empty, strPath);
                                        if (RunDesktopUser != 1)
                                        {
                                            System.Diagnostics.Process.Start(new ProcessStartInfo(strPath + "CalvaBexUIU.exe"));
                                            Log.WriteErrorLog("Case 4 launch desktopuser failed, so launching HostUI]");
                                        }
                                    }
                                }
                            }
                            // Host launches end the process here, so the shutdown after the else
                            // block only runs for other install types.
                            Application.Current.Shutdown();
                            System.Environment.Exit(0);
                        }
                        else
                        {
                            // Non-host types also wait three seconds before checking the UI
                            // process.
                            System.Threading.Thread.Sleep(3000);
                            // Set when a UIU instance is already running, which skips the launch
                            // below.
                            bool bCheckUI = false;
                            if (Process.GetProcessesByName("CalvaBexUIU").Length == 0)
                            {
                                bCheckUI = false;
                                Log.WriteErrorLog("UI not running, so launching UI");
                            }
                            else
                            {
                                bCheckUI = true;
                                Log.WriteErrorLog("UI running, so avoiding Launching");
                            }
                            Log.WriteErrorLog("FullSetup [" + strPath + "CalvaBexUIU.exe ]");
                            try
                            {
                                // Kills every CalvaBexAPPUI process before launching; a failure is
                                // logged and the launch goes ahead.
                                foreach (Process process in Process.GetProcessesByName("CalvaBexAPPUI"))
                                {
                                    process.Kill();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("E @ while killing CalvaBexAPPUI [" + ex.ToString() + "]");
                            }
                            if (!bCheckUI)
                            {
                                if (File.Exists(strPath + "CalvaBexUIU.exe"))
                                {
                                    RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("CalvaBexUIU.exe", string.Empty, strPath);
                                    Log.WriteErrorLog(strPath);
                                }
                                else
                                {
                                    RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("CalvaBexUIU.exe", string.Empty, strPath);
                                    Log.WriteErrorLog(strPath);
                                }
                                // Any result other than 1 from the desktop-user launch leads to a
                                // direct start of the same file.
                                if (RunDesktopUser != 1)
                                {
                                    System.Diagnostics.Process.Start(new ProcessStartInfo(strPath + "CalvaBexUIU.exe"));
                                    Log.WriteErrorLog("launch desktopuser failed, so launching directly]");
                                }
                            }
                        }
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        // Any failure still shuts down and exits, so this mode never leaves the
                        // process running.
                        Log.WriteErrorLog("Exception @ RunAsDesktopUser[" + ex.ToString() + "]");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }                    
                }
                else if (App.bViewerUILaunch == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for Viewer UI launch");
                        string defIniPath = string.Empty;
                        // Resolves the 32-bit Program Files folder whichever bitness this process
                        // runs with.
                        defIniPath = ProgramFilesx86();
                        try
                        {
                            foreach (Process process in Process.GetProcessesByName("CalvaBexAPPUI"))
                            {
                                process.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("E @ ViewerLaunch - while killing CalvaBexAPPUI [" + ex.ToString() + "]");
                        }
                        // Folder passed as the working directory, under the 32-bit Program Files
                        // location.
                        int RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("RPCViewerUIU.exe", string.Empty, defIniPath + "\\CalvaBex Viewer\\");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ RunAsDesktopUser[" + ex.ToString() + "]");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }

                }
                else if (App.bPerformanceViewerzip == true)
                {
                    Log.WriteErrorLog("Downloader launched for PerformanceViewerzip");
                    IniFile objIniFile = new IniFile("RPCSettings.ini");
                    // Read from General Settings; ExtractPerfViewerzip writes "yes" here after a
                    // successful extract.
                    string PerformanceViewerzip = objIniFile.Read("PerformanceViewerzip", "General Settings");
                    if (string.IsNullOrEmpty(PerformanceViewerzip) || PerformanceViewerzip == "no")
                    {
                        if (PerformanceViewerzip != "yes")
                        {
                            string Downloadurl = string.Empty;

                            // A 64-bit OS fetches the first archive and a 32-bit OS the second.
                            if (System.Environment.Is64BitOperatingSystem)
                                Downloadurl = "https://download.downloads-cdn.example/downloads/rpc/Winappstore/CalvaBexPerformnce_AppStore.zip";
                            else
                                Downloadurl = "https://download.downloads-cdn.example/downloads/rpc/Winappstore/CalvaBexPerformnce_AppStore32.zip";

                            // Starts an async download; the extract step after it exits the
                            // process.
                            DownloadPerfViewer(Downloadurl);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("PerformanceViewerzip already installed. ");
                        Environment.Exit(0);
                        Application.Current.Shutdown();
                        return;
                    }
                }
                else if (App.bhdViewer == true)
                {
                    try
                    {
                        Log.WriteErrorLog("Downloader launched for HelpDesk Viewer UI launch");
                        string defIniPath = string.Empty;
                        defIniPath = ProgramFilesx86();
                        try
                        {
                            foreach (Process process in Process.GetProcessesByName("RPCHelpdeskViewer"))
                            {
                                process.Kill();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("E @ Help DeskViewer Launch - while killing HelpDesk Viewer [" + ex.ToString() + "]");
                        }
                        // The result is not checked, so a failed desktop-user launch leaves no
                        // viewer running.
                        int RunDesktopUser = RPCDownloader.DesktopUser.RunAsDesktopUser("RPCHelpdeskViewer.exe", string.Empty, defIniPath + "\\HelpDesk Viewer\\");

                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ RunAsDesktopUser[" + ex.ToString() + "]");
                        Application.Current.Shutdown();
                        System.Environment.Exit(0);
                    }
                    return;

                }
                else if (App.b32Viewerzip == true)
                {
                    Log.WriteErrorLog("Downloader launched for b32Viewerzip");
                    IniFile objIniFile = new IniFile("RPCSettings.ini");
                    // ExtractViewer32zip writes "yes" here after a successful extract.
                    string b32Viewerzip = objIniFile.Read("b32Viewerzip", "General Settings");
                    if (string.IsNullOrEmpty(b32Viewerzip) || b32Viewerzip == "no")
                    {
                        if (b32Viewerzip != "yes")
                        {
                            string Downloadurl = string.Empty;

                            // A 32-bit OS gets the first archive and a 64-bit OS the second.
                            if (!System.Environment.Is64BitOperatingSystem)
                                Downloadurl = "https://download.downloads-cdn.example/downloads/ziptest/080520247PM/CalvaBexViewer.zip";
                            else
                                Downloadurl = "https://download.downloads-cdn.example/downloads/ziptest/080520247PM/CalvaBexViewerUDP.zip";

                            // Starts an async download into the data path; the extract step exits
                            // when done.
                            Download32bitViewer(Downloadurl);
                        }
                    }
                    else
                    {
                        Log.WriteErrorLog("Viewer zip already installed. ");
                        Environment.Exit(0);
                        Application.Current.Shutdown();
                        return;
                    }
                }
                else if (App.bAutoupdatefromWebMsgTo)
                {
                    try
                    {
                        Log.WriteErrorLog("Auto Update From Web MessageTo");
                        this.AutoUpdateTriggerCheck();
                    }
                    catch (Exception MessageToUpdateCheck)
                    {
                        Log.WriteErrorLog("Exception in - MainWindow AutoUpdateTriggerCheck WebMsgTo: " + MessageToUpdateCheck.ToString());
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bhdViewerAutoUpdate)
                {
                    try
                    {
                        Log.WriteErrorLog("Auto Update From HelpDeskViewer");
                        this.AutoUpdateTriggerCheck();
                    }
                    catch (Exception HDViewUpdateCheck)
                    {
                        Log.WriteErrorLog("Exception in - MainWindow AutoUpdateTriggerCheck HelpDeskViewer: " + HDViewUpdateCheck.ToString());
                        System.Environment.Exit(0);
                    }
                }
                else if (App.bAutoServiceStop == false)
                {
                    try
                    {
                        Log.WriteErrorLog("Before CheckMicrosoftEdgeWebview2SetupInstalled");
                        try
                        {
                            // Same eleven-check, roughly twenty-second poll for the setup file as
                            // the WebView mode above.
                            string sBaseDir = AppDomain.CurrentDomain.BaseDirectory;
                            int count = 0;
                            while (true)
                            {
                                string fileFullPath = sBaseDir + "MicrosoftEdgeWebview2Setup.exe";
                                if (File.Exists(fileFullPath))
                                {
                                    if (!IsMicrosoftEdgeWebview2SetupInstalled())
                                        System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = fileFullPath, Arguments = "/silent /install" });
                                    break;
                                }
                                else
                                {
                                    if (count >= 10)
                                        break;
                                    System.Threading.Thread.Sleep(2000);
                                    count++;
                                }
                            }
                            Log.WriteErrorLog("After CheckMicrosoftEdgeWebview2SetupInstalled");
                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog("Exception @ IsMicrosoftEdgeWebview2SetupInstalled checked [" + ex.ToString() + "]");
                        }
                        // Decides between a product update and the codec/360 path, and exits the
                        // process on most outcomes.
                        this.AutoUpdateTriggerCheck();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception in - MainWindow --- " + ex.ToString());
                        this.Close();
                        System.Environment.Exit(0);
                    }
                } 
            }            
            else
            {
                StopAndDeleteAutoUpdateWatcher();
                this.Close();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Downloads and installs the WebView runtime only if the registry check says it is
        /// missing; exceptions are logged and the method returns.
        /// </summary>
        private void CheckMicrosoftEdgeWebview2SetupInstalled()
        {
            IniFile myIniFile = new IniFile("RPCSettings.ini");
            try
            {
                // The registry check returns false when the key is missing or an error occurs, so
                // those cases also start a download.
                if (!this.IsMicrosoftEdgeWebview2SetupInstalled())
                {
                    Log.WriteErrorLog("Started downloading MicrosoftEdgeWebview2Setup");
                    DownloadAndInstallMicrosoftEdgeWebview2Setup();
                }
                else
                    Log.WriteErrorLog("MicrosoftEdgeWebview2Setup already Installed");

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ DMW [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Decides whether to run a product update. A forced web request sets the result to 1;
        /// otherwise the stored trigger time must be recent, no session may be active, and the web
        /// version is compared with the local one. A result of 1 starts the download, 0 exits as up
        /// to date, and anything else exits as a test build. Launches without an update flag take
        /// the codec/360 path instead.
        /// </summary>
        private void AutoUpdateTriggerCheck()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                // Any of these three flags means an update launch; otherwise the launch came from
                // the service to check the codec.
                if (App.bCommandline == true || App.bAutoupdatefromWebMsgTo || App.bhdViewerAutoUpdate)
                {
                    Log.WriteErrorLog("Downloader launched for auto update RPC");

                    // Stays -1 unless forced or a version comparison succeeds, and -1 exits the
                    // process as a test build.
                    int result = -1;
                    if (App.bAutoupdatefromWebMsgTo)
                    {
                        Log.WriteErrorLog("Downloader launched from Service for Autoupdate From WebMsgTo - Direct AutoUpdate without any version check");
                        result = 1;
                    }
                    else
                    {
                        ////AutoUpdateTrigger threshold check start
                        if (App.strProductname == "HelpDesk")
                        {
                            // Trigger time is stored as text in the same dd-MM-yyyy HH:mm:ss form
                            // that GetTimeDifference parses.
                            string strAutoUpdateTime = ini.Read("AutoUpdateTriggerTime", "General Settings").Trim();
                            Log.WriteErrorLog("AutoUpdateTriggerTime: " + strAutoUpdateTime);
                            // For HelpDesk an empty trigger time skips the age check and the
                            // update may go ahead.
                            if (!string.IsNullOrEmpty(strAutoUpdateTime))
                            {
                                double minutes = 0;
                                try
                                {
                                    DateTime date1 = DateTime.Now;
                                    // Formats the current time with the invariant culture in the
                                    // same pattern as the stored value, so both parse with one
                                    // format.
                                    string strCurrentTime = date1.ToString("dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                    // A trigger at 10:00:00 with now 10:12:00 on the same day
                                    // gives 12 minutes.
                                    minutes = GetTimeDifference(strCurrentTime, strAutoUpdateTime);
                                    Log.WriteErrorLog("HD Minutes : " + minutes.ToString());
                                }
                                catch (Exception dae)
                                {
                                    Log.WriteErrorLog("E @ HD AutoUpdate Trigger Check DateFormat Check : " + dae.ToString());
                                }
                                // More than ten minutes since the trigger means it is stale: the
                                // scheduler is reset and the process exits. When parsing failed,
                                // minutes stays 0 and the update goes ahead; a trigger time in the
                                // future gives a negative value and also goes ahead.
                                if (minutes > 10)
                                {
                                    // ResetScheduler only launches a helper and does not wait for
                                    // it before the exit below.
                                    ResetScheduler();
                                    this.Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            try
                            {
                                // Any running RPCHelpdeskCoreViewer process blocks the update; the
                                // first loop pass resets the scheduler and exits.
                                Process[] AllProcesses = Process.GetProcessesByName("RPCHelpdeskCoreViewer");
                                foreach (Process proc in AllProcesses)
                                {
                                    Log.WriteErrorLog("HD Viewer contains Insessions, Skiping auto update");
                                    ResetScheduler();
                                    this.Close();
                                    System.Environment.Exit(0);
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Exception While enumerating task manager for find coreviewer [" + ex.ToString() + "]");
                            }
                        }
                        else //If it is full calvabex
                        {
                            try
                            {
                                // Unlike HelpDesk, the full product requires a trigger time; an
                                // empty value resets the scheduler and exits.
                                string strAutoUpdateTime = ini.Read("AutoUpdateTriggerTime", "General Settings").Trim();
                                Log.WriteErrorLog("AutoUpdateTriggerTime: " + strAutoUpdateTime);
                                if (!string.IsNullOrEmpty(strAutoUpdateTime))
                                {
                                    double minutes = 0;
                                    try
                                    {
                                        DateTime date1 = DateTime.Now;
                                        string strCurrentTime = date1.ToString("dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                        minutes = GetTimeDifference(strCurrentTime, strAutoUpdateTime);
                                        Log.WriteErrorLog("Minutes : " + minutes.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteErrorLog("E @ AutoUpdate Trigger Check DateFormat Check : " + ex.ToString());
                                    }
                                    // Same ten-minute staleness rule as HelpDesk, with 0 minutes
                                    // on a parse failure.
                                    if (minutes > 10)
                                    {
                                        ResetScheduler();
                                        this.Close();
                                        System.Environment.Exit(0);
                                    }
                                }
                                else
                                {
                                    ResetScheduler();
                                    this.Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            catch (Exception AutoUpFormat)
                            {
                                Log.WriteErrorLog("E @ AutoUpdate Trigger Check DateFormat Check 3 : " + AutoUpFormat.ToString());
                            }
                            // ServiceType "2" or "3" together with ServiceStarted "1" counts as a
                            // configured service; only then can an active session block the
                            // update.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                // Same session rule as the health check: either session flag set
                                // to "1" means in session.
                                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                                {
                                    Log.WriteErrorLog("System Configured and it's in session, Skiping auto update");
                                    ResetScheduler();
                                    this.Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            else
                            {
                                Log.WriteErrorLog("System not Configured, proceed for auto update");
                            }
                            try
                            {
                                // A running RPCCodecEngine process blocks the update.
                                Process[] AllProcesses = Process.GetProcessesByName("RPCCodecEngine");
                                foreach (Process proc in AllProcesses)
                                {
                                    Log.WriteErrorLog("Viewer contains Insessions codec, Skiping auto update");
                                    ResetScheduler();
                                    this.Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Exception While enumerating task manager for find RPCCodecEngine [" + ex.ToString() + "]");
                            }
                            try
                            {
                                // A running RPCCoreViewer process also blocks the update.
                                Process[] AllProcesses = Process.GetProcessesByName("RPCCoreViewer");
                                foreach (Process proc in AllProcesses)
                                {
                                    Log.WriteErrorLog("Viewer contains Insessions, Skiping auto update");
                                    ResetScheduler();
                                    this.Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteErrorLog("Exception While enumerating task manager for find coreviewer [" + ex.ToString() + "]");
                            }
                        }

                        ////AutoUpdateTrigger threshold check end
                        string RPCActivatePath = string.Empty;

                        // Every type branch below selects the same URL pair; only the product name
                        // changes which endpoint is queried.
                        string strType = ini.Read("RPCType", "General Settings");
                        if (strType == "host")
                        {
                            if (App.strProductname == "HelpDesk")
                                RPCActivatePath = "https://version.update-service.example/helpdesk-api/api/v1/getOSVersion/win";
                            else
                                RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-new";
                        }
                        else if (strType == "viewer")
                        {
                            if (App.strProductname == "HelpDesk")
                                RPCActivatePath = "https://version.update-service.example/helpdesk-api/api/v1/getOSVersion/win";
                            else
                                RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-new";
                        }
                        else
                        {
                            if (App.strProductname == "HelpDesk")
                                RPCActivatePath = "https://version.update-service.example/helpdesk-api/api/v1/getOSVersion/win";
                            else
                                RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-new";
                        }
                        // GetRPCVersion returns an empty string on any failure, which triggers one
                        // retry below.
                        string Osversion = GetRPCVersion(RPCActivatePath);
                        if (string.IsNullOrEmpty(Osversion))
                        {
                            if (strType == "host")
                            {
                                if (App.strProductname == "HelpDesk")
                                    RPCActivatePath = "https://version.update-service.example/helpdesk-api/api/v1/getOSVersion/win";
                                else
                                    RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-new";
                            }
                            else if (strType == "viewer")
                            {
                                if (App.strProductname == "HelpDesk")
                                    RPCActivatePath = "https://version.update-service.example/helpdesk-api/api/v1/getOSVersion/win";
                                else
                                    RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-new";
                            }
                            else
                            {
                                if (App.strProductname == "HelpDesk")
                                    RPCActivatePath = "https://version.update-service.example/helpdesk-api/api/v1/getOSVersion/win";
                                else
                                    RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-new";
                            }
                            // Second and last attempt; if it also fails the result stays -1 and
                            // the run exits as a test build.
                            Osversion = GetRPCVersion(RPCActivatePath);
                        }
                        // Stored with a leading word and a space before the number.
                        string LocalVersion = ini.Read("ProductVersion", "General Settings");
                        Log.WriteErrorLog("WV: " + Osversion + ", LV: " + LocalVersion);
                        string LocalActualVersion = string.Empty;
                        if (!string.IsNullOrEmpty(LocalVersion) && !string.IsNullOrEmpty(Osversion))
                        {
                            // Text after the first space is the version; with no space IndexOf
                            // gives -1 and Substring(0) keeps the whole string. "Version 7.6.2"
                            // becomes "7.6.2".
                            int index = LocalVersion.IndexOf(' ');
                            LocalActualVersion = LocalVersion.Substring(index + 1);
                            // Returns 1 when the web version is newer, 0 when equal, -1 otherwise
                            // or on a parse error.
                            result = CompareVersionStrings(Osversion, LocalActualVersion);
                        }
                        Log.WriteErrorLog("Version Check Result: " + result.ToString() + " W: " + Osversion + " L: " + LocalActualVersion);
                    }
                    if (result == 1)
                    {
                        Log.WriteErrorLog("Start AutoUpdate");
                        // UpdateRun is marked before the download begins, so it is set even if the
                        // download later fails.
                        ini.Write("UpdateRun", "1", "General Settings");
                        // Reuses the setup download logic by calling the click handler directly;
                        // neither argument is used inside it.
                        button_Click(null, null);
                    }
                    else if (result == 0)
                    {
                        // Cleared before exit so the window is not shown for an up-to-date
                        // install.
                        App.bShowMainWindow = false;
                        Log.WriteErrorLog("Installed version upto date");
                        this.Close();
                        System.Environment.Exit(0);
                    }
                    else
                    {
                        // Any result other than 1 or 0, including a failed lookup or parse, is
                        // handled as a test build and exits.
                        Log.WriteErrorLog("You are using a Test build");
                        App.bShowMainWindow = false;
                        this.Close();
                        System.Environment.Exit(0);
                    }
                }
                else
                {
                    // Not an update launch: the window stays hidden and the 360 check decides
                    // between installing and exiting.
                    App.bShowMainWindow = false;
                    Log.WriteErrorLog("Downloader launched from service to check codec");
                    this.CallBriveDor360();
                }
            }
            catch(Exception strException)
            {
                // Any unexpected failure in the check ends the process instead of leaving a hidden
                // window open.
                Log.WriteErrorLog("E @ AutoUpdate trigger Check [" + strException.ToString() + "]");
                this.Close();
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Returns the minutes from sOldTime to sCurrentTime, positive when the old time is
        /// earlier. Both strings are first parsed with the exact invariant pattern; if that fails,
        /// the stored time is parsed with the current culture and compared against DateTime.Now; if
        /// both fail the result is 0. 10:00:00 and 10:15:00 on the same day give 15.
        /// </summary>
        private double GetTimeDifference(string sCurrentTime, string sOldTime)
        {
            double dblMinututeDifference = 0;
            try
            {
                DateTime dtCurrent = DateTime.ParseExact(sCurrentTime, "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                DateTime dtOld = DateTime.ParseExact(sOldTime, "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                Log.WriteErrorLog("Current : " + sCurrentTime + ", Last : " + sOldTime);
                // TotalMinutes keeps fractions, so 90 seconds gives 1.5.
                dblMinututeDifference = (dtCurrent - dtOld).TotalMinutes;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ GetTimeDifference : " + ex.ToString());
                try
                {
                    // Fallback for values stored in another format; it uses the machine's culture
                    // rules.
                    DateTime dtOld = Convert.ToDateTime(sOldTime);
                    dblMinututeDifference = (DateTime.Now - dtOld).TotalMinutes;
                }
                catch (Exception ex1)
                {
                    Log.WriteErrorLog("E @ GetTimeDifference 2 : " + ex1.ToString());
                }
            }
            // 0 on a double failure, which callers read as "not stale".
            return dblMinututeDifference;
        }

        /// <summary>
        /// Removes the auto-update watcher service. Only Running and Stopped lead to deletion;
        /// paused or pending states are just logged and left alone. A service that cannot be found
        /// throws when its status is read and is logged by the catch.
        /// </summary>
        private static void StopAndDeleteAutoUpdateWatcher()
        {
            try
            {
                ServiceController objServiceController = new ServiceController("WAutoUpdateWatcher");
                switch (objServiceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        // Stop returns without waiting for the stopped state; the fixed two-second
                        // sleep is the only wait before deletion.
                        objServiceController.Stop();
                        System.Threading.Thread.Sleep(2000);
                        // Queues sc delete and then removes the watcher executable and its folder.
                        DeleteAutoupdateServiceWatcher();
                        DeleteAutoupdateServiceExeAndDir();
                        break;
                    case ServiceControllerStatus.Stopped:
                        Log.WriteErrorLog("WAutoUpdateWatcher stopped state");
                        DeleteAutoupdateServiceWatcher();
                        DeleteAutoupdateServiceExeAndDir();
                        break;
                    case ServiceControllerStatus.Paused:
                        Log.WriteErrorLog("WAutoUpdateWatcher was Paused.");
                        break;
                    case ServiceControllerStatus.StopPending:
                        Log.WriteErrorLog("WAutoUpdateWatcher was StopPending.");
                        break;
                    case ServiceControllerStatus.StartPending:
                        Log.WriteErrorLog("WAutoUpdateWatcher was StartPending.");
                        break;
                    default:
                        Log.WriteErrorLog("WAutoUpdateWatcher was Status Changing.");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("WAutoUpdateWatcher was not found on computer [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Deletes the watcher executable and its folder under LocalApplicationData, picking the
        /// folder from RPCType. An unknown type leaves both paths empty, so File.Exists fails and
        /// nothing is deleted.
        /// </summary>
        private static void DeleteAutoupdateServiceExeAndDir()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string strProductType = ini.Read("RPCType", "General Settings");
            string ProgramDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string path = string.Empty;
            string DirectoryPath = string.Empty;

            if (strProductType == "hybrid")
            {
                path = ProgramDataFolder + "\\CalvaBex\\AutoUpdateWatcher.exe";
                DirectoryPath = ProgramDataFolder + "\\CalvaBex\\";
            }
            else if (strProductType == "host")
            {
                path = ProgramDataFolder + "\\CalvaBexHost\\AutoUpdateWatcher.exe";
                DirectoryPath = ProgramDataFolder + "\\CalvaBexHost\\";
            }
            else if (strProductType == "viewer")
            {
                path = ProgramDataFolder + "\\CalvaBexViewer\\AutoUpdateWatcher.exe";
                DirectoryPath = ProgramDataFolder + "\\CalvaBexViewer\\";
            }
            try
            {
                // The folder is only removed when the executable was found and deleted first.
                if (File.Exists(path))
                {
                    File.Delete(path);
                    if (Directory.Exists(DirectoryPath))
                    {
                        // Non-recursive delete: a folder that still holds other files throws, and
                        // the catch logs it.
                        Directory.Delete(DirectoryPath);
                    }
                    Log.WriteErrorLog("WAutoUpdateWatcher service stopped and deleted.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ while deleting exe and directory [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs sc delete for the watcher in a hidden cmd window without waiting, so the delete may
        /// finish after this method returns.
        /// </summary>
        private static void DeleteAutoupdateServiceWatcher()
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo("cmd.exe", "/c sc delete \"WAutoUpdateWatcher\"");
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.CreateNoWindow = true;
                Process process = new Process { StartInfo = processInfo };
                process.Start();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ DeleteAutoupdateServiceWatcher [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns true only if the EdgeUpdate Clients key exists under the WOW6432Node path and
        /// has a subkey whose name matches the GUID below; a missing key, a missing subkey or an
        /// exception all return false.
        /// </summary>
        private bool IsMicrosoftEdgeWebview2SetupInstalled()
        {
            bool bResult = false;
            try
            {
                String WebviewVersion = "{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
                String registry_key = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients";
                // OpenSubKey returns null when the key is missing, which leaves the result false.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key))
                {
                    if (key != null)
                    {
                        if (key.GetSubKeyNames().Contains(WebviewVersion))
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ IsMicrosoftEdgeWebview2SetupInstalled [" + ex.ToString() + "]");
            }
            return bResult;
        }

        /// <summary>
        /// Downloads the WebView setup into dataPath\WebView\ and installs it from the completion
        /// handler. If an old copy cannot be deleted, the new file gets a random four-character
        /// suffix so it does not collide with the locked file.
        /// </summary>
        public void DownloadAndInstallMicrosoftEdgeWebview2Setup()
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // This callback is set process-wide, so it applies to every later HTTPS request in
            // this process, not just this download.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            bool bCheckFile = false;
            try
            {
                if (!Directory.Exists(App.dataPath + @"\WebView\"))
                {
                    Directory.CreateDirectory(App.dataPath + @"\WebView\");
                }
                else
                {
                    if (File.Exists(App.dataPath + @"\WebView\MicrosoftEdgeWebview2Setup.exe"))
                    {
                        try
                        {
                            File.Delete(App.dataPath + @"\WebView\MicrosoftEdgeWebview2Setup.exe");
                        }
                        catch (Exception ex5)
                        {
                            // A failed delete marks the name as taken, which switches to the
                            // random-suffix name below.
                            bCheckFile = true;
                            Log.WriteErrorLog(" Exception While Deleteing existing MicrosoftEdgeWebview2Setup exe [" + ex5.ToString() + "]");
                        }
                    }
                }
                if(!bCheckFile)
                    WebViewExeName = "MicrosoftEdgeWebview2Setup.exe";
                else
                {
                    // Four characters from 36 symbols give about 1.7 million possible suffixes.
                    string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                    WebViewExeName = "MicrosoftEdgeWebview2Setup" + strRandExeName + ".exe";
                }
                System.Net.WebClient webClient = new System.Net.WebClient();
                Uri myUri = new Uri("https://download.downloads-cdn.example/downloads/MicrosoftEdgeWebview2Setup.exe");
                webClient.DownloadProgressChanged += WebClientWebViewDownloadProgressChanged;
                webClient.DownloadFileCompleted += WebClientWebView_DownloadFileCompleted;
                // Returns at once; the completion handler runs the install.
                webClient.DownloadFileAsync(myUri, App.dataPath + @"\WebView\" + WebViewExeName);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ downalod Webview2setup: " + ex.ToString());

            }
        }
        private void WebClientWebViewDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                string res = e.ProgressPercentage.ToString() + "%";
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ WebClientWebViewDownloadProgressChanged Webview2setup: [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// On error the global WebViewe2SetupInstalled event is still set, so a waiting process is
        /// released, and no install is attempted. On success the handlers are detached and the
        /// install begins.
        /// </summary>
        private void WebClientWebView_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteErrorLog("WebView2Setup Download Error " + e.Error.ToString());
                EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\WebViewe2SetupInstalled");
                objEvent.Set();
                return;
            }
            // Removing the handlers lets this WebClient hold no further references to the window.
            if (sender is System.Net.WebClient)
            {
                ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientWebViewDownloadProgressChanged);
                ((System.Net.WebClient)sender).DownloadFileCompleted -= WebClientWebView_DownloadFileCompleted;
            }
            InstallWebView2Setup();
        }

        /// <summary>
        /// Installs the downloaded WebView setup and confirms it through the registry. Each pass
        /// re-reads the data path, starts the installer if the file exists, waits five seconds and
        /// checks again; with four passes at most, it gives up after the fourth failed check. The
        /// window closes either way.
        /// </summary>
        private void InstallWebView2Setup()
        {
            try
            {
                int reTryCount = 0;
                while (true)
                {
                    Log.WriteErrorLog("start InstallWebView2Setup");
                    IniFile myIniFile = new IniFile("Path.INI");
                    // Re-read here because App.dataPath may have been changed by another step
                    // since the download began.
                    App.dataPath = myIniFile.Read("path", "Path");
                    Log.WriteErrorLog(App.dataPath + @"WebView\" + WebViewExeName);
                    if (File.Exists(App.dataPath + @"WebView\" + WebViewExeName))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + @"WebView\" + WebViewExeName,
                        };
                        string filePathFull = App.dataPath + @"WebView\" + WebViewExeName;
                        startInfo.Arguments = "/silent /install";
                        // Not awaited; the five-second sleep is the only time the installer gets
                        // before the registry check.
                        System.Diagnostics.Process.Start(startInfo);
                    }
                    else
                        Log.WriteErrorLog(" Download error in - InstallWebView2Setup");

                    System.Threading.Thread.Sleep(5000);
                    if (!IsMicrosoftEdgeWebview2SetupInstalled())
                    {
                        // reTryCount reaches 3 after three retries, so the installer is started at
                        // most four times.
                        if (reTryCount >= 3)
                        {
                            Log.WriteErrorLog("WebView2Setup Installation failed");
                            break;
                        }
                        else
                        {
                            reTryCount++;
                            // Extra two-second wait before the next attempt.
                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                    else
                        break;
                }
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - InstallWebView2Setup" + ex.ToString());
                Close();
            }
        }
        /// <summary>
        /// Kills the process with the given ID by scanning all processes; it stops at the first
        /// match. An exception, for example from a process that refuses access, ends the scan and
        /// is logged.
        /// </summary>
        public static void KillProcess(int pid)
        {
            try
            {
                foreach (Process process in Process.GetProcesses())
                {
                    if (process.Id == pid)
                    {
                        process.Kill();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("[Exception]" + DateTime.Now.ToString() + "[KillProcess - " + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts RPDUILaunch.exe from this program's folder with the argument "24" if the file
        /// exists, without waiting for it.
        /// </summary>
        public void ResetScheduler()
        {
            try
            {
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                string strType = myIniFile.Read("RPCType", "General Settings");
                Log.WriteErrorLog("launching RDP to Reset Scheduler + RPCType [" + strType + "]");
                string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\" + "RPDUILaunch.exe";
                Log.WriteErrorLog(strPath);
                if (File.Exists(strPath))
                    System.Diagnostics.Process.Start(new ProcessStartInfo(strPath, "24"));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception at ResetScheduler [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Decides, when flag7 for the current user is "1", whether the 360 agent needs installing:
        /// an InstallLocation under its uninstall registry key means it is installed, so both
        /// global events are signalled and the process exits; no location starts Download360. Any
        /// other flag7 value exits at once.
        /// </summary>
        private void CallBriveDor360()
        {
            IniFile myIniFile = new IniFile("RPCSettings.ini");
            string strRPCType = myIniFile.Read("RPCType", "General Settings");
            string strHostUser = myIniFile.Read("HostUser", "General Settings");
            string strUsername = string.Empty;
            if (strRPCType == "host")
            {
                strUsername = myIniFile.Read("Username", "RegSettings");
                if (string.IsNullOrEmpty(strUsername))
                {
                    if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                    {
                        strUsername = myIniFile.Read("Username", "RPCEnterprise");
                    }
                    else
                    {
                        strUsername = myIniFile.Read("Username", "DesktopIconClick");
                    }
                }
            }
            else
            {
                strUsername = myIniFile.Read("Username", "DesktopIconClick");
            }
            // flag7 holds the 360 state per user: "1" is requested or installed, "2" failed, "0"
            // removed, as written by the methods in this file.
            string strBackupVal = myIniFile.Read("flag7", strUsername);
            IniFile objIniFile = new IniFile("Path.INI");
            string dataPath = objIniFile.Read("path", "Path");
            string currentLocation = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1);
            try
            {
                if (strBackupVal == "1")
                {
                    try
                    {
                        string strregistryRegName = string.Empty;
                        string sUninstallString = string.Empty;
                        // On 64-bit Windows the key is read under WOW6432Node, where 32-bit
                        // installers register.
                        if (System.Environment.Is64BitOperatingSystem)
                            strregistryRegName = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\BriveDor_is1";
                        else
                            strregistryRegName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\BriveDor_is1";
                        using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strregistryRegName))
                        {
                            if (objRegKey != null)
                            {
                                object installLocation = objRegKey.GetValue("InstallLocation");
                                if (installLocation != null)
                                {
                                    sUninstallString = installLocation.ToString();
                                    Log.WriteErrorLog("BriveDor360 Uninstall Path [" + sUninstallString + "]");
                                }
                            }
                        }
                        // A non-empty install location is taken as proof of an existing install.
                        if (!string.IsNullOrEmpty(sUninstallString))
                        {
                            Log.WriteErrorLog("Skipping 360");
                            // Signals the install event first, then after three seconds the tray
                            // event, so listeners are released in that order.
                            EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            objEvent.Set();
                            System.Threading.Thread.Sleep(3000);
                            EventWaitHandle objTrayEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360Tray");
                            objTrayEvent.Set();
                            Close();
                            System.Environment.Exit(0);
                        }
                        else
                        {
                            Log.WriteErrorLog("Installing 360");
                            // Recorded before the download starts; the async download keeps the
                            // process alive after this method returns.
                            b360Installing = true;
                            Download360();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while checking are logged without exiting, so the window may stay
                        // open.
                        Log.WriteErrorLog("Ëxception @ While checking Brivedor360 Installation [" + ex.ToString() + "]");
                    }
                }
                else
                {                                   
                    Close();
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ëxception @ InstallBriveDor360 [" + ex.ToString() + "]");
                Close();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs msiexec removal for four fixed product codes in sequence; each call waits for its
        /// removal before the next begins.
        /// </summary>
        public void UninstallMSIWrapper()
        {
            ////uninstall all MSI wrapper independently
            try
            {
                UninstallRPCMSI("{90515785-8089-4070-975A-15F0252A9BB5}");
                UninstallRPCMSI("{99826982-7148-412E-8CFA-D5F14F1A26C4}");
                UninstallRPCMSI("{68155655-B909-4294-8A9B-D60E2CF5362F}");
                UninstallRPCMSI("{609B0019-4E60-4701-B998-BFA115415694}");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(System.DateTime.Now.ToString() + "Exception While uninstalling RPCMSI [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs msiexec /x with /quiet for the given product code and waits for it to exit. Returns
        /// true when starting and waiting complete, false after any exception; msiexec's own exit
        /// code is not checked.
        /// </summary>
        public static bool UninstallRPCMSI(string ProductID)
        {
            try
            {

                Process RC_MSI = new Process();
                RC_MSI.StartInfo.FileName = "msiexec.exe";
                string strProductID = ProductID;
                RC_MSI.StartInfo.Arguments = "/x " + strProductID + " /quiet";
                Log.WriteErrorLog(RC_MSI.StartInfo.Arguments);
                RC_MSI.Start();
                RC_MSI.WaitForInputIdle();
                RC_MSI.WaitForExit();
                RC_MSI.Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception while uninstalling msi setup " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs every codec viewer uninstaller found in its two possible folders, each with /S and
        /// without waiting. The stored CodecViewerVersion is cleared before each uninstaller
        /// starts, so the INI shows no version even if the uninstall then fails.
        /// </summary>
        private void UninstallCodecViewer()
        {
            try
            {
                Log.WriteErrorLog("CodecViewer uninstallation started");
                // One ProcessStartInfo is reused; the second launch overwrites the file name set
                // for the first.
                ProcessStartInfo startInfo = new ProcessStartInfo();
                string strRegistryPath = string.Empty;
                string sUninstallerFullPath = string.Empty;
                string sUninstallerHostPath = string.Empty;
                string ProgramFilesx86Path = string.Empty;
                ProgramFilesx86Path = ProgramFilesx86();
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                sUninstallerFullPath = ProgramFilesx86Path + @"\RemotePC\CalvaBexPerformance\uninst.exe";
                sUninstallerHostPath = ProgramFilesx86Path + @"\RemotePC Viewer\CalvaBexPerformance\uninst.exe";
                try
                {
                    if (File.Exists(sUninstallerFullPath))
                    {
                        Log.WriteErrorLog("CodecViewer UninstallerFullPath [" + sUninstallerFullPath + "]");
                        startInfo.FileName = sUninstallerFullPath;
                        startInfo.Arguments = " /S";
                        Log.WriteErrorLog("CodecViewer uninstalled");
                        myIniFile.Write("CodecViewerVersion", "", "Codec");
                        System.Diagnostics.Process.Start(startInfo);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Uninstall full codec [" + ex.ToString() + "]");
                }
                try
                {
                    if (File.Exists(sUninstallerHostPath))
                    {
                        Log.WriteErrorLog("CodecViewer UninstallerHostPath [" + sUninstallerHostPath + "]");
                        startInfo.FileName = sUninstallerHostPath;
                        startInfo.Arguments = " /S";
                        Log.WriteErrorLog("Codec uninstalled");
                        myIniFile.Write("CodecViewerVersion", "", "Codec");
                        System.Diagnostics.Process.Start(startInfo);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Uninstall host codec [" + ex.ToString() + "]");
                }
                Log.WriteErrorLog("CodecViewer uninstallation done");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ UninstallCodec [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs one codec uninstaller, chosen by install type: host installs use the Host folder,
        /// all others the main folder. The uninstaller starts with /S and is not awaited, and
        /// CodecVersion is cleared first.
        /// </summary>
        private void UninstallCodec()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
               
                string strRegistryPath = string.Empty;
                string sUninstallerPath = string.Empty;
                string sUninstallerHostPath = string.Empty;
                string ProgramFilesx86Path = string.Empty;

                ProgramFilesx86Path = ProgramFilesx86();
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                string strType = myIniFile.Read("RPCType", "General Settings");
                sUninstallerPath = ProgramFilesx86Path + @"\RemotePC\CalvaBexPerformance\uninst.exe";
                sUninstallerHostPath = ProgramFilesx86Path + @"\RemotePC Host\CalvaBexPerformance\uninst.exe";
                string LastSelectedPath = string.Empty;
                // Any type other than "host", including an empty value, uses the main product
                // path.
                if (strType == "host")
                    LastSelectedPath = sUninstallerHostPath;
                else
                    LastSelectedPath = sUninstallerPath;     

                try
                {
                    if (File.Exists(LastSelectedPath))
                    {
                        Log.WriteErrorLog("Codec UninstallerFullPath [" + LastSelectedPath + "]");
                        startInfo.FileName = LastSelectedPath;
                        startInfo.Arguments = " /S";
                        Log.WriteErrorLog("Codec uninstalled");
                        myIniFile.Write("CodecVersion", "", "Codec");
                        System.Diagnostics.Process.Start(startInfo);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Uninstall full codec [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ UninstallCodec [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Checks RPCService. If stopped, it is started only when the service is configured
        /// (ServiceType "2" or "3" and ServiceStarted "1"); other states are logged. Any exception,
        /// most often a service that does not exist, leads to creating it, waiting five seconds and
        /// starting it.
        /// </summary>
        public void CheckRPCServiceStatus()
        {
            try
            {
                ServiceController objServiceController = new ServiceController("RPCService");
                // Reading Status is what throws for a service that does not exist, which is why
                // creation lives in the catch.
                switch (objServiceController.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        Log.WriteErrorLog("Service Monitor launched");
                        Log.WriteErrorLog("RPCService was stopped, so starting.");
                        IniFile myIniFile = new IniFile("RPCSettings.ini");
                        if ((myIniFile.Read("ServiceType", "General Settings").Trim() == "2" || myIniFile.Read("ServiceType", "General Settings").Trim() == "3") && myIniFile.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            StartService();
                        }                        
                        break;
                    case ServiceControllerStatus.Paused:
                        Log.WriteErrorLog("RPCService was Paused.");
                        break;
                    case ServiceControllerStatus.StopPending:
                        Log.WriteErrorLog("RPCService was StopPending.");
                        break;
                    case ServiceControllerStatus.StartPending:
                        Log.WriteErrorLog("RPCService was StartPending.");
                        break;
                    case ServiceControllerStatus.Running:
                        // A running service needs no action and is not logged.
                        break;
                    default:
                        Log.WriteErrorLog("RPCService was Status Changing.");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("RPCService was not found on computer,So creating Service.");
                // Queues an elevated sc create that is not awaited; the five-second sleep is the
                // only gap before the start attempt.
                CreateRPCService();
                System.Threading.Thread.Sleep(5000);
                StartService();
            }
        }
        /// <summary>
        /// Registers RPCService with auto start, pointing at CalvaBexService.exe beside this
        /// executable, through ExecuteCommand; nothing happens when that file is missing.
        /// </summary>
        private void CreateRPCService()
        {
            string serviceDescription = string.Empty;
            string servicepath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "CalvaBexService.exe";
            if (File.Exists(servicepath))
            {
                Log.WriteErrorLog("sc create RPCService start=auto binpath=\"" + servicepath + "\"");
                string command = "sc create RPCService start=auto binpath=\"" + servicepath + "\"";
                ExecuteCommand(command);
            }
            else
            {
                Log.WriteErrorLog("Service exe not exists, so create service exists");
            }
        }
        /// <summary>
        /// Starts an elevated, hidden cmd.exe for the given command and records its process ID in
        /// ProcessIDList without waiting. Because the shell uses /K it stays open, so callers must
        /// kill the recorded IDs later. A refused elevation or any start failure is logged and
        /// nothing is recorded.
        /// </summary>
        private void ExecuteCommand(string sCommand)
        {
            try
            {
                string sArg = "/user:Administrator cmd /K " + sCommand;

                Process process = new Process();
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.FileName = "cmd.exe";
                // Verb "runas" asks Windows to run the shell elevated; it works because
                // Process.Start goes through the shell with default settings.
                processStartInfo.Verb = "runas";
                processStartInfo.Arguments = sArg;
                process.StartInfo = processStartInfo;
                process.Start();
                ProcessIDList.Add(process.Id);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("[Exception]" + DateTime.Now.ToString() + "[ExecuteCommand - " + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts RPCService and polls until it is running. Each pass tries Start, waits five
        /// seconds, checks the status and waits five more; with the counter capped at 120 there are
        /// at most 121 checks, about twenty minutes in all. A second failed Start inside the inner
        /// catch ends the loop through the outer catch.
        /// </summary>
        public static void StartService()
        {
            Log.WriteErrorLog("Service Configured State - Service going to restart");
            ServiceController objServiceController = new ServiceController("RPCService");
            try
            {
                int iTimeout = 0;
                while (true)
                {
                    try
                    {
                        // Start throws when the service is already running or starting, which
                        // leads to the ten-second wait and one more try.
                        objServiceController.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ starting service [" + ex.ToString() + "]");
                        System.Threading.Thread.Sleep(10000);
                        objServiceController.Start();
                    }
                    System.Threading.Thread.Sleep(5000);
                    if (objServiceController.Status == ServiceControllerStatus.Running)
                    {
                        Log.WriteErrorLog("Service Stared Successfully");
                        // Returns as soon as the service reports Running.
                        return;
                    }
                    else
                    {
                        if (iTimeout >= 120)
                            break;
                        Log.WriteErrorLog("retrying to start and count [" + iTimeout.ToString() + "]");
                    }
                    iTimeout = iTimeout + 1;

                    System.Threading.Thread.Sleep(5000);
                }
                Log.WriteErrorLog("RPCService start failed... to start");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception while restart [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Queues DownloadCodecViewer on the window's dispatcher, so it can be called from a worker
        /// thread such as the one CallCodecViewerAUDownload starts. If queuing throws, the process
        /// exits.
        /// </summary>
        private void CallCodecViewerDownload()
        {
            try
            {
                Log.WriteErrorLog("Inside CallCodecViewerDownload");

                this.Dispatcher.
                                    BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                          new System.Windows.Forms.MethodInvoker(delegate ()
                          {
                              this.DownloadCodecViewer();
                          }));
            }
            catch
            {
                System.Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Downloads the codec package into dataPath\Codec\ and installs it from the completion
        /// handler. Old setup files are deleted first; if either delete fails, a random
        /// four-character suffix gives a fresh name. File.Delete does not throw for a missing file,
        /// so only a locked or protected file triggers the suffix.
        /// </summary>
        private void DownloadCodecViewer()
        {
            try
            {
                bool bCheckFile = false;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
                IniFile myIniFile = new IniFile("Path.INI");
                // The data path comes from Path.INI and replaces any value App held before.
                App.dataPath = myIniFile.Read("path", "Path");
                if (Directory.Exists(App.dataPath))
                {
                    if (Directory.Exists(App.dataPath + @"\Codec"))
                    {
                        try
                        {
                            File.Delete(App.dataPath + @"\Codec\CalvaBexPerfViewer.exe");
                        }
                        catch (Exception ex5)
                        {
                            bCheckFile = true;
                            Log.WriteErrorLog(" Exception While Deleteing existing CalvaBexPerfViewer exe [" + ex5.ToString() + "]");
                        }
                        try
                        {
                            File.Delete(App.dataPath + @"\Codec\CalvaBexPerformance.exe");
                        }
                        catch (Exception ex5)
                        {
                            bCheckFile = true;
                            Log.WriteErrorLog(" Exception While Deleteing existing CalvaBexPerformance exe [" + ex5.ToString() + "]");
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(App.dataPath + @"\Codec");
                    }

                }
                else
                {
                    // CreateDirectory also creates the missing data folder itself on the way to
                    // the Codec folder.
                    Directory.CreateDirectory(App.dataPath + @"\Codec");
                }
                if (!bCheckFile)
                {
                    exeName = "CalvaBexPerformance.exe";
                }
                else
                {
                    string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                    exeName = "CalvaBexPerformance" + strRandExeName + ".exe";
                }
                System.Net.WebClient webClient = new System.Net.WebClient();
                Uri myUri = new Uri("https://static.downloads-cdn.example/downloads/perf/CalvaBexPerformance.exe");
                webClient.DownloadProgressChanged += WebClientCodecViewerDownloadProgressChanged;
                webClient.DownloadFileCompleted += CodeViewerc_DownloadFileCompleted;
                // Returns at once; CodeViewerc_DownloadFileCompleted continues from here.
                webClient.DownloadFileAsync(myUri, App.dataPath + @"\Codec\" + exeName);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ DownloadCodecViewer " + ex.ToString());
            }
        }
        /// <summary>
        /// On error the application shuts down on its dispatcher thread and nothing is installed.
        /// On success the handlers are detached and the install runs.
        /// </summary>
        private void CodeViewerc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteErrorLog("CodecViewer Download Error " + e.Error.ToString());
                // Marshals to the dispatcher with a null-safe call, so it does nothing when there
                // is no running Application.
                System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    this.Close();
                }));
                return;
            }
            if (sender is System.Net.WebClient)
            {
                ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientCodecViewerDownloadProgressChanged);
                ((System.Net.WebClient)sender).DownloadFileCompleted -= CodeViewerc_DownloadFileCompleted;
            }
            Log.WriteErrorLog("CodecViewer Download completed, going to install");
            InstallCodecViewerBuild();
        }
        /// <summary>
        /// Runs the downloaded setup silently with /ViewerOnly and a target folder under Program
        /// Files (x86), the Viewer folder for viewer installs and the main folder otherwise, then
        /// records the installed version and exits. The setup is not awaited, so the INI is updated
        /// as soon as the process starts.
        /// </summary>
        private void InstallCodecViewerBuild()
        {
            try
            {
                IniFile myIniFile = new IniFile("Path.INI");
                App.dataPath = myIniFile.Read("path", "Path");
                IniFile RPCINI = new IniFile("RPCSettings.ini");
                string strType = RPCINI.Read("RPCType", "General Settings");
                string programPath = string.Empty;
                string programPathx86 = string.Empty;
                programPathx86 = ProgramFilesx86();
                if (strType == "viewer")
                    programPath = programPathx86 + @"\RemotePC Viewer\CalvaBexPerformance";
                else
                    programPath = programPathx86 + @"\RemotePC\CalvaBexPerformance";

                if (File.Exists(App.dataPath + @"\Codec\" + exeName))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = App.dataPath + @"\Codec\" + exeName;
                    startInfo.Arguments = " /S /ViewerOnly /D=" + programPath;
                    Process.Start(startInfo);
                    Log.WriteErrorLog(" CodecViewer setup arguments [" + startInfo.Arguments.ToString() + "]");
                    // App.CodecViewerWebversion is set by CallCodecViewerAUDownload from the web
                    // version; on the direct download path it holds whatever value App already
                    // had.
                    RPCINI.Write("CodecViewerVersion", App.CodecViewerWebversion, "Codec");
                    RPCINI.Write("codecViewer_installed", "1",  "Codec");
                    Log.WriteErrorLog(" CodecViewer setup installed successfully ");
                    this.Close();
                    System.Environment.Exit(0);
                }
                else
                {
                    Log.WriteErrorLog(" Codec setup not available, not able to install ");
                    this.Close();
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception @ InstallcodeBuild [" + ex.ToString() + "]");
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Starts the codec download on an STA worker thread only when no RPCPerformanceService
        /// process is running; otherwise it exits, treating the codec as already present.
        /// </summary>
        private void CallCodecDownloadFromService()
        {
            Log.WriteErrorLog("Inside CallCodecDownloadFromService");
            bool isRunning = false;
            if (System.Diagnostics.Process.GetProcessesByName("RPCPerformanceService").Length == 0)
            {
                isRunning = false;
                Log.WriteErrorLog("Codec build not present, so installing");
            }
            else
            {
                isRunning = true;
                Log.WriteErrorLog("Codec build is present, so avoiding installing");
            }
            if (!isRunning)
            {
                Thread DownloadCodec;
                // RPCCodecDownload only queues DownloadCodec onto the dispatcher, so the download
                // itself runs on the UI thread.
                DownloadCodec = new Thread(new ThreadStart(this.RPCCodecDownload));
                DownloadCodec.SetApartmentState(ApartmentState.STA);
                DownloadCodec.Start();
            }
            else
            {
                Log.WriteErrorLog("Codec build already Installed");
                this.Close();
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Compares the web codec viewer version with the stored one and downloads when the web
        /// version is newer or nothing is stored. Equal versions exit as up to date; a failed
        /// lookup with a stored version leaves the result at -1 and exits as a test build.
        /// </summary>
        private void CallCodecViewerAUDownload()
        {
            IniFile RPCINI = new IniFile("RPCSettings.ini");
            string RPCActivatePath = string.Empty;
            RPCActivatePath = "https://version.update-service.example/rpcnew/api/v1/getOSVersion/win-codec-new";
            string Osversion = GetRPCVersion(RPCActivatePath);
            string LocalVersion = RPCINI.Read("CodecViewerVersion", "Codec");
            Log.WriteErrorLog("Web codecViewer version: " + Osversion + ", Local codecViewer version: " + LocalVersion);
            int result = -1;
            string LocalActualVersion = string.Empty;
            if (!string.IsNullOrEmpty(LocalVersion) && !string.IsNullOrEmpty(Osversion))
            {
                // Same "prefix version" format as the product version: the text after the first
                // space is compared.
                int index = LocalVersion.IndexOf(' ');
                LocalActualVersion = LocalVersion.Substring(index + 1);
                result = CompareVersionStrings(Osversion, LocalActualVersion);
            }
            // An empty stored version installs even though the comparison was skipped.
            if (result == 1 || string.IsNullOrEmpty(LocalVersion))
            {
                // Stored for InstallCodecViewerBuild, which writes it to the INI after launching
                // the setup.
                App.CodecViewerWebversion = Osversion;
                Thread UpdateCodecThread;
                UpdateCodecThread = new Thread(new ThreadStart(this.CallCodecViewerDownload));
                UpdateCodecThread.SetApartmentState(ApartmentState.STA);
                UpdateCodecThread.Start();
            }
            else if (result == 0)
            {
                Log.WriteErrorLog("Installed codecViewer version upto date");
                this.Close();
                System.Environment.Exit(0);
            }
            else
            {
                Log.WriteErrorLog("Installed codecViewer test build");
                this.Close();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Starts RPCCodecDownload on an STA worker thread, which hands the download to the
        /// dispatcher.
        /// </summary>
        private void CallCodecDownload()
        {
            Thread DownloadCodec;
            DownloadCodec = new Thread(new ThreadStart(this.RPCCodecDownload));
            DownloadCodec.SetApartmentState(ApartmentState.STA);
            DownloadCodec.Start();
        }
        /// <summary>
        /// Queues DownloadCodec at normal priority and returns at once.
        /// </summary>
        private void RPCCodecDownload()
        {
            this.Dispatcher.
                                       BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
             new System.Windows.Forms.MethodInvoker(delegate ()
                 {
                     this.DownloadCodec();
                 }));
        }
        /// <summary>
        /// Runs on a worker thread and queues the 360 UI setup and Download360 onto the dispatcher.
        /// BeginInvoke returns at once, so the "after" log line does not mean the download
        /// finished, and exceptions inside the queued work are not caught here. The catch only
        /// covers queuing and uses the RegSettings user name rather than the full lookup.
        /// </summary>
        private void BriveDor360Install()
        {
            try
            {
                Log.WriteErrorLog("Before Download360 call");
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Action(delegate ()
                    {
                        // Hides the window and narrows it to 250 pixels; Window_Loaded positions
                        // it using a fixed 260 offset in this mode.
                        Visibility = Visibility.Hidden;
                        Information.Margin = new Thickness(50, 20, 0, 0);
                        // Forces the panel and label to redraw immediately, before the download
                        // starts.
                        Refresh(ProgressPanel);
                        Refresh(Information);
                        this.Width = 250;
                        Download360();
                    }));
                Log.WriteErrorLog("After Download360 call");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ BriveDor360Install [" + ex.ToString() + "]");
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                string strUsername = myIniFile.Read("Username", "RegSettings");
                myIniFile.Write("flag7", "2", strUsername);
                Log.WriteErrorLog("BriveDor360 Setup installation not succeded");
                EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                objEvent.Set();
                Log.WriteErrorLog("Cloudbackupjson null, so closing exe");
                System.Threading.Thread.Sleep(2000);

                this.Close();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Uninstall path started from the product uninstaller. It runs the uninstall command
        /// stored in the registry with silent switches, sets flag7 to "0", signals the global event
        /// and exits. If anything in that block throws, it falls back to the newest numbered
        /// uninstaller it finds in a fixed folder and does the same.
        /// </summary>
        private void Uninstall360FromUninst()
        {
            IniFile myIniFile = new IniFile("RPCSettings.ini");
            string strRPCType = myIniFile.Read("RPCType", "General Settings");
            string strHostUser = myIniFile.Read("HostUser", "General Settings");
            string strUsername = string.Empty;
            if (strRPCType == "host")
            {
                strUsername = myIniFile.Read("Username", "RegSettings");
                if (string.IsNullOrEmpty(strUsername))
                {
                    if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                    {
                        strUsername = myIniFile.Read("Username", "RPCEnterprise");
                    }
                    else
                    {
                        strUsername = myIniFile.Read("Username", "DesktopIconClick");
                    }
                }
            }
            else
            {
                strUsername = myIniFile.Read("Username", "DesktopIconClick");
            }
            // strUsername is never null here because the INI reads return strings.
            Log.WriteErrorLog("Username [" + strUsername.ToString() + "] ProductType [" + strRPCType + "]");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            string ProgramFilesx86Path = string.Empty;
            ProgramFilesx86Path = ProgramFilesx86();
            string sUninstallString = string.Empty;
            try
            {
                string strregistryRegName = string.Empty;
                // 64-bit systems keep this key under WOW6432Node.
                if (System.Environment.Is64BitOperatingSystem)
                    strregistryRegName = @"SOFTWARE\WOW6432Node\IDRIVEW\";
                else
                    strregistryRegName = @"SOFTWARE\IDRIVEW\";
                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strregistryRegName))
                {
                    if (objRegKey != null)
                    {
                        object uninstallString = objRegKey.GetValue("UninstallString");
                        if (uninstallString != null)
                        {
                            sUninstallString = uninstallString.ToString();
                            startInfo.FileName = sUninstallString;
                            startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                            // The uninstaller is not awaited; the flag and event are updated as
                            // soon as it starts.
                            System.Diagnostics.Process.Start(startInfo);
                            myIniFile.Write("flag7", "0", strUsername);
                            Log.WriteErrorLog("Updated flag7 value 0 in ini");
                            EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            objEvent.Set();
                            // Close is queued, but Environment.Exit right after ends the process
                            // whether or not the queued call has run.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                Close();
                            }));
                            System.Environment.Exit(0);
                        }
                        else
                        {
                            // A key without an UninstallString means nothing to remove; the flag
                            // is still cleared and listeners released.
                            myIniFile.Write("flag7", "0", strUsername);
                            Log.WriteErrorLog("Updated flag7 value 0 in ini");
                            EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            objEvent.Set();
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                Close();
                                Application.Current.Shutdown();
                            }));
                            System.Environment.Exit(0);
                        }
                    }
                    else
                    {
                        // No registry key at all is treated the same way as no uninstall string.
                        myIniFile.Write("flag7", "0", strUsername);
                        Log.WriteErrorLog("Updated flag7 value 0 in ini");
                        EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                        objEvent.Set();
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            Close();
                            Application.Current.Shutdown();
                        }));
                        System.Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Open registry key [" + ex.ToString() + "]");
                string unins000 = ProgramFilesx86Path + @"\IDriveWindows\Uninstall\unins000.exe";
                string unins001 = ProgramFilesx86Path + @"\IDriveWindows\Uninstall\unins001.exe";
                string unins002 = ProgramFilesx86Path + @"\IDriveWindows\Uninstall\unins002.exe";
                // Checks unins002, then unins001, and uses unins000 without an existence check; if
                // that file is missing, Process.Start throws out of this catch.
                if (File.Exists(unins002))
                {
                    startInfo.FileName = unins002;
                    startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                    Log.WriteErrorLog("BriveDor360 uninstalled 2");
                }
                else if (File.Exists(unins001))
                {
                    startInfo.FileName = unins001;
                    startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                    Log.WriteErrorLog("BriveDor360 uninstalled 1");
                }
                else
                {
                    startInfo.FileName = unins000;
                    startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                    Log.WriteErrorLog("BriveDor360 uninstalled ");
                }
                System.Diagnostics.Process.Start(startInfo);
                // The flag is cleared even though the uninstaller's result is not known.
                myIniFile.Write("flag7", "0", strUsername);
                Log.WriteErrorLog("Updated flag7 value 0 in ini");
                EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                objEvent.Set();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    Close();
                    Application.Current.Shutdown();
                }));
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Removes the 360 agent from a worker thread. It reads the uninstall command from the
        /// registry; a key without that value exits at once after clearing flag7, while a missing
        /// key goes on with an empty command. With a command, the uninstaller runs silently; in
        /// every case flag7 becomes "0", the global event is set, and the process exits after a
        /// short wait. An exception while starting falls back to the numbered uninstallers.
        /// </summary>
        private void Uninstall360()
        {
            string strregistryRegName = string.Empty;
            string sUninstallString = string.Empty;
            IniFile myIniFile = new IniFile("RPCSettings.ini");
            string strRPCType = myIniFile.Read("RPCType", "General Settings");
            string strHostUser = myIniFile.Read("HostUser", "General Settings");
            string strUsername = string.Empty;
            if (strRPCType == "host")
            {
                strUsername = myIniFile.Read("Username", "RegSettings");
                if (string.IsNullOrEmpty(strUsername))
                {
                    if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                    {
                        strUsername = myIniFile.Read("Username", "RPCEnterprise");
                    }
                    else
                    {
                        strUsername = myIniFile.Read("Username", "DesktopIconClick");
                    }
                }
            }
            else
            {
                strUsername = myIniFile.Read("Username", "DesktopIconClick");
            }
            try
            {
                if (System.Environment.Is64BitOperatingSystem)
                    strregistryRegName = @"SOFTWARE\WOW6432Node\IDRIVEW\";
                else
                    strregistryRegName = @"SOFTWARE\IDRIVEW\";
                // A missing key leaves sUninstallString empty, which takes the no-uninstaller
                // branch further down.
                using (Microsoft.Win32.RegistryKey objRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strregistryRegName))
                {
                    if (objRegKey != null)
                    {
                        object uninstallString = objRegKey.GetValue("UninstallString");
                        if (uninstallString != null)
                        {
                            sUninstallString = uninstallString.ToString();
                            Log.WriteErrorLog("BriveDor360 Uninstall Path [" + sUninstallString + "]");
                        }
                        else
                        {
                            myIniFile.Write("flag7", "0", strUsername);
                            Log.WriteErrorLog("Updated flag7 value 0 in ini");
                            EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            objEvent.Set();
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                Close();
                                Application.Current.Shutdown();
                            }));
                            // Ends the process here, so the log line after it is not reached.
                            System.Environment.Exit(0);
                            Log.WriteErrorLog("BriveDor360 not installed");
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Log.WriteErrorLog("Exception @ reading 360uninstall path from registry [" + ex.ToString() + "]");
            }
            Log.WriteErrorLog("Username [" + strUsername.ToString() + "] ProductType [" + strRPCType + "]");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            string ProgramFilesx86Path = string.Empty;
            ProgramFilesx86Path = ProgramFilesx86();
            try
            {
                try
                {
                    // Queued to the UI thread because this method runs on a worker thread and may
                    // not touch window properties directly.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     new System.Action(delegate ()
                     {
                         Visibility = Visibility.Visible;
                         try
                         {
                             // Applies to the UI thread that runs this delegate, not the worker
                             // thread.
                             Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
                         }
                         catch (Exception ex)
                         {
                             Log.WriteErrorLog("Exception @ while showing information text [" + ex.ToString() + "]");
                         }
                         // The window ends up hidden; the refresh calls make the change show at
                         // once.
                         Visibility = Visibility.Hidden;
                         Refresh(ProgressPanel);
                         Refresh(Information);
                         Refresh(this);
                     }));
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ showing uninstall UI [" + ex.ToString() + "]");
                }
                Log.WriteErrorLog("Downloder launched for BriveDor360 uninstall");
                try
                {
                    if (!string.IsNullOrEmpty(sUninstallString))
                    {
                        myIniFile.Write("flag7", "0", strUsername);
                        startInfo.FileName = sUninstallString;
                        startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        System.Diagnostics.Process.Start(startInfo);
                        Log.WriteErrorLog("Updated flag7 value 0 in ini");
                        EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                        objEvent.Set();
                        // The worker thread sleeps five seconds so listeners can react before the
                        // process exits.
                        System.Threading.Thread.Sleep(5000);
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            Close();
                        }));
                        System.Environment.Exit(0);
                    }
                    else
                    {
                        myIniFile.Write("flag7", "0", strUsername);
                        Log.WriteErrorLog("Updated flag7 value 0 in ini");
                        EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                        objEvent.Set();
                        System.Threading.Thread.Sleep(5000);
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            Close();
                            Application.Current.Shutdown();
                        }));
                        System.Environment.Exit(0);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Open registry key [" + ex.ToString() + "]");
                    string unins000 = ProgramFilesx86Path + @"\IDriveWindows\Uninstall\unins000.exe";
                    string unins001 = ProgramFilesx86Path + @"\IDriveWindows\Uninstall\unins001.exe";
                    string unins002 = ProgramFilesx86Path + @"\IDriveWindows\Uninstall\unins002.exe";
                    // Same unins002, unins001, unins000 order as Uninstall360FromUninst, with
                    // unins000 used unchecked.
                    if (File.Exists(unins002))
                    {
                        startInfo.FileName = unins002;
                        startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        Log.WriteErrorLog("BriveDor360 uninstalled 2");
                    }
                    else if (File.Exists(unins001))
                    {
                        startInfo.FileName = unins001;
                        startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        Log.WriteErrorLog("BriveDor360 uninstalled 1");
                    }
                    else
                    {
                        startInfo.FileName = unins000;
                        startInfo.Arguments = " /SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        Log.WriteErrorLog("BriveDor360 uninstalled ");
                    }
                    System.Diagnostics.Process.Start(startInfo);
                    myIniFile.Write("flag7", "0", strUsername);
                    Log.WriteErrorLog("Updated flag7 value 0 in ini");
                    EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                    objEvent.Set();
                    // Waits ten seconds on this path before closing and exiting.
                    System.Threading.Thread.Sleep(10000);
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        Close();
                        Application.Current.Shutdown();
                    }));
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                System.Environment.Exit(0);
                Log.WriteErrorLog("Exception while getting ProgramFilesx86 [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Kills the first CalvaBexService process found; the service is expected to be started
        /// again by a later check. When the service is configured and a session is active, the
        /// process exits instead and nothing is killed.
        /// </summary>
        public static void RestartService()
        {
            try
            {
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                if ((myIniFile.Read("ServiceType", "General Settings").Trim() == "2" || myIniFile.Read("ServiceType", "General Settings").Trim() == "3") && myIniFile.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    if (myIniFile.Read("InSession", "General Settings") == "1" || myIniFile.Read("InstantInSession", "General Settings") == "1")
                    {
                        Log.WriteErrorLog("System Configured and it's in session, Skiping Service restart");
                        // Exits the whole process, so the health check's remaining steps do not
                        // run during a session.
                        System.Environment.Exit(0);
                        System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        try
                        {
                            Process[] tmpProcess = Process.GetProcessesByName("CalvaBexService");
                            // The break after the first kill means only one matching process is
                            // ended even if several exist.
                            for (int i = 0; i < tmpProcess.Length; i++)
                            {
                                tmpProcess[i].Kill();
                                Log.WriteErrorLog("Process Killed");
                                break;
                            }
                        }
                        catch (Exception strException)
                        {
                            Log.WriteErrorLog("Exception @ Restarting Service [" + strException.ToString() + "]");
                        }
                    }
                }
                else
                {
                    try
                    {
                        Process[] tmpProcess = Process.GetProcessesByName("CalvaBexService");
                        for (int i = 0; i < tmpProcess.Length; i++)
                        {
                            tmpProcess[i].Kill();
                            Log.WriteErrorLog("Process Killed - else");
                            break;
                        }
                    }
                    catch (Exception strException)
                    {
                        Log.WriteErrorLog("Exception @ Restarting Service [" + strException.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception while restarting service [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Stops the named service if it is not already stopped, waits up to 60 seconds for that,
        /// then starts it and waits up to 60 seconds for Running. A timeout throws from
        /// WaitForStatus and is logged; failures before the inner try are swallowed silently.
        /// </summary>
        public static void RestartViewerService(String ViewerServicename)
        {
            try
            {
                using (ServiceController svis = new ServiceController(ViewerServicename))
                {
                    try
                    {
                        //stop
                        if (svis.Status != ServiceControllerStatus.Stopped)
                        {
                            svis.Stop();

                            //wait untill it is really stopped
                            svis.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(60000));
                        }

                        //start service
                        svis.Start();

                        //wait untill it is really running
                        svis.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(60000));
                    }
                    catch (Exception strException)
                    {
                        Log.WriteErrorLog("Exception @ RVS [" + strException.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Compares dotted version strings field by field as integers: the first difference
        /// decides, 1 for a newer web version and -1 for a newer local one. If all shared fields
        /// match and the lengths are equal, the result is 0. If the lengths differ, only the next
        /// field of the longer one is checked. A non-numeric field throws and gives -1.
        /// </summary>
        private int CompareVersionStrings(string webVersion, string LocalVersion)
        {
            int result = -1;
            try
            {
                string[] webVersionFields = webVersion.Split('.');
                string[] LocalVersionFields = LocalVersion.Split('.');
                // Split always returns at least one element, so length is at least 1; an empty
                // input gives one empty field, which then fails to parse.
                int length = webVersionFields.Length;
                if (LocalVersionFields.Length < length)
                    length = LocalVersionFields.Length;
                if (length > 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        int webVersionField = Convert.ToInt32(webVersionFields[i]);
                        int LocalVersionField = Convert.ToInt32(LocalVersionFields[i]);
                        // "7.6.3" against "7.6.2" returns 1 at the third field; "7.5.9" against
                        // "7.6.0" returns -1 at the second.
                        if (webVersionField > LocalVersionField)
                            return 1;
                        if (webVersionField < LocalVersionField)
                            return -1;

                    }
                    // "7.6.1" against "7.6" returns 1; "7.6" against "7.6.1" returns -1. "7.6"
                    // against "7.6.0" finds a zero and falls through to -1, not 0.
                    if (webVersionFields.Length != LocalVersionFields.Length)
                    {
                        if (webVersionFields.Length > LocalVersionFields.Length)
                        {
                            if (Convert.ToInt32(webVersionFields[length]) > 0)
                                return 1;
                        }
                        else if (webVersionFields.Length < LocalVersionFields.Length)
                        {
                            if (Convert.ToInt32(LocalVersionFields[length]) > 0)
                                return -1;
                        }
                    }
                    else
                        return 0;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CompareversionStrings [" + ex.ToString() + "]");
            }
            // -1 here also covers parse failures, which the callers treat as a test build.
            return result;
        }

        /// <summary>
        /// Compares two versions with System.Version and maps the result to 1, -1 or 0. Version
        /// parsing needs two to four numeric parts and throws otherwise, and missing parts sort
        /// lower, so "1.0" counts as older than "1.0.0".
        /// </summary>
        public int VersionCheck(string stWebVersion, string LocalVersion)
        {
            Version webVersion = new Version(stWebVersion);
            Version AVVersion = new Version(LocalVersion);

            int result = webVersion.CompareTo(AVVersion);
            if (result > 0)
            {
                Console.WriteLine("Webversion is greater");
                return 1;
            }
            else if (result < 0)
            {
                Console.WriteLine("Localversion is greater");
                return -1;
            }
            else
            {
                Console.WriteLine("Both versions are equal");
                return 0;
            }
        }

        /// <summary>
        /// Returns this assembly's version as four dotted parts, or an empty string if reading it
        /// fails.
        /// </summary>
        public string AssemblyVersion()
        {
            string reVersion = string.Empty;

            try
            {
                reVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in - AssemblyVersion --- " + ex.ToString());
            }

            return reVersion;
        }
        /// <summary>
        /// Builds a string of the given length from lowercase letters and digits using the shared
        /// random generator; length 0 gives an empty string.
        /// </summary>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Range(0, length)
                .Select(x => "abcdefghijklmnopqrstuvwxyz0123456789"[random.Next(0, "abcdefghijklmnopqrstuvwxyz0123456789".Length)])
                .ToArray());
        }
        /// <summary>
        /// Puts the PDF dll into the product folder under Program Files (x86). If the ProgramData
        /// copy exists and is exactly 16252928 bytes, it is copied straight over and the process
        /// exits. A copy of any other size, or a failed copy, leads to a fresh download into a
        /// random temp folder. If no copy exists, the file is downloaded directly to the
        /// ProgramData path.
        /// </summary>
        private void DownloadPdfdll()
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);                
                string ProgramDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                string CalvaBexType = myIniFile.Read("RPCType", "General Settings");
                string strHostUser = myIniFile.Read("HostUser", "General Settings");
                if (CalvaBexType == "host")
                {
                    // Source and destination folders follow RPCType; an unknown type leaves both
                    // paths empty.
                    dllPath = ProgramDataFolder + "\\CalvaBex Host\\Spire.Pdf.dll";
                    dllDestPath = ProgramFilesx86() + "\\CalvaBex Host\\Spire.Pdf.dll";
                }
                else if (CalvaBexType == "hybrid")
                {
                    dllPath = ProgramDataFolder + "\\CalvaBex\\Spire.Pdf.dll";
                    dllDestPath = ProgramFilesx86() + "\\CalvaBex\\Spire.Pdf.dll";
                }
                else if (CalvaBexType == "viewer")
                {
                    dllPath = ProgramDataFolder + "\\CalvaBex Viewer\\Spire.Pdf.dll";
                    dllDestPath = ProgramFilesx86() + "\\CalvaBex Viewer\\Spire.Pdf.dll";
                }
                if (File.Exists(dllPath))
                {
                    try
                    {
                        FileInfo FileDataSize = new FileInfo(dllPath);
                        long length = FileDataSize.Length;
                        Log.WriteErrorLog("Dll File size [" + length.ToString() + "]");
                        // Only this exact byte size is trusted for a direct copy; any other size
                        // is downloaded again.
                        if (length == 16252928)
                        {
                            Log.WriteErrorLog("dll dest Path [" + dllDestPath + "]");
                            Log.WriteErrorLog("dll source Path [" + dllPath + "]");
                            // Overwrites the destination; a locked destination throws and the
                            // catch below switches to a fresh download.
                            File.Copy(dllPath, dllDestPath,true);
                            Thread.Sleep(2000);
                            System.Environment.Exit(0);
                        }
                        else
                        {
                            Log.WriteErrorLog("Before calling DownloaddllinTempPath");
                            DownloaddllinTempPath(ProgramDataFolder, CalvaBexType);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("E @ while coping dll [" + ex.ToString() + "]");
                        DownloaddllinTempPath(ProgramDataFolder, CalvaBexType);
                    }
                    // Returns after the direct copy or after starting a download; the download
                    // chain does its own exit.
                    return;
                }
                else
                    CallWebclientForDownloadPdfdll();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("DownloadPdfdll [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Creates a five-character random folder under the product's ProgramData folder, removes
        /// any stale dll there, points dllPath at it and starts the download. The random name keeps
        /// the new file away from the existing copy that failed the size or copy check.
        /// </summary>
        private void DownloaddllinTempPath(string ProgramDataFolder, string CalvaBexType)
        {
            string RandomFolderName = RPCDownloader.MainWindow.RandomString(5);
            string TempDllpath = string.Empty;
            if (CalvaBexType == "host")
            {
                TempDllpath = ProgramDataFolder + "\\CalvaBex Host\\" + RandomFolderName+"\\";
            }
            else if (CalvaBexType == "hybrid")
            {
                TempDllpath = ProgramDataFolder + "\\CalvaBex\\" + RandomFolderName + "\\";
            }
            else if (CalvaBexType == "viewer")
            {
                TempDllpath = ProgramDataFolder + "\\CalvaBex Viewer\\" + RandomFolderName + "\\";
            }
            Log.WriteErrorLog("TempDllpath [" + TempDllpath + "]");
            if (!Directory.Exists(TempDllpath))
                Directory.CreateDirectory(TempDllpath);
            else
            {
                Log.WriteErrorLog("TempDllpath directory existed [" + TempDllpath + "]");
                try
                {
                    if (File.Exists(TempDllpath + "Spire.Pdf.dll"))
                        File.Delete(TempDllpath + "Spire.Pdf.dll");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @  ["+ ex.ToString()+"]");
                }
            }
            // The folder already ends with a separator, so this path has a doubled one, which
            // Windows accepts.
            dllPath = TempDllpath+ "\\Spire.Pdf.dll";
            CallWebclientForDownloadPdfdll();
        }

        /// <summary>
        /// Downloads the dll from a fixed URL to whatever dllPath currently holds; the completion
        /// handler copies it into place.
        /// </summary>
        private void CallWebclientForDownloadPdfdll()
        {
            WebClient webClient = new WebClient();
            Uri myUri = new Uri("https://static.downloads-cdn.example/downloads/Spire.Pdf.dll");
            webClient.DownloadProgressChanged += WebClientdllDownloadProgressChanged;
            webClient.DownloadFileCompleted += Dll_DownloadFileCompleted;
            webClient.DownloadFileAsync(myUri, dllPath);
        }

        private void WebClientdllDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                Progress.Text = RPCDownloader.Properties.strings.String_Downloading + e.ProgressPercentage.ToString() + "%"; Cancel.Visibility = Visibility.Visible;
                if (e.ProgressPercentage == 100)
                    Log.WriteErrorLog("Dll Download Progress [" + Progress.Text.ToString() + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Dll Download Progress [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// On error the application shuts down on the dispatcher. On success the handlers are
        /// detached and the copy runs.
        /// </summary>
        private void Dll_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Log.WriteErrorLog("Dll Download Error " + e.Error.ToString());
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                    }));
                    return;
                }
                if (sender is System.Net.WebClient)
                {
                    ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientdllDownloadProgressChanged);
                    ((System.Net.WebClient)sender).DownloadFileCompleted -= Dll_DownloadFileCompleted;
                }
                CopyDllToAppPath();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ Dll_DownloadFileCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Copies the downloaded dll from dllPath into the product folder in Program Files (x86),
        /// overwriting any older file, waits two seconds and exits. An unknown type copies nothing
        /// but still exits; a failed copy is logged and the process keeps running.
        /// </summary>
        private void CopyDllToAppPath()
        {
            try
            {
                string ProgramDataFolder = string.Empty;
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                string CalvaBexType = myIniFile.Read("RPCType", "General Settings");
                string strHostUser = myIniFile.Read("HostUser", "General Settings");
                ProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dllDestPath = string.Empty;
                string strUsername = string.Empty;
                string ProgramFilesx86Path = string.Empty;
                ProgramFilesx86Path = ProgramFilesx86();
                // Logged so the chosen folders can be checked when a copy fails.
                Log.WriteErrorLog("CalvaBexType [" + CalvaBexType + "] programFiles [" + ProgramFilesx86Path + "] ProgramDataFolder [" + ProgramDataFolder + "]");
                if (CalvaBexType == "host")
                {
                    dllDestPath = ProgramFilesx86Path + "\\CalvaBex Host\\Spire.Pdf.dll";
                    Log.WriteErrorLog("[" + dllDestPath + "][" + dllPath + "]");
                    File.Copy(dllPath, dllDestPath, true);

                }
                else if (CalvaBexType == "hybrid")
                {
                    dllDestPath = ProgramFilesx86Path + "\\CalvaBex\\Spire.Pdf.dll";
                    string dllPath1 = ProgramDataFolder + "\\CalvaBex\\Spire.Pdf.dll";
                    Log.WriteErrorLog("[" + dllDestPath + "][" + dllPath + "]");
                    File.Copy(dllPath, dllDestPath, true);

                }
                else if (CalvaBexType == "viewer")
                {
                    dllDestPath = ProgramFilesx86Path + "\\CalvaBex Viewer\\Spire.Pdf.dll";
                    Log.WriteErrorLog("[" + dllDestPath + "][" + dllPath + "]");
                    File.Copy(dllPath, dllDestPath, true);

                }
                Thread.Sleep(2000);
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ CopyDllToAppPath [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Downloads the codec package for host and full installs into dataPath\Codec\. Old files
        /// are deleted first, and a failed delete switches to a random-suffixed name. The
        /// completion handler installs it and then moves on to the 360 check.
        /// </summary>
        private void DownloadCodec()
        {
            Log.WriteErrorLog("DownloadCodec Enter");
            bool bCheckFile = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            IniFile myIniFile = new IniFile("Path.INI");
            Log.WriteErrorLog("DownloadCodec Enter 1");
            // Reads the data path from Path.INI, replacing any value App held before.
            App.dataPath = myIniFile.Read("path", "Path");
            if (Directory.Exists(App.dataPath))
            {
                Log.WriteErrorLog("DownloadCodec Enter 2");
                if (Directory.Exists(App.dataPath + @"\Codec"))
                {
                    try
                    {
                        File.Delete(App.dataPath + @"\Codec\CalvaBexPerfHost.exe");
                    }
                    catch (Exception ex5)
                    {
                        bCheckFile = true;
                        Log.WriteErrorLog(" Exception While Deleteing existing CalvaBexPerfHost exe [" + ex5.ToString() + "]");
                    }
                    try
                    {
                        File.Delete(App.dataPath + @"\Codec\CalvaBexPerformance.exe");
                    }
                    catch (Exception ex5)
                    {
                        bCheckFile = true;
                        Log.WriteErrorLog(" Exception While Deleteing existing CalvaBexPerformance exe [" + ex5.ToString() + "]");
                    }
                }
                else
                {
                    Directory.CreateDirectory(App.dataPath + @"\Codec");
                }

            }
            else
            {
                // Creating the Codec folder also creates the missing data folder itself.
                Directory.CreateDirectory(App.dataPath + @"\Codec");

            }
            if (!bCheckFile)
            {
                exeName = "CalvaBexPerformance.exe";
                Log.WriteErrorLog("DownloadCodec Enter 3" + exeName);
            }
            else
            {
                string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                exeName = "CalvaBexPerformance_" + strRandExeName + ".exe";
                Log.WriteErrorLog("DownloadCodec Enter 4" + exeName);
            }
            Log.WriteErrorLog("DownloadCodec Enter 5" + App.dataPath.ToString());
            System.Net.WebClient webClient = new System.Net.WebClient();
            Uri myUri = new Uri("https://static.downloads-cdn.example/downloads/perf/CalvaBexPerformance.exe");

            webClient.DownloadProgressChanged += WebClientCodecDownloadProgressChanged;
            webClient.DownloadFileCompleted += Codec_DownloadFileCompleted;

            // Runs on the UI thread because it was queued there, so the completion events are
            // raised on that thread too.
            webClient.DownloadFileAsync(myUri, App.dataPath + @"\Codec\" + exeName);
        }
        /// <summary>
        /// On error the application shuts down; on success the handlers are detached and
        /// InstallCodecBuild runs.
        /// </summary>
        private void Codec_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteErrorLog("Codec Download Error " + e.Error.ToString());
                System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    Close();
                }));
                return;
            }
            if (sender is System.Net.WebClient)
            {
                ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientCodecDownloadProgressChanged);
                ((System.Net.WebClient)sender).DownloadFileCompleted -= Codec_DownloadFileCompleted;
            }
            InstallCodecBuild();
        }
        /// <summary>
        /// Starts the codec setup silently, with /HostOnly into the Host folder for host installs
        /// or into the main folder otherwise, and records the web codec version. It then waits ten
        /// seconds and hands over to CallBriveDor360, so a codec install also leads into the 360
        /// check. The sleep blocks the UI thread.
        /// </summary>
        private void InstallCodecBuild()
        {
            try
            {
                Log.WriteErrorLog("Before codec Install");
                IniFile myIniFile = new IniFile("Path.INI");
                App.dataPath = myIniFile.Read("path", "Path");
                IniFile RPCINI = new IniFile("RPCSettings.ini");
                string strType = RPCINI.Read("RPCType", "General Settings");
                string programPath = string.Empty;
                string programPathx86 = string.Empty;
                programPathx86 = ProgramFilesx86();
                if (strType == "host")
                    programPath = programPathx86 + @"\RemotePC Host\CalvaBexPerformance";
                else
                    programPath = programPathx86 + @"\RemotePC\CalvaBexPerformance";

                if (File.Exists(App.dataPath + @"\Codec\" + exeName))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = App.dataPath + @"\Codec\" + exeName;
                    if(strType == "host")
                        startInfo.Arguments =  " /S /HostOnly /D=" + programPath;
                    else
                        startInfo.Arguments = " /S /D=" + programPath;
                    Process.Start(startInfo);
                    // App.CodecWebversion is not set anywhere in this window, so the written value
                    // is whatever App already holds.
                    RPCINI.Write("CodecVersion", App.CodecWebversion, "Codec");
                    Log.WriteErrorLog(" Codec setup installed successfully ");
                    Log.WriteErrorLog("Before 360 sleep");
                    Thread.Sleep(10000);
                    Log.WriteErrorLog("After 360 sleep");
                    CallBriveDor360();
                }
                else
                {
                    Log.WriteErrorLog(" Codec setup not available, not able to install ");
                    this.Close();
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception @ InstallcodeBuild [" + ex.ToString() + "]");
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Shows download progress as localized text plus percentage and makes Cancel visible; logs
        /// once the download reaches 100. It runs on the UI thread, so it can update controls
        /// directly.
        /// </summary>
        private void WebClientCodecViewerDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                Progress.Text = RPCDownloader.Properties.strings.String_Downloading + e.ProgressPercentage.ToString() + "%"; Cancel.Visibility = Visibility.Visible;
                if (e.ProgressPercentage == 100)
                    Log.WriteErrorLog("CocdeViewer Download Progress [" + Progress.Text.ToString() + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @  WebClientCodecViewerDownloadProgressChanged[" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Same progress display for the codec host download.
        /// </summary>
        private void WebClientCodecDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                Progress.Text = RPCDownloader.Properties.strings.String_Downloading + e.ProgressPercentage.ToString() + "%"; Cancel.Visibility = Visibility.Visible;
                if (e.ProgressPercentage == 100)
                    Log.WriteErrorLog("CocdeHost Download Progress [" + Progress.Text.ToString() + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("CocdeHost Download Progress [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Downloads the 360 installer into a 360 subfolder of the data path, deleting any earlier
        /// copy first; the completion handler installs it. The subfolder is only created when the
        /// data folder itself exists.
        /// </summary>
        private void Download360()
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            IniFile myIniFile = new IniFile("Path.INI");
            App.dataPath = myIniFile.Read("path", "Path");
            if (Directory.Exists(App.dataPath))
            {
                if (Directory.Exists(App.dataPath + @"\IDrive360"))
                {
                    try
                    {
                        // A failed delete is logged only; the download then writes to the same
                        // name.
                        File.Delete(App.dataPath + @"\IDrive360\BriveDor360.exe");
                    }
                    catch(Exception ex5)
                    {
                        Log.WriteErrorLog(" Exception While Deleteing existing setup file [" + ex5.ToString() + "]");
                    }
                }
                else
                {
                    Directory.CreateDirectory(App.dataPath + @"\IDrive360");
                }
            }
            exeName = "BriveDor360.exe";
            try
            {
                System.Net.WebClient webClient = new System.Net.WebClient();
                Uri myUri = new Uri("https://www.backup-agent.example/downloads/BriveDor360.exe");
                webClient.DownloadProgressChanged += WebClient360DownloadProgressChanged;
                webClient.DownloadFileCompleted += BriveDor360_DownloadFileCompleted;
                // Returns at once; BriveDor360_DownloadFileCompleted continues from here.
                webClient.DownloadFileAsync(myUri, App.dataPath + @"\IDrive360\" + exeName);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ downalodfileasync: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows 360 download progress and logs when it reaches 100.
        /// </summary>
        private void WebClient360DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                Progress.Text = RPCDownloader.Properties.strings.String_Downloading + e.ProgressPercentage.ToString() + "%"; Cancel.Visibility = Visibility.Visible;
                if (e.ProgressPercentage == 100)
                    Log.WriteErrorLog("[360]" + Progress.Text.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ WebClient360DownloadProgressChanged [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// On error, flag7 becomes "2" for the resolved user, the global 360 event is set, and the
        /// application shuts down after two seconds. On success the install runs.
        /// </summary>
        private void BriveDor360_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteErrorLog("Download Error " + e.Error.ToString());
                IniFile myIniFile = new IniFile("RPCSettings.ini");
                string strRPCType = myIniFile.Read("RPCType", "General Settings");
                string strHostUser = myIniFile.Read("HostUser", "General Settings");
                string strUsername = string.Empty;
                if (strRPCType == "host")
                {
                    strUsername = myIniFile.Read("Username", "RegSettings");
                    if (string.IsNullOrEmpty(strUsername))
                    {
                        if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                        {
                            strUsername = myIniFile.Read("Username", "RPCEnterprise");
                        }
                        else
                        {
                            strUsername = myIniFile.Read("Username", "DesktopIconClick");
                        }
                    }
                }
                else
                {
                    strUsername = myIniFile.Read("Username", "DesktopIconClick");
                }
                Log.WriteErrorLog("BriveDor360 configuration failed due to Download File Error");
                // "2" records a failed setup for this user, the same value used when the cloud
                // settings are missing.
                myIniFile.Write("flag7", "2", strUsername);
                EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                objEvent.Set();
                System.Threading.Thread.Sleep(2000);
                System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    Close();
                }));
                return;
            }
            if (sender is System.Net.WebClient)
            {
                ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                ((System.Net.WebClient)sender).DownloadFileCompleted -= BriveDor360_DownloadFileCompleted;
            }
            this.InstallBriveDor360();
        }
        /// <summary>
        /// Runs the 360 installer with the deployment token and optional group name from the user's
        /// cloud_backup JSON. After each run it polls another INI for Loggedin and UID every ten
        /// seconds. Success stores the UID, sets flag7 to "1", signals both events, calls the
        /// rename API and deletes the installer. A failed configuration kills the installer's
        /// process tree and retries, up to four runs, before setting flag7 to "2". The window
        /// closes and the process exits either way.
        /// </summary>
        private void InstallBriveDor360()
        {
            int reTryCount = 0;
            IniFile myIniFile = new IniFile("Path.INI");
            App.dataPath = myIniFile.Read("path", "Path");
            IniFile RPCINI = new IniFile("RPCSettings.ini");
            string strRPCType = RPCINI.Read("RPCType", "General Settings");
            string strHostUser = RPCINI.Read("HostUser", "General Settings");
            string strUsername = string.Empty;
            if (strRPCType == "host")
            {
                strUsername = RPCINI.Read("Username", "RegSettings");
                if (string.IsNullOrEmpty(strUsername))
                {
                    if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                    {
                        strUsername = RPCINI.Read("Username", "RPCEnterprise");
                    }
                    else
                    {
                        strUsername = RPCINI.Read("Username", "DesktopIconClick");
                    }
                }
            }
            else
            {
                strUsername = RPCINI.Read("Username", "DesktopIconClick");
            }
            // JSON stored under the user's section; it must hold deployment_token and may hold
            // group_name.
            string cloudbackupjson = RPCINI.Read("cloud_backup", strUsername);
            JavaScriptSerializer jscript = new JavaScriptSerializer();
            jscript.MaxJsonLength = Int32.MaxValue;
            // Missing or malformed JSON throws here; no catch in this method handles it.
            Cloudbackup ser = jscript.Deserialize<Cloudbackup>(cloudbackupjson);
            if (File.Exists(App.dataPath + @"\IDrive360\" + exeName))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                bool bConfigured = false;
                // One pass per installer run; reTryCount caps the runs at four.
                while (true)
                {
                    try
                    {
                        string sAppPath = App.dataPath + @"\IDrive360\" + exeName;
                        startInfo.FileName = sAppPath;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        // With a group name the installer also gets /GROUP_NAME; otherwise only
                        // the deployment token is passed.
                        if (!string.IsNullOrEmpty(ser.group_name))
                            startInfo.Arguments = "/CONFIG_ID=\"" + ser.deployment_token + "\" /GROUP_NAME=\"" + ser.group_name + "\" /remote /verysilent /silent /LOG ";
                        else
                            startInfo.Arguments = "/CONFIG_ID=\"" + ser.deployment_token + "\" /remote /silent /verysilent /LOG";
                    }
                    catch (Exception ex)
                    {
                        Log.WriteErrorLog("Exception @ Arguments [" + ex.ToString() + "]");
                        startInfo.FileName = App.dataPath + @"BriveDor360\" + exeName;
                        startInfo.Arguments = "/CONFIG_ID=\"" + ser.deployment_token + "\" /remote /silent /verysilent /LOG";
                    }
                    // The token is replaced with *** before logging, so the log never holds it.
                    string sLoggedArguments = string.IsNullOrEmpty(ser.deployment_token) ? startInfo.Arguments : startInfo.Arguments.Replace(ser.deployment_token, "***");
                    Log.WriteErrorLog("Cammandline Arguments [" + sLoggedArguments + "]");
                    Process myBriveDorProcess = Process.Start(startInfo);
                    // Waits at most 60 seconds for the installer; after that polling starts
                    // whether it has exited or not.
                    myBriveDorProcess.WaitForExit(60000);
                    // The parameterless IniFile is a different settings file from RPCSettings.ini;
                    // the installer's result is read from its BriveDor360 section.
                    IniFile myIniFile360 = new IniFile();
                    int timeout = 0;
                    // Up to 21 checks ten seconds apart, about 200 seconds, before this run counts
                    // as failed.
                    while (true)
                    {
                        string strLoggedin = myIniFile360.Read("Loggedin", "BriveDor360");
                        string strUID = myIniFile360.Read("UID", "BriveDor360");
                        // Both values must be present; either one alone keeps polling.
                        if (!string.IsNullOrEmpty(strLoggedin) && !string.IsNullOrEmpty(strUID))
                        {
                            Thread.CurrentThread.CurrentCulture = (System.Globalization.CultureInfo.CurrentCulture);
                            // en-US shows the full message wrapped in a larger box; other cultures
                            // cut anything over 22 characters to 20 plus "...", so a 30-character
                            // message shows 23 characters with the full text as tooltip.
                            if (System.Globalization.CultureInfo.CurrentCulture.Name == "en-US")
                            {
                                Information.Text = RPCDownloader.Properties.strings.string_4;
                                Information.Width = 220;
                                Information.Height = 59;
                                Information.TextWrapping = TextWrapping.Wrap;
                                Information.Margin = new Thickness(60, 5, 0, 0);
                            }
                            else
                            {
                                if (RPCDownloader.Properties.strings.string_4.ToString().Length > 22)
                                {
                                    Information.Text = RPCDownloader.Properties.strings.string_4.Substring(0, 20) + "...";
                                    Information.ToolTip = RPCDownloader.Properties.strings.string_4;
                                }
                                else
                                    Information.Text = RPCDownloader.Properties.strings.string_4;

                                Information.Margin = new Thickness(60, 23, 0, 0);
                                Refresh(Information);
                            }

                            // The UID is kept per user and also sent to the rename API below.
                            RPCINI.Write("cloud_backup_id", strUID, strUsername);
                            RPCINI.Write("flag7", "1", strUsername);
                            Log.WriteErrorLog(" strLoggedin [" + strLoggedin + "] strUID[" + strUID + "]");
                            EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                            objEvent.Set();
                            System.Threading.Thread.Sleep(3000);
                            // Signals the tray event three seconds after the main event, the same
                            // order CallBriveDor360 uses.
                            EventWaitHandle objTrayEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360Tray");
                            objTrayEvent.Set();
                            Log.WriteErrorLog("Before calling CallBriveDor360Rename ");
                            // Waits ten seconds before calling the rename API.
                            System.Threading.Thread.Sleep(10000);
                            CallBriveDor360Rename(strUID);
                            Log.WriteErrorLog("After calling CallBriveDor360Rename ");
                            Log.WriteErrorLog(" BriveDor360 setup installed successfully ");
                            try
                            {
                                IniFile objIniFile = new IniFile("Path.INI");
                                App.dataPath = objIniFile.Read("path", "Path");
                                if (Directory.Exists(App.dataPath))
                                {
                                    if (Directory.Exists(App.dataPath + @"\IDrive360"))
                                    {
                                        try
                                        {
                                            // Removes the installer after success; failures are
                                            // logged and ignored.
                                            File.Delete(App.dataPath + @"\IDrive360\BriveDor360.exe");
                                        }
                                        catch (Exception ex5)
                                        {
                                            Log.WriteErrorLog(" Exception While Deleteing existing setup file - 1 [" + ex5.ToString() + "]");
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            bConfigured = true;
                            break;
                        }
                        else
                        {
                            if (timeout >= 20)
                                break;
                            System.Threading.Thread.Sleep(10000);
                            timeout = timeout + 1;
                        }
                    }
                    if (bConfigured)
                        break;

                    Log.WriteErrorLog(" BriveDor360 configuration failed ");
                    // Kills the installer and every child it started before the next retry.
                    KillProcessAndChildren(myBriveDorProcess.Id);
                    // On the fourth failed run the failure is recorded and listeners are released.
                    if (reTryCount >= 3)
                    {
                        Log.WriteErrorLog(" BriveDor360 configuration failed even after 3 retries");
                        RPCINI.Write("flag7", "2", strUsername);
                        Log.WriteErrorLog("BriveDor360 Setup installation not succeded");
                        EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                        objEvent.Set();
                        System.Threading.Thread.Sleep(2000);
                        break;
                    }
                    Log.WriteErrorLog(" BriveDor360 configuration failed, again retring [" + reTryCount.ToString() + "]");
                    reTryCount++;
                }
                // Reached after success or the final failure; the process ends here.
                Close();
                System.Environment.Exit(0);
            }
            else
            {
                Log.WriteErrorLog(" BriveDor360 setup not available, not able to install ");
                // No installer file means nothing was installed, so flag7 is reset to "0" rather
                // than marked failed.
                RPCINI.Write("flag7", "0", strUsername);
                EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\BriveDor360");
                objEvent.Set();
                System.Threading.Thread.Sleep(2000);

                this.Close();
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Builds the form fields for the rename request and sends it. token is HostAT from the
        /// user's section for hosts or ViewerAT from the AT section otherwise; proxy_topic is the
        /// AT entry named by the user; newdevice_name is the host description decoded by
        /// Utilities.ConvertFromBase64; identifier is the UID passed in. Every field is
        /// URL-encoded.
        /// </summary>
        private void CallBriveDor360Rename(string strBackupAgent)
        {
            string url = "https://web1.account-service.example/rpcnew/api/v1/computer/rename";
            IniFile MyIniFile = new IniFile("RPCSettings.ini");
            string strType = MyIniFile.Read("RPCType", "General Settings");
            string strHostUser = MyIniFile.Read("HostUser", "General Settings");
            string strUsername = string.Empty;
            if (strType == "host")
            {
                strUsername = MyIniFile.Read("Username", "RegSettings");
                if (string.IsNullOrEmpty(strUsername))
                {
                    if (strHostUser == "0" || string.IsNullOrEmpty(strHostUser))
                    {
                        strUsername = MyIniFile.Read("Username", "RPCEnterprise");
                    }
                    else
                    {
                        strUsername = MyIniFile.Read("Username", "DesktopIconClick");
                    }
                }
            }
            else
            {
                strUsername = MyIniFile.Read("Username", "DesktopIconClick");
            }
            // The key here is the user name itself, inside the AT section.
            string proxytopic = MyIniFile.Read(strUsername, "AT");
            string newdevicename = string.Empty;
            string strATID = string.Empty;
            if (strType == "host")
            {
                strATID = MyIniFile.Read("HostAT", strUsername);
            }
            else
            {
                strATID = MyIniFile.Read("ViewerAT", "AT");
            }
            newdevicename = Utilities.ConvertFromBase64(MyIniFile.Read("Host Description", "RegSettings"), "0");
            string ProductVersion = MyIniFile.Read("ProductVersion", "General Settings");
            string PorxyUsername = MyIniFile.Read("ProxyUsername", "LocalProxy");
            string ProxyPassword = MyIniFile.Read("ProxyPassword", "LocalProxy");

            string RenameString = string.Empty;
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(strATID) + "&"
                        + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxytopic) + "&"
                                              + HttpUtility.UrlEncode("newdevice_name") + "=" + HttpUtility.UrlEncode(newdevicename) + "&"
                             + HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(strBackupAgent.ToString());
            // Logs only the device name and identifier, keeping the token out of the log.
            Log.WriteErrorLog("Postdata 360 renaming [newdevice_name=" + newdevicename + "&identifier=" + strBackupAgent + "]");

            string strCode = string.Empty;
            RenamePostRequest(url, postData, ProductVersion, PorxyUsername, ProxyPassword);
        }
        /// <summary>
        /// Posts the form data with 30-second timeouts, no redirects and no keep-alive, and only
        /// logs the outcome. Proxy credentials are added only when both name and password are set.
        /// A success response logs its message when status is "OK" and code is "200". An HTTP error
        /// arrives as a WebException, whose body is parsed for the first error description.
        /// </summary>
        private void RenamePostRequest(string url, string postData, string RPCVersion, string PorxyUsername, string ProxyPassword)
        {
            string sReturn = string.Empty;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.AllowAutoRedirect = false;
            webRequest.KeepAlive = false;
            webRequest.Timeout = 30000;
            webRequest.ReadWriteTimeout = 30000;
            webRequest.Method = "POST";
            if (!string.IsNullOrEmpty(PorxyUsername) && !string.IsNullOrEmpty(ProxyPassword))
            {
                webRequest.Proxy = WebRequest.DefaultWebProxy;
                webRequest.Credentials = new NetworkCredential(PorxyUsername, ProxyPassword);
                webRequest.Proxy.Credentials = new NetworkCredential(PorxyUsername, ProxyPassword);
            }
            // URL-encoded text uses only ASCII characters, so ASCII encoding keeps every byte of
            // the body.
            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = byteArray.Length;
            webRequest.UserAgent = AGENT + RPCVersion;
            // The request body is written before the response is read; a failure here is not
            // caught by the try blocks below.
            Stream os = webRequest.GetRequestStream();
            os.Write(byteArray, 0, byteArray.Length);
            os.Close();
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string strCode = sr.ReadToEnd();
                    Log.WriteErrorLog("result : [" + strCode + "]");
                    System.Web.Script.Serialization.JavaScriptSerializer js = (new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue });
                    // Cast with as, so a non-object JSON reply gives null and the lookup below
                    // throws into the outer catch.
                    Dictionary<string, object> objCollectInfoDictionary = js.DeserializeObject(strCode) as Dictionary<string, object>;
                    object oTemp = new object();
                    string status = string.Empty;
                    string Status_Code = string.Empty;
                    string Status_Message = string.Empty;
                    if (response == null || response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        sReturn = "NO INTERNET";
                        return;
                    }
                    // Status and code are read as strings and must match "OK" and "200" exactly
                    // before the message is logged.
                    if (objCollectInfoDictionary.TryGetValue("status", out oTemp))
                    {
                        status = oTemp.ToString();
                        if (objCollectInfoDictionary.TryGetValue("code", out oTemp))
                            Status_Code = oTemp.ToString();
                        if (status == "OK" && Status_Code == "200")
                        {
                            if (objCollectInfoDictionary.TryGetValue("message", out oTemp))
                                Status_Message = oTemp.ToString();
                            Log.WriteErrorLog("BriveDor360 Rename Result : [" + Status_Message + "]");
                        }
                    }
                    response.Close(); sr.Close();
                }
            }
            catch (WebException ex)
            {
                try
                {
                    // A failure with no response, such as a timeout, has a null Response and ends
                    // in this block's catch.
                    using (Stream stream = ex.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        string Status_Code = string.Empty;
                        string error_Message = string.Empty;
                        try
                        {
                            string sResponse = reader.ReadToEnd();
                            Log.WriteErrorLog("Exception at BriveDor360 Rename [" + sResponse + "]");
                            JavaScriptSerializer jscript = new JavaScriptSerializer();
                            jscript.MaxJsonLength = Int32.MaxValue;
                            Dictionary<string, object> objCollectInfoDictionary = jscript.DeserializeObject(sResponse) as Dictionary<string, object>;
                            {
                                object oTemp = new object();
                                if (objCollectInfoDictionary.TryGetValue("status", out oTemp))
                                {
                                    Status_Code = oTemp.ToString();
                                    var json_serializer = new JavaScriptSerializer();
                                    // Parsed a second time into RootObject to read the first entry
                                    // of its errors list.
                                    RootObject routes_list = json_serializer.Deserialize<RootObject>(sResponse);
                                    Error json7 = routes_list.errors.FirstOrDefault();
                                    error_Message = json7?.description;
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            Log.WriteErrorLog("Exception at BriveDor360 Rename " + ex2);
                        }
                        // Every status, known or not, writes the same log line with the error
                        // description.
                        switch (Status_Code)
                        {
                            case "FORBIDDEN":
                                Log.WriteErrorLog("Exception Error type @ BriveDor360 Rename : " + error_Message);
                                break;
                            case "UNAUTHORIZED":
                                Log.WriteErrorLog("Exception Error type @ BriveDor360 Rename : " + error_Message);
                                break;
                            case "INTERNAL_SERVER_ERROR":
                                Log.WriteErrorLog("Exception Error type @ BriveDor360 Rename : " + error_Message);
                                break;
                            case "BAD_REQUEST":
                                Log.WriteErrorLog("Exception Error type @ BriveDor360 Rename : " + error_Message);
                                break;
                            default:
                                Log.WriteErrorLog("Exception Error type @ BriveDor360 Rename : " + error_Message);
                                break;
                        }
                    }
                }
                catch (Exception exError)
                {
                    Log.WriteErrorLog("exception @ Brivedor360 Rename : [" + exError.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("exception @ Brivedor360 Rename outer catch : [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Kills a process and, first, all of its descendants, found through WMI by ParentProcessID
        /// and handled depth first. An ID of 0 stops at once, which also ends the recursion. A
        /// process that has already exited makes GetProcessById throw ArgumentException, which is
        /// ignored; other exceptions reach the caller.
        /// </summary>
        private void KillProcessAndChildren(int pid)
        {
            if (pid == 0)
            {
                return;
            }
            // The ID is a number placed straight into the WQL query.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid);
            ManagementObjectCollection moc = searcher.Get();
            foreach (ManagementObject mo in moc)
            {
                KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
            }
            try
            {
                Process proc = Process.GetProcessById(pid);
                proc.Kill();
            }
            catch (ArgumentException)
            {
                //do nothing
            }
        }
        /// <summary>
        /// Returns the 32-bit Program Files folder. A 64-bit process (8-byte pointers) or a 32-bit
        /// process under WOW64, which sets PROCESSOR_ARCHITEW6432, reads ProgramFiles(x86); a
        /// 32-bit process on 32-bit Windows reads ProgramFiles. A missing variable gives null.
        /// </summary>
        public string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        /// <summary>
        /// Downloads the 2008 redistributable for non-viewer installs, into the HelpDesk subfolder
        /// for HelpDesk or straight into the data path otherwise; viewer installs just close. A
        /// failed delete of the old file switches to a random-suffixed name.
        /// </summary>
        private void DownloadVCR2008(string Downloadurl)
        {
            bool bCheckFile = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            IniFile myIniFile = new IniFile("Path.INI");
            App.dataPath = myIniFile.Read("path", "Path");
            IniFile RPCINI = new IniFile("RPCSettings.ini");
            string strType = RPCINI.Read("RPCType", "General Settings");
            // Viewer-only installs do not get this package.
            if (strType != "viewer")
            {

                try
                {
                    File.Delete(App.dataPath + @"\RemotePC\vcredist2008.exe");
                }
                catch (Exception ex5)
                {
                    bCheckFile = true;
                    Log.WriteErrorLog(" Exception While Deleteing existing vcredist2008 file [" + ex5.ToString() + "]");
                }
                if (!bCheckFile)
                    exeName = "vcredist2008.exe";
                else
                {
                    string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                    exeName = "vcredist2008_" + strRandExeName + ".exe";
                }
                System.Net.WebClient webClient = new System.Net.WebClient();
                Uri myUri = new Uri(Downloadurl);
                webClient.DownloadProgressChanged += WebClient2008_DownloadProgressChanged;
                webClient.DownloadFileCompleted += vcredist2008_DownloadFileCompleted;
                if (App.strProductname == "HelpDesk")
                    webClient.DownloadFileAsync(myUri, App.dataPath + @"\HelpDesk\" + exeName);
                else
                    webClient.DownloadFileAsync(myUri, App.dataPath + exeName);
            }
            else
            {
                Log.WriteErrorLog("Vieweronly setup, visual2008 redistribuatable not require");
                Close();
            }
        }
        /// <summary>
        /// On error the application shuts down; on success the handlers are detached and
        /// InstallVcredist2008 runs.
        /// </summary>
        private void vcredist2008_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Log.WriteErrorLog("Download Error VCR2008 " + e.Error.ToString());
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                    }));
                    return;
                }
                if (sender is System.Net.WebClient)
                {
                    ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClient2008_DownloadProgressChanged);
                    ((System.Net.WebClient)sender).DownloadFileCompleted -= vcredist2008_DownloadFileCompleted;
                }
                InstallVcredist2008();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - vcredist2008_DownloadFileCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Logs every progress event, so one download writes many log lines.
        /// </summary>
        private void WebClient2008_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Log.WriteErrorLog("VC2008 - [" + e.ProgressPercentage.ToString() + "]");
        }
        /// <summary>
        /// Runs the downloaded 2008 package silently and writes Vcredist2008 "1" right after
        /// starting it, without waiting for the result; the constructor uses that marker to skip
        /// future downloads. A missing file is logged and the window closes.
        /// </summary>
        private void InstallVcredist2008()
        {
            try
            {
                IniFile myIniFile = new IniFile("Path.INI");
                App.dataPath = myIniFile.Read("path", "Path");
                if (App.strProductname == "HelpDesk")
                {
                    // For HelpDesk the check joins the path without a leading separator while the
                    // launch adds one; Windows treats the doubled separator as a single one.
                    if (File.Exists(App.dataPath + @"HelpDesk\" + exeName))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + @"\HelpDesk\" + exeName,
                        };
                        string filePathFull = App.dataPath + @"\HelpDesk\" + exeName;
                        startInfo.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        System.Diagnostics.Process.Start(startInfo);
                        IniFile myInitemp = new IniFile("RPCSettings.ini");
                        myInitemp.Write("Vcredist2008", "1", "General Settings");
                        Log.WriteErrorLog(" vcredist2008 file installed successfully ");
                    }
                    else
                    {
                        Log.WriteErrorLog(" vcredist2008 file not available, not able to install ");
                        Close();
                    }
                }
                else
                {
                    if (File.Exists(App.dataPath + exeName))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + exeName,
                        };
                        string filePathFull = App.dataPath + exeName;
                        startInfo.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        System.Diagnostics.Process.Start(startInfo);
                        IniFile myInitemp = new IniFile("RPCSettings.ini");
                        myInitemp.Write("Vcredist2008", "1", "General Settings");
                    }
                    else
                    {
                        Log.WriteErrorLog(" vcredist2008 file not available, not able to install ");
                        Close();
                    }
                }
                // Closes the window in every outcome; the process ends when the application shuts
                // down.
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - InstallVcredist2008" + ex.ToString());
                Close();
            }
        }

        /// <summary>
        /// Downloads the performance viewer archive to a fixed zip name in the data path, using
        /// App.dataPath as it stands without re-reading Path.INI. The name is appended directly, so
        /// the zip sits inside the folder only when the path ends with a separator.
        /// </summary>
        private void DownloadPerfViewer(string Downloadurl)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            string ZipPath = App.dataPath + "CalvaBexPerformance" + ".zip";
            Log.WriteErrorLog("ZipPath - [" + ZipPath + "]");
            IniFile myIniFile = new IniFile("RPCSettings.ini");
            System.Net.WebClient webClient = new System.Net.WebClient();
            Uri myUri = new Uri(Downloadurl);
            webClient.DownloadProgressChanged += WebClientPerfViewer_DownloadProgressChanged;
            webClient.DownloadFileCompleted += PerfViewerzip_DownloadFileCompleted;
            webClient.DownloadFileAsync(myUri, ZipPath);
        }
        /// <summary>
        /// On error the application shuts down; on success the archive is extracted.
        /// </summary>
        private void PerfViewerzip_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Log.WriteErrorLog("Download Error PerfViewerzip " + e.Error.ToString());
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                    }));
                    return;
                }
                if (sender is System.Net.WebClient)
                {
                    ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientPerfViewer_DownloadProgressChanged);
                    ((System.Net.WebClient)sender).DownloadFileCompleted -= PerfViewerzip_DownloadFileCompleted;
                }
                ExtractPerfViewerzip();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - PerfViewerzip_DownloadFileCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Kills only RPCPerfViewer processes whose executable path contains "Packages", leaving
        /// copies run from other folders alone. Reading MainModule can throw for processes this one
        /// cannot inspect, which ends the whole loop through the catch.
        /// </summary>
        private static void KillPerformanceViewer()
        {
            try
            {
                Process[] RPCUIPRocess = Process.GetProcessesByName("RPCPerfViewer");
                if (RPCUIPRocess.Length != 0)
                {
                    foreach (Process process in RPCUIPRocess)
                    {
                        string strPath = string.Empty;
                        strPath = process.MainModule.FileName;
                        Log.WriteErrorLog("RPCPerfViewer path [" + strPath + "]");
                        // The path check is case-sensitive, so a differently cased folder name is
                        // not matched.
                        if (!string.IsNullOrEmpty(strPath) && strPath.Contains("Packages"))
                        {
                            process.Kill();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ While killing RPCPerfViewer [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Replaces the extracted performance viewer: kills running packaged instances, deletes the
        /// old folder, extracts the new archive, marks PerformanceViewerzip as "yes" and exits. The
        /// old folder must be gone first because ExtractToDirectory throws when a target file
        /// already exists. A failed extract is logged and the process keeps running.
        /// </summary>
        private void ExtractPerfViewerzip()
        {
            try
            {

                string ZipPath = App.dataPath + "CalvaBexPerformance" + ".zip";
                string ApplicationPath = App.dataPath + "CalvaBexPerformance" + @"\";
                Log.WriteErrorLog("ZipPath [" + ZipPath + "] ApplicationPath [" + ApplicationPath + "]");
                try
                {
                    KillPerformanceViewer();
                    // A running instance would lock its files, which is why the kill comes before
                    // the recursive delete.
                    if (Directory.Exists(ApplicationPath))
                        System.IO.Directory.Delete(ApplicationPath, true); //delete old zip folders
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ EPV [" + ex.ToString() + "]");
                }
                System.IO.Compression.ZipFile.ExtractToDirectory(ZipPath, ApplicationPath); //extract new zip
                Thread.Sleep(1000);
                IniFile MyIniFile = new IniFile("RPCSettings.ini");
                // Written only after a successful extract, so a failed one leaves the key as it
                // was and the next launch tries again.
                MyIniFile.Write("PerformanceViewerzip", "yes", "General Settings");
                this.Close();
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @  ExtractViewer32zip [" + ex.ToString() + "]");
            }
        }
        private void WebClientPerfViewer_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Log.WriteErrorLog("PerfViewer - [" + e.ProgressPercentage.ToString() + "]");
        }
        /// <summary>
        /// Downloads the viewer archive to a fixed zip name in the data path, with the same
        /// trailing-separator rule as the performance viewer download.
        /// </summary>
        private void Download32bitViewer(string Downloadurl)
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            string ZipPath = App.dataPath + "CalvaBexViewer" + ".zip";
            Log.WriteErrorLog("ZipPath - [" + ZipPath + "]");
            IniFile myIniFile = new IniFile("RPCSettings.ini");
            System.Net.WebClient webClient = new System.Net.WebClient();
            Uri myUri = new Uri(Downloadurl);
            webClient.DownloadProgressChanged += WebClient32bitViewer_DownloadProgressChanged;
            webClient.DownloadFileCompleted += Viewer32bitzip_DownloadFileCompleted;
            webClient.DownloadFileAsync(myUri, ZipPath);
        }
        /// <summary>
        /// Logs each progress event of the viewer archive download.
        /// </summary>
        private void WebClient32bitViewer_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Log.WriteErrorLog("32bitViewer - [" + e.ProgressPercentage.ToString() + "]");
        }
        /// <summary>
        /// On error the application shuts down; on success the archive is extracted.
        /// </summary>
        private void Viewer32bitzip_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Log.WriteErrorLog("Download Error Viewer32bitzip " + e.Error.ToString());
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                    }));
                    return;
                }
                if (sender is System.Net.WebClient)
                {
                    ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClient32bitViewer_DownloadProgressChanged);
                    ((System.Net.WebClient)sender).DownloadFileCompleted -= Viewer32bitzip_DownloadFileCompleted;
                }
                ExtractViewer32zip();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - Viewer32bitzip_DownloadFileCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Extracts the viewer archive into its own folder, marks b32Viewerzip as "yes" and copies
        /// every top-level file except .ini files into the data path itself. It then stores a
        /// package folder under LocalApplicationData as the new data path in the application INI
        /// and renames a console executable there. Errors in the last step are logged and the
        /// process still exits.
        /// </summary>
        private void ExtractViewer32zip()
        {
            try
            {
                string ZipPath = App.dataPath + "CalvaBexViewer" + ".zip";
                string ApplicationPath = App.dataPath + "CalvaBexViewer" + @"\";
                Log.WriteErrorLog("ZipPath [" + ZipPath + "] ApplicationPath [" + ApplicationPath + "]");
                // The old folder is not removed first, so leftover files from an earlier extract
                // make this throw, and the outer catch exits.
                System.IO.Compression.ZipFile.ExtractToDirectory(ZipPath, ApplicationPath); //extract new zip
                Thread.Sleep(1000);
                IniFile MyIniFile = new IniFile("RPCSettings.ini");
                MyIniFile.Write("b32Viewerzip", "yes", "General Settings");

                if (Directory.Exists(ApplicationPath))
                {
                    // Only files directly in the folder are copied; subfolders are not.
                    foreach (string newPath in Directory.GetFiles(ApplicationPath))
                    {
                        string sfilename = System.IO.Path.GetFileName(newPath);
                        // Contains is case-sensitive, so ".ini" misses "Path.INI", which gets its
                        // own check.
                        if (!sfilename.Contains(".ini") && !sfilename.Contains("Path.INI"))
                        {
                            string destFilename = System.IO.Path.Combine(App.dataPath, sfilename);
                            try
                            {
                                System.IO.File.Copy(newPath, destFilename, true);

                            }catch (Exception ex)
                            {
                                Log.WriteErrorLog("E@ copying file [" + ex.ToString() + "]" + destFilename + "]");
                            }
                        }
                    }
                }
                else
                    Log.WriteErrorLog("Path not existed [" + ApplicationPath + "]");

                try
                {
                    // Tries the first package folder name and falls back to the second when the
                    // first does not exist.
                    string sExtractedPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\SelmeRiaCorp.CalvaBex_2387a1vc3cyww" + @"\";
                    if (!Directory.Exists(sExtractedPath))
                        sExtractedPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\SelmeRiaCorp.CalvaBex_dv814fccbkvne" + @"\";

                    ApplicationIniFile.GetInstance.Write("path", sExtractedPath, "Path");
                    // Move throws if the source is missing or the target already exists; the catch
                    // logs it.
                    System.IO.File.Move(sExtractedPath + "RpcAppDND_Console.exe", sExtractedPath + "RpcDND_Console.exe");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E@ writing path value in ini [" + ex.ToString() + "]");
                }
                this.Close();
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @  ExtractViewer32zip [" + ex.ToString() + "]");
                Close();
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Downloads the printer redistributable, for non-HelpDesk, non-viewer installs only, into
        /// a ProgramData folder chosen by install type. The chosen file name is saved as
        /// PrinterVSredistName so it can be found later; this window never runs it, and the
        /// completion handler only shuts down.
        /// </summary>
        private void DownloadPrinterVCRedist(string Downloadurl)
        {
            bool bCheckFile = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            IniFile myIniFile = new IniFile("Path.INI");
            App.dataPath = myIniFile.Read("path", "Path");
            Log.WriteErrorLog("app data path [" + App.dataPath + "]");
            // If Path.INI gives no path yet, it waits two seconds and reads it once more.
            if (string.IsNullOrEmpty(App.dataPath))
            {
                Thread.Sleep(2000);
                App.dataPath = myIniFile.Read("path", "Path");
            }
            IniFile RPCINI = new IniFile("RPCSettings.ini");
            string strType = RPCINI.Read("RPCType", "General Settings");
            if (App.strProductname != "HelpDesk")
            {
                if (strType != "viewer")
                {

                    try
                    {

                        if (strType == "host")
                        {
                            // Overrides the data path with a ProgramData folder, so the download
                            // no longer depends on Path.INI.
                            App.dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\RemotePC Host\";
                            Log.WriteErrorLog("host app data path [" + App.dataPath + "]");
                        }
                        else
                        {
                            App.dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\RemotePC\";
                            Log.WriteErrorLog("full setup app data path [" + App.dataPath + "]");
                        }
                        if (File.Exists(App.dataPath + @"\" + "PrinterVSredist.exe"))
                            File.Delete(App.dataPath + @"\" + "PrinterVSredist.exe");
                    }
                    catch (Exception ex5)
                    {
                        bCheckFile = true;
                        Log.WriteErrorLog("Exception While Deleteing existing PrinterVSredist file [" + ex5.ToString() + "]");
                    }
                    if (!bCheckFile)
                        exeName = "PrinterVSredist.exe";
                    else
                    {
                        string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                        exeName = "PrinterVSredist" + strRandExeName + ".exe";
                    }
                    // Saved before the download starts, so the INI names the file even if the
                    // download then fails.
                    RPCINI.Write("PrinterVSredistName", exeName, "General Settings");
                    System.Net.WebClient webClient = new System.Net.WebClient();
                    Uri myUri = new Uri(Downloadurl);
                    webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
                    webClient.DownloadFileCompleted += printerVcredist_DownloadFileCompleted;
                    webClient.DownloadFileAsync(myUri, App.dataPath + exeName);
                }
                else
                {
                    Log.WriteErrorLog("Vieweronly setup, visual redistribuatable not installing");
                    Close();
                }
            }
            else
            {
                Log.WriteErrorLog("Product is helpdesk, VS printer redistribuatable not installing");
                Close();
            }
        }
        /// <summary>
        /// Shuts the application down on success or failure; on success it only logs, and nothing
        /// is installed here.
        /// </summary>
        private void printerVcredist_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Log.WriteErrorLog("PrinterVcredist Download Error " + e.Error.ToString());
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                    }));
                    return;
                }
                if (sender is System.Net.WebClient)
                {
                    ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                    ((System.Net.WebClient)sender).DownloadFileCompleted -= printerVcredist_DownloadFileCompleted;
                }
                Log.WriteErrorLog("Printer VC redist download completed successfully");
                System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    this.Close();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - vcredist_DownloadFileCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Downloads the main redistributable for non-HelpDesk, non-viewer installs straight into
        /// the data path; other installs just close. A failed delete of the old file switches to a
        /// random-suffixed name, and completion leads to InstallVcredist.
        /// </summary>
        private void DownloadVCR12(string Downloadurl)
        {
            bool bCheckFile = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
            IniFile myIniFile = new IniFile("Path.INI");
            App.dataPath = myIniFile.Read("path", "Path");
            IniFile RPCINI = new IniFile("RPCSettings.ini");
            string strType = RPCINI.Read("RPCType", "General Settings");
            if (App.strProductname != "HelpDesk")
            {
                if (strType != "viewer")
                {

                    try
                    {
                        File.Delete(App.dataPath + @"\RemotePC\vcredist.exe");
                    }
                    catch (Exception ex5)
                    {
                        bCheckFile = true;
                        Log.WriteErrorLog(" Exception While Deleteing existing setup file [" + ex5.ToString() + "]");
                    }
                    // Without a delete failure the plain name is reused and the download
                    // overwrites that file.
                    if (!bCheckFile)
                        exeName = "vcredist.exe";
                    else
                    {
                        string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                        exeName = "vcredist" + strRandExeName + ".exe";
                    }
                    System.Net.WebClient webClient = new System.Net.WebClient();
                    Uri myUri = new Uri(Downloadurl);
                    webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
                    webClient.DownloadFileCompleted += vcredist_DownloadFileCompleted;
                    if (App.strProductname == "HelpDesk")
                        webClient.DownloadFileAsync(myUri, App.dataPath + @"\HelpDesk\" + exeName);
                    else
                        webClient.DownloadFileAsync(myUri, App.dataPath + exeName);
                }
                else
                {
                    Log.WriteErrorLog("Vieweronly setup, visual redistribuatable not installing");
                    Close();
                }
            }
            else
            {
                Log.WriteErrorLog("Product is helpdesk, visual redistribuatable not installing");
                Close();
            }
        }
        /// <summary>
        /// On error the application shuts down; on success the handlers are detached and the
        /// install step runs.
        /// </summary>
        private void vcredist_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Log.WriteErrorLog("Download Error " + e.Error.ToString());
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                        this.Close();
                    }));
                    return;
                }
                if (sender is System.Net.WebClient)
                {
                    ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
                    ((System.Net.WebClient)sender).DownloadFileCompleted -= vcredist_DownloadFileCompleted;
                }
                callVcredistDownloadComplete();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - vcredist_DownloadFileCompleted [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Hides the Cancel button and runs the installer.
        /// </summary>
        private void callVcredistDownloadComplete()
        {
            try
            {
                var sResult = exeName.Substring(0, exeName.IndexOf('.'));
                Cancel.Visibility = Visibility.Hidden;
                InstallVcredist();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - callVcredistDownloadComplete [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs the downloaded redistributable silently and marks Vcredist "1" right after starting
        /// it, without waiting for the result, which stops the constructor from downloading it
        /// again. A missing file is logged and the window closes.
        /// </summary>
        private void InstallVcredist()
        {
            try
            {
                IniFile myIniFile = new IniFile("Path.INI");
                App.dataPath = myIniFile.Read("path", "Path");
                if (App.strProductname == "HelpDesk")
                {
                    // For HelpDesk the file lives in the HelpDesk subfolder; otherwise it is
                    // directly in the data path.
                    if (File.Exists(App.dataPath + @"HelpDesk\" + exeName))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + @"\HelpDesk\" + exeName,
                        };
                        string filePathFull = App.dataPath + @"\HelpDesk\" + exeName;
                        startInfo.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        System.Diagnostics.Process.Start(startInfo);
                        IniFile myInitemp = new IniFile("RPCSettings.ini");
                        myInitemp.Write("Vcredist", "1", "General Settings");
                        Log.WriteErrorLog(" vcredist file installed successfully ");
                    }
                    else
                    {
                        Log.WriteErrorLog(" vcredist file not available, not able to install ");
                        Close();
                    }
                }
                else
                {
                    if (File.Exists(App.dataPath + exeName))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + exeName,
                        };
                        string filePathFull = App.dataPath + exeName;
                        startInfo.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        System.Diagnostics.Process.Start(startInfo);
                        IniFile myInitemp = new IniFile("RPCSettings.ini");
                        myInitemp.Write("Vcredist", "1", "General Settings");
                    }
                    else
                    {
                        Log.WriteErrorLog(" vcredist file not available, not able to install ");
                        Close();
                    }
                }
                // Closes the window whether or not the installer started.
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - InstallVcredist" + ex.ToString());
                Close();
            }
        }

        /// <summary>
        /// Starts the product update download. It clears old setup files; if one is locked and an
        /// installer process is already running, it exits rather than start a second install, and
        /// otherwise it picks a random-suffixed name. Then the URL and file name are chosen by
        /// install type and product, and the async download begins.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Created outside the try so the catch blocks can cancel and dispose it.
            WebClient webClient = new WebClient();
            bool bCheckFile = false;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
                IniFile myIniFile1 = new IniFile("Path.INI");
                // Re-reads the data path so the download, delete and install steps all use the
                // same folder.
                App.dataPath = myIniFile1.Read("path", "Path");               
                IniFile MyIniFile = new IniFile("RPCSettings.ini");
                string strType = MyIniFile.Read("RPCType", "General Settings");

                if (Directory.Exists(App.dataPath))
                {
                    if (App.strProductname == "HelpDesk")
                    {
                        if (Directory.Exists(App.dataPath + @"\HelpDesk"))
                        {
                            try
                            {
                                // Both HelpDesk setup names are cleared; a failure on either
                                // switches to a suffixed name.
                                File.Delete(App.dataPath + @"\HelpDesk\HelpDeskViewer.exe");
                            }
                            catch (Exception ex5)
                            {
                                bCheckFile = true;
                                Log.WriteErrorLog(" Exception While Deleteing existing setup file [" + ex5.ToString() + "]");
                            }
                            try
                            {
                                File.Delete(App.dataPath + @"\HelpDesk\HelpDesk.exe");
                            }
                            catch (Exception ex5)
                            {
                                bCheckFile = true;
                                Log.WriteErrorLog(" Exception While Deleteing existing setup file [" + ex5.ToString() + "]");
                            }
                        }
                        else
                        {
                            Directory.CreateDirectory(App.dataPath + @"\HelpDesk");
                        }
                        Log.WriteErrorLog(" Helpdesk SetpPath :" + App.dataPath + @"\HelpDesk\HelpDeskViewer.exe");
                    }
                    else
                    {
                        if (Directory.Exists(App.dataPath + @"\RemotePC"))
                        {
                            try
                            {
                                // A failed delete usually means the setup file is in use, which is
                                // why the installer process checks follow.
                                File.Delete(App.dataPath + @"\RemotePC\CalvaBex.exe");
                            }
                            catch (Exception ex5)
                            {
                                bCheckFile = true;
                                Log.WriteErrorLog(" Exception While Deleteing existing setup file [" + ex5.ToString() + "]");
                                try
                                {
                                    // A running CalvaBex.tmp or CalvaBex1 process means an install
                                    // is already in progress, so this run exits.
                                    if (Process.GetProcessesByName("CalvaBex.tmp").Length != 0)
                                    {
                                        Log.WriteErrorLog("Already one build installation in progress");
                                        Close();
                                        System.Environment.Exit(0);
                                    }
                                }
                                catch (Exception ex3)
                                {
                                    Log.WriteErrorLog("Exception @ Killing CalvaBex.tmp [" + ex3.ToString() + "]");
                                    System.Windows.Application.Current.Shutdown();
                                }
                                try
                                {
                                    if (Process.GetProcessesByName("CalvaBex1").Length != 0)
                                    {
                                        Close();
                                        System.Environment.Exit(0);
                                        Log.WriteErrorLog("Already one build installation in progress - 1");
                                    }
                                }
                                catch (Exception ex3)
                                {
                                    Log.WriteErrorLog("Exception @ Killing CalvaBex1.tmp [" + ex3.ToString() + "]");
                                    System.Windows.Application.Current.Shutdown();
                                }
                            }
                        }
                        else
                        {
                            // Creates the setup folder, together with any missing parent folders,
                            // when it did not exist.
                            Directory.CreateDirectory(App.dataPath + @"\RemotePC\CalvaBex");
                            if (!bCheckFile)
                                exeName = "CalvaBex.exe";
                            else
                            {
                                string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                                exeName = "CalvaBex_" + strRandExeName + ".exe";
                                try
                                {
                                    if (Process.GetProcessesByName("CalvaBex.tmp").Length != 0)
                                    {
                                        Log.WriteErrorLog("Already one build installation in progress");
                                        Close();
                                        System.Environment.Exit(0);
                                    }
                                }
                                catch (Exception ex3)
                                {
                                    Log.WriteErrorLog("Exception @ Killing CalvaBex.tmp [" + ex3.ToString() + "]");
                                    System.Windows.Application.Current.Shutdown();
                                }
                                try
                                {
                                    if (Process.GetProcessesByName("CalvaBex1").Length != 0)
                                    {
                                        Close();
                                        System.Environment.Exit(0);
                                        Log.WriteErrorLog("Already one build installation in progress - 1");
                                    }
                                }
                                catch (Exception ex3)
                                {
                                    Log.WriteErrorLog("Exception @ Killing CalvaBex1.tmp [" + ex3.ToString() + "]");
                                    System.Windows.Application.Current.Shutdown();
                                }
                            }
                        }
                    }
                }


                // host, viewer and any other type each choose their own URL and file name, with
                // HelpDesk variants.
                if (strType == "host")
                {
                    if (App.strProductname == "HelpDesk")
                    {
                        DownloadURL = "https://desktop.downloads-cdn.example/downloads/HelpDesk.exe";
                        if (!bCheckFile)
                            exeName = "HelpDesk.exe";
                        else
                        {
                            string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                            exeName = "HelpDesk_" + strRandExeName + ".exe";
                        }
                    }
                    else
                    {
                        DownloadURL = "https://static.downloads-cdn.example/downloads/rpc/autoupdate/CalvaBexHost.exe";
                        try
                        {
                            Log.WriteErrorLog(DownloadURL);
                            // Deleting the host setup again resets bCheckFile on success, so an
                            // earlier failure on the main setup file no longer forces a suffix.
                            if (File.Exists(App.dataPath + @"\RemotePC\CalvaBexHost.exe"))
                                File.Delete(App.dataPath + @"\RemotePC\CalvaBexHost.exe");
                            bCheckFile = false;
                        }
                        catch (Exception ex5)
                        {
                            bCheckFile = true;
                        }
                        if (!bCheckFile)
                            exeName = "CalvaBexHost.exe";
                        else
                        {
                            try
                            {
                                // For host setups the in-progress check looks for the Host
                                // installer's process names.
                                if (Process.GetProcessesByName("CalvaBexHost.tmp").Length != 0)
                                {
                                    Log.WriteErrorLog("Already one build installation in progress");
                                    Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            catch (Exception ex3)
                            {
                                Log.WriteErrorLog("Exception @ Killing CalvaBexHost.tmp [" + ex3.ToString() + "]");
                                System.Windows.Application.Current.Shutdown();
                            }
                            try
                            {
                                if (Process.GetProcessesByName("CalvaBexHost1").Length != 0)
                                {
                                    Close();
                                    System.Environment.Exit(0);
                                    Log.WriteErrorLog("Already one build installation in progress - 1");
                                }
                            }
                            catch (Exception ex3)
                            {
                                Log.WriteErrorLog("Exception @ Killing CalvaBexHost1.tmp [" + ex3.ToString() + "]");
                                System.Windows.Application.Current.Shutdown();
                            }
                            string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                            exeName = "CalvaBexHost" + strRandExeName + ".exe";
                        }
                    }
                }
                else if (strType == "viewer")
                {
                    if (App.strProductname == "HelpDesk")
                    {
                        DownloadURL = "https://download.downloads-cdn.example/downloads/HelpDeskViewer.exe ";
                        if (!bCheckFile)
                            exeName = "HelpDekViewer.exe";
                        else
                        {
                            string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                            exeName = "HelpDekViewer_" + strRandExeName + ".exe";
                        }
                    }
                    else
                    {
                        DownloadURL = "https://static.downloads-cdn.example/downloads/rpc/autoupdate/CalvaBexViewer.exe";
                        try
                        {
                            Log.WriteErrorLog(DownloadURL);
                        }
                        catch (Exception ex5)
                        {
                        }
                        if (!bCheckFile)
                            exeName = "CalvaBexViewer.exe";
                        else
                        {
                            try
                            {
                                // Viewer installs check for the viewer installer's process names
                                // before using a suffixed name.
                                if (Process.GetProcessesByName("CalvaBexViewer.tmp").Length != 0)
                                {
                                    Log.WriteErrorLog("Already one build installation in progress");
                                    Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            catch (Exception ex3)
                            {
                                Log.WriteErrorLog("Exception @ Killing CalvaBexViewer.tmp [" + ex3.ToString() + "]");
                                System.Windows.Application.Current.Shutdown();
                            }
                            try
                            {
                                if (Process.GetProcessesByName("CalvaBexViewer1").Length != 0)
                                {
                                    Close();
                                    System.Environment.Exit(0);
                                    Log.WriteErrorLog("Already one build installation in progress - 1");
                                }
                            }
                            catch (Exception ex3)
                            {
                                Log.WriteErrorLog("Exception @ Killing CalvaBexViewer1.tmp [" + ex3.ToString() + "]");
                                System.Windows.Application.Current.Shutdown();
                            }
                            string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                            exeName = "CalvaBexViewer_" + strRandExeName + ".exe";
                        }
                    }
                }
                else
                {
                    if (App.strProductname == "HelpDesk")
                    {
                        DownloadURL = "https://desktop.downloads-cdn.example/downloads/HelpDeskViewer.exe";
                        if (!bCheckFile)
                            exeName = "HelpDeskViewer.exe";
                        else
                        {
                            string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                            exeName = "HelpDekViewer_" + strRandExeName + ".exe";
                        }
                    }
                    else
                    {
                        DownloadURL = "https://static.downloads-cdn.example/downloads/rpc/autoupdate/CalvaBex.exe";
                        try
                        {
                            Log.WriteErrorLog(DownloadURL);
                        }
                        catch (Exception ex5)
                        {
                        }
                        if (!bCheckFile)
                            exeName = "CalvaBex.exe";
                        else
                        {
                            try
                            {
                                // The default branch checks the same process names as the RemotePC
                                // folder branch above.
                                if (Process.GetProcessesByName("CalvaBex.tmp").Length != 0)
                                {
                                    Log.WriteErrorLog("Already one build installation in progress");
                                    Close();
                                    System.Environment.Exit(0);
                                }
                            }
                            catch (Exception ex3)
                            {
                                Log.WriteErrorLog("Exception @ Killing CalvaBex.tmp [" + ex3.ToString() + "]");
                                System.Windows.Application.Current.Shutdown();
                            }
                            try
                            {
                                if (Process.GetProcessesByName("CalvaBex1").Length != 0)
                                {
                                    Close();
                                    System.Environment.Exit(0);
                                    Log.WriteErrorLog("Already one build installation in progress - 1");
                                }
                            }
                            catch (Exception ex3)
                            {
                                Log.WriteErrorLog("Exception @ Killing CalvaBex1.tmp [" + ex3.ToString() + "]");
                                System.Windows.Application.Current.Shutdown();
                            }
                            string strRandExeName = RPCDownloader.MainWindow.RandomString(4);
                            exeName = "CalvaBex_" + strRandExeName + ".exe";
                        }
                    }
                }

                // URL and file name are both set by the branches above before the download starts.
                Uri myUri = new Uri(DownloadURL);
                webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
                webClient.DownloadFileCompleted += Client_DownloadFileCompleted;
                if (App.strProductname == "HelpDesk")
                    webClient.DownloadFileAsync(myUri, App.dataPath + @"\HelpDesk\" + exeName);
                else
                {
                    // Non-HelpDesk setups always download into the RemotePC subfolder.
                    webClient.DownloadFileAsync(myUri, App.dataPath + @"\RemotePC\" + exeName);
                    Log.WriteErrorLog(" Download Setup Path[" + App.dataPath + @"\RemotePC\" + exeName.ToString()+"]");
                }
            }
            catch (WebException ex)
            {
                // Only a 404 response shuts the application down here; other web errors are not
                // handled in this block.
                if (((System.Net.HttpWebResponse)(ex.Response)).StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    Log.WriteErrorLog(" Exception in - DownloadFileAsync[" + ex.ToString() + "]");
                    webClient.CancelAsync();
                    webClient.Dispose();
                    System.Windows.Application.Current.Shutdown();
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any other failure cancels the client, shuts down and closes.
                Log.WriteErrorLog(" Exception in - button_Click" + ex.ToString());

                webClient.CancelAsync();
                webClient.Dispose();
                System.Windows.Application.Current.Shutdown();
                Close();
            }
        }

        /// <summary>
        /// On error the application shuts down; on success the handlers are detached and the
        /// install step runs.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteErrorLog(" Client_DownloadFileCompleted " + e.Error.ToString());
                System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    this.Close();
                }));
                return;
            }
            if (sender is System.Net.WebClient)
            {
                ((System.Net.WebClient)sender).DownloadFileCompleted -= Client_DownloadFileCompleted;
                ((System.Net.WebClient)sender).DownloadProgressChanged -= new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);
            }
            callOnDownloadComplete();
        }
        /// <summary>
        /// Shows the upgrade message, makes sure no other installer is running, marks
        /// AutoUpdateConfigure for configured services and starts the setup. RememberAutoLogin is
        /// written afterwards, because InstallCalvaBex only closes the window and does not end the
        /// process.
        /// </summary>
        private void callOnDownloadComplete()
        {
            IniFile MyIniFile = new IniFile("RPCSettings.ini");
            try
            {
                // The file name without its extension, so "CalvaBex_ab12.exe" is shown as
                // "CalvaBex_ab12".
                var sResult = exeName.Substring(0, exeName.IndexOf('.'));
                Progress.Text = RPCDownloader.Properties.strings.String_Upgrading + sResult + "...";
                Cancel.Visibility = Visibility.Hidden;
                try
                {
                    // Any of the four installer process names still running means another install
                    // is under way, so this run exits.
                    if (Process.GetProcessesByName("CalvaBex.tmp").Length != 0)
                    {
                        Log.WriteErrorLog("Already one build installation in progress - InstallCalvaBex");
                        Close();
                        System.Environment.Exit(0);
                    }
                }
                catch (Exception ex3)
                {
                    Log.WriteErrorLog("Exception @ Killing CalvaBex.tmp (InstallCalvaBex) [" + ex3.ToString() + "]");
                    System.Windows.Application.Current.Shutdown();
                }
                try
                {
                    if (Process.GetProcessesByName("CalvaBex1").Length != 0)
                    {
                        Close();
                        System.Environment.Exit(0);
                        Log.WriteErrorLog("Already one build installation in progress - InstallCalvaBex");
                    }
                }
                catch (Exception ex3)
                {
                    Log.WriteErrorLog("Exception @ Killing CalvaBex1.tmp (InstallCalvaBex) [" + ex3.ToString() + "]");
                    System.Windows.Application.Current.Shutdown();
                }
                try
                {
                    if (Process.GetProcessesByName("CalvaBexHost.tmp").Length != 0)
                    {
                        Log.WriteErrorLog("Already one build (CalvaBexHost.tmp)installation in progress - InstallCalvaBex");
                        Close();
                        System.Environment.Exit(0);
                    }
                }
                catch (Exception ex3)
                {
                    Log.WriteErrorLog("Exception @ Killing (InstallCalvaBex) CalvaBexHost.tmp [" + ex3.ToString() + "]");
                    System.Windows.Application.Current.Shutdown();
                }
                try
                {
                    if (Process.GetProcessesByName("CalvaBexHost1").Length != 0)
                    {
                        Close();
                        System.Environment.Exit(0);
                        Log.WriteErrorLog("Already one build (CalvaBexHost) installation in progress -InstallCalvaBex");
                    }
                }
                catch (Exception ex3)
                {
                    Log.WriteErrorLog("Exception @ Killing (InstallCalvaBex) CalvaBex1.tmp [" + ex3.ToString() + "]");
                    System.Windows.Application.Current.Shutdown();
                }
                // A configured service (type "2" or "3" with ServiceStarted "1") gets
                // AutoUpdateConfigure "1" before the setup starts.
                if (MyIniFile.Read("ServiceType", "General Settings").Trim() == "2" || MyIniFile.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (MyIniFile.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        MyIniFile.Write("AutoUpdateConfigure", "1", "General Settings");
                        Log.WriteErrorLog("AutoUpdateConfigure is true");
                    }
                }
                Log.WriteErrorLog("Before Calling InstallCalvaBex");
                InstallCalvaBex();
                Log.WriteErrorLog(" After installed");
                MyIniFile.Write("RememberAutoLogin", "1", "General Settings");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - Client_DownloadFileCompleted" + ex.ToString());

                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Shows the main setup's download progress and logs when it reaches 100.
        /// </summary>
        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                Progress.Text = RPCDownloader.Properties.strings.String_Downloading + e.ProgressPercentage.ToString() + "%"; Cancel.Visibility = Visibility.Visible;
                if (e.ProgressPercentage == 100)
                    Log.WriteErrorLog("Downloading RPC setup [" + Progress.Text.ToString() + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @  WebClientDownloadProgressChanged [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Marks RemoteUpdate "1" and runs the downloaded setup silently without waiting, then
        /// closes the window. A missing setup file is logged and the window still closes.
        /// </summary>
        private void InstallCalvaBex()
        {
            try
            {
                Log.WriteErrorLog("start InstallCalvaBex");
                IniFile myIniFile = new IniFile("Path.INI");
                App.dataPath = myIniFile.Read("path", "Path");
                if (App.strProductname == "HelpDesk")
                {
                    if (File.Exists(App.dataPath + @"HelpDesk\" + exeName))
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + @"\HelpDesk\" + exeName,
                        };
                        string filePathFull = App.dataPath + @"\HelpDesk\" + exeName;
                        startInfo.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        IniFile MyIniFile1 = new IniFile("RPCSettings.ini");
                        // The marker is written before the installer starts, so it is set even if
                        // the start then fails.
                        MyIniFile1.Write("RemoteUpdate", "1", "General Settings");
                        System.Diagnostics.Process.Start(startInfo);
                    }
                    else
                    {
                        Log.WriteErrorLog(" Download error in - InstallHelpDesk");
                    }
                }
                else
                {
                    Log.WriteErrorLog(App.dataPath + @"\RemotePC\" + exeName);
                    if (File.Exists(App.dataPath + @"\RemotePC\" + exeName))
                    {
                        IniFile MyIniFile = new IniFile("RPCSettings.ini");
                        MyIniFile.Write("RemoteUpdate", "1", "General Settings");
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = App.dataPath + @"\RemotePC\" + exeName,
                        };
                        string filePathFull = App.dataPath + @"\RemotePC\" + exeName;
                        startInfo.Arguments = "/SILENT /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
                        System.Diagnostics.Process.Start(startInfo);
                    }
                    else
                    {
                        Log.WriteErrorLog(" Download error in - InstallCalvaBex");
                    }
                }
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(" Exception in - InstallCalvaBex" + ex.ToString());
                Close();
            }

        }
        /// <summary>
        /// Lets the user drag the borderless window; DragMove throws if the button is no longer
        /// pressed, and that is ignored.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception EX) { }
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors. Any error is
        /// logged, application shutdown is requested on the dispatcher, and the connection is
        /// refused. Because it is installed on ServicePointManager, it applies to every HTTPS
        /// request this process makes.
        /// </summary>
        public static bool ValidateServerCertificate(
  object sender,
  System.Security.Cryptography.X509Certificates.X509Certificate certificate,
  System.Security.Cryptography.X509Certificates.X509Chain chain,
  System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    Log.WriteErrorLog("Certificate validation success");
                    return true; // Good certificate.
                }
                else
                {
                    Log.WriteErrorLog("Certificate validation error");
                    // Invoke is synchronous, so a call from a worker thread waits until the
                    // shutdown request has been made.
                    System.Windows.Application.Current?.Dispatcher?.Invoke((Action)(() =>
                    {
                        System.Windows.Application.Current.Shutdown();
                    }));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ ValidateServerCertificate [" + ex.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// Places the window at the bottom right of the work area. The 360 mode uses a fixed
        /// 260-pixel offset instead of the current width; with a work area ending at 1920 and a
        /// width of 300, Left becomes 1620.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
                if (App.b360)
                    this.Left = desktopWorkingArea.Right - 260;
                else
                    this.Left = desktopWorkingArea.Right - this.Width;
                this.Top = desktopWorkingArea.Bottom - this.Height;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ Window_Loaded [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Fetches a JSON version record with a GET request and returns its versionNumber: inside
        /// message for HelpDesk, at the top level otherwise. Any failure, including a certificate
        /// rejection, returns an empty string.
        /// </summary>
        private string GetRPCVersion(string url)
        {
            string strJson = string.Empty;
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(MainWindow.ValidateServerCertificate);
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse();
                Stream datastream = response.GetResponseStream();
                // The response body is read as UTF-8 whatever its declared encoding is.
                Encoding srEncoding = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader sr = new StreamReader(datastream, srEncoding);
                string strCode = sr.ReadToEnd();
                JavaScriptSerializer jscript = new JavaScriptSerializer();
                if (App.strProductname == "HelpDesk")
                {
                    HelpDeskVersionDetails hdVersion = jscript.Deserialize<HelpDeskVersionDetails>(strCode);
                    strJson = hdVersion.message.versionNumber;
                }
                else
                {
                    VersionDetails ser1 = jscript.Deserialize<VersionDetails>(strCode);
                    strJson = ser1.versionNumber;
                }
                response.Close(); sr.Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in - GetRPCVersion --- " + ex.ToString());
            }
            return strJson;
        }

        /// <summary>
        /// Ends the process at once; a download in progress is abandoned and may leave a partial
        /// file.
        /// </summary>
        private void Cancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Environment.Exit(0);
        }
        /// <summary>
        /// Swaps in the hover image for the close button while the pointer is over it.
        /// </summary>
        private void Cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            Cancel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/windows_close-btn-hover_over.png", UriKind.Relative));
        }
        /// <summary>
        /// Restores the normal close button image when the pointer leaves.
        /// </summary>
        private void Cancel_MouseLeave(object sender, MouseEventArgs e)
        {
            Cancel.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/windows_close-btn-hvr.png", UriKind.Relative));
        }

        #region 360
        /// <summary>
        /// Starts an application with a primary token duplicated from this process's token, with
        /// the given working directory. A failed duplication is only logged and the launch is still
        /// tried; a failed CreateProcessAsUser throws with the Win32 error code. The finally block
        /// closes every handle that was opened.
        /// </summary>
        private void CreateProcessAsUser(String strApplicationPath, String strDirpath)
        {
            IntPtr hCurrentProcess = WindowsIdentity.GetCurrent().Token;
            IntPtr hDupedProcess = IntPtr.Zero;
            ProcessUtility.PROCESS_INFORMATION pi = new ProcessUtility.PROCESS_INFORMATION();
            try
            {
                ProcessUtility.SECURITY_ATTRIBUTES sa = new ProcessUtility.SECURITY_ATTRIBUTES();
                // The structure size must be filled in before the native call uses it.
                sa.Length = Marshal.SizeOf(sa);

                if (!ProcessUtility.DuplicateTokenEx
                    (hCurrentProcess,
                    ProcessUtility.GENERIC_ALL_ACCESS,
                    ref sa,
                    (int)ProcessUtility.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                    (int)ProcessUtility.TOKEN_TYPE.TokenPrimary,
                    ref hDupedProcess))
                {
                    Log.WriteErrorLog("DuplicateTokenEx failed while launching Brivedor tray");
                }
                ProcessUtility.STARTUPINFO si = new ProcessUtility.STARTUPINFO();
                // cb must hold the structure's size for the native call to accept it.
                si.cb = Marshal.SizeOf(si);
                si.lpDesktop = "";
                string cmdLine = String.Format("\"{0}\"", strApplicationPath);

                if (!ProcessUtility.CreateProcessAsUser
                        (hDupedProcess,
                        strApplicationPath,
                        string.Empty,
                        ref sa,
                        ref sa,
                        false,
                        0,
                        IntPtr.Zero,
                        strDirpath,
                        ref si,
                        ref pi))
                {
                    // Read right after the failing call, so no other native call can overwrite the
                    // error code.
                    int nError = Marshal.GetLastWin32Error();
                    throw new ApplicationException(
                              String.Format("CreateProcessAsUser Error: {0}", nError));
                }
            }
            finally
            {
                if (pi.hProcess != IntPtr.Zero)
                    ProcessUtility.CloseHandle(pi.hProcess);
                if (pi.hThread != IntPtr.Zero)
                    ProcessUtility.CloseHandle(pi.hThread);
                if (hDupedProcess != IntPtr.Zero)
                    ProcessUtility.CloseHandle(hDupedProcess);
            }
        }
        #endregion

        /// <summary>
        /// Closes the window when the close icon is clicked; any error is logged.
        /// </summary>
        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ CloseIcon_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }
    }
}
