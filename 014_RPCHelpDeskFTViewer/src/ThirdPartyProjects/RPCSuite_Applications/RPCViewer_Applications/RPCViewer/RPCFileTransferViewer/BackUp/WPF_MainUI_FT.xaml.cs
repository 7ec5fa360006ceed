/*
 * Starts the viewer's file-transfer connection and keeps the window's controls in step with it.
 * StartConnection resets the per-attempt flags and picks a LAN, websocket, general or print flow
 * from App.connType, then runs ProtocolExchange. WebsockBroker sends the connect request, a
 * compact JSON MESSAGE_TO built by GetViewerPayLoad, either over a pipe to the suite or over a new
 * broker websocket held in newWebSockBroker. It then reads broker replies for a best proxy or a
 * host-logged-out error, and a logoff watcher thread can close the application. Several values
 * must be set before the payload or URL is built: unicodesupport comes from
 * GetMACIDForUnicodeSupport and OwnerTopicID from GetOwnerTopicID. Public Update* helpers let
 * worker threads change controls through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using GongSolutions.Wpf.DragDrop;
using System.Collections;
using System.Diagnostics;
using System.Management;
using Ninja.WebSockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using FTMessageTO = AlmeVio.FTMessageTO;
using FTMessageToDetails = AlmeVio.FTMessageToDetails;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region StartConnection

        /// <summary>
        /// Toggles the Comments panel open and closed. The up and down status images swap so that
        /// only one shows at a time, and the one-pixel top border is drawn only while the panel is
        /// open, which gives it a separator line.
        /// </summary>
        void StatusImagedown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Comments.Visibility == Visibility.Visible)
            {
                StatusImagedown.Visibility = Visibility.Visible;
                StatusImageUp.Visibility = Visibility.Hidden;
                Comments.Visibility = Visibility.Hidden;
                CommentsThickness.BorderThickness = new Thickness(0, 0, 0, 0);
            }
            else
            {
                CommentsThickness.BorderThickness = new Thickness(0, 1, 0, 0);
                Comments.Visibility = Visibility.Visible;
                StatusImageUp.Visibility = Visibility.Visible;
                StatusImagedown.Visibility = Visibility.Hidden;
            }
        }

        public void FTP_Close()
        {
            // Dispatcher.Invoke is synchronous, so a worker thread that calls this waits until the
            // progress bar is hidden on the UI thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                FTProgress.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// Lets a non-UI thread refresh the remote pane. The refresh always uses
        /// RPCConstants.RightSourcePath and passes the wait, connection and UDP arguments through
        /// unchanged, and the caller blocks until the refresh has run on the UI thread.
        /// </summary>
        public void UpdateRemoteList(bool wait = false, int con = 0, bool bUDPtransfer = false)
        {

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                RefreshRemoteFolderListing(RPCConstants.RightSourcePath, wait, con, bUDPtransfer);
            }));
        }
        /// <summary>
        /// Clears any cursor override, such as a busy cursor set while a connection or transfer was
        /// running, back to the normal arrow.
        /// </summary>
        public void UpdateArrow()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }));
        }
        /// <summary>
        /// Re-enables the viewer-to-host transfer button, which UpdateUIAfterConnection disables,
        /// and lets RemoteFolderUp take clicks again.
        /// </summary>
        public void UpdateButtonVisibilityv()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                viewerToHost.IsEnabled = true;
                RemoteFolderUp.IsHitTestVisible = true;
            }));
        }
        /// <summary>
        /// Counterpart of UpdateButtonVisibilityv for the host-to-viewer direction; both restore
        /// hit testing on RemoteFolderUp.
        /// </summary>
        public void UpdateButtonVisibility()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
            {
                hostToViewer.IsEnabled = true;
                RemoteFolderUp.IsHitTestVisible = true;
            }));
        }

        /// <summary>
        /// Gets the connect request to the host and reports whether the connection can go ahead. It
        /// returns true at once if one of three one-shot flags is set, or if the pipe write to the
        /// suite succeeds. Otherwise, with at least 8 launch arguments, it opens a broker
        /// websocket, sends the payload and resolves a best proxy. The result is false when nothing
        /// was sent, when the send fails, or when an exception is logged.
        /// </summary>
        private bool WebsockBroker(string vproxy, bool reconnection)
        {
            bool bGetBestProxy = false;
            RPCFTLog.WriteLogFile("WebsockBroker");
            try
            {
                // The flag is cleared before returning, so only the next call after a LAN failure
                // skips the broker. StartConnection sets it after every LAN attempt.
                if (IsLanConnectionFailedSwitchtoTCP)//Only for Lan
                {
                    RPCFTLog.WriteLogFile("Lan to TCP Switch");
                    IsLanConnectionFailedSwitchtoTCP = false;
                    return true;
                }

                // One-shot as well: clearing the flag means a later call goes through the full
                // send path.
                if (App.IsMessageToViaSuite)// Message sent by suite already
                {
                    App.IsMessageToViaSuite = false;
                    RPCFTLog.WriteLogFile("Msg To sent by Suite");
                    return true;
                }

                // The flag is cleared before the write is tried, so a failed pipe write is not
                // retried by the pipe on the next call. In this call, execution falls through to
                // the broker path below.
                if (App.IsMessageToViaSuitePipe)//via pipes from Suite to ViewerFT
                {
                    App.IsMessageToViaSuitePipe = false;
                    App.proxy = vproxy;
                    string vpayload = GetViewerPayLoad(vproxy);
                    RPCFTLog.WriteLogFile("viewerPayload To Suite Pipe prepared");
                    if (ClientPipeWithSuite != null)
                    {
                        // The pipe message is four '|'-separated fields: the code, the host
                        // machine id, the host description and the JSON payload, for example
                        // "12|H|Desk|{...}".
                        string msgToPipe = "12" + '|'//12 => ViewerFT Payload For Connecting Viewer
                                    + App.hostMacID + '|'
                                    + App.hostdesc + '|'
                                    + vpayload;

                        if (ClientPipeWithSuite.WriteMessage(msgToPipe))
                        {
                            RPCFTLog.WriteLogFile("ClientPipeWithSuite WriteMessage success");
                            return true;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("ClientPipeWithSuite WriteMessage failed");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("ClientPipeWithSuite is null");
                    }
                }

                // This block is also reached after a failed or skipped pipe write. With fewer than
                // 8 arguments nothing is sent, and the method returns false.
                if (App.NoOfArguements >= 8)//launched by Suite , Sent MessageTo via pipe then call brokerwebsock connection
                {
                    string brokerUrl = GetWebsockBrokerUrl();
                    // Only the part of the URL before "&token=" is logged, which keeps the token
                    // out of the log file.
                    RPCFTLog.WriteLogFile("Websockbroker URL [" + brokerUrl.Split(new[] { "&token=" }, StringSplitOptions.None)[0] + "]");

                    #region Proxy Settings
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    string ProxyIP = "";
                    string ProxyPort = "";
                    string UserName = "";
                    string Password = "";
                    string proxyURL = "";
                    string proxyType = iniFile.Read("proxytype", "Proxy Settings");
                    if (proxyType == "1" || proxyType == "2")
                    {
                        ProxyIP = iniFile.Read("proxyip", "Proxy Settings");
                        ProxyPort = iniFile.Read("proxyport", "Proxy Settings");
                        UserName = iniFile.Read("username", "Proxy Settings");
                        Password = iniFile.Read("password", "Proxy Settings");

                        if (!string.IsNullOrEmpty(ProxyIP))
                        {
                            proxyURL = "http://" + ProxyIP + ":" + ProxyPort;
                        }
                    }
                    #endregion

                    // Any earlier broker client is closed if connected and then dropped, so
                    // newWebSockBroker always refers to the client created below.
                    if (newWebSockBroker != null)
                    {
                        if (newWebSockBroker.isConnected)
                        {
                            newWebSockBroker.CloseConnection();
                        }
                        newWebSockBroker = null;
                    }

                    newWebSockBroker = new WebSocketClient.RPCWebSocketClient(brokerUrl, proxyURL, UserName, Password, true, 0);

                    {
                        // The receive loops in HostlogoffState and
                        // GentrateBestProxyUsingWebSocketCall run only while this flag is true, so
                        // it is set right after the client is constructed.
                        newWebSockBroker.isConnected = true;

                        // The first broker reply is only checked for being non-empty and is not
                        // parsed. An empty reply skips the send and the proxy step, leaving the
                        // result false.
                        string brokerOutput = newWebSockBroker.ReceiveDataForBroker();
                        if (!string.IsNullOrEmpty(brokerOutput))
                        {
                            // The LAN-fallback flag is checked again after the blocking receive.
                            // If it is now set, the method returns true without sending the
                            // payload.
                            if(IsLanConnectionFailedSwitchtoTCP)
                            {
                                return true;
                            }
                            string vpayload = GetViewerPayLoad(vproxy);

                            RPCFTLog.WriteLogFile("viewerPayload prepared");

                            // If the send fails, the method returns false before any logoff
                            // watcher is started.
                            if (newWebSockBroker.SendData(vpayload) == false)
                                return false;


                            // Any logoff watcher left from an earlier call is aborted so that only
                            // one thread reads broker replies after this point. Exceptions from
                            // Abort are ignored.
                            try
                            {
                                if (tlogoff != null)
                                {
                                    if (tlogoff.IsAlive)
                                        tlogoff.Abort();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // A proxy passed in by the caller is used as-is and saved under
                            // "Connected Best Proxy". When none is passed, the broker is read
                            // until it names a best proxy for this host or reports the host as
                            // logged out.
                            if (!string.IsNullOrEmpty(vproxy))
                            {
                                App.proxy = vproxy;
                                RPCFTLog.WriteLogFile("Connected proxy : [" + vproxy + "]");
                                iniFile.Write("Connected Best Proxy", vproxy, "General Settings");
                                bGetBestProxy = true;
                            }
                            else
                            {
                                bGetBestProxy = GentrateBestProxyUsingWebSocketCall();
                            }
                            // The watcher is started after the proxy step and keeps reading broker
                            // replies on its own STA thread after this method returns.
                            tlogoff = new Thread(LogoffFlow);
                            tlogoff.SetApartmentState(System.Threading.ApartmentState.STA);
                            tlogoff.Start();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Unable to connect to new broker: " + e.ToString());
            }
            return bGetBestProxy;
        }

        //For mac it should only return mac host's status
        //If mac machine is offline don't send msgto --return false to break the connect in viewer
        private bool HostStatusCheckForMAC(string outString)
        {
            // Returns false when the host list fails to parse, when it has no host_details, or
            // when no entry for App.hostMacID has host_status "1" or "2". For example, a single
            // matching entry with status "0" gives false, and one with status "2" gives true. A
            // list with no matching entry also gives false, because the status list is empty.
            HostsJsonData hostjsonObject = GetHostJsonObject(outString);
            if (hostjsonObject != null)
            {
                List<RemoteHostModel> host_details = hostjsonObject.host_details;
                if (host_details != null)
                {
                    // machine_id is compared to App.hostMacID exactly. If several entries match,
                    // any one of them with an accepted status is enough.
                    IEnumerable<RemoteHostModel> machineHost = host_details.Where(x => x.machine_id == App.hostMacID);
                    List<string> machine_host_status = machineHost?.Select(y => y.host_status).ToList();
                    if (machine_host_status != null)
                    {
                        if (!machine_host_status.Contains("1") && !machine_host_status.Contains("2"))
                        {
                            RPCFTLog.WriteLogFile("MAC Host is Offline So don't send MsgTo");
                            return false;
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("host_status_list is null for MAC Host");
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostjsonFullList is null for MAC Host");
                    return false;
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("HostjsonObject is null for MAC Host");
                return false;
            }
            return true;
        }
        private string GetWebsockBrokerUrl()
        {
            string brokerUrl = string.Empty;
            string urlparam_username = string.Empty;
            string urlparam_Gateway = string.Empty;
            string urlparam_helpdesk = string.Empty;
            string urlparam_Action = "&action=connect";
            string urlparam_Machineid = "&machine_id=" + App.MACID + "_FT";       
            string urlparam_Token = "&token=" + App.token;

            if (App.strProductname == "Helpdesk")
                urlparam_helpdesk = "&helpdesk=yes";

            // App.username is used when the proxy topic equals the host description, when the
            // owner topic equals the proxy topic, or when there is no owner topic. Otherwise the
            // owner topic read by GetOwnerTopicID is used as the username.
            if (string.Compare(App.proxyTopic, App.hostdesc) == 0 || String.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
            {
                urlparam_username = "username=" + App.username;
            }
            else
            {
                urlparam_username = "username=" + OwnerTopicID;
            }

            if (App.ViewerModule == ModuleType.CommandLine)
            {
                // The suffix is added after "_FT", so machine id "M" becomes "M_FTCL" in
                // command-line mode.
                urlparam_Machineid += "CL";// As per ViewerRT for commandline
            }

            brokerUrl = string.Format("wss://" + App.WebSocketBroker + "/proxy/remotehosts?" + urlparam_username + urlparam_Gateway + urlparam_Action + urlparam_Machineid + urlparam_helpdesk + urlparam_Token);
            return brokerUrl;
        }
        private string GetViewerPayLoad(string vproxy)
        {
            // Wraps the connect details in a MESSAGE_TO envelope addressed to the host machine id
            // and proxy topic. The envelope is serialized without indentation into a single-line
            // JSON string.
            string vplayload = string.Empty;
            RPCFTLog.WriteLogFile("RPC : Best vproxy [" + vproxy + "], Host Name : " + App.hostdesc);
            FTMessageTO messageTo=new FTMessageTO();
            messageTo.message_type = "MESSAGE_TO";
            messageTo.to_machine_id = App.hostMacID;
            messageTo.to_username = App.proxyTopic;

            FTMessageToDetails message_details = GetViewerPayLoadMessageDetails(vproxy);
            messageTo.message_details = message_details;

            vplayload = JsonConvert.SerializeObject(messageTo, Newtonsoft.Json.Formatting.None);
            return vplayload;
        }

        /// <summary>
        /// Fills the connect details. Which optional fields are set depends on the host's version
        /// checks and OS type. reconnect and conntype come from the suite-reconnect flag and the
        /// viewer module.
        /// </summary>
        private FTMessageToDetails GetViewerPayLoadMessageDetails(string vproxy)
        {
            string username = string.Empty;
            string pcIP = string.Empty;
            string mailId = string.Empty;
            string firsttname = string.Empty;
            string localip = string.Empty;
            string reconnectionvalue = string.Empty;
            string eHostDescription = string.Empty;
            // conntype defaults to "2". A suite reconnect changes it to "3", and command-line mode
            // then overrides either value with "10". For example, a suite reconnect from the
            // command line sends conntype "10".
            string conntype = "2";

            FTMessageToDetails messageTo = new FTMessageToDetails();

            IniFile iniFile = new IniFile("RPCSettings.ini");
            username = GetUserPlanTye();
            pcIP = iniFile.Read("IP", "General Settings");
            mailId = App.ViewerEmailAddress;
            firsttname = iniFile.Read("FirstName", "General Settings");
            localip = GetLocalIPAddress();

            if (App.SuiteReconnect)
            {
                reconnectionvalue = "1";
            }
            else
            {
                reconnectionvalue = "0";
            }

            // In command-line mode, a connect triggered by a click is always sent as a fresh
            // connection (reconnect "0"), even during a suite reconnect.
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                if (bConnectClick == true)
                {
                    reconnectionvalue = "0";
                }
            }

            if (App.SuiteReconnect)
            {
                conntype = "3";
            }

            if (App.ViewerModule == ModuleType.CommandLine)
            {
                conntype = "10";
            }
            // Hosts with special characters in their description receive App.encodinghostdesc
            // instead of the raw text.
            if (App.IsSpecialCharacter(App.hostdesc))
            {
                RPCFTLog.WriteLogFile("Host desc having special char");
                eHostDescription = App.encodinghostdesc;
            }
            else
            {
                eHostDescription = App.hostdesc;
            }

            messageTo.type = "connect";
            messageTo.hostdesc = eHostDescription;
            messageTo.conntype = conntype;
            messageTo.vproxy = vproxy;
            messageTo.hostOsname = App.hostOSUser;
            messageTo.hostOspass = App.hostOSPass;
            messageTo.reconnect = reconnectionvalue;

            // There are three tiers. When the unicode check returns zero or more, or the host OS
            // type is "6" or "4", the message carries allow_deny, both IPs, the email, the unicode
            // level and viewer_u_desc. When only the allow/deny check passes, it carries
            // allow_deny and possibly the address fields. Otherwise it carries the address fields
            // alone.
            if (VersionCheckForUnicodeSupport() >= 0 || App.hostOsType == "6" || App.hostOsType == "4")
            {
                messageTo.allow_deny = allow_deny;
                messageTo.localip = localip;
                messageTo.ip = pcIP;
                messageTo.emailid = mailId;
                messageTo.unicode = unicodesupport;
                messageTo.viewer_u_desc = App.viewermacid;
            }
            else  if (VersionCheckForAllowDeny() >= 0)
            {
                messageTo.allow_deny = allow_deny;
                // In the allow/deny tier, the IPs and email are added when the host is neither a
                // MAC nor OS type "2", or when the session-id check returns zero or more.
                if((!App.ISHostMAC && !(App.hostOsType == "2")) || VersionCheckForSessionId()>=0)
				{
					messageTo.localip = localip;
					messageTo.ip = pcIP;
					messageTo.emailid = mailId;
				}
            }
            else
            {
                messageTo.localip = localip;
                messageTo.ip = pcIP;
                messageTo.emailid = mailId;
            }

            // GetUserPlanTye lowercases the plan, so any capitalisation of "Enterprise" in the ini
            // file adds the first name.
            if (username == "enterprise")
            {
                messageTo.firstname = firsttname;
            }

            //As we are using old broker as force in reconnect
            //Required to use old as first connection is old and in transition to new
            if (bFirstConnection == true && bFirstProxyConnection == false)
            {
                // This sets the global App.bUseOldWebsocket and never clears it, so the choice
                // lasts for later payloads in this process.
                App.bUseOldWebsocket = true;
            }
            // use_old_websocket is sent only to hosts of OS type "1", as "1" or "0".
            if (App.hostOsType == "1")
            {
                messageTo.use_old_websocket = App.bUseOldWebsocket ? "1" : "0";
            }
            return messageTo;
        }

        /// <summary>
        /// Reads the numbered key HostBestProxy&lt;n&gt; from the section named after the host
        /// machine id, and falls back to the plain HostBestProxy key when that is empty. Text from
        /// the last colon onward is then cut off, so "proxy:443" becomes "proxy". A colon in first
        /// position is left alone, because the cut needs an index above zero.
        /// </summary>
        private string GetBestProxyToConnect(int bestproxynumber)
        {
            IniFile iniFile = new IniFile("RPCSettings.ini");
            string bestproxy = iniFile.Read("HostBestProxy" + bestproxynumber.ToString(), App.hostMacID);
            if (string.IsNullOrEmpty(bestproxy))
                bestproxy = iniFile.Read("HostBestProxy", App.hostMacID);

            int lastIndexOfColon = bestproxy.LastIndexOf(":");
            if (lastIndexOfColon > 0)
                bestproxy = bestproxy.Substring(0, lastIndexOfColon);

            return bestproxy;
        }

        /// <summary>
        /// Runs on the tlogoff thread. It asks the broker about logoff only when no logoff is known
        /// yet, the broker is connected and the log-out version check returns zero or more. A
        /// logoff flagged earlier by GentrateBestProxyUsingWebSocketCall also leads to shutdown.
        /// </summary>
        private void LogoffFlow()
        {
            try
            {
                string brokerResponce = null;
                if (!IsHostLogOffState && newWebSockBroker.isConnected)
                {
                    if(VersionCheckForlogOut()>=0)
                        IsHostLogOffState = HostlogoffState(brokerResponce);
                }

                if (IsHostLogOffState)
                {
                    RPCFTLog.WriteLogFile("Host is Logged out state so showing Popup");
                    if (App.ViewerModule == ModuleType.StandAlone)
                    {
                        // Only standalone mode writes the transfer-log line and shows the dialog.
                        // Command-line mode goes straight to shutdown.
                        UpdateMultipleTransferLogsUI("Ensure that a user is logged in on the remote computer to initiate file transfer");
                    }
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        Window msgOwner = this;
                        if (App.ViewerModule == ModuleType.StandAlone)
                        {
                            CommonUtilityFunctions.ShowMsgBox(msgOwner, global::ObbeZa.Properties.strings.Message_Ensurethatauserisloggedinontheremotecomputertoinitiatefiletransfer, (int)MessageType.MessageConfirmation, String.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                        }
                    }));
                    // Both Invoke calls are synchronous, so shutdown and the process kill run only
                    // after the message-box delegate has returned.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        App.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }));
                }
            }
            catch (Exception e)
            {
                if (tlogoff != null)
                {
                    if (tlogoff.IsAlive)
                        tlogoff.Abort();
                }
                RPCFTLog.WriteLogFile("Log off " + e.ToString());
            }
        }
        /// <summary>
        /// Waits for one broker reply and reports true only for an "Error" message from the host's
        /// machine id whose desc is exactly "Host is logged out state". The loop breaks after its
        /// first pass whatever arrives, so one receive is made. An empty or unparsable reply gives
        /// false.
        /// </summary>
        bool HostlogoffState(string brokerResponce)
        {
            RPCFTLog.WriteLogFile("Broker Reaponce for log out state");
            bool result = false;
            try
            {
                while (newWebSockBroker.isConnected)
                {
                    brokerResponce = newWebSockBroker.ReceiveDataForBroker();

                    FTBrokerResponse hostmessage = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(brokerResponce))
                        {
                            hostmessage = JsonConvert.DeserializeObject<FTBrokerResponse>(brokerResponce);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if (hostmessage != null && hostmessage.type == "Error")
                        {
                            RPCFTLog.WriteLogFile("brokerResponce : " + brokerResponce);
                            if (hostmessage.from_machine_id == App.hostMacID && hostmessage.desc == "Host is logged out state")
                            {
                                RPCFTLog.WriteLogFile("Remote computer on logoff state");
                                result = true;
                            }
                        }
                        break;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reads broker replies while the client is marked connected, until one of two things
        /// happens. A "bestproxy" reply for App.hostdesc sets App.proxy and returns true, or a
        /// host-logged-out error sets IsHostLogOffState and returns false. Errors from a single
        /// reply are logged and the loop carries on, while an exception from the receive itself
        /// ends the loop with false.
        /// </summary>
        bool GentrateBestProxyUsingWebSocketCall()
        {
            RPCFTLog.WriteLogFile("GentrateBestProxyUsingWebSocketCall");
            bool bGetBestProxy = false;
            try
            {
                while (newWebSockBroker.isConnected)
                {
                    string brokerResponce = newWebSockBroker.ReceiveDataForBroker();
                    if (!string.IsNullOrEmpty(brokerResponce))
                    {
                        try
                        {
                            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                            // JavaScriptSerializer returns a JSON object as a string-keyed
                            // dictionary, so enumerating it yields key/value pairs. A JSON array
                            // or other non-object makes the cast below throw, which the inner
                            // catch logs.
                            ICollection outJsonObjectlist = js.DeserializeObject(brokerResponce) as ICollection;
                            string type = string.Empty;
                            foreach (KeyValuePair<string, object> prop in outJsonObjectlist)
                            {
                                // Keys are matched case-insensitively, and the type value is
                                // lowercased for the switch.
                                if (prop.Key.ToLower() == "type")
                                {
                                    type = prop.Value.ToString();
                                    break;
                                }

                            }
                            if (!string.IsNullOrEmpty(type))
                            {
                                switch (type.ToLower())
                                {
                                    // host_details and connect replies are accepted but ignored,
                                    // so the loop waits for the next reply.
                                    case "host_details":
                                        break;
                                    case "connect":
                                        break;
                                    case "error":
                                        // The reply is parsed a second time into FTBrokerResponse
                                        // to read from_machine_id and desc. Setting
                                        // IsHostLogOffState here makes LogoffFlow, started
                                        // afterwards, close the application.
                                        FTBrokerResponse hostmessage = JsonConvert.DeserializeObject<FTBrokerResponse>(brokerResponce);
                                        if (hostmessage.from_machine_id == App.hostMacID && hostmessage.desc == "Host is logged out state")
                                        {
                                            RPCFTLog.WriteLogFile("Remote computer on logoff state");
                                            IsHostLogOffState = true;
                                            return bGetBestProxy;
                                        }
                                        break;
                                    case "bestproxy":
                                        {
                                            string strHostDesc = string.Empty;
                                            string BestProxy = string.Empty;
                                            foreach (KeyValuePair<string, object> prop in outJsonObjectlist)
                                            {
                                                if (prop.Key.ToLower() == "hostdesc")
                                                {
                                                    strHostDesc = prop.Value.ToString();
                                                }
                                                else if (prop.Key.ToLower() == "bestproxy")
                                                {
                                                    BestProxy = prop.Value.ToString();

                                                    IniFile iniFile = new IniFile("RPCSettings.ini");
                                                    // Every bestproxy value is saved as soon as its key
                                                    // is read, before hostdesc is compared with this
                                                    // host.
                                                    iniFile.Write("Connected Best Proxy", BestProxy, "General Settings");
                                                }
                                            }
                                            RPCFTLog.WriteLogFile("HD: " + strHostDesc + " BP: " + BestProxy);
                                            // Both fields must be present, and hostdesc must equal
                                            // App.hostdesc exactly. The proxy is trimmed before
                                            // being stored in App.proxy.
                                            if (!string.IsNullOrEmpty(strHostDesc) && !string.IsNullOrEmpty(BestProxy))
                                            {
                                                if (strHostDesc == App.hostdesc)
                                                {
                                                    RPCFTLog.WriteLogFile("Assigned BP: " + BestProxy);
                                                    App.proxy = BestProxy.Trim();
                                                    bGetBestProxy = true;
                                                    return bGetBestProxy;
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        RPCFTLog.WriteLogFile("Unknown type " + type + " received from broker");
                                        break;
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Empty/Non-Standard output from viewer broker call");
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("writing HostList from viewer broker call: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + e.Message);
            }
            return bGetBestProxy;
        }
        /// <summary>
        /// Reads plan_desc from the ini section named by the viewer's email address. It returns the
        /// plan in lowercase, or an empty string when the value is null.
        /// </summary>
        private string GetUserPlanTye()
        {
            IniFile iniFile = new IniFile("RPCSettings.ini");
            string UserKey = App.ViewerEmailAddress;
            string username = iniFile.Read("plan_desc", UserKey);
            return username != null ? username.ToLower() : string.Empty;
        }
        /// <summary>
        /// With a non-blank previous id, the method returns a network adapter address equal to it
        /// if any adapter has one. Failing that, it returns the first PCI adapter's address from
        /// WMI, and then the first address from the .NET interface list. With a blank previous id,
        /// it returns the first PCI adapter's address, or else the first non-empty interface
        /// address.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        {
            string mac = string.Empty;
            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string returnNoMatchMacAddr = string.Empty;
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject mobj in searcher.Get())
                    {
                        if (mobj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            mac = mobj["MACAddress"].ToString();
                            // WMI gives the address with colon separators. Removing them puts it
                            // in the same separator-free form as PhysicalAddress.ToString(), so
                            // the two sources can be compared with PrevMACID.
                            mac = mac.Replace(":", string.Empty);
                            if (PrevMACID == mac)
                            {
                                returnNoMatchMacAddr = mac;
                                break;
                            }
                            else if (string.IsNullOrEmpty(returnNoMatchMacAddr.Trim()))
                            {
                                returnNoMatchMacAddr = mac;
                            }
                            // mac is cleared after each non-matching adapter, so it stays
                            // non-empty only after an exact match. An empty mac is what makes the
                            // interface scan below run.
                            mac = string.Empty; //not yet found correct mac
                        }
                    }
                }
                catch(Exception)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                // The interface scan only records a first candidate if WMI found none. An exact
                // match found here still replaces the WMI candidate.
                if (string.IsNullOrEmpty(mac.Trim()))
                {
                    foreach (NetworkInterface nif in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (mac == string.Empty)
                        {
                            IPInterfaceProperties interfaceProps = nif.GetIPProperties();
                            mac = nif.GetPhysicalAddress().ToString();
                            if (PrevMACID == mac)
                            {
                                returnNoMatchMacAddr = mac;
                                break;
                            }
                            else if (string.IsNullOrEmpty(returnNoMatchMacAddr.Trim()))
                            {
                                returnNoMatchMacAddr = mac;
                            }
                            mac = string.Empty;
                        }
                    }
                }

                // If neither source matched exactly, the first candidate is returned. If there was
                // no candidate at all, mac is left empty.
                if (!string.IsNullOrEmpty(returnNoMatchMacAddr.Trim()))
                {
                    mac = returnNoMatchMacAddr;
                }
            }
            else
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject mobj in searcher.Get())
                    {
                        if (mobj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            mac = mobj["MACAddress"].ToString();
                            mac = mac.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch(Exception)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                // Every interface is visited, but mac is assigned only while it is still empty. An
                // adapter with no physical address gives an empty string, so the next one is
                // tried, and the first non-empty address is kept.
                if (string.IsNullOrEmpty(mac.Trim()))
                {
                    foreach (NetworkInterface nif in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (mac == string.Empty)
                        {
                            IPInterfaceProperties interfaceProps = nif.GetIPProperties();
                            mac = nif.GetPhysicalAddress().ToString();
                        }
                    }
                }
            }
            return mac;
        }     
        //*********************************************** Helper Methods *************************************
        HostsJsonData GetHostJsonObject(string newHostList)
        {
            // Returns null for empty input or JSON that fails to deserialize.
            // HostStatusCheckForMAC treats null as an offline host.
            if (!string.IsNullOrEmpty(newHostList))
            {
                try
                {
                    HostsJsonData jsonresult = JsonConvert.DeserializeObject<HostsJsonData>(newHostList);
                    return jsonresult;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private void InitializeSocket()
        {
            bool bCancel;
            try
            {
                // Nothing happens with fewer than 4 launch arguments, or in any other viewer
                // module.
                if (App.NoOfArguements >= 4)
                {
                    if (App.ViewerModule == ModuleType.StandAlone)
                    {
                        RPCFTLog.WriteLogFile("StartConnection InitializeSocket" );
                        // StartConnection is async void and returns to this method at its first
                        // await. UpdateUIAfterConnection can therefore run while the connection is
                        // still being set up.
                        StartConnection();
                        UpdateUIAfterConnection();
                    }
                    else if (App.ViewerModule == ModuleType.CommandLine)
                    {
                        RPCFTLog.WriteLogFile("StartConnection InitializeSocket" );
                        bCancel = false;
                        // The credentials prompt runs synchronously on the UI thread, so bCancel
                        // holds the user's choice when Invoke returns. Cancelling ends the process
                        // before any connection is started.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            EnterAdminCreds(App.hostdesc, "", ref bCancel);
                            if (bCancel)
                            {
                                RPCFTLog.WriteLogFile("User cancelled");
                                App.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }
                        }));
                        StartConnection();
                    }
                }
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ InitializeSocket : " + error.ToString());
            }
        }
        /// <summary>
        /// Unlocks the panes, listings and refresh controls, but disables both transfer buttons
        /// until UpdateButtonVisibility or UpdateButtonVisibilityv re-enables them.
        /// </summary>
        private void UpdateUIAfterConnection()
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    RemoteRefresh.Visibility = Visibility.Visible;
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;
                    viewerToHost.IsEnabled = false;
                    hostToViewer.IsEnabled = false;
                }));
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ UpdateUIAfterConnection : " + error.ToString());
            }
        }

        /// <summary>
        /// Resets the per-attempt flags and closes earlier connections. On a first connection it
        /// also sets up the unicode level, the connecting UI, the owner topic and the local IP. It
        /// then runs the flow for App.connType and, unless the websocket flow failed, calls
        /// ProtocolExchange. The print flow returns early without the final cursor reset, and
        /// exceptions are only logged.
        /// </summary>
        public async void StartConnection(bool isReconnection = false)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartConnection isReconnection: " + isReconnection.ToString()+", connType : "+App.connType);

                IsLanConnectionFailedSwitchtoTCP = false;
                bSessionSwitchedToUDP = false;
                bRecievedUDPResposnseFromHost = false;
                IsLanConnSuccess = false;
                LANFailed = false;
                if (!isReconnection)
                {
                    GetMACIDForUnicodeSupport();
                    UpdateConnectingUI(isReconnection);
                }
                // This runs on both first and reconnect attempts, so a running suite-reconnection
                // thread and an open LAN socket are always closed before a new attempt.
                ClosePreviousConnections();
                if (!isReconnection)
                {
                    GetOwnerTopicID();
                    App.ViewerLocalIP = GetLocalIPAddress();
                    if (string.IsNullOrEmpty(App.ViewerLocalIP))
                    {
                        RPCFTLog.WriteLogFile("Viewer Local IP is empty");
                        IniFile iniFile = new IniFile("RPCSettings.ini");
                        // If no local IP can be found, the IP saved in the ini file is used
                        // instead.
                        App.ViewerLocalIP = iniFile.Read("IP", "General Settings");
                    }
                }
                int retryCount = 0;
                bool bLanOrSmartFTConn;
                do 
                {
                    if (App.connType == (int)ConnectType.Lan)
                    {
                        viewerFTBestProxy = App.proxy;
                        // The LAN and websocket setups run on a pool thread and are awaited, so
                        // the UI thread stays free. The general flow below runs synchronously.
                        await Task.Run(() => { InitializeViewerFTLanConnection(); });
                        // Set after every LAN attempt, so the next WebsockBroker call returns true
                        // at once and skips the broker.
                        IsLanConnectionFailedSwitchtoTCP = true;
                        allow_deny = "0";
                    }
                    else if (App.connType == (int)ConnectType.Ws)
                    {
                        RPCFTLog.WriteLogFile("InitializeClientSocketForWebSocket StartConnection");
                        IsViewerFTReconnection = isReconnection;
                        bFirstProxyConnection = false;
                        await Task.Run(() => { InitializeClientSocketForWebSocket(false); });
                    }
                    else if (App.connType == (int)ConnectType.generalConnType || App.connType == (int)ConnectType.SmartFT_4_2_Afterhost || App.connType == (int)ConnectType.SmartFT_Isec_Afterhost)
                    {
                        RPCFTLog.WriteLogFile("InitializeGeneralFlow StartConnection");
                        InitializeGeneralFlow(false);
                    }
                    else if (App.connType == (int)ConnectType.rpcPrint)
                    {
                        RemotePrintUIUpdateBeforeConnection();
                        InitializeRPCPrintFlow();
                        return;
                    }
                    RPCFTLog.WriteLogFile("StartConnection ConnType : " + App.connType);

                    // The loop repeats only for LAN and SmartFT_4_2 connections, for as long as
                    // SwitchToTCPForLanFailCase returns true. retryCount is passed by reference,
                    // so its count carries across passes.
                    bLanOrSmartFTConn = App.connType == (int)ConnectType.Lan || App.connType == (int)ConnectType.SmartFT_4_2_Afterhost;
                } while (bLanOrSmartFTConn && SwitchToTCPForLanFailCase(ref retryCount));

                if (bLanOrSmartFTConn)
                {
                    if (App.ViewerModule == ModuleType.StandAlone || App.ViewerModule == ModuleType.CommandLine)
                    {
                        if (App.connType == (int)ConnectType.SmartFT_4_2_Afterhost)//for smart ft in state it should go for suite connection.
                        {
                            CheckPreviousEndSessionAndCurrentStartTime();
                        }
                    }
                    RPCFTLog.WriteLogFile("LAN Connection Established : " + IsLanConnSuccess);
                    Connectionestablished = true;
                    if (App.ViewerModule == ModuleType.StandAlone)
                    {
                        UpdateMultipleTransferLogsUI("Connected");
                        UpdateConnectionStatus("");
                    }
                    // ProtocolExchange is started only when the LAN connection succeeded and its
                    // socket exists. Otherwise the cursor is just reset.
                    if (IsLanConnSuccess)
                    {
                        if (LANMainSocket != null)
                        {
                            RPCFTLog.WriteLogFile("FT-Initiator : LAN Initial connection");
                            ProtocolExchange(false, isReconnection);
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }));
                    }
                }
                // For websocket-style connections, ProtocolExchange runs unless WSFailed is set.
                // On a reconnect, IsFirstConnectionShiftToSuiteFT is consumed once, and that
                // single call passes true as the first argument.
                if (App.connType == (int)ConnectType.Ws || App.connType == (int)ConnectType.SmartFT_Isec_Afterhost || App.connType == (int)ConnectType.BridgeRc)
                {
                    if (!WSFailed)
                    {
                        if (!isReconnection)
                        {
                            RPCFTLog.WriteLogFile("FT-Initiator : TCP Initial connection 1");
                            ProtocolExchange(false, isReconnection);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("IsFirstConnectionShiftToSuiteFT : " + IsFirstConnectionShiftToSuiteFT);
                            if (IsFirstConnectionShiftToSuiteFT)
                            {
                                IsFirstConnectionShiftToSuiteFT = false;
                                RPCFTLog.WriteLogFile("FT-Initiator : TCP Initial connection 2");
                                ProtocolExchange(true, false);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("FT-Initiator : TCP Initial connection 3");
                                ProtocolExchange(false, isReconnection);
                            }
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("StartConnection WSFailed isReconnection : " + isReconnection);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }));
                        // The cursor is reset before this early return, so the shared reset at the
                        // end is not needed on this path.
                        return;
                    }
                }
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }));
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ StartConnection : " + error.ToString());
            }
        }
        /// <summary>
        /// Looks for a web launch flag in HelpDeskLauncher, then in RPCAppLauncher if it is empty.
        /// An exact "TRUE" takes TokenOwner from that section and writes "FALSE" back, so a web
        /// launch is used only once. Otherwise the owner topic is read from the "AT" section under
        /// the viewer's email. Exceptions are logged and leave OwnerTopicID unchanged.
        /// </summary>
        private void GetOwnerTopicID()
        {
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string Section = "HelpDeskLauncher";
                string value = iniFile.Read("LaunchedFromWeb", Section);
                if (string.IsNullOrEmpty(value))
                {
                    Section = "RPCAppLauncher";
                    value = iniFile.Read("LaunchedFromWeb", Section);
                }
                if (value.Equals("TRUE"))
                {
                    OwnerTopicID = iniFile.Read("TokenOwner", Section);
                    iniFile.Write("LaunchedFromWeb", "FALSE", Section);
                }
                else
                {
                    string UserKey = App.ViewerEmailAddress;
                    OwnerTopicID = iniFile.Read(UserKey, "AT");
                }
                RPCFTLog.WriteLogFile("OwnerTopicID : " + OwnerTopicID);
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ GetOwnerTopicID : " + error.ToString());
            }
        }

        /// <summary>
        /// Stops the suite-reconnection thread if it is still alive, then closes the LAN main
        /// socket, so that a new attempt does not compete with the old one.
        /// </summary>
        private void ClosePreviousConnections()
        {
            try
            {
                if (SuiteReconnectionThread != null)
                {
                    if (SuiteReconnectionThread.IsAlive)
                        SuiteReconnectionThread.Abort();
                }
                CloseLanMainSocketIfRunning();
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ ClosePreviousConnections : " + error.ToString());
            }
        }
        /// <summary>
        /// Shows the connecting grid that matches the module, CmdConnectingGrid or ConnectingGrid.
        /// The print flow gets neither, and other modules get nothing.
        /// </summary>
        private void UpdateConnectingUI(bool isReconnection)
        {
            try
            {
                if (App.connType != (int)ConnectType.rpcPrint)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        if (App.ViewerModule == ModuleType.CommandLine)
                        {
                            CmdConnectingGrid.Visibility = Visibility.Visible;
                        }
                        else if (App.ViewerModule == ModuleType.StandAlone)
                        {
                            ConnectingGrid.Visibility = Visibility.Visible;
                        }
                    }));
                }
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ UpdateConnectingUI : " + error.ToString());
            }
        }
        /// <summary>
        /// Sets App.connFromMacIdOrHostdesc and unicodesupport, which
        /// GetViewerPayLoadMessageDetails later sends as the unicode field. When the many-to-one
        /// check passes, viewer "V" and host "H" give "V_H" with level "2". When only the unicode
        /// check passes, the level is "1" and the key is the host description for attended hosts,
        /// otherwise the host machine id. Older hosts keep the host description, and unicodesupport
        /// is left unchanged.
        /// </summary>
        private void GetMACIDForUnicodeSupport()
        {
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string isattended = iniFile.Read("Attended", App.hostMacID);
                
                if (VersionCheckForManyToOne() >= 0)
                {
                    App.connFromMacIdOrHostdesc = App.viewermacid + "_" +App.hostMacID;
                    unicodesupport = "2";
                }
                else if (VersionCheckForUnicodeSupport() >= 0)
                {
                    if (isattended == "1")
                    {
                        App.connFromMacIdOrHostdesc = App.hostdesc;// host will be saved in hostdesc basement.
                        unicodesupport = "1";
                    }
                    else
                    {
                        App.connFromMacIdOrHostdesc = App.hostMacID;
                        unicodesupport = "1";
                    }
                }
                else
                {
                    App.connFromMacIdOrHostdesc = App.hostdesc;
                }
            }
            catch (Exception error)
            {
                RPCFTLog.WriteLogFile("E @ GetMACIDForUnicodeSupport : " + error.ToString());
            }
        }

        #endregion
       
    }
}
