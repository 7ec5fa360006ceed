/*
 * Runs the host-to-viewer download of a queued set of files and reports how it ended.
 * StartH2VBackup first checks free space on the destination drive and asks the user whether to
 * overwrite or skip existing files. It then downloads the chosen files through Download_File,
 * either one after another on connection 0 or split by size between connection 0 and a second
 * thread on connection 1 (StartThreadforFT_HToV). Each download sends a framed request over
 * SocketCommunication, and ReceiveCommandFromHost handles the reply. Socket failures are retried
 * by looping inside Download_File. Afterwards the method waits for the host's final
 * acknowledgement and posts the result. Stop and abort flags on App are checked between files at
 * every level.
 */
using CbtHook;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Odyssey;
// using RemotePCWebHelper;
using Spire.Pdf;
using Spire.Pdf.Bookmarks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObbeZa
{
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Must run off the UI thread, because it blocks on socket calls, sleeps and joins a worker
        /// thread, and it reaches the UI only through Dispatcher.Invoke. It first builds
        /// temp_FTDict, the files to fetch with their sizes, then downloads them, refreshes the
        /// left pane listing, and exchanges a closing command and acknowledgement with the host.
        /// The remember-all flags are reset at the end, so each batch starts with fresh prompts.
        /// </summary>
        private void StartH2VBackup()
        {
            if (H2VBackupList != null)
            {
                H2VBackupList.Reverse();
            }
            // When this stays false, Download_File checks free space before each file; once it is
            // true, those per-file checks are skipped for the whole batch.
            bool ignoreAvailableSizeCheck = false;
            string drive = string.Empty;
            try
            {
                // Any exception in this free-space probe is only logged. The batch then goes ahead
                // with per-file space checks, because ignoreAvailableSizeCheck is still false.
                if (H2VBackupList.Count > 0)
                {
                    // The destination is the left pane's current path, unless the transfer came
                    // from copy and paste. In that case it is the path saved in the settings file,
                    // or the desktop when that value is empty or the placeholder text.
                    string _destdrive = RPCConstants.LeftSourcePath;
                    if (App.H2VCopyAndPaste)
                    {
                        IniFile iniFile = new IniFile("RPCSettings.ini");
                        _destdrive = iniFile.Read("H2VCopiedDestinationPath", "General Settings");
                        if ((string.IsNullOrEmpty(_destdrive)) || (_destdrive == "<not a directory>"))
                        {
                            _destdrive = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                    }
                    // Keeps only the first path segment, after mapping forward slashes to
                    // backslashes and dropping leading separators. For example,
                    // "C:\Users\a\Desktop" gives "C:", and "/D:/data" becomes "\D:\data" and then
                    // "D:".
                    drive = (_destdrive).Replace('/', '\\').TrimStart('\\').Split('\\')[0];
                    DriveInfo d = new DriveInfo(drive);
                    // TotalBackupSetSize is read here as it stands on entry. This method only
                    // reassigns it after the selection loop, so the check uses the size set by
                    // whoever filled the list.
                    if (d.AvailableFreeSpace > TotalBackupSetSize)
                    {
                        ignoreAvailableSizeCheck = true;
                    }
                }
                else if (H2VBackupList.Count == 0) // added this check due to file copied sucessfully progress getting hidden after validation fails in host
                {
                    // An empty list still continues past this block. The selection loop then runs
                    // zero times, the total stays 0, and the sequential branch downloads nothing.
                    // The closing command and acknowledgement exchange further down still happens.
                    if ((App.H2VdragAndDrop) || (App.dragAndDrop) || (App.CopyAndPaste) || (App.H2VCopyAndPaste))
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            DnDCenterProgress.Text = "File transfer successfully completed";
                            DnDProgress.Text = "File transfer successfully completed";
                            DnDFile.Text = "";
                        }));
                        // Holds the completion text on screen for three seconds before the method
                        // carries on.
                        Thread.Sleep(3000);
                    }
                }
            }
            catch (Exception exc)
            {
                RPCFTLog.WriteLogFile("Exception getting Initial drive data " + exc.Message);
            }

            // Collects only the files the user agreed to transfer, keyed by path with their sizes.
            // totalfilesize is the sum of those sizes and decides the transfer mode below.
            Dictionary<string, long> temp_FTDict = new Dictionary<string, long>();
            long totalfilesize = 0;
            // Walks the list from the last index to the first, and prompts in that order.
            for (int i = H2VBackupList.Count - 1; i >= 0; i--)
            {
                string p = H2VBackupList.ElementAt(i).Key;
                bool Override = true;

                // handle remember checkbox Override check
                bool R = false;
                // A missing key leaves R false, so paths not recorded as existing skip the
                // overwrite prompt entirely.
                ExistingItemDictionary.TryGetValue(p, out R);

                // The prompt runs synchronously on the UI thread. The ref flag lets the dialog's
                // remember-all box switch later files to the stored answer without asking again.
                if (R)
                {
                    // Every decision here and in the skip block overwrites bOverrideCancelled.
                    // After the loop it holds the outcome of the last file that was decided, and
                    // that value picks the final "skipped" or "completed" message.
                    if (!(isRemAllChkdForOvrride))
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Windows.Forms.MethodInvoker(delegate
                        {
                            if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, p + " " + global::ObbeZa.Properties.strings.Message_existsinthisComputerDoyouwanttooverridetheexistingfile, ref isRemAllChkdForOvrride, 3, "RemotePC"))
                            {
                                remDlgResultForOvrride = false;
                                Override = false;
                                bOverrideCancelled = true;
                                UpdateProgress(global::ObbeZa.Properties.strings.Text_Skipped + " : " + p);
                            }
                            else
                            {
                                remDlgResultForOvrride = true;
                                bOverrideCancelled = false;
                            }
                        }));
                    }
                    else
                    {
                        // Remember-all is checked, so the first stored answer is reused for this
                        // path without showing a dialog.
                        Override = remDlgResultForOvrride;
                        if (Override == false)
                        {
                            bOverrideCancelled = true;
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Skipped + " : " + p);
                        }
                        else
                        {
                            bOverrideCancelled = false;
                        }
                    }
                }
                // handle remember checkbox skip check
                if (skipFileListH2V.Keys.Contains(p))
                {
                    // A true entry forces a skip. It also stores false as the remembered answer.
                    // In that case the prompt condition below is false, so the else branch assigns
                    // that stored false again and the file stays skipped.
                    if (skipFileListH2V[p])
                    {
                        remDlgResultForskip = false;
                        Override = false;
                        bOverrideCancelled = true;
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Skipped + " : " + p);
                    }
                    // Prompts only for entries marked false, and only until remember-all is
                    // ticked. Otherwise the answer stored in remDlgResultForskip is reused.
                    if (!(isRemAllChkdForSkip) && !skipFileListH2V[p])
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Windows.Forms.MethodInvoker(delegate
                        {
                            if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, p + " " + global::ObbeZa.Properties.strings.Message_existsinthisComputerDoyouwanttoreplacetheexistingfile, ref isRemAllChkdForSkip, 3, "RemotePC"))
                            {
                                remDlgResultForskip = false;
                                Override = false;
                                bOverrideCancelled = true;
                                UpdateProgress(global::ObbeZa.Properties.strings.Text_Skipped + " : " + p);
                            }
                            else
                            {
                                remDlgResultForskip = true;
                                bOverrideCancelled = false;
                            }
                        }));
                    }
                    else
                    {
                        Override = remDlgResultForskip;
                        if (Override == false)
                        {
                            bOverrideCancelled = true;
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Skipped + " : " + p);
                        }
                        else
                        {
                            bOverrideCancelled = false;
                        }
                    }
                }
                // Override starts true, so a file that appears in neither dictionary is always
                // queued.
                if (Override)
                {
                    totalfilesize += H2VBackupList.ElementAt(i).Value;
                    temp_FTDict.Add(p, H2VBackupList.ElementAt(i).Value);
                }
                // Checked after each file is handled, so files not yet reached when a stop flag is
                // raised are never queued.
                if (App.stopFT || App.abortFT || App.H2VStop)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("For Loop Break...");
                    }
                    break;
                }
            }
            // TotalBackupSetSize is replaced by the size of the selected files only. Skipped files
            // no longer count.
            TotalBackupSetSize = totalfilesize;
            RPCFTLog.WriteLogFile("Total size to be download : " + totalfilesize);

            try
            {
                // Orders the selected files from largest to smallest, so that alternating indices
                // below give both connections a similar share of the work.
                temp_FTDict = temp_FTDict.OrderByDescending(c => c.Value).ToDictionary(x => x.Key, x => x.Value);
                // Parallel mode needs more than 10485760 bytes in total (10 × 1024 × 1024), at
                // least two files, and a non-negative result from VersionCheckForDualEngine. If
                // any of these fails, the sequential branch downloads everything on connection 0.
                if (totalfilesize > 10485760 && temp_FTDict.Count() > 1 && VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Parallel transfer  H to V" + App.connType);
                    // For connection types 2 and 4, a second connection is opened only when none
                    // exists or the existing one reports it is not connected. First the single
                    // command byte 231 is sent on connection 0, then
                    // StartParallel_SecTCPConnection is called.
                    if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock2 == null || (webSock2 != null && !webSock2.isConnected_Con2))
                        {
                            byte[] bytes = new byte[1];
                            bytes[0] = 231;
                            SocketCommunication.GetInstance.Send(bytes, 1, 0);
                            StartParallel_SecTCPConnection();
                        }
                    }
                    // Tells the ObjectDisposedException handler in Download_File to treat a dead
                    // second connection as a reason to reconnect. StartThreadforFT_HToV clears it
                    // when its loop ends normally.
                    Flag_NeedWebSock2 = true;
                    stopwatch.Reset();
                    stopwatch.Start();

                    // The worker takes the odd indices on connection 1, and this thread takes the
                    // even indices on connection 0. For sizes 50, 40, 30, 20 and 10, this thread
                    // fetches 50, 30 and 10, and the worker fetches 40 and 20.
                    Thread t13 = new Thread(() => { StartThreadforFT_HToV(temp_FTDict, drive, ignoreAvailableSizeCheck); });
                    t13.SetApartmentState(ApartmentState.STA);
                    t13.Start();
                    // A stop flag ends only this half early. The worker checks the same flags
                    // itself, and the Join below waits for it either way.
                    for (int i = 0; i < temp_FTDict.Count(); i += 2)
                    {
                        Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck);
                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCFTLog.WriteLogFile("For Loop Break...");
                            }
                            break;
                        }
                    }
                    RPCFTLog.WriteLogFile("Parallel transfer half part finished");
                    try
                    {
                        // The Join keeps the closing steps below from running while connection 1
                        // may still be receiving a file.
                        if (t13.ThreadState != System.Threading.ThreadState.Unstarted)
                        {
                            if (t13.IsAlive)
                                t13.Join();
                        }
                    }
                    catch (Exception)
                    {
                        RPCFTLog.WriteLogFile("exception while joining threads");
                    }
                    RPCFTLog.WriteLogFile("after join");
                }
                else
                {
                    RPCFTLog.WriteLogFile("Normal transfer block");
                    stopwatch.Reset();
                    stopwatch.Start();
                    // Downloads every selected file in descending size order on connection 0 and
                    // stops at the first raised stop flag.
                    for (int i = 0; i < temp_FTDict.Count(); i++)
                    {
                        Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck);
                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCFTLog.WriteLogFile("For Loop Break...");
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception L)
            {
                RPCFTLog.WriteLogFile("Exception while H to V download : " + L.Message);
            }

            // reset override flag here
            isRemAllChkdForOvrride = false;
            // Clearing both remember-all flags here means the next batch asks again instead of
            // reusing this batch's answers.
            isRemAllChkdForSkip = false;

            // Refreshes the left pane listing on the UI thread so that downloaded files show up,
            // with the wait cursor shown while it reloads.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
            new System.Windows.Forms.MethodInvoker(delegate
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                RefreshFolderListing(RPCConstants.LeftSourcePath);
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }));

            // The single command byte 52 goes out on connection 0 only when no stop flag is set. A
            // stopped or aborted run skips the acknowledgement exchange and reports "aborted"
            // instead.
            if (!App.stopFT && !App.abortFT && !App.H2VStop)
            {

                byte[] data = new byte[1];
                data[0] = 52;
                SocketCommunication.GetInstance.Send(data, 1, 0);
                // The host version is compared as its digits with the dots removed. For example,
                // "7.3.2" becomes 732, which is more than 731, so the method waits for an
                // acknowledgement, while "7.3.1" gives 731 and does not wait. If none of the three
                // conditions holds, this method posts no completion status.
                if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6")
                {
                    byte[] resData = new byte[4];

                    RPCFTLog.WriteLogFile("Waiting for ack from host");
                    // Blocks until the host sends a 4-byte integer, which is decoded in the
                    // machine's byte order. A value of 0 means the host reported success. Any
                    // other value is shown as a host-side failure.
                    SocketCommunication.GetInstance.Receive(ref resData, 4, -1, 0);
                    int ack = BitConverter.ToInt32(resData, 0);
                    RPCFTLog.WriteLogFile("got ack from host : " + ack);
                    if (ack == 0)
                    {
                        // Even when the host returns 0, a partial failure recorded by this viewer
                        // still leads to the "one or more files" message.
                        if (App.H2VPartialTransferFailure == false)
                        {
                            // changed to make close ft will be executed before displaying message box
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                            new System.Windows.Forms.MethodInvoker(delegate
                            {
                                FTP_Close();
                                FTGrid.IsEnabled = true;
                                FTGrid.Opacity = 1;
                            }));
                            // FTP_Close runs on the UI thread before the status text is posted, so
                            // the grid is re-enabled before the final message appears.
                            if (bOverrideCancelled)
                            {
                                UpdateProgress(global::ObbeZa.Properties.strings.Text_SkippedFiletransfer);
                            }
                            else
                            {
                                UpdateProgress(global::ObbeZa.Properties.strings.Text_Filetransfersuccessfullycompleted);
                            }
                            RPCFTLog.WriteLogFile("File transfer successfully completed");
                            // In drag-and-drop and copy-and-paste modes the small progress panel
                            // shows the result too, and the thread waits three seconds so the text
                            // is visible.
                            if ((App.H2VdragAndDrop) || (App.dragAndDrop) || (App.CopyAndPaste) || (App.H2VCopyAndPaste))
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                                {
                                    DnDCenterProgress.Text = global::ObbeZa.Properties.strings.Text_Filetransfersuccessfullycompleted;
                                    DnDProgress.Text = global::ObbeZa.Properties.strings.Text_Filetransfersuccessfullycompleted;
                                    DnDFile.Text = "";
                                }));
                                Thread.Sleep(3000);
                            }
                            RPCFTLog.WriteLogFile("File transfer successfully completed");
                        }
                        else
                        {
                            // Shows the partial-failure text, including in the drag-and-drop
                            // panel, so that its status line changes from the in-progress text.
                            // The pause here is two seconds.
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Oneormorefilesdidnottransfersucessfully);
                            // added this here as console won't receive complete status if one or more files didn't transfer s sucessfully
                            if ((App.H2VdragAndDrop) || (App.dragAndDrop) || (App.CopyAndPaste) || (App.H2VCopyAndPaste))
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                                {
                                    DnDCenterProgress.Text = global::ObbeZa.Properties.strings.Text_Oneormorefilesdidnottransfersucessfully;
                                    DnDProgress.Text = global::ObbeZa.Properties.strings.Text_Oneormorefilesdidnottransfersucessfully;
                                    DnDFile.Text = "";
                                }));
                                Thread.Sleep(2000);
                            }
                            RPCFTLog.WriteLogFile(" Viewer issue: One or more file(s) didn't transfer successfully");
                        }
                    }
                    else
                    {
                        // A non-zero acknowledgement skips FTP_Close and the drag-and-drop panel
                        // update. Only the progress text and the log record the failure.
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Oneormorefilesdidnottransfersucessfully);
                        RPCFTLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully");
                    }
                }
            }
            else
            {
                // Reached when a stop or abort flag was set during selection or download.
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Filetransferaborted);
            }
            if (stopwatch.IsRunning)
            {
                stopwatch.Stop();
            }
            // Plain CopyAndPaste is not in this list, so that mode does not call CloseCopyAndPaste
            // here.
            if ((App.H2VCopyAndPaste) || (App.dragAndDrop) || (App.H2VdragAndDrop))
            {
                CloseCopyAndPaste();
            }
        }
        /// <summary>
        /// Puts the window into its in-progress state on the UI thread. It dims FTGrid to 30%
        /// opacity, shows the progress panel, and swaps the confirmation panel for the cancel
        /// panel. For one product name it also loads a different logo, and any image load error is
        /// logged without stopping the rest.
        /// </summary>
        public void FTP_Show()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
            new System.Windows.Forms.MethodInvoker(delegate
            {
                FTGrid.Opacity = 0.3;
                this.FTProgress.Visibility = Visibility.Visible;
                if (App.strProductname == "Helpdesk")
                {
                    try
                    {
                        ConfirmationLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                    }
                    catch (Exception exe)
                    {
                        RPCFTLog.WriteLogFile(exe.ToString());
                    }
                }
                ConfirmationGrid.Visibility = Visibility.Collapsed;
                CancelGrid.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Worker half of the parallel mode. It downloads indices 1, 3, 5 and so on of the
        /// size-ordered dictionary on connection 1 and stops when a stop flag is seen.
        /// </summary>
        private void StartThreadforFT_HToV(Dictionary<string, long> temp_FTDict, string drive, bool ignoreAvailableSizeCheck)
        {
            RPCFTLog.WriteLogFile("Entered in H to V parallel transfer files");
            // Marks the second connection as busy for the whole run. It is set free again after
            // the try block, whether the loop finished, stopped early or threw.
            App.IsWebSocket2Free = false;
            try
            {
                // With exactly two files, only index 1 runs here. The calling thread handles index
                // 0.
                for (int i = 1; i < temp_FTDict.Count(); i += 2)
                {
                    Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck, 1);
                    if (App.stopFT || App.abortFT || App.H2VStop)
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("For Loop Break...");
                        }
                        break;
                    }
                }
                // Reached only when the loop exits without an exception. After an exception the
                // flag stays as it was.
                Flag_NeedWebSock2 = false;
            }
            catch (Exception kl)
            {
                RPCFTLog.WriteLogFile(" Exception in 2nd thread" + kl.ToString());
            }
            App.IsWebSocket2Free = true;
            RPCFTLog.WriteLogFile("parallel thread H to V ended");
        }

        /// <summary>
        /// Fetches one file on the connection given by con (0 for the main connection, 1 for the
        /// second). It sends a start or resume request and lets ReceiveCommandFromHost receive the
        /// data. The do-while repeats only while InnerTryCatchReact_Download_File is true. A socket
        /// exception on connection 1 sets that flag directly, and on connection 0 ExecuteWithDelay
        /// is handed the flag by ref. Every repeat waits for startresumefunctionality again before
        /// anything is sent.
        /// </summary>
        private void Download_File(string strPath, string drive, bool ignoreAvailableSizeCheck, int con = 0)
        {
            // False sends a fresh request (command byte 42). True means the previous attempt hit a
            // connection error, so the request is sent with command byte 43 and the path is
            // recorded for the resume.
            bool InnerTryCatchReact_Download_File = false;
            // Passed by ref to ExecuteWithDelay. While it is 0, a connection error may also send
            // the "network break down" pipe message. It is not reset inside this method, so that
            // message can go out at most once per call while the value stays 0.
            int isSocketExceptionOccured = 0;

            do
            {
                int c1 = 0;
                // Polls every 100 ms until another part of the class sets
                // startresumefunctionality. A log line is written on the first pass and every 50th
                // pass, so about every five seconds.
                while (!startresumefunctionality)
                {
                    c1++;
                    if (c1 == 1)
                    {
                        RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg Start - Download_File");
                    }
                    else if (c1 % 50 == 0)
                    {
                        RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg - Download_File");
                    }
                    // After 1001 polls, about 100 seconds, the transfer is treated as stuck.
                    // CloseFTforStuckState shows a message and ends the process. If that throws,
                    // the transfer is aborted through App.abortFT and the window is closed
                    // instead.
                    if (c1 > 1000)
                    {
                        RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg End - Download_File");
                        try
                        {
                            RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ Download_File Popup");
                            CloseFTforStuckState();
                            RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ Download_File");
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("E @ Download_File Websocket Close 1 : " + e.ToString());
                            App.abortFT = true;
                            try
                            {
                                UpdateProgress(global::ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain);
                                OnClose();
                            }
                            catch (Exception ee)
                            {
                                RPCFTLog.WriteLogFile("E @ Download_File Websocket Close 2 : " + ee.ToString());
                            }
                        }
                        // Returns without sending anything for this file. The callers' loops then
                        // stop at their next stop-flag check if abortFT was set.
                        return;
                    }
                    Thread.Sleep(100);
                }
                try
                {
                    if (!App.H2VStop)
                    {

                        // The free-space check and the fresh request happen only on the first
                        // attempt. Retries go straight to the resume request.
                        if (!InnerTryCatchReact_Download_File)
                        {
                            // Runs only when the batch-level check in StartH2VBackup could not
                            // show enough room. The file's size comes from FileSizeArray, and a
                            // path with no entry there is not checked.
                            if (!ignoreAvailableSizeCheck)
                            {
                                RPCFTLog.WriteLogFile("DRIVE " + drive);
                                try
                                {
                                    long AvailSize = 0;
                                    // If the drive has less free space than this file's size, the
                                    // user is told, the listing is refreshed, and the loop ends
                                    // without requesting the file. Errors reading the drive are
                                    // logged and the request goes ahead.
                                    if (FileSizeArray.TryGetValue(strPath, out AvailSize))
                                    {
                                        if (new DriveInfo(drive).AvailableFreeSpace < AvailSize)
                                        {
                                            try
                                            {
                                                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                new System.Windows.Forms.MethodInvoker(delegate
                                                {
                                                    Window window = null;
                                                    // In drag-and-drop mode the message box gets no
                                                    // owner window. In other modes it is owned by this
                                                    // window.
                                                    if (!App.dragAndDrop)
                                                    {
                                                        window = this;
                                                    }
                                                    CommonUtilityFunctions.ShowMsgBox(window, global::ObbeZa.Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain, 1, "RemotePC");
                                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                                    RefreshFolderListing(RPCConstants.LeftSourcePath);
                                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                                                }));
                                                UpdateProgress(global::ObbeZa.Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);
                                                if (stopwatch.IsRunning)
                                                {
                                                    stopwatch.Stop();
                                                }
                                            }
                                            catch (Exception L)
                                            {
                                                RPCFTLog.WriteLogFile("Exception getting drive data " + L.Message);
                                            }
                                            // Leaves the do-while, so this file is never
                                            // requested. The caller's loop goes on to the next
                                            // file unless a stop flag is set.
                                            break;
                                        }
                                    }
                                }
                                catch (Exception Exd)
                                {
                                    RPCFTLog.WriteLogFile("Exception getting drive data " + Exd.Message);
                                }

                            }
                            // Start request framing: one command byte, then the UTF-8 byte length
                            // of the path as a 4-byte integer, then the path bytes. For example,
                            // "C:\a.txt" is sent as 42, the length 8 and 8 path bytes.
                            RPCFTLog.WriteLogFile("Starting Download for " + strPath + "in con : " + con);
                            byte[] data = new byte[1];
                            data[0] = 42;
                            SocketCommunication.GetInstance.Send(data, 1, con);

                            byte[] strFilePath = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int fileNameLength = strFilePath.Length;
                            // BitConverter uses the machine's byte order for the length prefix.
                            byte[] fileNameLen_Bytes = BitConverter.GetBytes(fileNameLength);

                            SocketCommunication.GetInstance.Send(fileNameLen_Bytes, 4, con);
                            SocketCommunication.GetInstance.Send(strFilePath, fileNameLength, con);

                        }
                        else
                        {
                            // The resumed path is stored per connection so that the reply handling
                            // can tell which file each connection is resuming.
                            if (con == 0)
                            {
                                strH2VResumeFilePath = strPath;
                            }
                            else
                            {
                                strH2VResumeFilePath_Con2 = strPath;
                            }
                            RPCFTLog.WriteLogFile("Resuming Download for " + strPath);
                            byte[] data = new byte[1];
                            // Same framing as the start request, but with command byte 43.
                            data[0] = 43;
                            SocketCommunication.GetInstance.Send(data, 1, con);

                            byte[] strFilePath = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int fileNameLength = strFilePath.Length;
                            byte[] fileNameLen_Bytes = BitConverter.GetBytes(fileNameLength);

                            SocketCommunication.GetInstance.Send(fileNameLen_Bytes, 4, con);
                            SocketCommunication.GetInstance.Send(strFilePath, fileNameLength, con);
                        }
                        // Receives the host's reply for this file on the same connection. The
                        // shared stopwatch is passed by ref.
                        ReceiveCommandFromHost(ref stopwatch, strPath, con);

                        // The stop check comes before the flag is cleared, so a stopped transfer
                        // leaves the loop immediately.
                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCFTLog.WriteLogFile("While loop break...");
                            }
                            break;
                        }
                        // A completed exchange clears the retry flag, which ends the do-while for
                        // this file.
                        InnerTryCatchReact_Download_File = false;

                    }
                    else
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("H2V Stop Break...");
                        }
                        break;
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Access errors are shown to the user, and the retry flag is cleared so the
                    // file is not retried. startresumefunctionality is also reset, so the next
                    // Download_File call waits for it to be set again.
                    startresumefunctionality = false;
                    UpdateButtonVisibility();
                    UpdateProgress(ex.Message);
                    RPCFTLog.WriteLogFile("UnauthorizedAccessException in StartH2VBackup ------" + ex.Message);
                    InnerTryCatchReact_Download_File = false;
                }
                catch (SocketException se)
                {
                    // Resetting startresumefunctionality makes any retry wait in the polling loop
                    // until the connection is reported ready, or until the 100-second stuck limit
                    // is reached.
                    startresumefunctionality = false;
                    RPCFTLog.WriteLogFile("Connection Error 1 " + se.ToString());
                    if (stopwatch.IsRunning)
                        stopwatch.Stop();
                    // The pipe notice is skipped in drag-and-drop, copy-and-paste and suite modes,
                    // and after the first connection error within this call.
                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch && isSocketExceptionOccured == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + se.ToString());
                    }

                    // A failure on the second connection is retried by looping again with the
                    // resume request. The connection-0 reconnection handling below is not run for
                    // it.
                    if (con != 0)
                    {
                        InnerTryCatchReact_Download_File = true;
                        continue;
                    }
                    else
                    {
                        // Connection 0 failed: the window is marked disconnected before deciding
                        // whether a suite reconnection is needed.
                        Connectionestablished = false;
                        UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                        //Check if con0 is dead, but con1 is live
                        bool SocketStatus = SocketCommunication.GetInstance.CheckIfConnected();

                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + SocketStatus.ToString());
                        // A suite reconnection starts only in suite mode, when no reconnect is
                        // already flagged and connection 0 reports it is not connected. A new
                        // thread is created only if none exists or the previous one has finished,
                        // and it is started only when hostOsType is "6".
                        if (App.suiteLaunch && !App.SuiteReconnect && !SocketStatus)
                        {
                            if (webSock2 != null)
                                webSock2.CloseConnection();

                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + se.ToString());
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null && App.hostOsType == "6")
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else
                            {
                                if (!SuiteReconnectionThread.IsAlive)
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection..." + se.ToString());
                                    SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                    if (SuiteReconnectionThread != null && App.hostOsType == "6")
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
                        // ExecuteWithDelay sets the retry flag and counter by ref. Its return
                        // value decides whether this file's loop ends now.
                        if (ExecuteWithDelay(ref InnerTryCatchReact_Download_File, ref isSocketExceptionOccured))
                            break;
                    }
                }
                catch (ObjectDisposedException se)
                {
                    // Unlike the socket handler, this one leaves startresumefunctionality
                    // unchanged, and it treats failures on both connections through the same
                    // connection-0 path.
                    RPCFTLog.WriteLogFile("Connection Error 2 " + se.ToString());
                    if (stopwatch.IsRunning)
                        stopwatch.Stop();
                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch && isSocketExceptionOccured == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + se.ToString());
                    }
                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    //Check if con0 is dead, but con1 is live
                    bool SocketStatus = SocketCommunication.GetInstance.CheckIfConnected();

                    RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + SocketStatus.ToString());
                    // Here a suite reconnection is also started when the second connection is
                    // needed for a parallel transfer and reports it is not connected, even if
                    // connection 0 is still up.
                    if (App.suiteLaunch && !App.SuiteReconnect)
                    {
                        if (!SocketStatus || (Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2()))
                        {
                            if (webSock2 != null)
                                webSock2.CloseConnection();

                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + se.ToString());
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null && App.hostOsType == "6")
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else
                            {
                                if (!SuiteReconnectionThread.IsAlive)
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection..." + se.ToString());
                                    SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                    if (SuiteReconnectionThread != null && App.hostOsType == "6")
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
                    // Same retry decision as for socket errors: ExecuteWithDelay updates both ref
                    // values and says whether to stop.
                    if (ExecuteWithDelay(ref InnerTryCatchReact_Download_File, ref isSocketExceptionOccured))
                        break;
                }
                catch (System.IO.IOException e1)
                {
                    // I/O errors are logged and the loop ends, so the caller moves on to the next
                    // file.
                    RPCFTLog.WriteLogFile(e1.Message.ToString());
                    InnerTryCatchReact_Download_File = false;
                }
                catch (Exception ex)
                {
                    // Other exceptions end this file's loop. In drag-and-drop and copy-and-paste
                    // modes the whole process exits with code 0 instead.
                    RPCFTLog.WriteLogFile("Unknown exeption at h2v backup " + ex.ToString());
                    InnerTryCatchReact_Download_File = false;
                    if ((App.H2VdragAndDrop) || (App.dragAndDrop) || (App.CopyAndPaste) || (App.H2VCopyAndPaste))
                    {
                        Environment.Exit(0);
                    }
                }
            } while (InnerTryCatchReact_Download_File);
        }
        /// <summary>
        /// Last resort for a transfer that never became ready. On the UI thread it shows a
        /// connection-failed message and then shuts down the application and kills the process, so
        /// nothing after the call normally runs.
        /// </summary>
        public void CloseFTforStuckState()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
            new System.Windows.Forms.MethodInvoker(delegate
            {
                try
                {
                    // The German culture gets a different message box type number than every other
                    // culture. The text is the same in both cases.
                    if (System.Globalization.CultureInfo.CurrentCulture.Name == "de-DE")
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Text_Connectionfailedtryagain, 1, "RemotePC");
                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Text_Connectionfailedtryagain, 0, "RemotePC");
                    }
                    // Kill follows Shutdown so the process ends even if shutdown does not finish.
                    // Any exception from the message box or shutdown is only logged.
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception er)
                {
                    RPCFTLog.WriteLogFile("E @ CloseFTforStuckState : " + er.ToString());
                }
            }));
        }
    }
}
