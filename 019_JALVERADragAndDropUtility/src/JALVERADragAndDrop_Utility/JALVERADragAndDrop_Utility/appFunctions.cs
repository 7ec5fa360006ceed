using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.IO;
using System.Management;
using System.Windows;
//using BelneLor.LAN;

namespace ZalleRix
{
    public partial class App : Application
    {
        private bool _contentLoaded;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            IniFile ini = new IniFile("Path.INI");
            try
            {
                String strDemoFolderPath = Process.GetCurrentProcess().MainModule.FileName;
                String strFilename = strDemoFolderPath.Substring(strDemoFolderPath.LastIndexOf('\\') + 1);
                JALVERAViewerDnDLog.WriteLogFile("Productname  [" + strFilename + " " + strDemoFolderPath + " ]");
                //26653 and 26263
                if (strFilename.ToLower().Contains("rpchelpdeskutilityviewer.exe"))
                {
                    strProductname = "Helpdesk";
                    JALVERAViewerDnDLog.WriteLogFile("Productname  [" + strProductname + " ]");
                }
                else if (strFilename.ToLower().Contains("belnelor.exe"))
                {
                    strProductname = "JALVERA";
                    JALVERAViewerDnDLog.WriteLogFile("Productname  [" + strProductname + " ]");
                }
                AppDataPath = ini.Read("path", "Path");
                ini = new IniFile("JALVERASettings.ini");
                if (ini.Read("debugftlog", "General Settings") == "1")
                {
                    TestingLogEnable = true;
                }

                NoOfArguements = e.Args.Length;
                try
                {
                    if (NoOfArguements > 14)
                    {
                        DecryptPasswords(e.Args[14].ToString(), ref multipleCount);
                    }
                }
                catch (Exception)
                {
                }
                JALVERAViewerDnDLog.WriteLogFile("MCounterString " + multipleCount.ToString());
                JALVERAViewerDnDLog.WriteLogFile("NoOfArguements  ***[" + NoOfArguements.ToString() + " ]");
                JALVERAViewerDnDLog.WriteLogFile("strFilename ***  [" + strFilename.ToString() + " ]");
                string commdPara = "Viewer Command Line Para :";
                try
                {
                    for (int iIndex = 0; iIndex < NoOfArguements; iIndex++)
                    {
                        commdPara = commdPara + " " + ((iIndex == 7 || iIndex == 11) ? "****" : e.Args[iIndex].ToString());
                    }
                }
                catch (Exception Ex)
                {
                    JALVERAViewerDnDLog.WriteLogFile("E @ Commdpara : " + Ex.ToString());
                }
                JALVERAViewerDnDLog.WriteLogFile(commdPara);
                
            }
            catch (Exception ex)
            {
                JALVERAViewerDnDLog.WriteLogFile("Exception @  Application_Startup 1[" + ex.ToString() + " ]");
            }

            try
            {
                if (NoOfArguements >= 8)
                {
                    DecryptPasswords(e.Args[0].ToString() , ref IP);

                    string strPort = string.Empty, server = string.Empty, strConnType = string.Empty;
                    DecryptPasswords(e.Args[1].ToString(), ref strPort); //Decrypt Start

                    port = int.Parse(strPort); //Decrypt End
                    if (port != 0) { port = port - 1000; }//UDP

                    DecryptPasswords(e.Args[2].ToString(), ref server); //Decrypt Start
                    JALVERAViewerDnDLog.WriteLogFile("ServerString " + server);
                    //#21080 and #21082 - Connection Type Lan - 1 & TCP - 2
                    DecryptPasswords(e.Args[3].ToString(), ref strConnType); //Decrypt Start
                    JALVERAViewerDnDLog.WriteLogFile("Connection Type Lan - 1 & TCP - 2, Type: " + strConnType);

                    if (int.Parse(server) == 1)
                    {
                        IsServer = true;
                    }
                    else if (int.Parse(server) == 2)
                    {
                        if (!((int.Parse(strConnType) == 1) || (int.Parse(strConnType) == 2)))
                        {
                            IsServer = false;
                        }
                    }
                    else if (int.Parse(server) == 3)
                    {
                        App.dragAndDrop = true;
                        if (NoOfArguements > 13)
                        {
                            DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                        }
                    }
                    else if (int.Parse(server) == 4)
                    {
                        App.dragAndDrop = true;
                        if (NoOfArguements > 13)
                        {
                            DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                            if((dragDropPath.Contains("V2Hrpcdnd0987654321") || dragDropPath.Contains("H2Vrpcdnd0987654321")) && (dragDropPath.TrimEnd(new char[] { '|' }).Split(new char[] { '|' }).Count() == 1))
                            {
                                JALVERAViewerDnDLog.WriteLogFile("Killing exe due to launch with zero files");
                                try
                                {
                                    Environment.Exit(1);
                                    System.Windows.Application.Current.Shutdown();
                                    Process.GetCurrentProcess().Kill();
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.Application.Current.Shutdown();
                                    Process.GetCurrentProcess().Kill();

                                }
                            }
                        }
                    }
                    /*#21280: Remote Print and DND - DND for H2V: Fix into UtilityV3 for H2V DnD. So, UtilityV2 is not required for this feature */
                    else if (int.Parse(server) == 9) //To handle H2V FT in Viewer Utility
                    {
                        App.H2VdragAndDrop = true;
                    }
                    else if (int.Parse(server) == 10) //To handle H2V FT in Viewer Utility
                    {
                        App.H2VdragAndDrop = true;
                    }
                    /*
                    Utility Launch Types
                    1 Host Desktop Connection
                    2 Proxy Connection
                    3 Drag and Drop from Viewer and Paste to Host Desktop
                    4 Drag and Drop from Viewer to Folder Viewer
                    5 copy from JALVERA Mac Viewer and Paste to Host Desktop
                    6 copy from JALVERA Windows Viewer and Paste to Host Desktop
                    7 copy from Host Desktop and Paste to JALVERA Windows Viewer
                    8 copy from Host Desktop and Paste to JALVERA Mac Viewer
                    */
                    else if (int.Parse(server) == 5)
                    {
                        JALVERAViewerDnDLog.WriteLogFile("Copy-Paste Operation for Mac");
                        App.CopyAndPaste = true;
                        if (NoOfArguements > 13)
                        {
                            DecryptPasswords(e.Args[13].ToString(), ref dragDropPath);
                        }
                    }
                    else if (int.Parse(server) == 6)
                    {
                        JALVERAViewerDnDLog.WriteLogFile("Copy-Paste Operation for Windows");
                        App.CopyAndPaste = true;
                        if (NoOfArguements > 13)
                        {
                            CopiedItemsPath = e.Args[13].ToString();
                            dragDropPath = CopiedItemsPath; // the V2H transfer reads its list from dragDropPath
                        }
                    }
                    else if (int.Parse(server) == 8)
                    {
                        App.H2VCopyAndPaste = true;
                        if (NoOfArguements > 13)
                        {
                            CopiedItemsPath = e.Args[13].ToString();
                        }
                    }
                    else if (int.Parse(server) == 7)
                    {
                        App.H2VCopyAndPaste = true;
                        if (NoOfArguements > 13)
                        {

                            CopiedItemsPath = e.Args[13].ToString();

                        }
                    }
                    else
                    {
                        IsServer = false;
                    }



                    //#21080 and #21082 - Connection Type Lan - 1 & TCP - 2
                    if (int.Parse(strConnType) == 1)
                    {
                        connType = 1;
                    }
                    else if (int.Parse(strConnType) == 2)
                    {
                        connType = 2;
                    }
                    else if (int.Parse(strConnType) == 3)
                    {
                        connType = 3;
                    }
                    else if (int.Parse(strConnType) == 4)
                    {
                        connType = 4;
                    }
                    else if (int.Parse(strConnType) == 5)
                    {
                        connType = 5;
                    }
                    else
                    {
                        connType = 0;
                    }
                          
                        DecryptPasswords(e.Args[4].ToString() , ref username);
                        proxyTopic = username;

                        DecryptPasswords(e.Args[5].ToString() , ref hostMacID);

                        //Task G - 71 - Japanese characters in host description have to be received by Host and Viewer utilities (as cmd line arg might handle Unicode chars perfectly)
                        DecryptPasswords(e.Args[6].ToString(), ref hostdesc); //TASK G - 71

                        DecryptPasswords(e.Args[7].ToString() , ref hostkey);

                        DecryptPasswords(e.Args[8].ToString(), ref hostVersion);
                      JALVERAViewerDnDLog.WriteLogFile("hostVersion: " + hostVersion);
                        App.decodedhostdesc = hostdesc;
                        if (NoOfArguements > 9) { DecryptPasswords(e.Args[9].ToString(), ref WebSocketBroker); }
                        if (string.IsNullOrEmpty(WebSocketBroker)) { WebSocketBroker = "broker1.gateway.example"; }


                        if (NoOfArguements > 12) { DecryptPasswords(e.Args[12].ToString(), ref proxy); }
                         if (string.IsNullOrEmpty(proxy)) {proxy = "proxy.gateway.example"; }

                        if (NoOfArguements > 11) { token = e.Args[11].ToString(); }

                        JALVERAViewerDnDLog.WriteLogFile("proxy: " + proxy.ToString());
                        JALVERAViewerDnDLog.WriteLogFile("token: " + (string.IsNullOrEmpty(token) ? "<empty>" : "<set>"));
                        if (NoOfArguements > 10) { DecryptPasswords(e.Args[10].ToString(), ref scriptHostDesc); }


                    if (proxyTopic == string.Empty) { JALVERAViewerDnDLog.WriteLogFile("Proxy topic not found"); }

                    if (NoOfArguements > 15)
                    {
                        App.host_OSType = e.Args[15].ToString();
                    }
                    if (App.host_OSType == "2") { App.ISHostMAC = true; } // the version gates below compare Mac hosts with their own threshold
                    JALVERAViewerDnDLog.WriteLogFile("host_OSType: " + host_OSType);

                    #region Task O Multiple work

                    if (App.dragAndDrop || App.CopyAndPaste)
                    {
                        PopulateV2HPathsFromINI();
                    }
                    else if (App.H2VCopyAndPaste || App.H2VdragAndDrop)
                    {
                        PopulateH2VPathFromINI();
                    }
                    #endregion Task O Multiple over2

                }
                /* A host with two network cards (wired and wireless) can report a MAC ID that differs from the one the viewer knows.
                 * The host utility writes the mismatching MAC ID into an INI that is copied into the viewer's AppData, and it is picked up here.
                 */
                if (ini.Read("H2HCopyPaste", hostMacID) == "1")
                {
                    //From the incoming launch, we will get the hostMAC ID info and the mapping Viewer MACID entry
                    //which was written in our local RPCsettings.ini file (copied automatically from the Host utility)
                    MACID = ini.Read("H2HCopyPasteViewerMACID", hostMacID);
                    JALVERAViewerDnDLog.WriteLogFile("H2H Viewer MACID : " + MACID);
                    ini.Write("H2HCopyPaste",  "", hostMacID);//clean this Temp stuff in order to launch the normal viewer upon another connection ;)
                    ini.Write("H2HCopyPasteViewerMACID",  "", hostMacID);//clean this Temp stuff in order to launch the normal viewer upon another connection ;)
                }
                else
                {
                    MACID = ini.Read("ID", "General Settings").Trim(); //#21692 - We are also pickin the ID value for #21694
                    if (string.IsNullOrEmpty(MACID))
                    {
                        MACID = GetMACAddress(ini.Read("ID", "General Settings").Trim());
                        ini.Write("ID", MACID, "General Settings");
                    }
                }
                ViewerPublicIP = ini.Read("IP", "General Settings");
                HostPublicIP = ini.Read("hostpublicIP", hostMacID); ;

                IniFileForUnicode unicode = new IniFileForUnicode("HostDesc.ini");
                ViewerHostDec = unicode.ReadUnicodeData("Host Description", "RegSettings");
                String SG_Viewer = ini.Read("ServiceType", "General Settings");
                if (string.IsNullOrEmpty(ViewerHostDec) || string.IsNullOrEmpty(SG_Viewer) )
                {
                    ViewerHostDec = ini.Read("ProfileName", "General Settings");//#24071
                }
                //Task J -2195 - Fetch LanDataYek and IV
                byte[] LanDataIVb64 = Convert.FromBase64String(ini.Read("LanDataIV", "General Settings"));
                LanDataIV = System.Text.Encoding.ASCII.GetString(LanDataIVb64);
                byte[] LanDatayekb64 = Convert.FromBase64String(ini.Read("LANDataYek", "General Settings"));
                LanDatayek = System.Text.Encoding.ASCII.GetString(LanDatayekb64);


                string bNoCertificateValidation = ini.Read("cv", "General Settings");
                if (!string.IsNullOrEmpty(bNoCertificateValidation))
                {
                    if (bNoCertificateValidation != "1")
                    {
                        bByPassCertificateValidation = true;
                    }
                }

                //This should be the last operation from App_Start :)
                Thread catchException = new Thread(new ThreadStart(SetupUnhandledExceptionHandling));
                catchException.SetApartmentState(ApartmentState.STA);
                catchException.Start();
            }
            catch(Exception ex)
            {
                JALVERAViewerDnDLog.WriteLogFile("Exception while parsing cmd line arguments [" + ex.ToString() + "]");
            }
        }

    
        //Task O - For Base64 encoding decoding - for #19816
        public  void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
        }
        /* TO get the Host MACID when its not received from Host
        * This was copied from Host Utility program
        */
        public string GetMACAddress(string PrevMACID)
        {
            string macAddress = string.Empty;
            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string matchingString = string.Empty;
                try
                {
                    var searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (var obj in searcher.Get())
                    {
                        if (obj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            macAddress = obj["MACAddress"].ToString();
                            macAddress = macAddress.Replace(":", string.Empty);
                            if (PrevMACID == macAddress)
                            {
                                matchingString = macAddress;
                                break;//match is found, break away
                            }
                            //first take what ever the 1st PCI card's MACID
                            if (string.IsNullOrEmpty(matchingString.Trim()))
                            {
                                matchingString = macAddress;
                            }
                            macAddress = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    JALVERAViewerDnDLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                if (string.IsNullOrEmpty(macAddress.Trim()))
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (macAddress != string.Empty)
                        {
                            break; //if its got the value then get out from the for loop
                        }
                        IPInterfaceProperties ipProps = n.GetIPProperties();
                        //In case if the host pc don't have proper Network card/ carrier / IP then it has been given preference for the first active nwk card mac id available
                        macAddress = n.GetPhysicalAddress().ToString();
                        if (PrevMACID == macAddress)
                        {
                            matchingString = macAddress;
                            break;//match is found, break away
                        }
                        //first take what ever the 1st adapter's MACID
                        if (string.IsNullOrEmpty(matchingString.Trim()))
                        {
                            matchingString = macAddress;
                        }
                        macAddress = string.Empty;
                    }
                }
                //If the loops above fail to find the matching MACID then pick the 1st available MACID
                if(!string.IsNullOrEmpty(matchingString.Trim()))
                {
                   macAddress = matchingString;
                }
            }
            else
            {
                try
                {
                    var searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (var obj in searcher.Get())
                    {
                        if (obj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            macAddress = obj["MACAddress"].ToString();
                            macAddress = macAddress.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    JALVERAViewerDnDLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                if (string.IsNullOrEmpty(macAddress.Trim()))
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (macAddress != string.Empty)
                        {
                            break; //if its got the value then get out from the for loop
                        }
                        IPInterfaceProperties ipProps = n.GetIPProperties();
                        //In case if the host pc don't have proper Network card/ carrier / IP then it has been given preference for the first active nwk card mac id available
                        macAddress = n.GetPhysicalAddress().ToString();
                    }
                }
            }
            return macAddress;
        }
        public static bool PingHost(string nameOrAddress)
        {
            using (Ping ping = new Ping())
            {
                if (ping.Send(nameOrAddress).Status == IPStatus.Success)
                {
                    return true;
                }
            }
            return false;
        }
        //#22265 - To populate the source path of selected files in datatble from INI(Unicode).
        private void PopulateV2HPathsFromINI()
        {
            if (VersionCheck("7.6.37", "7.6.27") >= 0)
            {
                string value = string.Empty;
                JALVERAViewerDnDLog.WriteLogFile("CopyAndPaste : " + CopyAndPaste.ToString());
                JALVERAViewerDnDLog.WriteLogFile("dragAndDrop : " + dragAndDrop.ToString());
                IniFileForUnicode unicodeFile = new IniFileForUnicode("HostDesc.ini");
                if (CopyAndPaste == true)
                {
                    value = unicodeFile.ReadLargeUnicodeData("CopiedPath", "CopyAndPaste");
                    JALVERAViewerDnDLog.WriteLogFile("V2H Copy/Paste Selected files path value : " + value);
                }
                if (dragAndDrop == true)
                {
                    value = unicodeFile.ReadLargeUnicodeData("DragPath", "DragAndDrop");
                    JALVERAViewerDnDLog.WriteLogFile("V2H DND Selected files path value : " + value);
                }
                dragDropPath = value;
            }
        }
        /*For Handling Unicode characters in H2V DND and Copy/Paste
         */
        private void PopulateH2VPathFromINI()
        {
            if (VersionCheck("7.6.37", "7.6.27") >= 0)
            {
                IniFileForUnicode unicodeFile = new IniFileForUnicode("HostDesc.ini");
                JALVERAViewerDnDLog.WriteLogFile("H2VCopyAndPaste : " + H2VCopyAndPaste.ToString());
                JALVERAViewerDnDLog.WriteLogFile("H2VdragAndDrop : " + H2VdragAndDrop.ToString());
                if (H2VCopyAndPaste == true)
                {
                    dropPath = unicodeFile.ReadUnicodeData("PastedPath", "CopyAndPaste");
                    JALVERAViewerDnDLog.WriteLogFile("H2V Copy/Paste Destination Folder path : " + dropPath);
                }
                else if (H2VdragAndDrop == true)
                {
                    dropPath = unicodeFile.ReadUnicodeData("DropPath", "DragAndDrop");
                    JALVERAViewerDnDLog.WriteLogFile("H2V DND Destination Folder path : " + dropPath);
                }
            }
            else
            {
                /*#22265- For hosts older than 7.6.27 the paths are read from the settings INI.
                   */
                IniFile settingIni = new IniFile("JALVERASettings.ini");
                dropPath = settingIni.Read("H2VDroppedFilePath", "General Settings");
                readPathList = settingIni.Read("H2VDraggedFilepaths", "General Settings").ToString();
            }
        }
        public int VersionCheck(string winVersion, string macVersion)
        {
            Version FTHVersion1 = new Version(winVersion);//for Win H2V File Open Feature

            Version hostDestVersion = new Version(hostVersion);

            if (App.ISHostMAC)
            {
                FTHVersion1 = new Version(macVersion);//For MacOSX H2V File Open Feature
            }

            return hostDestVersion.CompareTo(FTHVersion1);
            //result reference : < 0 Host Ver is Less // == 0 Versions match // > 0 Host Ver is High
        }
        public static void CheckIsUdpConnection() //#26346:
        {
            if (App.IsUdpConnection)
            {
                App.IsUdpSocket1Free = false; // false for UDP
                App.IsWebSocket1Free = true;
            }
            else
            {
                App.IsUdpSocket1Free = true;
                App.IsWebSocket1Free = false;
            }
        }
        // A Task C Time : 8
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                JALVERAViewerDnDLog.WriteLogFile("Application_DispatcherUnhandledException [" + e.Exception.ToString() + "]");
                e.Handled = true;
            }
            catch (Exception ex)
            {
                JALVERAViewerDnDLog.WriteLogFile("Exception @ Application_DispatcherUnhandledException [" + ex.InnerException.Message.ToString() + "]");
            }
        }
        private void  SetupUnhandledExceptionHandling()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                    ShowUnhandledException(args.ExceptionObject as Exception, "AppDomain.CurrentDomain.UnhandledException", false);

                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
                    ShowUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException", false);

                Dispatcher.UnhandledException += (sender, args) =>
                {
                    if (!Debugger.IsAttached)
                    {
                        args.Handled = true;
                        ShowUnhandledException(args.Exception, "Dispatcher.UnhandledException", true);
                    }
                };
            }
            catch(Exception ex)
            {
                JALVERAViewerDnDLog.WriteLogFile("SetupUnhandledExceptionHandling  [" + ex.ToString() + "]");
            }
        }

        // If ever there is an unhandled exception, catch it here
        void ShowUnhandledException(Exception e, string unhandledExceptionType, bool promptUserForShutdown)
        {
            JALVERAViewerDnDLog.WriteLogFile("Application Unhandled exception  [" + e.ToString() + "]");
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            //B3634(#35044): JALVERA Files Viewer - Crash
            this.DispatcherUnhandledException +=
    new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(
    Application_DispatcherUnhandledException);
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/BelneLor;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            ZalleRix.App app = new ZalleRix.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
