/*
 * Handles part of a WPF window's login and host-list screens. The two login click handlers check
 * the entered email, save the RememberMe choice to the ini settings, and start login: SSO runs on
 * its own thread, while the other path calls StartLogin directly. The two display methods group a
 * host list by status flags and bind the result to HostListView, and the four filter predicates
 * combine in FullFilter to match one host against the search box and the three combo boxes.
 * ShowGrid switches screens by writing codes to Controller.Text, using the ini "DesktopIconClick"
 * login flag, CompleteHostList and APIURLS.IsNewAccountLogin. GetAndSetAutoRecordingPath keeps a
 * profile's recording folder in step across two HostDesc.ini keys and the codec JSON settings,
 * falling back to a Documents subfolder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ObriTo;
using ObriTo.Common;
using ObriTo.Properties;
using Timer = System.Threading.Timer;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        private void SSOLoginButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowNetWorkErrorWindow returning false stops the handler before any control is
                // changed, so the form stays editable.
                if (!ShowNetWorkErrorWindow()) { return; }

                var regexEmail = new Regex(@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
                if (!regexEmail.IsMatch(ssousername.Text.Trim()))
                {
                    // This test uses the untrimmed text, so a box holding only spaces is not empty
                    // here and gets the "valid email" message rather than the "enter credentials"
                    // one.
                    if (string.IsNullOrEmpty(ssousername.Text))
                    {
                        SSOLoginErrorText.Text = strings.Enter_Ur_Cred;
                    }
                    else
                    {
                        SSOLoginErrorText.Text = strings.Enter_Valid_EmailAdd;
                    }
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // From here the form is switched to a connecting state: the login button is
                    // swapped for its disabled twin and inputs are disabled, so the user cannot
                    // start a second login while InitiateSSOLogin runs.
                    SSOLoginErrorText.Text = "";
                    treeSearchBox.Text = "";
                    LoginErrorText.Text = "";

                    SSOLoginButton.Visibility = Visibility.Collapsed;
                    Refresh(SSOLoginButton);

                    SSODisableLoginButton.Visibility = Visibility.Visible;
                    Refresh(SSODisableLoginButton);

                    NonSSOButtonPanel.Visibility = Visibility.Collapsed;
                    Refresh(NonSSOButtonPanel);

                    SSOConnectingPanel.Visibility = Visibility.Visible;
                    Refresh(SSOConnectingPanel);

                    NonSSODisableButtonPanel.Visibility = Visibility.Visible;
                    Refresh(NonSSODisableButtonPanel);

                    ssousername.IsEnabled = false;
                    ssousername.Background = new SolidColorBrush(Colors.LightGray);
                    Refresh(ssousername);

                    SSORemember_CheckBox.IsEnabled = false;
                    Refresh(SSORemember_CheckBox);

                    UsernameDropdown.IsEnabled = false;
                    Refresh(UsernameDropdown);

                    SSODropDown.IsEnabled = false;
                    Refresh(SSODropDown);

                    treeSearchBox.Text = string.Empty;

                    NoHostForUser = false;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;

                    Controller.Text = "11";
                    // The cached host list is cleared and the SSO user name is stored app-wide
                    // before the login thread starts, so that thread reads the current user and no
                    // stale list.
                    App.LastReadHostList = string.Empty;
                    App.SSO_User_Name = ssousername.Text.Trim();

                    // The regex above has already matched the trimmed text at this point.
                    if (ssousername.Text.Trim().Length == 0)
                    {
                        ssousername.Focus();
                        SSOLoginErrorText.Text = strings.Enter_Ur_EmailAdd;
                        SSOLoginErrorText.Visibility = Visibility.Visible;

                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        return;
                    }
                    else
                    {
                        // IsChecked is a nullable bool; an indeterminate checkbox counts as
                        // unchecked and writes "0".
                        if (SSORemember_CheckBox.IsChecked.GetValueOrDefault())
                        {
                            ini.Write("RememberMe", "1", "General Settings");
                        }
                        else
                        {
                            ini.Write("RememberMe", "0", "General Settings");
                        }
                    }

                    updatingConnectionStatus = false;

                    ClearHostsInTree();

                    // SetApartmentState must be called before Start, because it throws once the
                    // thread is running. The handler returns at once, leaving the UI thread free
                    // while InitiateSSOLogin works.
                    System.Threading.Thread t = new System.Threading.Thread(InitiateSSOLogin);
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                }
            }
            catch (Exception)
            {
                // On any exception only the login button pair and the cursor are restored, so the
                // user can press login again.
                SSOLoginButton.Visibility = Visibility.Visible;
                SSODisableLoginButton.Visibility = Visibility.Collapsed;
                Refresh(SSOLoginButton);
                Refresh(SSODisableLoginButton);
                Mouse.OverrideCursor = null;
            }
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow()) { return; }

            // For third-party login the credential checks and the RememberMe write are skipped,
            // and the handler goes straight to StartLogin.
            if (!IsThirdPartyLogin)
            {
                // The "enter credentials" message appears only when both boxes are empty. An empty
                // user name with a password falls through to the email check below, and a valid
                // email with an empty password reaches StartLogin.
                if (string.IsNullOrEmpty(username.Text) && string.IsNullOrEmpty(password.Password))
                {
                    LoginErrorText.Text = strings.Enter_Ur_Cred;
                    LoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    return;
                }
                if (!regexEmail.IsMatch(username.Text.Trim()))
                {
                    LoginErrorText.Visibility = Visibility.Visible;
                    LoginErrorText.Text = strings.Enter_Valid_EmailAdd;
                    return;
                }
                if (RememberMeCheckBox.IsChecked.GetValueOrDefault())
                {
                    ini.Write("RememberMe", "1", "General Settings");
                }
                else
                {
                    ini.Write("RememberMe", "0", "General Settings");
                }
            }


            treeSearchBox.Text = "";
            LoginErrorText.Text = string.Empty;

            // StartLogin is called synchronously, so the PlanType and MinimizeTray values read
            // below are whatever the ini holds once it returns.
            StartLogin();
            // The upgrade menu is shown only for a "Free User" plan whose ini "DesktopIconClick"
            // login flag is "true". Every other combination hides the separator menu.
            if (ini.Read("PlanType", "General Settings") == "Free User")
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    ShowUpgradeMenu();
                }
                else
                {
                    HideSeparatorMenu();
                }
            }
            else
            {
                HideSeparatorMenu();
            }

            // The null-conditional calls skip the tray change when notifyIcon is null, but the log
            // line is still written.
            if (ini.Read("MinimizeTray", "General Settings") == "1")
            {
                notifyIcon?.HideNotifyIcon();
                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 12");
            }
            else
            {
                notifyIcon?.ShowNotifyIcon();
                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 12");
            }
        }

        /// <summary>
        /// Orders hosts by status groups rather than by a sort key. A host is placed in each group
        /// whose Show*Text flag is Visible, so a host with no flag visible is left out and one with
        /// two visible flags appears twice.
        /// </summary>
        private void DisplayStatusList(List<HostListData> ServiceQueueList, bool bShow, bool bAscending)
        {
            // bShow can only make ServiceQueueBack visible; passing false leaves its current
            // visibility as it is.
            if (bShow)//-- For Displaying the list
            {
                ServiceQueueBack.Visibility = Visibility.Visible;
            }

            NoListContent = string.Empty;

            List<HostListData> lstOnline = new List<HostListData>();
            List<HostListData> lstActive = new List<HostListData>();
            List<HostListData> lstInSession = new List<HostListData>();
            List<HostListData> lstOffline = new List<HostListData>();
            List<HostListData> lstComplete = new List<HostListData>();

            lstOnline = ServiceQueueList.Where(a => a.ShowOnlineText == Visibility.Visible).ToList();
            lstActive = ServiceQueueList.Where(a => a.ShowActiveText == Visibility.Visible).ToList();
            lstInSession = ServiceQueueList.Where(a => a.ShowInsessionText == Visibility.Visible).ToList();
            lstOffline = ServiceQueueList.Where(a => a.ShowOfflineText == Visibility.Visible).ToList();

            // Ascending puts the groups in the order Active, Online, InSession, Offline, and
            // descending reverses it. For example, 2 active, 3 online and 1 offline host give 6
            // rows: ascending starts with the 2 active hosts, and descending starts with the
            // offline one.
            if (bAscending)
            {
                lstComplete.AddRange(lstActive);
                lstComplete.AddRange(lstOnline);
                lstComplete.AddRange(lstInSession);
                lstComplete.AddRange(lstOffline);
            }
            else
            {
                lstComplete.AddRange(lstOffline);
                lstComplete.AddRange(lstInSession);
                lstComplete.AddRange(lstOnline);
                lstComplete.AddRange(lstActive);
            }

            // For a new-account login the list is built but never bound, and NumberOfHosts is left
            // unchanged.
            if (!APIURLS.IsNewAccountLogin)
            {
                NumberOfHosts = lstComplete.Count;

                // ItemsSource is set to null first so the control drops its old binding and
                // rebinds even when the new list holds the same hosts.
                HostListView.ItemsSource = null;
                HostListView.ItemsSource = lstComplete;
                HostListView.Items.Refresh();

                if (viewDefined)
                    DefineView();
            }
        }

        /// <summary>
        /// Like DisplayStatusList, but always in one fixed order and with an extra "reserved"
        /// group, and it also hides the view when nothing is left.
        /// </summary>
        private void DisplayServiceQueueList(List<HostListData> ServiceQueueList, bool bShow)
        {

            if (bShow)//-- For Displaying the list
            {
                ServiceQueueBack.Visibility = Visibility.Visible;
            }

            NoListContent = string.Empty;


            List<HostListData> lstOnline = new List<HostListData>();
            List<HostListData> lstActive = new List<HostListData>();
            List<HostListData> lstReserved = new List<HostListData>();
            List<HostListData> lstInSession = new List<HostListData>();
            List<HostListData> lstOffline = new List<HostListData>();
            List<HostListData> lstComplete = new List<HostListData>();

            lstOnline = ServiceQueueList.Where(a => a.ShowOnlineText == Visibility.Visible).ToList();
            // Reserved means any ConnectionStatus other than the empty string, so a null status
            // also counts. The groups are not de-duplicated: a reserved host that is also active
            // is listed twice.
            lstReserved = ServiceQueueList.Where(a => a.ConnectionStatus != string.Empty).ToList();
            lstActive = ServiceQueueList.Where(a => a.ShowActiveText == Visibility.Visible).ToList();
            lstInSession = ServiceQueueList.Where(a => a.ShowInsessionText == Visibility.Visible).ToList();
            lstOffline = ServiceQueueList.Where(a => a.ShowOfflineText == Visibility.Visible).ToList();

            lstComplete.AddRange(lstActive);
            lstComplete.AddRange(lstOnline);
            lstComplete.AddRange(lstReserved);
            lstComplete.AddRange(lstInSession);
            lstComplete.AddRange(lstOffline);


            // NumberOfHosts is the sum of the group sizes, so it counts a host once for each group
            // it falls into.
            NumberOfHosts = lstComplete.Count;

            if (lstComplete.Count > 0)
            {
                HostListView.Visibility = Visibility.Visible;
                NoListContent = string.Empty;

                HostListView.ItemsSource = lstComplete;
                HostListView.Items.Refresh();

                if (viewDefined)
                    DefineView();
            }
            else
            {
                // An empty result hides the list and sets the "No Results" text, but ItemsSource
                // keeps the previous list.
                HostListView.Visibility = Visibility.Hidden;
                NoListContent = "No Results";
            }
        }

        /// <summary>
        /// Its shape fits a Predicate&lt;object&gt; view filter. The &amp;&amp; operator stops at
        /// the first test that fails, so a host must pass all four tests, and GroupFilter returning
        /// false for no selection hides every host.
        /// </summary>
        private bool FullFilter(object item)
        {
            return (UserFilter(item) && GroupFilter(item) && AssigneeFilter(item) && StatusFilter(item));
        }

        /// <summary>
        /// The item must be a HostListData, because the as-cast gives null otherwise and the
        /// property access then throws.
        /// </summary>
        private bool UserFilter(object item)
        {

            // An empty search box matches every host. Otherwise the text is a case-insensitive
            // substring of ClientName, ConnectionID or CIDText; for example "lab" matches a client
            // named "LAB-01".
            if (string.IsNullOrEmpty(treeSearchBox.Text))
                return true;
            else

                return ((item as HostListData).ClientName.IndexOf(treeSearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       (item as HostListData).ConnectionID.IndexOf(treeSearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 || ((item as HostListData).CIDText.IndexOf(treeSearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private bool GroupFilter(object item)
        {
            // With no group selected every host is rejected, unlike the status filter, which
            // expects a selection.
            if (GroupCombo.SelectedItem == null)
                return false;

            // Choosing the localized "All" entry passes every host. Any other choice must equal
            // the host's GroupInfoName exactly, case included.
            if (GroupCombo.SelectedItem.ToString() == strings.All)
                return true;
            else


                return (((item as HostListData).GroupInfoName) == GroupCombo.SelectedItem.ToString());
        }

        private bool StatusFilter(object item)
        {

            // StatusCombo must have a selected item, because SelectedItem.ToString() throws on
            // null. The match is against DisplayState with exact, case-sensitive equality.
            if (StatusCombo.SelectedItem.ToString() == strings.All)
                return true;
            else

                return ((item as HostListData).DisplayState == StatusCombo.SelectedItem.ToString());
        }

        private bool AssigneeFilter(object item)
        {

            bool RetVal = false;
            // "All" is tested against the combo's Text, while a real choice is matched by
            // SelectedValue against AssignmeTopicID. With neither, the result stays false and the
            // host is hidden.
            if (AssigneeCombo.Text == strings.All)
                RetVal = true;
            else if (AssigneeCombo.SelectedValue != null)
                RetVal = (((item as HostListData).AssignmeTopicID) == AssigneeCombo.SelectedValue.ToString());

            return RetVal;
        }
        /// <summary>
        /// Switches the visible screen by writing a code to Controller.Text and setting the related
        /// panels. A number with no case changes nothing beyond the error reset below.
        /// </summary>
        public void ShowGrid(int nGridnumber)
        {
            // Displayed errors are cleared only while the CCID options grid is collapsed, so
            // errors on that grid survive a screen switch.
            if (CCIDGrid_Options.Visibility == Visibility.Collapsed)
            {
                HideAllDisplayError();
            }

            switch (nGridnumber)
            {
                // Resets to the logged-out state: the logged-in strip and menus are hidden, the
                // first tab is checked, the new-account flag is cleared and any loaded user
                // control is removed.
                case 0://---->Login, it a must eather cid or username
                    Controller.Text = "6";
                    LoggedInOptionsStrip.Visibility = Visibility.Hidden;
                    optionsToolStripMenuItem.Visibility = Visibility.Hidden;
                    LogoutMenu.Visibility = Visibility.Hidden;
                    SelectedTab = 0;
                    tbtnAccessCustomerDevice.IsChecked = true;
                    CreateConnectionIDLabel.IsEnabled = TechniciansButton.IsEnabled = false;
                    // Focus goes to the password box when a user name is already filled in, for
                    // example after RememberMe restored it.
                    if (username.Text != string.Empty)
                        password.Focus();
                    else
                        username.Focus();
                    LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    APIURLS.IsNewAccountLogin = false;
                    SelectedTab = 0;
                    LoadDynamicUserControl.Content = null;
                    break;

                case 1://--->Display Service Queue () This will be displayed once the login is succeded
                    // Nothing changes unless the ini "DesktopIconClick" login flag is "true" and
                    // CompleteHostList exists.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        if (CompleteHostList != null)
                        {
                            // With no hosts, a new account gets code "7" and a collapsed
                            // LoggedInGrid. For an existing account, an active search or a lost
                            // connection shows a message in place of the list, and only otherwise
                            // is code "7" set.
                            if (CompleteHostList.Count <= 0)
                            {
                                if (APIURLS.IsNewAccountLogin)
                                {
                                    Controller.Text = "7";
                                    LoggedInGrid.Visibility = Visibility.Collapsed;
                                    return;
                                }
                                else
                                {
                                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                                    LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;

                                    if (isSearch)
                                    {
                                        NoListContent = "No Results";
                                        HostListView.Visibility = Visibility.Collapsed;
                                    }
                                    else if (noInternet)
                                    {
                                        NoListContent = "No Internet Available";
                                        HostListView.Visibility = Visibility.Collapsed;
                                    }
                                    else { Controller.Text = "7"; }
                                }
                            }
                            else
                            {
                                // Every branch below sets "7" as well, so Controller.Text ends as
                                // "7" for a non-empty list.
                                if (Controller.Text != "4") { Controller.Text = "7"; }
                                if (APIURLS.IsNewAccountLogin)
                                {
                                    Controller.Text = "7";
                                    LoggedInGrid.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    Controller.Text = "7";
                                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                                    LoggedInGridNewAccounts.Visibility = Visibility.Collapsed;
                                    CreateConnectionIDLabel.IsEnabled = true;
                                    // Sub-users get the create-connection label but never have the
                                    // technicians button enabled here.
                                    if (!RPCApp.IsSubUser)
                                        TechniciansButton.IsEnabled = true;
                                    HostListView.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    break;

                case 2://-- Question Pane for Create ConnectionID
                    Controller.Text = "3";
                    break;

                case 3:// When Refresh OR Groupname OR StatusFilter OR AssigneeFilter
                    // CompleteHostList is used without a null check in this case and in cases 4
                    // and 7, so it must already be set when those numbers are passed.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        if (CompleteHostList.Count <= 0)
                        {
                            Controller.Text = "7";
                            if (APIURLS.IsNewAccountLogin)
                            {
                                LoggedInGrid.Visibility = Visibility.Collapsed;
                                LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                                VisibleorCollapseGroupsCombobox(Visibility.Visible);
                            }
                            else
                            {
                                VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                            }
                            Mouse.OverrideCursor = null;
                        }
                        else
                        {
                            Controller.Text = "7";
                            if (APIURLS.IsNewAccountLogin)
                            {
                                LoggedInGrid.Visibility = Visibility.Collapsed;
                                LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                                VisibleorCollapseGroupsCombobox(Visibility.Visible);
                            }
                            else
                            {
                                VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                            }
                        }
                    }
                    else
                    {
                        // Without the ini "DesktopIconClick" flag set to "true" the code is "6".
                        // The new-account view still shows the groups combo but, unlike case 4,
                        // does not make LoggedInGridNewAccounts visible.
                        Controller.Text = "6";
                        if (APIURLS.IsNewAccountLogin)
                        {
                            LoggedInGrid.Visibility = Visibility.Collapsed;
                            VisibleorCollapseGroupsCombobox(Visibility.Visible);
                        }
                        else
                        {
                            VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                        }
                    }

                    break;

                case 4:// BackArrow from Preferences
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        // The back button's tooltip depends on the list: an empty list gives the
                        // Back_SerQ text and a non-empty one gives the Back_Login_Scre text.
                        if (CompleteHostList.Count <= 0)
                        {
                            Mouse.OverrideCursor = null;
                            BackFromPreference.ToolTip = strings.Back_SerQ;
                            Controller.Text = "7";
                            if (APIURLS.IsNewAccountLogin)
                            {
                                VisibleorCollapseGroupsCombobox(Visibility.Visible);
                                LoggedInGrid.Visibility = Visibility.Collapsed;
                                LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                                cmbNewAccountHostGroups.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                            }
                        }
                        else
                        {
                            Controller.Text = "7";
                            BackFromPreference.ToolTip = strings.Back_Login_Scre;
                            if (APIURLS.IsNewAccountLogin)
                            {
                                LoggedInGrid.Visibility = Visibility.Collapsed;
                                LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                                VisibleorCollapseGroupsCombobox(Visibility.Visible);
                            }
                            else
                            {
                                VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                            }
                        }
                    }
                    else
                    {
                        Controller.Text = "6";
                        if (APIURLS.IsNewAccountLogin)
                        {
                            LoggedInGrid.Visibility = Visibility.Collapsed;
                            LoggedInGridNewAccounts.Visibility = Visibility.Visible;
                            VisibleorCollapseGroupsCombobox(Visibility.Visible);
                        }
                        else
                        {
                            VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                        }
                    }
                    break;

                case 5:// When clicked on PREFERENCE this will be diaplayed.
                    LoadDynamicUserControl.Content = null;
                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    // The visibility check stops a repeated click from reloading the preferences
                    // and resetting Controller.Text while the grid is already shown.
                    if (PreferenceGrid.Visibility != Visibility.Visible)//--To avoid multiple clicking
                    {
                        Preferences_Loaded();
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            BackFromPreference.ToolTip = strings.Back_SerQ;
                        }
                        else
                        {
                            BackFromPreference.ToolTip = strings.Back_Login_Scre;
                        }
                        Controller.Text = "9";
                    }
                    break;

                case 6://--When Clicked on Feedback, This will be Displayed
                    VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                    if (FeedbackGrid.Visibility != Visibility.Visible)//--To avoid multiple clicking
                    {
                        // The last connection ID is read from the ini section named by the current
                        // Username. The contact number and message boxes are cleared on each fresh
                        // entry.
                        fbConnectionID.Text = ini.Read("LastAccessedConnectionID", Username);
                        fbContactNo.Text = "";
                        fbMsg.Text = "";
                        Controller.Text = "10";
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            fbUsername.Text = ini.Read("Username", "DesktopIconClick");
                            // Focus is queued with BeginInvoke so it runs after the current
                            // handler returns and the feedback grid has become visible, since a
                            // control that is not yet visible cannot take focus.
                            this.Dispatcher.BeginInvoke(new Action(() => { fbContactNo.Focus(); Keyboard.Focus(fbContactNo); }));
                        }
                        else
                        {
                            fbUsername.Text = "";
                            this.Dispatcher.BeginInvoke(new Action(() => { fbUsername.Focus(); Keyboard.Focus(fbUsername); }));
                        }
                        Refresh(this);
                    }
                    LoadDynamicUserControl.Content = null;
                    break;

                case 7:
                    // Both branches set the same code, so the host count has no effect here apart
                    // from CompleteHostList needing to be non-null.
                    if (CompleteHostList.Count <= 0)
                    {
                        Controller.Text = "7";
                    }
                    else
                    {
                        Controller.Text = "7";
                    }
                    break;

                case 8:
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        Controller.Text = "7";
                        // FromArgb(255, 255, 255, 255) is opaque white.
                        CCIDContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    }
                    else
                    {
                        Controller.Text = "6";
                    }
                    break;

                case 9:
                    Controller.Text = "7";
                    HostListView.Visibility = Visibility.Visible;
                    break;

                case 10://--Comming from Creating Connection one
                    // Without the ini "DesktopIconClick" flag set to "true" this case does nothing
                    // at all.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        Controller.Text = "1";
                        ServiceQueueLoadGrid.Visibility = Visibility.Visible;
                        if (APIURLS.IsNewAccountLogin)
                        {
                            VisibleorCollapseGroupsCombobox(Visibility.Visible);
                        }
                        else
                        {
                            VisibleorCollapseGroupsCombobox(Visibility.Collapsed);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Succeeds when the folder's access control list can be read; no file is written to test
        /// it. Only UnauthorizedAccessException becomes false, and others such as a missing folder
        /// propagate to the caller.
        /// </summary>
        public static bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to get a list of security permissions from the folder. 
                // This will raise an exception if the path is read only or do not have access to view the permissions. 
                System.IO.Directory.GetAccessControl(folderPath);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }


        /// <summary>
        /// Two keys in the profile's section of HostDesc.ini hold the recording folder: a
        /// per-Windows-user key "&lt;WindowsUser&gt;_&lt;profile&gt;_RecFilePath" and a shared
        /// "RecFilePath". For example, Windows user "winuser" with profile "p1" uses
        /// "winuser_p1_RecFilePath".
        /// </summary>
        private void GetAndSetAutoRecordingPath()
        {
            try
            {
                string currentProfileName = ini.Read("Username", "DesktopIconClick");
                IniFileForUnicode iniUnicode = new IniFileForUnicode("HostDesc.ini");
                string RecFilePath = iniUnicode.ReadUnicodeData(Environment.UserName + "_" + currentProfileName + "_RecFilePath", currentProfileName);
                RPCSuiteLog.WriteLogFile("ProfileRecFilePath - [" + RecFilePath + "]");

                string storedRecFilePath = string.Empty;
                // The per-user key wins when it is set and overwrites the shared key. Otherwise
                // the shared value is copied into the per-user key, so both end up equal, even
                // when both are empty.
                if (!string.IsNullOrEmpty(RecFilePath))
                {
                    storedRecFilePath = RecFilePath;
                    iniUnicode.WriteUnicode("RecFilePath", storedRecFilePath, currentProfileName);
                }
                else
                {
                    storedRecFilePath = iniUnicode.ReadUnicodeData("RecFilePath", currentProfileName);
                    iniUnicode.WriteUnicode(Environment.UserName + "_" + currentProfileName + "_RecFilePath", storedRecFilePath, currentProfileName);
                }

                // The JSON settings get the chosen path before it is checked, and the branches
                // below overwrite it only when they fall back to the Documents subfolder.
                PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(storedRecFilePath);

                if (System.IO.Directory.Exists(storedRecFilePath))
                {
                    // An existing but unreadable folder is replaced, in both ini keys and the
                    // JSON, by a fixed subfolder of the user's Documents (Personal) folder.
                    if (!HasWriteAccessToFolder(storedRecFilePath))
                    {
                        iniUnicode.WriteUnicode("RecFilePath", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\", currentProfileName);
                        iniUnicode.WriteUnicode(Environment.UserName + "_" + currentProfileName + "_RecFilePath", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\", currentProfileName);
                        RPCSuiteLog.WriteLogFile("RecFilePath is not accessable for this profile, keeping default one only [" + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\" + "]");
                        PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\");
                    }
                    else
                        RPCSuiteLog.WriteLogFile("RecFilePath is accessable for this profile, keeping existing one only [" + storedRecFilePath + "]");
                }
                else
                {
                    try
                    {
                        // A missing folder is created. An empty path makes CreateDirectory throw
                        // ArgumentException, which lands in the catch below and switches
                        // everything to the Documents fallback.
                        System.IO.Directory.CreateDirectory(storedRecFilePath);
                        iniUnicode.WriteUnicode("RecFilePath", storedRecFilePath, currentProfileName);
                        iniUnicode.WriteUnicode(Environment.UserName + "_" + currentProfileName + "_RecFilePath", storedRecFilePath, currentProfileName);
                    }
                    catch (Exception exp)
                    {
                        RPCSuiteLog.WriteLogFile("E @ - [" + exp.ToString() + "]");
                        PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\");
                        iniUnicode.WriteUnicode("RecFilePath", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\", currentProfileName);
                        iniUnicode.WriteUnicode(Environment.UserName + "_" + currentProfileName + "_RecFilePath", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\HelpDesk Viewer\", currentProfileName);
                    }
                }

                // This logs storedRecFilePath even when a fallback path was written above.
                RPCSuiteLog.WriteLogFile("SessionRecordingPath - [" + storedRecFilePath + "]");
            }
            catch (Exception e)
            {
                // Failures outside the inner try, such as a non-access exception from
                // HasWriteAccessToFolder, are logged and leave whatever ini and JSON values were
                // already written.
                RPCSuiteLog.WriteLogFile("E @ RPC cons while setting RecFilePath [" + e.ToString() + "]");
            }
        }
    }
}
