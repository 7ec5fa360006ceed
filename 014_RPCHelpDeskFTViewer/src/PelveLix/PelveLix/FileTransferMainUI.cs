/*
 * Runs and manages file transfers for the transfer window. It keeps per-transfer job sets,
 * reorders progress rows, formats time and size text, runs viewer-to-host and host-to-viewer
 * transfers, and handles reconnection and user stops. StartFTV2H and StartFTH2V clear the App
 * flags for their transfer index and mark their connection as needed. They then run the transfer
 * synchronously, free the connection's sockets and report the end. When a socket fails,
 * InitiateReconnection clears that connection's resume flag. It then either rebuilds that one
 * connection or tears down every socket and starts a suite reconnection thread. Meanwhile
 * CheckForReconnection polls the resume flag and ends the process if it stays false too long.
 * StopFileTransferEvent waits on a named per-channel event and sends each signal to the UI thread
 * as a stop for the channel's transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using ObbeZa.Common;
using ObbeZa.Properties;

using Ninja.WebSockets;
using System.Windows.Forms;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        #region "Total Number Of Jobs List Functions"
        /// <summary>
        /// Uses TotalNumberOfJobsDic as a set keyed by transfer index: the indexer write adds or
        /// overwrites, so adding the same index twice still leaves one entry. Any exception is
        /// logged, not thrown.
        /// </summary>
        private void AddtoTotalNumberOfJobs(int index)
        {
            try
            {
                TotalNumberOfJobsDic[index] = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ AddtoTotalNumberOfJobs : " + ex.ToString());
            }
        }
        /// <summary>
        /// Drops the index from the total set and also from the completed and failed sets, so a
        /// removed job is not still counted in either of them. Indexes that are not present are
        /// skipped.
        /// </summary>
        private void RemovefromTotalNumberOfJobs(int index)
        {
            try
            {
                if (TotalNumberOfJobsDic.ContainsKey(index))
                {
                    TotalNumberOfJobsDic.Remove(index);
                }
                RemovefromTotalNumberOfJobsCompleted(index);
                RemovefromTotalNumberOfJobsFailed(index);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemovefromTotalNumberOfJobs : " + ex.ToString());
            }
        }
        /// <summary>
        /// Marks the transfer index as completed, using the dictionary as a set, so repeated calls
        /// keep one entry.
        /// </summary>
        private void AddtoTotalNumberOfJobsCompleted(int index)
        {
            try
            {
                TotalNumberOfJobsCompletedDic[index] = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ AddtoTotalNumberOfJobsCompleted : " + ex.ToString());
            }
        }
        /// <summary>
        /// Removes the index from the completed set if it is there; RemovefromTotalNumberOfJobs
        /// also calls this.
        /// </summary>
        private void RemovefromTotalNumberOfJobsCompleted(int index)
        {
            try
            {
                if (TotalNumberOfJobsCompletedDic.ContainsKey(index))
                {
                    TotalNumberOfJobsCompletedDic.Remove(index);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemovefromTotalNumberOfJobsCompleted : " + ex.ToString());
            }
        }
        /// <summary>
        /// Marks the transfer index as failed, using the dictionary as a set, so repeated calls
        /// keep one entry.
        /// </summary>
        private void AddtoTotalNumberOfJobsFailed(int index)
        {
            try
            {
                TotalNumberOfJobsFailedDic[index] = true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ AddtoTotalNumberOfJobsFailed : " + ex.ToString());
            }
        }
        /// <summary>
        /// Removes the index from the failed set if it is there; RemovefromTotalNumberOfJobs also
        /// calls this.
        /// </summary>
        private void RemovefromTotalNumberOfJobsFailed(int index)
        {
            try
            {
                if (TotalNumberOfJobsFailedDic.ContainsKey(index))
                {
                    TotalNumberOfJobsFailedDic.Remove(index);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemovefromTotalNumberOfJobsFailed : " + ex.ToString());
            }
        }
        #endregion

        #region "Queue Functions"
        /// <summary>
        /// Moves the progress row for a transfer index to the top of MultipleFTList. The move runs
        /// through the application dispatcher, and Invoke blocks the caller until it is done. If no
        /// row has that index, the list is left unchanged.
        /// </summary>
        private void BringProgressBarToFirst(int itansferindex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    var selectedItem = MultipleFTList.Where(x => x.TransferIndex == itansferindex)?.FirstOrDefault();
                    if (selectedItem != null)
                    {
                        MultipleFTList.Remove(selectedItem);
                        MultipleFTList.Insert(0, selectedItem);
                    }
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ BringProgressBarToFirst : " + ex.ToString());
            }
        }
        /// <summary>
        /// Moves a finished transfer's row down, just past the rows at the top that are still
        /// transferring, so active rows stay first. Only the first three positions are checked for
        /// activity.
        /// </summary>
        private void PushProgressBarOnComplete(int itansferindex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    var selectedItem = MultipleFTList.Where(x => x.TransferIndex == itansferindex)?.FirstOrDefault();
                    if (selectedItem != null)
                    {
                        MultipleFTList.Remove(selectedItem);
                        // The list is copied after the removal. insertIndex starts at the count,
                        // so an empty list or a list of only busy rows puts the row at the end.
                        var items = MultipleFTList.ToList();
                        int insertIndex = items.Count;
                        for (int i = 0; i < items.Count; i++)
                        {
                            // Example after removal: [busy, busy, idle, x] inserts at 2. [busy,
                            // busy, busy, x] reaches position 3, takes the else branch and inserts
                            // at 3. [busy] ends the loop and appends at 1.
                            if (i == 0 || i == 1 || i == 2)
                            {
                                if (items[i].IsTransferGoingOn)
                                {
                                    continue;
                                }
                                else
                                {
                                    insertIndex = i;
                                    break;
                                }
                            }
                            else
                            {
                                insertIndex = i;
                                break;
                            }
                        }
                        MultipleFTList.Insert(insertIndex, selectedItem);
                    }
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PushProgressBarOnComplete : " + ex.ToString());
            }
        }
        #endregion 

        #region "Convert Time For Multiple"
        /// <summary>
        /// Turns a count of seconds into words. Example: 45 gives "45 Seconds". 125 gives seconds 5
        /// and minutes 2, so "2 Minutes 5 Seconds". 3725 gives seconds 5, then 62 minutes, which
        /// splits into minutes 2 and hours 1, so "1 Hour2 Minutes". In the hours branch the hour
        /// and minute text are joined with no separator and leftover seconds are not shown.
        /// </summary>
        public string ConvertTimeForMultiple(long timeValue)
        {
            string strConvertedTime = string.Empty;
            if (timeValue < 60)
            {
                strConvertedTime = GetConvertedSeconds(timeValue);
            }
            else
            {
                long seconds = timeValue % 60;
                timeValue = timeValue / 60;
                if (timeValue < 60)
                {
                    strConvertedTime = GetConvertedMinutes(timeValue) + " " + GetConvertedSeconds(seconds);
                }
                else
                {
                    long minutes = timeValue % 60;
                    timeValue = timeValue / 60;
                    strConvertedTime = GetConvertedHours(timeValue) + GetConvertedMinutes(minutes);
                }
            }
            return strConvertedTime;
        }
        /// <summary>
        /// Uses the singular unit only for exactly 1, so 0 gives "0 Seconds". GetConvertedMinutes
        /// and GetConvertedHours follow the same pattern.
        /// </summary>
        private string GetConvertedSeconds(long timeValue)
        {
            string strConvertedTime = timeValue.ToString() + " ";
            if (timeValue == 1)
            {
                strConvertedTime += "Second";
            }
            else
            {
                strConvertedTime += "Seconds";
            }
            return strConvertedTime;
        }
        private string GetConvertedMinutes(long timeValue)
        {
            string strConvertedTime = timeValue.ToString() + " ";
            if (timeValue == 1)
            {
                strConvertedTime += "Minute";
            }
            else
            {
                strConvertedTime += "Minutes";
            }
            return strConvertedTime;
        }
        private string GetConvertedHours(long timeValue)
        {
            string strConvertedTime = timeValue.ToString() + " ";
            if (timeValue == 1)
            {
                strConvertedTime += "Hour";
            }
            else
            {
                strConvertedTime += "Hours";
            }
            return strConvertedTime;
        }
        #endregion

        #region "Convert Size For Multiple"
        /// <summary>
        /// Builds "current OF total" text for a progress row. It returns an empty string unless
        /// both sizes are non-zero and current does not exceed total. Each step divides by 1024 and
        /// rounds to two decimals before the next comparison. GB is the largest unit, so larger
        /// values stay in GB.
        /// </summary>
        public string ConvertSizeForMultiple(long currentSize, long originalSize)
        {
            string lblText = string.Empty;
            StringBuilder sb = new StringBuilder();
            if (currentSize != 0 && originalSize != 0 && currentSize <= originalSize)
            {
                // Example: current 1536 is not below 1024, becomes 1.5 in the KB branch and
                // appends "1.5 KB OF ". A current of 500 appends "500 B OF ".
                long convertedsize = currentSize;
                if (convertedsize < 1024)
                {
                    sb.Append(convertedsize.ToString() + " B OF ");
                }
                else
                {
                    decimal convertedbytes = Convert.ToDecimal(convertedsize);
                    convertedbytes = Math.Round(convertedbytes / 1024, 2);
                    if (convertedbytes < 1024)
                    {
                        sb.Append(convertedbytes.ToString() + " KB OF ");
                    }
                    else
                    {
                        convertedbytes = Math.Round(convertedbytes / 1024, 2);
                        if (convertedbytes < 1024)
                        {
                            sb.Append(convertedbytes.ToString() + " MB OF ");
                        }
                        else
                        {
                            convertedbytes = Math.Round(convertedbytes / 1024, 2);
                            sb.Append(convertedbytes.ToString() + " GB OF ");
                        }
                    }
                }

                // The total uses the same unit ladder. Only the byte branch ends with "B."
                // including a period; the KB, MB and GB branches have no period.
                long convertedoriginasize = originalSize;
                if (convertedoriginasize < 1024)
                {
                    sb.Append(convertedoriginasize.ToString() + " B.");
                }
                else
                {
                    decimal convertedoriginbytes = Convert.ToDecimal(convertedoriginasize);
                    convertedoriginbytes = Math.Round(convertedoriginbytes / 1024, 2);
                    if (convertedoriginbytes < 1024)
                    {
                        sb.Append(convertedoriginbytes.ToString() + " KB");
                    }
                    else
                    {
                        convertedoriginbytes = Math.Round(convertedoriginbytes / 1024, 2);
                        if (convertedoriginbytes < 1024)
                        {
                            sb.Append(convertedoriginbytes.ToString() + " MB");
                        }
                        else
                        {
                            convertedoriginbytes = Math.Round(convertedoriginbytes / 1024, 2);
                            sb.Append(convertedoriginbytes.ToString() + " GB");
                        }
                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Single-value size text with the same KB/MB/GB ladder and two-decimal rounding at each
        /// step. Example: 2048 gives "2 KB". Values under 1024 are returned as a bare number with
        /// no unit.
        /// </summary>
        public string ConvertSizeForMultiple(long lSize)
        {
            string lblText = string.Empty;
            StringBuilder sb = new StringBuilder();
            if (lSize < 1024)
            {
                sb.Append(lSize.ToString());
            }
            else
            {
                decimal convertedbytes = Convert.ToDecimal(lSize);
                convertedbytes = Math.Round(convertedbytes / 1024, 2);
                if (convertedbytes < 1024)
                {
                    sb.Append(convertedbytes.ToString() + " KB");
                }
                else
                {
                    convertedbytes = Math.Round(convertedbytes / 1024, 2);
                    if (convertedbytes < 1024)
                    {
                        sb.Append(convertedbytes.ToString() + " MB");
                    }
                    else
                    {
                        convertedbytes = Math.Round(convertedbytes / 1024, 2);
                        sb.Append(convertedbytes.ToString() + " GB");
                    }
                }
            }
            return sb.ToString();
        }
        #endregion

        #region "Multiple File Transfer"
        /// <summary>
        /// Adds a line to the transfer log box only when App.bSupportMultipleFT is set; null or
        /// empty messages are ignored. The append is marshalled synchronously to the window's
        /// dispatcher, with a 12-hour "hh:mm:ss tt" timestamp in front.
        /// </summary>
        public void UpdateMultipleTransferLogsUI(string strMsg)
        {
            if (App.bSupportMultipleFT)
            {
                if (!string.IsNullOrEmpty(strMsg))
                {
                    try
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                        {
                            LogBlock.AppendText(DateTime.Now.ToString("hh:mm:ss tt") + ": " + strMsg + Environment.NewLine);
                        }));
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferLogsUI : " + ex.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Discards the per-index progress throttle and then asks App to clear its own per-index
        /// values. Any exception is swallowed without logging.
        /// </summary>
        private void ClearAllValuesFromDicAfterTransfer(int index)
        {
            try
            {
                if (throttleDispatcherTimerForProgressSetUIUpdateDic.ContainsKey(index))
                {
                    throttleDispatcherTimerForProgressSetUIUpdateDic.Remove(index);
                }
                App.ClearAllValuesFromDicAfterTransfer(index);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the progress throttle for a transfer index, creating and storing a 0.5-second
        /// one on first use. The stored throttle is reused for later calls with that index until
        /// ClearAllValuesFromDicAfterTransfer removes it.
        /// </summary>
        public ThrottleDispatcher GetThrottleDispatcher(int index)
        {
            if (throttleDispatcherTimerForProgressSetUIUpdateDic.ContainsKey(index))
            {
                return throttleDispatcherTimerForProgressSetUIUpdateDic[index];
            }
            else
            {
                ThrottleDispatcher throttleDispatcherTimerForProgressSetUIUpdate = new ThrottleDispatcher(TimeSpan.FromSeconds(0.5));
                lock (_lockObject_throttle)
                {
                    throttleDispatcherTimerForProgressSetUIUpdateDic[index] = throttleDispatcherTimerForProgressSetUIUpdate;
                }
                return throttleDispatcherTimerForProgressSetUIUpdate;
            }
        }
        #endregion

        /// <summary>
        /// Runs one viewer-to-host upload on the calling thread and blocks until DoUpload returns.
        /// Channel 0 also drives the main window's progress display. The socket release and end
        /// notifications at the bottom run whether or not the upload throws, because DoUpload has
        /// its own catch.
        /// </summary>
        private void StartFTV2H(List<FolderItem> V2HSelectedInputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartFTV2H : " + itansferindex);
                // Only channel 0 disables the grid, shows the progress panel and clears
                // App.previousFile1 and previousFile2. Other channels leave the main UI alone.
                if (channelnumber == 0)
                {
                    FTGridDisable();
                    OnProgressBarStatusChanged("Start", 0, "0", 0);
                    FTP_Show();
                    UpdateProgress(strings.Text_Acquiringfiledetails, channelnumber);
                    App.previousFile1 = string.Empty;
                    App.previousFile2 = string.Empty;
                }
                // Stop, abort and failure flags are stored per transfer index, so they are reset
                // here. Otherwise a flag left from an earlier transfer with the same index could
                // end this one at once.
                App.abortInsufficientSpaceDic[itansferindex] = false;
                App.abortFTDic[itansferindex] = false;
                App.stopFTDic[itansferindex] = false;
                App.H2VStopDic[itansferindex] = false;
                App.V2HDestPerIssueDic[itansferindex] = false;
                App.V2HPartialTransferFailureDic[itansferindex] = false;
                App.V2HReadFailureDic[itansferindex] = false;
                App.FileNotExistDic[itansferindex] = false;
                // Marks this index as an active upload for GetViewerToHost, which
                // StopFileTransferProgressbar uses to choose the stop path. Marks con1 as needing
                // its socket, which InitiateReconnectionForMultipleSocketConnection checks.
                ViewerToHostDic[itansferindex] = true;
                Flag_NeedWebSockDic[con1] = true;
                CArchiveList m_InputList = new CArchiveList();
                V2HSelectedInputList.ForEach((FolderItem Item) =>
                {
                    if (Item.isFolder)
                    {
                        // Folder entries are added with a trailing backslash; files are added as
                        // bare paths.
                        string ItemPath = Item.Path + "\\";
                        m_InputList.add(ItemPath);
                    }
                    else
                    {
                        m_InputList.add(Item.Path);
                    }
                });

                // UDP is checked for con1. con2 is flagged as a UDP connection only when UDP is
                // enabled for it.
                App.CheckIsEnableUdpConnection(con1);
                if(App.GetIsEnableUdpConnection(con2))
                {
                    App.IsUdpConnectionDic[con2] = true;
                }
                try
                {
                    FileTransferV2H objFileTransferV2H = new FileTransferV2H(this);
                    // DoUpload blocks until the upload finishes. Dispose is reached only when
                    // DoUpload returns normally.
                    objFileTransferV2H.DoUpload(m_InputList, leftpath, rightpath, itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    objFileTransferV2H?.Dispose();
                    RPCFTLog.WriteLogFile("EndFTV2H : " + itansferindex);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ StartFTV2H DoUpload : " + ex.ToString());
                }
                // Clears the upload flag and frees con1's WebSocket and UDP slots, so another
                // transfer can use the connection. Then it notifies the channel and transfer-end
                // handlers.
                ViewerToHostDic[itansferindex] = false;
                App.IsWebSocketFreeDic[con1] = true;
                App.IsUdpSocketFreeDic[con1] = true;
                Flag_NeedWebSockDic[con1] = false;
                UpdateMultipleTransferChannel(channelnumber);
                UpdateMultipleTransferEnd(itansferindex);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartFTV2H : " + ex.ToString());
            }
        }

        #region "FT - Websocket Failure Reconnection"
        /// <summary>
        /// Runs one host-to-viewer download on the calling thread, with the same flag reset and
        /// release steps as StartFTV2H. It resets H2VPartialTransferFailureDic in place of the V2H
        /// failure flags. After the download it refreshes the local listing and, on channel 0,
        /// restores the button state and input panels.
        /// </summary>
        private void StartFTH2V(List<FolderItem> H2VSelectedInputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            try
            {
                RPCFTLog.WriteLogFile("StartFTH2V : " + itansferindex);
                if (channelnumber == 0)
                {
                    FTGridDisable();
                    OnProgressBarStatusChanged("Start", 0, "0", 0);
                    FTP_Show();
                    UpdateProgress(strings.Text_Acquiringfiledetails, channelnumber);
                    App.previousFile1 = string.Empty;
                    App.previousFile2 = string.Empty;
                }
                App.abortInsufficientSpaceDic[itansferindex] = false;
                App.abortFTDic[itansferindex] = false;
                App.stopFTDic[itansferindex] = false;
                App.H2VStopDic[itansferindex] = false;
                App.H2VPartialTransferFailureDic[itansferindex] = false;
                Flag_NeedWebSockDic[con1] = true;
                // Marks this index as an active download, so StopFileTransferProgressbar takes the
                // host-to-viewer stop path for it.
                HostToViewerDic[itansferindex] = true;
                CArchiveList m_InputList = new CArchiveList();
                H2VSelectedInputList.ForEach((FolderItem Item) =>
                {
                    if (Item.isFolder)
                    {
                        string ItemPath = Item.Path + "\\";
                        m_InputList.add(ItemPath);
                    }
                    else
                    {
                        m_InputList.add(Item.Path);
                    }
                });
                App.CheckIsEnableUdpConnection(con1);
                if (App.GetIsEnableUdpConnection(con2))
                {
                    App.IsUdpConnectionDic[con2] = true;
                }
                try
                {
                    FileTransferH2V objFileTransferH2V = new FileTransferH2V(this);
                    objFileTransferH2V.DoDownload(m_InputList, leftpath, rightpath, itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    RPCFTLog.WriteLogFile("EndFTH2V : " + itansferindex);
                    // Relists the local source path so downloaded items appear in the left pane.
                    LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                    if (channelnumber == 0)
                    {
                        UpdateButtonVisibility();
                        // Hit testing is turned back on through the dispatcher because this method
                        // runs off the UI thread.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                        {
                            LeftTopPanel.IsHitTestVisible = true;
                            RightTopPanel.IsHitTestVisible = true;
                            LocalRefresh.IsHitTestVisible = true;
                            RemoteRefresh.IsHitTestVisible = true;
                            RightFolderListing.IsHitTestVisible = true;
                            LeftFolderListing.IsHitTestVisible = true;
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // A failed download shows a disconnection message on the channel's progress
                    // line; the socket release below still runs.
                    UpdateProgress("File transfer Disconnected", channelnumber);
                    RPCFTLog.WriteLogFile("FT exception " + ex.ToString());
                }
                HostToViewerDic[itansferindex] = false;
                App.IsWebSocketFreeDic[con1] = true;
                App.IsUdpSocketFreeDic[con1] = true;
                Flag_NeedWebSockDic[con1] = false;
                UpdateMultipleTransferChannel(channelnumber);
                UpdateMultipleTransferEnd(itansferindex);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartFTH2V : " + ex.ToString());
            }
        }
        /// <summary>
        /// Blocks the calling transfer thread until the resume flag for con becomes true. It polls
        /// every 100 ms and returns at once if the flag is already true. It logs on the first wait
        /// and every 50th wait, about every 5 seconds. Once the count passes 2000, about 200
        /// seconds, it calls CloseFTforStuckState and stops waiting.
        /// </summary>
        public void CheckForReconnection(string sMsg, int con)
        {
            try
            {
                int waitingCount = 0;
                while (GetResumeTransfer(con) == false)
                {
                    waitingCount++;
                    if (waitingCount == 1)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " ->  Waiting For Retry Start - " + sMsg);
                    }
                    else if (waitingCount % 50 == 0)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " ->  Waiting For Retry - " + sMsg);
                    }
                    if (waitingCount > 2000)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " ->  Waiting For Retry End - " + sMsg);
                        try
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " ->  File transfer aborted due to network disconnection Popup @ : " + sMsg);
                            CloseFTforStuckState();
                            RPCFTLog.WriteLogFile(con.ToString() + " ->  File transfer aborted due to network disconnection Popup 1 @ : " + sMsg);
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("E @ CloseFTforStuckState 1 : " + ex.ToString());
                        }
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckForReconnection : " + ex.ToString());
            }
        }
        /// <summary>
        /// Shows a connection-failed message and then ends the application. bIsFTStuckPopupOpen is
        /// set before the dispatcher call and is not cleared here. So when several connections time
        /// out together, only the first call shows the message and the rest return early.
        /// </summary>
        public void CloseFTforStuckState()
        {
            try
            {
                if(bIsFTStuckPopupOpen)
                {
                    RPCFTLog.WriteLogFile("CloseFTforStuckState FT Stuck Popup Already Open");
                    return;
                }
                bIsFTStuckPopupOpen = true; 
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    try
                    {
                        // The de-DE culture passes 1 rather than 0 as ShowMsgBox's third argument;
                        // every other culture passes 0.
                        if (System.Globalization.CultureInfo.CurrentCulture.Name == "de-DE")
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, strings.Text_Connectionfailedtryagain, 1, string.Format(strings.CalvaBexHeader, ProductInfo.Name));
                        }
                        else
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, strings.Text_Connectionfailedtryagain, 0, string.Format(strings.CalvaBexHeader, ProductInfo.Name));
                        }
                        // Shutdown is requested and the process is then killed inside the same
                        // dispatcher callback, so nothing after ShowMsgBox returns keeps running.
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ CloseFTforStuckState : " + ex.ToString());
                    }
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CloseFTforStuckState : " + ex.ToString());
            }
        }
        /// <summary>
        /// Handles a socket failure on connection con. The lock makes failures on several
        /// connections run one at a time. The resume flag is cleared first, so threads in
        /// CheckForReconnection keep waiting until a reconnect sets it again or the wait times out.
        /// </summary>
        public void InitiateReconnection(string sMsg, int con, string sEx)
        {
            lock (_lockReconnectionObject)
            {
                try
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> E @ " + sMsg + " : " + sEx.ToString());
                    SetResumeTransfer(con, false);
                    bool bReconnectthissocket = false;
                    // A single-connection retry is tried only for a non-zero connection while the
                    // primary socket is still connected, and only if the proxy answers a ping.
                    if (con != 0 && SocketCommunication.GetInstance.CheckIfSock1Connected()) // Proxy Retry
                    {
                        try
                        {
                            string pingIpaddr = App.proxy;
                            if (App.connType == ConnectionChoice.TCP || App.connType == ConnectionChoice.UDT)
                            {
                                if (string.IsNullOrEmpty(pingIpaddr))
                                {
                                    IniFile ini = new IniFile("JALVERASettings.ini");
                                    pingIpaddr = ini.Read("HostBestProxy1", App.hostMacID);
                                    if (string.IsNullOrEmpty(pingIpaddr))
                                    {
                                        pingIpaddr = ini.Read("HostBestProxy", App.hostMacID);
                                    }
                                    int index = pingIpaddr.LastIndexOf(":");
                                    if (index > 0)
                                    {
                                        pingIpaddr = pingIpaddr.Substring(0, index);
                                    }
                                }
                            }
                            // An exception in this block leaves bReconnectthissocket false, so the
                            // code falls through to full reconnection.
                            bool result = App.PingHost(pingIpaddr);
                            RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateReconnection Ping to Proxy : " + pingIpaddr + " is " + result.ToString());
                            if (result)
                            {
                                bReconnectthissocket = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Hosts without multiple-transfer support always take the full reconnection
                    // path.
                    if(App.bSupportMultipleFT == false)
                    {
                        bReconnectthissocket = false;
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Reconnect all sockets for Host doesn't support Multiple FT");
                    }
                    RPCFTLog.WriteLogFile(con.ToString() + " -> bReconnectthissocket : " + bReconnectthissocket.ToString());
                    if (bReconnectthissocket)
                    {
                        // Closes and drops the ViewerMainClass for con and reconnects it. Resume
                        // is set only if CheckForSocketConnection succeeds; if it fails, or there
                        // is no entry for con, waiting threads stay blocked until
                        // CheckForReconnection times out.
                        if (ViewerMainClassDic.ContainsKey(con))
                        {
                            ViewerMainClassDic[con].CloseAllSockets();
                            try
                            {
                                ViewerMainClassDic.Remove(con);
                            }
                            catch (Exception)
                            {
                            }
                            if (CheckForSocketConnection(con, true))
                            {
                                SetResumeTransfer(con, true);
                            }
                            RPCFTLog.WriteLogFile(con.ToString() + " -> startresumefunctionality : " + GetResumeTransfer(con).ToString());
                        }
                    }
                    else
                    {
                        // Full reconnection: closes every socket, forces the connection type to
                        // WebSocketSSL, counts a proxy retry and marks the connection as down. A
                        // suite reconnection thread is started only while SuiteReconnectionThread
                        // is null, so a second failure during reconnection is only logged.
                        lanConnectionType = LanConnectionType.none;
                        CloseAllSockets();
                        App.suiteLaunch = true;
                        App.connType = ConnectionChoice.WebSocketSSL;
                        bFirstConnection = false;
                        proxyretrycount++;
                        Connectionestablished = false;
                        if (SuiteReconnectionThread == null)
                        {
                            UpdateMultipleTransferLogsUI("Reconnecting to remote computer");
                            RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateReconnection Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateReconnection Suite Reconnection Ignore");
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ InitiateReconnection : " + ex.ToString());
                }
            }
        }
        /// <summary>
        /// Closes sockets by connection type: the LAN server and the main, string and dual LAN
        /// sockets for TCP or UDT; both WebSocket clients, which are then set to null, for the
        /// WebSocket types. The ViewerMainClass map is cleared in every case.
        /// </summary>
        private void CloseAllSockets()
        {
            try
            {
                if (App.connType == ConnectionChoice.TCP || App.connType == ConnectionChoice.UDT)
                {
                    CloseLanServerIfRunning();
                    CloseLanMainSocketIfRunning();
                    CloseLanServerIfRunning();
                    CloseLANStringSocketIfRunning();
                    CloseLANDualSocketIfRunning();
                }
                else if (App.connType == ConnectionChoice.WebSocket || App.connType == ConnectionChoice.WebSocketSSL || App.connType == ConnectionChoice.WebSocket_Via_Proxy)
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                        webSock = null;
                    }
                    if (webSock2 != null)
                    {
                        webSock2.CloseConnection();
                        webSock2 = null;
                    }
                }
                ClearViewerMainClassDic();
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CloseAllSockets : " + ex.ToString());
            }
        }
        /// <summary>
        /// Iterates over a copy of the keys so entries can be removed during the loop. Each
        /// non-null entry is removed, has its sockets closed and is disposed. The final Clear drops
        /// any entries whose value was null.
        /// </summary>
        private void ClearViewerMainClassDic()
        {
            try
            {
                ViewerMainClassDic.Keys.ToList().ForEach((key) =>
                {
                    ViewerMainClass viewerMainClass;
                    ViewerMainClassDic.TryGetValue(key, out viewerMainClass);
                    if (viewerMainClass != null)
                    {
                        ViewerMainClassDic.Remove(key);
                        viewerMainClass.CloseAllSockets();
                        viewerMainClass.Dispose();
                    }
                });
                ViewerMainClassDic.Clear();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ClearViewerMainClassDic : " + ex.ToString());
            }
        }
        /// <summary>
        /// Reconnects connections 3 to 8 that a running transfer marked as needed. Connections 4, 6
        /// and 8 are tried only when VersionCheckForDualEngine returns zero or more. Each
        /// CheckForSocketConnection call passes false as its second argument.
        /// </summary>
        private void InitiateReconnectionForMultipleSocketConnection()
        {
            try
            {
                int dualVersion = VersionCheckForDualEngine();
                if (GetFlag_NeedWebSock(3))
                {
                    CheckForSocketConnection(3, false);
                }
                if (dualVersion >= 0 && GetFlag_NeedWebSock(4))
                {
                    CheckForSocketConnection(4, false);
                }
                if (GetFlag_NeedWebSock(5))
                {
                    CheckForSocketConnection(5, false);
                }
                if (dualVersion >= 0 && GetFlag_NeedWebSock(6))
                {
                    CheckForSocketConnection(6, false);
                }
                if (GetFlag_NeedWebSock(7))
                {
                    CheckForSocketConnection(7, false);
                }
                if (dualVersion >= 0 && GetFlag_NeedWebSock(8))
                {
                    CheckForSocketConnection(8, false);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitiateReconnectionForMultipleSocketConnection : " + ex.ToString());
            }
        }
        /// <summary>
        /// The direction and dual-direction lookups return false for an index that was never set,
        /// so callers need no key check.
        /// </summary>
        public bool GetViewerToHost(int index)
        {
            return (ViewerToHostDic.ContainsKey(index) && ViewerToHostDic[index]);
        }
        public bool GetHostToViewer(int index)
        {
            return (HostToViewerDic.ContainsKey(index) && HostToViewerDic[index]);
        }
        public bool GetViewerToHostDual(int index)
        {
            return (ViewerToHostDualDic.ContainsKey(index) && ViewerToHostDualDic[index]);
        }
        public bool GetHostToViewerDual(int index)
        {
            return (HostToViewerDualDic.ContainsKey(index) && HostToViewerDualDic[index]);
        }
        /// <summary>
        /// Returns null when no upload thread was stored for the index.
        /// </summary>
        public Thread GetViewerTohostThread(int index)
        {
            if (ViewerTohostThreadDic.ContainsKey(index))
            {
                return ViewerTohostThreadDic[index];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns null when no download thread was stored for the index.
        /// </summary>
        public Thread GetHostToViewerThread(int index)
        {
            if (HostToViewerThreadDic.ContainsKey(index))
            {
                return HostToViewerThreadDic[index];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// The size, count and time getters return 0 for an unknown index instead of throwing.
        /// </summary>
        public long GetTotalBackupSetSize(int index)
        {
            if (TotalBackupSetSizeDic.ContainsKey(index))
            {
                return TotalBackupSetSizeDic[index];
            }
            else
            {
                return 0;
            }
        }
        public long GetTotalBackupFileCount(int index)
        {
            if (TotalBackupFileCountDic.ContainsKey(index))
            {
                return TotalBackupFileCountDic[index];
            }
            else
            {
                return 0;
            }
        }
        public long GetCurrentBackupFileCount(int index)
        {
            if (CurrentBackupFileCountDic.ContainsKey(index))
            {
                return CurrentBackupFileCountDic[index];
            }
            else
            {
                return 0;
            }
        }
        public long GetCurrentBackedUpSize(int index)
        {
            if (CurrentBackedUpSizeDic.ContainsKey(index))
            {
                return CurrentBackedUpSizeDic[index];
            }
            else
            {
                return 0;
            }
        }
        public long GetRemainingTime(int index)
        {
            if (RemainingTimeDic.ContainsKey(index))
            {
                return RemainingTimeDic[index];
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns false for connections that no transfer has marked as needed.
        /// </summary>
        public bool GetFlag_NeedWebSock(int index)
        {
            return (Flag_NeedWebSockDic.ContainsKey(index) && Flag_NeedWebSockDic[index]);
        }
        /// <summary>
        /// Sets the shared Flag_NeedWebSock2 field and the per-connection flag to the same value.
        /// It then records the dual-engine state for the transfer in the upload or download
        /// dictionary chosen by v2h.
        /// </summary>
        public void UpdateDualEngineSocketFlags(int itansferindex, int con, bool value, bool v2h)
        {
            Flag_NeedWebSock2 = value;
            Flag_NeedWebSockDic[con] = value;
            if (v2h)
            {
                ViewerToHostDualDic[itansferindex] = value;
            }
            else
            {
                HostToViewerDualDic[itansferindex] = value;
            }
        }
        /// <summary>
        /// Makes sure the second connection of a dual-engine transfer exists. On channel 0, for
        /// WebSocket or WebSocketSSL with a non-UDP con2 and webSock2 missing or disconnected, it
        /// sends a one-byte notice over con1 and then starts the parallel secondary connection.
        /// Other channels reconnect con2 through CheckForSocketConnection; on the WebSocket types
        /// this happens only when con2 is not UDP.
        /// </summary>
        public void CheckForDualEngineSocketConnection(int itansferindex, int con1, int con2)
        {
            if (GetChannelWithIndex(itansferindex) == 0)
            {
                if ((App.connType == ConnectionChoice.WebSocket || App.connType == ConnectionChoice.WebSocketSSL) && !App.GetIsUdpConnection(con2) && (webSock2 == null || (webSock2 != null && webSock2.isConnected == false)))
                {
                    byte[] msgtosendtocli = new byte[1];
                    msgtosendtocli[0] = 231; //ServerSocketCreateNotification
                    SocketCommunication.GetInstance.Send(msgtosendtocli, 1, con1, false);
                    StartParallel_SecTCPConnection();
                }
            }
            else
            {
                if (App.connType == ConnectionChoice.TCP || App.connType == ConnectionChoice.UDT)
                {
                    CheckForSocketConnection(con2, false);
                }
                else if (App.connType == ConnectionChoice.WebSocket || App.connType == ConnectionChoice.WebSocketSSL || App.connType == ConnectionChoice.WebSocket_Via_Proxy)
                {
                    if (!App.GetIsUdpConnection(con2))
                    {
                        CheckForSocketConnection(con2, false);
                    }
                }
            }
        }
        /// <summary>
        /// Thread body for one channel. It opens a named manual-reset event whose name joins the
        /// stop constant, App.uniqueid and the channel number. It then waits on that event in a
        /// loop and, for each signal, runs StopFileTransferProgressbar on the UI thread for the
        /// channel's current transfer index.
        /// </summary>
        private void StopFileTransferEvent(int ichannelnumber)
        {
            int i = 0;
            // When creating the event throws, the loop waits 1 second and tries again. The break
            // at i >= 5 means at most five attempts are made.
            while (!(i > 5))
            {
                try
                {
                    var objEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + ichannelnumber);
                    while (true)
                    {
                        try
                        {
                            objEvent.WaitOne();
                            // A manual-reset event stays signalled until it is reset, so without
                            // Reset the next WaitOne would return at once and repeat the stop.
                            objEvent.Reset();
                            this.Dispatcher.Invoke(new Action(() => StopFileTransferProgressbar(GetIndexWithChannel(ichannelnumber))));
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // Thread abort is the only way out of the wait loop; the event handle
                            // is closed before leaving.
                            objEvent.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception at StopFileTransferEvent: " + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                    i++;
                    RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception while creating  event (" + i + ") at WaitForWindowCloseEvent: " + ex.Message);

                    if (i >= 5)
                        break;
                }
            }
        }
        /// <summary>
        /// Handles a user stop for one transfer on the UI thread. If a stop was already requested
        /// for the index in either direction, it only flashes the wait cursor and sends nothing.
        /// Otherwise it re-enables the panels and signals the host using the transfer's direction
        /// and the connection type.
        /// </summary>
        private void StopFileTransferProgressbar(int itansferindex)
        {
            if ((App.GetstopFT(itansferindex) == false) && (App.GetH2VStop(itansferindex) == false))
            {
                try
                {
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;
                    RPCFTLog.WriteLogFile("FileTransfer aborted by user");
                    // Download path: App.H2VStopDic is set only when the socket for the current
                    // connection type is connected. On the LAN path the value 45 is sent as one
                    // raw byte.
                    if ((GetHostToViewer(itansferindex)))
                    {
                        if (App.connType == ConnectionChoice.TCP || App.connType == ConnectionChoice.UDT)
                        {
                            if (LANStringSocket != null && LANStringSocket.Connected)
                            {
                                App.H2VStopDic[itansferindex] = true;
                                // The 100 ms pause runs on the UI thread, so the window does not
                                // respond for that time.
                                Thread.Sleep(100);
                                byte[] msgtoserver = new byte[1];
                                msgtoserver[0] = 45;
                                LANStringSocket.Send(msgtoserver, 1, System.Net.Sockets.SocketFlags.None);
                                RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                            }
                        }
                        else if (App.connType == ConnectionChoice.WebSocket || App.connType == ConnectionChoice.WebSocketSSL || App.connType == ConnectionChoice.WebSocket_Via_Proxy)
                        {
                            if (webSock != null && webSock.isConnected)
                            {
                                App.H2VStopDic[itansferindex] = true;
                                Thread.Sleep(100);
                                // Over WebSocket the same value is sent as the text "45" rather
                                // than as a byte.
                                webSock.SendData(45.ToString());
                                RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                            }
                            RPCFTLog.WriteLogFile("websock connection");
                        }
                    }
                    else if ((GetViewerToHost(itansferindex)))
                    {
                        RPCFTLog.WriteLogFile("V2H FileTransfer aborted by user");
                        // Upload path: App.stopFTDic is set before any socket check, so the local
                        // upload sees the stop even when nothing can be sent to the host.
                        App.stopFTDic[itansferindex] = true;
                        Thread.Sleep(100);
                        if (App.connType == ConnectionChoice.TCP || App.connType == ConnectionChoice.UDT)
                        {
                            if (LANStringSocket != null && LANStringSocket.Connected)
                            {
                                byte[] msgtoserver = new byte[1];
                                msgtoserver[0] = 45;
                                LANStringSocket.Send(msgtoserver, 1, System.Net.Sockets.SocketFlags.None);
                                RPCFTLog.WriteLogFile("LAN: V2H FileTransfer aborted by user");
                            }
                        }
                        else if (App.connType == ConnectionChoice.WebSocket || App.connType == ConnectionChoice.WebSocketSSL || App.connType == ConnectionChoice.WebSocket_Via_Proxy)
                        {
                            if (webSock != null && webSock.isConnected)
                            {
                                webSock.SendData(45.ToString());
                                RPCFTLog.WriteLogFile("WS: V2H FileTransfer aborted by user");
                            }
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("UNKNOWN Stop.");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in Stop_Click " + ex.ToString());
                }
            }
            else
            {
                // The wait cursor is set and then restored after 100 ms on the UI thread; nothing
                // else is done for a repeated stop.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                System.Threading.Thread.Sleep(100);
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion
    }
}
