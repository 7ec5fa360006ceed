/*
 * Implements part of the file-transfer viewer window: reporting session start and end to a web
 * API, batching per-file transfer log records into JSON uploads, and keeping the multi-transfer
 * progress list, header totals and taskbar progress in step. Session values come from App statics
 * and INI files. End-time calls that fail are saved in the INI so that a later call with
 * PreviousUpdateTime set can resend them. Each transfer is keyed by an integer transfer index
 * shared by several size, count and time dictionaries and by the MultipleFTList items. Background
 * work reports through UpdateMultipleTransferUI, which throttles header refreshes onto the UI
 * thread, and through UpdateMultipleTransferEnd, which drops a finished transfer's numbers before
 * totals are recomputed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
//using ObbeZa.RC_License;
using Ninja.WebSockets;
//using WebSocketStatus = WebSocketStatus.WebSocketStatus;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Management;
using System.Reflection;
//using LoggingServices;
using System.Media;
using System.Web;
//using conwarehouse;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged
    {
        #region Common Functions
        /// <summary>
        /// Builds the url-encoded form body for the session start call. INTERNET and FALLBACK
        /// connections report UDP or TCP, depending on bSessionSwitchedToUDP, and take the viewer
        /// address from the INI. Any other connection reports LAN and uses App.ViewerLocalIP.
        /// </summary>
        private string GetSessionStartTimePostData()
        {
            // Settings are read from the INI again on each call, so values written elsewhere
            // during the session are picked up.
            IniFile MyIni = new IniFile("JALVERASettings.ini");

            string username = App.ViewerEmailAddress;
            string ownerTopicID = OwnerTopicID;
            string token = App.token;
            string connected_best_proxy = MyIni.Read("Connected Best Proxy", "General Settings");
            // The host public IP is read from a section named by the host machine ID, so each
            // remote host has its own entry.
            string host_public_ip = MyIni.Read("hostpublicIP", App.hostMacID);
            string viewer_ip = string.Empty;
            string connectionType = string.Empty;

            if (App.connType == ConnectionType.INTERNET 
                || App.connType == ConnectionType.FALLBACK)
            {
                viewer_ip = MyIni.Read("IP", "General Settings");
                RPCFTLog.WriteLogFile("GetSessionStartTimePostData bSessionSwitchedToUDP : " + bSessionSwitchedToUDP.ToString());
                if (bSessionSwitchedToUDP)
                {
                    connectionType = "UDP";
                }
                else
                {
                    connectionType = "TCP";
                }
            }
            else
            {
                viewer_ip = App.ViewerLocalIP;
                connectionType = "LAN";
            }
            // An empty or missing address is replaced with a fixed dotted value, so the field is
            // never sent blank.
            if (string.IsNullOrEmpty(host_public_ip))
            {
                host_public_ip = "1.1.1.1";
            }
            if (string.IsNullOrEmpty(viewer_ip))
            {
                viewer_ip = "1.1.1.1";
            }

            // logtype becomes a field name, not a value. FileTransfer sends ft_log=yes and
            // CommandLine sends cmd_log=yes. Any other module leaves it empty, which produces a
            // pair with an empty key.
            string logtype = string.Empty;
            if (App.ViewerModule == ModuleType.FileTransfer)
            {
                logtype = "ft_log";
            }
            else if (App.ViewerModule == ModuleType.CommandLine)
            {
                logtype = "cmd_log";
            }

            // Only the choice between the two literals depends on App.IsSchedulerHost; the chosen
            // value is sent as is_performance_session.
            string performanceSession = App.IsSchedulerHost ? "6" : "2";
            // start_time and latency are sent empty, username and token_owner both carry
            // OwnerTopicID, and viewer_type is fixed at 1. Keys and values are encoded separately,
            // so an & or = inside an App value cannot split a pair.
            return (HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(ownerTopicID) + "&" +
             HttpUtility.UrlEncode("start_time") + "=" + HttpUtility.UrlEncode("") + "&" +
             HttpUtility.UrlEncode("host_name") + "=" + HttpUtility.UrlEncode(App.decodedhostdesc) + "&" +
             HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
             HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID) + "&" +
             HttpUtility.UrlEncode("host_machine_owner_pt") + "=" + HttpUtility.UrlEncode(App.proxyTopic) + "&" +
             HttpUtility.UrlEncode("host_machine_id") + "=" + HttpUtility.UrlEncode(App.hostMacID) + "&" +
             HttpUtility.UrlEncode("host_public_ip") + "=" + HttpUtility.UrlEncode(host_public_ip) + "&" +
             HttpUtility.UrlEncode("viewer_ip") + "=" + HttpUtility.UrlEncode(viewer_ip) + "&" +
             HttpUtility.UrlEncode("viewer_type") + "=" + HttpUtility.UrlEncode("1") + "&" +
             HttpUtility.UrlEncode("proxy_server") + "=" + HttpUtility.UrlEncode(connected_best_proxy) + "&" +
             HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("") + "&" +
             HttpUtility.UrlEncode(logtype) + "=" + HttpUtility.UrlEncode("yes") + "&" +
             HttpUtility.UrlEncode("connection_type") + "=" + HttpUtility.UrlEncode(connectionType) + "&" +
             HttpUtility.UrlEncode("is_performance_session") + "=" + HttpUtility.UrlEncode(performanceSession)
             );
           
        }

        /// <summary>
        /// Blocks the calling thread for up to 30 seconds until TriggerUpdateSessionStartTimeEvent
        /// signals the named event for this App.uniqueid, from this process or another one using
        /// the same name. It returns silently on timeout, so the caller cannot tell a signal from a
        /// timeout.
        /// </summary>
        private void UpdateSessionStartTimeEvent()
        {
            try
            {
                // Constructing a named handle opens the existing kernel event when one already
                // exists, so the waiter and the trigger meet on the same object whichever runs
                // first.
                EventWaitHandle updateSessionStartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, global::ObbeZa.Common.PredefinedGlobalEvents.EVENT_UPDATE_FT_SESSION_START + App.uniqueid);
                try
                {
                    // Because the event is manual-reset, a Set that happened before this wait
                    // still releases it at once.
                    updateSessionStartEvent.WaitOne(30 * 1000);
                    // Close releases only this handle; the named event lives on while any other
                    // handle to it is open.
                    updateSessionStartEvent.Close();
                }
                catch (Exception ex)
                {
                    updateSessionStartEvent.Close();
                    RPCFTLog.WriteLogFile("Exception @ UpdateSessionStartTimeEvent : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ UpdateSessionStartTimeEvent Outer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Signals the named event that UpdateSessionStartTimeEvent waits on. The event is
        /// manual-reset, so it stays signalled and releases every current and later waiter on that
        /// name.
        /// </summary>
        public void TriggerUpdateSessionStartTimeEvent()
        {
            try
            {
                // Constructing the handle creates the event if no waiter has opened it yet, so Set
                // works whichever side runs first.
                EventWaitHandle updateSessionStartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, global::ObbeZa.Common.PredefinedGlobalEvents.EVENT_UPDATE_FT_SESSION_START + App.uniqueid);
                updateSessionStartEvent.Set();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ TriggerUpdateSessionStartTimeEvent : " + ex.ToString());
            }
        }


        /// <summary>
        /// Sends the session end time at most once per window for the current session. With
        /// PreviousUpdateTime false it reports the current session and sets SessionEndUpdated, so
        /// later calls do nothing. With true it resends an end time saved by an earlier failed call
        /// and leaves the flag unset, so a normal call can still follow.
        /// </summary>
        private void UpdateSessionEndTime(bool PreviousUpdateTime = false)
        {
            try
            {
                // Performance viewer sessions skip the end call entirely and never set
                // SessionEndUpdated.
                if (App.IsPerformanceViewerFT)
                {
                    RPCFTLog.WriteLogFile("Ignore Session end api call for performance viewer FT");
                    return;
                }
                RPCFTLog.WriteLogFile($"PreviousUPdateTime = {PreviousUpdateTime} and SessionEndUpdated = {SessionEndUpdated}");
                if (!SessionEndUpdated)
                {
                    if (!PreviousUpdateTime) 
                        SessionEndUpdated = true;
                    // && binds tighter than ||. The call therefore proceeds whenever the
                    // connection type is FALLBACK. Otherwise it proceeds only when the version
                    // check is non-negative, the product is not Helpdesk and the connection is
                    // LAN_WAN.
                    if ((VersionCheckForSessionId() >= 0) && App.strProductname != "Helpdesk" && App.connType == ConnectionType.LAN_WAN || App.connType == ConnectionType.FALLBACK)
                    {
                        RPCFTLog.WriteLogFile("Before UpdateSessionEndTime");
                        string url = APIURLS.GetWebUrl(WebUrlEnum.UpdateEndTime);
                        string postdata = GetSessionEndTimePostData(PreviousUpdateTime);
                        RPCFTLog.WriteLogFile($"Connection type = {App.connType} | Url = {url}");
                        if (!string.IsNullOrEmpty(postdata))
                        {
                            IniFile MyIni = new IniFile("JALVERASettings.ini");

                            // The wrapper is built with 5000 here, while the log upload path
                            // passes 30000.
                            Common.WEBAPICALL wLogUpdate = new Common.WEBAPICALL(5000);

                            string sResponse = string.Empty;
                            string sContentType = "application/x-www-form-urlencoded; charset=utf-8";
                            string sAPIException = string.Empty, sExecutionTime = string.Empty;

                            // Command-line sessions use keys with a _CMD suffix, so FT and CMD
                            // each keep one pending end time in General Settings. For example,
                            // file transfer writes PreviousEndTime and command line writes
                            // PreviousEndTime_CMD.
                            string strModuleName = string.Empty;
                            if (App.ViewerModule == ModuleType.CommandLine)
                            {
                                strModuleName = "_CMD";
                            }
                            string endTimeTxt = "PreviousEndTime" + strModuleName;
                            string sessionIdTxt = "PreviousSessionId" + strModuleName;

                            // Success clears the saved keys, so a later replay finds an empty
                            // session ID and GetSessionEndTimePostData returns empty.
                            if (wLogUpdate.ExecutePostURL(url, postdata, sContentType, ref sResponse, ref sAPIException, ref sExecutionTime))
                            {
                                RPCFTLog.WriteLogFile("Remove Session Id and End time from the INI");
                                MyIni.Write(endTimeTxt, "", "General Settings");
                                MyIni.Write(sessionIdTxt, "", "General Settings");
                            }
                            else
                            {
                                // On failure the current UTC time and this host's FTSessionID are
                                // saved, overwriting any earlier pending pair. Only one unsent end
                                // time per module is kept.
                                RPCFTLog.WriteLogFile("No Internet conntion. Save Session Id and End time in ini");
                                MyIni.Write(endTimeTxt, DateTime.UtcNow.ToString(), "General Settings");
                                string sessionId = MyIni.Read("FTSessionID", App.hostMacID);
                                MyIni.Write(sessionIdTxt, sessionId, "General Settings");
                            }
                            RPCFTLog.WriteLogFile("response = " + sResponse + " APIException = " + sAPIException + " Execution error = " + sExecutionTime);

                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("UpdateSessionEndTime Postdata is Empty");
                        }
                        RPCFTLog.WriteLogFile("After UpdateSessionEndTime");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateSessionEndTime : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the form body for the end call, or returns empty when no session ID is found. For
        /// the current session end_time is sent empty. For a replay, both the session ID and the
        /// end time come from the values UpdateSessionEndTime saved.
        /// </summary>
        private string GetSessionEndTimePostData(bool PreviousUpdateTime)
        {

            IniFile MyIni = new IniFile("JALVERASettings.ini");

            string token = App.token;
            string sessionId = string.Empty;
            string endtimeUTC = string.Empty;
            // The current session ID is read from the host-specific section under a key chosen by
            // module. Any other module leaves it empty, so no body is built.
            if (!PreviousUpdateTime)
            {
                if (App.ViewerModule == ModuleType.FileTransfer)
                {
                    sessionId = MyIni.Read("FTSessionID", App.hostMacID);
                }
                else if (App.ViewerModule == ModuleType.CommandLine)
                {
                    sessionId = MyIni.Read("CMDSessionID", App.hostMacID);
                }
            }
            else
            {
                string strModuleName = string.Empty;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    strModuleName = "_CMD";
                }
                string endTimeTxt = "PreviousEndTime" + strModuleName;
                string sessionIdTxt = "PreviousSessionId" + strModuleName;

                // These replay keys must match the ones UpdateSessionEndTime writes, including the
                // _CMD suffix for command-line sessions.
                sessionId = MyIni.Read(sessionIdTxt, "General Settings");
                endtimeUTC = MyIni.Read(endTimeTxt, "General Settings");
                RPCFTLog.WriteLogFile("Update the previous Ft Session log");
            }

            if (!string.IsNullOrEmpty(sessionId))
            {
                RPCFTLog.WriteLogFile("GetSessionEndTimePostData - SessionID is " + sessionId);
                return (HttpUtility.UrlEncode("log_session_id") + "=" + HttpUtility.UrlEncode(sessionId) + "&" +
                 HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
                 HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID) + "&" +
                 HttpUtility.UrlEncode("host_machine_id") + "=" + HttpUtility.UrlEncode(App.hostMacID) + "&" +
                 HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("") + "&" +
                 HttpUtility.UrlEncode("end_time") + "=" + HttpUtility.UrlEncode(endtimeUTC)
                 );
            } 
            RPCFTLog.WriteLogFile("GetSessionEndTimePostData - SessionID is empty");
            return string.Empty;

        }

        #endregion

        #region Multiple File Transfer

        /// <summary>
        /// Flushes the buffered per-file log records in App.JsonArray into a JSON array and uploads
        /// it on a new thread. A flush happens once 2000 records are buffered, when the transfer at
        /// itansferindex is stopped, or when nfilescheck is true. It never happens when the buffer
        /// is empty.
        /// </summary>
        public void UploadTransferLogsToWeb(int itansferindex,bool nfilescheck,string sType)
        {
            try
            {
                if ((App.JsonArray.Count >= 2000 || App.GetstopFT(itansferindex) || nfilescheck) && App.JsonArray.Count > 0)
                {
                    // The records are copied out first because the shared buffer is cleared next;
                    // the copy is what gets written.
                    List<string> LogArray = new List<string>(App.JsonArray);

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("WEB Logs File Count in a Chunk - [" + App.JsonArray.Count.ToString() + "]");
                    }
         
                    App.JsonArray.Clear();

                    // Each record is joined as text as it stands. Example: records {a} and {b}
                    // give "[{a},{b}," and trimming the trailing comma gives "[{a},{b}]".
                    string json = "[";
                    foreach (string item in LogArray)
                    {
                        json = json + item + ",";
                    }
                    json = json.TrimEnd(new char[] { ',' }) + "]";

                    // The batch is written to a randomly named file in the folder from Path.INI.
                    // The file name is appended to the folder directly, so the stored folder must
                    // end with a separator.
                    IniFile greatFile = new IniFile("Path.INI");
                    string path = greatFile.Read("path", "Path");
                    string Filename = (RPCConstants.RandomString(4) + "_ft.json");
                    string JsonFTPath = path + Filename;
                    File.WriteAllText(JsonFTPath , json);

                    // The upload runs on its own STA thread, and the file path is the only
                    // handoff; StartFTLogAPI reads the file and deletes it.
                    Thread workingThread = new Thread(()=> { StartFTLogAPI(JsonFTPath, sType); });
                    workingThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    workingThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UploadLTransferLogsToweb : " + ex.ToString());
            }
            
        }
        /// <summary>
        /// Reads a batch file written by UploadTransferLogsToWeb, deletes it, then posts its JSON
        /// as the body, with the session fields appended to the log upload URL. A failed delete is
        /// logged and the upload still goes ahead. If the post data is empty the batch goes no
        /// further, and its file is already deleted.
        /// </summary>
        public void StartFTLogAPI(string JsonFilePath,string sType)
        {
            try
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Json Filename - [" + JsonFilePath + "]");
                }
                
                // The text is read before the delete, so the content is in memory whatever the
                // delete does.
                string json =  File.ReadAllText(JsonFilePath);
                try
                {
                    File.Delete(JsonFilePath);
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("Json File path [" + JsonFilePath + "]");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(sType + " : Exception while deleting json file [" +  ex.ToString() + "]");
                }
                
                if ((VersionCheckForSessionId() >= 0) && App.strProductname != "Helpdesk")
                {
                    string postdata = GetLogUpdatePostData(sType);
                    if (!string.IsNullOrEmpty(postdata))
                    {
                        string URLString = APIURLS.GetWebUrl(WebUrlEnum.LogUpload) + postdata;
                        Common.WEBAPICALL wLogUpdate = new Common.WEBAPICALL(30000);

                        string sResponse = string.Empty;
                        string sContentType = "application/json; charset=utf-8";
                        string sAPIException = string.Empty, sExecutionTime = string.Empty;
                        // FTLogAPICall_lockObject lets only one upload thread post at a time, so
                        // batches from several flushes are sent one after another.
                        lock (FTLogAPICall_lockObject)
                            wLogUpdate.ExecutePostURL(URLString, json, sContentType, ref sResponse, ref sAPIException, ref sExecutionTime);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("StartFTLogAPI Postdata is Empty");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartFTLogAPI : " + ex.ToString());
            }

        }

        /// <summary>
        /// Builds the query fields for a log upload from the host's FTSessionID, returning empty
        /// when none is stored. transfer_type carries sType, and the status field is always
        /// SUCCESS.
        /// </summary>
        private string GetLogUpdatePostData(string sType)
        {

            IniFile MyIni = new IniFile("JALVERASettings.ini");

            string sessionId = MyIni.Read("FTSessionID", App.hostMacID);
           
            string username = App.ViewerEmailAddress;
            string ownerTopicID = OwnerTopicID;
            string token = App.token;
            
            if (!string.IsNullOrEmpty(sessionId))
            {
                return (HttpUtility.UrlEncode("session_id") + "=" + HttpUtility.UrlEncode(sessionId) + "&" +
                 HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
                 HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(OwnerTopicID) + "&" +
                 HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(ownerTopicID) + "&" +
                 HttpUtility.UrlEncode("transfer_type") + "=" + HttpUtility.UrlEncode(sType) + "&" +
                 HttpUtility.UrlEncode("Trasnfer_status") + "=" + HttpUtility.UrlEncode("SUCCESS")
                 );
            }
            else
            {
                RPCFTLog.WriteLogFile("GetLogUpdatePostData - SessionID is empty");
                return string.Empty;
            }           
        }

        #region Progress Initializing
        /// <summary>
        /// Receives the bytes moved since the last report and the elapsed time for one transfer. It
        /// adds the bytes to that transfer's running total, recomputes its remaining time, then
        /// asks for a throttled refresh of the shared header.
        /// </summary>
        public void UpdateMultipleTransferUI(int itransferindex, string filepath, long currentSize, TimeSpan time)
        {
            try
            {
                string sDisplayString = string.Empty;
                long progress = 0;               

                long CurrentBackedUpSize;
                // The add and the read-back happen under one lock, so two reporters for the same
                // index cannot lose an increment between the read and the write.
                lock (_lockObject_size)
                {
                    CurrentBackedUpSizeDic[itransferindex] = GetCurrentBackedUpSize(itransferindex) + currentSize;
                    CurrentBackedUpSize = GetCurrentBackedUpSize(itransferindex);
                }
               
                double seconds = time.TotalSeconds;
                long TotalBackupSetSize = GetTotalBackupSetSize(itransferindex);

                long size = TotalBackupSetSize - CurrentBackedUpSize;
                // Speed is an average since the start: total bytes done divided by all elapsed
                // seconds. Example: 1000 of 5000 bytes after 4 s gives 250 bytes/s, 16 s remaining
                // and progress 20.
                if (CurrentBackedUpSize < TotalBackupSetSize && seconds != 0)
                {
                    double speed = CurrentBackedUpSize / seconds;
                    long remainingTime = 0;
                    try
                    {
                        // When the average is below one byte per second, the cast gives 0 and the
                        // division throws. The exception is logged and the remaining time stays 0.
                        remainingTime = (TotalBackupSetSize - CurrentBackedUpSize) / (long)speed;
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception during calculating remainingTime: " + ex.Message);
                    }
                    
                    RemainingTimeDic[itransferindex] = remainingTime;

                    if (TotalBackupSetSize > 0)
                    {
                        progress = CurrentBackedUpSize * 100 / TotalBackupSetSize;
                    }
                    
                    long nFilesLeft = GetTotalBackupFileCount(itransferindex) - GetCurrentBackupFileCount(itransferindex);
                    sDisplayString = global::ObbeZa.Properties.strings.String_Items_Remaining + " : " + nFilesLeft.ToString() + " (" + ConvertSizeForMultiple(size) + ")";

                }
                else if (seconds == 0)
                {
                    // With no elapsed time yet, this transfer's remaining-time entry is left as it
                    // was.
                    sDisplayString = global::ObbeZa.Properties.strings.Text_Transferringfile_s;                    
                }
                else
                {
                    // Sizes at or past the total count as complete.
                    progress = 100;
                }
                // Refreshes go through a throttle dispatcher per transfer index, so frequent
                // reports do not flood the UI thread. The header then recomputes totals for all
                // transfers on the UI thread.
                this.GetThrottleDispatcher(itransferindex).Throttle(() =>
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        UpdateMultipleTransferTimeLeft();
                    }));
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Updates one list item's file name, status and bar value on the UI thread. An empty
        /// filepath or status leaves the earlier value shown, while progress is always applied.
        /// </summary>
        private void UpdateMultipleTransferProgressSetUI(int itransferindex, string filepath, string status, int progress)
        {
            try
            {
                // Items are matched by TransferIndex; if no item matches, the call does nothing.
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex)?.FirstOrDefault();
                if (currentpgv != null)
                {

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {

                        if (!string.IsNullOrEmpty(filepath))
                        {
                            try
                            {
                                // Path.GetFileName can throw on a path with invalid characters in
                                // .NET Framework; in that case the full string is shown.
                                currentpgv.ProgressBarDisplayFilePath = Path.GetFileName(filepath);
                            }
                            catch (Exception)
                            {
                                currentpgv.ProgressBarDisplayFilePath = filepath;
                            }
                        }
                        if (!string.IsNullOrEmpty(status))
                        {
                            currentpgv.ProgressBarDisplayStatus = status;
                        }
                        currentpgv.ProgressBarValue = progress;
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferProgressSetUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Rewrites an item's display name with folder and file counts once the transfer ends. For
        /// one selected folder, the counts are appended in parentheses after the existing name. For
        /// several items, the counts replace the name. A single file keeps its name.
        /// </summary>
        public void UpdateMultipleTransferProgressSetDisplayNameAfterTransfer(int itransferindex, long nFolders, long nFiles)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex)?.FirstOrDefault();
                if (currentpgv != null)
                {
                    string transferInfoName = string.Empty;
                    if (currentpgv.NumberOfSelectedItems == 1)
                    {
                        if (currentpgv.IsSingleSelectedItemFolder)
                        {
                            // For a single selected folder, one less than nFolders is passed.
                            // Example: nFolders 3 and nFiles 10 pass 2 folders and 10 files.
                            string additionalDetails = GetTransferInfoNameWithFolderAndFileCount(nFolders - 1, nFiles);
                            if (!string.IsNullOrEmpty(additionalDetails))
                            {
                                additionalDetails = " (" + additionalDetails + ")";
                            }
                            transferInfoName = (currentpgv.DisplayName) + additionalDetails;
                        }

                    }
                    else
                    {
                        transferInfoName = GetTransferInfoNameWithFolderAndFileCount(nFolders, nFiles);
                    }

                    // An empty result leaves the current name in place.
                    if (!string.IsNullOrEmpty(transferInfoName))
                    {
                        currentpgv.DisplayName = transferInfoName;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferProgressSetDisplayNameAfterTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets an item's status text on the UI thread. When bError is true it also marks the item
        /// failed, stores the comment as its error, turns the bar red and hides the progress text.
        /// Nothing here clears those error fields once they are set.
        /// </summary>
        public void UpdateMultipleTransferCommentsUI(int itransferindex, string sComment, bool bError)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex)?.FirstOrDefault();
                if (currentpgv != null)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        currentpgv.ProgressBarDisplayStatus = sComment;
                        if (bError)
                        {
                            currentpgv.IsError = true;
                            currentpgv.DisplayError = sComment;
                            currentpgv.ProgressBarDisplayColor = "#ff0000";
                            currentpgv.ShowProgressText = Visibility.Collapsed;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferCommentsUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the display name of the item with the given index, or an empty string when no
        /// such item exists.
        /// </summary>
        public string GetMultipleTransferProgressItemDisplayName(int itransferindex)
        {
            string sDisplayName = string.Empty;
            var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex)?.FirstOrDefault();
            if (currentpgv != null)
            {
                sDisplayName = currentpgv.DisplayName;
            }
            return sDisplayName;
        }
        #endregion

        #region Progress End

        /// <summary>
        /// Finishes a transfer. It marks the item completed with a full bar, then removes its size,
        /// count and time entries before recomputing job and time totals, so the finished transfer
        /// no longer adds to the header. Afterwards the remaining per-index entries are cleared and
        /// ReleaseMessage is called on the shared MultipleTransferQue instance.
        /// </summary>
        public void UpdateMultipleTransferEnd(int itransferindex)
        {
            try
            {
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex)?.FirstOrDefault();
               
                if (currentpgv != null)
                {
                   
                    // These flags and the tooltip are set on the calling thread; only the bar
                    // value goes through the Dispatcher.
                    currentpgv.IsTransferGoingOn = false;
                    currentpgv.IsTransferCompleted = true;
                    currentpgv.ProgressBarCancelToolTip = "Close";
                    
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        currentpgv.ProgressBarValue = 100;
                    }));

                    // Order matters here: if totals were recomputed before this removal, the
                    // finished transfer's bytes and remaining time would still be counted.
                    RemoveSizeFilesValuesFromDic(itransferindex);
                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                    ClearAllValuesFromDicAfterTransfer(itransferindex);
                    MultipleTransferQue.GetInstance.ReleaseMessage();
                    RPCFTLog.WriteLogFile("UpdateMultipleTransferEnd itransferindex : " + itransferindex.ToString());
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferEnd : " + ex.ToString());
            }
        }
        /// <summary>
        /// Sleeps 30 seconds on the calling thread, so it must run off the UI thread. If the item
        /// is still listed afterwards, it logs a closed entry for its direction, removes the item
        /// on the UI thread and drops it from the job count before refreshing the header.
        /// </summary>
        private void RemoveCompletedItemFromListAfter30Secs(int itransferindex)
        {
            try
            {
                Thread.Sleep(30000);//30 Secs
                RPCFTLog.WriteLogFile("Completed item after 30 secs : " + itransferindex.ToString());
                var currentpgv = MultipleFTList.Where(x => x.TransferIndex == itransferindex)?.FirstOrDefault();

                if (currentpgv != null)
                {
                    RPCFTLog.WriteLogFile("Completed item after 30 secs exists so remove: " + itransferindex.ToString());
                    // v2h is logged as local to remote and h2v as remote to local; other types log
                    // nothing.
                    if (currentpgv.TransferType == "v2h")
                    {
                        UpdateMultipleTransferLogsUI(GetMultipleTransferProgressItemDisplayName(TransferIndex) + " set local to remote transfer closed");

                    }
                    else if (currentpgv.TransferType == "h2v")
                    {
                        UpdateMultipleTransferLogsUI(GetMultipleTransferProgressItemDisplayName(TransferIndex) + " set remote to local transfer closed");
                    }
                    // The list is changed through the application dispatcher because this method
                    // runs on a background thread.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        MultipleFTList.Remove(currentpgv);
                    });
                    RemovefromTotalNumberOfJobs(itransferindex);
                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoveCompletedItemFromListAfter30Secs : " + ex.ToString());
            }         

        }

        #endregion

        #region All Transfer Header Section

        /// <summary>
        /// Sums sizes and remaining times over all transfers in the dictionaries. While any bytes
        /// remain it shows "done / total - time left" in the header, otherwise it clears the
        /// header, then it updates taskbar progress.
        /// </summary>
        private void UpdateMultipleTransferTimeLeft()
        {
            try
            {
                long CurrentBackedUpSize = 0;
                long TotalBackupSetSize = 0;
                long remainingTime = 0;
                // Keys are copied to lists before summing, so the loops walk a snapshot rather
                // than the live key collections.
                List<int> keysCurrentBackedUp = CurrentBackedUpSizeDic.Keys.ToList();
                List<int> keysTotalBackupSetSizeDic = TotalBackupSetSizeDic.Keys.ToList();
                List<int> remainingTimeDic = RemainingTimeDic.Keys.ToList();

                keysCurrentBackedUp.ForEach(x =>
                {
                    CurrentBackedUpSize += GetCurrentBackedUpSize(x);
                });
                keysTotalBackupSetSizeDic.ForEach(x =>
                {
                    TotalBackupSetSize += GetTotalBackupSetSize(x);
                });
                // Remaining times are added, not maximised, so two transfers with 10 s left each
                // show 20 s.
                remainingTimeDic.ForEach(x =>
                {
                    remainingTime += GetRemainingTime(x);
                });

                string strTotal = ConvertSizeForMultiple(CurrentBackedUpSize, TotalBackupSetSize);
                string strTime = ConvertTimeForMultiple(remainingTime);

                string sDisplayString = string.Empty;

                // When everything is done, or nothing is tracked (0 of 0), the header text becomes
                // empty.
                if (CurrentBackedUpSize < TotalBackupSetSize)
                {
                    sDisplayString = strTotal + " - " + global::ObbeZa.Properties.strings.String_Time_left + " : " + strTime;
                }

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    MultipleFTSizeAndTimeLeft.Text = sDisplayString;
                }));
               
                UpdateTaskBarProgressState(CurrentBackedUpSize, TotalBackupSetSize);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferTimeLeftGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the window's taskbar progress from the summed sizes. Equal sizes, including 0 of 0,
        /// clear the indicator with value 1. Otherwise it shows the fraction done, for example 0.25
        /// for 250 of 1000, or 0 when the total is 0.
        /// </summary>
        private void UpdateTaskBarProgressState(long CurrentBackedUpSize, long TotalBackupSetSize)
        {
            try
            {
                System.Windows.Shell.TaskbarItemProgressState progressState = System.Windows.Shell.TaskbarItemProgressState.None;
                double progressPercentage = 0;
                if (CurrentBackedUpSize == TotalBackupSetSize)
                {
                    progressState = System.Windows.Shell.TaskbarItemProgressState.None;
                    progressPercentage = 1;
                }
                else
                {
                    progressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    if (TotalBackupSetSize > 0)
                    {
                        progressPercentage = (double)CurrentBackedUpSize / (double)TotalBackupSetSize;
                    }
                    else
                    {
                        progressPercentage = 0;
                    }
                }

                // Any failed job switches the indicator to the error state, overriding both the
                // normal and the none states.
                if (TotalNumberOfJobsFailedDic.Count > 0)
                {
                    progressState = System.Windows.Shell.TaskbarItemProgressState.Error;
                }

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    FileTransferViewerTaskBarItemInfo.ProgressState = progressState;
                    FileTransferViewerTaskBarItemInfo.ProgressValue = progressPercentage;
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateTaskBarProgressState : " + ex.ToString());
            }
        }
        /// <summary>
        /// Shows "completed of total" only while some but not all jobs have finished, and shows the
        /// failed count while it is between one and the total. Each label is collapsed when its
        /// text is empty.
        /// </summary>
        private void UpdateMultipleTransferJobs()
        {
            try
            {
                string sDisplayString = string.Empty;
                string sDisplayStringFailed = string.Empty;
                // Counts are the sizes of the job dictionaries, so each transfer index key counts
                // as one job.
                int nTotalJobs = TotalNumberOfJobsDic.Count;
                int nTotalCompletedJobs = TotalNumberOfJobsCompletedDic.Count;
                int nTotalFailedJobs = TotalNumberOfJobsFailedDic.Count;

                if (nTotalCompletedJobs < nTotalJobs && nTotalCompletedJobs > 0)
                {
                    sDisplayString = nTotalCompletedJobs.ToString() + " "+ global::ObbeZa.Properties.strings.String_OF +" " + nTotalJobs.ToString() + " " + global::ObbeZa.Properties.strings.String_Job_Completed;
                }

                if (nTotalFailedJobs <= nTotalJobs && nTotalFailedJobs > 0)
                {
                    sDisplayStringFailed = nTotalFailedJobs.ToString();
                    if(nTotalFailedJobs == 1)
                    {
                        sDisplayStringFailed = sDisplayStringFailed + " " + global::ObbeZa.Properties.strings.String_Job_Failed;
                    }
                    else
                    {
                        sDisplayStringFailed = sDisplayStringFailed + " " + global::ObbeZa.Properties.strings.String_Job_Failed;
                    }
                }

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    if (!string.IsNullOrEmpty(sDisplayString))
                    {
                        MultipleFTJobs.Text = sDisplayString;
                        MultipleFTJobs.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        MultipleFTJobs.Visibility = Visibility.Collapsed;
                    }

                    if (!string.IsNullOrEmpty(sDisplayStringFailed))
                    {
                        MultipleFTFailedJobs.Text = sDisplayStringFailed;
                        MultipleFTFailedJobs.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        MultipleFTFailedJobs.Visibility = Visibility.Collapsed;
                    }
                }));

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferJobs : " + ex.ToString());
            }
        }

        /// <summary>
        /// Drops one transfer's entries from the five size, count and time dictionaries; a
        /// dictionary that lacks the index is skipped.
        /// </summary>
        private void RemoveSizeFilesValuesFromDic(int itransferindex)
        {
            try
            {
                if (TotalBackupSetSizeDic.ContainsKey(itransferindex))
                {
                    TotalBackupSetSizeDic.Remove(itransferindex);
                }
                if (CurrentBackedUpSizeDic.ContainsKey(itransferindex))
                {
                    CurrentBackedUpSizeDic.Remove(itransferindex);
                }
                if (TotalBackupFileCountDic.ContainsKey(itransferindex))
                {
                    TotalBackupFileCountDic.Remove(itransferindex);
                }
                if (CurrentBackupFileCountDic.ContainsKey(itransferindex))
                {
                    CurrentBackupFileCountDic.Remove(itransferindex);
                }
                if (RemainingTimeDic.ContainsKey(itransferindex))
                {
                    RemainingTimeDic.Remove(itransferindex);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoveSizeFilesValuesFromDic : " + ex.ToString());
            }
        }

        #endregion

        #endregion
    }
}
