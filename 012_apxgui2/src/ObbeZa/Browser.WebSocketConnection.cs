/*
 * Opens the two proxied WebSocket channels of a file-transfer session, the LAN listening sockets,
 * and the handling of a dropped connection. initializeClientSocketForWebSocket builds a primary
 * URL and a second URL, reads optional HTTP proxy settings from RPCSettings.ini, and polls until
 * the socket connects or WSFailed is set. On success it hands the socket to the
 * SocketCommunication singleton and may start session-time reporting.
 * StartParallel_SecTCPConnection then opens the second channel from the stored second URL and
 * starts a keep-alive thread. webSock_onDisconnected closes both channels, reports the break and
 * may start suite reconnection, while UpdateSessionEndTime posts the session end to a web API and
 * keeps unsent end data in the ini file.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Windows.Threading;
using WebSocketClient;
using WebSocketClient_Con2;
using Process = System.Diagnostics.Process;

namespace ObbeZa
{
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Connects the primary WebSocket and blocks the calling thread until it is connected or
        /// WSFailed becomes true. On success IsWSConnSuccess and Connectionestablished are true and
        /// App.connType is set. The method also stores strUrl2 as a side effect, which
        /// StartParallel_SecTCPConnection uses later.
        /// </summary>
        public void initializeClientSocketForWebSocket(bool Suitelaunch = false)
        {
            // Both flags are cleared first because the wait loop below and later callers read them
            // as the result of this attempt. A value left over from an earlier attempt would end
            // the wait at once or report a stale success.
            IsWSConnSuccess = false;
            WSFailed = false;
            // Only a non-suite call clears App.suiteLaunch. A suite call leaves the flag as it
            // already is.
            if (!Suitelaunch)
            {
                App.suiteLaunch = false;
            }
            String WssURL = String.Empty;
            if (App.TestingLogEnable == true)
            {
                RPCFTLog.WriteLogFile("proxy: " + App.proxy);
                RPCFTLog.WriteLogFile("pt: " + App.proxyTopic);
            }
            // With no proxy host no URL can be built. connType still gets the same value the
            // success path would set, 4 for a suite launch and 2 otherwise. WSFailed is set and
            // IsWSConnSuccess stays false, so callers see a failed attempt and no socket is
            // created.
            if (App.proxy == String.Empty)
            {
                if (Suitelaunch)
                {
                    App.connType = 4;
                }
                else
                {
                    App.connType = 2;
                }
                WSFailed = true;
                return;
            }
            if (Suitelaunch)
            {
                if (App.TestingLogEnable == true)
                {
                    RPCFTLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
                }
                // The product-name check only decides whether helpdesk=yes is added to each URL.
                // The inner three-way choice is the same in all four blocks.
                if (App.strProductname == "Helpdesk")
                {
                    // String.Compare returns 0 only for equal strings, and it treats two nulls as
                    // equal. This first case applies when the proxy topic equals App.hostdesc, and
                    // no token_owner parameter is sent.
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        // Only the machine id is passed through Uri.EscapeDataString before the
                        // suffix is added. For example, an id of "pc 1" becomes
                        // machine_id=pc%201_ft. The other values are inserted as they are.
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&helpdesk=yes&token={2}",
                         App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[1 Wss URL]");

                        // The second URL is the same as the first except that the machine id ends
                        // in _ft2 instead of _ft. It is kept in the strUrl2 field for the second
                        // connection.
                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&helpdesk=yes&token={2}",
                         App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID))
                    {
                        // This case applies when the owner topic matches the proxy topic or is
                        // null or empty. The URL is the same as in the first case, so no
                        // token_owner is sent.
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&helpdesk=yes&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[2 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&helpdesk=yes&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else
                    {
                        // When the owner topic differs from the proxy topic, it is passed as
                        // token_owner, and the format indexes move up by one to make room for it.
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft&auth=true&helpdesk=yes&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[3 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft2&auth=true&helpdesk=yes&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                }
                else
                {
                    // Same three cases as the block above, but without the helpdesk=yes parameter.
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&token={2}",
                     App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[1 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&token={2}",
                     App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[2 Wss URL_2]");
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID))
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&token={2}",
                            App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[2 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&token={2}",
                            App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[2 Wss URL_2]");
                    }
                    else
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[3 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft2&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[3 Wss URL_2]");
                    }
                }
            }
            else
            {
                // Outside a suite launch the same URLs are built. Only the numbers in the log
                // labels differ (4 to 6 instead of 1 to 3), which tells the two paths apart in the
                // log.
                if (App.TestingLogEnable == true)
                {
                    RPCFTLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
                }
                if (App.strProductname == "Helpdesk")
                {
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&helpdesk=yes&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[4 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&helpdesk=yes&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[4 Wss URL_2]");
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID))
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&helpdesk=yes&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[5 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&helpdesk=yes&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[5 Wss URL_2]");
                    }
                    else
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft&auth=true&helpdesk=yes&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[6 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft2&auth=true&helpdesk=yes&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[6 Wss URL2]");
                    }
                }
                else
                {
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[4 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[4 Wss URL_2]");
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || String.IsNullOrEmpty(OwnerTopicID))
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft&auth=true&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[5 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_ft2&auth=true&token={2}",
                        App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[5 Wss URL_2]");
                    }
                    else
                    {
                        WssURL = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[6 Wss URL]");

                        strUrl2 = String.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_ft2&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                        RPCFTLog.WriteLogFile("[6 Wss URL_2]");
                    }
                }
            }


            if (App.TestingLogEnable == true)
            {
                // The token is masked only in the logged copy. For example, "...&token=abc" is
                // logged as "...&token=****". The empty check is needed because String.Replace
                // throws when the value to replace is empty.
                String logUrl = String.IsNullOrEmpty(App.token) ? WssURL : WssURL.Replace(App.token, "****");
                RPCFTLog.WriteLogFile("wss url :[" + logUrl + "]");
            }

            // Proxy settings are read again on every call, so a change to RPCSettings.ini takes
            // effect at the next connection attempt.
            IniFile iniSettings = new IniFile("RPCSettings.ini");
            string proxyTypeFlag = iniSettings.Read("proxytype", "Proxy Settings");
            string proxyAddress = String.Empty;
            string proxyPort = String.Empty;
            string proxyUsername = String.Empty;
            string ppassword = String.Empty;
            string httpProxy = String.Empty;
            // Only proxy types "1" and "2" load proxy details. Any other value leaves httpProxy
            // empty and passes an empty user name and password.
            if (proxyTypeFlag == "1" || proxyTypeFlag == "2")
            {
                proxyAddress = iniSettings.Read("proxyip", "Proxy Settings");
                proxyPort = iniSettings.Read("proxyport", "Proxy Settings");
                proxyUsername = iniSettings.Read("username", "Proxy Settings");
                ppassword = iniSettings.Read("password", "Proxy Settings");
                if (!String.IsNullOrEmpty(proxyAddress))
                {
                    httpProxy = @"http://" + proxyAddress + ":" + proxyPort;
                }
            }

            // A connected client is reused as it is. A null or disconnected one is replaced by a
            // new client built with the fresh URL and proxy settings.
            if (webSock == null)
            {
                webSock = new RPCWebSocketClient(WssURL, httpProxy, proxyUsername, ppassword, false);
                RPCFTLog.WriteLogFile("new websocket.");
            }
            else if (!webSock.isConnected)
            {
                webSock = new RPCWebSocketClient(WssURL, httpProxy, proxyUsername, ppassword, false);
                RPCFTLog.WriteLogFile("websocket reconnection.");
            }
            else
            {
                RPCFTLog.WriteLogFile("old websocket connection.");
            }
            // One-shot timer: it fires once after 20000 ms, and the period of -1 means it never
            // repeats. It is kept in the timerws field, so it stays reachable while the loop below
            // polls.
            timerws = new System.Threading.Timer(TimeOutForWS, null, 20000, -1);
            // Polls every 150 ms. The loop ends only when the client reports isConnected or when
            // WSFailed is set by other code, such as the timer callback.
            while (!webSock.isConnected)
            {
                if (WSFailed)
                {
                    break;
                }
                Thread.Sleep(150);
            }
            // A connection reached through the loop counts as success only if WSFailed was not set
            // in the meantime.
            if (WSFailed == false)
            {
                IsWSConnSuccess = true;
                // Dispatcher.Invoke runs the lambda on the window's UI thread and waits for it.
                // This enables and fully shows the transfer grid no matter which thread called
                // this method.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker((()
                 =>
                {
                    FTGrid.IsEnabled = true;
                    FTGrid.Opacity = 1;
                })));
                RPCFTLog.WriteLogFile("Websocket connection established.");
                // Later sends through SocketCommunication go over this socket.
                SocketCommunication.GetInstance.SetSocketObject(webSock);
                // Same mapping as the early return above: 4 for a suite launch and 2 otherwise.
                if (Suitelaunch)
                {
                    App.connType = 4;
                }
                else
                {
                    App.connType = 2;
                }

                //For WAN
                if (SecondConnForLan != null && SecondConnForLan.IsAlive)
                {
                    // A receive thread still running from an earlier connection is aborted before
                    // a new one starts, so the old receiver does not keep running alongside the
                    // new one.
                    SecondConnForLan.Abort();
                }
                // ReceiveForSecondConn runs on its own thread so this method can return while
                // receiving goes on.
                SecondConnForLan = new System.Threading.Thread(new ThreadStart(ReceiveForSecondConn));
                if (SecondConnForLan != null)
                {
                    SecondConnForLan.Start();
                    RPCFTLog.WriteLogFile("Launched Second Connection Thread");
                }
                RPCFTLog.WriteLogFile("SuiteReconnect: false");
                // The reconnect flag is cleared before the session-time check below, which
                // requires it to be false.
                App.SuiteReconnect = false;
                Connectionestablished = true;
                UpdateConnectionStatus("");
                // The disconnect handler is attached only after a successful connect. The handler
                // removes itself when it runs, so each successful connect adds it once.
                webSock.onDisconnected += new EventHandler(webSock_onDisconnected);
                RPCFTLog.WriteLogFile("Before UpdateSessionStartTime");
                // Session times are reported only for a suite launch, when
                // VersionCheckForSessionId is not negative, and when the product name is not the
                // special one.
                if (App.suiteLaunch && App.SuiteReconnect == false && VersionCheckForSessionId() >= 0)
                {
                    if (App.strProductname != "Helpdesk")
                    {
                        // A stored end time and session id together mean an earlier end-time
                        // upload failed. UpdateSessionEndTime saves them that way.
                        string prevEndTime = iniSettings.Read("PreviousEndTime", "General Settings");
                        string prevSessionId = iniSettings.Read("PreviousSessionId", "General Settings");
                        if (!string.IsNullOrEmpty(prevEndTime) && !string.IsNullOrEmpty(prevSessionId))
                        {
                            // The pending end time is sent synchronously before the new start
                            // time, so the previous session is closed on the server before a new
                            // one begins.
                            UpdateSessionEndTime(true);
                        }
                        // The start time is sent on a separate thread, so the connection path does
                        // not wait for the web request.
                        Thread t1 = new Thread(UpdateSessionStartTime);
                        t1.Start();
                    }
                }
                RPCFTLog.WriteLogFile("After UpdateSessionStartTime");
            }
            else
            {
                // On failure the reconnect flag is also cleared, and Connectionestablished is
                // false for callers.
                RPCFTLog.WriteLogFile("SuiteReconnect: false - WS Failed");
                App.SuiteReconnect = false;
                Connectionestablished = false;
            }
        }


        /// <summary>
        /// Connects the second WebSocket with strUrl2 as last built by
        /// initializeClientSocketForWebSocket, using the same proxy settings and wait rules as the
        /// primary connection. Any exception is logged and thrown again to the caller.
        /// </summary>
        public void StartParallel_SecTCPConnection()
        {
            try
            {
                IniFile iniSettings = new IniFile("RPCSettings.ini");
                string proxyTypeFlag = iniSettings.Read("proxytype", "Proxy Settings");
                string proxyAddress = string.Empty;
                string ppassword = string.Empty;
                string proxyUsername = string.Empty;
                string httpProxy = string.Empty;
                if (proxyTypeFlag == "1" || proxyTypeFlag == "2")
                {
                    proxyAddress = iniSettings.Read("proxyip", "Proxy Settings");
                    string proxyPort = iniSettings.Read("proxyport", "Proxy Settings");
                    proxyUsername = iniSettings.Read("username", "Proxy Settings");
                    ppassword = iniSettings.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(proxyAddress))
                    {
                        httpProxy = @"http://" + proxyAddress + ":" + proxyPort;
                    }
                }

                // Reuse follows the primary connection's rule: keep a connected client, and
                // replace a null or disconnected one.
                if (webSock2 == null)
                {
                    webSock2 = new RPCWebSocketClient_Con2(strUrl2, httpProxy, proxyUsername, ppassword, false);
                    RPCFTLog.WriteLogFile("new websocket 2.");
                }
                else if (!webSock2.isConnected_Con2)
                {
                    webSock2 = new RPCWebSocketClient_Con2(strUrl2, httpProxy, proxyUsername, ppassword, false);
                    RPCFTLog.WriteLogFile("websocket 2 reconnection.");
                }
                else
                {
                    RPCFTLog.WriteLogFile("old websocket 2 connection.");
                }

                RPCFTLog.WriteLogFile("Waiting for websocket connection.");
                // This timer is local and calls TimeOutForWS_Con2 once after 20000 ms. Nothing
                // else references it, which is why GC.KeepAlive appears after the loop.
                System.Threading.Timer timerwsCon2 = new System.Threading.Timer(TimeOutForWS_Con2, null, 20000, -1);
                // WSFailed is shared with the primary connection and is not reset here. If it is
                // still true, the wait ends at once and the else branch below runs.
                while (!webSock2.isConnected_Con2)
                {
                    if (WSFailed)
                    {
                        break;
                    }
                    Thread.Sleep(150);
                }
                // Keeps the local timer reachable until the wait is over. Without this the garbage
                // collector could collect the timer, and its callback would never fire.
                GC.KeepAlive(timerwsCon2);

                if (WSFailed == false)
                {

                    IsWSConnSuccess = true;
                    RPCFTLog.WriteLogFile("Websocket 2 connection established.");

                    // The second client is passed to the same SocketCommunication setter as the
                    // primary one.
                    SocketCommunication.GetInstance.SetSocketObject(webSock2);

                    Connectionestablished = true;
                    UpdateConnectionStatus("");
                    // Both channels use one disconnect handler, so losing either one runs the same
                    // teardown.
                    webSock2.onDisconnected_Con2 += new EventHandler(webSock_onDisconnected);


                    // The keep-alive thread starts only for connType 2 or 4, the values set by
                    // initializeClientSocketForWebSocket. IsWebSocket2Free is set to false first,
                    // so the thread sends nothing until other code marks the channel free.
                    if (App.connType == 2 || App.connType == 4)
                    {
                        App.IsWebSocket2Free = false;
                        Thread t2 = new Thread(DummyThreadForWebsocket2);
                        t2.Start();
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("SuiteReconnect: false - WS Failed in Websocket 2");
                    App.SuiteReconnect = false;
                    Connectionestablished = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while starting the second connection : " + ex.Message);
                // Rethrowing passes the failure to the caller after it has been logged.
                throw ex;
            }
        }



        /// <summary>
        /// Keep-alive loop for the second channel. While the transfer UI is open, it sends a single
        /// byte of value 171 through SocketCommunication every 300000 ms (five minutes) whenever
        /// App.IsWebSocket2Free is true.
        /// </summary>
        public void DummyThreadForWebsocket2()
        {
            // App.IsFTUIOpen is checked only between sleeps. After the UI closes, the thread can
            // stay alive for up to five minutes before it exits.
            while (App.IsFTUIOpen)
            {
                // The byte is sent only when the channel is marked free, so these sends do not mix
                // with other traffic on it.
                if (App.IsWebSocket2Free)
                {
                    byte[] sendarray = new byte[1];
                    sendarray[0] = (byte)171;
                    SocketCommunication.GetInstance.Send(sendarray, 1, 1);
                }
                if (App.TestingLogEnable == true)
                {
                    RPCFTLog.WriteLogFile("IsWebSocket2Free : " + App.IsWebSocket2Free.ToString());
                }
                Thread.Sleep(300000);
            }

        }


        /// <summary>
        /// Listens on App.IP at App.port + 22 and blocks the calling thread until one peer
        /// connects. For example, a port of 5000 listens on 5022. The accepted socket becomes the
        /// second socket in SocketCommunication.
        /// </summary>
        public void StartParallel_SecLANConnection()
        {
            RPCFTLog.WriteLogFile("Start Lan Second main Connection");
            Socket dummySecSockLan = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            int dummySecTransPort2 = App.port + 22;
            if (dummySecSockLan != null)
            {
                // IPAddress.Parse throws FormatException when App.IP is not a valid address, and
                // Bind throws when the port is already in use.
                IPEndPoint ipLocalEndPoint2 = new IPEndPoint(System.Net.IPAddress.Parse(App.IP), dummySecTransPort2);
                dummySecSockLan.Bind(ipLocalEndPoint2);
                dummySecSockLan.Listen(10);
                // Accept blocks until a client connects. Only this one connection is taken, so
                // later connections wait in the backlog of 10.
                LanSocket2 = dummySecSockLan.Accept();
                RPCFTLog.WriteLogFile("Start Lan Second Connection main Status" + LanSocket2.Connected.ToString());
                SocketCommunication.GetInstance.SetSocketSecondObject(LanSocket2);
            }

        }
        /// <summary>
        /// Suite variant: listens on every local interface at App.port + 10 (5010 for a port of
        /// 5000), blocks for one connection, and sets IsLanSecondConnSucess before handing the
        /// socket to SocketCommunication.
        /// </summary>
        public void StartParallel_SecLANConnectionForSuite()
        {
            RPCFTLog.WriteLogFile("Start Lan Second main Connection");
            Socket dummySecSockLan = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            int dummySecTransPort2 = App.port + 10;
            RPCFTLog.WriteLogFile("Start Lan Second main Connection Port and Ip" + dummySecTransPort2 + "Ip " + App.IP);
            if (dummySecSockLan != null)
            {
                // IPAddress.Any binds all interfaces. App.IP appears only in the log line above.
                IPEndPoint ipLocalEndPoint2 = new IPEndPoint(IPAddress.Any, dummySecTransPort2);
                dummySecSockLan.Bind(ipLocalEndPoint2);
                dummySecSockLan.Listen(10);
                LanSocket2 = dummySecSockLan.Accept();
                // The success flag is set only after Accept returns, so it is never true while the
                // method is still waiting.
                IsLanSecondConnSucess = true;
                RPCFTLog.WriteLogFile("Start Lan Second Connection main Status" + LanSocket2.Connected.ToString());
                SocketCommunication.GetInstance.SetSocketSecondObject(LanSocket2);
            }

        }
        /// <summary>
        /// Runs when either WebSocket reports a disconnect. It closes both channels, may start
        /// suite reconnection, tells the user or the parent process about the break, and either
        /// closes the window or saves the directory.
        /// </summary>
        private void webSock_onDisconnected(object sender, EventArgs e)
        {
            // count keeps its value across disconnects. Its parity below decides whether this
            // event starts a reconnection thread.
            count++;
            // The handler removes itself from the primary client. A new one is attached only after
            // the next successful initializeClientSocketForWebSocket.
            webSock.onDisconnected -= new EventHandler(webSock_onDisconnected);
            if (webSock != null)
            {
                webSock.CloseConnection();
            }
            if (webSock2 != null)
            {
                webSock2.CloseConnection();
            }
            // For host OS type "6", reconnection starts on odd counts only. The first disconnect
            // (count 1) starts a thread, the second (count 2) does not, the third does, and so on.
            if (count % 2 != 0 && App.hostOsType == "6")
            {
                Thread t = new Thread(StartSuiteReconnection);
                t.Start();
            }
            RPCFTLog.WriteLogFile("WebSock Disconnected on host end.");
            // The message and session-end work below are skipped for connType 5 and after an
            // authentication failure.
            if (App.connType != 5 && App.AuthFailed == false)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                   () =>
                   {
                       // The message box has this window as its owner only when no drag-and-drop
                       // or copy-paste mode is active. Otherwise it gets no owner.
                       System.Windows.Window incomingOwner = null;
                       if ((App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste) == false)
                           incomingOwner = this;
                       // The session end time is reported only for a suite session that has
                       // started.
                       if (IsStartSession && App.suiteLaunch)
                       {
                           UpdateSessionEndTime();
                       }
                       // For any host OS type other than "6", the user sees the failure message,
                       // and then the application is shut down and the process killed inside this
                       // call.
                       if (App.hostOsType != "6")
                       {
                           CommonUtilityFunctions.ShowMsgBox(incomingOwner, Properties.strings.ReconnectionMessage_Connectionfailed, (int)MessageBoxButtons.OK, "CalvaBex");
                           System.Windows.Application.Current.Shutdown();
                           Process.GetCurrentProcess().Kill();
                       }
                   }));


            }
            // In drag-and-drop or copy-paste modes the window is closed. Otherwise the current
            // directory is saved.
            if (App.H2VdragAndDrop || App.dragAndDrop || App.H2VCopyAndPaste || App.CopyAndPaste)
            {
                RPCFTLog.WriteLogFile("WebSock Disconnected on host end. Closing FTViewer for copy/paste drag/drop");
                this.OnClose();
            }
            else
            {
                SaveDirectory();
            }

            if (App.AuthFailed == false)
            {
                // The pipe message is sent only in the plain transfer mode, not in drag, copy or
                // suite launches.
                if ((App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste || App.suiteLaunch) == false)
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down.....");
                }
                Connectionestablished = false;
                UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                // Suite reconnection below starts only when SocketCommunication reports its second
                // connection as down too.
                bool isSecondTCPConnected = SocketCommunication.GetInstance.CheckIfConnected();

                // At most one tracked reconnection thread runs at a time. A new one is created
                // when none exists or the last one has finished, and a live one is left alone.
                if (App.suiteLaunch && App.SuiteReconnect == false && isSecondTCPConnected == false)
                {
                    if (SuiteReconnectionThread == null)
                    {
                        RPCFTLog.WriteLogFile("Suite Reconnection...");
                        SuiteReconnectionThread = new System.Threading.Thread(new ThreadStart(StartSuiteReconnection));
                        if (SuiteReconnectionThread != null)
                        {
                            SuiteReconnectionThread.Start();
                        }
                    }
                    else if (!SuiteReconnectionThread.IsAlive)
                    {
                        RPCFTLog.WriteLogFile("Suite reconnection...");
                        SuiteReconnectionThread = new System.Threading.Thread(new ThreadStart(StartSuiteReconnection));
                        if (SuiteReconnectionThread != null)
                        {
                            SuiteReconnectionThread.Start();
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }

                }
            }
        }

        /// <summary>
        /// Posts a session end to the web API. With PreviousUpdateTime set, it resends an end time
        /// and session id saved earlier in the ini file. It runs only when VersionCheckForSessionId
        /// is not negative and the product name is not the special one.
        /// </summary>
        private void UpdateSessionEndTime(bool PreviousUpdateTime = false)
        {
            if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
            {
                IniFile iniSettings = new IniFile("RPCSettings.ini");
                // The current session id is stored in an ini section named after App.hostMacID.
                string sessionId = iniSettings.Read("FTSessionID", App.hostMacID);
                string stringData = string.Empty;
                if (PreviousUpdateTime == false)
                {
                    // Normal mode sends the current id with an empty end time. For example, id 42
                    // gives the body "unique_id=42&end_time=".
                    stringData = HttpUtility.UrlEncode("unique_id")
                       + '=' + HttpUtility.UrlEncode(sessionId) + '&'
                       + HttpUtility.UrlEncode("end_time") + '='//format of your parameter value
                       + HttpUtility.UrlEncode("");
                }
                else
                {
                    // Retry mode sends the saved pair instead. The saved end time is
                    // DateTime.ToString text, so UrlEncode turns its spaces into '+' and escapes
                    // its slashes and colons.
                    string PrevEndTime = iniSettings.Read("PreviousEndTime", "General Settings");
                    string PrevSessionId = iniSettings.Read("PreviousSessionId", "General Settings");
                    RPCFTLog.WriteLogFile("Update the previous Ft Session log ");
                    stringData = HttpUtility.UrlEncode("unique_id")
                    + '=' + HttpUtility.UrlEncode(PrevSessionId) + '&'
                    + HttpUtility.UrlEncode("end_time") + '=' + HttpUtility.UrlEncode(PrevEndTime);
                }
                string productVersion = iniSettings.Read("ProductVersion", "General Settings");
                try
                {
                    try
                    {
                        // This callback is process-wide, because ServicePointManager is global. It
                        // accepts a server certificate only when there are no SSL policy errors.
                        ServicePointManager.ServerCertificateValidationCallback = (se, cert, chain, sslerror) =>
                        {
                            return sslerror == SslPolicyErrors.None;
                        };


                    }
                    catch (Exception ex)
                    {

                    }

                    // A 12-second timeout bounds how long this call, and a UI-thread caller, can
                    // be blocked.
                    HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create("https://web1.calvabex.example/rpcnew/api/v1/updateEndTime");
                    httpWReq.Timeout = 12000;
                    httpWReq.Method = "POST";
                    IWebProxy proxy = httpWReq.Proxy;
                    string user = string.Empty;
                    string pass = string.Empty;
                    // The default proxy of the request gets the credentials that
                    // GetProxyCredentials fills in.
                    GetProxyCredentials(ref user, ref pass);
                    proxy.Credentials = new NetworkCredential(user, pass);
                    httpWReq.Proxy = proxy;

                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] data = encoding.GetBytes(stringData);
                    httpWReq.ContentType = "application/x-www-form-urlencoded";
                    httpWReq.ContentLength = data.Length;
                    // The user agent includes ProductVersion from the ini file.
                    httpWReq.UserAgent = "CalvaBex Windows" + ":" + productVersion;
                    Stream newStream = httpWReq.GetRequestStream();

                    newStream.Write(data, 0, data.Length);
                    newStream.Close();
                    // HttpWebRequest throws WebException for error statuses such as 4xx and 5xx,
                    // so those go to the catch below. The check that follows handles any other
                    // status than 200.
                    HttpWebResponse httpWebRes = (HttpWebResponse)httpWReq.GetResponse();


                    if (httpWebRes == null || httpWebRes.StatusCode != HttpStatusCode.OK)
                    {

                        if (httpWebRes != null)
                        {
                            RPCFTLog.WriteLogFile("NO INTERNET: UpdateSessionEndTime - " + httpWebRes.StatusCode.ToString());
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("NO INTERNET: UpdateSessionEndTime :response null");
                        }
                        RPCFTLog.WriteLogFile("No Internet conntion. Save Session Id and End time in ini ");
                        // A status other than OK keeps the current UTC time and session id as
                        // pending. The next suite connect then resends them through the retry
                        // path.
                        iniSettings.Write("PreviousEndTime", System.DateTime.UtcNow.ToString(), "General Settings");
                        iniSettings.Write("PreviousSessionId", sessionId, "General Settings");

                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remove Session Id and End time from the ");
                        // A 200 response clears the pending pair. The connect path reads an empty
                        // value as nothing pending.
                        iniSettings.Write("PreviousEndTime", "", "General Settings");
                        iniSettings.Write("PreviousSessionId", "", "General Settings");

                    }

                    var streamReader = new StreamReader(httpWebRes.GetResponseStream());
                    String sendingResult = streamReader.ReadToEnd();
                    RPCFTLog.WriteLogFile("authResult - [" + sendingResult + "]");
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;
                    // For a JSON object, JavaScriptSerializer.DeserializeObject returns a
                    // Dictionary<string, object>, which is why the casts below work. A reply that
                    // is not an object would make a cast throw, and the outer catch would log it.
                    ICollection resultObject = serializer.DeserializeObject(sendingResult) as ICollection;
                    Object resultObje = new Object();
                    string uniqueIdFromApi = string.Empty;
                    String message = string.Empty;
                    if (((Dictionary<string, object>)resultObject).TryGetValue("message", out resultObje))
                    {
                        message = resultObje.ToString();
                    }
                    // Only the message "SUCCESS" with a unique_id replaces the stored FTSessionID.
                    // Any other message is only logged.
                    if (message == "SUCCESS")
                    {
                        if (((Dictionary<string, object>)resultObject).TryGetValue("unique_id", out resultObje))
                        {
                            uniqueIdFromApi = resultObje.ToString();
                            iniSettings.Write("FTSessionID", uniqueIdFromApi, App.hostMacID);
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("End time api given wrong result");
                    }

                }
                catch (WebException wex)
                {
                    // Every WebException, whether timeout or error status, saves the pending pair,
                    // just as a non-OK status does.
                    iniSettings.Write("PreviousEndTime", System.DateTime.UtcNow.ToString(), "General Settings");
                    iniSettings.Write("PreviousSessionId", sessionId, "General Settings");

                    if (wex.Status == WebExceptionStatus.Timeout)
                    {
                        RPCFTLog.WriteLogFile("WebRequest timeout - UpdateSessionEndTime [" + wex.ToString() + "]");
                    }

                    else
                    {
                        // When the request failed before any response arrived, wex.Response is
                        // null. The exception that follows is caught and logged by the catch at
                        // the end of this block.
                        try
                        {
                            // get the server response
                            using (var stream = wex.Response.GetResponseStream())
                            using (var reader = new StreamReader(stream))
                            {
                                string statusResult = string.Empty;
                                string errorResult = string.Empty;
                                try
                                {

                                    string response = reader.ReadToEnd();
                                    RPCFTLog.WriteLogFile("Exception : UpdateSessionEndTime : [" + response + "]");
                                    JavaScriptSerializer jss = new JavaScriptSerializer();
                                    jss.MaxJsonLength = Int32.MaxValue;
                                    ICollection resultObjectResp = jss.DeserializeObject(response) as ICollection;
                                    Object resultObje = new Object();
                                    // Only a body with a "status" key is parsed again as
                                    // RootObject. The first entry of its errors list gives the
                                    // description, or null when the list is empty.
                                    if (((Dictionary<string, object>)resultObjectResp).TryGetValue("status", out resultObje))
                                    {
                                        statusResult = resultObje.ToString();
                                        var jsonRes = jss.Deserialize<RootObject>(response);

                                        var errors = jsonRes.errors.FirstOrDefault();
                                        errorResult = errors?.description;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile(" WebException1 :UpdateSessionEndTime  [ " + ex + "]");
                                }

                                // Each known status gets its own log line and no other handling.
                                // Any other status, including an empty one when parsing failed,
                                // goes to the final generic log.
                                if (statusResult == "FORBIDDEN")
                                {
                                    RPCFTLog.WriteLogFile(" UpdateSessionEndTime : FORBIDDEN : " + errorResult);

                                }
                                else if (statusResult == "UNAUTHORIZED")
                                {
                                    if (errorResult == "Canceled User")
                                    {
                                        RPCFTLog.WriteLogFile(" UpdateSessionEndTime : UNAUTHORIZED : " + errorResult);

                                    }
                                    else if (errorResult == "Invalid username or password")
                                    {

                                        RPCFTLog.WriteLogFile(" UpdateSessionEndTime : Invalid username or password : " + errorResult);
                                    }

                                    else
                                    {

                                        RPCFTLog.WriteLogFile("UpdateSessionEndTime - UNAUTHORIZED Default [" + errorResult + "]");
                                    }

                                }
                                else if (statusResult == "INTERNAL_SERVER_ERROR")
                                {

                                    RPCFTLog.WriteLogFile("INTERNAL_SERVER_ERROR [" + errorResult + "]");
                                }


                                else if (statusResult == "BAD_REQUEST")
                                {

                                    RPCFTLog.WriteLogFile("BAD_REQUEST [" + errorResult + "]");
                                }
                                else
                                {

                                    RPCFTLog.WriteLogFile("Error occured error type :UpdateSessionEndTime [" + errorResult + "]");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception @ HttpWebResponseHandle 1 :  UpdateSessionEndTime [" + ex + "]");
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Failures other than WebException are only logged, and the pending end-time
                    // pair is not saved.
                    RPCFTLog.WriteLogFile("Exception @ HttpWebResponseHandle 2 :  UpdateSessionEndTime [" + ex + "]");

                }
            }
        }


    }
}
