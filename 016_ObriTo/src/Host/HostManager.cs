/*
 * Handles part of the main window's lifecycle: loading the window, shutting the process down,
 * re-checking credentials on auto-login, and two long-running worker loops that redraw the host
 * grid when another party signals a named system event. Shared state lives mostly in an INI store
 * (flags such as InSession, ServiceStarted, ServiceType and Login) and in App-level statics such
 * as LastReadHostList. The refresh loops use LastReadHostList to skip a redraw when the host-list
 * file text has not changed. Those loops read per-user files under a lock shared with other code
 * and hand grid work to the WPF dispatcher. CloseApplication resets the INI flags and aborts the
 * worker threads, and the loops' ThreadAbortException handlers are where those aborts end up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Web;
using System.Windows.Threading;
using System.Security.AccessControl;
using System.Windows.Interop;
using TimeZoneConverter;
using System.Management; 
using ObriTo.Common;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Asks the user to confirm exit, with one of three prompts chosen by INI state. An active
        /// session (InSession "1") takes priority, then a running service (ServiceStarted "1"), and
        /// otherwise a plain exit prompt is shown. Declining any prompt returns with nothing
        /// changed. Confirming runs the same teardown in every branch: reset the INI flags, hide
        /// the tray icon, abort live worker threads, close the host-list WebSocket, then close the
        /// window and end the process.
        /// </summary>
        private void CloseApplication(object sender, EventArgs args)
        {
            try
            {
                if (ini.Read("InSession", "General Settings") == "1")
                {
                    // Only a result equal to true goes on; any other dialog result leaves the
                    // application running untouched.
                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Wish_Exit_End, 3, "HelpDesk") == true)
                    {
                        // The flags are written before anything else is torn down. If a later step
                        // throws, the catch block re-reads ServiceStarted, now "0", and falls
                        // through to the plain exit prompt.
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped");

                        if (notifyIcon != null)
                            notifyIcon.HideNotifyIcon();

                        ini.Write("InSession", "0", "General Settings");
                        // Each worker thread is aborted only if it exists and is still running.
                        // Abort raises ThreadAbortException inside that thread, which the refresh
                        // loops below catch to leave their wait loops.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();

                        if (FBMessageBroadCastEventthread != null && FBMessageBroadCastEventthread.IsAlive)
                            FBMessageBroadCastEventthread.Abort();

                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                            EndSessionReceiveEventthread.Abort();

                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            AutoRefreshThread.Abort();

                        if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                            ViewerAutoRefreshThread.Abort();

                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();

                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                            SuitePingThread.Abort();

                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                            RenameReceiveEventthread.Abort();
                        
                        if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                            SendMessageToHostEventthread.Abort();
                        
                        // The socket is closed only while it reports a connection, and the field
                        // is then cleared so nothing later sees a stale connection object.
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                                webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                        }

                        // Closing the window alone would not end the process while foreground
                        // threads, such as the network monitor started in MainScreen_Loaded, are
                        // still running. Environment.Exit(0) ends the process regardless.
                        Close(); //close the current window or what u want to close.     
                        System.Environment.Exit(0);
                    }
                }
                else if (ini.Read("ServiceStarted", "General Settings") == "1")
                {
                    // Same teardown as the session branch, reached when no session is flagged but
                    // the service flag is set; only the prompt text and log message differ.
                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Wish_Exit_Disbale_RAccess, 3, "HelpDesk") == true)
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");
                        if (notifyIcon != null)
                            notifyIcon.HideNotifyIcon();

                        ini.Write("InSession", "0", "General Settings");
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();

                        if (FBMessageBroadCastEventthread != null && FBMessageBroadCastEventthread.IsAlive)
                            FBMessageBroadCastEventthread.Abort();

                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                            EndSessionReceiveEventthread.Abort();

                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            AutoRefreshThread.Abort();

                        if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                            ViewerAutoRefreshThread.Abort();

                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();

                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                            SuitePingThread.Abort();

                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                            RenameReceiveEventthread.Abort();
                        
                        if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                            SendMessageToHostEventthread.Abort();
                        
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                                webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                        }

                        Close(); //close the current window or what u want to close.     
                        System.Environment.Exit(0);
                    }
                }
                else if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.wish_exit, 3, "HelpDesk") == true)
                {
                    // Neither a session nor the service is flagged, yet the flags are still reset
                    // to "0" and the full teardown runs, so exit leaves the INI in the same
                    // stopped state as the other branches.
                    ini.Write("ServiceStarted", "0", "General Settings");
                    ini.Write("ServiceType", "0", "General Settings");
                    RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");
                    if (notifyIcon != null)
                        notifyIcon.HideNotifyIcon();

                    ini.Write("InSession", "0", "General Settings");
                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();

                    if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        EndSessionReceiveEventthread.Abort();

                    if (FBMessageBroadCastEventthread != null && FBMessageBroadCastEventthread.IsAlive)
                        FBMessageBroadCastEventthread.Abort();

                    if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                        AutoRefreshThread.Abort();

                    if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                        ViewerAutoRefreshThread.Abort();
                        
                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        SuiteWebsocketForRefreshThread.Abort();

                    if (SuitePingThread != null && SuitePingThread.IsAlive)
                        SuitePingThread.Abort();

                    if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        RenameReceiveEventthread.Abort();
                    
                    if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                        SendMessageToHostEventthread.Abort();
                    
                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected)
                            webSockForHostList.CloseConnection();
                        webSockForHostList = null;
                    }

                    Close(); //close the current window or what u want to close.     
                    System.Environment.Exit(0);
                }
            }
            catch (Exception )
            {
                // Fallback when anything in the try throws: the decision is repeated with a null
                // owner window. InSession is not checked here, so only ServiceStarted chooses
                // between the two prompts.
                if (ini.Read("ServiceStarted", "General Settings") == "1")
                {
                    if (CommonUtilityFunctions.ShowMsgBox(null, Properties.strings.Wish_Exit_Disbale_RAccess, 3, "HelpDesk") == true)
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped");
                        if (notifyIcon != null)
                            notifyIcon.HideNotifyIcon();

                        ini.Write("InSession", "0", "General Settings");
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();

                        if (FBMessageBroadCastEventthread != null && FBMessageBroadCastEventthread.IsAlive)
                            FBMessageBroadCastEventthread.Abort();

                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                            EndSessionReceiveEventthread.Abort();

                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            AutoRefreshThread.Abort();

                        if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                            ViewerAutoRefreshThread.Abort();

                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();

                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                            SuitePingThread.Abort();

                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                            RenameReceiveEventthread.Abort();
                                
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                                webSockForHostList.CloseConnection();
                            webSockForHostList = null;
                        }
                        Close(); //close the current window or what u want to close.     
                        System.Environment.Exit(0);
                    }
                }
                else if (CommonUtilityFunctions.ShowMsgBox(null, Properties.strings.wish_exit, 3, "HelpDesk") == true)
                {
                    ini.Write("ServiceStarted", "0", "General Settings");
                    ini.Write("ServiceType", "0", "General Settings");
                    RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped");
                    if (notifyIcon != null)
                        notifyIcon.HideNotifyIcon();

                    ini.Write("InSession", "0", "General Settings");
                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();

                    if (FBMessageBroadCastEventthread != null && FBMessageBroadCastEventthread.IsAlive)
                        FBMessageBroadCastEventthread.Abort();

                    if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        EndSessionReceiveEventthread.Abort();

                    if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                        AutoRefreshThread.Abort();

                    if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                        ViewerAutoRefreshThread.Abort();

                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        SuiteWebsocketForRefreshThread.Abort();

                    if (SuitePingThread != null && SuitePingThread.IsAlive)
                        SuitePingThread.Abort();

                    if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        RenameReceiveEventthread.Abort();

                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected)
                            webSockForHostList.CloseConnection();
                        webSockForHostList = null;
                    }


                    Close(); //close the current window or what u want to close.     
                    System.Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for two seconds, then aborts the two monitor threads. It
        /// checks only for null, not IsAlive, and does not end the process.
        /// </summary>
        private void FullCloseRPC()
        {
            Thread.Sleep(2000);
        
            if (m_accMonitorThread != null)
                m_accMonitorThread.Abort();
            
            if (m_credentialMonitorThread != null)
                m_credentialMonitorThread.Abort();

        }

        /// <summary>
        /// Copies the sender window's Top and Left onto this window, so it follows that window as
        /// it moves; a sender that is not a Window makes the cast throw InvalidCastException.
        /// </summary>
        private void MainScreen_LocationChanged(object sender, EventArgs e)
        {
            Window s = (Window)sender;
            this.Top = s.Top;
            this.Left = s.Left;

        }

        /// <summary>
        /// A tick stops both timerViewerClose and timerHostClose, not only the one that fired; each
        /// is null-checked separately, so either can be absent.
        /// </summary>
        private void Timer_TickViewerClose(object sender, EventArgs e)
        {
            if (timerViewerClose != null)
            {
                this.timerViewerClose.IsEnabled = false;
                this.timerViewerClose.Stop();
            }
        
            if (timerHostClose != null)
            {
                this.timerHostClose.IsEnabled = false;
                this.timerHostClose.Stop();
            }

        }

      

        /// <summary>
        /// Loaded handler: focuses the username box and starts the named-pipe server. It also
        /// normalizes INI settings, restores the remember-me state, signs in automatically when
        /// flagged, and starts the network monitor thread.
        /// </summary>
        private void MainScreen_Loaded(object sender, RoutedEventArgs e)
        {
            username.Focusable = true;
            Keyboard.Focus(username);
            // The Server is handed this window. PipeName is assigned before Start so the listener
            // opens on the combined name: the local pipe path prefix plus App.PipePartialName.
            serverHandler = new Server(this);
            serverHandler.PipeName = "\\\\.\\pipe\\RPCHD"+ App.PipePartialName;
            serverHandler.Start();

            // A missing, empty or "1" ToolBar value is forced to "0"; any other stored value is
            // left as it is.
            var ToolBar = ini.Read("ToolBar", "General Settings");
            if (string.IsNullOrEmpty(ToolBar) || ToolBar == "1")
                ini.Write("ToolBar", "0", "General Settings");

            // Records the position the window has at load time in leftprev and topprev.
            leftprev = this.Left;
            topprev = this.Top;

            // Binding to the window itself lets XAML bindings read this class's own properties,
            // whose changes it reports through INotifyPropertyChanged.
            this.DataContext = this;

            // RememberMe defaults to on: a missing or empty value behaves like "1". Any other
            // value unchecks both boxes and clears both App flags.
            string rememberMe = ini.Read("RememberMe", "General Settings");
            
            if (string.IsNullOrEmpty(rememberMe) || rememberMe == "1")
            {
                RememberMeCheckBox.IsChecked = true;
                SSORemember_CheckBox.IsChecked = true;
                
                App.m_bRememberAutoLogin = true;
                App.m_bRememberCheck = true;
            }
            else
            {
                RememberMeCheckBox.IsChecked = false;
                SSORemember_CheckBox.IsChecked = false;
        
                App.m_bRememberAutoLogin = false;
                App.m_bRememberCheck = false;
            }
            // Auto sign-in runs only when the DesktopIconClick section's Login value is exactly
            // "true"; the same check gates both refresh loops below.
            if (ini.Read("Login", "DesktopIconClick") == "true")
                AutoSignIn();
      
            // A new Thread is a foreground thread by default, which keeps the process alive until
            // it ends. The apartment state must be set before Start, the last point at which it
            // can change.
            Thread th = new Thread(new ThreadStart(NetworkMonitor));
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        /// <summary>
        /// Asks an external service for this machine's public address and returns its remoteIp
        /// field, also saving it under PublicIP. It returns an empty string on a failed call, a
        /// missing field, or any exception.
        /// </summary>
        public string GetPublicIP()
        {
            string publicIp = string.Empty;

            try
            {
                string result = string.Empty;
                // ExecuteGetURL reports success through its bool return and leaves the response
                // body in result, which is logged in both outcomes.
                if (ExecuteGetURL("https://ipservice.example/getRemoteIP", ref result))
                { 
                    RPCSuiteLog.WriteLogFile("Success: getRemoteIP returned with result - " + result);
                    var remoteData = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // A body that is not a JSON object does not survive the Dictionary cast below.
                    // A JSON array fails the cast, and a bare string becomes null and fails at
                    // TryGetValue; the catch turns either case into an empty result.
                    var dict_getRemoteIpResult = remoteData.DeserializeObject(result) as System.Collections.ICollection;
                    object tmp_result = new object();
                    if (((System.Collections.Generic.Dictionary<string, object>)dict_getRemoteIpResult).TryGetValue("remoteIp", out tmp_result))
                    {
                        publicIp = tmp_result.ToString();
                        // PublicIP is written only when the field is present, so a failed lookup
                        // keeps whatever value was stored before.
                        ini.Write("PublicIP", publicIp, "General Settings");
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Error: getRemoteIP failed with result - " + result);
                }
               
            }
            catch (Exception ex)
            {
                publicIp = "";
                RPCSuiteLog.WriteLogFile("Exception getting public IP: " + ex.Message);
            }
            return publicIp;
        }

        /// <summary>
        /// Auto-login credential check. If the stored access token is no longer valid, it logs in
        /// again with hostUserName and hostPassword and stores the returned plan type, token,
        /// broker server and host limit. It then asks whether the account's host limit is reached
        /// and, if so, shows an upgrade prompt and starts a refresh thread. Every failure is logged
        /// and ends the method without throwing.
        /// </summary>
        private void AutoLoginEnableAuthentication()
        {
            try
            {
                RPCSuiteLog.WriteLogFile("AutoLogin Enable Authentication");
                ServerCommunicator comm = new ServerCommunicator(this);

                // strUserName comes from the INI and is used for logging and as the key of the
                // stored proxy topic. The login request itself uses the hostUserName and
                // hostPassword fields.
                string strUserName = ini.Read("Username", "DesktopIconClick");
                string strPassword = string.Empty;
                string hostDesc = ini.Read("Host Description", "RegSettings");

                string error_msg = "";

                // Both credential fields must be non-empty; otherwise nothing is sent and none of
                // the later steps run.
                if (string.IsNullOrEmpty(hostUserName) || string.IsNullOrEmpty(hostPassword))
                {
                    RPCSuiteLog.WriteLogFile("AutoLoginEnableAuthentication failed due to username / password NULL");
                    return;
                }

                // A valid access token skips the whole login request and goes straight to the
                // host-limit check.
                if (!comm.CheckIfATValid(ref error_msg))
                {
                    string param1 = "";

                  
                    // Form body of three pairs in the order id (carrying MACID), username,
                    // password, joined by "&". Each name and value is passed through UrlEncode, so
                    // reserved characters in the password cannot break the pairs apart.
                    param1 = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(MACID) + "&" +                              //MACID
                            HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(hostUserName) + "&" +               //username
                            HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(hostPassword);                      //password
        
                    // Timeout (12 seconds), method, proxy handling and content headers are all set
                    // before GetRequestStream, after which HttpWebRequest no longer accepts header
                    // changes.
                    HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(comm.AuthenticateURLAll_post);
                    myRequest.Timeout = 12000;
                    myRequest.Method = "POST";
                    ServerCommunicator oServerCommunicator = new ServerCommunicator();
                    oServerCommunicator.CheckProxy(ref myRequest);
                    // ASCII is enough because UrlEncode has already escaped every non-ASCII
                    // character; ContentLength must match the number of bytes written.
                    byte[] postData = Encoding.ASCII.GetBytes(param1);
                    myRequest.ContentType = "application/x-www-form-urlencoded";
                    myRequest.ContentLength = postData.Length;
                    Stream stTimeStamp = myRequest.GetRequestStream();
                    stTimeStamp.Write(postData, 0, postData.Length);
                    stTimeStamp.Close();
                    // GetResponse throws WebException on an error status or a network failure,
                    // which lands in the outer catch. The else branch below only sees a response
                    // that did not throw but whose status is not 200.
                    HttpWebResponse webResponse = (HttpWebResponse)myRequest.GetResponse();
                    if (webResponse != null && webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string authResult = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();

                        var data = new System.Web.Script.Serialization.JavaScriptSerializer();

                        // The response is read as a JSON object keyed by field name. An error
                        // field equal to "0" means success; any other value, or no error field at
                        // all, goes to the failure branch.
                        var dict = data.DeserializeObject(authResult) as System.Collections.ICollection;
                        object tmp = new object();

                        string errorMsg = string.Empty;
                        string apiToken = string.Empty;


                        if(((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("error", out tmp))
                        {
                            errorMsg = tmp.ToString();
                        }

                        if (errorMsg == "0")
                        {
                            // Each optional field is read with TryGetValue, so a missing one
                            // leaves its previously stored INI value and App property unchanged.
                            if (((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("plan_type", out tmp))
                            {
                                App.UserPlantype = tmp.ToString();
                                ini.Write("PlanType", tmp.ToString(), "General Settings");
                            }
                            RPCSuiteLog.WriteLogFile("User plan type: [" + App.UserPlantype + " ] ");
                            // The access token is saved as ViewerAT in the AT section, where later
                            // validity checks can find it.
                            if (((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("access_token", out tmp))
                            {
                                apiToken = tmp.ToString();
                                ini.Write("ViewerAT", apiToken, "AT");
                            }

                            string proxyTopic = string.Empty;
                            if (((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("proxy_topic", out tmp))
                            {
                                proxyTopic = tmp.ToString();
                            }

                            string creation_date = string.Empty;
                            if (((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("creation_date", out tmp))
                            {
                                creation_date = tmp.ToString();
                            }

                            try
                            {
                                DateTime date;
                                // Only the part before the first space is parsed, so a
                                // date-and-time value is cut to its date. A date on or after the
                                // fixed cutoff sets App.NewNewAccount; a missing or unparsable
                                // date leaves the flag as it was.
                                if (DateTime.TryParseExact(creation_date.Split(' ')[0], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                                {
                                    DateTime baseDate = new DateTime(2016, 09, 07);

                                    if (DateTime.Compare(date, baseDate) >= 0)
                                    {
                                        App.NewNewAccount = true;
                                    }
                                    else
                                    {
                                        App.NewNewAccount = false;
                                    }
                                }
                            }
                            catch (Exception asx)
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't get the creation date: " + creation_date + " , e: " + asx.ToString());
                            }

                            if (((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("broker_server", out tmp))
                            {
                                string broker_server = tmp.ToString();

                                ini.Write("WB", broker_server, "Broker");
                            }

                            // When hosts_allowed is missing, tmp is null and ToString throws, so
                            // the catch keeps the previous limit. Otherwise the chained assignment
                            // sets Program.g_allowedHosts and App.nAllowedHostCount to the same
                            // parsed number.
                            try
                            {
                                ((System.Collections.Generic.Dictionary<string, object>)dict).TryGetValue("hosts_allowed", out tmp);
                                Program.g_allowedHosts = App.nAllowedHostCount = int.Parse(tmp.ToString());
                            }
                            catch (Exception axx)
                            {
                                RPCSuiteLog.WriteLogFile("Couldn't get allowed count: " + axx.ToString());
                            }

                            RPCSuiteLog.WriteLogFile("Maximum Host Allowed for " + strUserName + " is " + Program.g_allowedHosts.ToString());
                            // The proxy topic is stored in the AT section under a key named by the
                            // user name, only when the server returned a non-empty one.
                            if (!string.IsNullOrEmpty(proxyTopic))
                            {
                                ini.Write(strUserName, proxyTopic, "AT");
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("AUTHENTICATION FAILED. authResult : " + authResult);
                            error_msg = "AUTHENTICATION FAILED";
                            return;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("NO INTERNET");
                        error_msg = "NO INTERNET";
                        return;
                    }
                 
                }

                // Reached either after a successful login or directly when the token was still
                // valid; a return value of 1 means the host limit is reached. The prompt is queued
                // through Dispatcher.BeginInvoke so it runs on the window's thread whichever
                // thread calls this method.
                if (comm.HasMaxHostReached(error_msg, strUserName, hostDesc, ref strPassword) == 1)
                {
                    //show max host message
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new System.Windows.Forms.MethodInvoker(() =>
                    {
                        try
                        {
                            CommonUtilityFunctions.UpgradeForMaxHostReached(this);
                        }
                        catch (Exception )
                        {
                            // If showing the prompt with this window as owner throws, it is shown
                            // again with no owner.
                            CommonUtilityFunctions.UpgradeForMaxHostReached(null);
                        }
                        // Once the prompt returns, the window accepts mouse input again and any
                        // cursor override is cleared.
                        this.IsHitTestVisible = true;
                        Mouse.OverrideCursor = null;
                    }));
                    // StartRefreshOnMaxHostReached runs on its own STA thread, so this method
                    // returns without waiting for it.
                    Thread th = new Thread(new ThreadStart(StartRefreshOnMaxHostReached));
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                }
            }
            catch (Exception axx)
            {
              RPCSuiteLog.WriteLogFile("Exception at AutoLoginEnableAuthentication: " + axx.Message);
            }
        }

        /// <summary>
        /// Worker loop for incremental refreshes. It blocks on the named incremental-refresh event,
        /// and on each signal reads the user's .rpc_inc file; when the text differs from
        /// App.LastReadHostList, it updates the grid through the dispatcher. It ends on
        /// ThreadAbortException, after a "cancelled user" list, or when opening the event fails.
        /// </summary>
        private void ViewerAutoRefreshForIncremental()
        {
            try
            {
                // A manual-reset event stays signaled until reset, so the finally block below
                // resets it after every pass. Without that reset, WaitOne would return at once and
                // the loop would spin.
                EventWaitHandle waiter = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_INC_REFRESH);

                while (true)
                {
                    try
                    {
                        waiter.WaitOne();

                        // continue still runs the finally block, so a suppressed signal is
                        // consumed rather than left set.
                        if (IgnoreAutoRefresh)
                            continue;

                        int count = 0;
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            string latestHostList_RPC_NEW = string.Empty;

                            // Retry loop for reading the file. Success, or a missing or empty
                            // file, breaks out at once. An exception is retried once more and
                            // abandoned after the second failure, leaving latestHostList_RPC_NEW
                            // empty.
                            while (true)
                            {
                                try
                                {
                                    string strUserName = ini.Read("Username", "DesktopIconClick");
                                    var data = System.Text.Encoding.UTF8.GetBytes(strUserName);
                                    // The file name stem is the Base64 of the UTF-8 user name. For
                                    // example, "ab" becomes "YWI=", giving App.dataPath +
                                    // "YWI=.rpc_inc".
                                    string symmetricKey = System.Convert.ToBase64String(data);

                                    string file_path_rpc_inc = App.dataPath + symmetricKey + ".rpc_inc";

                                    if (File.Exists(file_path_rpc_inc))
                                    {
                                        string latest_host_list_rpc_new = string.Empty;
                                        // The shared lock keeps this read from overlapping other
                                        // code that takes the same lock around these files.
                                        lock (CommonUtilityFunctions._lockObject)
                                        {
                                            latest_host_list_rpc_new = File.ReadAllText(file_path_rpc_inc);
                                            RPCSuiteLog.WriteLogFile("latest incremental List: " + latest_host_list_rpc_new.Trim());
                                        }

                                        // An empty file is only logged and treated like a missing
                                        // one: the list text stays empty.
                                        if (string.IsNullOrEmpty(latest_host_list_rpc_new))
                                        {
                                            RPCSuiteLog.WriteLogFile("No incremental hostlist to read from (empty file)");
                                        }
                                        else
                                        {
                                            latestHostList_RPC_NEW = latest_host_list_rpc_new;
                                        }
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("File " + App.dataPath + symmetricKey + ".rpc_inc not found");
                                    }

                                    break;
                                }
                                catch (Exception axx)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + axx.Message);
                                    count++;
                                    if (count >= 2)
                                    {
                                        count = 0;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }

                            // Only a change in the trimmed text triggers a refresh. An empty read
                            // still counts as a change whenever the last stored list is not empty.
                            if (string.Compare(latestHostList_RPC_NEW.Trim(), App.LastReadHostList.Trim()) != 0)
                            {
                                RPCSuiteLog.WriteLogFile("Auto Refresh will be executed for Incremental");
                                try
                                {
                                    // A list containing "No Hosts" empties all three host
                                    // collections here, and Controller.Text is set through the
                                    // dispatcher because it belongs to the UI.
                                    if (latestHostList_RPC_NEW.Contains("No Hosts"))
                                    {
                                        OnlineList.Clear();
                                        InsessionList.Clear();
                                        OfflineList.Clear();
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                                          new System.Windows.Forms.MethodInvoker(() =>
                                          {
                                              Controller.Text = "7";
                                          }));
                                    }
                                }
                                catch (Exception axx)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ No Hosts in ViewerAutoRefreshForIncremental [" + axx.ToString() + "]");
                                }
                                // When bCompleteListCount is set, the incremental list is not
                                // applied and ShowGrid(1) runs on the UI thread instead.
                                if (!bCompleteListCount)
                                {
                                    // A "cancelled user" list hands off to HandleAccountCancelMsg
                                    // on a new thread and returns, which ends this loop for good;
                                    // the finally block still resets the event.
                                    if (latestHostList_RPC_NEW.Trim() == "cancelled user")
                                    {
                                        new Thread(new ThreadStart(HandleAccountCancelMsg)).Start();

                                        return;
                                    }
                                    // App.LastReadHostList is updated before the grid refresh,
                                    // except for "removed host", empty or "No Hosts" text. Those
                                    // values therefore compare as a change again on the next
                                    // signal.
                                    if (!(latestHostList_RPC_NEW.Trim() == "removed host") && !(string.IsNullOrEmpty(latestHostList_RPC_NEW)) && latestHostList_RPC_NEW.Trim() != "No Hosts")
                                        App.LastReadHostList = latestHostList_RPC_NEW.Trim();
                                    // Invoke blocks this worker until the UI thread finishes, so
                                    // the next wait starts only after the grid is updated.
                                    // New-account logins take the other refresh path with the
                                    // .rpc_inc suffix.
                                    this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            if (!APIURLS.IsNewAccountLogin)
                                                DoRefreshForIncremental();
                                            else
                                                DoRefreshForIncrementalForNewAccounts(".rpc_inc");
                                        }));
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("No connection IDs showing CCID");
                                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(() => { ShowGrid(1); }));
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException axx)
                    {
                        // An abort from CloseApplication lands here and leaves the wait loop; any
                        // other error is logged and the loop waits again.
                        RPCSuiteLog.WriteLogFile("Exception at VieweAutoRefreshForIncremental for AutoRefreshEvent for incremental: " + axx.ToString());
                        break;
                    }
                    catch (Exception axx)
                    {
                        RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent for incremental: " + axx.ToString());
                    }
                    finally
                    {
                        waiter.Reset();
                    }
                }
            }
            catch (Exception axx)
            {
                // Catches failures outside the per-signal handling, such as opening the named
                // event, logs them and ends the thread.
                RPCSuiteLog.WriteLogFile("Exception at VieweAutoRefresh- RPCHDIncRefreshSuiteEventCreation for incremental: " + axx.ToString());
                return;
            }
        }

        /// <summary>
        /// Worker loop for full refreshes. It waits on the named full-refresh event and, on each
        /// signal, reads the user's .rpc file, refreshing the host grid on the dispatcher when the
        /// text changed. Failures while setting up or using the event are retried after a
        /// one-second pause, up to five in total, and a ThreadAbortException ends the loop.
        /// </summary>
        private void ViewerAutoRefresh()
        {
            int count = 0;
            while (true)
            {
                // waiter is reset to null on every outer pass, so after a failure the event is
                // created or opened again.
                EventWaitHandle waiter = null;

                try
                {
                    while (true)
                    {
                        if (waiter == null)
                        {
                            // The access rule grants the World SID Synchronize and Modify, letting
                            // processes under other accounts wait on and set this event.
                            EventWaitHandleSecurity eventSecurityPolicy = new EventWaitHandleSecurity();
                            System.Security.Principal.SecurityIdentifier id = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                            eventSecurityPolicy.AddAccessRule(new EventWaitHandleAccessRule(id,
                            EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify,
                            AccessControlType.Allow));

                            // Create the EventWaitHandle object.
                            bool eventCreated;
                            try
                            {
                              // Auto-reset: one Set releases one wait and the event clears itself,
                              // so this loop needs no manual Reset, unlike the incremental loop.
                              waiter = new EventWaitHandle(false, EventResetMode.AutoReset,
                                PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH, out eventCreated, eventSecurityPolicy);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // Creating the event with an ACL throws
                                // UnauthorizedAccessException when the named event already exists
                                // and this process lacks full rights to it. Opening it with only
                                // Synchronize and Modify is still enough to wait on it.
                                waiter = EventWaitHandle.OpenExisting(PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH,
                                                                        EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify);
                            }
                        }

                        try
                        {
                            RPCSuiteLog.WriteLogFile("Waiting for Viewer Auto refresh");
                            waiter.WaitOne();

                            RPCSuiteLog.WriteLogFile("AutoRefreshEvent was signaled.");
                            // A skipped signal is simply dropped, since the auto-reset event has
                            // already cleared itself.
                            if (IgnoreAutoRefresh)
                                continue;

                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                string latestHostList = string.Empty;
                                try
                                {
                                    // Same file naming as the incremental loop, with the .rpc
                                    // suffix. A missing or empty file, or a read error, leaves
                                    // latestHostList empty.
                                    string strUserName = ini.Read("Username", "DesktopIconClick");
                                    var data = System.Text.Encoding.UTF8.GetBytes(strUserName);
                                    string symmetricKey = System.Convert.ToBase64String(data);

                                    //read latest .rpc file
                                    if (File.Exists(App.dataPath + symmetricKey + ".rpc"))
                                    {
                                        string latestHostList_RPC = string.Empty;
                                        lock (CommonUtilityFunctions._lockObject)
                                        {
                                            latestHostList_RPC = File.ReadAllText(App.dataPath + symmetricKey + ".rpc");
                                        }

                                        if (!string.IsNullOrEmpty(latestHostList_RPC))
                                        {
                                            latestHostList = latestHostList_RPC;
                                        }
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("File " + App.dataPath + symmetricKey + ".rpc not found");
                                    }
                                }
                                catch (Exception axx)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception reading new Host list: " + axx.Message);
                                }

                                //refresh view grid only if found new host info for old accounts                        
                                if (!APIURLS.IsNewAccountLogin)
                                {
                                    // Old accounts refresh only when the trimmed text differs from
                                    // App.LastReadHostList and preventDoubleRefresh is not set.
                                    // New accounts skip this comparison and call
                                    // DoRefreshForNewAccounts on this worker thread.
                                    if (string.Compare(latestHostList.Trim(), App.LastReadHostList.Trim()) != 0 && !preventDoubleRefresh)
                                    {
                                        RPCSuiteLog.WriteLogFile("Auto Refresh will be executed");

                                        try
                                        {
                                            // For "No Hosts" the lists are emptied here. The
                                            // dispatcher callback leaves Controller.Text alone
                                            // when it is already "4" or "5", and re-enables
                                            // CreateConnectionIDLabel, plus TechniciansButton for
                                            // non-sub-users.
                                            if (latestHostList.Contains("No Hosts"))
                                            {
                                                OnlineList.Clear();
                                                InsessionList.Clear();
                                                OfflineList.Clear();
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                                                   new System.Windows.Forms.MethodInvoker(() =>
                                                   {
                                                       if (Controller.Text != "5" && Controller.Text != "4")
                                                       {
                                                           Controller.Text = "7";
                                                       }
                                                       CreateConnectionIDLabel.IsEnabled = true;
                                                       if (!RPCApp.IsSubUser)
                                                           TechniciansButton.IsEnabled = true;
                                                   }));
                                            }
                                        }
                                        catch (Exception axx)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ No Hosts in ViewerAutoRefresh[" + axx.ToString() + "]");
                                        }

                                        if (!bCompleteListCount)
                                        {
                                            // BeginInvoke queues the refresh without waiting, so
                                            // this worker goes back to waiting while the UI thread
                                            // runs it.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                                                new System.Windows.Forms.MethodInvoker(() =>
                                                {
                                                    // The return below leaves only this dispatcher
                                                    // callback and the wait loop keeps running, whereas
                                                    // the incremental loop ends its thread on the same
                                                    // text.
                                                    if (latestHostList.Trim() == "cancelled user")
                                                    {
                                                           //handle account cancellation
                                                           new Thread(new ThreadStart(HandleAccountCancelMsg)).Start();

                                                        return;
                                                    }

                                                    // IgnoreAutoRefresh is checked again on the UI
                                                    // thread because it can change between the signal
                                                    // and the moment this queued callback runs.
                                                    if (!IgnoreAutoRefresh)
                                                    {
                                                        this.Cursor = System.Windows.Input.Cursors.Wait;
                                                        DoAutoRefresh();
                                                        // LastReadHostList is updated after DoAutoRefresh.
                                                        // "No Hosts" is stored as an empty host_details JSON
                                                        // document, while "removed host" and empty text are
                                                        // not stored and so register as a change next time.
                                                        if (!(latestHostList.Trim() == "removed host") && (!(string.IsNullOrEmpty(latestHostList))))
                                                        {
                                                            if (latestHostList.Trim() != "No Hosts")
                                                                App.LastReadHostList = latestHostList.Trim();
                                                            else
                                                                App.LastReadHostList = "{\"type\":\"host_details\",\"host_details\":[]}";
                                                        }
                                                  }
                                                    // The cursor is reset to the arrow even when
                                                    // IgnoreAutoRefresh skipped the refresh.
                                                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                }));
                                        }
                                    }
                                }
                                else //for new accounts
                                {
                                    DoRefreshForNewAccounts(".rpc");
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort during a wait or refresh ends the method directly, without
                            // reaching the retry logic below.
                            return;
                        }
                        catch (Exception axx)
                        {
                            RPCSuiteLog.WriteLogFile("Error at waitone() for AutoRefreshEvent: " + axx.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception axx)
                {
                    // Failures reaching this catch are retried after one second. count is not
                    // reset anywhere in this method, so the fifth such failure over the thread's
                    // life stops the loop.
                    Thread.Sleep(1000);
                    count++;

                    RPCSuiteLog.WriteLogFile("Exception while viewerAutorefresh event (" + count.ToString() + ") at ViewerAutoRefresh: " + axx.Message);
                    if (count < 5)
                    {
                        continue;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("exiting Refresh event");
                        break;
                    }
                }
            }
        }
    }
}
