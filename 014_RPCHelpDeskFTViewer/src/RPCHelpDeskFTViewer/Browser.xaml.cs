/*
 * Downloads a queued set of host files to this computer over the socket connection, then reports
 * the result in the window. StartH2VBackup checks free space on the destination drive and asks the
 * user about name clashes. It then orders the accepted files largest first and either fetches them
 * one by one or splits them between the calling thread on connection 0 and a second thread on
 * connection 1. Each file goes through Download_File, which sends a length-prefixed path request
 * and hands the reply to ReceiveCommandFromHost, retrying with a resume request after connection
 * errors. The App stop and abort flags, the remember-all dialog flags, bOverrideCancelled, the
 * stopwatch and Flag_NeedWebSock2 are shared across these methods and threads.
 */
#region namespace
using EditableTextBlockSample;
using Microsoft.Win32;
using Newtonsoft.Json;
using CalvaBexHelpers;
using ObbeZa;
using RPCFTViewer.Layout_Controls;
using ObbeZa.Properties;
using RPCFTViewer.ReconnectControl;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Printing;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using WebSocketClient_Con2;
using WindowsHook;
using Path = System.IO.Path;
using TextDataFormat = System.Windows.TextDataFormat;
#endregion
namespace ObbeZa
{
public partial class Browser : System.Windows.Window, INotifyPropertyChanged
{
        #region Host to Viwer : Download  CS Source
       
        /// <summary>
        /// Blocks on dialogs, sleeps and socket receives while it runs. Every change to the window
        /// therefore goes through Dispatcher.Invoke rather than touching controls directly.
        /// </summary>
        private void StartH2VBackup()
        {
            // Set true only when the destination drive has more free space than
            // TotalBackupSetSize. When true, Download_File skips its per-file free space check.
            bool ignoreAvailableSizeCheck = false;
            // Stays empty when the list is empty or the probe below fails before assignment. It is
            // still passed to every Download_File call.
            string drive = string.Empty;
            
            try
            {
                // Only a non-empty list probes the destination drive. An empty list just shows the
                // completed text in drag-and-drop or paste modes.
                if (H2VBackupList.Count > 0)
                {
                    string DestPath = RPCConstants.LeftSourcePath;
                    // Copy-and-paste downloads read their destination from RPCSettings.ini. They
                    // fall back to the desktop when the entry is empty or holds the "<not a
                    // directory>" marker.
                    if (App.H2VCopyAndPaste)
                    {
                        IniFile ini = new IniFile("RPCSettings.ini");
                        DestPath = ini.Read("H2VCopiedDestinationPath", "General Settings");
                        if (string.IsNullOrEmpty(DestPath) || DestPath == "<not a directory>")
                        {
                            DestPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        }
                    }
                    // Takes the first path segment after normalising slashes, e.g. "C:/Users/x"
                    // becomes "C:\Users\x" and yields "C:" as the drive name.
                    drive = DestPath.Replace('/', '\\').TrimStart('\\').Split('\\')[0];

                    DriveInfo dInfo = new DriveInfo(drive);
                    // Compares against the field TotalBackupSetSize, not the local total that is
                    // computed further down from the files the user accepts.
                    if (dInfo.AvailableFreeSpace > TotalBackupSetSize)
                    {
                        ignoreAvailableSizeCheck = true;
                    }
                }
                else if (H2VBackupList.Count == 0)
                {
                    if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                        {
                            this.DnDCenterProgress.Text = "File transfer successfully completed";
                            this.DnDProgress.Text = "File transfer successfully completed";
                            this.DnDFile.Text = "";
                        });
                        // Keeps the completed text on screen for three seconds before the method
                        // carries on.
                        Thread.Sleep(3000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as a drive name DriveInfo rejects, leaves
                // ignoreAvailableSizeCheck false, so each file gets its own free space check.
                RPCFTLog.WriteLogFile("Exception getting Initial drive data " + ex.Message);
            }

            // Collects only the files that will actually be requested, keyed by path with their
            // sizes from H2VBackupList.
            Dictionary<string, long> temp_FTDict = new Dictionary<string, long>();
            long totalBackupSetSize = 0;
            // Walks the list from its last entry to its first. The visiting order does not decide
            // the download order, because the set is re-sorted by size afterwards.
            for (int count = H2VBackupList.Count - 1; count >= 0; count--)
            {
                string fileName = H2VBackupList.ElementAt(count).Key;

                // Starts true, so a file is downloaded unless a prompt or a remembered answer
                // below turns it down.
                var Override = true;
                bool flag = false;
                // A name missing from ExistingItemDictionary leaves flag false, so no overwrite
                // prompt is shown for it.
                ExistingItemDictionary.TryGetValue(fileName, out flag);

                if (flag)
                {
                    // Until the remember-all box is ticked, each clash shows a dialog. After that,
                    // the stored answer in remDlgResultForOvrride is reused for the rest of the
                    // run.
                    if (!isRemAllChkdForOvrride)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            // The remember-all flag is passed by ref into the dialog call. A true
                            // result keeps the file and clears bOverrideCancelled.
                            if (CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, fileName + " " + Properties.strings.Message_existsinthisComputerDoyouwanttooverridetheexistingfile, ref isRemAllChkdForOvrride, 3, "CalvaBex"))
                            {
                                remDlgResultForOvrride = true;
                                bOverrideCancelled = false;
                            }
                            else
                            {
                                remDlgResultForOvrride = false;
                                // The delegate writes the captured local. Dispatcher.Invoke waits
                                // for it to finish, so the loop sees the new value when it reaches
                                // the Override check.
                                Override = false;
                                bOverrideCancelled = true;
                                UpdateProgress(Properties.strings.Text_Skipped + " : " + fileName);
                            }
                        });
                    }
                    else
                    {
                        Override = remDlgResultForOvrride;
                        if (!Override)
                        {
                            bOverrideCancelled = true;
                            UpdateProgress(Properties.strings.Text_Skipped + " : " + fileName);
                        }
                        else
                        {
                            bOverrideCancelled = false;
                        }
                    }
                }

                // A second prompt for names in skipFileListH2V. It has its own remember-all flag
                // and stored answer, separate from the overwrite prompt above.
                if (skipFileListH2V.Contains(fileName))
                {
                    if (!isRemAllChkdForSkip)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            if (CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, fileName + " " + Properties.strings.Message_existsinthisComputerDoyouwanttoreplacetheexistingfile, ref isRemAllChkdForSkip, 3, "CalvaBex"))
                            {
                                remDlgResultForskip = true;
                                bOverrideCancelled = false;
                            }
                            else
                            {
                                remDlgResultForskip = false;
                                Override = false;
                                bOverrideCancelled = true;
                                UpdateProgress(Properties.strings.Text_Skipped + " : " + fileName);
                            }
                        });
                    }
                    else
                    {
                        // Here the remembered answer is assigned straight to Override, replacing
                        // whatever the overwrite prompt decided for this file.
                        Override = remDlgResultForskip;
                        if (!Override)
                        {
                            bOverrideCancelled = true;
                            UpdateProgress(Properties.strings.Text_Skipped + " : " + fileName);
                        }
                        else
                        {
                            bOverrideCancelled = false;
                        }
                    }
                }

                // Accepted files add to the local total, which decides between parallel and
                // sequential transfer below.
                if (Override)
                {
                    totalBackupSetSize = totalBackupSetSize + H2VBackupList.ElementAt(count).Value;
                    temp_FTDict.Add(fileName, H2VBackupList.ElementAt(count).Value);
                }

                // Stop flags are checked after each entry. A stop leaves the entries not yet
                // visited out of temp_FTDict, and the transfer below still runs for those already
                // accepted.
                if (App.stopFT || App.abortFT || App.H2VStop)
                {
                    if (App.TestingLogEnable) RPCFTLog.WriteLogFile("For Loop Break...");
                    break;
                }
            }
            RPCFTLog.WriteLogFile("Total size to be download : " + totalBackupSetSize);
            try
            {
                // Sorted largest first. With the even and odd split below, the two connections
                // alternate through the sizes, e.g. sizes 50, 40, 30, 20 give 50 and 30 to
                // connection 0 and 40 and 20 to connection 1.
                temp_FTDict = temp_FTDict.OrderByDescending(c => c.Value).ToDictionary(x => x.Key, x => x.Value);

                // Parallel download needs more than 10485760 bytes (10 MiB) in total, at least two
                // files, and a non-negative VersionCheckForDualEngine result. Otherwise everything
                // is fetched on connection 0 in the else branch.
                if (totalBackupSetSize > 10485760 && temp_FTDict.Count() > 1 && VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Parallel transfer  H to V" + App.connType);
                    // For connection types 2 and 4, the single byte 231 is sent on connection 0
                    // and a second TCP connection is opened whenever webSock2 is null or not
                    // connected.
                    if (App.connType == 2 ||
                        App.connType == 4)
                    {
                        if (webSock2 == null || ((webSock2 != null) && (webSock2.isConnected_Con2 == false)))
                        {
                            byte[] buf = new byte[1];
                            buf[0] = 231;
                            SocketCommunication.GetInstance.Send(buf, 1, 0);

                            StartParallel_SecTCPConnection();
                        }
                    }
                    // Lets the ObjectDisposedException handler in Download_File treat a lost
                    // second connection as a reason to reconnect. StartThreadforFT_HToV clears it
                    // when its loop completes.
                    Flag_NeedWebSock2 = true;

                    //speed test
                    stopwatch.Reset();
                    // Reset and restarted for every run. The same stopwatch is passed by ref to
                    // ReceiveCommandFromHost on both connections.
                    stopwatch.Start();

                    // The worker takes the odd indices on connection 1 while this thread takes the
                    // even ones on connection 0. Both read the same sorted dictionary, which
                    // neither side changes.
                    Thread thrd = new Thread(() => StartThreadforFT_HToV(temp_FTDict, drive, ignoreAvailableSizeCheck));
                    thrd.SetApartmentState(ApartmentState.STA);
                    thrd.Start();

                    // Steps by two from 0, e.g. five files give indices 0, 2 and 4 here, and 1 and
                    // 3 to the worker.
                    for (int i = 0; i < temp_FTDict.Count(); i = i + 2)
                    {
                        Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck, 0);

                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable) RPCFTLog.WriteLogFile("For Loop Break...");
                            break;
                        }
                    }

                    RPCFTLog.WriteLogFile("Parallel transfer half part finished");
                    try
                    {
                        // Waiting for the worker means the completion byte below is sent only
                        // after both halves have ended. The state check avoids joining a thread
                        // that never ran.
                        if ((thrd.ThreadState != ThreadState.Unstarted) && (thrd.IsAlive == true))
                        {
                            thrd.Join();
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
                    // Sequential path, taken for small sets, a single file, or a negative
                    // VersionCheckForDualEngine result.
                    RPCFTLog.WriteLogFile("Normal transfer block");
                    //stopwatch
                    stopwatch.Reset();
                    stopwatch.Start();
                    for (int i = 0; i < temp_FTDict.Count(); i = i + 1)
                    {
                        Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck, 0);
                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable) RPCFTLog.WriteLogFile("For Loop Break...");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while H to V download : " + ex.Message);
            }

            // Clearing both remember-all flags makes the next run prompt again. The stored answers
            // themselves are left unchanged.
            isRemAllChkdForOvrride = false;
            isRemAllChkdForSkip = false;
            
            // The local listing is refreshed whatever the outcome, with a wait cursor shown while
            // it loads.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                RefreshFolderListing(RPCConstants.LeftSourcePath);
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            });
            // Only a run that was not stopped or aborted sends the completion byte 52 on
            // connection 0. A stopped run just reports the abort.
            if ((App.stopFT == false) && (App.abortFT == false) && (App.H2VStop == false))
            {
                byte[] buf = new byte[1];
                buf[0] = 52;
                SocketCommunication.GetInstance.Send(buf, 1, 0);

                // Dots are removed before comparing, e.g. "7.3.2" becomes 732, which is above 731,
                // so the method waits for the host's reply. Older hosts that match neither OS type
                // check get no wait and no final status here.
                if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6")
                {
                    byte[] reply = new byte[4];
                    RPCFTLog.WriteLogFile("Waiting for ack from host");
                    // Blocks until four bytes arrive. A value of zero is taken as the host's
                    // success; any other value is reported as a host-side failure.
                    SocketCommunication.GetInstance.Receive(ref reply, 4, -1, 0);
                    int intrplyhost = BitConverter.ToInt32(reply, 0);
                    RPCFTLog.WriteLogFile("got ack from host : " + intrplyhost);
                    if (intrplyhost == 0)
                    {
                        // Even when the host reports success, App.H2VPartialTransferFailure
                        // switches the outcome to the partial failure message.
                        if (!App.H2VPartialTransferFailure)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                            {
                                // Closes the progress panel and restores FTGrid, which FTP_Show
                                // dimmed to 0.3 opacity.
                                FTP_Close();
                                this.FTGrid.IsEnabled = true;
                                this.FTGrid.Opacity = 1;
                            });
                            // bOverrideCancelled holds the outcome of the most recent prompt or
                            // remembered answer, so a final skipped file changes the message even
                            // if earlier files were transferred.
                            if (bOverrideCancelled)
                            {
                                UpdateProgress(Properties.strings.Text_SkippedFiletransfer);
                            }
                            else
                            {
                                UpdateProgress(Properties.strings.Text_Filetransfersuccessfullycompleted);
                            }

                            RPCFTLog.WriteLogFile("File transfer successfully completed");

                            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                                {
                                    this.DnDCenterProgress.Text = Properties.strings.Text_Filetransfersuccessfullycompleted;
                                    this.DnDProgress.Text = Properties.strings.Text_Filetransfersuccessfullycompleted;
                                    this.DnDFile.Text = "";
                                });
                                // Keeps the success text visible for three seconds before the
                                // method continues.
                                Thread.Sleep(3000);
                            }
                            RPCFTLog.WriteLogFile("File transfer successfully completed");

                        }
                        else
                        {
                            UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully);
                            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                                {
                                    this.DnDCenterProgress.Text = Properties.strings.Text_Oneormorefilesdidnottransfersucessfully;
                                    this.DnDProgress.Text = Properties.strings.Text_Oneormorefilesdidnottransfersucessfully;
                                    this.DnDFile.Text = "";
                                });
                                // The failure text stays for two seconds, shorter than the three
                                // used for success.
                                Thread.Sleep(2000);
                            }
                            RPCFTLog.WriteLogFile(" Viewer issue: One or more file(s) didn't transfer successfully");
                        }
                    }
                    else
                    {
                        //Host Issue: One or more files not successfully transfered.
                        UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully);
                        RPCFTLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully");
                    }
                }
            }
            else
            {
                // Covers stop, abort and H2VStop alike. None of these waits for the host's
                // acknowledgement.
                UpdateProgress(Properties.strings.Text_Filetransferaborted);
            }
            // The stopwatch may already have been stopped by a low disk or connection error inside
            // Download_File, hence the check.
            if (stopwatch.IsRunning)
            {
                //stopwatch
                stopwatch.Stop();
            }

            // Runs for H2V paste and both drag-and-drop modes, but not for App.CopyAndPaste alone.
            if (App.H2VCopyAndPaste || App.dragAndDrop || App.H2VdragAndDrop)
                CloseCopyAndPaste();


        }

        /// <summary>
        /// Dims the grid, shows the progress panel and swaps the confirmation area for the cancel
        /// area, all inside Dispatcher.Invoke so any thread can call it. A failure loading the
        /// Helpdesk logo is only logged.
        /// </summary>
        public void FTP_Show()
        {
            //Progress bar show
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {

                this.FTGrid.Opacity = 0.3;
                FTProgress.Visibility = Visibility.Visible;

                if (App.strProductname == "Helpdesk")

                {
                    try
                    {
                        ConfirmationLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                    }
                    catch (Exception ex) { RPCFTLog.WriteLogFile(ex.ToString()); }

                }
                ConfirmationGrid.Visibility = Visibility.Hidden;
                CancelGrid.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Downloads the odd-indexed entries on connection 1 and keeps App.IsWebSocket2Free false
        /// until it ends, even if an exception stops it early.
        /// </summary>
        private void StartThreadforFT_HToV(Dictionary<string, long> temp_FTDict, string drive, bool ignoreAvailableSizeCheck)
        {
            RPCFTLog.WriteLogFile("Entered in H to V parallel transfer files");

            App.IsWebSocket2Free = false;

            try
            {
                // Index starts at 1 and steps by two, complementing the even indices handled on
                // connection 0 by StartH2VBackup.
                for (int i = 1; i < temp_FTDict.Count(); i = i + 2)
                {
                    Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck, 1);
                    if (App.stopFT || App.abortFT || App.H2VStop)
                    {
                        if (App.TestingLogEnable) RPCFTLog.WriteLogFile("For Loop Break...");
                        break;
                    }
                }

                // Reached only when the loop ends without an exception, so an exception leaves
                // Flag_NeedWebSock2 set.
                Flag_NeedWebSock2 = false;

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(" Exception in 2nd thread" + ex.ToString());
            }

            // Outside the try, so the second connection is marked free again even after an
            // exception.
            App.IsWebSocket2Free = true;
            RPCFTLog.WriteLogFile("parallel thread H to V ended");

        }

        /// <summary>
        /// Requests one file on connection con and lets ReceiveCommandFromHost receive it. The loop
        /// exists only to retry: each pass runs while startresumefunctionality is true and returns
        /// at the end unless a connection error set resume, in which case the next pass sends a
        /// resume request.
        /// </summary>
        private void Download_File(string strPath, string drive, bool ignoreAvailableSizeCheck, int con = 0)
        {
            // Chooses between a fresh request (byte 42) and a resume request (byte 43) on the next
            // pass.
            bool resume = false;
            // Passed to ExecuteWithDelay and used to limit the "network break down" pipe message
            // to the first failure of this file.
            int reconnectionCYCount = 0;
            while (startresumefunctionality == true)
            {
                try
                {
                    if (App.H2VStop == false)
                    {
                        #region file path sending
                        if (resume == false)
                        {
                            // Per-file check, skipped when StartH2VBackup already found room for
                            // the whole set. A path missing from FileSizeArray leaves FileSize at
                            // 0, so the check passes.
                            if (!ignoreAvailableSizeCheck)
                            {
                                RPCFTLog.WriteLogFile("DRIVE " + drive);
                                try
                                {
                                    long FileSize = 0;
                                    FileSizeArray.TryGetValue(strPath, out FileSize);
                                    if (new DriveInfo(drive).AvailableFreeSpace < FileSize)
                                    {
                                        try
                                        {
                                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                            {
                                                Window parentWindow = null;
                                                if (!App.dragAndDrop)
                                                {
                                                    parentWindow = this;
                                                }
                                                CommonUtilityFunctions.ShowMsgBox(parentWindow, Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain, 1, "CalvaBex");
                                                //refresh file listing as error occured while file sending
                                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                                RefreshFolderListing(RPCConstants.LeftSourcePath);
                                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                            });

                                            UpdateProgress(Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);
                                            // Setting App.abortFT ends the loops in StartH2VBackup
                                            // and in the worker thread. The break below leaves
                                            // this method without sending the request.
                                            App.abortFT = true;
                                            if (stopwatch.IsRunning)
                                            {
                                                //stopwatch
                                                stopwatch.Stop();
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            RPCFTLog.WriteLogFile("Exception getting drive data " + ex.Message);
                                        }

                                        // Leaves the while loop, so the method ends without
                                        // contacting the host for this file.
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("Exception getting drive data " + ex.Message);
                                }
                            }
                            RPCFTLog.WriteLogFile("Starting Download for " + strPath + "in con : " + con);
                            // Request framing is one command byte, then a four-byte length from
                            // BitConverter in this machine's byte order, then the UTF-8 path, e.g.
                            // "C:\x.txt" sends length 8 followed by its eight bytes.
                            byte[] buffer = new byte[1];
                            buffer[0] = 42;
                            SocketCommunication.GetInstance.Send(buffer, 1, con);

                            byte[] payload = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int payloadlength = payload.Length;
                            byte[] lengthArray = BitConverter.GetBytes(payloadlength);
                            SocketCommunication.GetInstance.Send(lengthArray, 4, con);
                            SocketCommunication.GetInstance.Send(payload, payloadlength, con);
                        }
                        else
                        {
                            // The resumed path is recorded per connection: strH2VResumeFilePath
                            // for connection 0 and strH2VResumeFilePath_Con2 for any other.
                            if (con == 0)
                            {
                                strH2VResumeFilePath = strPath;
                            }
                            else
                            {
                                strH2VResumeFilePath_Con2 = strPath;
                            }

                            RPCFTLog.WriteLogFile("Resuming Download for " + strPath);
                            //Start Backup with Resume Boolean. (43)
                            byte[] buffer = new byte[1];
                            buffer[0] = 43;
                            SocketCommunication.GetInstance.Send(buffer, 1, con);

                            byte[] payload = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int payloadlength = payload.Length;
                            byte[] lengthArray = BitConverter.GetBytes(payloadlength);
                            SocketCommunication.GetInstance.Send(lengthArray, 4, con);
                            SocketCommunication.GetInstance.Send(payload, payloadlength, con);
                        }
                        #endregion

                        #region Receive controller
                        // Handles the host's replies for this file on the same connection.
                        // Exceptions it throws fall through to the handlers below.
                        ReceiveCommandFromHost(ref stopwatch, strPath, con);

                        if ((App.stopFT == true) || (App.abortFT == true) || (App.H2VStop == true))
                        {
                            if (App.TestingLogEnable) RPCFTLog.WriteLogFile("While loop break...");
                            break;
                        }
                        // A normal completion clears resume, so the check at the end of the pass
                        // returns.
                        resume = false;
                    }
                    else
                    {
                        if (App.TestingLogEnable) RPCFTLog.WriteLogFile("H2V Stop Break...");
                        break;
                    }
                    #endregion
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Clearing startresumefunctionality also makes later Download_File calls skip
                    // their loop entirely while it stays false.
                    startresumefunctionality = false;
                    UpdateButtonVisibility();
                    UpdateProgress(ex.Message);
                    RPCFTLog.WriteLogFile("UnauthorizedAccessException in StartH2VBackup ------" + ex.Message);
                    resume = false;
                }
                catch (SocketException ex)
                {
                    // Only connection 0 clears startresumefunctionality. On other connections
                    // resume is set and the loop retries with a resume request while the flag
                    // holds.
                    if (con == 0)
                    {
                        startresumefunctionality = false;
                    }
                    RPCFTLog.WriteLogFile("Connection Error " + ex.ToString());
                    if (stopwatch.IsRunning)
                    {
                        //stopwatch
                        stopwatch.Stop();
                    }

                    // The "105|network break down" pipe message is written only on the first
                    // failure, and only outside drag-and-drop, paste and suite-launch modes.
                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch && reconnectionCYCount == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                    }
                    if (con != 0)
                    { //Called from secondary connection (Multi-threaded). So No issues..
                        resume = true;
                    }
                    else
                    {
                        Connectionestablished = false;
                        UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                        bool socketState = SocketCommunication.GetInstance.CheckIfConnected();
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + socketState.ToString());
                        // In suite-launch mode, with no reconnect running and the socket down, the
                        // second connection is closed and StartSuiteReconnection gets a new thread
                        // unless one is still alive. That thread is started only when
                        // App.hostOsType is "6"; otherwise it is created but not started.
                        if ((App.suiteLaunch) && (!App.SuiteReconnect) && (!socketState))
                        {
                            if (webSock2 != null)
                            {
                                webSock2.CloseConnection();
                            }
                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if ((null != SuiteReconnectionThread) && (App.hostOsType == "6"))
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else if (!SuiteReconnectionThread.IsAlive)
                            {
                                //Sub thread ended - Create again thread is alive.
                                RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if ((null != SuiteReconnectionThread) && (App.hostOsType == "6"))
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                            }
                        }

                        // ExecuteWithDelay receives resume and the retry count by ref. A true
                        // result ends the loop and the method.
                        if (ExecuteWithDelay(ref resume, ref reconnectionCYCount))
                        {
                            break;
                        }
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    RPCFTLog.WriteLogFile("Connection Error " + ex.ToString());
                    if (stopwatch.IsRunning)
                    {
                        //stopwatch
                        stopwatch.Stop();
                    }

                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch && reconnectionCYCount == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                    }
                    // Unlike the socket handler, this path marks the connection failed for every
                    // connection number, not only connection 0.
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                    bool socketState = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + socketState.ToString());
                    // Also reconnects when a parallel transfer is flagged through
                    // Flag_NeedWebSock2 and the second connection is down, even if connection 0 is
                    // still up.
                    if ((App.suiteLaunch) && (!App.SuiteReconnect))
                    {
                        if (!socketState ||
                            (Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2()))
                        {
                            if (webSock2 != null)
                            {
                                webSock2.CloseConnection();
                            }
                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if ((null != SuiteReconnectionThread) && (App.hostOsType == "6"))
                                {
                                    SuiteReconnectionThread.Start();
                                }
                            }
                            else if (!SuiteReconnectionThread.IsAlive)
                            {
                                //Sub thread ended - Create again thread is alive.
                                RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if ((null != SuiteReconnectionThread) && (App.hostOsType == "6"))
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

                    // Same retry decision as the socket handler. A false result continues only if
                    // resume was set and startresumefunctionality still holds.
                    if (ExecuteWithDelay(ref resume, ref reconnectionCYCount))
                    {
                        break;
                    }
                }
                catch (IOException ex)
                {
                    // IO errors clear resume, so the method returns after logging, and the caller
                    // moves on to its next file.
                    RPCFTLog.WriteLogFile(ex.Message.ToString());
                    resume = false;
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Unknown exeption at h2v backup " + ex.ToString());
                    resume = false;

                    // In drag-and-drop or paste modes, an unexpected exception ends the whole
                    // process with exit code 0.
                    if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                    {
                        //exit folder dnd if exception occured
                        Environment.Exit(0);
                    }
                }

                // Any pass that did not set resume ends the method here. Only a retry after a
                // connection error goes round the loop again.
                if (!resume)
                {
                    return;
                }
            }
        }
        #endregion
    }


}
