/*
 * Reads the command-line arguments of a WPF process at startup and picks one run mode: an
 * idle-timer instance, a display-driver install or uninstall, an authentication or allow/deny
 * popup, a notification bar, or the main key-entry window. Some modes also fill the static log
 * fields from positional arguments. Settings come from INI files. The second argument is usually
 * base64-decoded into HostDesc, which names both a single-instance mutex and a bring-to-front
 * event. Once the mutex is won, StartProcess opens the chosen window, and that window's Closed
 * handler closes the mutex. Static helpers convert strings to and from base64 when they hold
 * characters outside fixed allowed sets.
 */
using TalroLorCommands;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Globalization;
using ViewerHostKeyPopup.Core;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Used only by StartProcess, to record InstallDisplayDriver=1 when the graphics adapter is
        /// already present; startup code opens its own instances of the same file.
        /// </summary>
        IniFile RpcSettingsIni = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Used in StartProcess to check a window handle read from an INI file: a nonzero process
        /// id means the handle refers to an existing window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        /// <summary>
        /// Path read from Path.INI at startup; modes "1" and "applaunch_vhk" strip two trailing
        /// segments from it to find a base folder.
        /// </summary>
        public static string dataPath = string.Empty;
        /// <summary>
        /// Count of command-line arguments; the branches in Application_Startup choose their
        /// meaning by this count (2, 3 or 4).
        /// </summary>
        public static int NoOfArguements = 0;
        public static bool IsHostkeyPopup = false;
        /// <summary>
        /// Mode selector taken from the first argument; "web" is rewritten to "2" and sets
        /// bLaunchForWeb.
        /// </summary>
        public static string cmdvalue = "2";
        public static string log_connection_type = string.Empty;
        /// <summary>
        /// Defaults to "1" and keeps that value unless a logger mask supplies it.
        /// </summary>
        public static string log_Is_viewer_latest = "1";
        public static string log_host_ip = string.Empty;
        public static string log_username = string.Empty;
        public static string log_machine_id = string.Empty;
        public static string log_viewer_machine_id = string.Empty;
        public static string log_viewer_ip = string.Empty;
        public static string log_viewer_type = string.Empty;
        public static string log_proxy_server = string.Empty;
        public static string log_latency = string.Empty;
        public static string log_connection_ID = string.Empty;
        public static string log_customer_Name = string.Empty;
        public static string log_customer_email = string.Empty;
        public static string log_description = string.Empty;
        public static string log_group_ID = string.Empty;
        public static string log_token = string.Empty;
        public static string log_proxy_topic = string.Empty;
        public static string log_viewer_proxy_topic = string.Empty;
        /// <summary>
        /// The log_ fields are written from positional arguments by the four logger methods below;
        /// this class only writes them.
        /// </summary>
        public static int log_sessioncloserequest = 0;
        public static string log_start_time = string.Empty;
        public static string log_customername = string.Empty;
        public static string log_customeremail = string.Empty;
        public static int log_reconnection_state = 0;
        public static string log_viewermacid = string.Empty;
        public static string log_session_id = string.Empty;
        public static string log_proxy_name = string.Empty;
        public static string log_encode_type = string.Empty;
        /// <summary>
        /// First two letters of the UI culture name, set only when the name is longer than two
        /// characters, e.g. "fr-FR" gives "fr", while the invariant culture's empty name leaves
        /// this empty.
        /// </summary>
        public static string strCulturename = string.Empty;
        public static int log_roundtrip_transfer_value = 0;
        public static int log_encode_time = 0;
        public static int log_capture_time = 0;
        public static int log_host_ping = 0;
        public static int log_viewer_ping = 0;
        public static int log_ping_result = 0;
        /// <summary>
        /// Decoded second argument; it is appended to the mutex name and to the bring-front event
        /// name, so launches with the same value share one running instance.
        /// </summary>
        public static string HostDesc = String.Empty;
        public static string hostMacID = string.Empty;
        /// <summary>
        /// For mode "25", the raw second argument; it replaces HostDesc as the key of the mutex
        /// name.
        /// </summary>
        public static string strViewerMacIDForCmdline = String.Empty;
        public static bool bLaunchForWeb = false;
        public static bool bShowCmdPopup = false;
        public static bool bForPopup = false;
        /// <summary>
        /// Folder of the running assembly without a trailing backslash; DriverPath is built under
        /// it.
        /// </summary>
        public static string InstallPath = string.Empty;
        public static string Version = "7.6.43";
        public static bool bInstant = false;
        public static bool bAlwaysOn = false;
        public static bool bWLAllowed = false;
        public static string windowsUsername = string.Empty;
        public static string windowsPassword = string.Empty;
        public static string user = string.Empty;
        public static string MacIdForPerformanceCodec = string.Empty;
        public static string EventPrefix = string.Empty;
        /// <summary>
        /// Logger mode names compared with cmdvalue in Application_Startup; SCHEDULER_IDLE_TIMER is
        /// also used as its own mutex name.
        /// </summary>
        public static string OTA_SESSION_LOGGER = "attended_session_logger";
        public static string HD_SESSION_LOGGER = "hd_session_logger";
        public static string SESSION_LOGGER = "session_logger";
        public static string END_SESSION_LOGGER = "end_session_logger";
        public static string SCHEDULER_IDLE_TIMER = "scheduler_idle_timer";
        /// <summary>
        /// Restart modes store the second argument as log_proxy_topic, and StartProcess creates the
        /// main window for them without showing it.
        /// </summary>
        public static string MACHINE_RESTART = "8";
        public static string MACHINE_RESTART_SAFE_MODE = "9";
        public static int SESSION_RECONNECTED = 1;
        /// <summary>
        /// Set for modes "11" and "25"; StartProcess then opens the authentication popup instead of
        /// the main window.
        /// </summary>
        private bool showAuthenticationPopup = false;
        /// <summary>
        /// Set for mode "15"; StartProcess then opens the allow/deny confirmation.
        /// </summary>
        private bool allowdeny = false;
        /// <summary>
        /// Main window; the bring-front thread and the Closed handler in StartProcess both reach it
        /// through this field.
        /// </summary>
        public MainWindow vhkp;
        public BlankHostScreenPopUpDialog ObjBhsDialog;
        public static bool IsInstallDriver = false;
        public static bool IsSilentInstallDriver = false;
        public static bool IsUnstallDriver = false;
        public static string DriverPath;

        public HelpDeskAuthenticatePopUp hdap;
        public AllowDenyConfirmation adc;
        public InterProcessCommunication interProcessComm;

        /// <summary>
        /// Window handle parsed from RPCSettings.ini in mode "1"; when valid it becomes the owner
        /// of the main window.
        /// </summary>
        IntPtr CompactUIHandle = IntPtr.Zero;

        //Performance Codec setting monitoring
        public static string pathForPVCodecJson = string.Empty;
        /// <summary>
        /// Settings file path built in Application_Startup; "settings.json" for mode "1", or
        /// "settings_&lt;MacIdForPerformanceCodec&gt;.json" for "applaunch_vhk".
        /// </summary>
        public static string Settings_PVCodecpath = string.Empty;
        /// <summary>
        /// True only when the settings file already existed at startup.
        /// </summary>
        public static bool bWriteInJson = false;
        private IniFile ini = new IniFile("Path.INI");
        /// <summary>
        /// Runs as the WPF Startup handler. Order matters: product defaults and INI values are set
        /// first, then cmdvalue and the argument-count branches set flags, then HostDesc is
        /// decoded, and only then is the mutex name built from it. Any uncaught exception lands in
        /// the outer catch, which logs it and exits with code 0.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string strValid = String.Empty;
            Mutex mutex = null;
            bool createdNew = true;
            string mutex_name = String.Empty;

            // Defaults for the product; the event prefix can be replaced from RPCSettings.ini a
            // few lines below.
            ProductInfo.PrefixForGlobalEvents = "HD";
            ProductInfo.Name = "HelpDesk";
            ProductInfo.ImagePrefix = "HD";
            ProductInfo.ProductType = ProductTypeEnum.HelpDesk;
            try
            {
                try
                {
                    // Clears cached culture data so that culture values read afterwards reflect
                    // current system settings; a failure here is ignored.
                    System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
                    System.Globalization.CultureInfo.CurrentUICulture.ClearCachedData();
                }
                catch (Exception ) { }

                dataPath = ini.Read("path", "Path");

                try
                {
                    // The fourth argument; with fewer than four arguments the index exception is
                    // caught and logged, and MacIdForPerformanceCodec stays empty.
                    MacIdForPerformanceCodec = e.Args[3];
                }
                catch(Exception ex)
                {
                    Log.WriteLogFile("Exception @ MACIDCodec: "+ex.ToString());
                }

                // Strips the file name from the assembly location, e.g. "C:\Dir\App.exe" gives
                // InstallPath "C:\Dir".
                String locationpath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                locationpath = locationpath.TrimEnd('\\');

                InstallPath = locationpath.Substring(0, locationpath.LastIndexOf('\\') + 1);
                InstallPath = InstallPath.TrimEnd('\\');
                DriverPath = Path.Combine(InstallPath, "BlankHostScreenDriver");

                IniFile RPCSettingsIni = new IniFile("RPCSettings.ini");
                string cultureName = RPCSettingsIni.Read("CultureInfo", "General Settings");
                string eventPrefix = RPCSettingsIni.Read("EventPrefix", "General Settings");
                if (!string.IsNullOrEmpty(eventPrefix))
                {
                    ProductInfo.PrefixForGlobalEvents = eventPrefix;
                }
                // An empty culture name gives the invariant culture; an unknown name throws, which
                // the outer catch turns into a logged exit.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);

                strValid = CultureInfo.CurrentUICulture.Name;
                if (strValid.Length > 2)
                {
                    strCulturename = strValid.Substring(0, 2);
                }

                // Builds a single log line holding all arguments separated by spaces.
                NoOfArguements = e.Args.Length;
                string CommandLinePara = "Command Line Para :";
                try
                {
                    for (int i = 0; i < NoOfArguements; i++)
                    {
                        CommandLinePara = CommandLinePara + " " + e.Args[i].ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Commdpara : " + ex.ToString()); 
                }
                    Log.WriteLogFile(CommandLinePara);
                Log.WriteLogFile("PrefixForGlobalEvents : " + ProductInfo.PrefixForGlobalEvents+ "  || INI Read eventPrefix : " + eventPrefix);
                string processName = Process.GetCurrentProcess().MainModule.FileName;
                string file = processName.Substring(processName.LastIndexOf('\\') + 1);


                DarkModeMethods.GetInstance.DarkAndLightMode();

                // With no arguments at all this throws, and the outer catch logs it and exits.
                cmdvalue = e.Args[0];
                Log.WriteLogFile("cmdvalue : " + cmdvalue);
                try
                {
                    // The idle timer runs under its own named mutex, so a second launch only logs
                    // and leaves. In both cases the process exits as soon as the SystemIdleTimer
                    // constructor returns.
                    if (String.Equals(cmdvalue, SCHEDULER_IDLE_TIMER))
                    {
                        mutex = new Mutex(true, SCHEDULER_IDLE_TIMER, out createdNew);
                        if (createdNew)
                        {
                            SystemIdleTimer systemIdleTimer = new SystemIdleTimer();
                        }
                        else
                        {
                            Log.WriteLogFile("Already one Scheduler Idle Timer Instance is running, so closing the new instance");
                        }
                        System.Environment.Exit(0);
                        Application.Current.Shutdown();
                    }
                    // Two levels up from dataPath, e.g. "C:\Data\App\x.ini" gives strinipath
                    // "C:\Data\App" and ProgramdataORTemp "C:\Data". If dataPath has no backslash,
                    // Substring throws and the empty catch below leaves both settings paths empty.
                    if (cmdvalue == "1" || cmdvalue == "applaunch_vhk" )
                    {
                        string strinipath = dataPath.Substring(0, dataPath.LastIndexOf("\\"));
                        string ProgramdataORTemp = strinipath.Substring(0, strinipath.LastIndexOf("\\"));
                        Log.WriteLogFile("inifilelocationpath : " + strinipath);
                        Log.WriteLogFile("ProgramdataORTemp : " + ProgramdataORTemp);

                        if(cmdvalue == "1")
                        {
                            pathForPVCodecJson = ProgramdataORTemp + "\\CalvaBex Performance Viewer\\";
                            Settings_PVCodecpath = pathForPVCodecJson + "settings.json";
                        }
                        // For "applaunch_vhk", the per-MAC settings file sits under the common
                        // application data folder when the base folder is that folder; otherwise
                        // its folder comes from PerformanceViewer.INI.
                        if (cmdvalue == "applaunch_vhk")
                        {
                            string ProgramData_folderpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            if (ProgramdataORTemp == ProgramData_folderpath)
                            {
                                pathForPVCodecJson = ProgramdataORTemp + "\\CalvaBex Performance Viewer\\";
                                Settings_PVCodecpath = pathForPVCodecJson + "settings_" + MacIdForPerformanceCodec + ".json";
                            }
                            else
                            {
                                IniFile pviniFile = new IniFile("PerformanceViewer.INI");

                                // Set the destination folder path to save the file //
                                pathForPVCodecJson = pviniFile.Read("perfpath", "Path");
                                // The MAC id comes from the fourth argument, so an empty id gives
                                // "settings_.json".
                                Settings_PVCodecpath = pathForPVCodecJson + "settings_" + MacIdForPerformanceCodec + ".json";
                            }
                        }
                        
                        Log.WriteLogFile("settingsjsonpath : " + Settings_PVCodecpath);
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            bWriteInJson = true;
                        }
                    }
                }
                catch (Exception ) { }
                // "10" shows the driver dialog, "INSTALL" also sets the silent flag, and
                // "UNINSTALL" removes the driver; StartProcess checks these flags before any
                // others.
                if (cmdvalue == "10" || cmdvalue == "INSTALL")
                {
                    IsInstallDriver = true;
                    if (cmdvalue == "INSTALL")
                    {
                        IsSilentInstallDriver = true;
                    }
                }
                if (cmdvalue == "UNINSTALL")
                {
                    IsUnstallDriver = true;
                }
                // With two arguments, "web" becomes mode "2" and the second argument is decoded
                // into HostDesc. A decoding failure is swallowed here because HostDesc is decoded
                // again below.
                if (NoOfArguements == 2)
                {
                    try
                    {
                        IsHostkeyPopup = false;
                        cmdvalue = e.Args[0];
                        if (cmdvalue == "web")
                        {
                            cmdvalue = "2";
                            bLaunchForWeb = true;
                        }
                        DecryptPasswords(e.Args[1], ref HostDesc); 
                    }
                    catch (Exception ) { }
                    
                    // Mode "25" keeps the raw second argument as the viewer id that keys the
                    // mutex.
                    if(cmdvalue == "25")
                    {
                        strViewerMacIDForCmdline = e.Args[1];
                        Log.WriteLogFile("Host id sent " + strViewerMacIDForCmdline);
                    }
                }
                // With two "web" arguments, bLaunchForWeb is already true, so the last branch does
                // not put "web" back into cmdvalue.
                if (NoOfArguements == 1 && e.Args[0] == "web")
                {
                    cmdvalue = "2";
                    bLaunchForWeb = true;
                }
                else if (NoOfArguements == 1)
                {
                    IsHostkeyPopup = true;
                }
                else if (!bLaunchForWeb)
                {
                    cmdvalue = e.Args[0];
                }

                //Show popup when user select Remote action command
                if (NoOfArguements == 3)
                {
                    if (cmdvalue == "RemoteCommand" || cmdvalue == "RemoteFileTransfer")
                    {
                        bShowCmdPopup = true;
                        this.StartupUri = new System.Uri("NotificationBar.xaml", UriKind.Relative);
                        DecryptPasswords(e.Args[1], ref HostDesc); 
                        bForPopup = true;
                        return;
                    }
                    else
                    {
                        DecryptPasswords(e.Args[1], ref HostDesc);
                        // The third argument picks the connection style; any other value leaves
                        // both flags false.
                        if (e.Args[2].Trim() == "AlwaysON")
                        {
                            bAlwaysOn = true;
                        }
                        else if (e.Args[2].Trim() == "Instant")
                        {
                            bInstant = true;
                        }
                    } 
                }

                if (NoOfArguements == 4)
                {
                    // With four arguments the fourth is stored twice: as MacIdForPerformanceCodec
                    // above and as hostMacID here.
                    hostMacID = e.Args[3];
                }

                try
                {
                    // Decodes the second argument for every argument count. With a single argument
                    // the index exception is logged and HostDesc stays empty, so the mutex name is
                    // just its prefix.
                    DecryptPasswords(e.Args[1], ref HostDesc);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Logger : Exception @ Decryption HostDesc " + ex?.Message);
                }

                //Logger
                if (cmdvalue == "11" || cmdvalue == "25")
                {
                    showAuthenticationPopup = true;
                }
                else if (cmdvalue == "15")
                {
                    allowdeny = true;
                }
                else if (String.Equals(cmdvalue, SESSION_LOGGER))
                {
                    //VHKP.exe session_logger conn_type|username|machine_id|viewer_ip|viewer_type|proxy_server|latency
                    UnattendedSessionLogger(e);
                }
                else if (String.Equals(cmdvalue, HD_SESSION_LOGGER))
                {
                    HelpdeskSessionLogger(e);
                }
                else if (String.Equals(cmdvalue, OTA_SESSION_LOGGER))
                {
                    OTASessionLogger(e);
                }
                else if (String.Equals(cmdvalue, END_SESSION_LOGGER))
                {
                    UnattendedEndSessionLogger(e);
                }
                else if (String.Equals(cmdvalue, MACHINE_RESTART))
                {
                    try
                    {
                        log_proxy_topic = e.Args[1];
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("RESTART : Exception  : " + ex?.Message);
                    }
                }
                else if (String.Equals(cmdvalue, MACHINE_RESTART_SAFE_MODE))
                {
                    try
                    {
                        log_proxy_topic = e.Args[1];
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("RESTART : Exception  : " + ex?.Message);
                    }
                }
                // Mutex name is a fixed prefix plus HostDesc. For mode "25" a different prefix
                // plus the viewer id is used, so one window runs per host or per viewer id.
                mutex_name = "HelpDesk_ViewerKeyPopup" + HostDesc;
                if (cmdvalue == "25")
                {
                    mutex_name = "CMDLine_ViewerKeyPopup" + strViewerMacIDForCmdline;
                }
                Log.WriteLogFile("Mutex name = " + mutex_name);
                // With initiallyOwned true, the mutex is owned only when this call creates it;
                // otherwise another instance already holds the name and this process exits.
                mutex = new Mutex(true, mutex_name, out createdNew);
                if (createdNew)
                {
                    // Background STA thread, so it does not keep the process alive after the UI
                    // closes.
                    Thread hostkeypopupbringfront = new Thread(new ThreadStart(HostKeyPopUpBringFrontThread));
                    hostkeypopupbringfront.IsBackground = true;
                    hostkeypopupbringfront.SetApartmentState(ApartmentState.STA);
                    hostkeypopupbringfront.Start();
                    StartProcess(e, mutex);
                }
                else
                {
                    Log.WriteLogFile("Already one instance running, so closing the new instance");
                    System.Environment.Exit(0);
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Exception @ Application Startup [" + ex.ToString() + "]");
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// The second argument is a '|'-separated mask. Each entry other than "0" takes the next
        /// positional argument, starting at index 2, into a fixed field in mask order. Example:
        /// mask "1|0|1|0|0|0|0|0|0|0" with arguments u1 and v1 gives log_username=u1 and
        /// log_viewer_ip=v1. A mask with fewer than ten entries, or fewer arguments than set
        /// entries, throws, and the catch logs and exits.
        /// </summary>
        private void UnattendedSessionLogger(StartupEventArgs e)
        {
            try
            {
                int i = 2;
                string[] para = e.Args[1].Split('|');
                if (para[0] != "0")
                {
                    log_username = e.Args[i];
                    i++;
                }
                if (para[1] != "0")
                {
                    log_machine_id = e.Args[i];
                    i++;
                }
                if (para[2] != "0")
                {
                    log_viewer_ip = e.Args[i];
                    i++;
                }
                if (para[3] != "0")
                {
                    log_viewer_type = e.Args[i];
                    i++;
                }
                if (para[4] != "0")
                {
                    log_proxy_server = e.Args[i];
                    i++;
                }
                if (para[5] != "0")
                {
                    log_latency = e.Args[i];
                    i++;
                }
                if (para[6] != "0")
                {
                    log_Is_viewer_latest = e.Args[i];
                    i++;
                }
                if (para[7] != "0")
                {
                    log_connection_type = e.Args[i];
                    i++;
                }
                if (para[8] != "0")
                {
                    log_viewer_machine_id = e.Args[i];
                    i++;
                }
                if (para[9] != "0")
                {
                    log_viewermacid = e.Args[i];
                    i++;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("LOGGER : Exception @ application_startup : " + ex?.Message);
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Same mask scheme with fifteen entries for end-of-session values. Numeric entries go
        /// through Int32.Parse, so a non-numeric value throws, and the catch logs it and exits.
        /// Entries masked with "0" keep their defaults (0 or empty).
        /// </summary>
        private void UnattendedEndSessionLogger(StartupEventArgs e)
        {
            try
            {
                int i = 2;
                string[] para = e.Args[1].Split('|');
                if (para[0] != "0")
                {
                    log_session_id = e.Args[i];
                    i++;
                }
                if (para[1] != "0")
                {
                    log_encode_time = Int32.Parse(e.Args[i]);
                    i++;
                }
                if (para[2] != "0")
                {
                    log_capture_time = Int32.Parse(e.Args[i]);
                    i++;
                }
                if (para[3] != "0")
                {
                    log_roundtrip_transfer_value = Int32.Parse( e.Args[i]);
                    i++;
                }
                if (para[4] != "0")
                {
                    log_ping_result = Int32.Parse(e.Args[i]);
                    i++;
                }
                if (para[5] != "0")
                {
                    log_proxy_name = e.Args[i];
                    i++;
                }
                if (para[6] != "0")
                {
                    log_host_ping = Int32.Parse(e.Args[i]);
                    i++;
                }
                if (para[7] != "0")
                {
                    log_viewer_ping = Int32.Parse(e.Args[i]);
                    i++;
                }
                if (para[8] != "0")
                {
                    log_connection_type = e.Args[i];
                    i++;
                }
                if (para[9] != "0")
                {
                    log_encode_type = e.Args[i];
                    i++;
                }
                if (para[10] != "0")
                {
                    log_viewer_machine_id = e.Args[i];
                    i++;
                }
                if (para[11] != "0")
                {
                    log_reconnection_state = Int32.Parse(e.Args[i]);
                    i++;
                }
                //hdviewertopic
                if (para[12] != "0")
                {
                    log_viewer_proxy_topic = e.Args[i];
                    i++;
                }
                //sessioncloserequest
                if (para[13] != "0")
                {
                    log_sessioncloserequest = Int32.Parse(e.Args[i]);
                    i++;
                }
                //viewermacid
                if (para[14] != "0")
                {
                    log_viewermacid = e.Args[i];
                    i++;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("LOGGER : END_SESSION @ application_startup : " + ex?.Message);
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Same mask scheme with fourteen entries. The order differs from the unattended logger:
        /// entry 6 is the viewer machine id and entry 13 is log_Is_viewer_latest.
        /// </summary>
        private void HelpdeskSessionLogger(StartupEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Logger : HelpDesk session logger called");

                int i = 2;
                string[] para = e.Args[1].Split('|');
                if (para[0] != "0")
                {
                    log_username = e.Args[i];
                    i++;
                }
                if (para[1] != "0")
                {
                    log_machine_id = e.Args[i];
                    i++;
                }
                if (para[2] != "0")
                {
                    log_viewer_ip = e.Args[i];
                    i++;
                }
                if (para[3] != "0")
                {
                    log_viewer_type = e.Args[i];
                    i++;
                }
                if (para[4] != "0")
                {
                    log_proxy_server = e.Args[i];
                    i++;
                }
                if (para[5] != "0")
                {
                    log_latency = e.Args[i];
                    i++;
                }      
                if (para[6] != "0")
                {
                    log_viewer_machine_id = e.Args[i];
                    i++;
                }
                if (para[7] != "0")
                {
                    log_proxy_topic = e.Args[i];
                    i++;
                }
                if (para[8] != "0")
                {
                    log_group_ID = e.Args[i];
                    i++;
                }
                if (para[9] != "0")
                {
                    log_start_time = e.Args[i];
                    i++;
                }
                if (para[10] != "0")
                {
                    log_customername = e.Args[i];
                    i++;
                }
                if (para[11] != "0")
                {
                    log_customeremail = e.Args[i];
                    i++;
                }
                if (para[12] != "0")
                {
                    log_connection_type = e.Args[i];
                    i++;
                }
                if (para[13] != "0")
                {
                    log_Is_viewer_latest = e.Args[i];
                    i++;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("LOGGER : Exception @ application_startup : " + ex?.Message);
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Same mask scheme with nine entries, in the same order as the first nine of the
        /// unattended logger.
        /// </summary>
        private void OTASessionLogger(StartupEventArgs e)
        {
            try
            {
                int i = 2;
                string[] para = e.Args[1].Split('|');
                if (para[0] != "0")
                {
                    log_username = e.Args[i];
                    i++;
                }
                if (para[1] != "0")
                {
                    log_machine_id = e.Args[i];
                    i++;
                }
                if (para[2] != "0")
                {
                    log_viewer_ip = e.Args[i];
                    i++;
                }
                if (para[3] != "0")
                {
                    log_viewer_type = e.Args[i];
                    i++;
                }
                if (para[4] != "0")
                {
                    log_proxy_server = e.Args[i];
                    i++;
                }
                if (para[5] != "0")
                {
                    log_latency = e.Args[i];
                    i++;
                }
                if (para[6] != "0")
                {
                    log_Is_viewer_latest = e.Args[i];
                    i++;
                }
                if (para[7] != "0")
                {
                    log_connection_type = e.Args[i];
                    i++;
                }
                if (para[8] != "0")
                {
                    log_viewer_machine_id = e.Args[i];
                    i++;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("LOGGER : Exception @ application_startup : " + ex?.Message);
                System.Environment.Exit(0);
            }
        }
        /// <summary>
        /// Waits on a named manual-reset event whose name ends with HostDesc, so another process
        /// can raise this instance's window by signalling that name. Each signal posts work to the
        /// UI dispatcher at ContextIdle priority that makes the main window topmost and gives
        /// keyboard focus to NewHKey.
        /// </summary>
        public void HostKeyPopUpBringFrontThread()
        {
            try
            {

                EventWaitHandle hostKeyPopUpBringFrontEvt =
                        new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.HOST_KEY_POPUP_BRING_FRONT + HostDesc);
                while (true)
                {
                    Log.WriteLogFile("In HostKeyPopUpBringFrontThread waiting for event .....");
                    hostKeyPopUpBringFrontEvt.WaitOne();
                    // A manual-reset event stays signalled until reset; without this Reset,
                    // WaitOne would return at once and the loop would spin.
                    hostKeyPopUpBringFrontEvt.Reset();
                    Log.WriteLogFile("In HostKeyPopUpBringFrontThread got  event .....!");
                    this.Dispatcher.BeginInvoke(
                        new System.Action(() =>
                        {
                            vhkp.Topmost = true;
                            vhkp.NewHKey.Focus();
                            Keyboard.Focus(vhkp.NewHKey);
                        }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, so later signals are not handled for the rest of
                // the process.
                Log.WriteLogFile("Exception @ HostKeyPopUPBringFrontThread [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Chooses the window in this priority order: silent install, install dialog, uninstall,
        /// authentication popup, allow/deny, main window. Each window's Closed handler closes the
        /// mutex handle; the silent install and uninstall branches exit the process directly.
        /// </summary>
        private void StartProcess(StartupEventArgs e, Mutex mutex)
        {
            // Silent install runs without showing the dialog. It installs the driver only when the
            // adapter is missing; otherwise it writes InstallDisplayDriver=1 to RPCSettings.ini.
            // Then the process exits.
            if (IsSilentInstallDriver)
            {
                ObjBhsDialog = new BlankHostScreenPopUpDialog();
                if (!ObjBhsDialog.IsGraphicsAdapterInstalled())
                {
                    Log.WriteLogFile("BHS : 1 : Calvabex Graphics Adapter driver not installed so will install now");
                    ObjBhsDialog.DriverPath = DriverPath;
                    ObjBhsDialog.IsUninstallDriver = false;
                    ObjBhsDialog.ExecuteBlankHostScreenDriverInstall(DriverPath, false);
                }
                else
                {
                    Log.WriteLogFile("BHS : 1 : Skip driver installation.");
                    RpcSettingsIni.Write("InstallDisplayDriver", "1", "General Settings");
                }
                ObjBhsDialog.Close();
                ObjBhsDialog.Closed += delegate (object sender2, EventArgs args)
                {
                    mutex.Close();
                };
                Environment.Exit(0);
            }
            else if (IsInstallDriver)
            {
                ObjBhsDialog = new BlankHostScreenPopUpDialog();
                ObjBhsDialog.DriverPath = DriverPath;
                ObjBhsDialog.Show();
                ObjBhsDialog.Closed += delegate (object sender2, EventArgs args)
                {
                    mutex.Close();
                };
            }
            else if (IsUnstallDriver)
            {
                ObjBhsDialog = new BlankHostScreenPopUpDialog();
                ObjBhsDialog.DriverPath = DriverPath;
                ObjBhsDialog.IsUninstallDriver = true;
                ObjBhsDialog.ExecuteBlankHostScreenDriverUnInstall(DriverPath);
                ObjBhsDialog.Close();
                ObjBhsDialog.Closed += delegate (object sender2, EventArgs args)
                {
                    mutex.Close();
                };
                Environment.Exit(0);
            }
            else if (showAuthenticationPopup)
            {
                try
                {
                    Log.WriteLogFile("Starting authentication popup");
                    hdap = new HelpDeskAuthenticatePopUp();
                    hdap.Show();
                    hdap.Closed += delegate (object sender2, EventArgs args)
                    {
                        mutex.Close();
                    };
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ startprocess : HelpDeskAuthenticatePopUp " + ex.ToString());
                }
            }
            else if (allowdeny)
            {
                adc = new AllowDenyConfirmation();
                adc.Show();
                adc.Closed += delegate (object sender2, EventArgs args)
                {
                    mutex.Close();
                };
            }
            else
            {
                vhkp = new MainWindow();
                // Restart modes "8" and "9" create the main window without showing it, but the
                // Closed handler below is still attached.
                if (cmdvalue == "8" || cmdvalue == "9")
                {
                    Log.WriteLogFile("Not showing Main window , since it's launched for restart");
                }
                else
                {
                    if (cmdvalue == "1")
                    {
                        try
                        {
                            // Mode "1" reads a window handle stored as a decimal string. When it
                            // parses and belongs to a live process, that window becomes the owner,
                            // so the main window centres over it. This process id is then sent to
                            // it through InterProcessCommunication. A failed parse leaves
                            // processId 0 and skips all of this.
                            IniFile RPCSetingsIni = new IniFile("RPCSettings.ini");
                            string CompactUIHwnd = RPCSetingsIni.Read("CompactUIHandle", "General Settings");
                            int processId = 0;
                            long ptr;

                            if (long.TryParse(CompactUIHwnd, out ptr))
                            {
                                CompactUIHandle = new IntPtr(ptr);
                                GetWindowThreadProcessId(CompactUIHandle, out processId);
                            }
                            
                            if (processId != 0)
                            {
                                WindowInteropHelper wih = new WindowInteropHelper(vhkp);

                                wih.Owner = CompactUIHandle;
                                vhkp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                interProcessComm = new InterProcessCommunication(CompactUIHandle);
                                int id = Process.GetCurrentProcess().Id;
                                interProcessComm.SendMessage(1, 1, id);//To CompactUI from Viewerhostkeypopup ownership and id
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ VHKP window Assigning Ownership to CompactUI : " + ex.Message);
                        }
                    }
                    vhkp.Show();
                    Keyboard.Focus(vhkp.NewHKey);
                }
                // Closing the main window closes the mutex and ends the process.
                vhkp.Closed += delegate (object sender2, EventArgs args)
                {
                    mutex.Close();
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                };
                // The window state goes to Minimized and, after a 100 ms pause on the UI thread,
                // back to Normal.
                vhkp.WindowState = System.Windows.WindowState.Minimized;
                //Sleep for 100 millisecs
                Thread.Sleep(100);
                vhkp.WindowState = System.Windows.WindowState.Normal;
            }
        }
        /// <summary>
        /// The encoded value also serves as an INI section name. If "flag5" in that section is
        /// missing or "0", the value is base64-decoded once, and decoded again only when "flag5" or
        /// "UnicodeHD" in the decoded value's section is "1". Any other flag5 value always decodes
        /// twice. Example: "YWJj" with no INI entries gives "abc". Input that is not valid base64
        /// throws FormatException to the caller.
        /// </summary>
        public static void DecryptPasswords(string encPwd, ref string decPwd)
        {
            IniFile Ini = new IniFile("RPCSettings.ini");

            string strflag5 = Ini.Read("flag5", encPwd);
            string strBase64Decoded = String.Empty;

            if (strflag5 == "0" || String.IsNullOrEmpty(strflag5))
            {
                var base64EncodedBytes = System.Convert.FromBase64String(encPwd);
                decPwd = Encoding.UTF8.GetString(base64EncodedBytes);

                string strflag5Decoded = Ini.Read("flag5", decPwd);
                string StrUnicodeHD = Ini.Read("UnicodeHD", decPwd);

                if (strflag5Decoded == "1" || StrUnicodeHD == "1")
                {
                    decPwd = ConvertFromBase64(decPwd);
                }
            }
            else
            {
                var base64EncodedBytes = System.Convert.FromBase64String(encPwd);
                strBase64Decoded = Encoding.UTF8.GetString(base64EncodedBytes);
                decPwd = ConvertFromBase64(strBase64Decoded);
            }
        }

        public static string ConvertFromBase64(string machineName)
        {
            String strValid = string.Empty;
            try
            {
                if (IsBase64Encoded(machineName))
                {
                    String textToDecode = machineName.Trim().Replace(' ', '+');
                    if (textToDecode.Length % 4 > 0)
                        textToDecode = textToDecode.PadRight(textToDecode.Length + 4 - textToDecode.Length % 4, '=');

                    byte[] data = Convert.FromBase64String(textToDecode);
                    strValid = Encoding.UTF8.GetString(data);

                    if (strValid == string.Empty || strValid.Contains("\uEBB5") || strValid.Contains("�"))
                    {
                        strValid = System.Web.HttpUtility.UrlDecode(machineName);
                    }
                }
                else
                {
                    strValid = machineName;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Error while converting from base64 to special character in CheckForBase64Encoding(). Error : " + ex?.Message);
            }
            return strValid;
        }

        /// <summary>
        /// True when the trimmed length, spaces included, is a multiple of four and the text
        /// without spaces holds only base64 characters followed by at most three '='. An empty
        /// string passes; a null input throws inside the try and gives false.
        /// </summary>
        private static bool IsBase64Encoded(string machineName)
        {
            try
            {
                string tempValue = machineName.Trim();
                string strWithOutSpace = tempValue.Replace(" ", string.Empty);

                return (tempValue.Length % 4 == 0) && Regex.IsMatch(strWithOutSpace, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
            }
            catch
            {
                return false;
            }
        }

        //Converting HostKey to base64 in case of special character(pass key)
        public static string ConvertToBase64ForPK(string HostKey)
        {
            // Example: "abc" is returned as is, while "é" becomes "w6k=", the base64 of its UTF-8
            // bytes C3 A9.
            if (IsSpecialCharacterForPK(HostKey))
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostKey));
            }
            else
            {
                return HostKey;
            }
        }

        /// <summary>
        /// True when the key does not fully match the allowed-character pattern, contains '|', or
        /// holds any OtherLetter character or letter with diacritics. Because the check sits inside
        /// the loop, an empty key returns false even though it fails the pattern.
        /// </summary>
        public static bool IsSpecialCharacterForPK(string PK)
        {
            bool bContainsUniqueChar = false;
            bool hasSpecialCharacter = false;
            Regex regex = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!regex.IsMatch(PK))
            {
                bContainsUniqueChar = true;
            }
            foreach (char c in PK.ToCharArray())
            {
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || bContainsUniqueChar || IsLetterWithDiacritics(c) || PK.Contains("|"))
                {
                    hasSpecialCharacter = true;
                    break;
                }
                else
                {
                    hasSpecialCharacter = false;
                }
            }
            return hasSpecialCharacter;
        }

        /// <summary>
        /// Example: "Office-PC 2" uses only allowed characters and is returned unchanged; "PC#1"
        /// contains '#', so its UTF-8 bytes are base64-encoded.
        /// </summary>
        public static string ConvertToBase64(string HostDes)
        {
            if (IsSpecialCharacter(HostDes))
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostDes));
            }
            else
            {
                return HostDes;
            }
        }

        /// <summary>
        /// Decomposes the character with FormD and accepts a base letter followed only by
        /// non-spacing marks, e.g. 'é' becomes 'e' plus U+0301 and gives true; plain 'e' stays one
        /// character and gives false.
        /// </summary>
        private static bool IsLetterWithDiacritics(char c)
        {
            string s = c.ToString().Normalize(NormalizationForm.FormD);
            if (s.Length > 1 && Char.IsLetter(s[0]))
            {
                return s.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
            }
            return false;
        }

        /// <summary>
        /// Allowed characters are ASCII letters, digits, underscore, space, apostrophe and hyphen.
        /// Anything else, or any OtherLetter or accented letter, gives true. An empty string gives
        /// false, because the loop never runs.
        /// </summary>
        private static bool IsSpecialCharacter(string hostDes)
        {
            bool bContainsUniqueChar = false;
            bool hasSpecialCharacter = false;
            var regex = new Regex(@"^[a-zA-Z0-9_ '-]+$");
            if (!regex.IsMatch(hostDes))
            {
                bContainsUniqueChar = true;
            }
            foreach (char c in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || bContainsUniqueChar || IsLetterWithDiacritics(c))
                {
                    hasSpecialCharacter = true;
                    break;
                }
                else
                {
                    hasSpecialCharacter = false;
                }
            }
            return hasSpecialCharacter;
        }
    }
}
