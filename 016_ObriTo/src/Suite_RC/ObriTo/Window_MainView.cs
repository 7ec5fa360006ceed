/*
 * Fills the preferences panel from the settings INI file, reacts to a cross-process single sign-on
 * change signal, tears the signed-in state down on logout, and restarts or feeds the host-list
 * refresh. Preferences_Loaded reads each stored key, sets the matching control and writes defaults
 * back for some missing keys. It holds the PreferenceLoading flag up until every control is set.
 * WaitForSSOChangeEvent blocks on a named system event, and each signal starts a worker thread
 * that marshals a message box and logoutToolStripMenuItem_Click onto the UI thread. Logout clears
 * UI and login fields, aborts the background event threads and closes the host-list socket before
 * showing the sign-in screen.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Management;
using System.Net.WebSockets;
using System.Windows.Threading;

using static ObriTo.App;

using System.Runtime.InteropServices;
using System.Web;
using System.Net.Sockets;
using ObriTo.Common;
using WebSocketSharp;
using System.Windows.Media.Effects;

using System.Windows.Forms;
using WebSocketClient;
using static ObriTo.RPC_Components.RPCViewer;
using static ObriTo.Common.CommonUtilityFunctions;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        #region Loaded Functions


        /// <summary>
        /// Runs the INI reads in a fixed order. PreferenceLoaded is false and PreferenceLoading
        /// stays true from the first matched setting until the end, when both flip together.
        /// HWAcclr is written twice on Windows 7 or later, first from ViewerHW and later from
        /// HostHW, so HostHW decides its final state.
        /// </summary>
        private void Preferences_Loaded()
        {
            this.PreferenceLoaded = false;
            // Replaces the shared ini field, so later reads and writes anywhere in the class go to
            // RPCSettings.ini.
            ini = new IniFile("RPCSettings.ini");

            //Filling Remember key setting
            string cbRemember_Data = ini.Read("RememberKey", "Advanced Settings");

            
            if (cbRemember_Data == "1")
            {
                this.PreferenceLoading = true;
            }

            //Filling OnCloseLock setting
            string cbOnCLose_Data = ini.Read("OnCloseLock", "Advanced Settings");

            if (cbOnCLose_Data == "1")
            {
                PreferenceLoading = true;
                LockOnSessionEnd.IsChecked = true;
            }
            else
            {
                PreferenceLoading = true;
                LockOnSessionEnd.IsChecked = false;
            }

            //Filling ViewerHW setting
            if (App.IsWindows7orAbove == true)
            {
                string cbViewHW_Data = ini.Read("ViewerHW", "Advanced Settings");

                if (cbViewHW_Data == "1")
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = true;
                }
                else
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = false;
                }
            }
            
            string cbRecSound_Data = ini.Read("ReceiveSound", "General Settings");

            if (cbRecSound_Data == "1")
            {
                PreferenceLoading = true;
            }

            string cbNotify_Data = ini.Read("Notify", "General Settings");

            if (cbNotify_Data == "1")
            {
                PreferenceLoading = true;
                ShowNotifications.IsChecked = true;
            }

            // Any value other than "0" checks the box, including an empty string from a missing
            // key.
            string cbKeyC_Data = ini.Read("KeyC", "General Settings").Trim();

            if (cbKeyC_Data != "0")
            {
                PreferenceLoading = true;
                KeyCombination.IsChecked = true;
            }

            //Load Quality setting
            string slcol_Data = ini.Read("SelectedQuality", "General Settings");

            // "quality" maps to index 1, "speed" to index 2, and anything else, including an empty
            // value, falls back to index 0.
            if (slcol_Data.Trim() == "quality")
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 1;
            }
            else if (slcol_Data.Trim() == "speed")
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 2;
            }
            else
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 0;
            }

            //Filling Inactivity setting


            string Inactivity_Data = ini.Read("Inactivity", "General Settings");

            // The stored value is a dictionary key, not a slider position. A key missing from
            // INA_Slider_Dic leaves TryGetValue's default of 0, which is replaced by 30, and
            // UpdateInactivitySlider shows position 30 as Off.
            if (Inactivity_Data != "")
            {
                this.PreferenceLoading = true;
                int value;
                INA_Slider_Dic.TryGetValue(Inactivity_Data, out value);
                if (value == 0)
                {
                    value = 30;
                }

                UpdateInactivitySlider(value);
            }
            else
            {
                // With no stored value, the slider shows Off. The key is written back as "1440"
                // and the JSON setting gets a timeout of 0, so the next load takes the first
                // branch.
                this.PreferenceLoading = true;
                UpdateInactivitySlider(30);
                ini.Write("Inactivity", "1440", "General Settings");
                PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(0);
            }

            //Filling Enable In LAN setting
            string cbLan_Data = ini.Read("EnableLan", "Network Settings");
            if (cbLan_Data == "1")
            {
                enableLanCombo.IsChecked = true;
            }
            else
            {
                enableLanCombo.IsChecked = false;
            }


            
                //Filling MinimizeTray setting
                string cbMinTray_Data = ini.Read("MinimizeTray", "General Settings");
                // The checkbox is the inverse of the stored value: "1" unchecks it. For CalvaBex a
                // stored "1" is left as is, while any other value is normalised to "0". Other
                // products rewrite the same value they derived.
                if (App.ProductName == "CalvaBex")
                {
                    if (cbMinTray_Data == "1")
                    {
                        ShowHidechkBox.IsChecked = false;
                    }
                    else
                    {
                        ShowHidechkBox.IsChecked = true;
                        ini.Write("MinimizeTray", "0", "General Settings");
                    }
                }
                else
                {
                    if (cbMinTray_Data == "1")
                    {
                        ShowHidechkBox.IsChecked = false;
                        ini.Write("MinimizeTray", "1", "General Settings");
                    }
                    else
                    {
                        ShowHidechkBox.IsChecked = true;
                        ini.Write("MinimizeTray", "0", "General Settings");
                    }
                }
            

            //Filling Hostside Hardware Acceleration Settings
            if (App.IsWindows7orAbove == true)
            {
                string cbHost_HW_Data = ini.Read("HostHW", "Advanced Settings");

                if (cbHost_HW_Data == "0")
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = false;
                }
                else
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = true;
                }
            }
            

            ////TRIM TEXTS
            
                if (ShowHidechkBox.Content.ToString().Length > 46)
                {
                    string str = ShowHidechkBox.Content.ToString().Substring(0, 42);
                    ShowHidechkBox.Content = str + "...";
                    ShowHidechkBox.ToolTip = ObriTo.Properties.strings.MINIMIZE_TO_SYSTEM_TRAY;
                }
                else
                    ShowHidechkBox.Content = ShowHidechkBox.Content;

                if (ShowNotifications.Content.ToString().Length > 46)
                {
                    string str = ShowNotifications.Content.ToString().Substring(0, 42);
                    ShowNotifications.Content = str + "...";
                    ShowNotifications.ToolTip = ObriTo.Properties.strings.SHOW_DESKTOP_NOTIFICATIONS;
                }
                else
                    ShowNotifications.Content = ShowNotifications.Content;

                if (KeyCombination.Content.ToString().Length > 46)
                {
                    string str = KeyCombination.Content.ToString().Substring(0, 42);
                    KeyCombination.Content = str + "...";
                    KeyCombination.ToolTip = ObriTo.Properties.strings.String_SettingsKeyCombinations;
                }
                else
                    KeyCombination.Content = KeyCombination.Content;

                if (enableLanCombo.Content.ToString().Length > 46)
                {
                    string str = enableLanCombo.Content.ToString().Substring(0, 42);
                    enableLanCombo.Content = str + "...";
                    enableLanCombo.ToolTip = ObriTo.Properties.strings.String160;
                }
                else
                    enableLanCombo.Content = enableLanCombo.Content;

                if (HWAcclr.Content.ToString().Length > 46)
                {
                    string str = HWAcclr.Content.ToString().Substring(0, 42);
                    HWAcclr.Content = str + "...";
                    HWAcclr.ToolTip = ObriTo.Properties.strings.String163;
                }
                else
                    HWAcclr.Content = HWAcclr.Content;
            

            string value_disableUDP = string.Empty;
            value_disableUDP = ini.Read("disable_p2p", "General Settings");
            // A missing key or "0" checks the box and "1" unchecks it. Any other value leaves the
            // checkbox in whatever state it already had.
            if (value_disableUDP == "0" || value_disableUDP == string.Empty)
            {
                chkEnableUDP.IsChecked = true;
            }
            else if (value_disableUDP == "1")
            {
                chkEnableUDP.IsChecked = false;
            }
            GetAndSetAutoRecordingPath();
            

            // The auto-recording flag is stored per user. The last username saved under
            // DesktopIconClick is used as the section name in the separate configuration INI.
            string clickeddesktopIconUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            bool isChkboxAutoRecordingChecked = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", clickeddesktopIconUserName) == "1" ? true : false;
            chkEnableAutoSessionRecording.IsChecked = isChkboxAutoRecordingChecked;
           
            PreferenceLoading = false;
            PreferenceLoaded = true;
            BackFromPreference.Focus();
        }

        /// <summary>
        /// Slider positions are 30 to 94 in steps of 8, then 100, and each maps to a localized
        /// label from Off up to 8 hours. A value not in the list leaves the label unchanged but
        /// still moves the slider.
        /// </summary>
        private void UpdateInactivitySlider(int TimeOut)
        {
            switch (TimeOut)
            {
                case 30:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_Off;
                    break;
                case 38:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_30Minutes;
                    break;
                case 46:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_1Hour;
                    break;
                case 54:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_2Hour;
                    break;
                case 62:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_3Hour;
                    break;
                case 70:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_4Hour;
                    break;
                case 78:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_5Hour;
                    break;
                case 86:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_6Hour;
                    break;
                case 94:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_7Hour;
                    break;
                case 100:
                    InactivityLabel.Content = ObriTo.Properties.strings.String_8Hour;
                    break;
            }

            InactivitySlider.Value = TimeOut;
        }

        /// <summary>
        /// Runs on a worker thread started by WaitForSSOChangeEvent. Dispatcher.Invoke blocks it
        /// until the UI thread has shown the message, logged out and cleared the cursor override.
        /// Exceptions from that work are only logged.
        /// </summary>
        private void SSOAccountChangedToNonSSOMsg()
        {
           string dispMsg;

            try
            {
                dispMsg = ObriTo.Properties.strings.SSO_Setting_Update_Relogin;

                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    CommonUtilityFunctions.ShowMsgBox(this, dispMsg, 1, "HelpDesk Confirmation");
                    logoutToolStripMenuItem_Click(null, null);
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    return;
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }

        /// <summary>
        /// Long-running listener for the named SSO change event. The outer loop retries creating
        /// the handle after a failure. The inner loop waits forever, and an exception there is
        /// logged before waiting again.
        /// </summary>
        private void WaitForSSOChangeEvent()
        {           
            int catchcount = 0;

            while (true)
            {
                try
                {
                    // A named, manual-reset handle lets another process signal this one by the
                    // shared event name.
                    EventWaitHandle eventSSOChanged = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SSO_CHANGE);
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Wait For SSO ChangeEvent: Waiting");
                            eventSSOChanged.WaitOne();
                            RPCSuiteLog.WriteLogFile("Wait For SSO ChangeEvent: Waiting Received");
                            // Manual-reset events stay signalled until reset, so without this
                            // Reset the next WaitOne would return at once and start message
                            // threads in a tight loop.
                            eventSSOChanged.Reset();

                            // The message is shown on a separate thread so this loop goes straight
                            // back to waiting instead of blocking on the dialog.
                            new Thread(SSOAccountChangedToNonSSOMsg).Start();
                        }
                        catch (ThreadAbortException)
                        {
                            eventSSOChanged.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForSSOChangeEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    catchcount = catchcount + 1;
                    RPCSuiteLog.WriteLogFile(@"Exception while WaitForSSOChangeEvent event (" + catchcount.ToString() + ") at WaitForSSOChangeEvent: " + ex.Message);

                    if (catchcount < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        #endregion

        #region Menu_Items_Click

        /// <summary>
        /// Also called from the SSO change path with null arguments, so it must not depend on
        /// sender or e. Steps run on the UI thread: clear cached host descriptions and login state,
        /// reset the tray icon, stop background threads and the host-list socket, then show the
        /// sign-in grid and restore the username according to RememberMe.
        /// </summary>
        public void logoutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("Logout Initiated");
            if (File.Exists(App.dataPath + @"HostDescriptions.xml"))
            {
                File.Delete(App.dataPath + @"HostDescriptions.xml");
            }

            txtEmailAddressOpt.Text = string.Empty;

            LoginErrorText.Text = string.Empty;
            OnlineHoststryingConnection.Clear();

            this.ServiceQueueBack.Visibility = Visibility.Collapsed;
            this.updatingConnectionStatus = false;
            // Persisting Login as "false" records the signed-out state in the INI.
            ini.Write("Login", "false", "DesktopIconClick");
            ini.Write("isLegacyUser", "False", "General Settings");
            ViewerLoggedIn = false;
            this.LoggedInOptionsStrip.Visibility = Visibility.Collapsed;
            this.optionsToolStripMenuItem.Visibility = Visibility.Collapsed;

            this.LogoutMenu.Visibility = Visibility.Collapsed;

            this.UpgradeGrid.Visibility = Visibility.Collapsed;
           
            RPCApp.IsSubUser = false;
            EntUser = false;
            IsSubAdmin = false;
            IsSuperAdmin = false;
            objLogin2FAuthentication = null;
            RPCApp.LoggedinUserAssignee = string.Empty;

            // Set to "6" here and set again near the end, where SSO login overrides it with "11".
            Controller.Text = "6";

            this.CreateConnectionIDLabel.IsEnabled = this.TechniciansButton.IsEnabled = false;

            
            viewDefined = false;
            LoginButton.IsEnabled = true;

            password.Password = "";
            
            Intellisense = false;

            UsernameIntellisense.Visibility = Visibility.Collapsed;
            
                
            // An existing tray icon is switched to its logged-out state. Otherwise a new one is
            // created and its tray events are wired to this window's handlers.
            if (notifyIcon != null)
            {
                notifyIcon.UpdateOnLogout();
            }
            if (notifyIcon != null)
            {
                notifyIcon.HidePreferenceMenuItem();
                HideSeparatorMenu();               
                notifyIcon.UpdateNotifyIcon(ObriTo.RPC_Components.RPCViewer.NotifyIconState.NotActive);
            }
            else
            {
                notifyIcon = new NotifyIcon(this, ObriTo.RPC_Components.RPCViewer.NotifyIconState.NotActive);
                notifyIcon.openEvent += new EventHandler(OpenCalvaBexFromTray);
                notifyIcon.PreferenceRPCEvent += new EventHandler(PreferenceFromTray);
                notifyIcon.SendErrorRPCEvent += new EventHandler(FeedbackFromTray);
                notifyIcon.closeEvent += new EventHandler(CloseApplication);
                notifyIcon.UpdateEvent += new EventHandler(CheckForUpdateFromTray);              
            }
            ClearHostsInTree();
            this.Focus();
            username.Focus();

            // Each background listener thread is aborted only if it exists and is still running,
            // so a repeated logout skips threads already stopped.
            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                RemoveHostReceiveEventthread.Abort();

            if (FBMessageBroadCastEventthread != null && FBMessageBroadCastEventthread.IsAlive)
                FBMessageBroadCastEventthread.Abort();

            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                ChangePersonalKeyEventThread.Abort();

            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                EndSessionReceiveEventthread.Abort();

            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                SuiteWebsocketForRefreshThread.Abort();

            if (SuitePingThread != null && SuitePingThread.IsAlive)
                SuitePingThread.Abort();

            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }

            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }

            // The socket is closed only while connected, and the field is cleared in every case so
            // a later login must create a new one.
            if(webSockForHostList != null)
            {
                if (webSockForHostList.isConnected)
                    webSockForHostList.CloseConnection();
                webSockForHostList = null;
            }

            SignUpNowGrid.Visibility = Visibility.Visible;

            Refresh(SignUpNowGrid);
            ShowGrid(0);

            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;

            System.Windows.Input.Mouse.OverrideCursor = null;

            if (bSSOLogin)
            {
                Controller.Text = "11";
                EnableSSOLoginButton();
            }
            else
            {
                Controller.Text = "6";
            }

            // Any RememberMe value other than "0", including a missing key, restores the last
            // username. Focus then goes to the password box if a name was restored, or to the
            // username box if none was.
            if (ini.Read("RememberMe", "General Settings") != "0")
            {
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!string.IsNullOrEmpty(username.Text.ToString()))
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    ssousername.Text = ini.Read("Username", "DesktopIconClick");
                    ssousername.Focus();
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (!bSSOLogin)
                {
                    username.Text = "";
                    password.Password = "";
                    username.Focus();
                }
                else
                {
                    ssousername.Text = "";

                    // For SSO, focus is set both immediately and again once queued input work
                    // runs, at Input priority, so the SSO username box ends up focused after
                    // pending layout and input processing.
                    Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(delegate ()
                    {
                        ssousername.Focus();
                        Keyboard.Focus(ssousername);
                        Refresh(ssousername);
                    }));

                    ssousername.Focus();
                    Keyboard.Focus(ssousername);
                    Refresh(ssousername);
                }
            }

            RPCSuiteLog.WriteLogFile("Logged out");



        }

        /// <summary>
        /// The refresh thread is restarted unless ServiceType is "2" or "3" and ServiceStarted is
        /// "1" at the same time. It is only restarted if the thread object already exists, so
        /// nothing starts before a refresh thread has first been created elsewhere.
        /// </summary>
        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            if (!(ini.Read("ServiceType", "General Settings").Trim() == ("2") || ini.Read("ServiceType", "General Settings").Trim() == ("3")) || !(ini.Read("ServiceStarted", "General Settings").Trim() == ("1")))
            {
                if (SuiteWebsocketForRefreshThread != null)
                {
                    if (SuiteWebsocketForRefreshThread.IsAlive)
                        SuiteWebsocketForRefreshThread.Abort();
                    // A running thread cannot be restarted, so a new Thread object is built each
                    // time, and it is given an STA apartment before Start.
                    SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                    SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                    SuiteWebsocketForRefreshThread.Start();
                }
            }
            // The wait cursor covers only this synchronous handler; the refresh itself continues
            // on the new thread after the cursor returns to an arrow.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Same restart as refreshButton_Click but without the INI service check, and it also does
        /// nothing while the thread field is null.
        /// </summary>
        private void ReLaunchWebsocketForRefreshThread()
        {
            if (SuiteWebsocketForRefreshThread != null)
            {
                if (SuiteWebsocketForRefreshThread.IsAlive)
                    SuiteWebsocketForRefreshThread.Abort();
                SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();
            }
        }


        /// <summary>
        /// The host list file is named from the logged-in username encoded as UTF-8 then Base64
        /// plus the given extension, for example "ab" gives "YWI=" before the extension. Only the
        /// file read is inside _lockObject; parsing and display run after the lock is released. A
        /// missing file does nothing.
        /// </summary>
        public void DoRefreshForNewAccounts(string fileExtension)
        {
            string username = ini.Read("Username", "DesktopIconClick");
            string usernameEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            string rawJson = string.Empty;
            string userHostAccountPath = dataPath;
            if (File.Exists(userHostAccountPath + usernameEncoded + fileExtension))
            {
                lock (_lockObject)
                {
                    rawJson = File.ReadAllText(userHostAccountPath + usernameEncoded + fileExtension);
                }
                m_rpcViewer.PopulateAndDisplayNewAccountHostList(rawJson, ref CompleteHostList, true);
            }
        }
        /// <summary>
        /// Identical to DoRefreshForNewAccounts except that it passes false instead of true as the
        /// final argument to PopulateAndDisplayNewAccountHostList.
        /// </summary>
        public void DoRefreshForIncrementalForNewAccounts(string fileExtension)
        {
            string username = ini.Read("Username", "DesktopIconClick");
            string usernameEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            string rawJson = string.Empty;
            string userHostAccountPath = dataPath;
            if (File.Exists(userHostAccountPath + usernameEncoded + fileExtension))
            {
                lock (_lockObject)
                {
                    rawJson = File.ReadAllText(userHostAccountPath + usernameEncoded + fileExtension);
                }
                m_rpcViewer.PopulateAndDisplayNewAccountHostList(rawJson, ref CompleteHostList, false);
            }
        }

        #endregion
    }
}
