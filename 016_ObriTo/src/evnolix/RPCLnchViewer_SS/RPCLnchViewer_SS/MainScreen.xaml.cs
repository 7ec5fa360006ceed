/*
 * Removes hosts from the viewer's host list and drives part of the login screen and the tray icon.
 * A removal first checks the network, then the account, and eligible accounts are asked to
 * confirm. The host's server record is then deleted, the host is dropped from the in-memory lists
 * and its viewer process is killed. REMOVE_HOST and HostRemoved messages are built, stored in the
 * ini file under the logged-in username, and sent either over the host-list WebSocket or from a
 * background thread, depending on App.IsSubAdmin. Accounts that fail the check get a modal upgrade
 * box instead. Username suggestions are filtered by prefix from a stored list, and the tray icon
 * is created once and reused on later calls.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using ObriTo.RPC_Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;
using WebSocketClient;
using TimeZoneConverter;
using Task = System.Threading.Tasks.Task;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        #region RemovingHostFromViewer

        /// <summary>
        /// Builds the same two removal messages as the context-menu path but does not send them. It
        /// stores them and a topic in the ini file and raises EVENT_REMOVE_HOST for other code to
        /// act on. A null or empty MachineID makes the whole method do nothing.
        /// </summary>
        private void RemoveConnectionRequestFromHost(string MachineID)
        {
            if (!string.IsNullOrEmpty(MachineID))
            {
                string messagetosend = string.Empty;
                // For sub-users the REMOVE_HOST details also carry host_owner set to strParent_PT.
                // Otherwise only machine_id is sent. Example: MachineID "M1" for a non-sub-user
                // gives details {"machine_id":"M1"}.
                if (RPCApp.IsSubUser)
                {
                    messagetosend = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + MachineID.ToString() + "\",\"host_owner\":\"" + strParent_PT + "\" }}";
                    RPCSuiteLog.WriteLogFile("^^^ RemoveHostString - Subuser [" + messagetosend + "]");
                }
                else
                {
                    messagetosend = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + MachineID.ToString() + "\"}}";
                    RPCSuiteLog.WriteLogFile("^^^ RemoveHostString  [" + messagetosend + "]");
                }
                string messagetosendBroadcast = string.Empty;
                try
                {
                    // The {n} tokens are not string.Format slots; the Replace calls below swap
                    // them as plain text, which is why literal JSON braces can sit beside them.
                    messagetosendBroadcast = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{2}\",\"to_username\":\"{3}\" ,message_details:{\"type\":\"HostRemoved\",\"hostdesc\":\"{0}\",\"machine_id\":\"{1}\",\"host_owner\":\"{4}\"}}";
                }
                catch (Exception exep)
                {
                    RPCSuiteLog.WriteLogFile("Exception while broadcasting [" + exep.ToString() + "]");
                }
               
                // to_username is filled from the AT entry stored under the current username, not
                // from a clicked item's topic as in ContextMenuRemove_Click.
                string UserName = ini.Read("Username", "DesktopIconClick");
                string topicToSend = ini.Read(UserName, "AT");

                // In this path {0}, {1} and {2} all receive MachineID. Example: MachineID "M1"
                // gives to_machine_id, hostdesc and machine_id all equal to "M1", and host_owner
                // takes strParent_PT.
                messagetosendBroadcast = messagetosendBroadcast.Replace("{2}", MachineID);
                messagetosendBroadcast = messagetosendBroadcast.Replace("{3}", topicToSend);
                messagetosendBroadcast = messagetosendBroadcast.Replace("{0}", MachineID);
                messagetosendBroadcast = messagetosendBroadcast.Replace("{1}", MachineID);
                messagetosendBroadcast = messagetosendBroadcast.Replace("{4}", strParent_PT);

                // Both messages are written under the logged-in username before the event is set,
                // so they are already in the ini file when EVENT_REMOVE_HOST is raised.
                ini.Write(ini.Read("Username", "DesktopIconClick"), messagetosend, "Remove Host");
                ini.Write(ini.Read("Username", "DesktopIconClick"), messagetosendBroadcast, "Remove Host Broadcast");
                RPCSuiteLog.WriteLogFile("^^^ BroadcastMsg  [" + messagetosendBroadcast + "]");
                // The topic entry is written as an empty string for non-IsSubAdmin users, so a
                // topic left from an earlier removal is overwritten rather than reused.
                if (App.IsSubAdmin)
                {
                    ini.Write(ini.Read("Username", "DesktopIconClick"), ContextMenuClickedItem.UserTopic, "Remove Host Topic");
                }
                else
                {
                    ini.Write(ini.Read("Username", "DesktopIconClick"), "", "Remove Host Topic");
                }

                // Only raises the event; this method opens no connection and sends nothing itself.
                SetGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_REMOVE_HOST);
                RPCSuiteLog.WriteLogFile("Remove Host event set");
            }
        }
        /// <summary>
        /// Removes the right-clicked host held in ContextMenuClickedItem after a confirmation
        /// dialog. It returns at once when ShowNetWorkErrorWindow reports false. Accounts with
        /// AccountStatus "S", or with FreeTrailDays "0" under the current username, skip the
        /// removal and get the upgrade box at the end instead.
        /// </summary>
        private void ContextMenuRemove_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            string AccType = string.Empty;
            AccType = ini.Read("AccountStatus", "General Settings");
            string trialdays = string.Empty;
            trialdays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

            // Worked cases: AccountStatus "P" with FreeTrailDays "5" enters the removal branch.
            // AccountStatus "S" makes both tests false and falls to the upgrade box. An empty
            // AccountStatus enters, but FreeTrailDays "0" still falls through.
            if ((AccType != "S") || (string.IsNullOrEmpty(AccType)))
            {
                if (trialdays != "0")
                {
                    // The wait cursor stays set until the resets after the catch blocks; the
                    // UnauthorizedAccessException path also resets it itself.
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        // If the user declines, no removal step below runs. Only the plan-based
                        // tray menu update after this if block still runs.
                        if (ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.Wish_Close_Service, 3, ObriTo.Properties.strings.Reslove_Ser_Req))
                        {                        

                            ServerCommunicator comm = new ServerCommunicator();
                            if (comm != null)
                            {
                                 string res = "";

                                // Hosts in MOVEDINGROUP status skip the server-side delete. res
                                // then stays empty and is logged that way below.
                                if (ContextMenuClickedItem.MachineStatus != (int)MachineStatus.MOVEDINGROUP)
                                {
                                 // DeleteHostInfo reports its outcome through res, which is only
                                 // logged; the local removal continues whatever res holds.
                                 comm.DeleteHostInfo(this.ContextMenuClickedItem.MachineID, this.m_viewerUsername, this.m_viewerPassword, this.ContextMenuClickedItem.ConnectionID, strParent_PT, ref res);
                                }
                                // Only items whose SelfComputer value is Collapsed are removed
                                // from the local lists; any other item keeps its place.
                                if (ContextMenuClickedItem.SelfComputer == System.Windows.Visibility.Collapsed)
                                {
                                    // CompleteHostList and the viewer's ComleteListViewer are
                                    // pruned with the same test so the two lists stay in step. The
                                    // clicked ConnectionID is trimmed before the exact comparison.
                                    CompleteHostList.RemoveAll(x => x.ConnectionID == (ContextMenuClickedItem as HostListData).ConnectionID.Trim());
                                    m_rpcViewer.ComleteListViewer.RemoveAll(x => x.ConnectionID == (ContextMenuClickedItem as HostListData).ConnectionID.Trim());                                   
                                    // When the last host is gone, the online, in-session and
                                    // offline lists are emptied and the cached list files for this
                                    // login are deleted.
                                    if (CompleteHostList.Count <= 0)                                   
                                    {
                                        // This flag stays true until CompleteListCloseTimer_Reset
                                        // clears it on the timer's tick about one second later.
                                        bCompleteListCount = true;
                                        OnlineList.Clear();
                                        InsessionList.Clear();
                                        OfflineList.Clear();
                                        try
                                        {
                                            // Controller.Text is set, then a layout pass is forced
                                            // on the main window so the change applies before the
                                            // file work continues.
                                            Controller.Text = "7";
                                            System.Windows.Application.Current.MainWindow.UpdateLayout();
                                            string loginId = ini.Read("Username", "DesktopIconClick");
                                            // The cache file name is the Base64 of the UTF-8 login
                                            // name. Example: login "ab" gives "YWI=", so the files
                                            // are App.dataPath + "YWI=.rpc" and App.dataPath +
                                            // "YWI=.rpc_inc".
                                            string encodedCompleteFile = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(loginId));
                                            if (System.IO.File.Exists(App.dataPath + encodedCompleteFile + ".rpc"))
                                            {

                                                // Each delete has its own try, so a failure on the
                                                // .rpc file still lets the .rpc_inc file be tried.
                                                try
                                                {
                                                    System.IO.File.Delete(App.dataPath + encodedCompleteFile + ".rpc");
                                                }
                                                catch (Exception excep)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Exception while deleting .rpc file [" + excep.ToString() + "]");
                                                }
                                            }
                                            if (System.IO.File.Exists(App.dataPath + encodedCompleteFile + ".rpc_inc"))
                                            {

                                                try
                                                {
                                                    System.IO.File.Delete(App.dataPath + encodedCompleteFile + ".rpc_inc");
                                                }
                                                catch (Exception excep)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Exception while deleting .rpc_inc file [" + excep.ToString() + "]");
                                                }
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ Resolved connection [" + e1.ToString() + "]");
                                        }
                                        
                                        // The timer is created once and kept in a field. Each time
                                        // the list empties, it is given a 1000 ms interval and
                                        // enabled.
                                        if (CompleteListCloseTimer == null)
                                        {
                                            CompleteListCloseTimer = new DispatcherTimer();
                                        }
                                        CompleteListCloseTimer.Interval = TimeSpan.FromMilliseconds(1000);
                                        CompleteListCloseTimer.IsEnabled = true;
                                        CompleteListCloseTimer.Tick += new EventHandler(this.CompleteListCloseTimer_Reset);
                                    }
                                }
                                // TryGetValue leaves 0 when the connection has no recorded viewer
                                // process, and 0 is treated as nothing to kill.
                                int killProcess = 0;
                                ViewerProcessIdForHostsDictionary.TryGetValue(ContextMenuClickedItem.ConnectionID, out killProcess);
                                if (killProcess != 0)
                                {
                                    try
                                    {
                                        // The entry is removed before the kill, so it is gone even
                                        // when KillProcessByID throws; that exception is
                                        // swallowed.
                                        ViewerProcessIdForHostsDictionary.Remove(ContextMenuClickedItem.ConnectionID);
                                        KillProcessByID(killProcess, false);
                                    }
                                    catch (Exception K) { }
                                }
                                // Drops the host from the set of online hosts still trying to
                                // connect; the guard keeps an absent key from mattering.
                                if (OnlineHoststryingConnection.ContainsKey(ContextMenuClickedItem.ConnectionID))
                                {
                                    OnlineHoststryingConnection.Remove(ContextMenuClickedItem.ConnectionID);
                                }
                                // With no host left trying to connect, updatingConnectionStatus is
                                // cleared.
                                if (OnlineHoststryingConnection.Count == 0)
                                {
                                    this.updatingConnectionStatus = false;
                                }
                                RPCSuiteLog.WriteLogFile("REMOVE result: " + res);

                            }

                            // Without a MachineID no message can be addressed, so the host list is
                            // refreshed instead.
                            if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
                            {
                                string messagetosend = string.Empty;
                                // Same shape as in RemoveConnectionRequestFromHost: host_owner is
                                // added only for sub-users.
                                if (RPCApp.IsSubUser)
                                {
                                    messagetosend = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + ContextMenuClickedItem.MachineID.ToString() + "\",\"host_owner\":\"" + strParent_PT + "\" }}";
                                }
                                else
                                {
                                    messagetosend = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + ContextMenuClickedItem.MachineID.ToString() + "\"}}";
                                }
                              

                                string messagetosendBroadcast = string.Empty;
                                try
                                {
                                    messagetosendBroadcast = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{2}\",\"to_username\":\"{3}\" ,message_details:{\"type\":\"HostRemoved\",\"hostdesc\":\"{0}\",\"machine_id\":\"{1}\",\"host_owner\":\"{4}\"}}";
                                }
                                catch (Exception exep)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while broadcasting [" + exep.ToString() + "]");
                                }
                                
                                // Unlike RemoveConnectionRequestFromHost, {0} (hostdesc) takes the
                                // ConnectionID and {3} takes the clicked item's UserTopic.
                                // Example: MachineID "M1", ConnectionID "C1" and UserTopic "T"
                                // give to_machine_id "M1", to_username "T", hostdesc "C1" and
                                // machine_id "M1".
                                messagetosendBroadcast = messagetosendBroadcast.Replace("{2}", ContextMenuClickedItem.MachineID);
                                messagetosendBroadcast = messagetosendBroadcast.Replace("{3}", ContextMenuClickedItem.UserTopic);
                                messagetosendBroadcast = messagetosendBroadcast.Replace("{4}", strParent_PT);
                                messagetosendBroadcast = messagetosendBroadcast.Replace("{0}", ContextMenuClickedItem.ConnectionID);
                                messagetosendBroadcast = messagetosendBroadcast.Replace("{1}", ContextMenuClickedItem.MachineID);

                                // The messages are written to the ini file here and read back
                                // below before sending, so the text sent is exactly what the ini
                                // file holds.
                                ini.Write(ini.Read("Username", "DesktopIconClick"), messagetosend, "Remove Host");
                                ini.Write(ini.Read("Username", "DesktopIconClick"), messagetosendBroadcast, "Remove Host Broadcast");
                                // IsSubAdmin users store the clicked item's UserTopic for the
                                // background send below. Everyone else stores an empty topic.
                                if (App.IsSubAdmin)
                                {
                                    ini.Write(ini.Read("Username", "DesktopIconClick"), ContextMenuClickedItem.UserTopic, "Remove Host Topic");
                                }
                                else
                                {
                                    ini.Write(ini.Read("Username", "DesktopIconClick"), "", "Remove Host Topic");
                                }

                                // The web updates are best-effort. A failed call is only logged,
                                // and none of them stops the WebSocket or background send that
                                // follows.
                                try
                                {
                                    // at1 comes from the ViewerAT entry and is sent as token.
                                    // topicToSend is the AT value stored under the current
                                    // username and is sent as proxy_topic.
                                    string at1 = ini.Read("ViewerAT", "AT");
                                    string UserName = ini.Read("Username", "DesktopIconClick");
                                    string topicToSend = ini.Read(UserName, "AT");
                                    string url1 = "https://web1.helpdesk-service.example/rpchd/api/helpdesk/resolveSQ";
                                    string result2 = string.Empty;
                                    // Form body, URL-encoded field by field. Example: topic "t 1",
                                    // token "x" and MachineID "M1" give
                                    // proxy_topic=t+1&token=x&connectionId=M1.
                                    string datatoPost = "proxy_topic=" + HttpUtility.UrlEncode(topicToSend)
                                    + "&token=" + HttpUtility.UrlEncode(at1) + "&connectionId=" + HttpUtility.UrlEncode(ContextMenuClickedItem.MachineID);
                                    if (ExecuteURL(url1, ref result2, datatoPost, "POST"))
                                    {
                                        RPCSuiteLog.WriteLogFile("web update for Reslove Connection success: " + result2);
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("web update for Resolve Connection failed: " + result2);
                                    }
                                    // The second resolve endpoint has its own try, so its failure
                                    // does not skip the delete_host_info call. result2 is passed
                                    // again by ref to this call and to the one below.
                                    try
                                    {
                                        string updateSQ = "https://web1.helpdesk-service.example/helpdesk-api/api/resolveSQ";
                                        if (ExecuteURL(updateSQ, ref result2, datatoPost, "POST"))
                                        {
                                            RPCSuiteLog.WriteLogFile("New web API update for Reslove Connection success: " + result2);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("New web API update for Resolve Connection failed: " + result2);
                                        }
                                    }
                                    catch (Exception apiEx)
                                    {
                                        RPCSuiteLog.WriteLogFile("exception updating New web API with Relove Connection: " + apiEx.ToString());
                                    }

                                    // This GET carries the token and the MachineID in the query
                                    // string, with action=4 passed as written.
                                    string url2 = "https://www1.helpdesk-service.example/cgi-bin/helpdesk/v1/delete_host_info.cgi?token=" + at1 +
                                                  "&action=4&host_description=" + ContextMenuClickedItem.MachineID;
                                    if (ExecuteURL(url2, ref result2, "", "GET"))
                                    {
                                        RPCSuiteLog.WriteLogFile("web update for delete_host_info success: " + result2);
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("web update for delete_host_info failed: " + result2);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("exception updating web with Relove Connection: " + ex.ToString());
                                }

                                // The messages are read back from the entries just written under
                                // the logged-in username.
                                string removeHostMessage = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host");
                                string removeHostMessagebroadcast = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Broadcast");

                                // Non-IsSubAdmin users send both messages over the host-list
                                // WebSocket, REMOVE_HOST first and the broadcast second. When that
                                // socket is null nothing is sent and only a log line records it.
                                if (!App.IsSubAdmin)
                                {
                                    if (webSockForHostList != null)
                                    {
                                        webSockForHostList.SendData(removeHostMessage);
                                        webSockForHostList.SendData(removeHostMessagebroadcast);
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Unable to remove, try after some time");
                                    }
                                }
                                else // super admin login
                                {
                                    // IsSubAdmin users send through LaunchWBForSuperAdmin on a new
                                    // thread, so the click handler does not wait for it. The
                                    // thread reads the stored topic from the ini file and uses the
                                    // two message strings captured here. It does not use
                                    // ContextMenuClickedItem, which is set to null before the
                                    // handler returns.
                                    new Thread(() =>
                                    {
                                        try
                                        {
                                            string topic = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Topic");
                                            bool connectingMessageToHost = LaunchWBForSuperAdmin(topic, removeHostMessagebroadcast, removeHostMessage);
                                            if (!connectingMessageToHost)
                                            {
                                                RPCSuiteLog.WriteLogFile("Coudn't remove Host");
                                            }
                                        }
                                        catch (Exception threadEx)
                                        {
                                            RPCSuiteLog.WriteLogFile("Remove Host Exception for pseudo-admin: " + threadEx.ToString());
                                        }
                                    }).Start();
                                }
                                RPCSuiteLog.WriteLogFile("Remove Host event set");
                            }
                            else
                            {
                                // With no MachineID, the only action is a host-list refresh
                                // through the refresh button's handler.
                                refreshButton_Click(null, null);
                            }
                        }
                        // Runs whether or not the removal was confirmed. Free User plans with
                        // Login "true" get the tray upgrade menu; every other case has the tray
                        // separator hidden.
                        if (ini.Read("PlanType", "General Settings") == "Free User")
                        {
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                ShowUpgradeMenu();
                            }
                            else
                                HideSeparatorMenu();
                        }
                        else
                            HideSeparatorMenu();
                        
                    }
                    catch (UnauthorizedAccessException ae)
                    {
                        // Only the cursor is reset here. ContextMenuClickedItem is still cleared
                        // after the try.
                        RPCSuiteLog.WriteLogFile("REMOVE Exception: " + ae.Message);

                        Mouse.OverrideCursor = null;
                    }
                    catch (Exception)
                    {
                        // Any other exception makes the handler ask again and rerun the whole
                        // removal. This rerun posts to the first resolve endpoint and calls
                        // delete_host_info, but not the second resolve endpoint.
                        try
                        {
                            if (ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.Wish_Close_Service, 3, ObriTo.Properties.strings.Reslove_Ser_Req))
                            {
                              
                                ServerCommunicator comm = new ServerCommunicator();
                                if (comm != null)
                                {
                                    string res = "";

                                    // As in the first attempt, MOVEDINGROUP hosts skip the server
                                    // delete.
                                    if (ContextMenuClickedItem.MachineStatus != (int)MachineStatus.MOVEDINGROUP)
                                    {
                                        comm.DeleteHostInfo(this.ContextMenuClickedItem.MachineID, this.m_viewerUsername, this.m_viewerPassword, this.ContextMenuClickedItem.ConnectionID, strParent_PT, ref res);
                                    }
                                    if (ContextMenuClickedItem.SelfComputer == System.Windows.Visibility.Collapsed)
                                    {
                                        // Same list pruning, cache-file deletion and timer start
                                        // as the first attempt.
                                        CompleteHostList.RemoveAll(x => x.ConnectionID == (ContextMenuClickedItem as HostListData).ConnectionID.Trim());
                                        m_rpcViewer.ComleteListViewer.RemoveAll(x => x.ConnectionID == (ContextMenuClickedItem as HostListData).ConnectionID.Trim());
                                        if (CompleteHostList.Count <= 0)
                                        {
                                            bCompleteListCount = true;
                                            OnlineList.Clear();
                                            InsessionList.Clear();
                                            OfflineList.Clear();
                                            try
                                            {
                                                Controller.Text = "7";
                                                System.Windows.Application.Current.MainWindow.UpdateLayout();
                                                string loginId = ini.Read("Username", "DesktopIconClick");
                                                string encodedCompleteFile = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(loginId));

                                                // Same Base64 file name as the first attempt, e.g.
                                                // login "ab" gives App.dataPath + "YWI=.rpc".
                                                if (System.IO.File.Exists(App.dataPath + encodedCompleteFile + ".rpc"))
                                                {

                                                    try
                                                    {
                                                        System.IO.File.Delete(App.dataPath + encodedCompleteFile + ".rpc");
                                                    }
                                                    catch (Exception excep)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Exception while deleting .rpc file [" + excep.ToString() + "]");
                                                    }
                                                }
                                                if (System.IO.File.Exists(App.dataPath + encodedCompleteFile + ".rpc_inc"))
                                                {

                                                    try
                                                    {
                                                        System.IO.File.Delete(App.dataPath + encodedCompleteFile + ".rpc_inc");
                                                    }
                                                    catch (Exception excep)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Exception while deleting .rpc_inc file [" + excep.ToString() + "]");
                                                    }
                                                }
                                            }
                                            catch (Exception e1)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ Resolved connection [" + e1.ToString() + "]");
                                            }
                                            
                                            if (CompleteListCloseTimer == null)
                                            {
                                                CompleteListCloseTimer = new DispatcherTimer();
                                            }
                                            CompleteListCloseTimer.Interval = TimeSpan.FromMilliseconds(1000);
                                            CompleteListCloseTimer.IsEnabled = true;
                                            CompleteListCloseTimer.Tick += new EventHandler(this.CompleteListCloseTimer_Reset);
                                        }
                                    }
                                    // Same kill-and-forget handling of the recorded viewer process
                                    // as the first attempt.
                                    int killProcess = 0;
                                    ViewerProcessIdForHostsDictionary.TryGetValue(ContextMenuClickedItem.ConnectionID, out killProcess);
                                    if (killProcess != 0)
                                    {
                                        try
                                        {
                                            ViewerProcessIdForHostsDictionary.Remove(ContextMenuClickedItem.ConnectionID);
                                            KillProcessByID(killProcess, false);
                                        }
                                        catch (Exception K) { }
                                    }
                                    if (OnlineHoststryingConnection.ContainsKey(ContextMenuClickedItem.ConnectionID))
                                    {
                                        OnlineHoststryingConnection.Remove(ContextMenuClickedItem.ConnectionID);
                                    }
                                    if (OnlineHoststryingConnection.Count == 0)
                                    {
                                        this.updatingConnectionStatus = false;
                                    }
                                    RPCSuiteLog.WriteLogFile("REMOVE result: " + res);
                                }

                                // An empty MachineID again falls back to a host-list refresh.
                                if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
                                {
                                    string messagetosend = string.Empty;
                                    if (RPCApp.IsSubUser)
                                    {
                                        messagetosend = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + ContextMenuClickedItem.MachineID.ToString() + "\",\"host_owner\":\"" + strParent_PT + "\" }}";
                                    }
                                    else
                                    {
                                        messagetosend = "{\"message_type\":\"REMOVE_HOST\",details: {\"machine_id\":\"" + ContextMenuClickedItem.MachineID.ToString() + "\"}}";
                                    }

                                    string messagetosendBroadcast = string.Empty;
                                    try
                                    {
                                        messagetosendBroadcast = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{2}\",\"to_username\":\"{3}\" ,message_details:{\"type\":\"HostRemoved\",\"hostdesc\":\"{0}\",\"machine_id\":\"{1}\",\"host_owner\":\"{4}\"}}";
                                    }
                                    catch (Exception exep)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception while broadcasting [" + exep.ToString() + "]");
                                    }
                                    
                                    // Same placeholder mapping as the first attempt: ConnectionID
                                    // goes into hostdesc, and UserTopic goes into to_username.
                                    messagetosendBroadcast = messagetosendBroadcast.Replace("{2}", ContextMenuClickedItem.MachineID);
                                    messagetosendBroadcast = messagetosendBroadcast.Replace("{3}", ContextMenuClickedItem.UserTopic);
                                    messagetosendBroadcast = messagetosendBroadcast.Replace("{4}", strParent_PT);
                                    messagetosendBroadcast = messagetosendBroadcast.Replace("{0}", ContextMenuClickedItem.ConnectionID);
                                    messagetosendBroadcast = messagetosendBroadcast.Replace("{1}", ContextMenuClickedItem.MachineID);

                                    ini.Write(ini.Read("Username", "DesktopIconClick"), messagetosend, "Remove Host");
                                    ini.Write(ini.Read("Username", "DesktopIconClick"), messagetosendBroadcast, "Remove Host Broadcast");
                                    if (App.IsSubAdmin)
                                    {
                                        ini.Write(ini.Read("Username", "DesktopIconClick"), ContextMenuClickedItem.UserTopic, "Remove Host Topic");
                                    }
                                    else
                                    {
                                        ini.Write(ini.Read("Username", "DesktopIconClick"), "", "Remove Host Topic");
                                    }

                                    try
                                    {
                                        string at1 = ini.Read("ViewerAT", "AT");
                                        string UserName = ini.Read("Username", "DesktopIconClick");
                                        string topicToSend = ini.Read(UserName, "AT");
                                        string url1 = "https://web1.helpdesk-service.example/rpchd/api/helpdesk/resolveSQ";
                                        string result2 = string.Empty;
                                        // Same URL-encoded form body as the first attempt, sent to
                                        // the first resolve endpoint only.
                                        string datatoPost = "proxy_topic=" + HttpUtility.UrlEncode(topicToSend)
                                        + "&token=" + HttpUtility.UrlEncode(at1) + "&connectionId=" + HttpUtility.UrlEncode(ContextMenuClickedItem.MachineID);
                                        if (ExecuteURL(url1, ref result2, datatoPost, "POST"))
                                        {
                                            RPCSuiteLog.WriteLogFile("web update for Reslove Connection success: " + result2);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("web update for Resolve Connection failed: " + result2);
                                        }

                                        string url2 = "https://www1.helpdesk-service.example/cgi-bin/helpdesk/v1/delete_host_info.cgi?token=" + at1 +
                                                      "&action=4&host_description=" + ContextMenuClickedItem.MachineID;
                                        if (ExecuteURL(url2, ref result2, "", "GET"))
                                        {
                                            RPCSuiteLog.WriteLogFile("web update for delete_host_info success: " + result2);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("web update for delete_host_info failed: " + result2);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("exception updating web with Relove Connection: " + ex.ToString());
                                    }

                                    string removeHostMessage = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host");
                                    string removeHostMessagebroadcast = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Broadcast");

                                    // Same split as the first attempt: WebSocket for
                                    // non-IsSubAdmin users, a background thread for IsSubAdmin
                                    // users.
                                    if (!App.IsSubAdmin)
                                    {
                                        if (webSockForHostList != null)
                                        {
                                            webSockForHostList.SendData(removeHostMessage);
                                            webSockForHostList.SendData(removeHostMessagebroadcast);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("Unable to remove, try after some time");
                                        }
                                    }
                                    else // super admin login
                                    {
                                        // The thread uses only the captured message strings and
                                        // the ini topic, so clearing ContextMenuClickedItem below
                                        // does not affect it.
                                        new Thread(() =>
                                        {
                                            try
                                            {
                                                string topic = ini.Read(ini.Read("Username", "DesktopIconClick"), "Remove Host Topic");
                                                bool connectingMessageToHost = LaunchWBForSuperAdmin(topic, removeHostMessagebroadcast, removeHostMessage);
                                                if (!connectingMessageToHost)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Coudn't remove Host");
                                                }
                                            }
                                            catch (Exception exep)
                                            {
                                                RPCSuiteLog.WriteLogFile("Remove Host Exception for pseudo-admin: " + exep.ToString());
                                            }
                                        }).Start();
                                    }
                                    RPCSuiteLog.WriteLogFile("Remove Host event set");
                                }
                                else
                                {
                                    refreshButton_Click(null, null);
                                }
                            }
                            // The tray menu update runs here too, whether or not the second prompt
                            // was confirmed.
                            if (ini.Read("PlanType", "General Settings") == "Free User")
                            {
                                if (ini.Read("Login", "DesktopIconClick") == "true")
                                {
                                    ShowUpgradeMenu();
                                }
                                else
                                    HideSeparatorMenu();
                            }
                            else
                                HideSeparatorMenu();
                        }
                        catch (Exception ee)
                        {
                            // If the rerun also throws, the error is logged and a message box
                            // shows the Unable_Delete_CompInfo text; nothing is retried again.
                            RPCSuiteLog.WriteLogFile("error: " + ee.ToString());
                            ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(null, ObriTo.Properties.strings.Unable_Delete_CompInfo, 1, "HelpDesk Confirmation");
                        }
                        Mouse.OverrideCursor = null;
                    }
                    // Reached after normal completion or after either catch, so the next
                    // context-menu action starts with no clicked item and the normal cursor.
                    ContextMenuClickedItem = null;
                    Mouse.OverrideCursor = null;
                    return;
                }
            }
            // Reached for AccountStatus "S" or FreeTrailDays "0". The main window is dimmed to 0.3
            // opacity while the modal upgrade box is open and restored to 1.0 when it closes.
            upgradeBox = new UpgradeBox(this);
            upgradeBox.Owner = this;
            upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Opacity = 0.3;
            upgradeBox.ShowDialog();
            // The box's own opacity is reset only if the field still holds a box after ShowDialog
            // returns.
            if (upgradeBox != null)
            {
                upgradeBox.Opacity = 1.0;
            }
            this.Opacity = 1.0;
        }
        #endregion RemovingHostFromViewer

        /// <summary>
        /// Tick handler attached to CompleteListCloseTimer. It clears bCompleteListCount, which
        /// ContextMenuRemove_Click sets when the last host is removed.
        /// </summary>
        private void CompleteListCloseTimer_Reset(object sender, EventArgs e)
        {
            this.bCompleteListCount = false;
        }
        #region EventsForUIElements

        /// <summary>
        /// Enter submits the login through LoginButton_Click unless focusKeyDownUsername is set. In
        /// that case the key press only clears the flag, so the next Enter logs in.
        /// </summary>
        private void password_KeyDown(object sender, KeyEventArgs e)
        {
            if (!focusKeyDownUsername)
            {
                if (e.Key == Key.Enter || (e.Key == Key.Enter))
                {
                    e.Handled = true;
                    this.LoginButton_Click(null, null);
                }  
            }
            else
            {
                focusKeyDownUsername = false;
            }
        }

        /// <summary>
        /// Every edit of the username box rebuilds the suggestion popup.
        /// </summary>
        private void username_TextChanged(object sender, TextChangedEventArgs e)
        {
            IntellisenseForUsername();
        }

        /// <summary>
        /// Fills the username suggestion popup from StoredUsernameCompleteList. It reads the SSO
        /// field when bSSOLogin is set and the normal field otherwise. Empty input shows the whole
        /// stored list, and other input shows the entries that start with the trimmed text. The
        /// popup is hidden when nothing matches, when no names are stored, or when neither login
        /// grid is visible.
        /// </summary>
        private void IntellisenseForUsername()
        {
            // Clears any old login error and the previous matches before they are rebuilt, then
            // refreshes the popup so it no longer shows stale items.
            this.LoginErrorText.Text = string.Empty;
            StoredUsernameSearchList.Clear();
            UsernameIntellisense.Items.Refresh();

            if (!bSSOLogin)
            {
                if (this.username.Text.Trim() == string.Empty)
                {
                    // With empty input and no stored names there is nothing to suggest.
                    if (StoredUsernameCompleteList.Count < 1)
                    {
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                        return;
                    }
                    else
                    {
                        if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                        {
                            UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                            if (UsernameIntellisense.Visibility != Visibility.Visible)
                            {
                                // The selection is reset to the first entry only when the popup is
                                // just opening, so an already open popup keeps the user's current
                                // choice.
                                UsernameIntellisense.SelectedIndex = 0;
                            }
                            UsernameIntellisense.Items.Refresh();
                            UsernameIntellisense.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            UsernameIntellisense.Visibility = Visibility.Hidden;
                        }
                        return;
                    }
                }

                foreach (string s in StoredUsernameCompleteList)
                {
                    // The prefix test is case-sensitive. Example: stored "alpha", "alpine" and
                    // "beta" with typed " al " yield alpha and alpine, while typed "Al" yields
                    // nothing and hides the popup.
                    if (s.StartsWith(this.username.Text.Trim()))
                    {
                        StoredUsernameSearchList.Add(s);
                    }
                }

                if (StoredUsernameSearchList.Count < 1)
                {
                    UsernameIntellisense.Visibility = Visibility.Hidden;
                    return;
                }
                else
                {
                    // Matches are shown only while a login grid is visible, so typing elsewhere
                    // never pops the list over other content.
                    if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                        UsernameIntellisense.Items.Refresh();
                        UsernameIntellisense.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                    }
                    return;
                }
            }
            else
            {
                // Same logic as the branch above, but reading ssousername instead of username.
                if (this.ssousername.Text.Trim() == string.Empty)
                {
                    if (StoredUsernameCompleteList.Count < 1)
                    {
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                        return;
                    }
                    else
                    {
                        if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                        {
                            UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                            if (UsernameIntellisense.Visibility != Visibility.Visible)
                            {
                                UsernameIntellisense.SelectedIndex = 0;
                            }
                            UsernameIntellisense.Items.Refresh();
                            UsernameIntellisense.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            UsernameIntellisense.Visibility = Visibility.Hidden;
                        }
                        return;
                    }
                }

                foreach (string s in StoredUsernameCompleteList)
                {
                    // Same case-sensitive prefix match against the trimmed SSO username.
                    if (s.StartsWith(this.ssousername.Text.Trim()))
                    {
                        StoredUsernameSearchList.Add(s);
                    }
                }

                if (StoredUsernameSearchList.Count < 1)
                {
                    UsernameIntellisense.Visibility = Visibility.Hidden;
                    return;
                }
                else
                {
                    if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                        UsernameIntellisense.Items.Refresh();
                        UsernameIntellisense.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Editing the password clears any earlier login error text.
        /// </summary>
        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.LoginErrorText.Text = string.Empty;
        }

   
     
        /// <summary>
        /// Hover feedback for the forgot-password label: a hand cursor and the hover color. It is
        /// skipped while the window's cursor is Wait.
        /// </summary>
        private void ForgotPasswordButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Color orange = (Color)ColorConverter.ConvertFromString("#145F8E");
            // this.Cursor is the window's own Cursor property, not the Mouse.OverrideCursor value
            // set elsewhere in this file.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                (sender as Label).Foreground = new SolidColorBrush(orange);
            }
        }

        /// <summary>
        /// Clears the cursor override and restores the label's normal color on leave, again only
        /// when the window's cursor is not Wait.
        /// </summary>
        private void ForgotPasswordButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Color orange = (Color)ColorConverter.ConvertFromString("#358db3");
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
                (sender as Label).Foreground = new SolidColorBrush(orange);
            }
        }

        /// <summary>
        /// Highlights a logout menu label on hover; the handler expects its sender to be a Label.
        /// The leave handler below removes the highlight.
        /// </summary>
        private void LogoutMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = Brushes.LightBlue;
        }

        private void LogoutMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = Brushes.Transparent;
        }

        /// <summary>
        /// A click on the window removes any context menu assigned to it and hides the username
        /// popup. While Intellisense is set, one such event is ignored for hiding, and the flag is
        /// cleared instead.
        /// </summary>
        private void MainScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ContextMenu = null;
            if (!Intellisense)
            {
                if (this.UsernameIntellisense.Visibility == Visibility.Visible)
                {
                    this.UsernameIntellisense.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Intellisense = false;
            }
        }

        /// <summary>
        /// Same one-shot Intellisense handling as the mouse-down handler, applied when the window
        /// receives focus.
        /// </summary>
        private void MainScreen_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!Intellisense)
            {
                if (this.UsernameIntellisense.Visibility == Visibility.Visible)
                {
                    this.UsernameIntellisense.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Intellisense = false;
            }           
        }



        /// <summary>
        /// Forwards to the tray icon, which must already have been created by
        /// LaunchNotifyIconForTray.
        /// </summary>
        public void HideCalvaBexTrayBtn()
        {
            notifyIcon.HideOpenCalvaBexButton();
        }

        /// <summary>
        /// Calls notifyIcon directly, so the tray icon must exist; ContextMenuRemove_Click calls
        /// this for Free User plans with Login "true".
        /// </summary>
        public void ShowUpgradeMenu()
        {
            notifyIcon.ShowUpgradeMenu();
        }
        /// <summary>
        /// Does nothing when no tray icon exists yet, and logs any exception instead of passing it
        /// to the caller.
        /// </summary>
        public void HideSeparatorMenu()
        {
            try
            {
                if (notifyIcon != null)
                {
                    notifyIcon.HideSeparator();
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception in HideSeprator:" + e.ToString());
            }
            }

        /// <summary>
        /// Creates the tray icon on the first call and on later calls only shows its open button
        /// and separator again. The variant depends on whether the RPC service is running and then
        /// on ini flags or on ViewerLoggedIn.
        /// </summary>
        public void LaunchNotifyIconForTray()
        {
            if (IsRPCServiceRunning())
            {               
                if (notifyIcon == null)
                {
                    // Example: InSession "1" with InstantInSession "0" gives SPLWithInSession.
                    // InstantInSession "1", or any InSession other than "1", gives
                    // SPLWithoutInSession.
                    if (ini.Read("InSession", "General Settings") == "1" && ini.Read("InstantInSession", "General Settings") != "1")
                    {

                        notifyIcon = new NotifyIcon(this, NotifyIcon.Variant.SPLWithInSession);
                    }
                    else
                    {
                        notifyIcon = new NotifyIcon(this, NotifyIcon.Variant.SPLWithoutInSession);
                    }
                    // Handlers are attached only when the icon is created, so repeated calls never
                    // subscribe them twice.
                    notifyIcon.openEvent += new EventHandler(OpenCalvaBexFromTray);
                    notifyIcon.PreferenceRPCEvent += new EventHandler(PreferenceFromTray);
                    notifyIcon.SendErrorRPCEvent += new EventHandler(FeedbackFromTray);          
                    notifyIcon.closeEvent += new EventHandler(CloseApplication);
                    notifyIcon.UpdateEvent += new EventHandler(CheckForUpdateFromTray);  
                }
                else
                {
                    notifyIcon.ShowOpenCalvaBexButton();
                    notifyIcon.ShowSeparator();
                }
                    
            }
            else
            {
                 if (notifyIcon == null)
                {
                    // Without the service running, a logged-in viewer gets the RPCService variant,
                    // and otherwise the NoLoginUserNotifyIcon variant is used.
                    if (ViewerLoggedIn)
                    {
                        notifyIcon = new NotifyIcon(this, NotifyIcon.Variant.RPCService); 
                    } else
                    {
                        notifyIcon = new NotifyIcon(this, NotifyIcon.Variant.NoLoginUserNotifyIcon);
                    }
                     notifyIcon.openEvent += new EventHandler(OpenCalvaBexFromTray);
                     notifyIcon.PreferenceRPCEvent += new EventHandler(PreferenceFromTray);
                     notifyIcon.SendErrorRPCEvent += new EventHandler(FeedbackFromTray);                 
                     notifyIcon.closeEvent += new EventHandler(CloseApplication);
                     notifyIcon.UpdateEvent += new EventHandler(CheckForUpdateFromTray);
                     // An icon created in this branch starts with its separator hidden; a later
                     // call shows it again through the else branch.
                     notifyIcon.HideSeparator();
                }
                else
                {
                    notifyIcon.ShowOpenCalvaBexButton();
                    notifyIcon.ShowSeparator();
                }
            }
        }
        #endregion

       
       
        /// <summary>
        /// Closing this window ends the whole process with exit code 0, including any removal
        /// thread started from ContextMenuRemove_Click that is still running.
        /// </summary>
        private void MainScreen_Closed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
