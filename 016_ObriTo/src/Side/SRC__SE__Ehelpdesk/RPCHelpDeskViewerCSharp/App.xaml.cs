/*
 * Runs background listeners that wait on named system-wide events. When an event is signalled, a
 * listener reads a message prepared in the ini settings and sends it over the shared host-list
 * socket, webSockForHostList. Each listener first creates or opens its event, then repeats wait,
 * reset, read and send until a ThreadAbortException ends it. If building the event fails, it
 * retries once a second and stops after the fifth failure. Remove-host requests from a sub-admin
 * go another way: a separate broker WebSocket is opened, and the update is sent once the broker
 * reports host details. The viewer access token is refreshed by posting credentials whenever the
 * stored one fails validation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Timers;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using WebSocketClient;
using WebSocketSharp;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.AccessControl;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for IxvaVan.xaml
    /// </summary>
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Blocks forever on WaitOne, so it has to run on its own thread. It handles rename signals
        /// by forwarding the "Rename Broadcast" message for the current user.
        /// </summary>
        private void RenameHostReceiveEvent()
        {
            // Counts failures to build the event. The counter reaches 5 on the fifth failure, and
            // then the outer loop stops for good.
            int RetryCounters = 0;
            // Declared outside the retry loop so that, once created or opened, the same handle is
            // kept across retries.
            EventWaitHandle renameEvent = null;
            while (true)
            {
                try
                {
                    if (renameEvent == null)
                    {
                        // The ACL lets the Everyone SID modify (signal) and synchronize (wait on)
                        // the event. The "Global\\" name puts it in the cross-session namespace,
                        // so processes in other sessions or accounts can share it.
                        EventWaitHandleSecurity eventWaitHandleSecurity = new EventWaitHandleSecurity();
                        SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        eventWaitHandleSecurity.AddAccessRule(new EventWaitHandleAccessRule(everyone, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow));
                        bool createdNew;
                        try
                        {
                            // Created as auto-reset and initially unsignalled. If the name already
                            // exists, the constructor opens that event instead, and createdNew is
                            // not consulted.
                            renameEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\RPCHDRenameHost", out createdNew, eventWaitHandleSecurity);
                        }
                        catch (System.UnauthorizedAccessException)
                        {
                            // An existing event whose ACL forbids full access throws
                            // UnauthorizedAccessException. It is then reopened asking only for the
                            // two rights the listener needs.
                            renameEvent = EventWaitHandle.OpenExisting("Global\\RPCHDRenameHost", EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
                        }
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Rename: Waiting");
                            renameEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("Rename Received");
                            // Clears any signal raised while the wake-up was being logged, so a
                            // quick burst of signals leads to one send.
                            renameEvent.Reset();
                            // Two-level lookup: the current username from "DesktopIconClick" names
                            // the ini section, and "Rename Broadcast" is the key. The value is
                            // read at signal time, so whatever is stored at that moment gets sent.
                            string message = ini.Read(ini.Read("Username", "DesktopIconClick"), "Rename Broadcast");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(message);
                                RPCSuiteLog.WriteLogFile("Rename success: msg - " + message);
                            }
                            else
                            {
                                // The signal has already been consumed here, so this message is
                                // not retried when the socket comes back.
                                RPCSuiteLog.WriteLogFile("Rename Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // Nulling the handle after closing keeps a closed handle from being
                            // reused if the outer loop were entered again.
                            renameEvent.Close();
                            renameEvent = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Any other error is logged and the loop goes back to waiting, so a
                            // single bad send does not stop the listener.
                            RPCSuiteLog.WriteLogFile("Exception at Rename: " + ex.Message);
                        }
                    }
                    // Reached only after a thread abort breaks the wait loop, and it ends the
                    // method.
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Only failures while building the event land here. Wait-loop errors are
                    // caught inside, so this one-second sleep paces creation retries alone.
                    Thread.Sleep(1000);
                    RetryCounters++;
                    RPCSuiteLog.WriteLogFile("Exception while creating Rename event (" + RetryCounters.ToString() + ") at RenameHostReceiveEvent: " + ex.ToString());
                    if (RetryCounters < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Same pattern as the rename listener, but for the message-to-host event, and it sends the
        /// "MessageTo Broadcast" value.
        /// </summary>
        private void SendMessageToHostEvent()
        {
            int RetryCounters = 0;
            while (true)
            {
                try
                {
                    // A manual-reset event with default security, named by the predefined global
                    // event name. A new handle is built on every creation retry.
                    EventWaitHandle MessageToHost = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_MESSAGE_TO_HOST);
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile(PredefinedGlobalEvents.GetInstance.EVENT_MESSAGE_TO_HOST + ": Waiting");
                            MessageToHost.WaitOne();
                            RPCSuiteLog.WriteLogFile(PredefinedGlobalEvents.GetInstance.EVENT_MESSAGE_TO_HOST + " Received");
                            // A manual-reset event stays signalled until it is reset. Without this
                            // reset, WaitOne would return at once on every pass and resend the
                            // message in a tight loop.
                            MessageToHost.Reset();
                            // Reads the per-user "MessageTo Broadcast" value, using the same
                            // username-keyed section lookup as the rename listener.
                            string message = ini.Read(ini.Read("Username", "DesktopIconClick"), "MessageTo Broadcast");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(message);
                                RPCSuiteLog.WriteLogFile("MessageTo success: msg - " + message);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("MessageTo Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // Closing the handle is enough, because a fresh handle is built if the
                            // outer loop ever runs again.
                            MessageToHost.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at MessageTo: " + ex.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    RetryCounters++;
                    RPCSuiteLog.WriteLogFile("Exception while creating MessageTo event (" + RetryCounters.ToString() + ") at MessageToHostReceiveEvent: " + ex.Message);
                    if (RetryCounters < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Handles remove-host signals. An admin sends straight over the host-list socket, while a
        /// sub-admin goes through a temporary broker connection on a worker thread.
        /// </summary>
        private void RemoveHostReceiveEvent()
        {
            int RetryCounters = 0;
            EventWaitHandle removeHostEvent = null;
            while (true)
            {
                try
                {
                    if (removeHostEvent == null)
                    {
                        EventWaitHandleSecurity eventWaitHandleSecurity = new EventWaitHandleSecurity();
                        SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        eventWaitHandleSecurity.AddAccessRule(new EventWaitHandleAccessRule(everyone, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow));
                        bool createdNew;
                        try
                        {
                            // An auto-reset event with the same Everyone Modify/Synchronize ACL as
                            // the rename event, but under the predefined remove-host name.
                            removeHostEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST, out createdNew, eventWaitHandleSecurity);
                        }
                        catch (System.UnauthorizedAccessException)
                        {
                            removeHostEvent = EventWaitHandle.OpenExisting(PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
                        }
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RemoveHost: Waiting");
                            removeHostEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("RemoveHost Received");
                            removeHostEvent.Reset();
                            // Reads both ini values before branching, because the sub-admin path
                            // needs them both as well.
                            string removeHostMessage = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host");
                            string removeHostMessagebroadcast = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Broadcast");
                            // App.IsSubAdmin chooses the path. Only the non-sub-admin path uses
                            // the shared host-list socket.
                            if (!App.IsSubAdmin)
                            {
                                if (webSockForHostList != null)
                                {
                                    // Sends the remove-host message first and then its broadcast,
                                    // the same order LaunchWBForSuperAdmin uses.
                                    webSockForHostList.SendData(removeHostMessage);
                                    webSockForHostList.SendData(removeHostMessagebroadcast);
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to remove, try after some time");
                                }
                            }
                            else
                            {
                                // LaunchWBForSuperAdmin can sleep for minutes while reconnecting.
                                // A separate thread lets this listener go straight back to
                                // WaitOne.
                                new Thread(() =>
                                {
                                    try
                                    {
                                        // The "Remove Host Topic" value becomes the username
                                        // parameter of the broker URL built in
                                        // LaunchWBForSuperAdmin.
                                        string AdminTopic = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Topic");
                                        if (!LaunchWBForSuperAdmin(AdminTopic, removeHostMessagebroadcast, removeHostMessage))
                                        {
                                            RPCSuiteLog.WriteLogFile("Coudn't remove Host");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Remove Host Exception for pseudo-admin: " + ex.ToString());
                                    }
                                }).Start();
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            removeHostEvent.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RemoveHostReceiveEvent: " + ex.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    RetryCounters++;
                    RPCSuiteLog.WriteLogFile("Exception while creating remove event (" + RetryCounters.ToString() + ") at RemoveHostReceiveEvent: " + ex.Message);
                    if (RetryCounters < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Handles personal-key-change signals on a manual-reset event and sends the user's "Change
        /// Personal Key" message over the host-list socket.
        /// </summary>
        private void WaitForPersonalKeyChangeEvent()
        {
            int RetryCounters = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle changePKEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_PK);
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile(PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_PK + ": Waiting");
                            changePKEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile(PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_PK + " Received");
                            // Required for this manual-reset event. Otherwise the next WaitOne
                            // would return at once and resend the personal-key message again and
                            // again.
                            changePKEvent.Reset();

                            string PKMessage = ini.Read(ini.Read("Username", "DesktopIconClick"), "Change Personal Key");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(PKMessage);
                            }
                            else
                            {
                                // The signal is consumed even when the socket is missing, so the
                                // key change is not sent unless the event is raised again.
                                RPCSuiteLog.WriteLogFile("Unable to change personal key, try after some time");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            changePKEvent.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForPersonalKeyChangeEvent: " + ex.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    RetryCounters++;
                    RPCSuiteLog.WriteLogFile("Exception while creating change personal key event (" + RetryCounters.ToString() + ") at WaitForPersonalKeyChangeEvent: " + ex.Message);
                    if (RetryCounters < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Connects to the broker's remotehosts proxy under AdminTopic and reads replies until one
        /// reports non-empty host details. It then sends removeHostUpdate followed by
        /// broadcastString and closes. It returns false on a cancel or password reply, on repeated
        /// invalid tokens, or when a closed or failed connection happens while the service is not
        /// running.
        /// </summary>
        private bool LaunchWBForSuperAdmin(string AdminTopic, string broadcastString, string removeHostUpdate)
        {
            WebSocketClient.RPCWebSocketClient webSocket = null;
            string USERNAME = ini.Read("Username", "DesktopIconClick");
            string Password = string.Empty;
            DecryptPasswords(ini.Read("Password", "DesktopIconClick"), ref Password);
            string AccessToken = string.Empty;
            int retryCountForCreatingWB = 0;
            // Counts consecutive broker replies containing "error". The count is reset whenever a
            // reply gets through to parsing.
            int hostListCallRecurseCount = 0;
            // Allows exactly one reconnect after an invalid-token reply. A second invalid-token
            // reply in a row makes the method give up.
            bool triedAccessTokenUpdateAndQuery = false;
            bool hostDetailRecieved = false;
            string CurrentDevice_topic = AdminTopic;
            ServerCommunicator sc = new ServerCommunicator();
        // Every goto returns here, so the broker address, topic owner and token are re-read from
        // ini on each reconnect.
        UpdatePersonalKeyStep:
            while (true)
            {
                string currUserName = ini.Read("Username", "DesktopIconClick");
                // Reads the value stored under the username in the "AT" section.
                // ValidateAndGetLatestViewerToken writes the proxy topic there, and it is sent as
                // token_owner.
                string minutes = ini.Read(currUserName, "AT");
                string AccessTokenStore = ini.Read("ViewerAT", "AT");
                string brokerIP = ini.Read("WB", "Broker");
                if (string.IsNullOrEmpty(brokerIP))
                    brokerIP = "broker1.helpdesk.example";
                // The access token is taken from ini at this moment, so a token refreshed
                // elsewhere is picked up on the next reconnect.
                string MYURL = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token_owner={2}&token={3}", brokerIP, CurrentDevice_topic, minutes, AccessTokenStore);
                RPCSuiteLog.WriteLogFile("Creating WebsockBroker for superadmin");

                //Loop for Disposing Web Client.
                if (webSocket != null)
                {
                    // Closes any socket left from an earlier pass before a new one is opened, so
                    // connections are not leaked across reconnects.
                    if (webSocket.isConnected)
                    {
                        webSocket.CloseConnection();
                    }
                    webSocket = null;
                }
                webSocket = new WebSocketClient.RPCWebSocketClient(MYURL);

                if (webSocket.isConnected == false)
                {
                    // Connect failures get 20 quick retries at 500 ms. The counter is reset only
                    // on success, so from the 21st failure on, each retry waits two minutes.
                    retryCountForCreatingWB++;
                    if (retryCountForCreatingWB < 21)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(120000);
                        continue;
                    }
                }
                RPCSuiteLog.WriteLogFile("WebsockBroker Created");
                retryCountForCreatingWB = 0;
                // Re-checks each pass that ServiceType is "2" and ServiceStarted is "1". If the
                // service stops, the loop ends, and control falls through to the sending block
                // below.
                while (!hostDetailRecieved && (((ini.Read("ServiceType", "General Settings").Trim() == "2") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1")) == true))
                {
                    string username_from_server = webSocket.RecieveDataAsString();

                    if (username_from_server == null)
                    {
                        // A null reply is treated as empty text. Parsing it then fails inside the
                        // try below, gets logged, and the loop reads again.
                        username_from_server = string.Empty;
                    }
                    else if (username_from_server == "ConnectionClosed")
                    {
                        RPCSuiteLog.WriteLogFile(username_from_server);
                        if (((ini.Read("ServiceType", "General Settings").Trim() == "2") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1")) == true)
                        {
                            webSocket = null;
                            System.Threading.Thread.Sleep(10000);
                            goto UpdatePersonalKeyStep;
                        }
                        return false;
                    }
                    else if (username_from_server == "Ping Failed...")
                    {
                        // A ping failure records error code "7" and closes the socket. While the
                        // service runs it reconnects after 10 s, otherwise it returns false.
                        sc = new ServerCommunicator();

                        sc.UpdateErrorCodeIntoDB("7", "Ping Failed...");
                        RPCSuiteLog.WriteLogFile(username_from_server);
                        webSocket.CloseConnection();
                        webSocket = null;
                        if (((ini.Read("ServiceType", "General Settings").Trim() == "2") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1")) == true)
                        {
                            System.Threading.Thread.Sleep(10000);
                            goto UpdatePersonalKeyStep;
                        }
                        return false;
                    }
                    else if (username_from_server.Contains("\"desc\":\"invalid token\"") || username_from_server.Contains("\"desc\":\"invalid value passed for token\""))
                    {
                        sc.UpdateErrorCodeIntoDB("7", "invalid token");
                        RPCSuiteLog.WriteLogFile(username_from_server);
                        webSocket.CloseConnection();
                        webSocket = null;
                        if (((ini.Read("ServiceType", "General Settings").Trim() == "2") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1")) == true)
                        {
                            System.Threading.Thread.Sleep(10000);
                            if (!triedAccessTokenUpdateAndQuery)
                            {
                                triedAccessTokenUpdateAndQuery = true;
                                goto UpdatePersonalKeyStep;
                            }
                            RPCSuiteLog.WriteLogFile("Stopped fetching latest host list for WOL due to continuous invalid token error");
                            return false;
                        }
                    }
                    else if (username_from_server.ToLower().Contains("\"error\""))
                    {
                        sc = new ServerCommunicator();
                        sc.UpdateErrorCodeIntoDB("7", "received error from broker");
                        RPCSuiteLog.WriteLogFile("Received error in broker: wait" + username_from_server);
                        webSocket.CloseConnection();
                        webSocket = null;
                        if (((ini.Read("ServiceType", "General Settings").Trim() == "2") && (ini.Read("ServiceStarted", "General Settings").Trim() == "1")) == true)
                        {
                            hostListCallRecurseCount++;
                            if (hostListCallRecurseCount < 21)
                            {
                                System.Threading.Thread.Sleep(500);
                                goto UpdatePersonalKeyStep;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(120000);
                                goto UpdatePersonalKeyStep;
                            }

                        }
                    }


                    // Reaching this point means the reply was not a fault, so both the error
                    // streak and the one-shot token retry are restored.
                    hostListCallRecurseCount = 0;
                    triedAccessTokenUpdateAndQuery = false;

                    try
                    {
                        //Read Type tag from broker Reply.
                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // The reply is expected to be a JSON object. Each entry is then cast to a
                        // string-object pair, and any other shape throws and is logged.
                        var brokerReply = serializer.DeserializeObject(username_from_server) as System.Collections.ICollection;

                        string return_type = string.Empty;
                        object host_detail = string.Empty;
                        string woldata = string.Empty;

                        foreach (System.Collections.Generic.KeyValuePair<string, object> resultEntry in brokerReply)
                        {
                            // Keys are compared in lower case, so "Type", "TYPE" and "type" all
                            // match.
                            if (resultEntry.Key.ToLower() == "type")
                                return_type = resultEntry.Value.ToString();
                            else if (resultEntry.Key.ToLower() == "host_details")
                                host_detail = resultEntry.Value;
                            else if (resultEntry.Key.ToLower() == "woldata")
                                woldata = resultEntry.Value.ToString();

                        }
                        if (!string.IsNullOrEmpty(return_type))
                        {
                            switch (return_type.ToLower())
                            {
                                case "upgrade_info":
                                    break;
                                case "connect":
                                    break;
                                case "bestproxy":
                                    break;
                                case "woldetails":
                                    break;
                                case "host_details":
                                    // A host_details reply counts only when its array is
                                    // non-empty. An empty list such as host_details":[] keeps the
                                    // loop reading.
                                    if (!(username_from_server.Contains("host_details\":[]") || string.IsNullOrEmpty(username_from_server.Trim())))
                                    {
                                        hostDetailRecieved = true;
                                    }
                                    break;
                                case "cancel_info":
                                    // Cancel and password replies end the exchange at once,
                                    // without sending the remove-host update.
                                    return false;
                                case "pwd_info":
                                    return false;
                                default:
                                    RPCSuiteLog.WriteLogFile("Unknown type " + return_type + " received from broker for WOL");
                                    RPCSuiteLog.WriteLogFile(username_from_server);
                                    break;
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call[LaunchWBForSuperAdmin]: " + ex.Message);
                    }
                }

                break;
            }
            // Sends the update before the broadcast. Any live socket sets the result to true,
            // including one left after the service stopped.
            if (webSocket != null)
            {
                hostDetailRecieved = true;
                webSocket.SendData(removeHostUpdate);
                webSocket.SendData(broadcastString);
                // Waits one second before the connection is closed just below, so the two sends
                // are not cut off at once.
                System.Threading.Thread.Sleep(1000);
            }
            if (webSocket != null)
            {
                if (webSocket.isConnected)
                {
                    webSocket.CloseConnection();
                }
                webSocket = null;
            }
            return hostDetailRecieved;
        }

        /// <summary>
        /// Reformats text in "yyyy-MM-dd HH:mm:ss" layout into 14 digits, yyyyMMddHHmmss, by
        /// dropping the separators. Blank or unparseable input yields fourteen zeros, which keeps
        /// the same width.
        /// </summary>
        private string GetFormattedDateTime(string dateTimeString)
        {
            string GetFormattedDateTime = string.Empty;
            if (!(string.IsNullOrEmpty(dateTimeString.Trim())))
            {
                try
                {
                    // Uses the invariant culture, so parsing does not depend on the machine's
                    // regional settings.
                    DateTime dtx = DateTime.ParseExact(dateTimeString.Trim(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    GetFormattedDateTime = string.Format("{0:yyyyMMddHHmmss}", dtx);
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception parsing date and time for " + dateTimeString + " : Error: " + e.Message);
                    GetFormattedDateTime = "00000000000000";
                }
            }
            else
                GetFormattedDateTime = "00000000000000";
            return GetFormattedDateTime;
        }


        /// <summary>
        /// Loads the saved username and decrypted password. When CheckIfATValid rejects the token,
        /// it posts the credentials to the authentication URL and stores what comes back in ini and
        /// App fields. A new token goes to ini, and the caller's variable is not set on that path.
        /// </summary>
        private void ValidateAndGetLatestViewerToken(ref string accessToken)
        {
            hostUserName = ini.Read("Username", "DesktopIconClick");
            string decrypted = string.Empty;
            DecryptPasswords(ini.Read("Password", "DesktopIconClick"), ref decrypted);
            hostPassword = decrypted;

            // Without both credentials no refresh is possible, so the method returns and the token
            // is left unchecked.
            if (string.IsNullOrEmpty(hostUserName) || string.IsNullOrEmpty(hostPassword))
            {
                RPCSuiteLog.WriteLogFile("ValidateAndGetLatestViewerToken failed due to username / password NULL");
                return;
            }

            ServerCommunicator _scObj = new ServerCommunicator(this);
            // A valid token short-circuits everything below, so plan, broker and host-count
            // settings refresh only when a new token is needed.
            if (!_scObj.CheckIfATValid(ref accessToken))
            {
                string postData = "";
                // Form body with keys id (the MACID), username and password. Each key and value is
                // URL-encoded, so the body is plain ASCII.
                postData = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(MACID) + "&" + HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(hostUserName) + "&" + HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(hostPassword);

                var postURL = System.Net.WebRequest.Create(_scObj.AuthenticateURLAll_post) as HttpWebRequest;
                // A 12-second timeout, so an unreachable server does not hang the caller for long.
                postURL.Timeout = 12000;
                postURL.Method = "POST";

                ServerCommunicator _sc = new ServerCommunicator();
                // Proxy settings must be applied here, before GetRequestStream, because
                // HttpWebRequest does not allow changing the request once the body stream is
                // opened.
                _sc.CheckProxy(ref postURL);

                byte[] postDataBytes = System.Text.Encoding.ASCII.GetBytes(postData);
                postURL.ContentType = "application/x-www-form-urlencoded";
                postURL.ContentLength = postDataBytes.Length;
                System.IO.Stream requestStream = postURL.GetRequestStream();
                requestStream.Write(postDataBytes, 0, postDataBytes.Length);
                requestStream.Close();

                // Non-success HTTP statuses normally come out of GetResponse as a WebException,
                // which this method does not catch. The status check here covers other responses.
                HttpWebResponse result = postURL.GetResponse() as HttpWebResponse;
                if (result == null || result.StatusCode != HttpStatusCode.OK)
                {
                    RPCSuiteLog.WriteLogFile("NO INTERNET - failed to generate new access token");
                    return;
                }
                string authResult = new System.IO.StreamReader(result.GetResponseStream()).ReadToEnd();
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var data = serializer.DeserializeObject(authResult) as System.Collections.Generic.Dictionary<string, object>;

                object resultObject = new object();
                string error = string.Empty;
                // Success is signalled only by the "error" field equal to "0". A missing field
                // leaves error empty and takes the failure branch.
                if (data.TryGetValue("error", out resultObject))
                {
                    error = resultObject.ToString();
                }
                if (error == "0")
                {
                    if (data.TryGetValue("plan_type", out resultObject))
                    {
                        App.UserPlantype = resultObject.ToString();
                        ini.Write("PlanType", resultObject.ToString(), "General Settings");
                    }
                    RPCSuiteLog.WriteLogFile("User plan type: [" + App.UserPlantype + " ] ");

                    string new_access_token = string.Empty;
                    if (data.TryGetValue("access_token", out resultObject))
                    {
                        new_access_token = resultObject.ToString();
                        ini.Write("ViewerAT", new_access_token, "AT");
                    }
                    string proxy_topic = string.Empty;
                    if (data.TryGetValue("proxy_topic", out resultObject))
                    {
                        proxy_topic = resultObject.ToString();
                    }
                    string user_creation_date = string.Empty;
                    if (data.TryGetValue("creation_date", out resultObject))
                    {
                        user_creation_date = resultObject.ToString();
                    }
                    try
                    {
                        DateTime creation_date_time;
                        // Only the date part before the first space is parsed. An account created
                        // on or after the fixed cutoff is marked NewNewAccount, and an unparseable
                        // date leaves the flag unchanged.
                        if (DateTime.TryParseExact(user_creation_date.Split(' ')[0], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out creation_date_time))
                        {
                            var required_date = new DateTime(2016, 9, 7);
                            if (DateTime.Compare(creation_date_time, required_date) >= 0)
                            {

                                App.NewNewAccount = true;
                            }
                            else
                            {
                                App.NewNewAccount = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Couldn't get the creation date: " + user_creation_date + " , e: " + ex.ToString());
                    }

                    if (data.TryGetValue("broker_server", out resultObject))
                    {
                        string newBroker = resultObject.ToString();
                        // Stores the broker host that LaunchWBForSuperAdmin reads from the "WB"
                        // key of the "Broker" section.
                        ini.Write("WB", newBroker, "Broker");
                    }

                    try
                    {
                        resultObject = new object();
                        // If "hosts_allowed" is missing, resultObject becomes null. The ToString
                        // below then throws, and the catch keeps the earlier count.
                        data.TryGetValue("hosts_allowed", out resultObject);
                        // Assigns one parsed value to both Program.g_allowedHosts and
                        // App.nAllowedHostCount, so the two stay equal.
                        Program.g_allowedHosts = App.nAllowedHostCount = Int32.Parse(resultObject.ToString());
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Couldn't get allowed count: " + ex.ToString());
                    }

                    RPCSuiteLog.WriteLogFile("Maximum Host Allowed for " + hostUserName + " is " + Program.g_allowedHosts.ToString());

                    if (!(string.IsNullOrEmpty(proxy_topic)))
                    {
                        // Saves the proxy topic under the username in "AT", the value later sent
                        // as token_owner in broker URLs. An empty topic leaves the old one in
                        // place.
                        ini.Write(hostUserName, proxy_topic, "AT");
                    }

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("AUTHENTICATION FAILED - to generate new viewer token. authResult : " + authResult);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets a certificate check on ServicePointManager and launches an external latency
        /// executable with argument "0". Failures in either step are swallowed or logged.
        /// </summary>
        public void StartPingForProxies()
        {
            try
            {
                // ServicePointManager is process-wide, so this callback affects every later HTTPS
                // and WSS request in the process. It accepts a certificate only when there are no
                // SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }
            catch (Exception) { }

            try
            {
                // The executable is found through the normal process-start search, so it has to be
                // reachable from the working directory or PATH.
                System.Diagnostics.Process.Start("RPCHelpdeskProxyLatency.exe", "0");
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Ping failed: " + e.ToString());
            }
        }
    }
}
