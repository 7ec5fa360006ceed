/*
 * Lets the user pick a printer for incoming files, or choose to open them instead, and optionally
 * edit print preferences in the system print dialog. The choices are kept in static fields on App
 * and FileTransferMainUI and in INI files. Window_Loaded fills the printer list and selects the
 * system default, and SelectionChanged records each selection. Continue_Click commits the choice
 * and closes the window; Cancel and the close button set App.bCancel. Preferences go through the
 * print dialog, then get_Info, then Write_in_INI, and the constructor reads them back through
 * Read_from_INI once they have been saved. OS-version helpers decide whether the Preferences
 * button is shown.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using PrintDialog = System.Windows.Forms.PrintDialog;
using PrintDocument = System.Drawing.Printing.PrintDocument;
using PrinterSettings = System.Drawing.Printing.PrinterSettings;
using System.Runtime.InteropServices;
using System.Management;
using System.Printing.Interop;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for PrinterDailog.xaml
    /// </summary>
    public partial class PrinterDailog : Window
    {
        /// <summary>
        /// Shared settings object. Preferences_Click names it after the combo selection before
        /// showing the dialog, and Continue_Click reads its name and then replaces it with
        /// App.SelectedPrinter.
        /// </summary>
        public PrinterSettings ps = new PrinterSettings();

        public PrinterDailog()
        {
            InitializeComponent();
            // The logo is swapped only when the product name equals this literal; a failed image
            // load is logged and construction continues.
            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    PrinterDialogLogo.Source = new BitmapImage(new Uri(@"/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }

            // Writes the marker key on every construction, so the "Printer Preference" section
            // exists even before any preferences have been saved.
            IniFile iniObj = new IniFile("JALVERASettings.ini");
            iniObj.Write("Created", "Yes", "Printer Preference");
            RPCFTLog.WriteLogFile("Section 'Printer Preference' created in JALVERASettings ini file");
            // Orientation is written only by Write_in_INI, so a non-empty value means preferences
            // were saved at least once; on a fresh file the static fields keep their current
            // values.
            if (!string.IsNullOrEmpty(iniObj.Read("Orientation", "Printer Preference")))
                Read_from_INI();

            // IsWindows8 is true only for version 6.2, so the Preferences button is hidden on that
            // version alone.
            if (IsWindows8())
                Preferences.Visibility = System.Windows.Visibility.Collapsed;

        }

        /// <summary>
        /// Cached values filled by get_Info or Get_Default_Preferences; Write_in_INI writes
        /// whatever these hold, so one of those two must run first.
        /// </summary>
        string defaultPrinterName;
        bool isLandscape;
        System.Printing.PageOrientation orientation;
        bool isColor;
        bool doesCollate;
        string paperSize_name;
        bool isDuplex;
        int copyCount;
        int pagesPerSheet;
        /// <summary>
        /// Set while the print dialog is open, so a second Preferences click during that time does
        /// nothing.
        /// </summary>
        bool bPreferenceDailog = false;

        /// <summary>
        /// Set only by the cancel and close handlers; Window_Closing checks it so that closing
        /// through Continue does not count as a cancel.
        /// </summary>
        bool bCancelledbyUser=false;

        #region setDefaultPrinter
        /// <summary>
        /// Unicode import of the spooler call that makes the named printer the system default;
        /// SetLastError keeps the Win32 error for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string printerName);
        #endregion

        #region Windows Operating System version

        /// <summary>
        /// Product-type values compared with OSVERSIONINFOEX.wProductType in GetOSName to tell
        /// servers and domain controllers from workstations.
        /// </summary>
        private const Int32 VER_NT_WORKSTATION = 1;
        private const Int32 VER_NT_DOMAIN_CONTROLLER = 2;
        private const Int32 VER_NT_SERVER = 3;

        /// <summary>
        /// Suite-mask flags for wSuiteMask; each value is a single bit.
        /// </summary>
        private const Int32 VER_SUITE_SMALLBUSINESS = 1;
        private const Int32 VER_SUITE_ENTERPRISE = 2;
        private const Int32 VER_SUITE_TERMINAL = 16;
        private const Int32 VER_SUITE_DATACENTER = 128;
        private const Int32 VER_SUITE_SINGLEUSERTS = 256;
        private const Int32 VER_SUITE_PERSONAL = 512;
        private const Int32 VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Managed mirror of the Win32 version structure. Callers must set dwOSVersionInfoSize to
        /// Marshal.SizeOf of this struct before the call, so the API knows which layout it is
        /// filling.
        /// </summary>
        public struct OSVERSIONINFOEX
        {
            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Version query in ntdll; IsWindows8 relies on it for the major and minor numbers.
        /// </summary>
        [SecurityCritical]
        [DllImport("ntdll.dll", SetLastError = true)]
        internal static extern bool RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// Used by GetOSName only for wProductType; the version numbers there come from
        /// Environment.OSVersion.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        #endregion

        #region operating system 
        /// <summary>
        /// Returns the actual OS of the system, in string format
        /// </summary>
        /// <returns>operating system version</returns>
        public static string GetOSName()
        {
            // Builds the name from Environment.OSVersion's platform and major and minor numbers,
            // and uses wProductType from GetVersionEx only to split server from workstation.
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem OSInfo = Environment.OSVersion;
            // Must be set before GetVersionEx, which checks this size to know the buffer layout.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                // If the call fails or throws, the struct stays zeroed; wProductType 0 matches
                // neither server value, so each server check falls back to the workstation name.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }

            // Returned unchanged for any combination not matched below, for example Win32NT with
            // major 6 and minor 4, or a platform other than the two handled.
            string OperatingSystem = "UNKNOWN";

            switch (OSInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // Windows 9x family, told apart by minor version alone: 0, 10 or 90.
                        switch (OSInfo.Version.Minor)
                        {
                            case 0:
                                OperatingSystem = "Windows 95";
                                break;
                            case 10:
                                if (OSInfo.Version.Revision.ToString() == "2222A")
                                    OperatingSystem = "Windows 98 Second Edition";
                                else
                                    OperatingSystem = "Windows 98";
                                break;
                            case 90:
                                OperatingSystem = "Windows Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        // NT family, keyed by major version. Example: major 6, minor 1 with
                        // wProductType 3 gives "Windows Server 2008 R2", and with wProductType 1
                        // gives "Windows 7".
                        switch (OSInfo.Version.Major)
                        {
                            case 3:
                                OperatingSystem = "Windows NT 3.51";
                                break;
                            case 4:
                                OperatingSystem = "Windows NT 4.0";
                                break;
                            case 5:
                                if (OSInfo.Version.Minor == 0)
                                    OperatingSystem = "Windows 2000";
                                else if (OSInfo.Version.Minor == 1)
                                    OperatingSystem = "Windows XP";
                                else if (OSInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperatingSystem = "Windows Server 2003 (or 2003 R2)";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            OperatingSystem = "Windows Server 2003 (or 2003 R2) (DC)";
                                        else
                                            OperatingSystem = "Windows XP";
                                    }
                                    catch (Exception)
                                    {
                                        OperatingSystem = "Windows XP";
                                    }
                                }

                                break;
                            case 6:
                                if (OSInfo.Version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperatingSystem = "Windows Server 2008";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            OperatingSystem = "Windows Server 2008 (DC)";
                                        else
                                            OperatingSystem = "Windows Vista";
                                    }
                                    catch (Exception)
                                    {
                                        OperatingSystem = "Windows Vista";
                                    }
                                }
                                else if (OSInfo.Version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperatingSystem = "Windows Server 2008 R2";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            OperatingSystem = "Windows Server 2008 R2 (DC)";
                                        else
                                            OperatingSystem = "Windows 7";
                                    }
                                    catch (Exception)
                                    {
                                        OperatingSystem = "Windows 7";
                                    }
                                }
                                else if (OSInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperatingSystem = "Windows Server 2012";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            OperatingSystem = "Windows Server 2012 (DC)";
                                        else
                                            OperatingSystem = "Windows 8";
                                    }
                                    catch (Exception)
                                    {
                                        OperatingSystem = "Windows 8";
                                    }
                                }
                                else if (OSInfo.Version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == VER_NT_SERVER)
                                            OperatingSystem = "Windows Server 2012 R2";
                                        else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                            OperatingSystem = "Windows Server 2012 R2 (DC)";
                                        else
                                            OperatingSystem = "Windows 8.1";
                                    }
                                    catch (Exception)
                                    {
                                        OperatingSystem = "Windows 8.1";
                                    }
                                }
                                break;
                            // Every minor version under major 10 maps to the same names here.
                            case 10:

                                try
                                {
                                    if (osVersionInfo.wProductType == VER_NT_SERVER)
                                        OperatingSystem = "Windows Server 2016";
                                    else if (osVersionInfo.wProductType == VER_NT_DOMAIN_CONTROLLER)
                                        OperatingSystem = "Windows Server 2016 (DC)";
                                    else
                                        OperatingSystem = "Windows 10";
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("exception differentiating server from workstation: " + ex.Message);
                                    OperatingSystem = "Windows 10";
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                default:
                    break;
            }
            return OperatingSystem;
        }
        #endregion

        public static bool IsWindows8()
        {
            // Unlike GetOSName, this reads the numbers from RtlGetVersion. Example: 6.2 returns
            // true, while 6.3 or 10.0 return false.
            bool bCheck = false;
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem OSInfo = Environment.OSVersion;

            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            // On failure the struct stays zeroed, so the major and minor are 0 and the result is
            // false.
            try
            {
                RtlGetVersion(ref osVersionInfo);
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            RPCFTLog.WriteLogFile("Major " + osVersionInfo.dwMajorVersion + "Minor " + osVersionInfo.dwMinorVersion);
            if (osVersionInfo.dwMajorVersion == 6 && osVersionInfo.dwMinorVersion == 2)
                bCheck = true;


            return bCheck;

        }

        /// <summary>
        /// Keeps the two output modes exclusive. App.P2LP and App.P2D are set opposite to each
        /// other, and per-host keys in the "JALVERAPrinter" section store "1" for the chosen mode
        /// and "0" for the other.
        /// </summary>
        private void OpenDocumentRadioButton_Checked(object sender, RoutedEventArgs e)
        {

            IniFile iniObj = new IniFile("Path.INI");
            string path = iniObj.Read("path", "Path");

            iniObj = new IniFile("JALVERASettings.ini");
            // The print radio button is tested first, so only one branch runs even when this
            // handler is raised by either button.
            if (this.Print2RadioButton.IsChecked.Value == true)
            {
                App.P2LP = true;
                App.P2D = false;
                iniObj.Write("PrintDocument_" + App.hostMacID, "1","JALVERAPrinter");
                iniObj.Write("OpenDocument_" + App.hostMacID, "0", "JALVERAPrinter");
            }
            else if (this.OpenDocumentRadioButton.IsChecked.Value == true)
            {
                App.P2D = true;
                App.P2LP = false;
                iniObj.Write("OpenDocument_" + App.hostMacID, "1", "JALVERAPrinter");
                iniObj.Write("PrintDocument_" + App.hostMacID, "0", "JALVERAPrinter");
            }
        }

     


        #region Cancel button handler
        /// <summary>
        /// Sets both flags before Close so that Window_Closing sees a user cancel.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            bCancelledbyUser = true;
            App.bCancel = true;
            this.Close();
        }
        #endregion

        #region Close X button handler
        /// <summary>
        /// The title-bar close button behaves the same as Cancel.
        /// </summary>
        private void DailogClose_Click(object sender, RoutedEventArgs e)
        {
            bCancelledbyUser = true;
            App.bCancel = true;
            this.Close();
        }
        #endregion


        /// <summary>
        /// With nothing selected, SelectedItem is null and ToString throws; the exception is logged
        /// and no dialog opens.
        /// </summary>
        private void Preferences_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ps.PrinterName = PrinterListCombo.SelectedItem.ToString();
                OpenPrinterPropertiesDialog(ps);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("preference click  [" + ex.ToString() + "]");
            }
        }

        #region open dialog for printer  preferences
        /// <summary>
        /// display the dialog with the user preferences for printing
        /// </summary>
        /// <param name="printerSettings">printer's settings</param>
        private void OpenPrinterPropertiesDialog(PrinterSettings printerSettings)
        {
            // The guard is cleared after the dialog closes, so later clicks work again.
            if (bPreferenceDailog == false)
            {
                bPreferenceDailog = true;
                using (PrintDialog dialog = new PrintDialog())
                {
                    dialog.PrinterSettings = printerSettings;
                    // Only OK calls get_Info; on cancel the cached fields, FileTransferMainUI and
                    // the INI file are left as they were.
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        printerSettings = dialog.PrinterSettings;
                        get_Info(printerSettings);
                    }
                }
                bPreferenceDailog = false;
            }
        }

        /// <summary>
        /// gets required printer setting infos
        /// </summary>
        /// <param name="printerSettings"></param>
        public void get_Info(PrinterSettings printerSettings)
        {
            #region PrinterSettings
            // Copies the dialog's result into the cached fields, then into FileTransferMainUI, and
            // finally persists it.
            defaultPrinterName = printerSettings.PrinterName;
            #endregion

            #region PageSettings
            System.Drawing.Printing.PageSettings ps_pageSettings = printerSettings.DefaultPageSettings;
            isLandscape = ps_pageSettings.Landscape;
            System.Drawing.Printing.PaperSize ps_paperSize = ps_pageSettings.PaperSize;
            paperSize_name = ps_paperSize.PaperName;
            int paper_width = ps_paperSize.Width;
            int paper_height = ps_paperSize.Height;
            isColor = ps_pageSettings.Color;
            System.Drawing.RectangleF ps_printableBounds = ps_pageSettings.PrintableArea;
            // Hard margins are truncated from float to int.
            int hardMarginX = (int)ps_pageSettings.HardMarginX;
            int hardMarginY = (int)ps_pageSettings.HardMarginY;

            // Any value other than Simplex counts as duplex, including Vertical, Horizontal and
            // Default.
            isDuplex = (printerSettings.Duplex == System.Drawing.Printing.Duplex.Simplex ? false : true);

            // Only Landscape or Portrait can come out of this mapping; the reverse orientations
            // are never produced.
            orientation = (isLandscape ? System.Printing.PageOrientation.Landscape : System.Printing.PageOrientation.Portrait);

            copyCount = ps_pageSettings.PrinterSettings.Copies;
            pagesPerSheet = GetPagesPerSheet(ps_pageSettings.PrinterSettings);
            doesCollate = ps_pageSettings.PrinterSettings.Collate;

            // Static fields consumed elsewhere when printing. Papersize, bounds and the hard
            // margins are set only here, and Write_in_INI does not persist them.
            FileTransferMainUI.Landscape = isLandscape;
            FileTransferMainUI.Orientation = orientation;
            FileTransferMainUI.Papersize = ps_paperSize;
            FileTransferMainUI.bounds = ps_printableBounds;
            FileTransferMainUI.color = isColor;
            FileTransferMainUI.hardMarginX = hardMarginX;
            FileTransferMainUI.hardMarginY = hardMarginY;
            FileTransferMainUI.duplex = isDuplex;
            FileTransferMainUI.paper_size_name = paperSize_name;
            FileTransferMainUI.paper_count = copyCount;
            FileTransferMainUI.pages_PerSheet = pagesPerSheet;
            FileTransferMainUI.isCollate = doesCollate;

            // Saves the cached fields so that the next construction can restore them through
            // Read_from_INI.
            Write_in_INI();
            #endregion
        }

        /// <summary>
        /// Kernel calls for the movable global memory handle that holds the DEVMODE returned by
        /// GetHdevmode.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// pages per sheet of the printer settings: read from their DEVMODE through a print ticket
        /// </summary>
        private static int GetPagesPerSheet(PrinterSettings printerSettings)
        {
            // Returns 1 when any step throws, or when the print ticket leaves PagesPerSheet unset.
            int pages = 1;
            IntPtr hDevMode = IntPtr.Zero;
            try
            {
                // GetHdevmode hands back a new global memory block that the caller owns, which is
                // why the finally block frees it.
                hDevMode = printerSettings.GetHdevmode();
                IntPtr pDevMode = GlobalLock(hDevMode);
                // DEVMODEW: dmSize at byte 68, dmDriverExtra at byte 70
                byte[] devMode = new byte[(ushort)Marshal.ReadInt16(pDevMode, 68) + (ushort)Marshal.ReadInt16(pDevMode, 70)];
                Marshal.Copy(pDevMode, devMode, 0, devMode.Length);
                // The handle is unlocked once the bytes are in managed memory, because conversion
                // works on the copy.
                GlobalUnlock(hDevMode);
                // The converter is bound to this printer's driver and uses the highest print
                // schema version it supports.
                using (PrintTicketConverter converter = new PrintTicketConverter(printerSettings.PrinterName, PrintTicketConverter.MaxPrintSchemaVersion))
                {
                    pages = converter.ConvertDevModeToPrintTicket(devMode).PagesPerSheet ?? 1;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception reading pages per sheet: " + ex.ToString());
            }
            finally
            {
                // The free is skipped only if GetHdevmode itself threw before returning a handle.
                if (hDevMode != IntPtr.Zero)
                {
                    GlobalFree(hDevMode);
                }
            }
            return pages;
        }

        /// <summary>
        /// write required infos in ini file 
        /// </summary>
        public void Write_in_INI()
        {
            RPCFTLog.WriteLogFile("Inside Write ini func()");
            // Key names here must match the ones Read_from_INI reads. Booleans are written as
            // "True" or "False" and the orientation as its enum name, for example "Landscape",
            // both of which Read_from_INI parses back.
            IniFile iniObj = new IniFile("JALVERASettings.ini");

            #region write values
            iniObj.Write("Default_Printer_Name", defaultPrinterName, "Printer Preference");
            iniObj.Write("Landscape", isLandscape.ToString(), "Printer Preference");
            iniObj.Write("Orientation", orientation.ToString(), "Printer Preference");
            iniObj.Write("Color", isColor.ToString(), "Printer Preference");
            iniObj.Write("Collate", doesCollate.ToString(), "Printer Preference");
            iniObj.Write("Paper Size Name", paperSize_name.ToString(), "Printer Preference");
            iniObj.Write("Duplex", isDuplex.ToString(), "Printer Preference");
            iniObj.Write("Paper Count", copyCount.ToString(), "Printer Preference");
            iniObj.Write("Pages Per Sheet", pagesPerSheet.ToString(), "Printer Preference");
            #endregion

            RPCFTLog.WriteLogFile("All values written in ini");

        }

        /// <summary>
        /// read require values from ini file 
        /// </summary>
        public void Read_from_INI()
        {
            RPCFTLog.WriteLogFile("Inside read ini func()");
            IniFile iniObj = new IniFile("JALVERASettings.ini");

            #region read values

            // The saved printer name goes to App.DefaultPrinter; it is not applied to the combo
            // here.
            App.DefaultPrinter = iniObj.Read("Default_Printer_Name", "Printer Preference");

            string temp_value = iniObj.Read("Landscape", "Printer Preference");
            // Only these three spellings count as true; an empty or missing value gives false.
            if (temp_value == "true" || temp_value == "TRUE" || temp_value == "True")
            { FileTransferMainUI.Landscape = true; }
            else { FileTransferMainUI.Landscape = false; } 

            // Parsing is case-sensitive. On failure TryParse still assigns the out field, setting
            // it to the enum's default value.
            Enum.TryParse(iniObj.Read("Orientation", "Printer Preference"), out FileTransferMainUI.Orientation);


            temp_value = iniObj.Read("Color", "Printer Preference");
            if (temp_value == "true" || temp_value == "TRUE" || temp_value == "True")
            { FileTransferMainUI.color = true; }
            else { FileTransferMainUI.color = false; }

            temp_value = iniObj.Read("Collate", "Printer Preference");
            if (temp_value == "true" || temp_value == "TRUE" || temp_value == "True")
            { FileTransferMainUI.isCollate = true; }
            else { FileTransferMainUI.isCollate = false; }


            FileTransferMainUI.paper_size_name = iniObj.Read("Paper Size Name", "Printer Preference");


            temp_value = iniObj.Read("Duplex", "Printer Preference");
            if (temp_value == "true" || temp_value == "TRUE" || temp_value == "True")
            { FileTransferMainUI.duplex = true; }
            else { FileTransferMainUI.duplex = false; }

            // A missing or non-numeric value sets the count to 0, because TryParse assigns 0 on
            // failure.
            Int32.TryParse(iniObj.Read("Paper Count", "Printer Preference"), out FileTransferMainUI.paper_count);
            Int32.TryParse(iniObj.Read("Pages Per Sheet", "Printer Preference"), out FileTransferMainUI.pages_PerSheet);

            #endregion

            RPCFTLog.WriteLogFile("All values read from ini");
        }

        #endregion

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is no longer pressed, so the exception is caught
            // and logged.
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    this.DragMove();    //allows user to move the dialog window by dragging
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception drag move " + ex.ToString());
                }
            }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Order matters. App.DefaultPrinter takes ps.PrinterName before it is overwritten,
            // which is the last name set by Preferences_Click, or the default printer name that a
            // new PrinterSettings starts with.
            App.bContinue = true;
            App.DefaultPrinter = ps.PrinterName; 
            // App.SelectedPrinter comes from PrinterListCombo_SelectionChanged.
            ps.PrinterName = App.SelectedPrinter;

            IniFile objFile = new IniFile("Path.INI");
            string path = objFile.Read("path", "Path");
            objFile = new IniFile("JALVERASettings.ini");
            // The flag is stored per host, so each host keeps its own choice.
            if (DACheckBox.IsChecked == true)   //do not show dialog next time
            {
                objFile.Write("DontShowPrintDailoge_" + App.hostMacID, "1", "JALVERAPrinter");
            }
            else
            {
                objFile.Write("DontShowPrintDailoge_" + App.hostMacID, "0", "JALVERAPrinter");
            }
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Lists local and connected queues; each queue is disposed by the using once its
                // name has been read.
                LocalPrintServer server = new LocalPrintServer();

                // A new PrinterSettings starts out naming the system default printer, which is
                // used below to preselect it.
                string defaultPrinter = new System.Drawing.Printing.PrinterSettings().PrinterName;
                foreach (PrintQueue printQueue in server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }))
                using (printQueue)
                {
                    string printerName = printQueue?.Name;

                    if (string.IsNullOrWhiteSpace(printerName))
                    {
                        continue;
                    }

                    // Three named printers are left out of the list.
                    if (printerName == "CalvaBex Printer" || printerName == "PDFLite" || printerName == "RemoteDesktop Printer")
                    {
                        continue;
                    }

                    // A name already in the list is not added again.
                    if (!PrinterListCombo.Items.Contains(printerName))
                    {
                        PrinterListCombo.Items.Add(printerName);
                    }

                    // Case-insensitive match. Setting SelectedItem raises SelectionChanged, which
                    // stores the name in App.SelectedPrinter and in the INI file.
                    if (string.Equals(printerName, defaultPrinter, StringComparison.OrdinalIgnoreCase))
                    {
                        this.PrinterListCombo.SelectedItem = printerName;
                        App.DefaultPrinter = printerName;  // - this happens at launch 

                    }
                }

                // No default match: the first printer is selected. Empty list: printing controls
                // are disabled and the open-document option is forced on.
                if (PrinterListCombo.SelectedItem == null)
                {
                    if (PrinterListCombo.Items.Count > 0)
                    {
                        PrinterListCombo.SelectedIndex = 0;
                    }
                    else
                    {
                        this.PrinterListCombo.IsEnabled = false;
                        this.OpenDocumentRadioButton.IsChecked = true;
                        this.Preferences.IsEnabled = false;
                        this.Print2RadioButton.IsEnabled = false;
                    }
                }
                else
                {
                    // Reached only when the default printer was found; selecting index 0 above
                    // leaves the radio buttons as they were.
                    this.OpenDocumentRadioButton.IsChecked = false;
                }
            }
            catch (System.Exception ex)
            {                               
                // Any failure while enumerating, such as the spooler being unavailable as the log
                // text says, gets the same fallback as an empty list.
                this.PrinterListCombo.IsEnabled = false;
                this.OpenDocumentRadioButton.IsChecked = true;
                this.Preferences.IsEnabled = false;
                this.Print2RadioButton.IsEnabled = false;
                RPCFTLog.WriteLogFile("PrintSpooler service disable, coming out [" + ex.ToString() + "]");
            }
        }


        private string[] GetAvailablePrinters()
        {
            // Snapshot of the installed printer names; the returned list is built from the print
            // servers below.
            string[] printers = new string[PrinterSettings.InstalledPrinters.Count];
            PrinterSettings.InstalledPrinters.CopyTo(printers, 0);

            List<string> allPrinters = new List<string>();
            List<string> uncServerList = new List<string>();

            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            ManagementObjectCollection objectCollection = objectSearcher.Get();
            foreach (ManagementObject mo in objectCollection)
            {
                // Normalizes SystemName to UNC form by trimming leading backslashes and adding
                // exactly two. Example: "HOST" or "\\HOST" both give "\\HOST".
                string radServer = @"\\" + mo["SystemName"].ToString().TrimStart('\\');

                // Each server is queried once, however many of its printers WMI reports.
                if (!uncServerList.Contains(radServer))
                    uncServerList.Add(radServer);
            }

            foreach (string server in uncServerList)
            {
                PrintServer printServer = new PrintServer(server);
                try
                {
                    PrintQueueCollection printQueues = printServer.GetPrintQueues();
                    // Names are appended per server without removing duplicates across servers.
                    allPrinters.AddRange(printQueues.Select(q => q.Name));
                }
                catch (Exception)
                {
                    // The current user may not have access to the server,
                    // or an JALVERA error could occur, so skip fail silently
                    // rather than showing an error message
                    continue;
                }
            }
            return (allPrinters.ToArray());
        }

        /// <summary>
        /// validity get the default printer using "is default printer property"
        /// </summary>
        /// <returns></returns>
        public string Get_Default_Printer()
        {
            // One settings object is reused and renamed for each installed printer until
            // IsDefaultPrinter reports true.
            PrinterSettings settings = new PrinterSettings();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                settings.PrinterName = printer;
                if (settings.IsDefaultPrinter)
                    return printer;
            }
            // Thrown when no installed printer is the default, including when none are installed;
            // Get_Default_Preferences does not catch it.
            throw new InvalidOperationException("Default printer not found.");
        }

        /// <summary>
        /// get the default printer preference for print file functionality
        /// step 1: get the default printer using "is default printer property"
        /// step 2: get default print setting of default printer
        /// step 3: write them to ini
        /// </summary>
        public void Get_Default_Preferences()
        {
            // Any exception from Get_Default_Printer propagates to the caller before any field
            // changes.
            defaultPrinterName = Get_Default_Printer();

            #region Default : PrinterSettings
            // The settings are taken as the driver's defaults for the default printer; no dialog
            // is involved.
            PrinterSettings printerSettings = new PrinterSettings();
            printerSettings.PrinterName = defaultPrinterName;
            System.Drawing.Printing.PageSettings ps_pageSettings = printerSettings.DefaultPageSettings;
            copyCount = printerSettings.Copies;
            doesCollate = printerSettings.Collate;
            orientation = (printerSettings.DefaultPageSettings.Landscape ? System.Printing.PageOrientation.Landscape : System.Printing.PageOrientation.Portrait);
            isColor = printerSettings.DefaultPageSettings.Color;
            System.Drawing.Printing.PaperSize ps_paperSize = ps_pageSettings.PaperSize;
            paperSize_name = ps_paperSize.PaperName;
            isDuplex = (printerSettings.Duplex == System.Drawing.Printing.Duplex.Simplex ? false : true);
            // Reads pages per sheet through the page settings' PrinterSettings, as get_Info does.
            pagesPerSheet = GetPagesPerSheet(ps_pageSettings.PrinterSettings);
            isLandscape = ps_pageSettings.Landscape;
            #endregion

            // Unlike get_Info, this leaves Papersize, bounds and the hard margins in
            // FileTransferMainUI untouched.
            FileTransferMainUI.Orientation = orientation;
            FileTransferMainUI.color = isColor;
            FileTransferMainUI.duplex = isDuplex;
            FileTransferMainUI.Landscape = isLandscape;
            FileTransferMainUI.paper_size_name = paperSize_name;
            FileTransferMainUI.paper_count = copyCount;
            FileTransferMainUI.isCollate = doesCollate;
            FileTransferMainUI.pages_PerSheet = pagesPerSheet;

            RPCFTLog.WriteLogFile("Default Printer Preference: for Fresh Installation");

            RPCFTLog.WriteLogFile("default Printer : " + defaultPrinterName);
            RPCFTLog.WriteLogFile("No of Copies : " + FileTransferMainUI.paper_count);
            RPCFTLog.WriteLogFile("Collate : " + FileTransferMainUI.isCollate);
            RPCFTLog.WriteLogFile("isLandscape : " + FileTransferMainUI.Landscape);
            RPCFTLog.WriteLogFile("Orientation : " + FileTransferMainUI.Orientation);
            RPCFTLog.WriteLogFile("Duplex : " + FileTransferMainUI.duplex);
            RPCFTLog.WriteLogFile("Color : " + FileTransferMainUI.color);
            RPCFTLog.WriteLogFile("Paper Size Name : " + FileTransferMainUI.paper_size_name);
            RPCFTLog.WriteLogFile("Pages Per Sheet : " + FileTransferMainUI.pages_PerSheet);

            // Persisting here makes the Orientation key non-empty, so the next construction loads
            // these values through Read_from_INI.
            Write_in_INI();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only user cancels set the flag; a close through Continue leaves App.bCancel as it
            // was.
            if(bCancelledbyUser)
             App.bCancel = true;
        }

        private void PrinterListCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Also runs for the programmatic selection in Window_Loaded, so the INI
            // "DefaultPrinter" key is rewritten at every load that selects a printer.
            App.SelectedPrinter = PrinterListCombo.SelectedItem.ToString();
            IniFile objFile = new IniFile("JALVERASettings.ini");
            objFile.Write("DefaultPrinter", App.SelectedPrinter, "JALVERAPrinter");
        }

        private void DailogClose_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application; it is left alone while the window
            // shows the wait cursor.
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void DailogClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                // Resets to the arrow rather than to any earlier override.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void DACheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

    }
}
