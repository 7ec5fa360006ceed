/*
 * Code-behind for a WPF window that lists remote hosts across tabs (sessions, history, favourites)
 * and starts, tracks and cancels connections to them. Column-header clicks re-sort the host list
 * view and flip per-column sort flags. Star-icon clicks post favourites to a backend and reload
 * the active list when the reply reports "OK". Connection progress arrives as "Status|id" strings,
 * which are mapped to status text or a fallback launch. Viewer, host and file-transfer details are
 * assembled from "RPCSettings.ini" and the cached host list, and bindable properties raise
 * PropertyChanged so dependent visibility properties refresh.
 */
using System;
using System.Management;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using System.Windows.Data;
using AlmeVio;

namespace ObriTo
{
  /// <summary>
  /// Interaction logic for IxvaVan.xaml
  /// </summary>
  public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Suppresses the tooltip when the TextBlock's text already fits. The text is measured with
        /// the block's own font settings and compared to its rendered width. Marking the event
        /// handled cancels the tooltip, so it only appears for clipped text. Any exception, such as
        /// a sender that is not a TextBlock, is swallowed and the tooltip opens normally.
        /// </summary>
        private void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock txtBlock = sender as TextBlock;
                Typeface typeface = new Typeface(txtBlock.FontFamily,
                                    txtBlock.FontStyle,
                                    txtBlock.FontWeight,
                                    txtBlock.FontStretch);
                FormattedText ft = new FormattedText(
                  txtBlock.Text,
                  Thread.CurrentThread.CurrentCulture,
                  txtBlock.FlowDirection,
                  typeface,
                  txtBlock.FontSize,
                  txtBlock.Foreground);
                // Equal widths count as fitting. For example, text measuring 120 in a 120-wide
                // block gets no tooltip, while 121 in that block does.
                if (ft.Width <= txtBlock.ActualWidth)
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void grdDateTimeColumn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The flag is passed by ref so SortGridByDateTime can flip this window's field and the
            // next click reverses the direction.
            this.SortGridByDateTime("SortByDateTime", ref this.DateTimeCurrentSortOder);
        }

        private void grdTopicColumn_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void grdSessionType_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same toggle pattern as the date column, using the SessionType property and its own
            // sort flag.
            this.SortGridBySessionType("SessionType", ref this.SessionTypeCurrentSortOder);
        }

        private void grdCustomerColumn_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void grdTechnicianColumn_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Sorts the host list view by one property and toggles the direction. A true flag sorts
        /// descending and sets the flag false; a false flag sorts ascending and sets it true.
        /// Starting from false, the first click sorts ascending and the second descending. The
        /// arrow image is swapped to match each direction.
        /// </summary>
        private void SortGridByDateTime(string columnHeader, ref bool DateTimeCurrentSortOder)
        {
            try
            {
                // Hides every column's sort arrow first, so only the clicked column shows one.
                CollapseNewAccountAllSortImages();
                this.imgDateTimeSort.Visibility = System.Windows.Visibility.Visible;
                // Existing sort descriptions are cleared so the grid sorts by a single key rather
                // than stacking keys from earlier clicks.
                this.NewAccountHostListView.SortDescriptions.Clear();
                if (DateTimeCurrentSortOder == true)
                {
                    this.imgDateTimeSort.Source = new BitmapImage(new Uri("/Resources/Helpdesk/sort-icon-uparrow@1x.png", UriKind.Relative));
                    this.NewAccountHostListView.SortDescriptions.Add(new System.ComponentModel.SortDescription(columnHeader, ListSortDirection.Descending));
                    DateTimeCurrentSortOder = false;
                }
                else
                {
                    this.imgDateTimeSort.Source = new BitmapImage(new Uri("/Resources/Helpdesk/sort-icon-down@1x.png", UriKind.Relative));
                    this.NewAccountHostListView.SortDescriptions.Add(new System.ComponentModel.SortDescription(columnHeader, ListSortDirection.Ascending));
                    DateTimeCurrentSortOder = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of SortGridByDateTime for the session-type column, with its own arrow image. The
        /// ref flag is toggled the same way: true gives descending, then false.
        /// </summary>
        private void SortGridBySessionType(string columnHeader, ref bool sessionTypeCurrentSortOder)
        {
            try
            {
                CollapseNewAccountAllSortImages();
                this.imgSessionTypeSort.Visibility = System.Windows.Visibility.Visible;
                this.NewAccountHostListView.SortDescriptions.Clear();
                if (sessionTypeCurrentSortOder == true)
                {
                    this.imgSessionTypeSort.Source = new BitmapImage(new Uri("/Resources/Helpdesk/sort-icon-uparrow@1x.png", UriKind.Relative));
                    this.NewAccountHostListView.SortDescriptions.Add(new System.ComponentModel.SortDescription(columnHeader, ListSortDirection.Descending));
                    sessionTypeCurrentSortOder = false;
                }
                else
                {
                    this.imgSessionTypeSort.Source = new BitmapImage(new Uri("/Resources/Helpdesk/sort-icon-down@1x.png", UriKind.Relative));
                    this.NewAccountHostListView.SortDescriptions.Add(new System.ComponentModel.SortDescription(columnHeader, ListSortDirection.Ascending));
                    sessionTypeCurrentSortOder = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the list for the active tab when the group changes. Tab 0 refilters the session
        /// hosts and tab 1 reloads history; any other tab (such as 2) ignores the change.
        /// </summary>
        private void cmbNewAccountHostGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedTab == 0)
            {
                FilterSessionHostList();
            }
            else if (SelectedTab == 1)
            {
                GetHistoryHostList();
            }
        }
        /// <summary>
        /// Function that will fire when the mouse moves over the SessionsContextMenu sourece control
        /// </summary>
        /// <param name="sender">instance of sourece control</param>
        /// <param name="e">instance of RoutedEventArgs</param>
        private void SessionsContextMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            // Pairs with the MouseLeave handler below. The override is global, so it must be
            // cleared to null on leave or the hand cursor stays everywhere.
            Mouse.OverrideCursor = Cursors.Hand;
        }
        /// <summary>
        /// Function that will fire when the mouse leaves the SessionsContextMenu sourece control
        /// </summary>
        /// <param name="sender">instance of sourece control</param>
        /// <param name="e">instance of RoutedEventArgs</param>
        private void SessionsContextMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Starts a new connection to the customer of a history row, but only after
        /// CheckForAccountExpiry returns true. The busy overlay is shown first, and then the
        /// connection work runs on a separate STA thread so the UI thread is not blocked.
        /// </summary>
        private void btnHistoryContactAgain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckForAccountExpiry())
                {
                    brdIsBusy.Visibility = Visibility.Visible;
                    // Refresh forces the overlay to render now, before the rest of this handler
                    // runs on the UI thread.
                    this.Refresh(brdIsBusy);
                    // The clicked element's DataContext is the bound history row, which supplies
                    // the customer email.
                    HistoryHostList historyItem = (e.OriginalSource as FrameworkElement).DataContext as HistoryHostList;
                    // The group id is the Key of the KeyValuePair selected in the groups combo
                    // box. It is read here on the UI thread because the worker thread below cannot
                    // touch the control.
                    string group_id = ((KeyValuePair<string, string>)cmbNewAccountHostGroups.SelectedItem).Key.ToString();
                    var t1 = new System.Threading.Thread(() =>
                    {
                        AccessDeviceCreateNewConnectionID(group_id, historyItem.CustomerEmail);
                    });
                    // STA apartment is set before Start, because the apartment state can only be
                    // set on a thread that has not yet started.
                    t1.SetApartmentState(ApartmentState.STA);
                    t1.Start();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void imgFavStarOn_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgFavStarOn_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void imgFavStarOff_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgFavStarOff_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }


        /// <summary>
        /// Clicks on the favourites' off-star are not acted on; only the on-star handler below
        /// calls the backend.
        /// </summary>
        private void imgFavStarOff_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void imgHistoryStarOff_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgHistoryStarOff_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void imgHistoryStarOn_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgHistoryStarOn_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Sends the favourite row's email and last-connection time to SaveFavouritiesHostList,
        /// then parses the JSON reply. The favourites list is reloaded only when the reply parses
        /// and its status is exactly "OK". An empty or whitespace reply leaves the list unchanged.
        /// </summary>
        private void imgFavStarOn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckForAccountExpiry())
            {
                FavoritesHostList historyItem = (FavoritesHostList)(sender as Image).DataContext;
                if (historyItem != null)
                {
                    string apiResponse = string.Empty;
                    apiResponse= SaveFavouritiesHostList(historyItem.CustomerEmail, historyItem.LastConDateTime);
                    if (!string.IsNullOrWhiteSpace(apiResponse))
                    {
                        SaveFavoritiesResopnse saveFavoritiesResopnse= JsonConvert.DeserializeObject<SaveFavoritiesResopnse>(apiResponse);
                        if(saveFavoritiesResopnse!=null && saveFavoritiesResopnse.status== "OK")
                        {
                            GetFavouritesHostList();
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// History-tab counterpart of the favourites toggle, using the row's ResolvedDate as the
        /// timestamp. On an "OK" reply the history list is reloaded so the star redraws from fresh
        /// data.
        /// </summary>
        private void imgHistoryStarOff_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckForAccountExpiry())
            {
                HistoryHostList historyItem = (HistoryHostList)(sender as Image).DataContext;
                if (historyItem != null)
                {
                    string apiResponse = string.Empty;
                    apiResponse = SaveFavouritiesHostList(historyItem.CustomerEmail, historyItem.ResolvedDate);
                    if (!string.IsNullOrWhiteSpace(apiResponse))
                    {
                        SaveFavoritiesResopnse saveFavoritiesResopnse = JsonConvert.DeserializeObject<SaveFavoritiesResopnse>(apiResponse);
                        if (saveFavoritiesResopnse != null && saveFavoritiesResopnse.status == "OK")
                        {
                            GetHistoryHostList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same call and reload as the off-star handler: both star states send the same request, so
        /// the backend decides whether the entry is added or removed.
        /// </summary>
        private void imgHistoryStarOn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckForAccountExpiry())
            {
                HistoryHostList historyItem = (HistoryHostList)(sender as Image).DataContext;
                if (historyItem != null)
                {
                    string apiResponse = string.Empty;
                    apiResponse = SaveFavouritiesHostList(historyItem.CustomerEmail, historyItem.ResolvedDate);
                    if (!string.IsNullOrWhiteSpace(apiResponse))
                    {
                        SaveFavoritiesResopnse saveFavoritiesResopnse = JsonConvert.DeserializeObject<SaveFavoritiesResopnse>(apiResponse);
                        if (saveFavoritiesResopnse != null && saveFavoritiesResopnse.status == "OK")
                        {
                            GetHistoryHostList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the wait cursor in place while a long operation is running, so hovering a control
        /// does not hide the busy state.
        /// </summary>
        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Unlike the enter handler, this clears the override unconditionally, including a wait
        /// cursor.
        /// </summary>
        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Only clears the cursor when it is not the wait cursor, so leaving the refresh icon
        /// mid-refresh keeps the busy indication.
        /// </summary>
        private void imgRefreshNewAccount_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void imgRefreshNewAccount_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        /// <summary>
        /// Refreshes the active tab after ShowNetWorkErrorWindow returns true. Tab 0 restarts the
        /// websocket auto-refresh thread, tab 1 reloads history and tab 2 reloads favourites. A
        /// thrown exception hides the busy overlay and is logged.
        /// </summary>
        private void imgRefreshNewAccount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!ShowNetWorkErrorWindow())
                    return;

                switch (SelectedTab)
                {
                    case 0:
                        brdIsBusy.Visibility = Visibility.Visible;

                        // The websocket restart is skipped when ServiceType is "2" or "3" and
                        // ServiceStarted is "1" in the "General Settings" section. For example,
                        // ServiceType "2" with ServiceStarted "0" still restarts it. Values are
                        // trimmed before comparing.
                        if (!((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
                        {
                            // A restart happens only when a refresh thread already exists; if the
                            // field is null, nothing is started here.
                            if (SuiteWebsocketForRefreshThread != null)
                            {
                                if (SuiteWebsocketForRefreshThread.IsAlive)
                                {
                                    // A live thread is aborted before its replacement starts, so
                                    // two auto-refresh loops never run at once from this path.
                                    SuiteWebsocketForRefreshThread.Abort();
                                }
                                SuiteWebsocketForRefreshThread = new System.Threading.Thread(new System.Threading.ThreadStart(StartNewWesockAutoRefresh));
                                SuiteWebsocketForRefreshThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                SuiteWebsocketForRefreshThread.Start();
                            }

                        }
                        break;
                    case 1:
                        brdIsBusy.Visibility = Visibility.Visible;
                        // In cases 1 and 2 the overlay is forced to render before the list reload
                        // runs on the UI thread.
                        this.Refresh(brdIsBusy);
                        GetHistoryHostList();
                        break;
                    case 2:
                         brdIsBusy.Visibility = Visibility.Visible;
                        this.Refresh(brdIsBusy);
                        GetFavouritesHostList();
                        break;
                }
            }
            catch (Exception ex)
            {
                brdIsBusy.Visibility = Visibility.Hidden;
                RPCSuiteLog.WriteLogFile("Exception in imgRefreshNewAccount_MouseDown  [" + ex.ToString() + "]");
            }
        }

       
        /// <summary>
        /// Marks Enter as handled on key-up too. KeyDown has already acted on it, and this keeps
        /// the release from reaching other handlers.
        /// </summary>
        private void txtEmailAddressOpt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pressing Enter in the email box raises btnStartNow's Click routed event, which acts like
        /// clicking the button. The key is then marked handled.
        /// </summary>
        private void txtEmailAddressOpt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnStartNow.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Function that will fire when dashboard cancel connection button is clicked
        /// </summary>
        /// <param name="sender">instance of sourece control</param>
        /// <param name="e">instance of RoutedEventArgs</param>
        private void CancelConnection_Click(object sender, RoutedEventArgs e)
        {
            // Cancels a connection to a session host. The session id is normalised, any viewer
            // process recorded for it is stopped, DeepIntegration is told to cancel, and the row's
            // status text is cleared. The wait cursor is shown during the work and the hand cursor
            // is restored on every exit.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Removing '#' and '-' turns a displayed id such as "#123-456" into "123456". That
                // is the key format used by the process dictionary and by DeepIntegration.
                string machineID = ((e.OriginalSource as FrameworkElement).DataContext as HostListData).SessionID.Replace("#", "").Replace("-", "");
                int pid = 0;
                // TryGetValue sets pid to 0 when the id is absent, so hosts with no recorded
                // viewer process skip the kill step.
                ViewerProcessIdForHostsDictionary.TryGetValue(machineID, out pid);
                if (pid != 0)
                {
                    try
                    {
                        // The entry is removed before the kill, so the id is dropped from the
                        // dictionary even if KillProcessByID throws.
                        ViewerProcessIdForHostsDictionary.Remove(machineID);
                        KillProcessByID(pid, false);
                    }
                    catch (Exception ae)
                    {
                        Mouse.OverrideCursor = Cursors.Hand;
                    }
                }
                ObriTo.DeepIntegration.Instance.CancelConnectionToPerformanceHost(machineID);
                // An empty message clears the status shown for this host.
                DisplayConnectionStatus(machineID, "");
                Mouse.OverrideCursor = Cursors.Hand;
            }
            catch (Exception ae)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                RPCSuiteLog.WriteLogFile("Exception @ CancelConnection " + ae.ToString());
            }
        }

        /// <summary>
        /// Gives the DeepIntegration singleton a reference to this window. Failures are logged and
        /// not rethrown, so the window keeps loading.
        /// </summary>
        private void InitializeDeepIntegration()
        {
            try
            {
                ObriTo.DeepIntegration.Instance.UpdateMainWindow(this);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ InitializeDeepIntegration : " + e.ToString());
            }
        }

        //finished:
        /// <summary>
        /// Function gets the viewer information details and updates the same
        /// </summary>
        /// <returns>returns the viewer information details</returns>
        public ViewerInfo GetViewerInfoDetails()
        {
            // Builds the viewer's identity from RPCSettings.ini plus the local machine name. The
            // email is stored under DesktopIconClick/Username, and that email is then used as the
            // key name in the "AT" section to read the user name.
            ViewerInfo viewerInfo = new ViewerInfo();
            IniFile ini = new IniFile("RPCSettings.ini");
            string username = ini.Read("Username", "DesktopIconClick");
            string inactiveminutes = ini.Read("Inactivity", "General Settings");
            int inactiveInterval = 0;
            // An Inactivity value of "1440" leaves the timeout at 0. Other values are parsed, so
            // "30" gives 30, and a non-numeric value also gives 0.
            if (inactiveminutes != "1440")
            {
                int.TryParse(inactiveminutes, out inactiveInterval);
            }
            viewerInfo.MachineID = ini.Read("ID", "General Settings");
            viewerInfo.UserName = ini.Read(username, "AT");
            viewerInfo.PublicIP = ini.Read("IP", "General Settings");
            viewerInfo.EmailID = username;
            viewerInfo.MachineName = Environment.MachineName;
            viewerInfo.AccessToken = ini.Read("ViewerAT", "AT");
            // UDP stays enabled unless disable_p2p is exactly "1"; a missing or other value keeps
            // it on.
            viewerInfo.EnableUDP = ini.Read("disable_p2p", "General Settings") == "1" ? false : true;
            viewerInfo.InactivityTimeout = inactiveInterval;
            // #r763 : Path ~ updated for record session files,.
            viewerInfo.RecordingPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\HelpDesk\\";
            // Auto-recording is read from a section named after the user's email, so each account
            // keeps its own setting.
            viewerInfo.EnableAutoSessionRecording = (ini.Read("RecordingAutomatically", username) == "1") ? true : false;

            return viewerInfo;
        }

        //finished:
        /// <summary>
        /// Function gets the host information details and updates the same
        /// </summary>
        /// <param name="connectionID"></param>
        /// <returns>returns the host information details.</returns>
        public HostInfo GetHostInfoDetails(string connectionID)
        {

            // Looks up the host in the cached CompleteHostList and maps it to HostInfo, or returns
            // null when the list is null or no host matches. New-account logins match on
            // machine_id and take the public IP from flag2. Classic logins match on ConnectionID
            // and use the host's own IP and proxy fields.
            HostInfo hostInfo = null;
            if (APIURLS.IsNewAccountLogin)
            {
                HostListData hostListItem = CompleteHostList?.FirstOrDefault(x => x.machine_id == connectionID);
                if (hostListItem != null)
                {
                    hostInfo = new HostInfo
                    {
                        HelpDeskID = hostListItem.machine_id,
                        UserName = hostListItem.username,
                        HostOS = hostListItem.MachineOS,
                        PublicIP = hostListItem.flag2,
                        Proxy = hostListItem.proxy,
                        BestProxyIndex="0"
                    };
                }
            }
            else
            {
                HostListData hostListItem = CompleteHostList?.FirstOrDefault(x => x.ConnectionID == connectionID);
                if (hostListItem != null)
                {
                    hostInfo = new HostInfo
                    {
                        HelpDeskID = hostListItem.ConnectionID,
                        UserName = hostListItem.UserTopic,
                        HostOS = hostListItem.MachineOS,
                        PublicIP = hostListItem.HostPublicIP,
                        Proxy = hostListItem.HostProxyAddress
                    };
                }
            }
                return hostInfo;
        }

        /// <summary>
        /// Function gets the file transfer connection details for the given host
        /// </summary>
        /// <param name="hostListItem">host to connect to</param>
        /// <returns>returns the file transfer connection details</returns>
        public ObriTo.Performance.FTConnectionDetails GetFTConnectionDetails(HostListData hostListItem)
        {
            // Fills file-transfer details by combining host fields from the list item with viewer
            // credentials from RPCSettings.ini. The connection is marked non-LAN and
            // performance-viewer based, with a fixed host key and empty Windows credentials.
            IniFile ini = new IniFile("RPCSettings.ini");
            ObriTo.Performance.FTConnectionDetails ftDetails = new ObriTo.Performance.FTConnectionDetails();
            ftDetails.isLanConnection = false;
            ftDetails.isPerformanceViewerFT = true;
            ftDetails.hostKey = "0000";
            ftDetails.hostMachineID = hostListItem.machine_id;
            ftDetails.machineName = hostListItem.machine_id;
            ftDetails.hostWinUserName = string.Empty;
            ftDetails.hostWinPassword = string.Empty;
            ftDetails.machineOS = hostListItem.host_os;
            ftDetails.hostVersion = hostListItem.version;
            ftDetails.hostUserTopic = hostListItem.username;
            ftDetails.hostPublicIp = hostListItem.flag2;
            ftDetails.hostIPAddress = hostListItem.host_ip;
            ftDetails.hostProxyAddress = hostListItem.proxy;
            ftDetails.hostOSVersion = hostListItem.host_os_version;
            int hostOS;
            // A non-numeric OS value parses to 0.
            int.TryParse(ftDetails.machineOS, out hostOS);
            int hostVersion;
            // Dots are removed before parsing, so a version "2.5.1" becomes 251. Versions are
            // compared as these flattened integers.
            int.TryParse(ftDetails.hostVersion.Replace(".", ""), out hostVersion);
            ftDetails.HostOS = hostOS;
            ftDetails.iHostVersion = hostVersion;
            string emailID = ini.Read("Username", "DesktopIconClick");
            ftDetails.accessToken = ini.Read("ViewerAT", "AT");
            ftDetails.brokerIP = ini.Read("WB", "Broker");
            ftDetails.viewerMachineID = ini.Read("ID", "General Settings");
            ftDetails.emailID = emailID;
            ftDetails.viewerProxyTopic = ini.Read(emailID, "AT");
            ftDetails.viewerPublicIP = ini.Read("IP", "General Settings");
            ftDetails.firstName = ini.Read("FirstName", "General Settings");
            // The plan description is read from the user's email section and lower-cased so later
            // comparisons do not depend on case.
            string planType = ini.Read("plan_desc", emailID);
            if (!string.IsNullOrEmpty(planType))
            {
                planType = planType.ToLower();
            }
            ftDetails.userPlanType = planType;
            // A missing host IP is replaced with a fixed address so that later steps always get a
            // non-empty value; the substitution is logged.
            if (string.IsNullOrEmpty(ftDetails.hostIPAddress))
            {
                Log.WriteLogFile("File Transfer : hostipaddress empty - so setting [1.1.1.1]");
                ftDetails.hostIPAddress = "1.1.1.1";
            }
            // The proxy field is a comma-separated list, and the first entry is taken as the best
            // proxy. For "p1.host:443, p2.host:80" the result is "p1.host". The port is cut at the
            // last colon only when that colon is past index 0.
            string[] proxies = ftDetails.hostProxyAddress.Split(',');
            if (proxies.Length != 0)
            {
                string bestProxy = proxies[0].Trim();
                int portIndex = bestProxy.LastIndexOf(":");
                if (portIndex > 0)
                {
                    bestProxy = bestProxy.Substring(0, portIndex);
                }
                // An empty first entry, as from an empty proxy field, falls back to a fixed host
                // name.
                if (string.IsNullOrEmpty(bestProxy))
                {
                    bestProxy = "proxy.example";
                }
                ftDetails.bestProxy = bestProxy;
            }
            return ftDetails;
        }

        /// <summary>
        /// Function updates UI based on the message received from backend
        /// </summary>
        /// <param name="message">get the current progress status of connecting with the host</param>
        public void PerformanceMessageReceived(string message)
        {
            // Handles connection progress messages shaped as "Status|connectionID". The first part
            // must be a ConnectionProgressStatus name. If it is not, Enum.Parse throws and the
            // exception is only logged. A message with no '|' is parsed with an empty connection
            // id.
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    RPCSuiteLog.WriteLogFile("PerformanceMessageReceived - empty string received");
                    return;
                }
                string[] msg = message.Split('|');
                string performanceConnectionDesc = string.Empty;
                string connectionID = string.Empty;
                if (msg.Length > 1)
                {
                    connectionID = msg[1];
                }
                // For example, "Connecting|123456" parses to Connecting with id "123456" and shows
                // "connecting" for that host.
                ConnectionProgressStatus status = (ConnectionProgressStatus)Enum.Parse(typeof(ConnectionProgressStatus), msg[0]);
                RPCSuiteLog.WriteLogFile("PerformanceMessageReceived , Connection ID: " + connectionID + ", status Type: " + status.ToString() + ", protocol: " + msg[0]);
                System.Diagnostics.Debug.WriteLine("PerformanceMessageReceived , Connection ID: " + connectionID + ", status Type: " + status.ToString() + ", protocol: " + msg[0]);
                switch (status)
                {
                    case ConnectionProgressStatus.Connecting:
                        UpdateConnectionStatus(connectionID, "connecting");
                        break;
                    case ConnectionProgressStatus.Authenticating:
                        UpdateConnectionStatus(connectionID, "authenticating");
                        break;
                    case ConnectionProgressStatus.AuthenticationCancelled:
                        RPCSuiteLog.WriteLogFile("Performance Authentication Cancelled.");
                        break;
                    case ConnectionProgressStatus.ConnectionSuccess:
                        UpdateConnectionStatus(connectionID, "Authenticated");
                        break;
                    case ConnectionProgressStatus.CodecClosed:
                        UpdateConnectionStatus(connectionID, "Connection Disconnected");
                        break;
                    // An invalid token falls back to a classic connection for the host with the
                    // matching machine_id. If no such host is cached, the event is only logged.
                    case ConnectionProgressStatus.InvalidToken:
                        RPCSuiteLog.WriteLogFile("Performance message -  InvalidToken.");
                        HostListData invalidTokenHostListItem = CompleteHostList?.FirstOrDefault(x => x.machine_id == connectionID);
                        if (invalidTokenHostListItem != null)
                        {
                            LaunchClassic(invalidTokenHostListItem);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Performance message -  InvalidToken but hostListItem is null.");
                        }
                        break;
                    // Each of these failure statuses falls back to a classic launch of the host
                    // found by machine_id, like the invalid-token case.
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:
                    case ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular:
                        RPCSuiteLog.WriteLogFile("Performance connection failed launching classic from PerformanceMessageReceived func.");
                        HostListData hostListItem = CompleteHostList?.FirstOrDefault(x => x.machine_id == connectionID);
                        if (hostListItem != null)
                        {
                            LaunchClassic(hostListItem);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Performance connection failed but hostListItem is null.");
                        }
                        break;
                    // Error-report and upload progress statuses are accepted but cause no UI
                    // change.
                    case ConnectionProgressStatus.SendErrorReportStarted:
                        break;
                    case ConnectionProgressStatus.PreviousErrorReportRequestInProgress:
                        break;
                    case ConnectionProgressStatus.Codecnoerrorreportstoupload:
                        break;
                    case ConnectionProgressStatus.CodecErrorreportsendingfailed:
                        break;
                    case ConnectionProgressStatus.Codecpercentage:
                        break;
                    case ConnectionProgressStatus.Codecuploadpath:
                        break;

                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PerformanceMessageReceived(): " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs DisplayConnectionStatus on a new background thread for each update, so the message
        /// handler returns at once. The try here only covers creating and starting the thread;
        /// exceptions inside DisplayConnectionStatus are not caught by it.
        /// </summary>
        private void UpdateConnectionStatus(String HostDesc, string Msg)
        {
            try
            {
                System.Threading.Thread t1 = new System.Threading.Thread(() =>
                {
                    DisplayConnectionStatus(HostDesc, Msg);
                });
                t1.Start();
            }
            catch (Exception ae)
            {
            }
        }
        /// <summary>
        /// This method is used to detect whether the OS is Windows 7 or above
        /// </summary>
        public static void IsWindows7andAbove()
        {
            // Sets App.IsWindows7orAbove when the OS version is above 6.0. For example, 6.1 sets
            // it true while 6.0 and 5.x leave it untouched. The flag is never set back to false
            // here.
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem oSVersion = Environment.OSVersion;
            // The structure size must be filled in before calling GetVersionEx, as that Windows
            // API requires. A failure is logged and detection continues with
            // Environment.OSVersion.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            if (oSVersion.Version.Major > 6 || (oSVersion.Version.Major == 6 && oSVersion.Version.Minor > 0))
            {
                App.IsWindows7orAbove = true;
            }
        }
        //finished
        /// <summary>
        /// This method is used to detect the OS is Windows10 and returns a bool value
        /// </summary>
        public static bool IsWindows10()
        {
            // True only when GetOSName returns exactly "Windows 10", which excludes the server
            // names for major version 10. If GetOSName throws, the registry ProductName under the
            // Wow6432Node CurrentVersion key is checked for "Windows 10" instead.
            try
            {
                if (GetOSName() == "Windows 10")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsWindows10 [" + ex.ToString() + "]");
                string key = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key);
                if (registryKey.GetValue("ProductName").ToString().Contains("Windows 10"))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// This method is used to detect the OS name
        /// </summary>
        /// <returns>returns current OS name</returns>
        public static string GetOSName()
        {
            // Maps the platform and major/minor version to a display name, and uses wProductType
            // from GetVersionEx to tell workstation from server. In that field 3 means server and
            // 2 means domain controller; anything else is treated as a workstation. Platforms or
            // versions that are not listed return "UNKNOWN".
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem oSVersion = Environment.OSVersion;
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            string name = "UNKNOWN";
            // Win32Windows covers the 9x family and is keyed by minor version. Win32NT is keyed by
            // major and then minor version.
            switch (oSVersion.Platform)
            {
                case PlatformID.Win32Windows:
                    switch (oSVersion.Version.Minor)
                    {
                        case 0:
                            name = "Windows 95";
                            break;
                        case 10:
                            if (oSVersion.Version.Revision.ToString() == "2222A")
                                name = "Windows 98 Second Edition";
                            else
                                name = "Windows 98";
                            break;
                        case 90:
                            name = "Windows Me";
                            break;
                    }
                    break;

                case PlatformID.Win32NT:
                    switch (oSVersion.Version.Major)
                    {
                        case 3:
                            name = "Windows NT 3.51";
                            break;
                        case 4:
                            name = "Windows NT 4.0";
                            break;
                        case 5:
                            if (oSVersion.Version.Minor == 0)
                                name = "Windows 2000";
                            else if (oSVersion.Version.Minor == 1)
                                name = "Windows XP";
                            else if (oSVersion.Version.Minor == 2)
                            {
                                try
                                {
                                    // If GetVersionEx failed, wProductType keeps its default, so
                                    // the workstation name is chosen.
                                    if (osVersionInfo.wProductType == 3)
                                    {
                                        name = "Windows Server 2003 (or 2003 R2)";
                                    }
                                    else if (osVersionInfo.wProductType == 2)
                                    {
                                        name = "Windows Server 2003 (or 2003 R2) (DC)";
                                    }
                                    else
                                    {
                                        name = "Windows XP";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    name = "Windows XP";
                                }
                            }
                            break;
                        // Major 6 splits by minor version: 0 Vista/2008, 1 7/2008 R2, 2 8/2012, 3
                        // 8.1/2012 R2. Any other minor version leaves "UNKNOWN".
                        case 6:
                            if (oSVersion.Version.Minor == 0)
                            {
                                try
                                {
                                    if (osVersionInfo.wProductType == 3)
                                    {
                                        name = "Windows Server 2008";
                                    }
                                    else if (osVersionInfo.wProductType == 2)
                                    {
                                        name = "Windows Server 2008 (DC)";
                                    }
                                    else
                                    {
                                        name = "Windows Vista";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    name = "Windows Vista";
                                }
                            }
                            else if (oSVersion.Version.Minor == 1)
                            {

                                try
                                {
                                    if (osVersionInfo.wProductType == 3)
                                    {
                                        name = "Windows Server 2008 R2";
                                    }
                                    else if (osVersionInfo.wProductType == 2)
                                    {
                                        name = "Windows Server 2008 R2 (DC)";
                                    }
                                    else
                                    {
                                        name = "Windows 7";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    name = "Windows 7";
                                }
                            }
                            else if (oSVersion.Version.Minor == 2)
                            {
                                try
                                {
                                    if (osVersionInfo.wProductType == 3)
                                    {
                                        name = "Windows Server 2012";
                                    }
                                    else if (osVersionInfo.wProductType == 2)
                                    {
                                        name = "Windows Server 2012 (DC)";
                                    }
                                    else
                                    {
                                        name = "Windows 8";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    name = "Windows 8";
                                }
                            }
                            else if (oSVersion.Version.Minor == 3)
                            {
                                try
                                {
                                    if (osVersionInfo.wProductType == 3)
                                    {
                                        name = "Windows Server 2012 R2";
                                    }
                                    else if (osVersionInfo.wProductType == 2)
                                    {
                                        name = "Windows Server 2012 R2 (DC)";
                                    }
                                    else
                                    {
                                        name = "Windows 8.1";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    name = "Windows 8.1";
                                }
                            }
                            break;
                        // Major 10 is resolved only by product type, so Windows 10 and later
                        // client versions with that major number all get "Windows 10".
                        case 10:

                            try
                            {
                                if (osVersionInfo.wProductType == 3)
                                {
                                    name = "Windows Server 2016";
                                }
                                else if (osVersionInfo.wProductType == 2)
                                {
                                    name = "Windows Server 2016 (DC)";
                                }
                                else
                                {
                                    name = "Windows 10";
                                }

                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("exception differentiating server from workstation: " + ex.Message);
                                name = "Windows 10";
                            }

                            break;
                    }
                    break;
            }

            return name;
        }
        #region Property Changed Region

        /// <summary>
        /// To be editted from code
        /// </summary>
        public bool ViewerLoggedIn
        {
            // The setter raises PropertyChanged on every assignment, even if the value is
            // unchanged.
            get { return _viewerLoggedIn; }
            set
            {
                _viewerLoggedIn = value;
                FirePropertyChangedEvent("ViewerLoggedIn");
            }
        }

        /// <summary>
        /// will be editted from code
        /// </summary>
        public Visibility GroupHeaderVisibility
        {
            // Computed from RPCApp.IsSubUser and has no setter. App_PropertyChanged raises this
            // property's change notice when IsSubUser changes, so bindings re-read it.
            get
            {
                if (RPCApp.IsSubUser)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        //updated
        /// <summary>
        /// No of Hosts in the My Session List
        /// </summary>
        /// This property had to be inside the window because its visibility depends on Number of hosts which is
        /// a property of the window itself and binding could not be applied to a private property thus making public a property in this class
        public int NumberOfHosts
        {
            // Setting the count also raises NoHostsGridVisibility, because that property is
            // computed from this one and has no setter of its own.
            get { return _numberOfHosts; }
            set
            {
                _numberOfHosts = value;
                FirePropertyChangedEvent("NumberOfHosts");
                FirePropertyChangedEvent("NoHostsGridVisibility");
            }
        }

        //updated
        /// <summary>
        /// returns visibility based on the number of hosts available
        /// </summary>
        /// This property had to be inside the window because its visibility depends on Number of hosts which is
        /// a property of the window itself and binding could not be applied to a private property thus making public a property in this class
        public Visibility NoHostsGridVisibility
        {
            // Visible only when the count is 0. Any other value, including a negative one,
            // collapses the no-hosts grid.
            get
            {
                if (NumberOfHosts == 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        //updated
        public string TotalCount
        {
            // The setter also raises EmptyListVisibility, which is computed from this string.
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                FirePropertyChangedEvent("TotalCount");
                FirePropertyChangedEvent("EmptyListVisibility");
            }
        }

        //updated
        public Visibility EmptyListVisibility
        {
            get
            {
                // Compares the string exactly, so only "0" shows the empty-list view; null, "" or
                // "00" collapse it.
                if (TotalCount == "0")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion


        /// <summary>
        /// Implementation of INotifyPropertyChange to be used in the WPF bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires the property changed event when a property is changed in the UI to update the new value
        /// </summary>
        /// <param name="propertyName">The name of the property that's being updated</param>
        private void FirePropertyChangedEvent(string propertyName)
        {
            // Checks for null first because the event has no handlers until a binding subscribes.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Forwards a change of IsSubUser as a change of GroupHeaderVisibility, which is the only
        /// property here derived from it. Other property names are ignored.
        /// </summary>
        private void App_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSubUser")
            {
                FirePropertyChangedEvent("GroupHeaderVisibility");
            }
        }
        #region Binding Related
        /// <summary>
        /// Bindable flag; its setter raises PropertyChanged on every assignment.
        /// </summary>
        public bool InstantAccessButtonEnabled
        {
            get { return _instantAccessButtonEnabled; }
            set
            {
                _instantAccessButtonEnabled = value;
                FirePropertyChangedEvent("InstantAccessButtonEnabled");
            }
        }

        /// <summary>
        /// Text bound to the empty-list placeholder; each assignment notifies bindings.
        /// </summary>
        public string NoListContent
        {
            get { return _noListContent; }
            set
            {
                _noListContent = value;
                FirePropertyChangedEvent("NoListContent");
            }
        }

        /// <summary>
        /// Auto-properties such as this one raise no change notice, so the UI only sees values set
        /// before the binding reads them.
        /// </summary>
        public string VersionText { get; set; }

        bool AvoidMouseOverIssue { get; set; }

        /// <summary>
        /// Bound user name; each assignment notifies bindings.
        /// </summary>
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                FirePropertyChangedEvent("Username");
            }
        }
        #endregion

        #region PC SUPPORT NEW START

        /// <summary>
        /// Bindable content string; each assignment raises PropertyChanged for
        /// "SetupUAccessContent".
        /// </summary>
        public string SetupUAccessContent
        {
            get { return _setupUAccessContent; }
            set
            {
                _setupUAccessContent = value;
                FirePropertyChangedEvent("SetupUAccessContent");
            }
        }
        #endregion
    }
}
