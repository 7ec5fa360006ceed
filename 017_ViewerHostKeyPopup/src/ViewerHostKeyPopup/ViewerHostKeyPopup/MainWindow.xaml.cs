using System;
using System.Windows;
using System.Windows.Threading;
using TalroLorCommands;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// The host-key prompt: asks for the personal key of the host App.HostDesc and hands it to the viewer in
    /// RPCSettings.ini [HostDesc] HostKey (base64 when it holds special characters), remembering it in the performance
    /// viewer's settings.json when App found one. In the session-logger modes it records the fields App parsed and
    /// closes; in the restart modes (8, 9: never shown) it sends the "computer restarted" alert and restarts the machine.
    /// </summary>
    public partial class MainWindow : Window
    {
        private IniFile ini = new IniFile(RPCConstants.RPC_INI_FILE_NAME);

        public MainWindow()
        {
            InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;

            if (App.cmdvalue == App.SESSION_LOGGER || App.cmdvalue == App.HD_SESSION_LOGGER || App.cmdvalue == App.OTA_SESSION_LOGGER || App.cmdvalue == App.END_SESSION_LOGGER)
            {
                ShowInTaskbar = false;
                Opacity = 0;
                Loaded += delegate { WriteSessionLog(); Close(); };
            }
            else if (App.cmdvalue == App.MACHINE_RESTART || App.cmdvalue == App.MACHINE_RESTART_SAFE_MODE)
            {
                Dispatcher.BeginInvoke(new Action(RestartMachine), DispatcherPriority.ApplicationIdle);
            }
            else
            {
                HostNameText.Text = App.HostDesc;
                HostNameText.ToolTip = App.HostDesc;
                Topmost = App.bAlwaysOn;
                RememberKey.IsChecked = ini.Read(RPCConstants.RPC_INI_SET_RK, RPCConstants.RPC_INI_SEC_ADV) == "1";
                if (App.bInstant)
                {
                    RememberKey.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string key = NewHKey.Password;
            if (string.IsNullOrEmpty(key))
            {
                NewHKey.Focus();
                return;
            }
            bool remember = RememberKey.IsChecked == true && RememberKey.Visibility == Visibility.Visible;
            ini.Write("HostKey", App.ConvertToBase64ForPK(key), App.HostDesc);
            ini.Write(RPCConstants.RPC_INI_SET_RK, remember ? "1" : "0", App.HostDesc);
            if (App.bWriteInJson)
            {
                SessionSettings sessionSettings = new SessionSettings();
                sessionSettings.machineID = App.hostMacID;
                sessionSettings.authentication = new authentication { remember = remember, personalKey = key };
                PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(sessionSettings);
            }
            Log.WriteLogFile("Host key entered for " + App.HostDesc + " (remember " + remember + ")");
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("HostKey", string.Empty, App.HostDesc);
            Log.WriteLogFile("Host key prompt cancelled for " + App.HostDesc);
            Close();
        }

        private void WriteSessionLog()
        {
            Log.WriteLogFile("SESSION LOG [" + App.cmdvalue + "] username=" + App.log_username + " machine_id=" + App.log_machine_id
                + " viewer_machine_id=" + App.log_viewer_machine_id + " viewer_ip=" + App.log_viewer_ip + " host_ip=" + App.log_host_ip
                + " viewer_type=" + App.log_viewer_type + " proxy_server=" + App.log_proxy_server + " latency=" + App.log_latency
                + " connection_type=" + App.log_connection_type + " is_viewer_latest=" + App.log_Is_viewer_latest
                + " connection_id=" + App.log_connection_ID + " customer=" + App.log_customername + " customer_email=" + App.log_customeremail
                + " description=" + App.log_description + " group_id=" + App.log_group_ID + " proxy_topic=" + App.log_proxy_topic
                + " start_time=" + App.log_start_time + " viewermacid=" + App.log_viewermacid + " session_id=" + App.log_session_id
                + " encode_time=" + App.log_encode_time + " capture_time=" + App.log_capture_time + " roundtrip=" + App.log_roundtrip_transfer_value
                + " ping_result=" + App.log_ping_result + " proxy_name=" + App.log_proxy_name + " host_ping=" + App.log_host_ping
                + " viewer_ping=" + App.log_viewer_ping + " encode_type=" + App.log_encode_type + " reconnection_state=" + App.log_reconnection_state);
        }

        private void RestartMachine()
        {
            bool safeMode = App.cmdvalue == App.MACHINE_RESTART_SAFE_MODE;
            string result = string.Empty;
            new EmailAlerts().RestartComputer(Environment.MachineName, App.log_proxy_topic, ref result);
            Log.WriteLogFile("RESTART : restarting " + (safeMode ? "in safe mode" : "normally"));
            HostCommands.Restart(safeMode);
            Close();
        }
    }
}
