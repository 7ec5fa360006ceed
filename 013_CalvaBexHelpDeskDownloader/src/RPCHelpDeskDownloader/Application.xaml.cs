/*
 * Holds the startup logic for a WPF downloader. Application_Startup picks a data folder, maps a
 * single command-line keyword to one static mode flag and a per-mode log file name, and takes a
 * named system-wide mutex chosen by product and mode. It then applies a UI culture from the
 * settings file, mirrors Path.INI into a legacy folder, and shows or hides MainWindow, or kills a
 * duplicate process. Log appends timestamped lines to dataPath + Logname, so dataPath must be set,
 * and Logname chosen, before messages land in the intended file. GetOSName maps the running
 * Windows version to a name string, which startup uses to gate one mode.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Threading;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Linq;
using System.Reflection;

namespace RPCDownloader
{
    /// <summary>
    /// Static logging helpers. Both overloads swallow every exception, so a logging failure never
    /// interrupts the caller.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Appends one line of the form "timestamp: source; message" to a fixed file name under
        /// dataPath. It ignores Logname, so these entries don't follow the per-mode log file chosen
        /// at startup. The writer opens in append mode, creating the file if it is absent, and any
        /// failure, including a missing folder, is silently dropped.
        /// </summary>
        public static void WriteErrorLog(Exception ex)
        {
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(App.dataPath + "\\" + "RPCDownloaderLogFile.txt", true); ;
                sw.WriteLine(DateTime.Now.ToString() + ": " + ex.Source.ToString().Trim() + "; " + ex.Message.ToString().Trim());
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends "Data Time: &lt;now&gt; --&gt; message" to dataPath + Logname. The two are
        /// joined with no separator, so dataPath must end with a backslash. Before appending to an
        /// existing file it caps the size: over 1 MiB, only the last 512 KiB are kept.
        /// </summary>
        public static void WriteErrorLog(string sExceptionName)
        {
            try
            {
                StreamWriter sw = null;
                try
                {
                    // A missing file is simply created; the size check below only runs when there
                    // is an existing file to trim.
                    if (!File.Exists(App.dataPath + App.Logname))
                    {
                        sw = new StreamWriter(App.dataPath + App.Logname);
                    }
                    else
                    {
                        try
                        {
                            // ReadWrite sharing lets the trim proceed while another handle has the
                            // file open. If opening still fails, the empty catch below skips the
                            // trim and the append is tried anyway.
                            using (FileStream fs = new FileStream(App.dataPath + App.Logname, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // 1048576 bytes is 1 MiB and the kept size 524288 is half of that,
                                // so a trim roughly halves the file and leaves room for growth
                                // before the next trim.
                                if (fs != null && fs.Length > 1048576)
                                {
                                    const int size = 524288;

                                    using (MemoryStream ms = new MemoryStream(size))
                                    {
                                        // Worked example: for a 1,200,000-byte file the seek lands
                                        // at 1,200,000 - 524,288 = 675,712. The read copies the
                                        // final 524,288 bytes into the buffer, SetLength cuts the
                                        // file to 524,288 bytes, and CopyTo writes the saved tail
                                        // over the start, leaving only the newest half megabyte.
                                        // The cut point is byte-based and can fall inside a line.
                                        fs.Seek((-1) * size, SeekOrigin.End);

                                        byte[] bytes = new byte[size];

                                        fs.Read(bytes, 0, size);
                                        ms.Write(bytes, 0, size);

                                        // Rewinding the memory stream is required; otherwise
                                        // CopyTo would start at its end and copy nothing.
                                        ms.Position = 0;

                                        // Truncating before writing back means the rewritten tail
                                        // exactly fills the file, with no stale bytes after it.
                                        fs.SetLength(size);
                                        fs.Position = 0;

                                        ms.CopyTo(fs);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                        // Reopens the file for append after the FileStream above has been disposed
                        // by its using block.
                        sw = File.AppendText(App.dataPath + App.Logname);
                    }
                    sw.WriteLine("Data Time: " + DateTime.Now.ToString() + " --> " + sExceptionName);
                }
                catch (Exception)
                {
                }
                // Closing flushes the buffered line. sw stays null when creating or opening the
                // writer threw.
                if (sw != null) { sw.Close(); }
            }
            catch (Exception)
            {
            }
        }
    }

    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Starts bound to Path.INI so startup can read dataPath from it. Startup then replaces it
        /// with an RPCSettings.ini instance, so the later reads in Application_Startup go to the
        /// settings file.
        /// </summary>
        IniFile ini = new IniFile("Path.INI");

        /// <summary>
        /// Base folder for the log files. It is empty until Application_Startup sets it, and Log
        /// concatenates it directly with the file name.
        /// </summary>
        public static string dataPath = string.Empty;
        /// <summary>
        /// Cleared by most command-line modes, and read at the end of startup to decide between
        /// showing MainWindow as a dialog and leaving it hidden.
        /// </summary>
        public static bool bShowMainWindow = true;
        public static string RemotePCType = string.Empty;

        /// <summary>
        /// Set to "HelpDesk" or "RPC" during startup, from the executable name or the install
        /// folder.
        /// </summary>
        public static string strProductname = string.Empty; // RPC | HelpDesk

        #region Public Static Variables
        /// <summary>
        /// Mode flags. The command-line parsing in startup sets at most one of them, since each
        /// keyword branch of its else-if chain sets a single flag.
        /// </summary>
        public static bool bCommandline = false;
        public static bool bDontShowUI = false;
        public static bool bVcredist = false;
        public static bool bPrinterVcredist = false;
        public static bool bVcredist2008 = false;
        public static bool b360 = false;
        public static bool bServicehealthCheck = false;
        public static bool bSuiteLaunch = false;
        public static bool bViewerUILaunch = false;
        public static bool bCodec = false;
        public static bool bCodecAutoupdate = false;
        public static bool bCodecViewerAutoupdate = false;
        public static bool bCodecViewerDownload = false;
        public static bool bSS = false;
        public static bool bCodecUninstall = false;
        public static bool b360Uninstall = false;
        public static bool bCVUninstall = false;
        public static bool bBriveDorUninstall = false;
        public static bool bCHUninstall = false;
        public static bool bMSIUninstall = false;
        public static bool bServiceMonitor = false;
        public static bool bPdfdll = false;
        public static bool bWebView = false;
        public static bool bAutoupdatefromWebMsgTo = false;
        public static bool bAutoServiceStop = false;
        public static bool b32Viewerzip = false;
        public static bool bhdViewer = false;
        public static bool bPerformanceViewerzip = false;
        public static bool bhdViewerAutoUpdate = false;

        public static string CodecWebversion = string.Empty;
        public static string CodecViewerWebversion = string.Empty;
        public static string CodecViewerUninstall = string.Empty;
        /// <summary>
        /// Default log name, used until a command-line mode replaces it. Entries logged before the
        /// switch therefore land in this default file.
        /// </summary>
        public static string Logname = "RPCDownloaderLogFile.txt";
        #endregion

        /// <summary>
        /// Win32 call that fills an OSVERSIONINFOEX. GetOSName uses only its wProductType, to tell
        /// servers and domain controllers from workstations.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// wProductType values reported by GetVersionEx: 1 is a workstation, 2 a domain controller,
        /// 3 a server.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        /// <summary>
        /// Bit values for wSuiteMask as defined by the Windows version API.
        /// </summary>
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Managed mirror of the Win32 OSVERSIONINFOEX. Field order and sizes must match the native
        /// layout, because GetVersionEx writes into it by reference. The fixed 128-character buffer
        /// corresponds to the native service-pack string array.
        /// </summary>
        struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Builds a Windows name from the platform and major/minor version in
        /// Environment.OSVersion. The GetVersionEx product type is used only to split server,
        /// domain controller and workstation editions. Any unmatched combination returns "UNKNOWN",
        /// and version 6.1 returns "Win7Family", the value startup compares against.
        /// </summary>
        public static string GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo;
            osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem OSInfo = System.Environment.OSVersion;
            // GetVersionEx requires the size field to be filled in before the call, so it can tell
            // which structure variant it was handed.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                // If the call throws, the struct keeps its zero-initialised fields. A wProductType
                // of 0 matches neither the server nor the DC constant, so the branches below fall
                // back to the workstation name.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
                Log.WriteErrorLog("Cannot distinguish between server and workstation");
            }

            string osname = "UNKNOWN";
            switch (OSInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // On this platform only the minor version is examined: 0, 10 and 90 select
                        // the three names, and any other value leaves "UNKNOWN".
                        switch (OSInfo.Version.Minor)
                        {
                            case 0:
                                osname = "Windows 95";
                                break;

                            case 10:
                                if (OSInfo.Version.Revision.ToString() == "2222A")
                                    osname = "Windows 98 Second Edition";
                                else
                                    osname = "Windows 98";
                                break;

                            case 90:
                                osname = "Windows Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        // The major version picks the family, and within 5 and 6 the minor version
                        // picks the release.
                        switch (OSInfo.Version.Major)
                        {
                            case 3:
                                osname = "Windows NT 3.51";
                                break;

                            case 4:
                                osname = "Windows NT 4.0";
                                break;

                            case 5:
                                if (OSInfo.Version.Minor == 0)
                                {
                                    osname = "Windows 2000";
                                }
                                else if (OSInfo.Version.Minor == 1)
                                {
                                    osname = "Windows XP";
                                }
                                else if (OSInfo.Version.Minor == 2)
                                {
                                    // Minor version 2 under major 5 is split by product type into
                                    // the server, DC and workstation names.
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            osname = "Windows Server 2003 (or 2003 R2)";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            osname = "Windows Server 2003 (or 2003 R2) (DC)";
                                        else
                                            osname = "Windows XP";
                                    }
                                    catch (Exception)
                                    {
                                        osname = "Windows XP";
                                    }
                                }
                                break;

                            case 6:
                                if (OSInfo.Version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            osname = "Windows Server 2008";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            osname = "Windows Server 2008 (DC)";
                                        else
                                            osname = "Windows Vista";
                                    }
                                    catch (Exception)
                                    {
                                        osname = "Windows Vista";
                                    }
                                }
                                else if (OSInfo.Version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            osname = "Windows Server 2008 R2";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            osname = "Windows Server 2008 R2 (DC)";
                                        else
                                            osname = "Windows 7";
                                    }
                                    catch (Exception)
                                    {
                                        osname = "Windows 7";
                                    }
                                    // This assignment runs after the try/catch, so for version 6.1
                                    // every edition, server or workstation, returns "Win7Family".
                                    // The vcredist2008 mode in startup depends on that exact
                                    // string.
                                    osname = "Win7Family";
                                }
                                else if (OSInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            osname = "Windows Server 2012";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            osname = "Windows Server 2012 (DC)";
                                        else
                                            osname = "Windows 8";
                                    }
                                    catch (Exception)
                                    {
                                        osname = "Windows 8";
                                    }
                                }
                                else if (OSInfo.Version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            osname = "Windows Server 2012 R2";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            osname = "Windows Server 2012 R2 (DC)";
                                        else
                                            osname = "Windows 8.1";
                                    }
                                    catch (Exception)
                                    {
                                        osname = "Windows 8.1";
                                    }
                                }
                                break;

                            // Major 10 covers both workstation and server editions, told apart by
                            // the product type as above.
                            case 10:
                                try
                                {
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        osname = "Windows Server 2016";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        osname = "Windows Server 2016 (DC)";
                                    else
                                        osname = "Windows 10";
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteErrorLog("exception differentiating server from workstation: " + ex.Message);
                                    osname = "Windows 10";
                                }
                                break;
                        }
                        break;
                    }
            }

            return osname;
        }

        /// <summary>
        /// Startup handler. It settles culture and dataPath first, reads one argument to pick a
        /// mode and log name, takes a mutex named by product and mode, and finally shows, hides or
        /// kills the instance. Order matters: dataPath must be set before the first Log call, and
        /// the mode flags must be set before the mutex name is chosen.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Mutex m_AppMutex;
            bool firstInstance;

            // Clearing cached culture data makes the cultures reflect the current regional
            // settings. Both thread cultures are then set from CurrentCulture, and the UI culture
            // may be overridden later from the settings file.
            CultureInfo.CurrentCulture.ClearCachedData();
            CultureInfo.CurrentUICulture.ClearCachedData();
            Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            // Argument count. Every mode below requires exactly one argument, so with none or
            // several the flags keep their defaults.
            System.Int32 cmdLine = e.Args.Count();

            // When the assembly's folder path contains WindowsApps, the data folder is placed
            // under a package folder in local application data. One package folder name is tried,
            // then a second if the first does not exist, and both end with the backslash that Log
            // requires.
            if (Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1).Contains("WindowsApps"))
            {
                dataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\SelmeRiaCorp.RemotePC_2387a1vc3cyww\\";
                if (!Directory.Exists(dataPath))
                {
                    dataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\SelmeRiaCorp.RemotePC_dv814fccbkvne\\";
                }
            }
            else
            {
                // Other installs read the data folder from the path entry of Path.INI.
                dataPath = ini.Read("path", "Path");
            }
            // LordeFen.IniFile finds RPCSettings.ini by product: the helpdesk's beside dataPath, the suite's by its install folder
            if (Process.GetCurrentProcess().MainModule.FileName.EndsWith("\\RPCHelpDeskDownloader.exe") || Assembly.GetExecutingAssembly().Location.Contains("HelpDesk Viewer"))
                LordeFen.ProductInfo.ProductType = LordeFen.ProductTypeEnum.HelpDeskViewer;
            // Replacing the field here switches the later reads, such as Vcredist2008 and
            // CultureInfo, from Path.INI to RPCSettings.ini.
            ini = new IniFile("RPCSettings.ini");
            if (e.Args.Count() > 0)
            {
                // Logged before any mode changes Logname, so this line goes to the default log
                // file.
                Log.WriteErrorLog(" Ini dataPath [" + dataPath + "][e.Args -" + e.Args[0] + "]");
            }

            // Each branch matches one trimmed, case-sensitive keyword, sets its own log file name
            // and one mode flag, and most also clear bShowMainWindow. For example, "vcredist" logs
            // to Vcredist.txt, sets bVcredist and hides the window. "/Scheduler" only sets
            // bCommandline and keeps bShowMainWindow true.
            if (cmdLine == 1 && e.Args[0].Trim() == "/Scheduler")
            {
                Logname = "Scheduler.txt";
                bCommandline = true;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "/hdvAutoUpdate")
            {
                Logname = "hdViewer.txt";
                bhdViewerAutoUpdate = true;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "stopautoservice")
            {
                Logname = "Stopautoservice.txt";
                bAutoServiceStop = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "vcredist")
            {
                Logname = "Vcredist.txt";
                bVcredist = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "printervcredist")
            {
                Logname = "printervcredist.txt";
                bPrinterVcredist = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "vcredist2008")
            {
                try
                {
                    Logname = "Vcredist2008.txt";
                    // A Vcredist2008 setting of "1" in RPCSettings.ini makes the process exit with
                    // code 1.
                    string sVC2008 = ini.Read("Vcredist2008", "General Settings");
                    if (sVC2008 == "1")
                    {
                        Log.WriteErrorLog("VC2008 - already installed, so closing downloader");
                        System.Environment.Exit(1);
                        System.Windows.Application.Current.Shutdown();
                    }
                    else if (GetOSName() == "Win7Family")
                    {
                        bVcredist2008 = true;
                        bShowMainWindow = false;
                        Log.WriteErrorLog("@@@ VC2008 - download / installation starts");
                    }
                    else
                    {
                        try
                        {
                            Log.WriteErrorLog("VC2008 - Since it's not Win7Family, closing app");
                            System.Environment.Exit(1);
                            System.Windows.Application.Current.Shutdown();
                        }
                        catch (Exception)
                        {
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("E @ vcredist2008 download [" + ex.ToString() + "]");
                    System.Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "360")
            {
                Logname = "360.txt";
                b360 = true;
                // Like "/Scheduler" and "/hdvAutoUpdate", this mode keeps the main window shown.
                bShowMainWindow = true;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "UILaunch")
            {
                Logname = "UILaunch.txt";
                bDontShowUI = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "suitelaunch")
            {
                Logname = "suitelaunch.txt";
                bSuiteLaunch = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "vieweruilaunch")
            {
                Logname = "vieweruilaunch.txt";
                bViewerUILaunch = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "codec")
            {
                Logname = "codecDownload.txt";
                bCodec = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "codecAutoupdate")
            {
                Logname = "codecAutoupdate.txt";
                bCodecAutoupdate = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "codecViewerAutoupdate")
            {
                Logname = "codecViewerAutoupdate.txt";
                bCodecViewerAutoupdate = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "codecViewerDownload")
            {
                Logname = "codecViewerDownload.txt";
                bCodecViewerDownload = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "/Servicehealth")
            {
                Logname = "Servicehealth.txt";
                bServicehealthCheck = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "servicestatus")
            {
                Logname = "servicestatus.txt";
                bSS = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "servicemonitor")
            {
                Logname = "servicemonitor.txt";
                bServiceMonitor = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "360uninstall")
            {
                Logname = "360uninstall.txt";
                b360Uninstall = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "cvuninstall")
            {
                Logname = "cvuninstall.txt";
                bCVUninstall = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "idriveuninstall")
            {
                Logname = "idriveuninstall.txt";
                bBriveDorUninstall = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "chuninstall")
            {
                Logname = "chuninstall.txt";
                bCHUninstall = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "msiuninstall")
            {
                Logname = "msiuninstall.txt";
                bMSIUninstall = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "pdfdll")
            {
                Logname = "pdfdll.txt";
                bPdfdll = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "webview")
            {
                Logname = "webview.txt";
                bWebView = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "auto_update_from_web")
            {
                Logname = "WebAutoUpdate.txt";
                bAutoupdatefromWebMsgTo = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "32bitviewerzip")
            {
                Logname = "32bitviewerzip.txt";
                b32Viewerzip = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "perfviewerzipapp")
            {
                Logname = "PerformanceViewer.txt";
                bPerformanceViewerzip = true;
                bShowMainWindow = false;
            }
            else if (cmdLine == 1 && e.Args[0].Trim() == "launchhdviewer")
            {
                // Sets the HelpDesk product name here, but when the running executable is not the
                // helpdesk one, the branch below overwrites it with "RPC".
                strProductname = "HelpDesk";
                Logname = "launchhdviewer.txt";
                bhdViewer = true;
                bShowMainWindow = false;
            }

            string exepath = Process.GetCurrentProcess().MainModule.FileName;
            // Keeps only the text after the last backslash, e.g.
            // "C:\Apps\RPCHelpDeskDownloader.exe" gives "RPCHelpDeskDownloader.exe".
            string exe = exepath.Substring(exepath.LastIndexOf('\\') + 1);
            string strLocation = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();

            // Helpdesk builds use a single mutex name for every mode, so any two helpdesk
            // instances exclude each other whatever their arguments.
            if (exe == "RPCHelpDeskDownloader.exe" ||
                    strLocation.Contains("HelpDesk Viewer"))
            {
                #region prepare for helpdesk viewer
                strProductname = "HelpDesk";

                // With initiallyOwned true, the first process creates and owns the named mutex and
                // gets firstInstance true. A later process opening the existing one gets false and
                // is killed at the end of startup. The Global prefix makes the name visible across
                // all sessions on the machine.
                m_AppMutex = new Mutex(true, "Global\\RPCHelpDeskDownloaderMutex2018", out firstInstance);
                #endregion
            }
            else
            {
                #region prepare for remotepc
                strProductname = "RPC";

                // Each mode gets its own mutex name, so different modes may run side by side while
                // a second instance of the same mode is refused. Because parsing sets at most one
                // flag, the first true flag in this chain decides the name.
                if (bServicehealthCheck)
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016Servicehealth", out firstInstance);
                else if (bAutoServiceStop)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016AutoServiceStop", out firstInstance);
                }
                else if (bVcredist)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016Vcredist", out firstInstance);
                }
                else if (bPrinterVcredist)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016PrinterVcredist", out firstInstance);
                }
                else if (bVcredist2008)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016Vcredist2008", out firstInstance);
                }
                else if (b360)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016b360", out firstInstance);
                }
                else if (bCommandline == true || bAutoupdatefromWebMsgTo == true)
                {
                    try
                    {
                        string TempPath1 = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                        Log.WriteErrorLog("TempPath: " + TempPath1);

                        if (TempPath1.Contains(@"\RemotePC\"))
                            m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016RemotePCScheduler", out firstInstance);
                        else if (TempPath1.Contains(@"\RemotePC Host\"))
                            m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016RemotePCHostScheduler", out firstInstance);
                        else if (TempPath1.Contains(@"\RemotePC Viewer\"))
                            m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016RemotePCViewerScheduler", out firstInstance);
                        else
                            m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016Scheduler", out firstInstance);
                    }
                    catch (Exception)
                    {
                        m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016Scheduler", out firstInstance);
                    }
                }
                else if (bSuiteLaunch)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016SuiteLaunch", out firstInstance);
                }
                else if (bViewerUILaunch)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016ViewerUILaunch", out firstInstance);
                }
                else if (bCodec)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016Codec", out firstInstance);
                }
                else if (bCodecAutoupdate)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016CodecAupdate", out firstInstance);
                }
                else if (bSS)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016SS", out firstInstance);
                }
                else if (b360Uninstall)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016360uninstall", out firstInstance);
                }
                else if (bCodecViewerAutoupdate)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016CodecViewerAutoupdate", out firstInstance);
                }
                else if (bCodecViewerDownload)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016CodecViewerDownload", out firstInstance);
                }
                else if (bCVUninstall)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016CVUninstall", out firstInstance);
                }
                else if (bBriveDorUninstall)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016idriveuninstall", out firstInstance);
                }
                else if (bCHUninstall)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bCHUninstall", out firstInstance);
                }
                else if (bMSIUninstall)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bMSIUninstall", out firstInstance);
                }
                else if (bServiceMonitor)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bServiceMonitor", out firstInstance);
                }
                else if (bPdfdll)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bPdfdll", out firstInstance);
                }
                else if (bWebView)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bWebView", out firstInstance);
                }
                else if (b32Viewerzip)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016b32Viewerzip", out firstInstance);
                }
                else if (bPerformanceViewerzip)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bPerformanceViewerzip", out firstInstance);
                }
                else if (bhdViewer)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bhdViewer", out firstInstance);
                }
                else if (bhdViewerAutoUpdate)
                {
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016bhdViewerAutoUpdate", out firstInstance);
                }
                else
                    m_AppMutex = new Mutex(true, "Global\\RPCDownloaderMutex2016", out firstInstance);
                #endregion
            }

            try
            {
                // The local variable shadows the CultureInfo type name, so the logging line
                // reaches the type through its full namespace. An unknown culture name throws and
                // is logged, leaving the UI culture set at the start of startup.
                string CultureInfo = ini.Read("CultureInfo", "General Settings");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(CultureInfo);
                Log.WriteErrorLog(" Current CultureInfo [" + System.Globalization.CultureInfo.CurrentUICulture.Name.ToString() + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ setting culture info [" + ex.ToString() + "]");
            }

            try
            {
                // Folder of the running assembly, kept with its trailing backslash so file names
                // can be appended directly: "C:\Apps\Tool.exe" gives "C:\Apps\".
                string RPCAppdlldata1 = Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf("\\") + 1).ToString();
                Log.WriteErrorLog("Application path [" + RPCAppdlldata1 + "]");
                // Only when a legacy subfolder exists does startup make sure it holds a copy of
                // Path.INI. An existing copy is never overwritten.
                if (Directory.Exists(RPCAppdlldata1 + "legacy"))
                {
                    if (System.IO.File.Exists(RPCAppdlldata1 + "Path.INI"))
                    {
                        if (!System.IO.File.Exists(RPCAppdlldata1 + "legacy\\Path.INI"))
                        {
                            System.IO.File.Copy(RPCAppdlldata1 + "Path.INI", RPCAppdlldata1 + "legacy\\Path.INI");
                            Log.WriteErrorLog("Path.INI copied in legacy folder");
                        }
                        else
                        {
                            Log.WriteErrorLog("Path.INI already existed in legacy folder");
                        }
                    }
                    else
                    {
                        // When Path.INI is missing beside the executable, a new one is written and
                        // then copied into legacy. It gets a data path under common application
                        // data chosen from the install folder name, an Install value of 1 and the
                        // roaming AppData path.
                        Log.WriteErrorLog("Path.INI doesn't existed in application path");
                        IniFile Inipath = new IniFile("Path.INI");
                        // The Viewer and Host checks precede the shorter name because that name is
                        // contained in both longer folder names and would match them first.
                        if (RPCAppdlldata1.Contains("RemotePC Viewer"))
                        {
                            Inipath.Write("path", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemotePC Viewer\\", "Path");
                        }
                        else if (RPCAppdlldata1.Contains("RemotePC Host"))
                        {
                            Inipath.Write("path", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemotePC Host\\", "Path");
                        }
                        else if (RPCAppdlldata1.Contains("RemotePC"))
                        {
                            Inipath.Write("path", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemotePC\\", "Path");
                        }
                        else if (RPCAppdlldata1.Contains("HelpDesk Viewer"))
                        {
                            Inipath.Write("path", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\HelpDesk Viewer\\", "Path");
                        }
                        Inipath.Write("value", "1", "Install");
                        Inipath.Write("AppData", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Path");
                        if (!System.IO.File.Exists(RPCAppdlldata1 + "legacy\\Path.INI"))
                        {
                            System.IO.File.Copy(RPCAppdlldata1 + "Path.INI", RPCAppdlldata1 + "legacy\\Path.INI");
                            Log.WriteErrorLog("Path.INI copied in legacy folder");
                        }
                    }
                }
                else
                {
                    Log.WriteErrorLog("legacy folder doesn't exist");
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ini [" + ex.ToString() + "]");
            }

            // Only the mutex owner continues, and the window is created even in hidden modes.
            if (firstInstance == true)
            {
                try
                {
                    MainWindow wd = new MainWindow();
                    // Closing the mutex handle when the window closes ends this instance's hold on
                    // the name. Until then, the mode or product stays exclusive for the window's
                    // whole lifetime.
                    wd.Closed += (sender2, args) =>
                    {
                        m_AppMutex.Close();
                    };
                    if (bShowMainWindow)
                    {
                        // ShowDialog blocks here until the window closes. In vcredist mode, and in
                        // every mode that cleared bShowMainWindow, the window is only set hidden
                        // and startup returns.
                        if (bVcredist == false)
                            wd.ShowDialog();
                        else
                            wd.Visibility = Visibility.Hidden;
                    }
                    else
                        wd.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Showing window [" + ex.ToString() + "]");
                }
            }
            else
            {
                // A duplicate instance is ended at once with Kill, so no further startup work or
                // shutdown handlers run in it.
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
