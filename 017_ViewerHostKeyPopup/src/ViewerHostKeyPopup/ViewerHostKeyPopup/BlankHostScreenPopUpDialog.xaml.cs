using System;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows;
using TalroLorCommands;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Installs or uninstalls the blank-host-screen display driver (the "Calvabex Graphics Adapter") from DriverPath,
    /// with pnputil; as a dialog (mode 10) the user confirms first, silently (INSTALL, UNINSTALL) it runs at once.
    /// Each operation sets the global BlankHostDriverOperationDone event and RPCSettings.ini InstallDisplayDriver.
    /// </summary>
    public partial class BlankHostScreenPopUpDialog : Window
    {
        private const string GraphicsAdapterName = "Calvabex Graphics Adapter";

        public string DriverPath;
        public bool IsUninstallDriver;

        public BlankHostScreenPopUpDialog()
        {
            InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;
        }

        public bool IsGraphicsAdapterInstalled()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController"))
                {
                    foreach (ManagementObject adapter in searcher.Get())
                    {
                        if (Convert.ToString(adapter["Name"]).IndexOf(GraphicsAdapterName, StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("BHS : E @ IsGraphicsAdapterInstalled : " + ex.Message);
            }
            return false;
        }

        public bool ExecuteBlankHostScreenDriverInstall(string driverPath, bool showProgress)
        {
            if (showProgress)
            {
                MessageText.Text = Properties.strings.Text_InstallingDrive;
                ButtonPanel.IsEnabled = false;
            }
            int exitCode = HostCommands.Run("pnputil.exe", "/add-driver \"" + Path.Combine(driverPath ?? string.Empty, "*.inf") + "\" /install");
            bool installed = exitCode == 0 || exitCode == 3010;
            Log.WriteLogFile("BHS : driver install from " + driverPath + " : " + (installed ? "done" : "failed"));
            if (installed)
            {
                new IniFile("RPCSettings.ini").Write("InstallDisplayDriver", "1", "General Settings");
                new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.BLANK_HOST_SCREEN_INSTALLED).Set();
            }
            new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.BLANK_HOST_DRIVER_OPERATION).Set();
            return installed;
        }

        public bool ExecuteBlankHostScreenDriverUnInstall(string driverPath)
        {
            bool removed = false;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceName, InfName FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementObject driver in searcher.Get())
                    {
                        if (Convert.ToString(driver["DeviceName"]).IndexOf(GraphicsAdapterName, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            removed |= HostCommands.Run("pnputil.exe", "/delete-driver " + driver["InfName"] + " /uninstall /force") == 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("BHS : E @ ExecuteBlankHostScreenDriverUnInstall : " + ex.Message);
            }
            Log.WriteLogFile("BHS : driver uninstall (" + driverPath + ") : " + (removed ? "done" : "nothing removed"));
            if (removed)
            {
                new IniFile("RPCSettings.ini").Write("InstallDisplayDriver", "0", "General Settings");
            }
            new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.BLANK_HOST_DRIVER_OPERATION).Set();
            return removed;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            if (IsUninstallDriver)
                ExecuteBlankHostScreenDriverUnInstall(DriverPath);
            else
                ExecuteBlankHostScreenDriverInstall(DriverPath, true);
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // However the dialog is closed (its buttons or the title bar), the process ends, as the program's other windows end it.
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
    }
}
