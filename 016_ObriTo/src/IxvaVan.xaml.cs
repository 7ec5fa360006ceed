/*
 * Turns a numeric login status into user-interface changes and saved settings. Status 1 or -3
 * counts as success: it writes login flags to an INI file, works out the user's role from a server
 * reply, fetches and shows the host list, and starts a set of background listener threads. Each
 * other status picks an error message for the regular or the single sign-on form. Role flags set
 * during the user-type step are read later, when the listener block and the group combobox check
 * them, so that step must stay ahead of both. Listener threads are kept in fields so that a later
 * login can abort the earlier ones before starting new ones. PrintErrorMessage posts an error text
 * to whichever form is active and logs the reason.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using TimeZoneConverter;

namespace ObriTo
{
    public partial class IxvaVan : Window
    {
        /// <summary>
        /// Statuses 1 and -3 take the success path, and -1, -2, -4, -5 and -7 through -15 each have
        /// their own branch. Any other value, such as 0 or -6, falls through to the invalid email
        /// or password message. The whole body sits in one try, so any throw, from parsing to
        /// starting a thread, ends in the generic error text at the bottom.
        /// </summary>
        private void ProcessLoginResult(int nStatus)
        {
            try
            {
                // The username suggestion list is hidden whatever the outcome, before any branch
                // runs.
                UsernameIntellisense.Visibility = Visibility.Collapsed;
                // The window's ini field records the outcome before branching, so that flag is
                // "false" after every failing status, not only the ones that handle it again.
                if (nStatus == 1 || nStatus == -3)
                {
                    ini.Write("Login", "true", "DesktopIconClick");
                }
                else
                {
                    ini.Write("Login", "false", "DesktopIconClick");
                }
                // Only the success path uses this, in the GetHostList call further down.
                ServerCommunicator serverCommunicator = new ServerCommunicator();
                if (nStatus == 1 || nStatus == -3)
                {
                    // ShowGrid(10) switches the view while the user-type and host-list work runs;
                    // ShowGrid(1) near the end switches it again once the lists are filled.
                    ShowGrid(10);
                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                    Refresh(SignUpNowGrid);
                    ForNewAccount();
                    // Group details load on their own STA thread, so the login path carries on
                    // without waiting for them.
                    Thread thread = new Thread((ThreadStart)GetGroupDetails);
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    optionsToolStripMenuItem.Visibility = Visibility.Visible;
                    if (notifyIcon != null)
                    {
                        notifyIcon.ShowPreferenceMenuItem();
                    }
                    // In every call on this object the third argument names a section:
                    // DesktopIconClick, General Settings, AT, or the username itself for per-user
                    // values.
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    // The name comes from ssousername in single sign-on mode and from username
                    // otherwise; it is trimmed before it is stored in Username.
                    if (!bSSOLogin)
                    {
                        iniFile.Write("Username", username.Text.Trim(), "DesktopIconClick");
                        Username = username.Text.Trim();
                    }
                    else
                    {
                        iniFile.Write("Username", ssousername.Text.Trim(), "DesktopIconClick");
                        Username = ssousername.Text.Trim();
                    }
                    iniFile.Write("Login", "true", "DesktopIconClick");
                    // The display label shows the first letter in upper case, for example "Ann"
                    // gives "A". An empty Username would make Substring throw, and the outer catch
                    // would then show the generic error.
                    UsernameForDisplayLabel.Text = Username.Substring(0, 1).ToUpper();
                    UsernameForDisplayLabel.ToolTip = Username;
                    // The SSOLOgin flag goes into a section named after the trimmed login name, so
                    // each user keeps its own mode.
                    if (bSSOLogin)
                    {
                        iniFile.Write("SSOLOgin", "1", ssousername.Text.Trim());
                    }
                    else
                    {
                        iniFile.Write("SSOLOgin", "0", username.Text.Trim());
                    }
                    string accessToken = iniFile.Read("ViewerAT", "AT");
                    // The request body is form-encoded. proxy_topic is whatever the AT section
                    // holds under the current Username, so for user "ann" it is the AT value
                    // stored under key "ann".
                    string userTypeRequest = "token=" + accessToken + "&proxy_topic=" + iniFile.Read(Username, "AT") + "&isHelpDesk=true&ip_location=yes";
                    string response = string.Empty;
                    // New-account logins rely only on GetUserTypeFromNewAPI with false, and get
                    // the raw text box value rather than the trimmed Username. Other logins call
                    // it with true and then also POST to the userType endpoint and parse that
                    // reply here.
                    if (APIURLS.IsNewAccountLogin)
                    {
                        GetUserTypeFromNewAPI(bSSOLogin ? ssousername.Text : username.Text, userTypeRequest, false);
                    }
                    else
                    {
                        GetUserTypeFromNewAPI(Username, userTypeRequest, true);
                        string currentURL = "https://web1.helpdesk-service.example/rpchd/api/userType";
                        // A non-empty UserTypeURL in General Settings replaces the built-in
                        // endpoint.
                        if (!string.IsNullOrEmpty(iniFile.Read("UserTypeURL", "General Settings"))) currentURL = iniFile.Read("UserTypeURL", "General Settings");
                        // ExecuteURL fills response by reference; when it returns false, the else
                        // branch logs whatever response holds.
                        if (ExecuteURL(currentURL, ref response, userTypeRequest, "POST"))
                        {
                            try
                            {
                                JavaScriptSerializer Deserialize = new JavaScriptSerializer();
                                // The reply is parsed as loose JSON and walked as string/object
                                // pairs. If the reply is not a JSON object, aResponse is null, the
                                // foreach throws, and the catch below logs the raw response.
                                System.Collections.ICollection aResponse = Deserialize.DeserializeObject(response) as System.Collections.ICollection;
                                object Data = new object();

                                string message = "";
                                string Usertype = "";
                                foreach (KeyValuePair<string, object> keyValue in aResponse)
                                {
                                    // Only the "message" key matters, compared in lower case. Its
                                    // value is itself a JSON string and is parsed a second time:
                                    // {"message":"{\"usertype\":\"user\",\"groupid\":\"7\"}"}
                                    // yields usertype "user" and groupid "7".
                                    if (keyValue.Key.ToLower() == "message")
                                    {
                                        Data = keyValue.Value;
                                        message = Data.ToString();
                                        try
                                        {
                                            JavaScriptSerializer Deserialize_1 = new JavaScriptSerializer();
                                            var aMsgResponse = Deserialize_1.DeserializeObject(message) as System.Collections.ICollection;

                                            // Every recognised inner key, matched in lower case so
                                            // "GroupId" also matches, is copied to a static or
                                            // instance field and to the INI file. Per-user values
                                            // go under the Username section; AccountStatus goes
                                            // under General Settings.
                                            foreach (KeyValuePair<string, object> keyValue_1 in aMsgResponse)
                                            {

                                                if (keyValue_1.Key.ToLower() == "groupid")
                                                {
                                                    App.strGroup_ID = keyValue_1.Value.ToString();
                                                    iniFile.Write("SubuserGroupID", keyValue_1.Value.ToString(), Username);
                                                }
                                                if (keyValue_1.Key.ToLower() == "parent_proxytopic")
                                                {
                                                    strParent_PT = keyValue_1.Value.ToString();
                                                    iniFile.Write("Parent_proxytopic", strParent_PT, Username);
                                                }
                                                if (keyValue_1.Key.ToLower() == "groupname")
                                                {
                                                    strSubuser = keyValue_1.Value.ToString();
                                                    iniFile.Write("SubuserGroup", strSubuser, Username);
                                                    SubUserGroup = strSubuser;
                                                }
                                                if (keyValue_1.Key.ToLower() == "account_status")
                                                {
                                                    AccountStatus = keyValue_1.Value.ToString();
                                                    iniFile.Write("AccountStatus", AccountStatus, "General Settings");
                                                }
                                                // The four recognised roles are mutually exclusive:
                                                // exactly one of IsSubUser, EntUser, IsSubAdmin and
                                                // IsSuperAdmin is set true, and the same four INI
                                                // flags mirror that choice. A value outside the
                                                // four, or a reply with no usertype key, leaves all
                                                // flags as they were.
                                                if (keyValue_1.Key.ToLower() == "usertype")
                                                {
                                                    Usertype = keyValue_1.Value.ToString();
                                                    if (Usertype.ToLower() == "sub user")
                                                    {
                                                        RPCApp.IsSubUser = true;
                                                        App.EntUser = false;
                                                        App.IsSubAdmin = false;
                                                        App.IsSuperAdmin = false;
                                                        iniFile.Write("SubUser", "1", Username);
                                                        iniFile.Write("SuperAdmin", "0", Username);
                                                        iniFile.Write("User", "0", Username);
                                                        iniFile.Write("SubAdmin", "0", Username);
                                                    }
                                                    else if (Usertype.ToLower() == "user")
                                                    {
                                                        App.EntUser = true;
                                                        RPCApp.IsSubUser = false;
                                                        App.IsSubAdmin = false;
                                                        App.IsSuperAdmin = false;
                                                        iniFile.Write("User", "1", Username);
                                                        iniFile.Write("SubUser", "0", Username);
                                                        iniFile.Write("SuperAdmin", "0", Username);
                                                        iniFile.Write("SubAdmin", "0", Username);
                                                    }
                                                    else if (Usertype.ToLower() == "admin sub user")
                                                    {
                                                        App.IsSubAdmin = true;
                                                        App.EntUser = false;
                                                        RPCApp.IsSubUser = false;
                                                        App.IsSuperAdmin = false;
                                                        iniFile.Write("SubAdmin", "1", Username);
                                                        iniFile.Write("SubUser", "0", Username);
                                                        iniFile.Write("User", "0", Username);
                                                        iniFile.Write("SuperAdmin", "0", Username);
                                                    }
                                                    else if (Usertype.ToLower() == "super admin")
                                                    {
                                                        App.IsSuperAdmin = true;
                                                        App.EntUser = false;
                                                        App.IsSubAdmin = false;
                                                        RPCApp.IsSubUser = false;
                                                        iniFile.Write("SuperAdmin", "1", Username);
                                                        iniFile.Write("SubUser", "0", Username);
                                                        iniFile.Write("User", "0", Username);
                                                        iniFile.Write("SubAdmin", "0", Username);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure in the inner parse is logged with the full
                                            // reply, and the break below still ends the outer
                                            // loop.
                                            RPCSuiteLog.WriteLogFile("Error getting user type from message: [" + ex.ToString() + "]" + response);
                                        }
                                        // Scanning stops at the first "message" key, so any keys
                                        // after it are ignored.
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception getting usertype from result: " + response);
                                RPCSuiteLog.WriteLogFile("Error-" + ex.Message);
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Error getting user type: " + response);
                        }
                    }
                    // These writes run whichever user-type branch ran and whether or not it
                    // succeeded.
                    iniFile.Write("Login", "true", "DesktopIconClick");
                    iniFile.Write("RememberAutoLogin", "0", "General Settings");
                    ViewerLoggedIn = true;
                    LoggedInOptionsStrip.Visibility = Visibility.Visible;
                    optionsToolStripMenuItem.Visibility = Visibility.Visible;
                    LogoutMenu.Visibility = Visibility.Visible;
                    iniFile.Write("Username", Username, "DesktopIconClick");
                    string crypt = string.Empty;
                    // EncryptPasswords fills crypt by reference, and that result is what goes
                    // under Password. In single sign-on mode it is whatever the password box
                    // currently holds.
                    EncryptPasswords(password.Password, ref crypt);
                    iniFile.Write("Password", crypt, "DesktopIconClick");
                    // The auto-login authentication thread starts only when all four settings
                    // match: Login "true", ServiceType "2" or "3", ServiceStarted "1" and PlanType
                    // "Free User". For example, ServiceType "3" with ServiceStarted "0" skips it.
                    if (iniFile.Read("Login", "DesktopIconClick") == "true"
                        && (iniFile.Read("ServiceType", "General Settings").Trim() == "2"
                        || iniFile.Read("ServiceType", "General Settings").Trim() == "3")
                        && iniFile.Read("ServiceStarted", "General Settings").Trim() == "1"
                        && iniFile.Read("PlanType", "General Settings") == "Free User")
                    {
                        Thread thread1 = new Thread((ThreadStart)AutoLoginEnableAuthentication);
                        thread1.SetApartmentState(ApartmentState.STA);
                        thread1.Start();
                    }
                    LoadPoxyDict();
                    try
                    {
                        // The list selection goes back to index 0 and the search filter to three
                        // "All" parts. A failed write is only logged and does not stop the login.
                        iniFile.Write("List", "0", "General Settings");
                        iniFile.Write("SearchQueue", "All|All|All", "General Settings");
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
                    }
                    Dictionary<string, string> dStatus = new Dictionary<string, string>();
                    string PublishTopic = "";
                    string Hostlist = "";
                    string strParent = "";
                    // The token is read from the file again rather than reused from above, so any
                    // value written to the file since then is the one sent.
                    accessToken = iniFile.Read("ViewerAT", "AT");
                    // GetHostList returns PublishTopic, Hostlist and strParent through ref
                    // parameters. The SSO branch pairs ssousername with the password box.
                    if (!bSSOLogin)
                        serverCommunicator.GetHostList(accessToken, username.Text.Trim(), password.Password.Trim(), ref PublishTopic, ref Hostlist, ref strParent);
                    else
                        serverCommunicator.GetHostList(accessToken, ssousername.Text.Trim(), password.Password.Trim(), ref PublishTopic, ref Hostlist, ref strParent);

                    bool RefreshViewers = false;
                    DefineView();

                    // Older accounts parse the Hostlist string into the online, in-session,
                    // offline and complete lists, and also fill dStatus and bSelfCompterOnline.
                    // New accounts build CompleteHostList from strParent alone, so dStatus stays
                    // empty and no status banners follow.
                    if (APIURLS.IsNewAccountLogin == false)
                        m_rpcViewer.PopulateAndDisplayHostList(Hostlist, ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, strParent, ref RefreshViewers, ref dStatus, ref bSelfCompterOnline);
                    else
                        m_rpcViewer.PopulateAndDisplayNewAccountHostList(strParent, ref CompleteHostList, false);
                    // The lists were changed in place through ref, so the view has to be told to
                    // redraw.
                    HostListView.Items.Refresh();

                    // By operator precedence this is (ServiceType not 2 and not 3) or
                    // (ServiceStarted not 1). Listeners therefore start unless the service type is
                    // 2 or 3 and the service is also started. For example, type 2 with
                    // ServiceStarted 0 starts them, while type 3 with ServiceStarted 1 skips them.
                    if (!(iniFile.Read("ServiceType", "General Settings").Trim() == "2") && !(iniFile.Read("ServiceType", "General Settings").Trim() == "3") || !(iniFile.Read("ServiceStarted", "General Settings").Trim() == "1"))
                    {
                        // Each listener follows the same pattern: abort the live thread held in
                        // the field, then store and start a new STA thread. After a second login
                        // each field refers to the newest thread.
                        if ((SuiteWebsocketForRefreshThread != null) && SuiteWebsocketForRefreshThread.IsAlive)
                        {
                            SuiteWebsocketForRefreshThread.Abort();
                        }
                        SuiteWebsocketForRefreshThread = new Thread((ThreadStart)StartNewWesockAutoRefresh);
                        SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                        SuiteWebsocketForRefreshThread.Start();

                        if ((SuitePingThread != null) && SuitePingThread.IsAlive)
                        {
                            SuitePingThread.Abort();
                        }
                        SuitePingThread = new Thread((ThreadStart)StartPingForProxies);
                        SuitePingThread.SetApartmentState(ApartmentState.STA);
                        SuitePingThread.Start();

                        if ((FBMessageBroadCastEventthread != null) && FBMessageBroadCastEventthread.IsAlive)
                        {
                            FBMessageBroadCastEventthread.Abort();
                        }
                        FBMessageBroadCastEventthread = new Thread((ThreadStart)SendFeedbackBroadcastEvent);
                        FBMessageBroadCastEventthread.SetApartmentState(ApartmentState.STA);
                        FBMessageBroadCastEventthread.Start();

                        if ((RemoveHostReceiveEventthread != null) && RemoveHostReceiveEventthread.IsAlive)
                        {
                            RemoveHostReceiveEventthread.Abort();
                        }
                        RemoveHostReceiveEventthread = new Thread((ThreadStart)RemoveHostReceiveEvent);
                        RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        RemoveHostReceiveEventthread.Start();

                        // The personal-key-change listener runs only for super admins, using the
                        // role flag set during the user-type step.
                        if (App.IsSuperAdmin)
                        {
                            if ((ChangePersonalKeyEventThread != null) && ChangePersonalKeyEventThread.IsAlive)
                            {
                                ChangePersonalKeyEventThread.Abort();
                            }
                            ChangePersonalKeyEventThread = new Thread((ThreadStart)WaitForPersonalKeyChangeEvent);
                            ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                            ChangePersonalKeyEventThread.Start();
                        }

                        if ((EndSessionReceiveEventthread != null) && EndSessionReceiveEventthread.IsAlive)
                        {
                            EndSessionReceiveEventthread.Abort();
                        }
                        EndSessionReceiveEventthread = new Thread((ThreadStart)EndSessionReceiveEvent);
                        EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        EndSessionReceiveEventthread.Start();

                        if ((RenameReceiveEventthread != null) && RenameReceiveEventthread.IsAlive)
                        {
                            RenameReceiveEventthread.Abort();
                        }
                        RenameReceiveEventthread = new Thread((ThreadStart)RenameHostReceiveEvent);
                        RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                        RenameReceiveEventthread.Start();

                        if ((SendMessageToHostEventthread != null) && SendMessageToHostEventthread.IsAlive)
                        {
                            SendMessageToHostEventthread.Abort();
                        }
                        SendMessageToHostEventthread = new Thread((ThreadStart)SendMessageToHostEvent);
                        SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                        SendMessageToHostEventthread.Start();
                    }
                    // The SSO branch stores only the name, so m_viewerPassword keeps whatever
                    // value it had before.
                    if (!bSSOLogin)
                    {
                        m_viewerUsername = username.Text.Trim();
                        m_viewerPassword = password.Password.Trim();
                    }
                    else
                    {
                        m_viewerUsername = ssousername.Text.Trim();
                    }

                    // Display the Service Queue list
                    SelectedListName.Text = ObriTo.Properties.strings.Service_Queue;
                    // The service queue is built from CompleteHostList, which both host-list
                    // branches fill, and only then does ShowGrid(1) switch to it.
                    DisplayServiceQueueList(CompleteHostList, false);
                    ShowGrid(1);
                    ResetNewSearchText();
                    // An existing tray icon is only updated. Handlers are attached only when the
                    // icon is first created, so repeated logins do not attach them twice.
                    if (notifyIcon != null)
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                    else
                    {
                        notifyIcon = new NotifyIcon(this, 0);
                        notifyIcon.openEvent += new EventHandler(OpenCalvaBexFromTray);
                        notifyIcon.PreferenceRPCEvent += new EventHandler(PreferenceFromTray);
                        notifyIcon.SendErrorRPCEvent += new EventHandler(FeedbackFromTray);
                        notifyIcon.closeEvent += new EventHandler(CloseApplication);
                        notifyIcon.UpdateEvent += new EventHandler(CheckForUpdateFromTray);
                    }
                    // Banners appear only when the host-list step reported status changes and the
                    // Notify setting is "1". The counter rises before the check, so the third
                    // entry breaks out and at most two are queued. For example, with entries {A:
                    // online, B: offline, C: online}, the banners read "A is online" and "B is
                    // offline".
                    if (dStatus.Count > 0 && iniFile.Read("Notify", "General Settings") == "1")
                    {
                        ChangeListQueue.Clear();
                        int cnt = 0;
                        foreach (KeyValuePair<string, string> item in dStatus)
                        {
                            cnt += 1;
                            if (cnt > 2) break;
                            string state = item.Key + " is " + item.Value;
                            ChangeListQueue.Enqueue(state);
                        }
                        // Dispatcher.Invoke is synchronous, so each dequeue finishes on the UI
                        // thread before the loop checks Count again. The shared close timer is
                        // created once and re-armed to 7000 ms for each banner.
                        while (ChangeListQueue.Count > 0)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                string notification = ChangeListQueue.Dequeue();
                                NotificationGeneral = new NotificationBanner(notification, "", "");
                                NotificationGeneral.Show();
                                if (NotificationCloseTimer == null)
                                {
                                    NotificationCloseTimer = new DispatcherTimer();
                                }
                                NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                                NotificationCloseTimer.IsEnabled = true;
                                NotificationCloseTimer.Tick += new EventHandler(NotificationGeneralClose);
                            }));
                        }
                        Thread.Sleep(10);
                    }


                    try
                    {
                        // A name is added to the autocomplete list only if it is absent. The whole
                        // list is then saved with the stored session IDs as
                        // <Data><SessionIDs><sessionID/>...</SessionIDs><Usernames><Username/>...</Usernames></Data>.
                        if (!bSSOLogin)
                        {
                            if (!StoredUsernameCompleteList.Contains(username.Text.Trim()))
                                StoredUsernameCompleteList.Add(username.Text.Trim());
                        }
                        else
                        {
                            if (!StoredUsernameCompleteList.Contains(ssousername.Text.Trim()))
                                StoredUsernameCompleteList.Add(ssousername.Text.Trim());
                        }
                        var dataPath = App.dataPath;
                        XElement xelem = new XElement("Data", new XElement("SessionIDs", from emp in StoredSessionIDCompleteList select new XElement("sessionID", emp)));
                        xelem.Add(new XElement("Usernames", from emp in StoredUsernameCompleteList select new XElement("Username", emp)));
                        // The path is plain concatenation, so App.dataPath must already end with a
                        // directory separator. Any failure in this block is ignored and the login
                        // carries on.
                        xelem.Save(dataPath + @"StoredValues.xml");
                    }
                    catch (Exception ex)
                    { }

                    // Sub users cannot change the group selection; every other role gets the
                    // combobox enabled.
                    if (RPCApp.IsSubUser)
                        this.CCIDGroupCombobox.IsEnabled = false;
                    else
                        this.CCIDGroupCombobox.IsEnabled = true;
                    // On success the SSO login button is turned back on only in single sign-on
                    // mode; the error branches below do the same for their own cases.
                    if (bSSOLogin)
                        EnableSSOLoginButton();
                    RPCSuiteLog.WriteLogFile("RPCSuite : Login : Success");

                }
                else if (nStatus == -1)
                {
                    // -1 is a connection failure. The regular form always gets the text, and the
                    // SSO form also gets an internet hint when that mode is active.
                    LoginErrorText.Text = ObriTo.Properties.strings.Unable_Connect_RPCServer;
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.Make_Sure_Connected_Internet;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                    RPCSuiteLog.WriteLogFile("No Internet Connection");
                }
                else if (nStatus == -2)
                {
                    // -2 means the account needs an older client; both forms get a message when
                    // SSO is active.
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.Download_OldRPC;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                    LoginErrorText.Text = ObriTo.Properties.strings.Download_OldHD;
                    RPCSuiteLog.WriteLogFile("Please download an older version of HelpDesk for using this account.");
                }
                else if (nStatus == -4)
                {
                    // -4 writes one invalid-email text to both forms and makes both visible,
                    // whichever mode is active.
                    EnableSSOLoginButton();
                    SSOLoginErrorText.Text = LoginErrorText.Text = ObriTo.Properties.strings.Invaild_Email_Add;
                    LoginErrorText.Visibility = Visibility.Visible;
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    RPCSuiteLog.WriteLogFile("Invalid Email");
                }
                else if (nStatus == -5)
                {
                    // -5 clears the regular error text and only logs.
                    LoginErrorText.Text = "";
                    RPCSuiteLog.WriteLogFile("Old User Account");
                }
                else if (nStatus == -7)
                {
                    // -7, the two-factor window being closed, shows nothing and only logs.
                    RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication popup win closed.");
                }
                else if (nStatus == -8)
                {
                    RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication was disabled.");
                    // -8 sets the text but not its visibility, unlike -13, which shows the same
                    // text and also makes it visible.
                    LoginErrorText.Text = ObriTo.Properties.strings.TwoStep_verfiy_disabled;
                }
                else if (nStatus == -9)
                {
                    LoginErrorText.Text = ObriTo.Properties.strings.Preference_2step_verify;
                    LoginErrorText.Visibility = Visibility.Visible;
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.Preference_2step_verify;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                    RPCSuiteLog.WriteLogFile("2FA : Retun result : 2FA Status has been changed");
                }
                else if (nStatus == -10)
                {

                    LoginErrorText.Text = ObriTo.Properties.strings.Account_cancelled;
                    LoginErrorText.Visibility = Visibility.Visible;
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.Account_cancelled;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                    RPCSuiteLog.WriteLogFile("2FA : Suite Login : Account cancelled.");
                }
                else if (nStatus == -11)
                {
                    // -11 resets the login flag, clears the password, and empties and focuses the
                    // name box of the active form, so the user starts over.
                    ini.Write("Login", "false", "DesktopIconClick");
                    password.Password = "";
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.Single_Signon_expired;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        ssousername.Text = "";
                        ssousername.Focus();
                    }
                    else
                    {
                        LoginErrorText.Text = ObriTo.Properties.strings.Unable_Connect_RPCServer;
                        LoginErrorText.Visibility = Visibility.Visible;
                        username.Text = "";
                        username.Focus();
                    }
                    RPCSuiteLog.WriteLogFile("2FA : No Internet connection : WebExceptionStatus.Timeout.");
                }
                else if (nStatus == -12)
                {
                    EnableSSOLoginButton();
                    // -12 always writes to the SSO form, whatever the value of bSSOLogin.
                    SSOLoginErrorText.Text = ObriTo.Properties.strings.Account_Single_Signon_NotEnabled;
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    RPCSuiteLog.WriteLogFile("Your account is not Single Sign-On enabled. Sign in to non-SSO account or contact admin to enable Single Sign-On.");
                }
                else if (nStatus == -13)
                {
                    RPCSuiteLog.WriteLogFile("2FA : 2Factor authentication was disabled.");
                    LoginErrorText.Visibility = Visibility.Visible;
                    LoginErrorText.Text = ObriTo.Properties.strings.TwoStep_verfiy_disabled;
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.TwoStep_verfiy_disabled;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                }
                else if (nStatus == -14)
                {
                    // -14 shows the parent account's trial expiry message on the regular form, and
                    // also on the SSO form when that mode is active.
                    RPCSuiteLog.WriteLogFile("parent account free trail expired");
                    LoginErrorText.Visibility = Visibility.Visible;
                    LoginErrorText.Text = ObriTo.Properties.strings.ParentAcc_FreeTrial_expired;
                    if (bSSOLogin)
                    {
                        EnableSSOLoginButton();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.ParentAcc_FreeTrial_expired;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                }
                else if (nStatus == -15)
                {
                    // -15 reuses the generic error text that the outer catch also shows.
                    LoginErrorText.Text = ObriTo.Properties.strings.String_ErrorOccurredTry;
                }
                else
                {
                    // Any status without its own branch lands here.
                    LoginErrorText.Text = ObriTo.Properties.strings.Invalid_Email_Pass;
                    RPCSuiteLog.WriteLogFile("Invalid Email or password");
                }
            }
            catch (Exception E)
            {
                // The full exception, with its stack, goes to the log; the user sees only the
                // generic text.
                RPCSuiteLog.WriteLogFile("Exception @ ProcessLoginResult [" + E.ToString() + "]");
                LoginErrorText.Text = ObriTo.Properties.strings.String_ErrorOccurredTry;
            }
        }


        /// <summary>
        /// The update is posted with BeginInvoke, so this can be called from a worker thread and
        /// returns without waiting. The log line below can therefore be written before the text
        /// appears. sError is only logged and DisplayText is only shown. In regular mode only the
        /// text is set, while in SSO mode the label is also made visible.
        /// </summary>
        private void PrintErrorMessage(string sError, string DisplayText)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    if (!bSSOLogin)
                        LoginErrorText.Text = DisplayText;
                    else
                    {
                        SSOLoginErrorText.Text = DisplayText;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                    }
                }));
            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PrintErrorMessage [" + E.ToString() + "]");
            }
            RPCSuiteLog.WriteLogFile("2FA : RPCSuite : " + sError);
        }
    }
}
