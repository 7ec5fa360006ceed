/*
 * Code-behind for the technician's main window, covering the sessions list, History and Favorites
 * tabs and new-connection requests. Most action handlers first need ShowNetWorkErrorWindow to
 * return true; those that run the account check then read AccountStatus and FreeTrailDays from the
 * shared ini settings and show UpgradeBox when it fails. Session rows (HostListData) are matched
 * by their SessionID with '#' and '-' removed. The same normalised id is used for server calls and
 * status updates. New connections are created either synchronously via StartConnection, or on
 * background threads whose results replace LoadDynamicUserControl's content.
 * DisplayConnectionStatus then reflects progress back onto the matching row and clears
 * AutoConnectionID once a connection finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Net;
using Newtonsoft.Json;
using System.Web;
using System.IO;

using System.Windows.Threading;
using ObriTo.Properties;

using System.Windows.Input;
using System.Reflection;
using System.Management;

using System.Text.RegularExpressions;
using System.ComponentModel;
using static System.Net.WebRequestMethods;
using TimeZoneConverter;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sends json as a UTF-8 POST body to url and returns true only for HTTP 200, in which case
        /// result receives the full response text. On any other outcome result keeps whatever value
        /// the caller passed in. Exceptions from the request, including the WebException that
        /// HttpWebRequest raises for error status codes or the 12-second timeout, are not caught
        /// here and reach the caller.
        /// </summary>
        public bool ExecutePostURL(string url, string json, ref string result)
        {
            // Starts true and is overwritten on every path that reaches the return, so the initial
            // value never decides the outcome.
            bool status = true;
            string userAgent = "HelpDesk Windows";
            // This assignment is process-wide, so it also changes the protocol used by every later
            // ServicePointManager-based request in the application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);
            urlRequest.Timeout = 12000; //12 secs
            urlRequest.Method = "POST";
            urlRequest.UserAgent = userAgent;
            urlRequest.ContentType = "application/json; charset=utf-8";

            // The body must be fully written and the request stream closed before GetResponse is
            // called, otherwise the request is not sent complete.
            using (StreamWriter sw = new StreamWriter(urlRequest.GetRequestStream()))
            {
                sw.Write(json);
                sw.Flush();
                sw.Close();
            }
            // GetResponse throws for 4xx/5xx statuses, so this block only ever sees successful or
            // informational codes; a 2xx other than 200, such as 204, takes the false branch.
            using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
            {
                if (urlResponse != null)
                {
                    if (urlResponse.StatusCode == HttpStatusCode.OK)
                    {                        
                        // The reader is closed explicitly rather than through a using block; the
                        // response is closed here and again when the using block ends.
                        var responseReader = new StreamReader(urlResponse.GetResponseStream());
                        result = responseReader.ReadToEnd();
                        urlResponse.Close();
                        responseReader.Close();
                        status = true;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                        status = false;
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                    status = false;
                }
            }
            return status;
        }

        /// <summary>
        /// Asks the server for a new connection for the clicked row and, on success, hands the JSON
        /// reply to ParseStartConnectionResponse. It runs synchronously on the calling thread, and
        /// the click handlers call it directly, so the window waits for the server reply. The wait
        /// cursor is therefore set for the duration and cleared on both the success and the
        /// exception path.
        /// </summary>
        private void StartConnection(HostListData selectedItem)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IniFile ini = new IniFile("RPCSettings.ini");
                // Three values come from RPCSettings.ini: the viewer token from section "AT", the
                // current user name from "DesktopIconClick", and a per-user token stored in
                // section "AT" under that user name as key.
                string viewerAT = ini.Read("ViewerAT", "AT");
                string username = ini.Read("Username", "DesktopIconClick");
                string refresh_token = ini.Read(username, "AT");
                // The server expects the bare id, for example "#123-456" becomes "123456".
                string connection_id = selectedItem.SessionID.Replace("#", "").Replace("-", "");
                string result = string.Empty;
                // Every value is URL-encoded because tokens can contain '+', '/' or '=' which
                // would otherwise break the query string appended to ApiURL.
                string parameters = "proxy_topic=" + HttpUtility.UrlEncode(refresh_token) + "&token=" + HttpUtility.UrlEncode(viewerAT) + "&connection_id=" + HttpUtility.UrlEncode(connection_id);

                bool status = false;
                string urlString = string.Empty;
                var ApiURL = "https://web1.helpdesk.example/helpdesk-api/api/connection?";

                using (WEBAPI wEBAPI = new WEBAPI(30000))
                {
                    status = wEBAPI.ExecuteGetUrl(ApiURL, parameters, ref result, ref urlString);
                }
                // A false status (request failed or non-success reply) leaves the view unchanged
                // with no message; only the cursor is reset.
                if (status)
                {
                    ParseStartConnectionResponse(result);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                RPCSuiteLog.WriteLogFile("Exception in CreateNewConnectionID  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Turns the connection reply into a ShareScreenMessage and swaps the dynamic content area
        /// to the matching page. Nothing happens unless status is exactly "OK". Any missing nested
        /// object in the reply (message, connecton_data, download_links) raises an exception that
        /// is only logged, leaving the current view in place.
        /// </summary>
        private void ParseStartConnectionResponse(string result)
        {
            try
            {
                ConnectionResponse Response = JsonConvert.DeserializeObject<ConnectionResponse>(result);
                if (Response.status == "OK")
                {
                    ShareScreenModal Data = new ShareScreenModal();
                    Data.message = new ShareScreenMessage();
                    // connection_id is copied into both connectionID and shareID, so both pages
                    // receive the same identifier under either name.
                    Data.message.connectionID = Response.message.connecton_data.connection_id;
                    Data.message.host_key = Response.message.connecton_data.host_key;
                    Data.message.con_link = Response.message.con_link;
                    Data.message.shareID = Response.message.connecton_data.connection_id;
                    Data.message.download_links.windows_host_installer = Response.message.download_links.windows_host_installer;

                    // remoteType 0 opens the access-device page; every other value, including
                    // unexpected ones, opens the invite-customer page with empty extra arguments.
                    if (Response.message.connecton_data.remoteType == 0)
                    {
                        ShareScreenModal root = JsonConvert.DeserializeObject<ShareScreenModal>(result);
                        this.LoadDynamicUserControl.Content = new AccessCustomerDevice(this, Data.message);
                        // The new-accounts grid and the groups combobox are hidden in both
                        // branches so that the loaded page takes the whole area.
                        LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                        VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    }
                    else
                    {
                        this.LoadDynamicUserControl.Content = new InviteCustomer(this, Data.message, "", "");
                        LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                        VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in ParseCreateConnectionIDResponse  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Updates the row of HostListViewSessions whose normalised SessionID equals the normalised
        /// sessionId, using substring tests on status to pick one of six display states. Only the
        /// first matching row is changed, because the loop breaks after it. A null status throws
        /// inside the loop and is only logged.
        /// </summary>
        public void DisplayConnectionStatus(String sessionId, String status)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("DisplayConnectionStatus Function Called - SessionId = " + sessionId + " status " + status);
                // Blank or whitespace ids are ignored before any row is touched, so they can never
                // match a row whose id normalises to empty.
                if (string.IsNullOrWhiteSpace(sessionId))
                {
                    return;
                }
                foreach (HostListData dr in HostListViewSessions.Items)
                {
                    // Both sides are normalised the same way, so "#12-34" and "1234" count as the
                    // same session.
                    String storedSessionId = dr.SessionID.Replace("#", "").Replace("-", "");
                    String receivedSessionId = sessionId.Replace("#", "").Replace("-", "");
                    if (storedSessionId == receivedSessionId)
                    {
                        // The branch order matters: "retrying connection" must be tested before
                        // "connection disconnected" could be considered, and "authenticating"
                        // before "authenticated", since only the first matching branch runs. Most
                        // tests lower-case the status, so "Connecting" and "CONNECTING" both
                        // match.
                        if (status.ToLower().Contains("connecting") || status.ToLower().Contains("retrying connection"))
                        {
                            dr.ConnectionStatusVisibilty = System.Windows.Visibility.Visible;
                            dr.NewAccConnectionStatus = strings.Connecting1;
                            dr.SessionsContextMenuVisibilty = Visibility.Collapsed;
                            // While a connection is in progress the row's active button is hidden:
                            // Start if it was showing, otherwise Join.
                            if (dr.TecnicianStartButtonVisibilty == Visibility.Visible)
                                dr.TecnicianStartButtonVisibilty = Visibility.Collapsed;

                            else
                                dr.TecnicianJoinButtonVisibilty = Visibility.Collapsed;
                        }
                        else if (status.ToLower().Contains("authenticating"))
                        {
                            dr.ConnectionStatusVisibilty = System.Windows.Visibility.Visible;
                            dr.NewAccConnectionStatus = strings.Authenticating;
                            dr.SessionsContextMenuVisibilty = Visibility.Collapsed;
                            if (dr.TecnicianStartButtonVisibilty == Visibility.Visible)
                                dr.TecnicianStartButtonVisibilty = Visibility.Collapsed;
                            else
                                dr.TecnicianJoinButtonVisibilty = Visibility.Collapsed;
                        }
                        else if (status.Contains(strings.String_WaitingForRemoteUser))
                        {
                            dr.ConnectionStatusVisibilty = System.Windows.Visibility.Visible;
                            dr.NewAccConnectionStatus = strings.String_WaitingForRemoteUser;
                            dr.SessionsContextMenuVisibilty = Visibility.Collapsed;
                            if (dr.TecnicianStartButtonVisibilty == Visibility.Visible)
                                dr.TecnicianStartButtonVisibilty = Visibility.Collapsed;
                            else
                                dr.TecnicianJoinButtonVisibilty = Visibility.Collapsed;
                        }
                        else if (status.ToLower().Contains("authenticated"))
                        {
                            dr.ConnectionStatusVisibilty = System.Windows.Visibility.Collapsed;
                            dr.NewAccConnectionStatus = "";
                            dr.SessionsContextMenuVisibilty = Visibility.Collapsed;
                            if (dr.TecnicianStartButtonVisibilty == Visibility.Visible)
                                dr.TecnicianStartButtonVisibilty = Visibility.Visible;
                            else if (dr.TecnicianJoinButtonVisibilty == Visibility.Visible)
                                dr.TecnicianJoinButtonVisibilty = Visibility.Visible;
                            AutoConnectionID = string.Empty;
                        }
                        else if (status.ToLower().Contains("connection disconnected"))
                        {
                            dr.SessionVisibilty = Visibility.Collapsed;
                            dr.ConnectionStatusVisibilty = System.Windows.Visibility.Collapsed;
                            dr.NewAccConnectionStatus = "";
                            if (dr.host_status != "2")
                            {
                                dr.SessionsContextMenuVisibilty = Visibility.Visible;
                            }
                            if (dr.TecnicianStartButtonVisibilty == Visibility.Visible)
                                dr.TecnicianStartButtonVisibilty = Visibility.Visible;
                            else if (dr.TecnicianJoinButtonVisibilty == Visibility.Visible)
                                dr.TecnicianJoinButtonVisibilty = Visibility.Visible;
                            AutoConnectionID = string.Empty;
                        }
                        else
                        {
                            dr.ConnectionStatusVisibilty = System.Windows.Visibility.Collapsed;
                            dr.NewAccConnectionStatus = "";
                            if (dr.host_status != "2")
                            {
                                dr.SessionsContextMenuVisibilty = Visibility.Visible;
                            }
                            if (dr.TecnicianStartButtonVisibilty == Visibility.Visible)
                                dr.TecnicianStartButtonVisibilty = Visibility.Visible;
                            else
                                dr.TecnicianJoinButtonVisibilty = Visibility.Visible;
                            AutoConnectionID = string.Empty;
                        }
                        // The refresh is posted to this window's dispatcher at Send priority, so
                        // the list redraws on the UI thread with the changed row properties.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            HostListViewSessions.Items.Refresh();
                        }));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ DisplayConnectionStatus " + ex.ToString());
            }
        }

        /// <summary>
        /// Typing in the email box hides the invalid-address message left over from a failed Start
        /// Now or Schedule attempt.
        /// </summary>
        private void txtEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            lblEmailAddErrorMsg.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Creates a new connection for an optional customer email, using the access-device or
        /// share-screen flow according to tbtnAccessCustomerDevice. The server calls run on a
        /// background thread after the busy overlay is shown.
        /// </summary>
        private void btnStartNow_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            // Cleared before a new request so that state from an earlier automatic connection
            // cannot carry over.
            AutoConnectionID = string.Empty;
            lblEmailAddErrorMsg.Visibility = Visibility.Collapsed;
            // Captured untrimmed before validation; the validation below trims, so surrounding
            // spaces are still passed to the background call.
            string eMail_Id = txtEmailAddressOpt.Text;
            try
            {
                string accountStatus = string.Empty;
                accountStatus = ini.Read("AccountStatus", "General Settings");
                string freeTrailDays = string.Empty;
                freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Gate shared by several handlers. The action proceeds only when AccountStatus is
                // not "S" and FreeTrailDays is not "0". For example, "S" with any trial days, or
                // any status with "0" days, opens UpgradeBox instead. An empty AccountStatus
                // already satisfies the first test, so the IsNullOrEmpty part does not change the
                // result.
                if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
                {
                    //:Validate Email Address        
                    var strRegex = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
                    // The email is optional: a blank box skips validation and the request goes
                    // ahead without an address.
                    if (!string.IsNullOrWhiteSpace(txtEmailAddressOpt.Text.Trim()))
                    {
                        // Addresses longer than 80 characters after trimming, or not matching the
                        // pattern case-insensitively, show the error label, focus the box and
                        // stop.
                        if (txtEmailAddressOpt.Text.Trim().Length > 80 ||
                           !Regex.IsMatch(txtEmailAddressOpt.Text.Trim(), strRegex, RegexOptions.IgnoreCase))
                        {
                            txtEmailAddressOpt.Focus();
                            lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                            DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                            return;
                        }
                    }

                    // Refresh is called right after showing the overlay so it is drawn before the
                    // work thread starts.
                    brdIsBusy.Visibility = Visibility.Visible;
                    Refresh(brdIsBusy);

                    // The selected group is a KeyValuePair whose key is the group id; with no
                    // selection the cast throws, and the exception is logged by the catch below.
                    string group_id = ((KeyValuePair<string, string>)cmbNewAccountHostGroups.SelectedItem).Key.ToString();

                    //: Invoke Access Customer Device
                    if (tbtnAccessCustomerDevice.IsChecked == true)
                    {
                        Thread thread = new Thread(() => AccessDeviceCreateNewConnectionID(group_id, eMail_Id));
                        // Apartment state can only be set before Start, which is why it is set on
                        // the line before.
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                    }
                    else //: Invoke Share Screen
                    {
                        Thread thread = new Thread(() => ShareScreenCreateNewConnectionID(group_id, eMail_Id));
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();

                    }
                }
                else
                {
                    // Account gate failed: the window is dimmed to 0.3 while the modal UpgradeBox
                    // is open and restored to 1 after it closes.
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
                }

            }
            catch (Exception err)
            {
                RPCSuiteLog.WriteLogFile("Exception @ btnStartNow_Click " + err.ToString());
            }
        }

        /// <summary>
        /// Validates the optional email with the same gate and rules as Start Now, then opens
        /// ScheduleSession in the content area with the trimmed address and no row. It finally
        /// clears the email box. Exceptions here are swallowed without logging.
        /// </summary>
        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ShowNetWorkErrorWindow())
                {
                    return;
                }
                string accountStatus = string.Empty;
                accountStatus = ini.Read("AccountStatus", "General Settings");
                string freeTrailDays = string.Empty;
                freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
                {
                    //:Validate Email Address        
                    var strRegex = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
                    if (!string.IsNullOrWhiteSpace(txtEmailAddressOpt.Text.Trim()))
                    {
                        if (txtEmailAddressOpt.Text.Trim().Length > 80 ||
                           !Regex.IsMatch(txtEmailAddressOpt.Text.Trim(), strRegex, RegexOptions.IgnoreCase))
                        {
                            txtEmailAddressOpt.Focus();
                            lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                            DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                            return;
                        }
                    }
                    brdIsBusy.Visibility = Visibility.Visible;
                    Refresh(brdIsBusy);
                    //: Call sch page
                    string newAcccountEmailAddress = string.Empty;
                    if (!string.IsNullOrWhiteSpace(txtEmailAddressOpt.Text.Trim()))
                    {
                        newAcccountEmailAddress = txtEmailAddressOpt.Text.Trim();
                    }
                    // The null row and false flag open the scheduling page for a new session,
                    // whereas ContextMenuEdit_Click passes the row and true.
                    this.LoadDynamicUserControl.Content = new ScheduleSession(this, null, newAcccountEmailAddress, false);
                    LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    txtEmailAddressOpt.Text = string.Empty;
                }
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
                }
            }
            catch (Exception err)
            {

            }
        }

        private void rbtnSession_Click(object sender, RoutedEventArgs e)
        {
            SelectSessionTab();
        }

        /// <summary>
        /// Shows only the History panel, retitles the search box hint, and reloads the history
        /// list; the network check runs first so nothing switches while offline.
        /// </summary>
        private void rbtnHistory_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            brdSessions.Visibility = Visibility.Collapsed;
            brdHistory.Visibility = Visibility.Visible;
            brdFavorites.Visibility = Visibility.Collapsed;
            NewtreeSearchBox.Tag = Properties.strings.Search + " History";
            GetHistoryHostList();
        }


        /// <summary>
        /// Same pattern as the History tab, but for the Favorites panel and list.
        /// </summary>
        private void rbtnFavorites_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            brdSessions.Visibility = Visibility.Collapsed;
            brdHistory.Visibility = Visibility.Collapsed;
            brdFavorites.Visibility = Visibility.Visible;
            NewtreeSearchBox.Tag = Properties.strings.Search + " Favorites";
            GetFavouritesHostList();
        }

        /// <summary>
        /// Contacts a favourite's customer again. The popup returns a three-way result: null means
        /// dismissed, true starts the access-device flow and false the share-screen flow. Both
        /// flows use the row's CustomerEmail and the currently selected host group.
        /// </summary>
        private void btnFavoritiesContactAgain_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            if (!CheckForAccountExpiry())
            {
                return;
            }
            //:get selected row
            FavoritesHostList clickedRow = (FavoritesHostList)((System.Windows.Controls.Button)sender).DataContext;
            if (clickedRow != null)
            {
                // This dims Application.Current.MainWindow, not necessarily this window, while the
                // popup is modal.
                Application.Current.MainWindow.Opacity = 0.3;
                FavoritiesContactPopup msgbox = new FavoritiesContactPopup(clickedRow.CustomerEmail);
                msgbox.Owner = this;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.ShowInTaskbar = false;
                msgbox.ShowDialog();
                Application.Current.MainWindow.Opacity = 1;
                if (!msgbox.windowResult.HasValue)
                {
                    return;
                }

                // Read after the popup closes, so a missing group selection throws here outside
                // the inner try blocks.
                string group_id = ((KeyValuePair<string, string>)cmbNewAccountHostGroups.SelectedItem).Key.ToString();
                if (msgbox.windowResult.Value)
                {
                    try
                    {
                        brdIsBusy.Visibility = Visibility.Visible;
                        Refresh(brdIsBusy);                        
                        Thread thread = new Thread(() => AccessDeviceCreateNewConnectionID(group_id, clickedRow.CustomerEmail));
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                    }
                    catch (Exception err)
                    {
                        RPCSuiteLog.WriteLogFile("Exception@ FavoritiesContactAgain Click " + err.ToString());
                    }
                }
                else if (!msgbox.windowResult.Value)
                {
                    try
                    {
                        brdIsBusy.Visibility = Visibility.Visible;
                        Refresh(brdIsBusy);                       
                        Thread thread = new Thread(() => ShareScreenCreateNewConnectionID(group_id, clickedRow.CustomerEmail));
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                    }
                    catch (Exception err)
                    {
                        RPCSuiteLog.WriteLogFile("Exception@ FavoritiesContactAgain Click " + err.ToString());
                    }
                }
            }

        }

        #region "Sessions TreeView"
        /// <summary>
        /// Starts a connection for the clicked session row after the network and account checks.
        /// Rows with flag4 "2", or host_status "0" or "3", get a new server connection through
        /// StartConnection. Other rows either bring an existing viewer to the front or start
        /// StartConnectionToHost on a new thread.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ShowNetWorkErrorWindow())
                {
                    return;
                }
                RPCSuiteLog.WriteLogFile("Start button clicked");
                string accountStatus = string.Empty;
                accountStatus = ini.Read("AccountStatus", "General Settings");
                string freeTrailDays = string.Empty;
                freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
                {
                    // The row is taken from the DataContext of the element that raised the click;
                    // anything that is not a HostListData is ignored.
                    HostListData clickedRow = (e.OriginalSource as FrameworkElement).DataContext as HostListData;
                    if (clickedRow != null)
                    {
                        // Selecting the row keeps the list selection in line with the row being
                        // acted on.
                        HostListViewSessions.SelectedItem = clickedRow;
                        // These early exits run before ConnectionID and MachineStatus are set,
                        // unlike btnJoin_Click, which sets them first.
                        if (clickedRow.flag4 == "2")
                        {
                            StartConnection(clickedRow);
                            return;
                        }
                        if (clickedRow.host_status == "0" || clickedRow.host_status == "3")
                        {
                            StartConnection(clickedRow);
                            return;
                        }
                        clickedRow.ConnectionID = clickedRow.SessionID.Replace("#", "").Replace("-", "");

                        int intVal = 0;
                        // A non-numeric host_status leaves MachineStatus at 0, for example "1"
                        // gives 1 but "" gives 0.
                        int.TryParse(clickedRow.host_status, out intVal);
                        clickedRow.MachineStatus = intVal;
                        // Item1 tells whether the host already has an open session and Item2 is
                        // passed to BringCoreviewerToForeground to reach it, so a second click
                        // does not open a duplicate.
                        Tuple<bool, string> Values = CheckHostAlreadyInSession(clickedRow);
                        if (Values.Item1)
                        {
                            BringCoreviewerToForeground(Values.Item2);
                            return;
                        }
                        // This thread keeps the default apartment state, unlike the STA threads
                        // used for new connections.
                        new Thread(() => StartConnectionToHost(clickedRow)).Start();

                    }
                }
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
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ SC [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same flow as btnStart_Click, except that ConnectionID and MachineStatus are filled in
        /// before the flag4 and host_status checks. On the StartConnection path the row therefore
        /// still carries its normalised id and parsed status.
        /// </summary>
        private void btnJoin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ShowNetWorkErrorWindow())
                {
                    return;
                }
                RPCSuiteLog.WriteLogFile("Join button clicked");
                string accountStatus = string.Empty;
                accountStatus = ini.Read("AccountStatus", "General Settings");
                string freeTrailDays = string.Empty;
                freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
                {
                    HostListData clickedRow = (e.OriginalSource as FrameworkElement).DataContext as HostListData;
                    if (clickedRow != null)
                    {
                        HostListViewSessions.SelectedItem = clickedRow;
                        clickedRow.ConnectionID = clickedRow.SessionID.Replace("#", "").Replace("-", "");
                        int intVal = 0;
                        int.TryParse(clickedRow.host_status, out intVal);
                        clickedRow.MachineStatus = intVal;
                        if (clickedRow.flag4 == "2")
                        {
                            StartConnection(clickedRow);
                            return;
                        }
                        if (clickedRow.host_status == "0" || clickedRow.host_status == "3")
                        {
                            StartConnection(clickedRow);
                            return;
                        }
                        Tuple<bool, string> Values = CheckHostAlreadyInSession(clickedRow);
                        if (Values.Item1)
                        {
                            BringCoreviewerToForeground(Values.Item2);
                            return;
                        }
                        new Thread(() => StartConnectionToHost(clickedRow)).Start();
                    }
                }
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
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ JoinButton click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Builds the per-row context menu from the "NewAccountContextMenuItem" window resource,
        /// decides which entries to show for the clicked row, and opens it. Rows with MachineStatus
        /// 2 get no menu. Any exception, including a menu entry that is not a MenuItem, is
        /// swallowed.
        /// </summary>
        private void SessionsContextMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                //: Get Selected Row
                this.ContextMenu = (System.Windows.Controls.ContextMenu)this.Resources["NewAccountContextMenuItem"];
                HostListData clickedRow = (e.OriginalSource as FrameworkElement).DataContext as HostListData;                
                if (clickedRow == null || clickedRow.MachineStatus == 2)
                {
                    return;
                }
                HostListViewSessions.SelectedItem = clickedRow;
                // The clicked row is kept in ContextMenuClickedItem and set as the menu's
                // DataContext so that its bindings see that row.
                ContextMenuClickedItem = clickedRow;                
                this.ContextMenu.DataContext = ContextMenuClickedItem;
                if (this.ContextMenu != null)
                {
                    foreach (var cm in this.ContextMenu.Items)
                    {
                        var mi = cm as MenuItem;
                        switch (mi.Name)
                        {

                            // Resolve shows only for sessions that have a viewer close time and
                            // whose host_status is not "2".
                            case "ContextMenuReslove":
                                {
                                    if (!string.IsNullOrEmpty(clickedRow.viewer_session_close_time) && clickedRow.host_status != "2")
                                    {
                                        mi.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                            // Edit shows only for scheduled sessions that are not yet closed and
                            // whose host_status is not "2".
                            case "ContextMenuEdit":
                                {
                                    if (!string.IsNullOrEmpty(clickedRow.scheduled_date) && string.IsNullOrEmpty(clickedRow.viewer_session_close_time) && clickedRow.host_status != "2")
                                    {
                                        mi.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                            // Delete is only for unscheduled sessions: always when host_status is
                            // "3", and for "0" or "1" only while there is no close time. For
                            // example, status "1" with a close time hides Delete, while "3" shows
                            // it regardless.
                            case "ContextMenuDelete":
                                {
                                    if (string.IsNullOrEmpty(clickedRow.scheduled_date))
                                    {
                                        if (clickedRow.host_status == "3" || (((clickedRow.host_status == "1") || (clickedRow.host_status == "0")) && (string.IsNullOrWhiteSpace(clickedRow.viewer_session_close_time))))
                                        {
                                            mi.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            mi.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                            // Cancel shows for any scheduled session not yet closed, without the
                            // host_status test that Edit uses.
                            case "ContextMenuCancel":
                                {
                                    if (!string.IsNullOrEmpty(clickedRow.scheduled_date) && string.IsNullOrEmpty(clickedRow.viewer_session_close_time))
                                    {
                                        mi.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        mi.Visibility = Visibility.Collapsed;
                                    }
                                    break;
                                }
                        }
                    }
                }

                // The menu is opened in code, after visibility is set, rather than through a
                // right-click on the window.
                this.ContextMenu.IsOpen = true;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Asks for confirmation and calls DeleteConnectionID when the user confirms; the row is
        /// only checked, not passed to the call. It applies the same network and account checks as
        /// the other session actions.
        /// </summary>
        private void ContextMenuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            string accountStatus = string.Empty;
            accountStatus = ini.Read("AccountStatus", "General Settings");
            string freeTrailDays = string.Empty;
            freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
            {
                HostListData clickedRow = (e.OriginalSource as FrameworkElement).DataContext as HostListData;
                if (clickedRow == null || clickedRow.MachineStatus == 2)
                {
                    return;
                }
                DeleteConfirmationBox msgbox = new DeleteConfirmationBox();
                msgbox.Owner = this;
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgbox.ShowInTaskbar = false;
                msgbox.ShowDialog();
                // The window's context menu is detached after the dialog so that it does not stay
                // attached to the window.
                this.ContextMenu = null;
                // A null windowResult means the box was closed without a choice, which is treated
                // as No.
                if (!msgbox.windowResult.HasValue)
                {
                    return;
                }
                if (msgbox.windowResult.Value)
                {
                    DeleteConnectionID();
                }
            }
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
            }
        }
        /// <summary>
        /// Unlike delete and cancel, resolve has no account gate and no row check; only the network
        /// check and the confirmation decide whether ResloveConnectionID runs.
        /// </summary>
        private void ContextMenuReslove_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            ResloveConfirmationBox msgbox = new ResloveConfirmationBox();
            msgbox.Owner = this;
            msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgbox.ShowInTaskbar = false;
            msgbox.ShowDialog();
            if (!msgbox.windowResult.HasValue)
            {
                return;
            }
            if (msgbox.windowResult.Value)
            {
                ResloveConnectionID();
            }
        }
        /// <summary>
        /// Cancelling a scheduled session uses a CancelSchedulePopup and, on confirmation, the same
        /// DeleteConnectionID call as delete. The window is dimmed while the popup is open.
        /// </summary>
        private void ContextMenuCancel_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            string accountStatus = string.Empty;
            accountStatus = ini.Read("AccountStatus", "General Settings");
            string freeTrailDays = string.Empty;
            freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
            {
                HostListData clickedRow = (e.OriginalSource as FrameworkElement).DataContext as HostListData;
                if (clickedRow == null || clickedRow.MachineStatus == 2)
                {
                    return;
                }
                CancelSchedulePopup msgbox = new CancelSchedulePopup();
                msgbox.Owner = this;
                this.Opacity = 0.3;
                msgbox.ShowDialog();
                this.Opacity = 1;
                this.ContextMenu = null;
                // DialogResult is read through .Value; a false result returns here, so the
                // following test only ever sees true.
                if (!msgbox.DialogResult.Value)
                {
                    return;
                }
                if (msgbox.DialogResult.Value)
                {
                    DeleteConnectionID();
                }
            }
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
            }
        }
        /// <summary>
        /// Opens the scheduling page in edit mode for the clicked row, with no account gate, and
        /// hides the grid and group combobox as the other page switches do. Exceptions are
        /// swallowed.
        /// </summary>
        private void ContextMenuEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ShowNetWorkErrorWindow())
                {
                    return;
                }
                HostListData item = (e.OriginalSource as FrameworkElement).DataContext as HostListData;
                brdIsBusy.Visibility = Visibility.Visible;
                Refresh(brdIsBusy);
                this.LoadDynamicUserControl.Content = new ScheduleSession(this, item, "", true);
                LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Makes a click on the vertical scrollbar track jump straight to the clicked position
        /// instead of paging one step at a time. The repeat button's templated parent is the
        /// ScrollBar, whose templated parent is the ScrollViewer; any other template makes a cast
        /// throw, which is swallowed.
        /// </summary>
        private void VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var sc2 = (RepeatButton)sender;
                if (sc2 != null)
                {
                    var bar = (ScrollBar)sc2.TemplatedParent;
                    if (bar != null)
                    {
                        var scroller = (ScrollViewer)bar.TemplatedParent;
                        if (scroller != null)
                        {
                            double height = bar.ActualHeight;
                            // Guards the division below; a zero-height bar cannot map a click to
                            // an offset.
                            if (height > 0)
                            {
                                double mouseVal = e.GetPosition(bar).Y;
                                // The click fraction is scaled by the full scroll extent. For
                                // example, a click at 50 on a 200-high bar with Maximum 300 and
                                // ViewportSize 100 gives 0.25 × 400 = 100.
                                double newVal = (mouseVal / height) * (bar.Maximum + bar.ViewportSize);
                                scroller.ScrollToVerticalOffset(newVal);
                            }
                            // Marking the event handled stops the repeat button's own paging, so
                            // only the jump takes effect.
                            e.Handled = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
