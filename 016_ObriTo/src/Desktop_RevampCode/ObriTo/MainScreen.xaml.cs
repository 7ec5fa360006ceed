/*
 * Drives the main window's host lists and the launch of a remote viewer for a chosen host.
 * RefreshViewForNewAccounts rebinds the sessions list on the UI thread and shows or hides each
 * tab's panels according to SelectedTab. It then passes the list to CheckForAutoConnectToHost,
 * which starts AutoConnectToHost on a worker thread when a loaded access-customer control matches
 * a ready host. That path checks account status in the ini file, and StartConnectionToHost then
 * tries a performance connection or falls back to LaunchClassic. LaunchClassic runs
 * ConnectToHostNew, which writes per-connection ini entries, gets a viewer token, builds an
 * encrypted argument string and starts the core viewer process. Shared state includes the ini
 * object, SelectedTab, AutoConnectionID, groupsDictionary and ViewerProcessIdForHostsDictionary.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebinds the sessions list view to hostList and arranges the panels, or does nothing
        /// while viewDefined is false. Because the work is marshalled through the Dispatcher, the
        /// method can be called from worker threads. A null list throws inside the delegate, and
        /// the outer catch handles it.
        /// </summary>
        public void RefreshViewForNewAccounts(List<HostListData> hostList)
        {
            try
            {
                // Invoke blocks the calling thread until the UI work finishes, so the cursor reset
                // after it runs only once the refresh is done.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    if (viewDefined)
                    {
                        RPCSuiteLog.WriteLogFile("RefreshViewForNewAccounts Method Called.");

                        // Only the first entry's NewAccountPropertiesModified flag is checked. A
                        // non-empty list whose first item lacks the flag takes the empty-state
                        // branch below, where the list is bound but hidden.
                        if (hostList.Count > 0 && hostList[0].NewAccountPropertiesModified)
                        {
                            ObservableCollection<HostListData> hostListCollection = new ObservableCollection<HostListData>(hostList);
                            HostListViewSessions.ItemsSource = hostListCollection;
                            // Replacing ItemsSource gives a new default view with no sort
                            // descriptions, so any sort has to be applied again on every refresh.
                            NewAccountHostListView = (CollectionView)CollectionViewSource.GetDefaultView(HostListViewSessions.ItemsSource);

                            // A visible date-sort indicator image is the only sign used here that
                            // date sorting is active. Other column sorts are not restored by this
                            // method.
                            if (NewAccountHostListView != null && imgDateTimeSort.Visibility == Visibility.Visible)
                            {
                                NewAccountHostListView.SortDescriptions.Clear();
                                NewAccountHostListView.SortDescriptions.Add(new SortDescription("SortByDateTime", ListSortDirection.Descending));
                                // CollapseNewAccountAllSortImages also hides the date indicator,
                                // so the next line makes it visible again.
                                CollapseNewAccountAllSortImages();
                                imgDateTimeSort.Visibility = Visibility.Visible;
                            }

                            HostListViewSessions.Items.Refresh();

                            // Tab indices are 0 for sessions, 1 for history and 2 for favorites,
                            // matching the values SelectSessionTab, GetHistoryHostList and
                            // GetFavouritesHostList assign. Only the sessions tab applies the
                            // filter and clears the busy overlay. On the other tabs the session
                            // grid is hidden so that tab's own list stays in view.
                            if (SelectedTab == 0)
                            {
                                FilterSessionHostList();
                                brdIsBusy.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                grdSessionHeaders.Visibility = Visibility.Collapsed;
                                HostListViewSessions.Visibility = Visibility.Collapsed;
                                lblTotalSession.Visibility = Visibility.Collapsed;
                            }
                            // Hides the panels of whichever tabs are not selected, so only the
                            // current tab's list and headers remain visible.
                            if (SelectedTab != 1)
                            {
                                grdHistoryHeaders.Visibility = Visibility.Collapsed;
                                HostListViewHistory.Visibility = Visibility.Collapsed;
                            }
                            if (SelectedTab != 2)
                            {
                                HostListViewFavorites.Visibility = Visibility.Collapsed;
                                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                            }

                            LoggedInGridNewAccounts.Visibility = Visibility.Visible;

                            // The ListView's internal ScrollViewer may not exist yet, for example
                            // before its template is applied. In that case the dummy column
                            // setting is left unchanged.
                            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(HostListViewSessions);

                            if (scrollViewer != null)
                            {
                                // When a vertical scrollbar is shown, each row's dummy column is
                                // collapsed, and otherwise it is shown. This keeps row cells lined
                                // up with the header grid. ToList is used only to get a ForEach.
                                if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                                    hostListCollection.ToList().ForEach(x => x.DummyColumnVisibilty = Visibility.Collapsed);
                                else
                                    hostListCollection.ToList().ForEach(x => x.DummyColumnVisibilty = Visibility.Visible);
                            }

                            // Auto-connect is considered only in this populated branch, and only
                            // after the new list is bound.
                            CheckForAutoConnectToHost(hostList);

                            // This return exits only the dispatched delegate, so the cursor reset
                            // after Invoke still runs.
                            return;
                        }
                        else
                        {
                            // Empty-state branch. The list is still bound so that later filtering
                            // sees it, but the view is hidden. Any rebinding error is ignored so
                            // the empty-state layout below is still applied.
                            try
                            {
                                ObservableCollection<HostListData> hostListCollection = new ObservableCollection<HostListData>(hostList);
                                HostListViewSessions.ItemsSource = hostListCollection;
                                HostListViewSessions.Items.Refresh();
                                grdSessionHeaders.Visibility = Visibility.Collapsed;
                                HostListViewSessions.Visibility = Visibility.Collapsed;
                            }
                            catch (Exception)
                            {

                            }
                            LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                            if (SelectedTab == 0)
                            {
                                txtEmailAddressOpt.Focus();
                                grdSessionHeaders.Visibility = Visibility.Collapsed;
                                ServiceQueueLoadGrid.Visibility = Visibility.Collapsed;
                                dkpNewAccountListViewSection.Visibility = Visibility.Visible;

                                // The same empty result shows a different panel depending on
                                // whether the search box holds text. Blank text shows the
                                // empty-sessions panel, and any other text shows the
                                // no-search-result panel.
                                if (string.IsNullOrEmpty(NewtreeSearchBox.Text.Trim()))
                                {
                                    spSessionsEmptyList.Visibility = Visibility.Visible;
                                    spNoSearchResult.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    spNoSearchResult.Visibility = Visibility.Visible;
                                    spSessionsEmptyList.Visibility = Visibility.Collapsed;
                                }

                                HostListViewSessions.Visibility = Visibility.Visible;
                                // Hidden keeps the label's layout space, while Collapsed gives it
                                // up. The total-count text is reset to "0" so no stale count
                                // remains.
                                lblTotalSession.Visibility = Visibility.Hidden;
                                lblTotalHistory.Visibility = Visibility.Collapsed;
                                lblTotalFavorites.Visibility = Visibility.Collapsed;
                                lblTotalCount.Visibility = Visibility.Hidden;
                                lblTotalCount.Text = "0";
                                brdIsBusy.Visibility = Visibility.Collapsed;
                            }
                            // Same hiding of the other tabs' panels as in the populated branch.
                            if (SelectedTab != 1)
                            {
                                grdHistoryHeaders.Visibility = Visibility.Collapsed;
                                HostListViewHistory.Visibility = Visibility.Collapsed;
                            }
                            if (SelectedTab != 2)
                            {
                                HostListViewFavorites.Visibility = Visibility.Collapsed;
                                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }));
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Exceptions from the dispatched work land here. The busy overlay is cleared only
                // when the sessions tab is selected, the cursor override is removed, and the error
                // is logged.
                if (SelectedTab == 0)
                {
                    brdIsBusy.Visibility = Visibility.Collapsed;
                }
                Mouse.OverrideCursor = null;
                RPCSuiteLog.WriteLogFile("Exception : @ : RefreshViewForNewAccounts " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts one automatic connection when the dynamic content area holds an access-customer
        /// control whose connection ID matches a host in the refreshed list. SessionID values are
        /// normalised by removing '#' and '-', so "#12-34" compares as "1234". Any exception is
        /// only logged.
        /// </summary>
        private void CheckForAutoConnectToHost(List<HostListData> hostList)
        {
            try
            {
                if (LoadDynamicUserControl.Content != null)
                {
                    if (LoadDynamicUserControl.Content is AccessCustomerDevice)
                    {
                        AccessCustomerDevice accessCustomerDevice = (AccessCustomerDevice)LoadDynamicUserControl.Content;
                        // This ID is compared as it is, so it matches only if it already contains
                        // no '#' or '-'.
                        string connectionId = accessCustomerDevice._ssMessage.connectionID;
                        var singleHostList = hostList.Where(x => x.SessionID.Replace("#", "").Replace("-", "") == connectionId).ToList();
                        // Three guards must all hold: at least one host matches, AutoConnectionID
                        // is still empty, and the first match has host_status "1".
                        // AutoConnectionID is set before the thread starts, so later refreshes
                        // skip this block while it holds a value.
                        if (singleHostList.Count > 0 && string.IsNullOrWhiteSpace(AutoConnectionID) && singleHostList[0].host_status == "1")
                        {
                            AutoConnectionID = connectionId;
                            accessCustomerDevice.UpdateHostInstallationStatus(singleHostList[0].host_status);
                            // The connection runs on its own STA thread, so AutoConnectToHost's
                            // two-second wait and its blocking dialogs do not stall the UI thread.
                            Thread th = new Thread(new ThreadStart(() => AutoConnectToHost(connectionId)));
                            th.SetApartmentState(ApartmentState.STA);
                            th.Start();
                        }
                    }
                    else if (LoadDynamicUserControl.Content is AccessCustomerDeviceViaEmail)
                    {
                        AccessCustomerDeviceViaEmail accessCustomerDeviceViaEmail = (AccessCustomerDeviceViaEmail)LoadDynamicUserControl.Content;
                        // For the email-based control the dashes are removed from the control's ID
                        // before comparison, which the other branch does not do.
                        string connectionId = accessCustomerDeviceViaEmail.ConnectionID.Replace("-", "");
                        var singleHostList = hostList.Where(x => x.SessionID.Replace("#", "").Replace("-", "") == connectionId).ToList();
                        if (singleHostList.Count > 0 && string.IsNullOrWhiteSpace(AutoConnectionID) && singleHostList[0].host_status == "1")
                        {
                            AutoConnectionID = connectionId;
                            accessCustomerDeviceViaEmail.UpdateHostInstallationStatus(singleHostList[0].host_status);
                            Thread th = new Thread(new ThreadStart(() => AutoConnectToHost(connectionId)));
                            th.SetApartmentState(ApartmentState.STA);
                            th.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CheckForAutoConnectToHost " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a worker thread. After a fixed wait it looks the host up again in
        /// CompleteHostList, not in the list that triggered it. If the host is found and the
        /// account is eligible, it connects and returns the UI to the host list. If found but not
        /// eligible, it shows the upgrade dialog. If not found, it shows the session-expired popup
        /// and resets the UI.
        /// </summary>
        public void AutoConnectToHost(string connectionID)
        {
            try
            {
                // Because of this 2000 ms pause, the lookup below sees CompleteHostList as it
                // stands two seconds after the trigger.
                Thread.Sleep(2000);
                RPCSuiteLog.WriteLogFile("AutoConnectToHost Started");
                List<HostListData> hostList = CompleteHostList.Where(x => x.SessionID.Replace("#", "").Replace("-", "") == connectionID).ToList();
                if (hostList.Count > 0)
                {
                    // Uses a new local IniFile on the same file rather than the shared ini field,
                    // and reads the same keys as CheckForAccountExpiry.
                    IniFile ini = new IniFile("RPCSettings.ini");
                    string accountStatus = string.Empty;
                    accountStatus = ini.Read("AccountStatus", "General Settings");
                    string freeTrialDays = string.Empty;
                    // The trial-days key is read from a section named by the stored Username
                    // value. For a username U, it reads FreeTrailDays from section U.
                    freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                    // Proceeds when the status is not "S" and trial days are not "0". A status of
                    // "S" always leads to the upgrade dialog. A status of "A" with days "0" also
                    // does. A status of "A" with days "5", or with an empty days value, connects.
                    if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrialDays != "0")
                    {
                        // These values are set on the shared HostListData instance.
                        // ConnectToHostNew later overwrites ConnectionID with host_name.
                        hostList[0].ConnectionID = connectionID;
                        hostList[0].MachineStatus = 1;
                        // Called from this worker thread. The classic path inside starts yet
                        // another thread and does not wait for it.
                        StartConnectionToHost(hostList[0]);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Clearing the dynamic content removes the access-customer control so
                            // the logged-in host list is shown again.
                            LoadDynamicUserControl.Content = null;
                            LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                            txtEmailAddressOpt.Focus();
                            VisibleorCollapseGroupsCombobox(Visibility.Visible);
                            RetainTabSelection();
                            ShowFreeTrialWithoutConfigureGrid();
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            UpgradeBox upgrade = new UpgradeBox(this);
                            upgrade.Owner = this;
                            upgrade.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            // The owner is dimmed while the modal dialog is open. ShowDialog
                            // blocks until the dialog closes, and then full opacity is restored.
                            this.Opacity = 0.3;
                            upgrade.ShowDialog();
                            this.Opacity = 1;
                        }));
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        SessionExpiredAlertPopup objSessionExpiredAlertPopup = new SessionExpiredAlertPopup();
                        objSessionExpiredAlertPopup.Owner = this;
                        this.Opacity = 0.3;
                        objSessionExpiredAlertPopup.ShowDialog();
                        this.Opacity = 1;
                        LoadDynamicUserControl.Content = null;
                        LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                        txtEmailAddressOpt.Focus();
                        VisibleorCollapseGroupsCombobox(Visibility.Visible);
                        RetainTabSelection();
                        ShowFreeTrialWithoutConfigureGrid();
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in access customer AutoConnectToHost  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Switches to the sessions tab. It sets SelectedTab to 0, checks its radio button, shows
        /// only the sessions border, sets the search box Tag to the session search text, and
        /// reapplies the session filter. Exceptions are ignored.
        /// </summary>
        public void SelectSessionTab()
        {
            try
            {
                SelectedTab = 0;
                rbtnSessions.IsChecked = true;
                brdSessions.Visibility = Visibility.Visible;
                brdHistory.Visibility = Visibility.Collapsed;
                brdFavorites.Visibility = Visibility.Collapsed;
                NewtreeSearchBox.Tag = ObriTo.Properties.strings.Search + " Sessions";
                FilterSessionHostList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switches to the history tab and fetches its list on a worker thread. SelectedTab is set
        /// before the thread starts, so a concurrent RefreshViewForNewAccounts already treats
        /// history as the current tab. If no group is selected, the cast throws, the error is
        /// logged, and no thread starts.
        /// </summary>
        private void GetHistoryHostList()
        {
            string selectedGroup = string.Empty;
            try
            {
                brdIsBusy.Visibility = Visibility.Visible;
                Refresh(brdIsBusy);

                SelectedTab = 1;
                // The group key is read here on the UI thread and captured in the lambda, so the
                // worker never touches the combo box.
                selectedGroup = ((KeyValuePair<string, string>)cmbNewAccountHostGroups.SelectedItem).Key;
                Thread thCallHistoryHostListAPI = new Thread(() => CallHistoryHostListAPI(selectedGroup));
                thCallHistoryHostListAPI.SetApartmentState(ApartmentState.STA);
                thCallHistoryHostListAPI.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception@ GetHistoryHostList " + ex.ToString());
            }
        }

        /// <summary>
        /// Favorites counterpart of GetHistoryHostList: shows the busy overlay, sets SelectedTab to
        /// 2, and calls the favorites API on an STA worker thread without a group filter.
        /// </summary>
        private void GetFavouritesHostList()
        {
            try
            {
                brdIsBusy.Visibility = Visibility.Visible;
                Refresh(brdIsBusy);
                SelectedTab = 2;
                Thread thCallFavouritesHostListAPI = new Thread(() => CallFavouritesHostListAPI());
                thCallFavouritesHostListAPI.SetApartmentState(ApartmentState.STA);
                thCallFavouritesHostListAPI.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception@ GetFavouritesHostList " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when the account may connect. It uses the same status and trial-days rule
        /// as AutoConnectToHost, but through the shared ini field. Otherwise it shows the upgrade
        /// dialog modally, keeps that dialog in the upgradeBox field, and returns false after the
        /// dialog closes.
        /// </summary>
        private bool CheckForAccountExpiry()
        {
            bool status = false;
            string accountStatus = string.Empty;
            accountStatus = ini.Read("AccountStatus", "General Settings");
            string freeTrialDays = string.Empty;
            freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrialDays != "0")
                status = true;
            else
            {
                upgradeBox = new UpgradeBox(this);
                upgradeBox.Owner = this;
                upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.3;
                upgradeBox.ShowDialog();

                if (upgradeBox != null)
                {
                    upgradeBox.Opacity = 1;
                }
                this.Opacity = 1;
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Marks the host as connecting, then chooses a connection path. The performance viewer is
        /// tried only when the ini flag is exactly "true" and host_os is "1". If that connection
        /// fails, or either condition does not hold, the classic viewer is launched. Exceptions are
        /// ignored.
        /// </summary>
        public void StartConnectionToHost(HostListData host)
        {
            try
            {
                string isPerformanceViewerEnabled = ini.Read("isEnabledPerformance", "General Settings");
                DisplayConnectionStatus(host.SessionID, "connecting");

                if (isPerformanceViewerEnabled == "true" && host.host_os == "1")
                {
                    var connectionInfo = GetHostInfoDetails(host.machine_id);
                    if (!DeepIntegration.Instance.ConnectToPerformanceHost(connectionInfo))
                    {
                        RPCSuiteLog.WriteLogFile("Performance connection failed launching classic from StartConnectionToHost func.");
                        LaunchClassic(host);
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("launching classic from StartConnectionToHost func.");
                    LaunchClassic(host);
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs ConnectToHostNew on a new thread with default apartment state. Its boolean result
        /// is discarded.
        /// </summary>
        private void LaunchClassic(HostListData host)
        {
            RPCSuiteLog.WriteLogFile("LaunchClassic Method Called.");
            Thread th = new Thread(() => ConnectToHostNew(host));
            th.Start();
        }


        /// <summary>
        /// Prepares and launches the core viewer process for one host. It returns true once a
        /// process start call returns without throwing. It returns false when the access token step
        /// reports a cancelled user, failed authentication or an exception.
        /// </summary>
        public bool ConnectToHostNew(HostListData host)
        {
            DeepIntegration.Instance.RequestPerformanceViewerInfo();

            string hostName = string.Empty;
            string logFileName = string.Empty;
            string hostipaddress = string.Empty;
            string buildnumber = string.Empty;
            string machine_id = string.Empty;
            string email = string.Empty;
            string framework = string.Empty;
            string iceProxies = string.Empty;
            int isReceiveSound_Host = 0;
            bool isSoundSupported = false;

            // ConnectionID is replaced with host_name and used as the ini section for every
            // per-connection key below. Each host's settings therefore sit in a section named
            // after its host name.
            host.ConnectionID = host.host_name;
            hostName = host.host_name;
            logFileName = host.HostKey;
            hostipaddress = host.host_ip;
            buildnumber = host.version;
            machine_id = host.machine_id;
            email = host.username;
            framework = host.host_os_version;
            iceProxies = host.flag2;

            // The proxy field is read as comma-separated "host:port" entries. "hostA:443,hostB:80"
            // stores HostBestProxy0 = "hostA", HostBestProxy1 = "hostB" and HostBestProxyCount =
            // "2". An empty proxy string still yields one empty entry and a count of 1.
            string[] proxyDetails = host.proxy.Split(',');
            if (proxyDetails.Length > 0)
            {
                try
                {
                    for (int p = 0; p < proxyDetails.Length; p++)
                    {
                        string ipwithPort = proxyDetails[p].Split(':')[0];
                        ini.Write("HostBestProxy" + p, ipwithPort, host.ConnectionID);
                    }
                    ini.Write("HostBestProxyCount", proxyDetails.Length.ToString(), host.ConnectionID);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");
                }
            }

            // Int32.TryParse writes 0 on failure, so an unparsable host_os gives 0 rather than the
            // initial 1.
            int machineOS = 1;
            Int32.TryParse(host.host_os.ToString().Trim(), out machineOS);
            host.MachineOS = machineOS;
            host.HostOSDetail = host.host_os_version;
            host.ClientName = host.customer_name;
            host.AllowPasswordChange = host.flag1;

            // BeginInvoke queues the read of the username box on the UI thread and does not wait
            // for it. This thread continues immediately.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Forms.MethodInvoker(delegate ()
            {
                m_viewerUsername = username.Text.Trim();
            }));

            string appUser = ini.Read("Username", "DesktopIconClick");
            string firstName = ini.Read("FirstName", appUser);
            string LastName = ini.Read("LastName", appUser);
            // The viewer's display name is first name, a space and last name. It is also used
            // below as the section for LastAccessedConnectionID.
            string InviteeName = firstName + " " + LastName;

            ini.Write("ispkdefault", "true", host.ConnectionID);
            ini.Write("Assignme", InviteeName, host.ConnectionID);
            ini.Write("HostOS", host.MachineOS.ToString(), host.ConnectionID);
            ini.Write("HostOSDetails", host.HostOSDetail.ToString(), host.ConnectionID);
            string hostMacOsDetail = string.Empty;
            hostMacOsDetail = host.HostOSDetail;
            // Keeps the text before the first dot, so "10.15.7" gives "10".
            HostOSVer = hostMacOsDetail.Split('.')[0];
            WinOrMac = host.MachineOS;
            ini.Write("FirstName", host.ClientName, "General Settings");

            // The host key is forced to "0000" when it is missing or blank. It is also forced when
            // the user is not an enterprise user and AllowPasswordChange (flag1) is "0".
            if (host.HostKey == null || host.HostKey.Trim() == "" || (!App.EntUser && host.AllowPasswordChange == "0"))
            {
                host.HostKey = "0000";
                RPCSuiteLog.WriteLogFile("Setting default key 0000");
            }

            int viewerversion = 0;

            try
            {
                // Dots are removed and the rest is parsed, so "5.2.1" becomes 521. A parse failure
                // leaves 0, which is then passed to the sound-support check.
                viewerversion = Convert.ToInt32(host.version.Replace(".", ""));
            }
            catch (Exception)
            {

            }

            isSoundSupported = m_rpcViewer.CheckForSoundSupport(viewerversion, machineOS);

            int isReceiveSound_Host1 = 0;
            // flag3 is the host's receive-sound setting. A non-numeric value parses to 0.
            Int32.TryParse(host.flag3.ToString(), out isReceiveSound_Host1);
            isReceiveSound_Host = isReceiveSound_Host1;

            // The mode stays GO_TCP unless the viewer's stored public IP is exactly equal to the
            // host's. The host side is the part of flag2 before ':', or a fixed literal when flag2
            // is empty. Equal strings switch the mode to GO_LAN.
            string connectionMode = "GO_TCP";
            string publicIP_Host = string.Empty;
            string publicIP_Viewer = string.Empty;
            publicIP_Viewer = ini.Read("IP", "General Settings");
            if (iceProxies == "" || iceProxies == null)
            {
                publicIP_Host = "203.0.113.10";
            }
            else
            {
                publicIP_Host = iceProxies.Split(':')[0];
            }

            // Whichever IP is missing is logged and the mode stays GO_TCP. Only when both are
            // present is the comparison made and the result logged.
            if (string.IsNullOrEmpty(publicIP_Viewer))
            {
                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty");
            }
            else if (string.IsNullOrEmpty(publicIP_Host))
            {
                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Host is Empty");
            }
            else
            {
                if (publicIP_Viewer == publicIP_Host)
                {
                    connectionMode = "GO_LAN";
                }
                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer : " + publicIP_Viewer + ", Public IP of Host : " + publicIP_Host + ", Connection going through : " + connectionMode);
            }



            ini.Write("LastAccessedConnectionID", hostName, InviteeName);
            // An empty host IP is replaced with a fixed literal before it is encrypted into the
            // argument list.
            if (string.IsNullOrEmpty(hostipaddress))
            {
                RPCSuiteLog.WriteLogFile("hostipaddress null - so setting  [ 1.1.1.1 ]");
                hostipaddress = "1.1.1.1";
            }
            // The viewer IP is fetched only when none is stored. The mode above was chosen before
            // this runs, so a newly stored IP affects only later connections. GetPublicIP is tried
            // first, then the fallback URL. If that request throws, a fixed literal is stored
            // instead.
            if (string.IsNullOrEmpty(ini.Read("IP", "General Settings")))
            {

                string res = GetPublicIP();
                if (!string.IsNullOrEmpty(res))
                {
                    RPCSuiteLog.WriteLogFile("getPublicIP from JSP [" + res + "]");
                    ini.Write("IP", res, "General Settings");
                }
                else
                {
                    try
                    {
                        res = new WebClient().DownloadString("http://icanhazip.com/");
                        RPCSuiteLog.WriteLogFile("getPublicIP from icanhazip [" + res + "]");
                        if (!string.IsNullOrEmpty(res))
                        {
                            ini.Write("IP", res, "General Settings");
                        }

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while calling http://icanhazip.com/ request" + ex.ToString());
                        ini.Write("IP", "1.1.1.1", "General Settings");
                    }
                }

            }

            bool isViewerLaunched = false;
            ServerCommunicator sc = new ServerCommunicator();
            // Gets a viewer access token and then builds and launches the viewer command line.
            // Every early exit in this block returns false.
            if (sc != null)
            {
                string viewerAccessToken = string.Empty;
                string proxyTopic = string.Empty;
                // proxyTopic starts from the AT section entry for the viewer username. It is
                // passed by ref, so GetAccessTokenForViewer may replace it.
                proxyTopic = ini.Read(m_viewerUsername, "AT");

                try
                {
                    // A still-valid token is reused. Otherwise a new one is requested. The reply
                    // is then checked for special strings. "NO INTERNET" or a blank reply falls
                    // back to the cached ViewerAT. "CANCELLED USER" starts the cancellation
                    // message thread and aborts. "AUTHENTICATION FAILED" aborts.
                    if (!sc.CheckIfATValid(ref viewerAccessToken))
                    {
                        viewerAccessToken = sc.GetAccessTokenForViewer(MACID, m_viewerUsername, m_viewerPassword, ref proxyTopic);
                    }

                    if (viewerAccessToken == "NO INTERNET" || string.IsNullOrEmpty(viewerAccessToken.Trim()))
                    {
                        viewerAccessToken = ini.Read("ViewerAT", "AT");
                    }
                    else if (viewerAccessToken == "CANCELLED USER")
                    {
                        Thread thAccountCancelMsg = new Thread(HandleAccountCancelMsg);
                        thAccountCancelMsg.Start();
                        Mouse.OverrideCursor = null;
                        return false;
                    }
                    else if (viewerAccessToken == "AUTHENTICATION FAILED")
                    {
                        Mouse.OverrideCursor = null;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while getting the token shows an error box and aborts the
                    // launch.
                    RPCSuiteLog.WriteLogFile("Connect to host exception: " + ex.ToString());
                    ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.Unable_HD, 1, "HelpDesk Confirmation");
                    return false;
                }

                // A missing proxy topic is only logged. The launch continues without it.
                if (proxyTopic.Trim() == string.Empty)
                {
                    RPCSuiteLog.WriteLogFile("proxyTopic is not found");
                }

                #region Parameters initializing

                string EnPassword = string.Empty;
                string HostENKey = string.Empty;
                string encHostName = string.Empty;
                string encEmail = string.Empty;
                string encConnectionID = string.Empty;
                string encIsReceiveHostSound = string.Empty;
                string encMachineID = string.Empty;
                string encBuild = string.Empty;
                string encFrameworkVersion = string.Empty;
                string llltest = string.Empty;
                string encOn = string.Empty;
                string encOff = string.Empty;
                string encProxyInfo = string.Empty;
                string encHostPort = string.Empty;
                string encWB = string.Empty;

                string WB = ini.Read("WB", "Broker");

                m_viewerPassword = ini.Read("Password", "DesktopIconClick");

                // Each value is encrypted separately through EncryptPasswords, which writes its
                // output to the ref argument. The order of appends below fixes each field's
                // position in the argument string, so inserting or moving a field shifts every
                // field after it.
                EncryptPasswords(email, ref encEmail);
                EncryptPasswords(m_viewerPassword, ref EnPassword);
                EncryptPasswords(host.HostKey, ref HostENKey);
                EncryptPasswords(hostName, ref encConnectionID);
                // Fixed "1" and "0" are encrypted once and reused as on and off tokens at several
                // positions.
                EncryptPasswords("1", ref encOn);
                EncryptPasswords("0", ref encOff);
                EncryptPasswords(hostipaddress, ref encHostPort);
                EncryptPasswords(WB, ref encWB);
                EncryptPasswords(hostName, ref encHostName);
                EncryptPasswords(machine_id, ref encMachineID);
                EncryptPasswords(buildnumber, ref encBuild);
                EncryptPasswords(framework, ref encFrameworkVersion);

                EncryptPasswords(connectionMode, ref encProxyInfo);

                EncryptPasswords(isReceiveSound_Host.ToString(), ref encIsReceiveHostSound);

                // Field order: email, machine ID, host key, connection ID, on, off, WB, host IP,
                // host name, sound switch, build, optional framework, connection mode, host sound
                // flag, token. That gives 14 fields, or 15 when the framework is included. The
                // token is appended unencrypted.
                llltest = string.Copy(encEmail);
                llltest += " ";
                llltest += encMachineID;
                llltest += " ";
                llltest += HostENKey;
                llltest += " ";
                llltest += encConnectionID;
                llltest += " ";
                llltest += encOn;
                llltest += " ";
                llltest += encOff;
                llltest += " ";
                llltest += encWB;
                llltest += " ";
                llltest += encHostPort;
                llltest += " ";
                llltest += encHostName;
                llltest += " ";
                // The sound field is on only when the viewer reports sound support for this
                // version and OS and the ReceiveSound setting is "1".
                if (isSoundSupported && ini.Read("ReceiveSound", "General Settings") == "1")
                {
                    llltest += encOn;
                }
                else
                {
                    llltest += encOff;
                }

                llltest += " ";
                llltest += encBuild;

                // The framework field appears only on Windows 7 or above, so the positions of the
                // three fields after it depend on the viewer's OS.
                if (App.IsWindows7orAbove)
                {
                    llltest += " ";
                    llltest += encFrameworkVersion;
                }
                llltest += " ";
                llltest += encProxyInfo;


                llltest += " ";
                llltest += encIsReceiveHostSound;

                llltest += " ";
                llltest += viewerAccessToken;


                #endregion


                try
                {
                    // When a token exists, each copy of it is replaced with "****" in the logged
                    // command line. The other fields are logged in encrypted form.
                    RPCSuiteLog.WriteLogFile("Command Line" + (string.IsNullOrEmpty(viewerAccessToken) ? llltest : llltest.Replace(viewerAccessToken, "****")));

                    string userName = ini.Read("Username", "DesktopIconClick");
                    string tokenOwner = ini.Read(userName, "AT");
                    // TokenOwner is copied from the AT section entry for the app username into
                    // this connection's section.
                    ini.Write("TokenOwner", tokenOwner, host.ConnectionID);
                    ini.Write("ispkdefault", "true", host.ConnectionID);

                    string _AppPath = string.Empty;
                    // The viewer runs from the install folder when all three codec DLLs are found,
                    // and from its legacy subfolder otherwise. The DLL check looks under the
                    // Program Files folder, not under InstallPath.
                    if (IsUDPdllsExists())
                    {
                        _AppPath = App.InstallPath;
                    }
                    else
                    {
                        _AppPath = App.InstallPath + "legacy\\";
                    }

                    RPCSuiteLog.WriteLogFile("Launching CoreViewer Path= " + _AppPath);
                    string corepath = _AppPath + "RPCHelpdeskCoreViewer.exe";
                    RPCSuiteLog.WriteLogFile("Launching CoreViewer Path= " + corepath);

                    // A process ID is recorded under hostName only the first time that host name
                    // is seen. Later launches for the same host leave the stored ID unchanged.
                    Process pd = Process.Start(new ProcessStartInfo(corepath, llltest));
                    RPCSuiteLog.WriteLogFile("ProcessStart ProcessID " + pd.Id);

                    if (!ViewerProcessIdForHostsDictionary.ContainsKey(hostName))
                    {
                        ViewerProcessIdForHostsDictionary.Add(hostName, pd.Id);
                    }
                    isViewerLaunched = true;
                }
                catch (Exception ex1)
                {
                    // If the direct start throws, the viewer is launched through
                    // ImpersonationUtils as the current user, with the executable name only and no
                    // install path. If that also throws, the error is logged and the method
                    // returns false.
                    try
                    {
                        RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex1.ToString() + "], so going with Impersonation method  ");
                        int processId = ImpersonationUtils.LaunchAsCurrentUser("RPCHelpdeskCoreViewer.exe " + llltest, "RPCHelpdeskCoreViewer.exe");
                        isViewerLaunched = true;

                        if (!ViewerProcessIdForHostsDictionary.ContainsKey(hostName))
                        {
                            ViewerProcessIdForHostsDictionary.Add(hostName, processId);
                        }
                        RPCSuiteLog.WriteLogFile("RPC:  Viewer Launched in user mode after Impersonation.");
                    }
                    catch (Exception ex2)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + ex2.ToString() + "]");
                    }
                }
            }

            return isViewerLaunched;
        }

        /// <summary>
        /// Returns true only when all three codec DLLs exist under the HelpDesk Viewer folder in
        /// the Program Files directory from ProgramFilesx86. A missing file or an exception gives
        /// false.
        /// </summary>
        public bool IsUDPdllsExists()
        {
            bool isAllUDPdllsExists = false;
            try
            {
                string programFilesx86 = ProgramFilesx86();

                string _product_name = "HelpDesk Viewer";
                string _tveDLLPath = programFilesx86 + @"\" + _product_name + @"\avcodec-59.dll";
                string _tvdDLLPath = programFilesx86 + @"\" + _product_name + @"\avfilter-8.dll";
                string _tvfDLLPath = programFilesx86 + @"\" + _product_name + @"\avformat-59.dll";

                bool isTVEDLLExists = false;
                bool isTVDDLLExists = false;
                bool isTVFDLLExists = false;
                if (System.IO.File.Exists(_tveDLLPath))
                {
                    isTVFDLLExists = true;
                }
                if (System.IO.File.Exists(_tvdDLLPath))
                {
                    isTVDDLLExists = true;
                }
                if (System.IO.File.Exists(_tvfDLLPath))
                {
                    isTVEDLLExists = true;
                }

                if (isTVFDLLExists && isTVDDLLExists && isTVEDLLExists)
                {
                    isAllUDPdllsExists = true;
                    RPCSuiteLog.WriteLogFile("HelpDeskViewer :UDP dlls are exist in application path ");
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("HelpDeskViewer :UDP dlls not ready ");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsUDPdllsExists : " + ex.ToString());
            }
            return isAllUDPdllsExists;
        }

        public string ProgramFilesx86()
        {
            string returnValue = string.Empty;
            try
            {
                // An 8-byte IntPtr means a 64-bit process. PROCESSOR_ARCHITEW6432 is set for a
                // 32-bit process under WOW64 on a 64-bit OS. Either case uses ProgramFiles(x86),
                // and otherwise ProgramFiles is used. An exception returns the empty string.
                if (8 == IntPtr.Size
                    || (!string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    returnValue = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    return returnValue;
                }
                else
                {
                    returnValue = System.Environment.GetEnvironmentVariable("ProgramFiles");
                }
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ProgramFilesx86");
            }
            return returnValue;
        }

        /// <summary>
        /// Sets the status label's text and alignment, then starts the sbFadeAnimation storyboard
        /// from the window resources on that label.
        /// </summary>
        public void ShowFadedStatus(string message, TextAlignment textAligmnet = TextAlignment.Left)
        {
            lblFadedStatus.Text = message;
            lblFadedStatus.TextAlignment = textAligmnet;
            (this.Resources["sbFadeAnimation"] as Storyboard).Begin(lblFadedStatus);
        }

        /// <summary>
        /// Runs the same fade storyboard on the given element. What happens to the element depends
        /// entirely on that storyboard.
        /// </summary>
        public void DisableControlAfterFewSecs(FrameworkElement fe)
        {

            (this.Resources["sbFadeAnimation"] as Storyboard).Begin(fe);
        }


        /// <summary>
        /// Applies a group change received as JSON to groupsDictionary and rebinds the groups combo
        /// box. Only the ops ADD, RENAME and DELETE are handled, and any other op is ignored. The
        /// dictionary is changed on the calling thread, and only the combo box update is marshalled
        /// to the dispatcher. That update is skipped when Application.Current or its dispatcher is
        /// null.
        /// </summary>
        private void ParseGroupUpdateDetails(string receviedString)
        {
            try
            {
                GroupUpdateModel groupUpdate = JsonConvert.DeserializeObject<GroupUpdateModel>(receviedString);
                if (groupUpdate != null)
                {
                    switch (groupUpdate.op)
                    {
                        case "ADD":
                            try
                            {
                                // An ADD for an ID already present leaves the existing name
                                // unchanged. A RENAME or DELETE for an unknown ID changes nothing
                                // but still rebinds.
                                if (!groupsDictionary.Keys.Contains(groupUpdate.team_id))
                                {
                                    groupsDictionary.Add(groupUpdate.team_id, groupUpdate.team_name);
                                }
                                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    // The same dictionary instance is assigned again. Dictionary
                                    // raises no change notifications, so Items.Refresh is what
                                    // makes the combo box reread it.
                                    cmbNewAccountHostGroups.ItemsSource = groupsDictionary;
                                    cmbNewAccountHostGroups.Items.Refresh();
                                }));
                            }
                            catch (Exception) { }
                            break;
                        case "RENAME":
                            try
                            {
                                if (groupsDictionary.Keys.Contains(groupUpdate.team_id))
                                {
                                    groupsDictionary[groupUpdate.team_id] = groupUpdate.team_name;
                                }
                                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    cmbNewAccountHostGroups.ItemsSource = groupsDictionary;
                                    cmbNewAccountHostGroups.Items.Refresh();
                                }));
                            }
                            catch (Exception) { }
                            break;
                        case "DELETE":
                            try
                            {
                                if (groupsDictionary.Keys.Contains(groupUpdate.team_id))
                                {
                                    groupsDictionary.Remove(groupUpdate.team_id);
                                }
                                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    // The selected key is captured before the refresh. If the
                                    // deleted group was selected, the selection moves to index 0.
                                    // A null selection makes the cast throw, and the exception is
                                    // ignored.
                                    var selectedItemValue = ((KeyValuePair<string, string>)cmbNewAccountHostGroups.SelectedItem).Key;
                                    cmbNewAccountHostGroups.ItemsSource = groupsDictionary;
                                    cmbNewAccountHostGroups.Items.Refresh();
                                    if (selectedItemValue == groupUpdate.team_id)
                                        cmbNewAccountHostGroups.SelectedIndex = 0;
                                }));
                            }
                            catch (Exception) { }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("ParseGroupUpdateDetails: " + ex.ToString());
            }
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so dummy-column visibility is recomputed
        /// whenever the layout changes, such as when a scrollbar appears.
        /// </summary>
        private void MainScreen_LayoutUpdated(object sender, EventArgs e)
        {
            SetDummyColumnVisibiltyCollapsedForColumnsAlignment();
        }
    }
}
