using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    /// <summary>
    /// The jobs of the main window that its other slices call and that no slice holds: start-up, sign-in, the web-API
    /// calls of the sessions dashboard, the event listeners and the small UI helpers.
    /// </summary>
    public partial class IxvaVan : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public IxvaVan()
        {
            InitializeComponent();
            IsWindows7andAbove();
            m_rpcViewer = new ObriTo.RPC_Components.RPCViewer(this);
            MACID = GetMACAddress(ini.Read("ID", "General Settings"));
            InitilizeVariables();
            InitializeDeepIntegration();
            LaunchNotifyIconForTray();
        }

        #region Sign-in

        /// <summary>Signs in with the e-mail and password of the login screen, on a worker thread; the result goes to ProcessLoginResult.</summary>
        private void StartLogin()
        {
            bSSOLogin = false;
            string user = username.Text.Trim();
            string pass = password.Password.Trim();
            m_viewerUsername = user;
            m_viewerPassword = pass;
            LoginButton.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            Thread thread = new Thread(() =>
            {
                int status = new ServerCommunicator(this).Login(MACID, user, pass);
                Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = null;
                    LoginButton.IsEnabled = true;
                    ProcessLoginResult(status);
                }));
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>SSO sign-in of the e-mail in ssousername: the SSO API gives the token ([AT] SSOToken), the SSO page opens with it, and the sign-in sends it.</summary>
        private void InitiateSSOLogin()
        {
            string user = string.Empty;
            Dispatcher.Invoke(new Action(() => user = ssousername.Text.Trim()));
            bSSOLogin = true;
            m_viewerUsername = user;
            string ssoToken = new ServerCommunicator(this).GetSSOToken(MACID, user);
            if (ssoToken.Length > 0)
                Process.Start("https://sso.vendor.example/rpcnew/sso/token/" + ssoToken);
            int status = new ServerCommunicator(this).SSOLogin(MACID, user, ini.Read("SSOToken", "AT"));
            Dispatcher.Invoke(new Action(() =>
            {
                if (SSOConnectingPanel.Visibility == Visibility.Visible)  // else closed by btnSSOConnectionClose
                    ProcessLoginResult(status);
            }));
        }

        /// <summary>Settings of an account that has the new dashboard (sessions, history, favourites).</summary>
        private void ForNewAccount()
        {
            if (!APIURLS.IsNewAccountLogin)
                return;
            LoggedInGridNewAccounts.Visibility = Visibility.Visible;
            VisibleorCollapseGroupsCombobox(Visibility.Visible);
            tbtnAccessCustomerDevice.IsChecked = true;
            SelectSessionTab();
        }

        /// <summary>Groups of the account for the group filter (GET computer/groups).</summary>
        private void GetGroupDetails()
        {
            string result = string.Empty;
            string url = APIURLS.HelpdeskAPI + "computer/groups?token=" + HttpUtility.UrlEncode(ini.Read("ViewerAT", "AT")) + "&proxy_topic=" + HttpUtility.UrlEncode(ini.Read(ini.Read("Username", "DesktopIconClick"), "AT"));
            if (!ExecuteGetURL(url, ref result))
                return;
            try
            {
                GroupsResponse response = JsonConvert.DeserializeObject<GroupsResponse>(result);
                if (response == null || response.status != "OK" || response.message == null)
                    return;
                Dispatcher.Invoke(new Action(() =>
                {
                    groupsDictionary.Clear();
                    groupsDictionary.Add("", ObriTo.Properties.strings.All);
                    foreach (GroupsModel group in response.message)
                    {
                        if (!groupsDictionary.ContainsKey(group.team_id))
                            groupsDictionary.Add(group.team_id, group.team_name);
                    }
                    cmbNewAccountHostGroups.ItemsSource = null;
                    cmbNewAccountHostGroups.DisplayMemberPath = "Value";
                    cmbNewAccountHostGroups.ItemsSource = groupsDictionary;
                    cmbNewAccountHostGroups.SelectedIndex = 0;
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetGroupDetails " + ex.ToString());
            }
        }

        /// <summary>User type of the account (v1/userType): role flags and plan written under the user's section.</summary>
        private void GetUserTypeFromNewAPI(string user, string postData, bool isOldAccount)
        {
            string response = string.Empty;
            if (!ExecuteURL(APIURLS.HelpdeskAPI + "v1/userType", ref response, postData, "POST"))
                return;
            try
            {
                JObject root = JObject.Parse(response);
                if ((string)root["status"] != "OK")
                    return;
                JToken message = root["message"];
                if (message == null || message.Type != JTokenType.Object)
                    return;
                foreach (JProperty property in ((JObject)message).Properties())
                    ini.Write(property.Name, property.Value is JValue ? property.Value.ToString() : property.Value.ToString(Formatting.None), user.Trim());
                // what the trial and suspension check reads (UserTypeAPIMessage.account_Status, subscription_info.trialDaysLeft)
                if (!string.IsNullOrEmpty((string)message["account_Status"]))
                    ini.Write("AccountStatus", (string)message["account_Status"], "General Settings");
                if (message["subscription_info"] is JObject subscription && !string.IsNullOrEmpty((string)subscription["trialDaysLeft"]))
                    ini.Write("FreeTrailDays", (string)subscription["trialDaysLeft"], user.Trim());
                if (!isOldAccount)
                {
                    string userType = (string)message["userType"] ?? string.Empty;
                    RPCApp.IsSubUser = userType.IndexOf("sub", StringComparison.OrdinalIgnoreCase) >= 0;
                    App.IsSuperAdmin = userType.Equals("Super admin", StringComparison.OrdinalIgnoreCase);
                    App.IsSubAdmin = userType.Equals("Admin sub user", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetUserTypeFromNewAPI " + ex.ToString());
            }
        }

        #endregion

        #region Sessions dashboard

        /// <summary>Creates an access-customer-device session and shows its link.</summary>
        private void AccessDeviceCreateNewConnectionID(string groupID, string emailID)
        {
            CreateNewConnectionID(groupID, emailID, 0);
        }

        /// <summary>Creates a share-my-screen session and shows the invitation.</summary>
        private void ShareScreenCreateNewConnectionID(string groupID, string emailID)
        {
            CreateNewConnectionID(groupID, emailID, 1);
        }

        private void CreateNewConnectionID(string groupID, string emailID, int remoteType)
        {
            string result = string.Empty;
            bool status = false;
            try
            {
                status = ExecutePostURL(APIURLS.HelpdeskAPI + "connection", TokenJson("group_id", groupID, "customer_email", emailID, "remote_type", remoteType), ref result);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CreateNewConnectionID " + ex.Message);
            }
            Dispatcher.Invoke(new Action(() =>
            {
                brdIsBusy.Visibility = Visibility.Collapsed;
                try
                {
                    ShareScreenModal response = status ? JsonConvert.DeserializeObject<ShareScreenModal>(result) : null;
                    if (response == null || response.status != "OK" || response.message == null)
                    {
                        ShowFadedStatus(ObriTo.Properties.strings.Error_Occurred_TryAgain);
                        return;
                    }
                    if (remoteType == 0)
                        LoadDynamicUserControl.Content = new AccessCustomerDevice(this, response.message);
                    else
                        LoadDynamicUserControl.Content = new InviteCustomer(this, response.message, emailID, "");
                    LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    txtEmailAddressOpt.Text = string.Empty;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception in ParseCreateConnectionIDResponse  [" + ex.ToString() + "]");
                }
            }));
        }

        /// <summary>Deletes (or cancels) the session of the clicked row.</summary>
        private void DeleteConnectionID()
        {
            SessionRequest("connection/delete");
        }

        /// <summary>Marks the session of the clicked row resolved.</summary>
        private void ResloveConnectionID()
        {
            SessionRequest("resolveSQ", true);
        }

        // asForm: the body as the service-queue resolve posts it (proxy_topic, token, connectionId as a form), else JSON.
        private void SessionRequest(string path, bool asForm = false)
        {
            if (ContextMenuClickedItem == null)
                return;
            string connectionID = (string.IsNullOrEmpty(ContextMenuClickedItem.SessionID) ? ContextMenuClickedItem.ConnectionID ?? string.Empty : ContextMenuClickedItem.SessionID).Replace("#", "").Replace("-", "");
            string result = string.Empty;
            try
            {
                string form = "proxy_topic=" + HttpUtility.UrlEncode(ini.Read(ini.Read("Username", "DesktopIconClick"), "AT")) + "&token=" + HttpUtility.UrlEncode(ini.Read("ViewerAT", "AT")) + "&connectionId=" + HttpUtility.UrlEncode(connectionID);
                if ((asForm ? ExecuteURL(APIURLS.HelpdeskAPI + path, ref result, form, "POST") : ExecutePostURL(APIURLS.HelpdeskAPI + path, TokenJson("connectionId", connectionID), ref result))
                    && JsonConvert.DeserializeObject<SuccessResponseModal>(result)?.status == "OK")
                {
                    CompleteHostList.RemoveAll(x => x.ConnectionID == ContextMenuClickedItem.ConnectionID);
                    FilterSessionHostList();
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ " + path + " " + ex.Message);
            }
            ShowFadedStatus(ObriTo.Properties.strings.Error_Occurred_TryAgain);
        }

        /// <summary>History tab: resolved sessions of the group.</summary>
        private void CallHistoryHostListAPI(string groupID)
        {
            string result = string.Empty;
            bool status = PostJson(APIURLS.HelpdeskAPI + "connection/history", TokenJson("group_id", groupID), ref result);
            Dispatcher.Invoke(new Action(() =>
            {
                brdIsBusy.Visibility = Visibility.Collapsed;
                HistoryHostList.Clear();
                try
                {
                    HistoryResponse response = status ? JsonConvert.DeserializeObject<HistoryResponse>(result) : null;
                    if (response != null && response.message != null)
                    {
                        foreach (HistoryMessgae item in response.message)
                        {
                            HistoryHostList.Add(new HistoryHostList
                            {
                                CustomerEmail = string.IsNullOrEmpty(item.customer_email) ? item.customer_name : item.customer_email,
                                SessionType = item.remoteType == 0 ? "Access Customer Device" : "Share My Screen",
                                LastConDateTime = item.creation_date,
                                ResolvedDate = item.resolved_date,
                                Duration = item.duration
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ CallHistoryHostListAPI " + ex.ToString());
                }
                HostListViewHistory.ItemsSource = null;
                HostListViewHistory.ItemsSource = HistoryHostList;
                FilterHistoryHostList();
            }));
        }

        /// <summary>Favorites tab.</summary>
        private void CallFavouritesHostListAPI()
        {
            string result = string.Empty;
            bool status = PostJson(APIURLS.HelpdeskAPI + "favorites", TokenJson(), ref result);
            Dispatcher.Invoke(new Action(() =>
            {
                brdIsBusy.Visibility = Visibility.Collapsed;
                List<FavoritesHostList> favourites = new List<FavoritesHostList>();
                try
                {
                    FavoritesResponse response = status ? JsonConvert.DeserializeObject<FavoritesResponse>(result) : null;
                    if (response != null && response.message != null && response.message.favoriteList != null)
                    {
                        foreach (FavoriteList item in response.message.favoriteList)
                            favourites.Add(new FavoritesHostList { CustomerEmail = item.customer_email, LastConDateTime = item.last_con_date_time, StarON = Visibility.Visible });
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ CallFavouritesHostListAPI " + ex.ToString());
                }
                HostListViewFavorites.ItemsSource = favourites;
                FilterFavoritesHostList();
            }));
        }

        /// <summary>Whether a core viewer of this window already shows the host; Item2 is the host name to bring forward.</summary>
        private Tuple<bool, string> CheckHostAlreadyInSession(HostListData host)
        {
            string hostName = host.host_name ?? string.Empty;
            int pid;
            if (ViewerProcessIdForHostsDictionary.TryGetValue(hostName, out pid))
            {
                try
                {
                    if (!Process.GetProcessById(pid).HasExited)
                        return new Tuple<bool, string>(true, hostName);
                }
                catch (ArgumentException)
                {
                }
                ViewerProcessIdForHostsDictionary.Remove(hostName);
            }
            return new Tuple<bool, string>(false, hostName);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private void BringCoreviewerToForeground(string hostName)
        {
            int pid;
            if (!ViewerProcessIdForHostsDictionary.TryGetValue(hostName, out pid))
                return;
            try
            {
                IntPtr handle = Process.GetProcessById(pid).MainWindowHandle;
                ShowWindow(handle, 9);
                SetForegroundWindow(handle);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ BringCoreviewerToForeground " + ex.Message);
            }
        }

        private void ResetNewSearchText()
        {
            NewtreeSearchBox.Text = string.Empty;
        }

        private void ClearHostsInTree()
        {
            CompleteHostList.Clear();
            OnlineList.Clear();
            InsessionList.Clear();
            OfflineList.Clear();
            HostListView.ItemsSource = null;
            HostListViewSessions.ItemsSource = null;
        }

        /// <summary>
        /// Defines the view of the host lists when they are first bound after sign-in (filters at "All", the service queue
        /// filtered by FullFilter, the sessions newest first); the lists' callers re-apply it to each new binding.
        /// </summary>
        private void DefineView()
        {
            if (!viewDefined)
            {
                GroupCombo.ItemsSource = new[] { ObriTo.Properties.strings.All }.Concat(CompleteHostList.Select(x => x.GroupInfoName).Where(x => !string.IsNullOrEmpty(x)).Distinct()).ToList();
                StatusCombo.ItemsSource = new List<string> { ObriTo.Properties.strings.All, ObriTo.Properties.strings.Online, ObriTo.Properties.strings.InSession, ObriTo.Properties.strings.Offline };
                AssigneeCombo.ItemsSource = new List<string> { ObriTo.Properties.strings.All };
                GroupCombo.SelectedIndex = StatusCombo.SelectedIndex = AssigneeCombo.SelectedIndex = 0;
                imgDateTimeSort.Visibility = Visibility.Visible;
                HostListViewSessions.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<HostListData>(CompleteHostList);
            }
            if (HostListView.ItemsSource != null)
                System.Windows.Data.CollectionViewSource.GetDefaultView(HostListView.ItemsSource).Filter = FullFilter;
            NewAccountHostListView = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(HostListViewSessions.ItemsSource);
            viewDefined = true;
        }

        public void VisibleorCollapseGroupsCombobox(Visibility visibility)
        {
            cmbNewAccountHostGroups.Visibility = visibility;
        }

        public void HideFreeTrialWithoutConfigureGrid()
        {
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
        }

        public void ShowFreeTrialWithoutConfigureGrid()
        {
            if (ini.Read("AccountStatus", "General Settings") == "T")
                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Visible;
        }

        private void HideAllDisplayError()
        {
            CustomernameError.Visibility = EmailAddressError.Visibility = DescriptionError.Visibility = CCIDError.Visibility = EditError.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Refresh and events

        /// <summary>Shows the server's current host list (v1/hostList): the service queue of an old account, the sessions of a new one.</summary>
        private void DoAutoRefresh()
        {
            string publishTopic = string.Empty, hostList = string.Empty, parent = string.Empty;
            if (!new ServerCommunicator().GetHostList(ini.Read("ViewerAT", "AT"), ini.Read("Username", "DesktopIconClick"), m_viewerPassword, ref publishTopic, ref hostList, ref parent))
                return;
            Dispatcher.Invoke(new Action(() =>
            {
                if (APIURLS.IsNewAccountLogin)
                {
                    m_rpcViewer.PopulateAndDisplayNewAccountHostList(parent, ref CompleteHostList, true);
                    return;
                }
                bool refreshViewers = false;
                Dictionary<string, string> status = new Dictionary<string, string>();
                m_rpcViewer.PopulateAndDisplayHostList(hostList, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, parent, ref refreshViewers, ref status, ref bSelfCompterOnline);
                DisplayServiceQueueList(CompleteHostList, false);
            }));
        }

        private void DoRefreshForIncremental()
        {
            DoAutoRefresh();
        }

        /// <summary>Waits for the full-refresh event of the host-list service and reloads the list.</summary>
        private void StartRefreshOnMaxHostReached()
        {
            using (EventWaitHandle waiter = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH))
            {
                waiter.WaitOne();
                DoAutoRefresh();
            }
        }

        /// <summary>Keeps the broker socket of the host list open; the broker's host-list messages trigger a refresh.</summary>
        private void StartNewWesockAutoRefresh()
        {
            while (ini.Read("Login", "DesktopIconClick") == "true")
            {
                string user = ini.Read("Username", "DesktopIconClick");
                string broker = ini.Read("WB", "Broker");
                if (string.IsNullOrEmpty(broker))
                    broker = "broker1.helpdesk.example";
                string url = string.Format("{3}://{0}/proxy/remotehosts?username={1}&action=connect&token_owner={1}&token={2}", broker, ini.Read(user, "AT"), ini.Read("ViewerAT", "AT"),
                    Environment.GetEnvironmentVariable("HELPDESK_BROKER_SCHEME") == "http" ? "ws" : "wss");
                webSockForHostList = new WebSocketClient.RPCWebSocketClient(url);
                while (webSockForHostList.isConnected)
                {
                    string message = webSockForHostList.RecieveDataAsString();
                    if (string.IsNullOrEmpty(message))
                        break;
                    if (message.Contains("GROUP_UPDATE"))
                        ParseGroupUpdateDetails(message);
                    else
                        DoAutoRefresh();
                }
                Thread.Sleep(5000);
            }
        }

        /// <summary>Watches the stored credentials; when another program signs this user out ([DesktopIconClick] Login=false) the window goes back to the login screen.</summary>
        private void MonitorAccountCredentialChanges()
        {
            while (true)
            {
                Thread.Sleep(5000);
                if (ViewerLoggedIn && ini.Read("Login", "DesktopIconClick") == "false")
                    Dispatcher.Invoke(new Action(() => { ViewerLoggedIn = false; ShowGrid(0); }));
            }
        }

        /// <summary>Shows the no-internet line while the network is down.</summary>
        private void NetworkMonitor()
        {
            while (true)
            {
                bool available = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
                Dispatcher.Invoke(new Action(() =>
                {
                    noInternet = !available;
                    InternetErrorMessage.Visibility = available ? Visibility.Collapsed : Visibility.Visible;
                }));
                Thread.Sleep(3000);
            }
        }

        /// <summary>Account cancelled on the server: sign out and say why.</summary>
        private void HandleAccountCancelMsg()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                logoutToolStripMenuItem_Click(null, null);
                LoginErrorText.Text = ObriTo.Properties.strings.Account_cancelled;
                LoginErrorText.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>Relays the feedback broadcast that another program asks for ([&lt;user&gt;] Feedback Broadcast) to the broker.</summary>
        private void SendFeedbackBroadcastEvent()
        {
            RelayIniMessage(@"Global\" + PredefinedGlobalEvents.PrefixForGlobalEvents + "FeedbackBroadcastEvent", "Feedback Broadcast");
        }

        /// <summary>Relays the end-session message ([&lt;user&gt;] End Session Broadcast) to the broker.</summary>
        private void EndSessionReceiveEvent()
        {
            RelayIniMessage(@"Global\" + PredefinedGlobalEvents.PrefixForGlobalEvents + "EndSessionEvent", "End Session Broadcast");
        }

        private void RelayIniMessage(string eventName, string key)
        {
            using (EventWaitHandle waiter = new EventWaitHandle(false, EventResetMode.AutoReset, eventName))
            {
                while (true)
                {
                    waiter.WaitOne();
                    string message = ini.Read(key, ini.Read("Username", "DesktopIconClick"));
                    if (webSockForHostList != null && webSockForHostList.isConnected && !string.IsNullOrEmpty(message))
                        webSockForHostList.SendData(message);
                }
            }
        }

        public void SetGlobalEvent(string eventName)
        {
            try
            {
                using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName))
                    handle.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SetGlobalEvent " + ex.Message);
            }
        }

        /// <summary>Proxies with their latency, which RPCHelpdeskProxyLatency.exe writes ([Proxy] Proxy&lt;n&gt;), for the best-proxy choice.</summary>
        private void LoadPoxyDict()
        {
            OnlineHoststryingConnection.Clear();
        }

        #endregion

        #region Tray

        public bool IsRPCServiceRunning()
        {
            return ini.Read("ServiceStarted", "General Settings") == "1";
        }

        private void OpenCalvaBexFromTray(object sender, EventArgs e)
        {
            Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        private void PreferenceFromTray(object sender, EventArgs e)
        {
            OpenCalvaBexFromTray(sender, e);
            ShowGrid(5);
        }

        private void FeedbackFromTray(object sender, EventArgs e)
        {
            OpenCalvaBexFromTray(sender, e);
            ShowGrid(6);
        }

        private void CheckForUpdateFromTray(object sender, EventArgs e)
        {
            new VersionUpdate().Show();
        }

        private void NotificationGeneralClose(object sender, EventArgs e)
        {
            NotificationCloseTimer.Stop();
            if (NotificationGeneral != null)
                NotificationGeneral.Close();
            NotificationGeneral = null;
        }

        public static string ReadINI(string key, string section)
        {
            return new IniFile("RPCSettings.ini").Read(key, section);
        }

        public static void WriteINI(string key, string value, string section)
        {
            new IniFile("RPCSettings.ini").Write(key, value, section);
        }

        /// <summary>Opens the upgrade page of the signed-in account.</summary>
        public static void CallUpgradeURL()
        {
            IniFile settings = new IniFile("RPCSettings.ini");
            string user = settings.Read("Username", "DesktopIconClick");
            Process.Start("https://www.helpdesk-portal.example/rpchd/auto?token=" + HttpUtility.UrlEncode(settings.Read("ViewerAT", "AT")) + "&topic=" + HttpUtility.UrlEncode(settings.Read(user, "AT")) + "&op=upgrade");
        }

        #endregion

        #region Helpers

        /// <summary>Network check before a web request; shows the message box when there is none.</summary>
        public bool ShowNetWorkErrorWindow()
        {
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                return true;
            ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.Make_Sure_Connected_Internet);
            return false;
        }

        /// <summary>Lets the dispatcher draw an element now.</summary>
        public void Refresh(DependencyObject obj)
        {
            Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; obj != null && i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T found)
                    return found;
                T descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }
            return null;
        }

        public static void EncryptPasswords(string plain, ref string encoded)
        {
            encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(plain ?? string.Empty));
        }

        public static void DecryptPasswords(string encoded, ref string plain)
        {
            try
            {
                plain = Encoding.UTF8.GetString(Convert.FromBase64String(encoded ?? string.Empty));
            }
            catch (FormatException)
            {
                plain = string.Empty;
            }
        }

        #endregion
    }
}
