/*
 * Downloads files from a remote host to the local disk over the shared SocketCommunication
 * channel. DoDownload runs the whole job. SendDatatoHost sends the selected host paths and reads
 * back the host's file list with sizes and last-modified strings. StartH2VBackup then asks about
 * overwrites, checks free space and calls Download_File for each remaining path. Download_File
 * sends a backup or resume request and passes the host's reply to ReceiveCommandFromHost, which
 * routes it to RestoreFromHost or StartFTH2V; both end in StartRestoreEngine, which fills a temp
 * file block by block and renames it into place. The steps share the enumeration maps, the resume
 * path and H2Vtransfer_size, so they must run in this order; a false return along the chain makes
 * Download_File switch to UDP and send a resume request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using ZalleRix;
using ZalleRix.CommonClasses;
using System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json;

namespace ZalleRix
{
    /// <summary>
    /// Holds the state for one download run. DoDownload can be called again because it clears the
    /// backup list and enumeration clears the maps, but the overwrite "remember" flags are never
    /// reset, so a remembered answer carries into later runs.
    /// </summary>
    class FileTransferH2V
    {
        /// <summary>
        /// Owning window, used for UI dispatch, protocol version checks, progress updates and the
        /// final close.
        /// </summary>
        MainWindow MInstance;
        CArchiveList m_InputList;
        /// <summary>
        /// Host paths still to be downloaded. Enumeration fills it, skipped or declined items are
        /// removed, and StartH2VBackup walks what is left.
        /// </summary>
        List<string> H2VBackupList;
        /// <summary>
        /// Host path to size in bytes, read by the per-file free-space check. On a repeated path
        /// the first size is kept.
        /// </summary>
        Dictionary<string, long> FileSizeArray = null;
        /// <summary>
        /// Host path to last-modified string. It is looked up by host path when a file finishes and
        /// applied as the local last write time.
        /// </summary>
        Dictionary<string, string> H2VFileLMDArray = null;
        /// <summary>
        /// Host paths whose local copy exists but differs in size or date; only these trigger the
        /// overwrite prompt.
        /// </summary>
        Dictionary<string, bool> ExistingItemDictionary = null;
        /// <summary>
        /// Host path of the file being requested. Download_File sets it only when sending a resume
        /// request, and StartFTH2V builds its destination from it.
        /// </summary>
        public string strH2VResumeFilePath = string.Empty;
        /// <summary>
        /// Set through the prompt's ref argument once the user asks to reuse the answer. From then
        /// on remDlgResultForOvrride decides every remaining conflict without asking.
        /// </summary>
        private bool isRemAllChkdForOvrride_HTV = false;
        private bool remDlgResultForOvrride = true;
        private string m_strLMD = string.Empty;
        private Stopwatch stopwatch;
        /// <summary>
        /// Parent folders of the selected host items, filled only in the H2V drag-and-drop and
        /// copy-and-paste modes. They are stripped from host paths to get the path relative to the
        /// destination.
        /// </summary>
        public List<string> RemoteItemsParentPathList = new List<string>();
        public AESEncryptionTool encryptTool = null;
        public CompressionHelper compressTool = null;
        /// <summary>
        /// Set when the whole remaining transfer fits on the destination drive, which turns off the
        /// per-file free-space check.
        /// </summary>
        private bool ignoreAvailableSizeCheck = false;
        /// <summary>
        /// Bytes of host files that already match local copies and are not downloaded; subtracted
        /// from the host's total.
        /// </summary>
        public long TotalSizeToSkipH2V = 0;
        /// <summary>
        /// Host total minus the skipped bytes, passed to the window as the size of the whole set.
        /// </summary>
        private long TotalH2VBackupSize;
        /// <summary>
        /// Bytes written so far for the current file. StartRestoreEngine starts counting from it,
        /// so a file interrupted by a UDP switch keeps its count; it is reset to 0 whenever a file
        /// ends normally or by exception.
        /// </summary>
        private int H2Vtransfer_size;
        private long m_Size;

        /// <summary>
        /// Only allocates empty collections, the crypto and compression helpers and a stopwatch;
        /// nothing goes on the wire until DoDownload.
        /// </summary>
        public FileTransferH2V(MainWindow MainInstance)
        {
            RPCViewerDnDLog.WriteLogFile("H2V File transfer started...");
            MInstance = MainInstance;
            m_InputList = new CArchiveList();
            H2VBackupList = new List<string>();
            FileSizeArray = new Dictionary<string, long>();
            H2VFileLMDArray = new Dictionary<string, string>();
            ExistingItemDictionary = new Dictionary<string, bool>();
            encryptTool = new AESEncryptionTool();
            compressTool = new CompressionHelper();
            stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Runs the handshake and enumeration first, and downloads only if they succeed and no
        /// abort or H2V stop has been raised meanwhile. The window closes only on that path, so a
        /// failed handshake leaves it open.
        /// </summary>
        public void DoDownload(CArchiveList InputList)
        {
            m_InputList = InputList;
            H2VBackupList.Clear();
            // Short-circuit order matters: the stop flags are read after SendDatatoHost, so a stop
            // raised during enumeration still blocks the download.
            if (SendDatatoHost(m_InputList) && !App.abortFT && !App.H2VStop)
            {
                StartH2VBackup();
                RPCViewerDnDLog.WriteLogFile("H2V File transfer completed");
                MInstance.OnClose();
            }
        }

        /// <summary>
        /// Handshake: a one-byte command, then the selected paths, then the host's enumerated list,
        /// then the total size. It returns true only when all three steps succeed.
        /// </summary>
        private Boolean SendDatatoHost(CArchiveList list)
        {
            var sent = false;
            var retry = false;
            // retry is never set to true, so the body runs once. Both continue statements jump to
            // the condition and leave the loop, so a failed path send or any exception ends with
            // sent, which is false.
            do
            {
                try
                {
                    // One-byte command that opens the exchange; SendH2VSelectedPaths must follow
                    // it directly on the same channel.
                    byte[] Cmd = new byte[] { Convert.ToByte(21) };
                    SocketCommunication.GetInstance.Send(Cmd, 1, false);

                    if (SendH2VSelectedPaths(list.m_strList))
                    {
                        if (ReceiveEnumeratedItemListFromHost())
                        {
                            if (GetH2VTotalTransferSize())
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // A false enumeration result means the host answered with its error
                            // value; the caller then skips the whole download.
                            return false;
                        }
                    }
                    else
                    {
                        sent = false;
                    }

                    retry = false;
                    continue;
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile(" @E InitiateBackupFromHost Exception : " + ex.ToString());
                    continue;
                }



            } while (retry);

            return sent;

        }



        /// <summary>
        /// Prepares the list and the transport flags, then downloads each path in turn, and finally
        /// sends the end-of-transfer acknowledgement unless the run was stopped.
        /// </summary>
        private void StartH2VBackup()
        {
            RPCViewerDnDLog.WriteLogFile("Total H2V DND Files Count : "
                + H2VBackupList.Count().ToString());
            // A fresh stopwatch per run, so elapsed time passed to progress updates covers only
            // this batch.
            stopwatch = new Stopwatch();

            // Overwrite prompts and free-space checks run only with the legacy enumeration. With
            // JSON enumeration the host's list is downloaded as received.
            if (!MInstance.VersionCheckForSupportJsonEnum())
            {
                if (H2VBackupList != null)
                {
                    // The list is reversed and then walked from the end, so prompts appear in the
                    // host's original order: [a,b,c] becomes [c,b,a], and indices 2,1,0 visit a,
                    // b, c. Walking downward keeps lower indices valid when RemoveAt drops an
                    // item.
                    H2VBackupList.Reverse();
                }
                for (int item = H2VBackupList.Count - 1; item >= 0; item--)
                {
                    var transferItem = true;
                    var alreadyExists = false;
                    // Paths not in the map leave alreadyExists false, so new files go straight to
                    // the size check.
                    ExistingItemDictionary.TryGetValue(H2VBackupList[item], out alreadyExists);

                    if (alreadyExists)
                    {
                        Window ownerWindow = null; //  need to be null coz chkAll won't appear for DND FT
                        if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
                        {
                            ownerWindow = MInstance;
                        }
                        if (!isRemAllChkdForOvrride_HTV)
                        {
                            try
                            {
                                // Conflict prompt with a "remember" option. A false answer drops
                                // this item and is stored, so later conflicts are declined too
                                // once remembering is on.
                                if (!MessageBoxPopup.ShowMsgBoxWithRemAll(ownerWindow, ZalleRix.Properties.strings.String_AlreadyFile + " [" + H2VBackupList[item] + "] "
                                        + ZalleRix.Properties.strings.String_Overrideit
                                        , ref isRemAllChkdForOvrride_HTV, 3, "CalvaBex"))
                                {
                                    remDlgResultForOvrride = false;
                                    transferItem = false;
                                }
                                else
                                {
                                    remDlgResultForOvrride = true;
                                }
                            }
                            catch (Exception)
                            {
                                if (!MessageBoxPopup.ShowMsgBox(null, ZalleRix.Properties.strings.String_AlreadyFile + " [" + H2VBackupList[item] + "] "
                                        + ZalleRix.Properties.strings.String_Overrideit, 3, "CalvaBex"))
                                {
                                    transferItem = false;
                                }
                            }
                        }
                        else
                        {
                            // A remembered answer applies without showing a dialog.
                            transferItem = remDlgResultForOvrride;
                        }
                    }
                    if (transferItem)
                    {
                        // Per-file check only when GetH2VTotalTransferSize did not already find
                        // room for everything.
                        if (ignoreAvailableSizeCheck == false)
                        {
                            try
                            {
                                // The drive is the first path segment after slashes are
                                // normalised: "D:\Inbox" and "/D:/Inbox" both give "D:".
                                var filenamearray = RPCConstants.LeftSourcePath.Replace('/', '\\').TrimStart('\\').Split('\\');
                                var drive = filenamearray[0];
                                if (App.TestingLogEnable)
                                { RPCViewerDnDLog.WriteLogFile("DRIVE " + drive); }

                                long requiredsize = 0;
                                var status = FileSizeArray.TryGetValue(H2VBackupList[item], out requiredsize);

                                // If no size was recorded for the path, status is false and the
                                // check is skipped. Otherwise a file larger than the free space
                                // stops the run.
                                if (status && new DriveInfo(drive).AvailableFreeSpace < requiredsize)
                                {

                                    try
                                    {
                                        // Shows the free-space message on the UI thread and ends
                                        // the process from there. The return below leaves the
                                        // method if the process is still running.
                                        MInstance.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(delegate ()
                                        {
                                            Window ownerWindow = null;
                                            if (!App.dragAndDrop)
                                            {
                                                ownerWindow = MInstance;
                                            }
                                            if (!App.CopyAndPaste)
                                            {
                                                ownerWindow = MInstance;
                                            }
                                            var qResult = MessageBoxPopup.ShowMsgBox(ownerWindow, ZalleRix.Properties.strings.String_FreeUpSpace, 1, "CalvaBex");
                                            Environment.Exit(0);
                                            System.Windows.Application.Current.Shutdown();
                                            MInstance.Close();
                                        }));
                                        if (stopwatch.IsRunning)
                                        {
                                            stopwatch.Stop();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("Exception getting drive data " + ex.Message);
                                    }
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCViewerDnDLog.WriteLogFile("Exception getting drive data " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // Declined items are removed here, so the download loop below never
                        // requests them.
                        H2VBackupList.RemoveAt(item);
                    }
                    // The stop flags are checked after each item, so a stop during prompting
                    // leaves the rest of the list unvisited but still queued.
                    if (App.stopFT || App.abortFT || App.H2VStop)
                    {
                        break;
                    }
                }
            }



            // The window sees the total without skipped files, so progress reaches the full amount
            // only for the files actually sent.
            MInstance.TotalBackupSetSize = TotalH2VBackupSize;

            // Marks which socket is busy for the transfer: the UDP one when UDP is enabled,
            // otherwise the web socket.
            if (App.IsEnableUdpConnection)
            {
                App.IsUdpConnection = true;
                App.IsWebSocket1Free = true;
                App.IsUdpSocket1Free = false;
            }
            else
            {
                App.IsWebSocket1Free = false;
                App.IsUdpSocket1Free = true;
            }


            // Downloads in list order. After the legacy pass above the list is still reversed, so
            // files go out last-first there.
            for (int item = 0; item < H2VBackupList.Count; item++)
            {
                Download_File(H2VBackupList[item]);

                // Every 100th index after the first (100, 200, …) sends an alive acknowledgement,
                // but only with JSON enumeration.
                if (item % 100 == 0 && item != 0 && MInstance.VersionCheckForSupportJsonEnum())
                {
                    string transferType = "[H2V] - 100 files Sync ack : " + item.ToString();
                    CommonEnum.GetInstance.Send172AliveACK(-1, true, transferType);
                }

                if (App.stopFT || App.abortFT || App.H2VStop)
                {
                    RPCViewerDnDLog.WriteLogFile("Stop H2V tansferindex");
                    break;
                }

            }

            // Gives the web socket back and frees the UDP socket, whether or not the loop was
            // stopped.
            App.IsUdpSocket1Free = true;
            App.IsWebSocket1Free = false;

            // The end-of-transfer ack and its reply are exchanged only when no stop or abort is
            // set.
            if ((!App.stopFT && !App.abortFT && !App.H2VStop))
            {
                SendAndWaitForH2VAck();
            }


            // Sent in every case, including after a stop, once the loop has finished.
            MInstance.Send47();

            if (stopwatch.IsRunning)
            {
                stopwatch.Stop();
            }
        }

        /// <summary>
        /// Legacy framing writes each path as a 4-byte length and its UTF-8 bytes, then a 4-byte
        /// terminator. The newer protocol sends the whole list as one JSON string in chunks.
        /// </summary>
        private bool SendH2VSelectedPaths(List<string> H2VSelectedPathsList)
        {
            // Cleared first so parent paths from an earlier call cannot match this run's host
            // paths.
            RemoteItemsParentPathList.Clear();
            var sent = true;
            Int32 pathLen = 0;
            Int32 count = 0;

            if (MInstance.VersionCheckForSupportJsonEnum())
            {
                RPCViewerDnDLog.WriteLogFile("### New Enumeration : Send Selected Files List to Host ###");
                string JsonStr = JsonConvert.SerializeObject(H2VSelectedPathsList);
                return CommonEnum.GetInstance.Sendh2vJsonDataChunkWise(JsonStr, false);
            }

            foreach (string path in H2VSelectedPathsList)
            {
                if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
                {
                    // Parent folder including its trailing separator: "C:\Data\Folder\" is trimmed
                    // to "C:\Data\Folder", whose last backslash gives "C:\Data\".
                    var strParentPath = path.Substring(0, path.TrimEnd('\\').LastIndexOf("\\") + 1);
                    if (!RemoteItemsParentPathList.Contains(strParentPath))
                    {
                        RemoteItemsParentPathList.Add(strParentPath);
                    }
                }
                // Once the H2V stop is set, the remaining paths are skipped but the loop still
                // runs to the end.
                if (!App.H2VStop)
                {
                    byte[] Buf = Encoding.UTF8.GetBytes(path);
                    pathLen = Buf.Length;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathLen), 4, false);
                    SocketCommunication.GetInstance.Send(Buf, pathLen, false);
                }
                count++;
            }
            // A terminator of 0 ends the list normally. After a stop, -5 is sent instead and the
            // method returns false, which makes SendDatatoHost fail.
            if (!App.H2VStop)
            {
                pathLen = 0;
            }
            else
            {
                pathLen = -5;
                sent = false;
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathLen), 4, false);

            return sent;
        }

        /// <summary>
        /// Requests one host path and handles the reply. If the host asks to switch to UDP, it
        /// loops and sends a resume request for the same path over the new transport.
        /// </summary>
        private void Download_File(string strPath)
        {
            // A switch flagged elsewhere is applied before the request, and the flag is cleared so
            // it runs only once.
            if (App.bSwitchToUdp)
            {
                App.bSwitchToUdp = false;
                App.IsEnableUdpConnection = true;
                App.IsUdpConnection = true;
                App.IsUdpSocket1Free = false;
                App.IsWebSocket1Free = true;
                RPCViewerDnDLog.WriteLogFile("Switch to UDP starth2vbackup 1");
            }

            var resume = false;
            do
            {
                try
                {
                    // Checked at the top of every attempt, including resumes after a UDP switch.
                    if (App.H2VStop)
                    {
                        if (App.TestingLogEnable)
                        { RPCViewerDnDLog.WriteLogFile("H2V Stop Break..."); }
                        break;
                    }

                    if (!stopwatch.IsRunning)
                    {
                        stopwatch.Start();
                    }
                    App.CheckIsUdpConnection();
                    // A resume request has the same framing as a backup request (command byte,
                    // 4-byte length, UTF-8 path) but a different command, and it records the path
                    // for StartFTH2V.
                    if (resume)
                    {
                        strH2VResumeFilePath = strPath;

                        RPCViewerDnDLog.WriteLogFile("Resuming Download for " + strPath);
                        byte[] cmd = new byte[1];
                        cmd[0] = Convert.ToByte(CommandId.NMsgHost2VHostResumeBackup);
                        SocketCommunication.GetInstance.Send(cmd, 1, true);
                        byte[] file = System.Text.Encoding.UTF8.GetBytes(strPath);
                        int fileLen = file.Length;
                        byte[] Buf = BitConverter.GetBytes(fileLen);
                        SocketCommunication.GetInstance.Send(Buf, 4, true);
                        SocketCommunication.GetInstance.Send(file, fileLen, true);
                    }
                    else
                    {
                        if (App.TestingLogEnable)
                        { RPCViewerDnDLog.WriteLogFile("Starting Download for " + strPath); }
                        // An empty path sends no request; the method only logs and then still
                        // waits for a command from the host.
                        if (!string.IsNullOrEmpty(strPath))
                        {
                            byte[] cmd = new byte[1];
                            cmd[0] = Convert.ToByte(CommandId.NMsgHost2VHostBackUp);
                            SocketCommunication.GetInstance.Send(cmd, 1, true);
                            byte[] file = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int fileLen = file.Length;
                            byte[] Buf = BitConverter.GetBytes(fileLen);
                            SocketCommunication.GetInstance.Send(Buf, 4, true);
                            SocketCommunication.GetInstance.Send(file, fileLen, true);
                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile("H2VBackupList[item] [" + strPath + "]");
                        }
                    }

                    // True means the file was handled. False comes from the restore chain when the
                    // host wants UDP.
                    if (ReceiveCommandFromHost(ref stopwatch, strPath))
                    {
                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable) { RPCViewerDnDLog.WriteLogFile("While loop break..."); }
                            break;
                        }
                        else
                        {
                            // Clearing resume ends the do-while after a successful file.
                            resume = false;
                        }
                    }
                    else//switch to udp
                    {
                        // resume stays true, so after the switch handshake the continue re-enters
                        // the loop and sends the resume request.
                        resume = true;
                        App.IsEnableUdpConnection = true;
                        App.IsUdpConnection = true;
                        App.IsUdpSocket1Free = false;
                        App.IsWebSocket1Free = true;

                        RPCViewerDnDLog.WriteLogFile("Switch to UDP starth2vbackup 2");

                        // One-byte command, then a blocking wait for a 4-byte acknowledgement,
                        // before anything is resent.
                        byte[] Cmd = new byte[1] { Convert.ToByte(172) };
                        SocketCommunication.GetInstance.Send(Cmd, 1, false);

                        byte[] ack = new byte[4];
                        RPCViewerDnDLog.WriteLogFile("Waiting for ack from host (H2V) switch to udp");
                        SocketCommunication.GetInstance.Receive(ref ack, 4, -1, false);
                        RPCViewerDnDLog.WriteLogFile("Received for ack from host (H2V) switch to udp");
                        continue;
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Access errors end the application: the web socket is closed, a message is
                    // shown if the text mentions "denied", and the process is shut down and killed
                    // on the UI thread.
                    RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException in StartH2VBackup ------" + ex.Message);
                    try
                    {
                        if (MInstance.webSock != null)
                        {
                            MInstance.webSock.CloseConnection();
                        }
                    }
                    catch (Exception exp)
                    {

                    }

                    if (ex.Message.ToString().Contains("denied"))
                    {
                        var result = System.Windows.MessageBox.Show(ZalleRix.Properties.strings.String_Access_Denied, ZalleRix.Properties.strings.String_Error_Copy,
                            MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
                    }
                    MInstance.Dispatcher.Invoke(DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)(delegate ()
                    {
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));
                }
                catch (SocketException se)
                {
                    // Connection errors are only logged. resume keeps its value, so a failure
                    // during a resume attempt repeats it, while a failure on the first request
                    // ends the loop and moves on to the next file.
                    RPCViewerDnDLog.WriteLogFile("Connection Error " + se.ToString());
                }
                catch (ObjectDisposedException ode)
                {
                    RPCViewerDnDLog.WriteLogFile("Connection Error " + ode.ToString());
                }
                catch (IOException ioe)
                {
                    // I/O errors always show the access message and kill the process.
                    RPCViewerDnDLog.WriteLogFile("Exception @ StartH2VBackup" + ioe.Message.ToString());
                    var result = System.Windows.MessageBox.Show(ZalleRix.Properties.strings.String_Access_Denied, ZalleRix.Properties.strings.String_Error_Copy,
                        MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly);
                    MInstance.Dispatcher.Invoke(DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate ()
                    {

                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();

                    });
                }
                catch (Exception ex)
                {
                    // Any other error ends attempts for this file. In drag-and-drop and
                    // copy-and-paste modes it also exits the process.
                    RPCViewerDnDLog.WriteLogFile("Unknown exeption at h2v backup " + ex.ToString());
                    resume = false;
                    if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                    {
                        Environment.Exit(0);
                    }
                }


            } while (resume);
        }

        /// <summary>
        /// Per-block acknowledgement for the big-chunk protocol. The first time a UDP switch is due
        /// it sends the switch command instead and returns true; every later call sends a plain ack
        /// and returns false.
        /// </summary>
        private bool SendH2VChuckACK(int blockCount, ref bool bUDPSwitchAckSent)
        {
            // bUDPSwitchAckSent is owned by the caller's per-file loop, so at most one switch
            // command is sent per file.
            if ((!bUDPSwitchAckSent) && MainWindow.SwichToUdpCheck())
            {
                RPCViewerDnDLog.WriteLogFile("H2V Switch TCP to UDP : " + blockCount.ToString());
                var udpSwitchAckBuf = new byte[1] { Convert.ToByte(CommandId.NMsgSwitchToUdp) };
                SocketCommunication.GetInstance.Send(udpSwitchAckBuf, 1, true);
                bUDPSwitchAckSent = true;
                RPCViewerDnDLog.WriteLogFile("H2V 50 Ack Sent : " + blockCount.ToString());
                return true;
            }
            var buf = new byte[1] { Convert.ToByte(CommandId.NMsgAck) };
            SocketCommunication.GetInstance.Send(buf, 1, true);
            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("H2V Ack Sent : " + blockCount.ToString()); }
            return false;
        }

        /// <summary>
        /// Sends the end-of-transfer acknowledgement. For newer hosts it then waits for the host's
        /// 4-byte result and reports success or partial failure.
        /// </summary>
        private void SendAndWaitForH2VAck()
        {
            byte[] Buf = new byte[1];
            Buf[0] = Convert.ToByte(CommandId.NMsgAckAfterHTransferH);
            SocketCommunication.GetInstance.Send(Buf, 1, true);

            // Version strings are compared with the dots removed: "7.4.1" gives 741, which is
            // above 731, so the reply is awaited; "7.3.0" gives 730 and is not, unless the OS type
            // matches.
            if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || MainWindow.RPC_FT_H_OSTYPE == 7)
            {
                byte[] ack = new byte[4];
                RPCViewerDnDLog.WriteLogFile("Waiting for ack from host");
                SocketCommunication.GetInstance.Receive(ref ack, 4, -1, true);
                Int32 nAck = BitConverter.ToInt32(ack, 0);
                RPCViewerDnDLog.WriteLogFile("got ack from host : " + nAck.ToString());
                // The progress bar closes before the result is checked, so it closes on both
                // success and host failure.
                MInstance.CloseProgressBar();
                // Zero from the host means the host side succeeded. Write failures on this side
                // are tracked separately in H2VPartialTransferFailure.
                if (nAck == 0)
                {
                    if (!App.H2VPartialTransferFailure)
                    {
                        MInstance.DispatcherUIUpdate(ZalleRix.Properties.strings.String_DisplayString2);
                    }
                    else
                    {
                        MInstance.DispatcherUIUpdate(ZalleRix.Properties.strings.TextBlock_DnDCenterProgress_3);
                        RPCViewerDnDLog.WriteLogFile(" Viewer issue: One or more file(s) didn't transfer successfully");
                    }
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully");
                }
            }
        }

        /// <summary>
        /// Sends the end-of-transfer acknowledgement and then always shuts down and kills the
        /// process on the UI thread. If the send throws, the same shutdown runs from the catch.
        /// </summary>
        public void CloseCopyAndPaste()
        {
            byte[] Buf = new byte[1];
            Buf[0] = Convert.ToByte(CommandId.NMsgAckAfterHTransferH); ;
            try
            {
                SocketCommunication.GetInstance.Send(Buf, 1, false);
            }
            catch (Exception ex)
            {
                MInstance.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(delegate ()
                {
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
            }
            MInstance.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(delegate ()
            {
                System.Windows.Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }));

        }

        /// <summary>
        /// Reads a 4-byte command from the host and runs the handler for it. It returns false only
        /// when a restore handler reports a UDP switch; every other case returns true and
        /// Download_File moves on.
        /// </summary>
        private bool ReceiveCommandFromHost(ref Stopwatch stopwatch, string cfilename)
        {
            var flagBool = true;
            int nCmd = 0;
            byte[] recvBuf = new byte[4];

            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("Waiting for command"); }

            SocketCommunication.GetInstance.Receive(ref recvBuf, 4, (int)RecvErrStatus.RECV_ERR_DONE, true);
            if (recvBuf != null)
            {
                // If the receive leaves recvBuf null, nCmd stays 0 and goes through the switch
                // like any other value.
                nCmd = BitConverter.ToInt32(recvBuf, 0);
            }

            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("Received command " + nCmd.ToString()); }

            switch (nCmd)
            {
                case (int)CommandId.NMsgHost2VRestoreH:
                    if (!stopwatch.IsRunning)
                    {
                        stopwatch.Start();
                    }
                    // Plain restore: RestoreFromHost builds the destination from cfilename and
                    // reads the file.
                    flagBool = RestoreFromHost(ref stopwatch, cfilename);
                    if (!flagBool)
                    {
                        return false;
                    }
                    break;

                case (int)CommandId.NMsgHost2VFileExists:
                    var bMsgResult = false;
                    // The existing-file prompt runs on the UI thread through Invoke, so this
                    // thread waits for the user's answer.
                    MInstance.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)(delegate ()
                    {
                        Window ownerWindow = null; // need to be null coz chkAll won't appear for DND FT
                        if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                        {
                            ownerWindow = MInstance;
                        }
                        bMsgResult = MessageBoxPopup.ShowMsgBox(ownerWindow, ZalleRix.Properties.strings.Srting_bMsgResult, 4, "CalvaBex");
                    }));

                    if (bMsgResult)
                    {
                        flagBool = false;
                        // The flag is cleared after the send and errors are rethrown, so this loop
                        // body runs once; the same holds for the no-overwrite loop below.
                        do
                        {
                            try
                            {
                                SocketCommunication.GetInstance.Send(BitConverter.GetBytes((int)CommandId.NMsgHost2VOverWrite), 4, true);
                                flagBool = false;
                            }
                            catch (Exception ex)
                            {
                                throw;
                            }
                        } while (flagBool);

                        if (!stopwatch.IsRunning)
                        {
                            stopwatch.Start();
                        }
                        // After agreeing to overwrite, the file data follows the reply on the
                        // stream and is read like a plain restore.
                        flagBool = RestoreFromHost(ref stopwatch, cfilename);
                        if (!flagBool)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var retrySend = false;
                        do
                        {
                            try
                            {
                                // Declining sends only the 4-byte reply; no file data is read for
                                // this path.
                                SocketCommunication.GetInstance.Send(BitConverter.GetBytes((int)CommandId.NMsgHost2VNoOverWrite), 4, true);

                                retrySend = false;
                            }
                            catch (Exception ex)
                            {
                                throw;
                            }



                        } while (retrySend);
                    }
                    break;

                case (int)CommandId.NMsgHost2VCreateFolder:
                    // A folder that cannot be created aborts the whole transfer.
                    // CreateNewRemoteFolder also sets the abort flag itself.
                    if (!CreateNewRemoteFolder())
                    {
                        App.abortFT = true;
                    }
                    break;

                case (int)CommandId.NMsgHost2VBackup:
                    if (!stopwatch.IsRunning)
                    {
                        stopwatch.Start();
                    }
                    // Backup reply: StartFTH2V builds the destination from strH2VResumeFilePath
                    // and continues from any temp file already on disk.
                    flagBool = StartFTH2V(ref stopwatch);
                    if (!flagBool)
                    {
                        return false;
                    }
                    break;

                case (int)CommandId.NMsgHost2VSkippedFile:
                    if (cfilename != string.Empty)
                    {
                        RPCViewerDnDLog.WriteLogFile(cfilename + " skipped.");
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("a file was skipped.");
                    }
                    break;

                // The failure replies leave flagBool true, so Download_File treats the file as
                // done and goes to the next one.
                case (int)CommandId.NMsgH2VBackupFailed:
                    break;
                case (int)CommandId.NMsgH2VRestoreFailed:
                    break;

                default:
                    // An unknown value aborts the whole transfer, but still returns true so this
                    // call ends without a UDP switch.
                    App.abortFT = true;
                    RPCViewerDnDLog.WriteLogFile("Unknown Msg Received at ReceiveCommandFromHost: " + nCmd.ToString());
                    break;
            }

            return flagBool;
        }

        /// <summary>
        /// Continues a download into the existing temp file. It reads the file length, sends the
        /// local byte offset to resume from, and runs the restore engine. A length below 1 returns
        /// true without touching the disk.
        /// </summary>
        private bool StartFTH2V(ref Stopwatch stopwatch)
        {
            var restored = true;

            byte[] recv = new byte[8];
            SocketCommunication.GetInstance.Receive(ref recv, 8,
                (int)RecvErrStatus.RECV_ERR_DONE, true);
            // m_Size keeps the host length of the current file alongside the local variable.
            long fileLen = m_Size = BitConverter.ToInt64(recv, 0);

            if (fileLen < 1)
            {
                if (App.TestingLogEnable) { RPCViewerDnDLog.WriteLogFile("fileLen : " + fileLen.ToString()); }
                return restored;
            }

            string lmdFile = string.Empty;
            // Linux hosts put a length-prefixed last-modified string on the stream. It must be
            // read so the following reads stay aligned, even though the map lookup below replaces
            // it.
            if (App.IsHostLinux)
            {
                byte[] lfileByte = new byte[4];
                SocketCommunication.GetInstance.Receive(ref lfileByte, 4, (int)RecvErrStatus.RECV_ERR_DONE, true);
                var lfileByteLength = BitConverter.ToInt32(lfileByte, 0);

                byte[] lbuf = new byte[lfileByteLength];
                SocketCommunication.GetInstance.Receive(ref lbuf, lfileByteLength, (int)RecvErrStatus.RECV_ERR_DONE, true);

                string strMsg = lmdFile = m_strLMD = System.Text.Encoding.UTF8.GetString(lbuf, 0, lfileByteLength);
            }

            m_strLMD = string.Empty;
            // The last-modified value comes from the enumeration map for the resume path. If the
            // path is missing, lmdFile becomes null.
            H2VFileLMDArray.TryGetValue(strH2VResumeFilePath, out lmdFile);
            m_strLMD = lmdFile;


            // Maps the host path into the destination. With RightSourcePath "C:\Host\Share" and
            // host path "C:\Host\Share\docs\a.txt", rightFile is "docs\a.txt"; with LeftSourcePath
            // "D:\Inbox" the result is "D:\Inbox\docs\a.txt".
            var rightFile = strH2VResumeFilePath.Substring(ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length);

            var path = string.Empty;
            if (rightFile.StartsWith("\\"))
            {
                rightFile = rightFile.TrimStart('\\');
            }
            if (ZalleRix.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                path = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + rightFile;
            }
            else
            {
                path = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + "\\" + rightFile;
            }
            // Creates the parent folder whenever the final file is absent, so the temp file can be
            // opened beside it.
            var flFlInfo = new FileInfo(path);
            if (!flFlInfo.Exists)
            {
                Directory.CreateDirectory(flFlInfo.Directory.FullName);
            }

            long offset = 0;
            var filename = string.Empty;

            filename = path;

            // Removes control characters and the reserved characters * ? " < > | and /, but keeps
            // backslash and colon: "D:\In\a?b.txt" becomes "D:\In\ab.txt".
            if (filename.Contains('\u0007') || filename.Contains('\u0008') || filename.Contains('\u000C') || filename.Contains('\n') || filename.Contains('\r') || filename.Contains('\t') || filename.Contains('\u000B') || filename.Contains('\0') || filename.Contains('/') || filename.Contains('*') || filename.Contains('?') || filename.Contains('\"') || filename.Contains('<') || filename.Contains('>') || filename.Contains('|'))
                filename = filename.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");

            path = filename;
            // The temp name adds ".rpctemp" and App.multipleCount: "a.txt" with count 2 becomes
            // "a.txt.rpctemp2".
            var fileNamePath = path + ".rpctemp" + App.multipleCount;
            // An existing temp file's length is the resume offset. The engine opens it in append
            // mode, so new bytes land after it.
            if (File.Exists(fileNamePath))
            {
                try
                {
                    var checkFile = new FileInfo(fileNamePath);
                    offset = checkFile.Length;
                }
                catch (Exception e)
                {
                    // If the temp file cannot be read, the download starts from zero into a
                    // randomly named file instead.
                    RPCViewerDnDLog.WriteLogFile("Exception while deleting tempfile [" + e.ToString() + "]");
                    fileNamePath = path + "." + RandomString();
                    offset = 0;
                }
            }
            else
            {
                offset = 0;
            }

            // The 8-byte offset tells the host how many bytes are already on disk; block reading
            // starts after this send.
            byte[] Buf = BitConverter.GetBytes(offset);
            SocketCommunication.GetInstance.Send(Buf, 8, true);

            stopwatch.Start();
            restored = StartRestoreEngine(path, fileLen, lmdFile, fileNamePath, ref stopwatch);

            // On a false result the stopwatch keeps running and no web API thread starts; the
            // caller handles the UDP switch.
            if (!restored)
            {
                return restored;
            }

            stopwatch.Stop();

            // Launched only after a successful file; RestoreFromHost launches it before the engine
            // instead.
            MInstance.WebAPIThreadLaunch("DOWNLOAD", 1000);

            return restored;
        }

        /// <summary>
        /// Receives one file's blocks into TempFilepath, then moves the temp file to filePath and
        /// applies the last-modified time. It returns false only when the host or this side starts
        /// a UDP switch; the temp file and H2Vtransfer_size are kept for the resume. Errors record
        /// an aborted entry in App.JsonArray and are rethrown.
        /// </summary>
        private bool StartRestoreEngine(string filePath, long originalSize, string lmdFile, string TempFilepath, ref Stopwatch stopwatch)
        {
            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("StartRestoreEngine - H2V FilePath : " + filePath); }
            var keepReceiving = true;
            var udpSwitchRequested = false;
            string outfile = filePath;
            var end = false;
            int maxLoopLength = 0;
            // Starts from bytes already written before an interrupted attempt, so the final size
            // comparison counts the whole file.
            if (H2Vtransfer_size != 0)
            {
                maxLoopLength = H2Vtransfer_size;
            }
            int count = 0;
            FileStream outstream = null;
            // Opening the temp file is tried four times, with 500, 1000 and 1500 ms sleeps between
            // tries; the fourth failure is rethrown before the main try block.
            do
            {
                try
                {
                    count++;
                    outstream = new FileStream(TempFilepath, FileMode.Append, FileAccess.Write);
                    break;
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("@E StartRestoreEngine() OutPutFile : " + ex.ToString());
                    if (count < 4)
                    {
                        Thread.Sleep(count * 500);
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }
            } while (true);


            try
            {
                // The host version decides the ack scheme for the whole file: the big-chunk
                // protocol acks every block, the older scheme every block or every 25th.
                int localVersion = MainWindow.VersionCheckForAckFix();
                var versionCheckForAckAfter25Chunk = MInstance.VersionCheckForAckAfter25Chunk();
                var versionCheckForBigChunk = MInstance.VersionCheckForBigChunkTransfer();

                bool udpSwitchAckSent = false;
                int blockCount = 0;
                while (keepReceiving)
                {
                    // A close requested elsewhere ends the loop before the next read, and the
                    // finally then closes the stream.
                    if (App.H2VFTClose)
                    {
                        break;
                    }
                    byte[] initBuf = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref initBuf, 4, (int)RecvErrStatus.RECV_ERR_DONE, true);
                    var initialLen = BitConverter.ToInt32(initBuf, 0);

                    // A value below 1 ends the file. Its value tells whether this is an error, a
                    // host switch request or a normal end.
                    if (initialLen < 1)
                    {//file received
                        if (App.TestingLogEnable)
                        { RPCViewerDnDLog.WriteLogFile("Received initialLen < 1 :" + initialLen.ToString()); }

                        // Big-chunk transfers from the host OS type "2" get an end-of-file byte
                        // before the value is examined.
                        if (versionCheckForBigChunk && App.host_OSType == "2")
                        {
                            SendH2VEndOfFileForMAC();
                        }

                        // The host's error value stops the whole transfer. After the loop the temp
                        // file is deleted because stopFT is set.
                        if (initialLen == (int)CommandId.NMsgError)
                        {
                            App.stopFT = true;
                            App.H2VFTClose = true;
                            RPCViewerDnDLog.WriteLogFile("Stop/Abort DND-FT : Restore Engine");
                            break;
                        }
                        else if (initialLen == -(int)CommandId.NMsgSwitchToUdp)
                        {
                            keepReceiving = false;
                            RPCViewerDnDLog.WriteLogFile("H2V StartRestoreEngine Recieved -50 from Host to Switch to UDP so return");
                            return keepReceiving;
                        }
                        else if (udpSwitchRequested)
                        {
                            RPCViewerDnDLog.WriteLogFile("H2V StartRestoreEngine Switch to UDP for -50 not response state");
                            H2VUDPSwitchUpdate();
                        }

                        break;//H2V-Loop
                    }
                    else
                    {
                        blockCount++;
                        if (versionCheckForBigChunk)
                        {
                            if (App.TestingLogEnable)
                            { RPCViewerDnDLog.WriteLogFile("H2V Data Received : " + blockCount.ToString()); }
                            // The switch command is sent at most once per file, tracked by
                            // udpSwitchAckSent.
                            udpSwitchRequested = SendH2VChuckACK(blockCount, ref udpSwitchAckSent);
                        }
                        else
                        {
                            if (localVersion >= 0)
                            {
                                bool IsSendReceive;
                                // With the 25-block scheme only blocks 25, 50, 75, … are
                                // acknowledged; without it every block is.
                                if (versionCheckForAckAfter25Chunk)
                                {
                                    if (blockCount % 25 == 0) // !Send After Every 25 Block
                                    {
                                        IsSendReceive = true;
                                        if (App.TestingLogEnable)
                                        { RPCViewerDnDLog.WriteLogFile("H2V StartRestoreEngine 25 Ack"); }
                                    }
                                    else
                                    {
                                        IsSendReceive = false;
                                    }
                                }
                                else
                                {
                                    IsSendReceive = true;
                                }

                                if (IsSendReceive)
                                {
                                    // In this older scheme a due switch sends the switch command
                                    // and clears keepReceiving. The current block is still read
                                    // below, then the loop ends and the method returns false.
                                    if (MainWindow.SwichToUdpCheck())
                                    {
                                        RPCViewerDnDLog.WriteLogFile("H2V StartRestoreEngine Switch TCP to UDP");
                                        keepReceiving = false;
                                        var udpSwitchAckBuf = new byte[1] { Convert.ToByte(CommandId.NMsgSwitchToUdp) };
                                        SocketCommunication.GetInstance.Send(udpSwitchAckBuf, 1, true);
                                        RPCViewerDnDLog.WriteLogFile("H2V StartRestoreEngine 50 Ack Sent");
                                    }
                                    else
                                    {
                                        var buf = new byte[1] { Convert.ToByte(CommandId.NMsgAck) };
                                        SocketCommunication.GetInstance.Send(buf, 1, true);
                                    }
                                }
                            }
                        }

                        // Second length field. Zero marks a final block that is read in its raw
                        // form instead of compressed.
                        byte[] file = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref file, 4,
                            (int)RecvErrStatus.RECV_ERR_DONE, true);
                        int blkLen = BitConverter.ToInt32(file, 0);

                        if (blkLen == 0)
                        {
                            // end is never reset within a file, so every block after a zero length
                            // is also read raw.
                            end = true;
                        }
                        // Plain compressed framing: blkLen bytes of compressed data. Otherwise
                        // each block carries its own 4-byte encrypted length.
                        if (App.connType == 2 || App.connType == 4 || (App.ISHostMAC && MainWindow.VersionCheckForRemoveEncryption() >= 0))//->zlib && LZ4
                        {
                            if (!end)
                            {
                                byte[] compressedBlkbuf = new byte[blkLen];
                                SocketCommunication.GetInstance.Receive(ref compressedBlkbuf, blkLen,
                                    (int)RecvErrStatus.RECV_ERR_DONE, true);

                                byte[] uncompressedBytes = compressTool.uncompressFileAndWriteToFile(compressedBlkbuf);
                                // A null result is only logged here.
                                if (uncompressedBytes == null)
                                {
                                    RPCViewerDnDLog.WriteLogFile("uncompressedBytes is null");
                                }

                                // A write error marks partial failure but keeps reading, so the
                                // stream stays in step with the host and later files still arrive.
                                if (uncompressedBytes.Length != 0)
                                {
                                    try
                                    {
                                        outstream.Write(uncompressedBytes, 0, uncompressedBytes.Length);
                                        maxLoopLength = maxLoopLength + uncompressedBytes.Length;
                                        H2Vtransfer_size = maxLoopLength;// used to continue if connection fails in middle of large file.....
                                    }
                                    catch (Exception e)
                                    {
                                        App.H2VPartialTransferFailure = true;
                                        RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                    }
                                }
                                // Buffers are zeroed after each block.
                                Array.Clear(compressedBlkbuf, 0, compressedBlkbuf.Length);
                                Array.Clear(uncompressedBytes, 0, uncompressedBytes.Length);
                            }
                            else
                            {
                                // A raw final block has initialLen bytes and is written as
                                // received.
                                byte[] blkbuf = new byte[initialLen];
                                SocketCommunication.GetInstance.Receive(ref blkbuf, initialLen, (int)RecvErrStatus.RECV_ERR_DONE, true);
                                if (blkbuf.Length != 0)
                                {
                                    try
                                    {
                                        outstream.Write(blkbuf, 0, blkbuf.Length);
                                        maxLoopLength = maxLoopLength + blkbuf.Length;
                                        H2Vtransfer_size = maxLoopLength;// used to continue if connection fails in middle of large file.....
                                    }
                                    catch (Exception e)
                                    {
                                        App.H2VPartialTransferFailure = true;
                                        RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                    }
                                }
                                Array.Clear(blkbuf, 0, blkbuf.Length);
                            }
                        }
                        else
                        {
                            // The encrypted length is read for both normal and final blocks.
                            byte[] encryptBlkLenSizeByte = new byte[4];
                            SocketCommunication.GetInstance.Receive(ref encryptBlkLenSizeByte, 4,
                                (int)RecvErrStatus.RECV_ERR_DONE, true);
                            var encryptBlkLenSize = BitConverter.ToInt32(encryptBlkLenSizeByte, 0);


                            if (!end)
                            {
                                byte[] encryptcompressedBlkbuf = new byte[encryptBlkLenSize];

                                SocketCommunication.GetInstance.Receive(ref encryptcompressedBlkbuf, encryptBlkLenSize,
                                    (int)RecvErrStatus.RECV_ERR_DONE, true);

                                // Normal encrypted blocks are decrypted and then decompressed.
                                byte[] DecryptedBytes = encryptTool.DecryptData(encryptcompressedBlkbuf);

                                byte[] uncompressedBytes = compressTool.uncompressFileAndWriteToFile(DecryptedBytes);
                                if (uncompressedBytes.Length != 0)
                                {
                                    try
                                    {
                                        outstream.Write(uncompressedBytes, 0, uncompressedBytes.Length);
                                        maxLoopLength = maxLoopLength + uncompressedBytes.Length;
                                        H2Vtransfer_size = maxLoopLength;// used to continue if connection fails in middle of large file.....
                                    }
                                    catch (Exception e)
                                    {
                                        App.H2VPartialTransferFailure = true;
                                        RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                    }
                                }
                            }
                            else
                            {
                                byte[] encryptBlkbuf = new byte[encryptBlkLenSize];
                                SocketCommunication.GetInstance.Receive(ref encryptBlkbuf, encryptBlkLenSize,
                                    (int)RecvErrStatus.RECV_ERR_DONE, true);

                                // Final encrypted blocks are only decrypted, not decompressed.
                                byte[] DecryptedBytes = encryptTool.DecryptData(encryptBlkbuf);
                                if (DecryptedBytes.Length != 0)
                                {
                                    try
                                    {
                                        outstream.Write(DecryptedBytes, 0, DecryptedBytes.Length);
                                        maxLoopLength = maxLoopLength + DecryptedBytes.Length;
                                        H2Vtransfer_size = maxLoopLength;// used to continue if connection fails in middle of large file.....
                                    }
                                    catch (Exception e)
                                    {
                                        App.H2VPartialTransferFailure = true;
                                        RPCViewerDnDLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                    }
                                }
                            }
                        }
                    }
                    // Reports progress once per loop pass, using the block's initial length and
                    // the elapsed time.
                    MInstance.UpdateProgress(outfile, initialLen, originalSize, stopwatch.Elapsed, true);
                }

                // Reached after the older-scheme switch; the finally below disposes the stream
                // without a report.
                if (!keepReceiving)
                {
                    RPCViewerDnDLog.WriteLogFile("H2V StartRestoreEngine return for udp switch");
                    return false;
                }
            }
            catch (Exception e)
            {
                // On error the stream is flushed and closed and an ABORTED entry with the bytes
                // written is added. H2Vtransfer_size is reset, so a later attempt counts from
                // zero, and the exception is rethrown to Download_File.
                if (outstream != null)
                    {
                        outstream.Flush(true);
                        outstream.Close();
                        outstream = null;
                        FileDetails objJsObject1 = new FileDetails();
                        objJsObject1.file_name = filePath.Substring(filePath.LastIndexOf('\\') + 1);
                        objJsObject1.file_size = SizeConvertor(originalSize.ToString());
                        objJsObject1.transferred_size = SizeConvertor(maxLoopLength.ToString());
                        objJsObject1.transfer_type = "DOWNLOAD";
                        objJsObject1.viewer_type = "1";
                        objJsObject1.host_name = App.decodedhostdesc;
                        objJsObject1.machine_id = App.MACID;
                        objJsObject1.transfer_status = "ABORTED";
                        H2Vtransfer_size = 0;
                        objJsObject1.host_ip = App.HostPublicIP;
                        objJsObject1.viewer_name = App.ViewerHostDec;
                        if (App.connType == 1 || App.connType == 3)
                        {
                            objJsObject1.viewer_ip = App.ViewerLocalIP;
                        }
                        else
                        {
                            objJsObject1.viewer_ip = App.ViewerPublicIP;
                        }
                        string serializedObj1 = JsonConvert.SerializeObject(objJsObject1);
                        // Entries are compared as serialized strings, so an identical report is
                        // added only once.
                        if (!App.JsonArray.Contains(serializedObj1))
                            App.JsonArray.Add(serializedObj1);
                    }

                    RPCViewerDnDLog.WriteLogFile("Exception in StartRestoreEngine [" + filePath + "][ " + e.Message.ToString() + "]");
                    throw e;
            }
            finally
            {
                // Normal end: disposes the stream and reports SUCCESS only when the bytes written
                // equal the host size. With 1000 expected, 1000 written gives SUCCESS and 600
                // gives ABORTED. After the catch ran, outstream is already null and nothing more
                // is added.
                if (keepReceiving)
                {
                    if (App.TestingLogEnable)
                    { RPCViewerDnDLog.WriteLogFile("[ StartRestoreEngine() Finally Executed ]"); }
                    if (outstream != null)
                    {
                        outstream.Dispose();
                        outstream.Close();
                        outstream = null;

                        FileDetails objJsObject = new FileDetails();
                        objJsObject.file_name = filePath.Substring(filePath.LastIndexOf('\\') + 1);
                        objJsObject.file_size = SizeConvertor(originalSize.ToString());
                        objJsObject.transferred_size = SizeConvertor(maxLoopLength.ToString());
                        objJsObject.transfer_type = "DOWNLOAD";
                        objJsObject.viewer_type = "1";
                        objJsObject.host_name = App.decodedhostdesc;
                        objJsObject.machine_id = App.MACID;
                        H2Vtransfer_size = 0;
                        objJsObject.host_ip = App.HostPublicIP;
                        objJsObject.viewer_name = App.ViewerHostDec;
                        if (originalSize == maxLoopLength)
                        {
                            objJsObject.transfer_status = "SUCCESS";
                        }
                        else
                        {
                            objJsObject.transfer_status = "ABORTED";
                        }
                        if (App.connType == 1 || App.connType == 3)
                        {
                            objJsObject.viewer_ip = App.ViewerLocalIP;
                        }
                        else
                        {
                            objJsObject.viewer_ip = App.ViewerPublicIP;
                        }
                        string serializedObjectt = JsonConvert.SerializeObject(objJsObject);
                        if (!App.JsonArray.Contains(serializedObjectt))
                            App.JsonArray.Add(serializedObjectt);
                    }
                }
                else
                {
                    // Switch path: only disposes the stream, keeping H2Vtransfer_size and the temp
                    // file for the resume.
                    if (outstream != null)
                    {
                        outstream.Dispose();
                        outstream = null;
                    }
                }
            }
            if (!keepReceiving)
            {
                RPCViewerDnDLog.WriteLogFile("StartRestoreEngine Return");
                return false;
            }

            // Without a stop or close the temp file becomes the final file; otherwise it is
            // deleted.
            if (!App.stopFT && !App.H2VFTClose)
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        RPCViewerDnDLog.WriteLogFile("Overwriting Existing file at " + filePath);
                        // An existing target is made writable and deleted before the temp file is
                        // moved over it.
                        File.SetAttributes(filePath, FileAttributes.Normal);
                        File.Delete(filePath);
                        Directory.Move(TempFilepath, filePath);
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("File deletion failed [" + filePath + "]"
                            + ex.ToString());
                        // If the old file cannot be replaced, the download lands next to it with
                        // "RPC" before the name: "D:\Inbox\a.txt" becomes "D:\Inbox\RPCa.txt", and
                        // the last-modified step below still targets the original path.
                        var index = filePath.LastIndexOf("\\");
                        var FL = filePath.Substring(index + 1);
                        var filen = filePath.Substring(0, index) + "\\RPC" + FL;
                        RPCViewerDnDLog.WriteLogFile("NewFilePath [" + filen + "]");
                        Directory.Move(TempFilepath, filen);
                    }
                }
                else
                {
                    try
                    {
                        Directory.Move(TempFilepath, filePath);
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("Exception @E Directory.Move : " + ex.ToString());
                    }
                }
                try
                {
                    try
                    {
                        // Expects "MM/dd/yyyy HH:mm:ss": splitting on '/', then whitespace, then
                        // ':' gives the month, day, year and time parts for the DateTime.
                        string[] resultSplitdate = lmdFile.Split('/');
                        string[] resultSplityear = resultSplitdate[2].Split(null);
                        string[] resultSplittime = resultSplityear[1].Split(':');
                        DateTime ll = new DateTime(Convert.ToInt32(resultSplityear[0]), Convert.ToInt32(resultSplitdate[0]),
                            Convert.ToInt32(resultSplitdate[1]), Convert.ToInt32(resultSplittime[0]),
                            Convert.ToInt32(resultSplittime[1]), Convert.ToInt32(resultSplittime[2]));
                        File.SetLastWriteTime(filePath, ll);

                    }
                    catch (Exception e)
                    {
                        // Other formats fall back to Convert.ToDateTime with the current culture.
                        // A failure there is only logged by the outer catch.
                        File.SetLastWriteTime(filePath, Convert.ToDateTime(lmdFile));
                    }
                }
                catch (Exception f)
                {
                    RPCViewerDnDLog.WriteLogFile("last write for " + filePath + " couldnot be updated updated. Exception: " + f.Message);
                }
            }
            else
            {
                try
                {
                    if (File.Exists(TempFilepath))
                    {
                        File.SetAttributes(TempFilepath, FileAttributes.Normal);
                        File.Delete(TempFilepath);
                        RPCViewerDnDLog.WriteLogFile("Temp File deleted successfully H2V");
                    }
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Couldn't delete " + TempFilepath + ". Exception: " + ex.Message);
                }
            }

            try
            {
                string desktop_Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                int desktoplength = desktop_Path.Length;
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("Desktop path 2 file: " + desktop_Path + "file path : " + filePath);
                }
                // A file placed directly on the desktop (no further backslash after the desktop
                // path) is passed to DesktopFolderMove using its name without extension:
                // "…\Desktop\report.pdf" gives "report".
                if (filePath.Contains(desktop_Path) && filePath.Length > desktoplength)
                {

                    int index = filePath.IndexOf("\\", desktoplength + 1);
                    if (index == -1)
                    {

                        var guestName = Path.GetFileNameWithoutExtension(filePath);
                        RPCViewerDnDLog.WriteLogFile("Name : " + guestName);
                        DesktopFolderMove.MoveDEsktopFolder(guestName, desktop_Path);

                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile(" Exception while checking move is required on not : " + ex.ToString());

            }

            return keepReceiving;
        }

        /// <summary>
        /// Handles the host's create-folder command. It reads a length-prefixed path into a
        /// 1024-byte buffer, maps it into the destination, creates the folder and replies with a
        /// 4-byte success or failure code. Failure also sets the abort flag.
        /// </summary>
        private bool CreateNewRemoteFolder()
        {
            Int32 nPathLen = 0;
            var Buf = new byte[1024];

            var result = new byte[4];
            SocketCommunication.GetInstance.Receive(ref result, 4, (int)RecvErrStatus.RECV_ERR_DONE, true);
            nPathLen = BitConverter.ToInt32(result, 0);
            SocketCommunication.GetInstance.Receive(ref Buf, nPathLen, (int)RecvErrStatus.RECV_ERR_DONE, true);
            string newpath = Encoding.UTF8.GetString(Buf, 0, nPathLen);


            // Converted with WindowsPath before RightSourcePath is stripped, so the prefix lengths
            // match.
            newpath = MInstance.WindowsPath(newpath);

            var rightFile = newpath.Substring(ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length);

            var path = string.Empty;
            if (rightFile.StartsWith("\\"))
            {
                rightFile = rightFile.TrimStart('\\');
            }
            if (ZalleRix.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                path = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + rightFile;
            }
            else
            {
                path = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + "\\" + rightFile;
            }
            bool failed = false;
            try
            {
                // A relative path with a parent-directory segment is refused without touching the
                // disk.
                if (HasParentSegment(rightFile))
                {
                    failed = true;
                }
                else if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                // Any creation error turns into a failure reply instead of an exception.
                failed = true;
            }

            if (!failed)
            {
                var buffer = BitConverter.GetBytes((int)CommandId.NMsgHost2VCreateFolderSuccess);
                SocketCommunication.GetInstance.Send(buffer, 4, true);
                return true;
            }
            else
            {
                var buffer = BitConverter.GetBytes((int)CommandId.NMsgHost2VCreateFolderFailure);
                SocketCommunication.GetInstance.Send(buffer, 4, true);
                App.abortFT = true;
                return false;
            }




        }

        /// <summary>
        /// True when any segment split on '\' or '/' contains ".." and has nothing left after
        /// trimming spaces and dots: "a\..\b" and "a/ .. /b" match, while "a..b" does not.
        /// </summary>
        private static bool HasParentSegment(string relativePath)
        {
            return relativePath.Split('\\', '/').Any(s => s.Contains("..") && s.Trim(' ', '.').Length == 0);
        }

        /// <summary>
        /// Formats a byte count as text, rounded to two places. "0" gives "0 KB", "500" gives "500
        /// bytes", "1536" gives "1.5 KB", and "5242880" gives "5 MB".
        /// </summary>
        public static string SizeConvertor(string value)
        {
            string sizeValue = string.Empty;
            if (value != null || !string.IsNullOrEmpty(value))
            {
                // The value must parse as a number; every caller here passes a long's ToString.
                decimal fileSize = Convert.ToDecimal(value);
                if (fileSize == 0)
                {
                    sizeValue = "0 KB";
                }
                else if (fileSize < 1024)
                {
                    sizeValue = Math.Round(fileSize, 2).ToString() + " bytes";
                }
                else if (fileSize / 1024 < 1023)
                {
                    sizeValue = Math.Round(fileSize / 1024, 2).ToString() + " KB";
                }
                else if (fileSize / 1048576 < 1023)
                {
                    sizeValue = Math.Round(fileSize / 1024 / 1024, 2).ToString() + " MB";
                }
                else
                {
                    sizeValue = Math.Round(fileSize / 1024 / 1024 / 1024, 2).ToString() + " GB";
                }
            }

            return sizeValue;
        }

        /// <summary>
        /// Builds the download list from the host's enumeration and prepares the destination. It
        /// skips files that already match, records conflicts, creates folders and empty files, and
        /// collects the skipped size. False means the host sent its error value; an empty list
        /// still returns true.
        /// </summary>
        private bool ReceiveEnumeratedItemListFromHost()
        {
            // All per-run maps and the skip total are cleared here, before either protocol fills
            // them.
            FileSizeArray.Clear();
            H2VFileLMDArray.Clear();

            bool HaveAtleastOneItemForTransfer = true;
            ExistingItemDictionary.Clear();
            TotalSizeToSkipH2V = 0;

            if (MInstance.VersionCheckForSupportJsonEnum())
            {
                RPCViewerDnDLog.WriteLogFile("###### New H2V Enumeration Starts #######");
                H2VEnum h2vEnum = new H2VEnum(MInstance, this);
                if (h2vEnum.ReceiveEnumeratedItemJsonListFromHost())
                {
                    // JSON enumeration replaces the list and the last-modified map outright.
                    // FileSizeArray and ExistingItemDictionary stay empty, which matches
                    // StartH2VBackup skipping prompts and size checks in this mode.
                    H2VBackupList = h2vEnum.H2VFileList.Select(y => y.filepath).ToList();
                    H2VFileLMDArray = h2vEnum.H2VFileList.ToDictionary(m => m.filepath, m => m.lmd);
                }
                else
                {
                    HaveAtleastOneItemForTransfer = false;
                }
                RPCViewerDnDLog.WriteLogFile("###### Enumeration Completed - Ready To Receive Data ######");
                return HaveAtleastOneItemForTransfer;
            }


            // FLag marks that the first record's length was already read before the loop.
            var FLag = true;
            byte[] Buf = new byte[4];
            // The first length is read in non-blocking mode, unlike every later read.
            SocketCommunication.GetInstance.Receive(ref Buf, 4, (int)RecvErrStatus.RECV_NONBLOCKING_MODE, false);
            Int32 nLen = BitConverter.ToInt32(Buf, 0);
            // A first length of zero or less is an empty enumeration. Only the error value counts
            // as failure; anything else returns true with an empty list.
            if (nLen <= 0)
            {
                if (nLen == (int)CommandId.NMsgError)
                {
                    if (App.TestingLogEnable)
                    { RPCViewerDnDLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped , recieved -5"); }
                    return false;
                }
                return true;
            }
            while (true)
            {
                if (!FLag)
                {
                    byte[] Buff = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref Buff, 4, (int)RecvErrStatus.RECV_ERR_DONE, false);
                    nLen = BitConverter.ToInt32(Buff, 0);
                    // A later length of zero or less ends the list: the error value sets the
                    // result to false, and other values return true at once.
                    if (nLen <= 0)
                    {
                        if (nLen == (int)CommandId.NMsgError)
                        {
                            if (App.TestingLogEnable)
                            { RPCViewerDnDLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped 1 , recieved -5"); }
                            HaveAtleastOneItemForTransfer = false;
                            break;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                FLag = false;
                // Each record is a UTF-8 path with its length, an 8-byte size, and a
                // length-prefixed UTF-8 last-modified string; all three are read before any
                // decision so the stream stays aligned.
                Buf = new byte[nLen];
                SocketCommunication.GetInstance.Receive(ref Buf, nLen, (int)RecvErrStatus.RECV_ERR_DONE, false);
                string filepath = System.Text.Encoding.UTF8.GetString(Buf, 0, nLen);

                filepath = MInstance.WindowsPath(filepath);
                // Added at once; the skip rules below remove it again when needed.
                H2VBackupList.Add(filepath);

                byte[] sizeBuf = new byte[8];
                SocketCommunication.GetInstance.Receive(ref sizeBuf, 8, (int)RecvErrStatus.RECV_ERR_DONE, false);
                if (sizeBuf == null)
                {
                    RPCViewerDnDLog.WriteLogFile("size of file is null");
                }
                long size = BitConverter.ToInt64(sizeBuf, 0);

                byte[] lmdFileArrLenArr = new byte[4];
                SocketCommunication.GetInstance.Receive(ref lmdFileArrLenArr, 4, (int)RecvErrStatus.RECV_ERR_DONE, false);
                if (lmdFileArrLenArr == null)
                {
                    RPCViewerDnDLog.WriteLogFile("lmdFileArrLenArr is null");
                }
                int lmdFileArrLength = BitConverter.ToInt32(lmdFileArrLenArr, 0);

                byte[] lmdFileArr = new byte[lmdFileArrLength];
                SocketCommunication.GetInstance.Receive(ref lmdFileArr, lmdFileArrLength, (int)RecvErrStatus.RECV_ERR_DONE, false);
                if (lmdFileArr == null)
                {
                    RPCViewerDnDLog.WriteLogFile("lmdFileArr is null");
                }
                string lmdLHS = Encoding.UTF8.GetString(lmdFileArr, 0, lmdFileArrLength);

                var relativeFileName = string.Empty;
                // In the H2V drag and copy modes the relative path is taken after the first
                // selected parent folder the path contains; otherwise after RightSourcePath.
                if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
                {
                    if (RemoteItemsParentPathList.Count > 0)
                    {
                        foreach (string loopHostFileParentPath in RemoteItemsParentPathList)
                        {
                            if (filepath.Contains(loopHostFileParentPath))
                            {
                                relativeFileName = filepath.Substring(loopHostFileParentPath.Length);
                                if (App.TestingLogEnable)
                                {
                                    RPCViewerDnDLog.WriteLogFile("Host File Parent Path : " + loopHostFileParentPath.ToString());
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        relativeFileName = filepath.Substring(ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length);
                    }
                }
                else
                {
                    relativeFileName = filepath.Substring(ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length);
                }
                // Paths that would climb out of the destination are dropped from the list and
                // logged.
                if (HasParentSegment(relativeFileName))
                {
                    H2VBackupList.RemoveAt(H2VBackupList.Count - 1);
                    RPCViewerDnDLog.WriteLogFile("Skipped item outside destination : [" + filepath + "]");
                    continue;
                }
                var fileName = string.Empty;
                if (relativeFileName.StartsWith("\\"))
                {
                    relativeFileName = relativeFileName.TrimStart('\\');
                }
                if (ZalleRix.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
                {
                    fileName = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + relativeFileName;
                }
                else
                {
                    fileName = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + "\\" + relativeFileName;
                }

                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("Existence Check At Viewer : " + fileName);
                }

                // Host paths ending in a backslash are folders and are created here; others are
                // files.
                if (!fileName.EndsWith("\\"))
                {
                    if (File.Exists(fileName))
                    {
                        FileInfo checkFile = new FileInfo(fileName);
                        long fileSize = checkFile.Length;
                        // Formats the local date the same way as the host string, with the
                        // invariant culture, so the two can be compared as text.
                        var fileDate = checkFile.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        if (fileSize == size && lmdLHS.Trim() == fileDate.Trim())
                        {
                            // Same size and same date string means the local copy is current. The
                            // file is removed from the list and its size added to the skip total.
                            if (H2VBackupList.Contains(filepath))
                            {
                                H2VBackupList.Remove(filepath);
                            }
                            TotalSizeToSkipH2V += fileSize;
                            RPCViewerDnDLog.WriteLogFile("Skipped file Path : [" + fileName + "]");
                        }
                        else
                        {
                            // A differing local copy is marked for the overwrite prompt, and its
                            // size and date are stored for the later checks.
                            ExistingItemDictionary.Add(filepath, true);
                            if (!FileSizeArray.ContainsKey(filepath))
                            {
                                FileSizeArray.Add(filepath, size);
                                H2VFileLMDArray.Add(filepath, lmdLHS.Trim());
                            }
                        }
                    }
                    else
                    {
                        // New files only record size and date; a repeated path keeps its first
                        // values.
                        if (!(FileSizeArray.ContainsKey(filepath)))
                        {
                            FileSizeArray.Add(filepath, size);
                            H2VFileLMDArray.Add(filepath, lmdLHS.Trim());
                        }

                    }
                }

                else
                {
                    if (!Directory.Exists(fileName))
                    {
                        var desktop_Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        var desktoplength = desktop_Path.Length;
                        if (App.TestingLogEnable)
                        { RPCViewerDnDLog.WriteLogFile("desktop_Path path 1: " + desktop_Path); }
                        // For folders under the desktop whose first-level folder is new, the
                        // folder is created and DesktopFolderMove is called with that first-level
                        // name: "…\Desktop\Proj\sub\" gives "Proj".
                        if (fileName.Contains(desktop_Path) && fileName.Length > desktoplength)
                        {
                            int index = fileName.IndexOf("\\", desktoplength + 1);
                            if (App.TestingLogEnable)
                            { RPCViewerDnDLog.WriteLogFile(" index : " + index.ToString()); }
                            if (index != -1 && !Directory.Exists(fileName.Substring(0, index + 1)))
                            {
                                RPCViewerDnDLog.WriteLogFile("Calling -MoveDEsktopFolder" + fileName);
                                Directory.CreateDirectory(fileName);
                                var guestName = fileName.Substring(desktoplength + 1, (index - (desktoplength + 1)));
                                RPCViewerDnDLog.WriteLogFile("Name : " + guestName);
                                DesktopFolderMove.MoveDEsktopFolder(guestName, desktop_Path);
                            }
                            else
                            {
                                Directory.CreateDirectory(fileName);
                            }
                        }
                        else
                        {
                            Directory.CreateDirectory(fileName);
                        }
                    }
                }
                // Zero-byte files are created here with their date set, so no block transfer is
                // needed for them.
                if (size == 0)
                {
                    if (!filepath.EndsWith("\\"))
                    {
                        try
                        {
                            if (App.TestingLogEnable)
                            { RPCViewerDnDLog.WriteLogFile("empty file path: " + fileName); }
                            // An existing local file is left untouched.
                            if (!File.Exists(fileName))
                            {
                                FileInfo ff = new FileInfo(fileName);
                                if (App.TestingLogEnable)
                                { RPCViewerDnDLog.WriteLogFile("empty Folder path: " + ff.Directory.FullName); }
                                try
                                {
                                    if (!ff.Exists)
                                    {
                                        Directory.CreateDirectory(ff.Directory.FullName);
                                    }
                                }
                                catch (Exception e)
                                {
                                    RPCViewerDnDLog.WriteLogFile("Exception @: empty CreateDirectory [" + e.ToString() + "]");
                                    Directory.CreateDirectory(ff.Directory.FullName);
                                }

                                using (var stream = File.Create(fileName))
                                {
                                    if (App.TestingLogEnable)
                                    { RPCViewerDnDLog.WriteLogFile("empty file created for path: " + fileName); }
                                }
                                try
                                {
                                    // Same "MM/dd/yyyy HH:mm:ss" parsing as in StartRestoreEngine,
                                    // with the culture-based fallback below.
                                    string[] resultSplitdate = lmdLHS.Split('/');
                                    string[] resultSplityear = resultSplitdate[2].Split(null);
                                    string[] resultSplittime = resultSplityear[1].Split(':');
                                    DateTime ld = new DateTime(Convert.ToInt32(resultSplityear[0]), Convert.ToInt32(resultSplitdate[0]),
                                        Convert.ToInt32(resultSplitdate[1]), Convert.ToInt32(resultSplittime[0]),
                                        Convert.ToInt32(resultSplittime[1]), Convert.ToInt32(resultSplittime[2]));
                                    File.SetLastWriteTime(fileName, ld);
                                }
                                catch (Exception e)
                                {
                                    File.SetLastWriteTime(fileName, Convert.ToDateTime(lmdLHS));
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            RPCViewerDnDLog.WriteLogFile("failed to create empty file for path: " + fileName + ", exception: " + e.ToString());
                            // Failing to create an empty file ends the process in the
                            // drag-and-drop and copy-and-paste modes; otherwise it is only logged.
                            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                            {
                                Environment.Exit(0);
                            }

                        }
                    }
                }
            }

            return HaveAtleastOneItemForTransfer;
        }

        /// <summary>
        /// Reads the host's 8-byte total and subtracts the skipped bytes: a total of 10,000 with
        /// 4,000 skipped leaves 6,000. If that fits on the destination drive, the per-file
        /// free-space check is turned off. Always returns true.
        /// </summary>
        private bool GetH2VTotalTransferSize()
        {
            byte[] sizeArr = new byte[8];
            SocketCommunication.GetInstance.Receive(ref sizeArr, 8, (int)RecvErrStatus.RECV_ERR_DONE, false);
            if (sizeArr != null)
            {
                TotalH2VBackupSize = BitConverter.ToInt64(sizeArr, 0);

                TotalH2VBackupSize -= TotalSizeToSkipH2V;
                RPCViewerDnDLog.WriteLogFile("Total size recieved from host: " + TotalH2VBackupSize.ToString()
                    + " Skipped: " + TotalSizeToSkipH2V.ToString());
                try
                {
                    if (H2VBackupList.Count > 0)
                    {
                        var filenamearray = RPCConstants.LeftSourcePath.Replace('/', '\\').TrimStart('\\').Split('\\');
                        var drive = filenamearray[0];
                        DriveInfo remotedrv = new DriveInfo(drive);
                        // Only a strictly larger free space turns the per-file check off; an equal
                        // amount keeps it on.
                        if (remotedrv.AvailableFreeSpace > TotalH2VBackupSize)
                        {
                            ignoreAvailableSizeCheck = true;
                        }
                    }
                    else
                    {
                        // An empty list shows the completion text at once, waiting 3 seconds when
                        // the UI update reports true.
                        if (H2VBackupList.Count == 0)
                        {
                            if (MInstance.DispatcherUIUpdate(ZalleRix.Properties.strings.String_DisplayString2))
                            {
                                Thread.Sleep(3000);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception getting Initial drive data " + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Handles a plain restore for host path tempFilePath. It maps the path to the destination,
        /// creates missing folders, deletes any old temp file, reads the file length and runs the
        /// restore engine. Folder paths and lengths below 1 return true without reading any blocks.
        /// </summary>
        private bool RestoreFromHost( ref Stopwatch stopwatch, string tempFilePath)
        {


            var restored = true;
            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("H2V: Source filepath: " + tempFilePath); }

            string filePath = tempFilePath;
            string FilePath = string.Empty;

            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Source len: " + ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length.ToString()); }

            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Source  " + ZalleRix.CommonClasses.RPCConstants.RightSourcePath); }

            var cmpFile = string.Empty;
            // Same relative-path rule as enumeration, so the restored file lands where the
            // existence check looked.
            if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
            {



                if (RemoteItemsParentPathList.Count > 0)
                {
                    foreach (string loopHostFileParentPath in RemoteItemsParentPathList)
                    {
                        if (tempFilePath.Contains(loopHostFileParentPath))
                        {
                            cmpFile = tempFilePath.Substring(loopHostFileParentPath.Length);
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Item Parent Path  " + loopHostFileParentPath.ToString());
                            }
                            break;
                        }
                    }
                }
                else
                {
                    cmpFile = tempFilePath.Substring(ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length);
                }
            }
            else
            {
                cmpFile = tempFilePath.Substring(ZalleRix.CommonClasses.RPCConstants.RightSourcePath.Length);
            }

            cmpFile = cmpFile.TrimStart(':'); //-----Only for Linux
            if (cmpFile.StartsWith("\\"))
            {
                cmpFile = cmpFile.TrimStart('\\');
            }
            try
            {
                // When LeftSourcePath is blank in the H2V drag or copy modes, it is rebuilt as the
                // logged-in user's desktop: the parent of the registry's Default profile folder,
                // then the user name, then "Desktop". For example "C:\Users\Default" gives
                // "C:\Users\<name>\Desktop".
                if (App.H2VdragAndDrop || App.H2VCopyAndPaste)
                {
                    //// *** added as drive letter is not visible while logged is LocalSystem 
                    if (string.IsNullOrEmpty(ZalleRix.CommonClasses.RPCConstants.LeftSourcePath.Trim()))
                    {
                        var defaultFolder = string.Empty;
                        var username = (Machine.getInstance().getUsername());
                        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
                        {
                            defaultFolder = key.GetValue("Default").ToString();
                        }
                        // The result is written back to RPCConstants.LeftSourcePath, so later
                        // files and StartFTH2V use it too.
                        var userDesktopPath = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath = defaultFolder.Substring(0, defaultFolder.LastIndexOf('\\')) + "\\" + username + "\\Desktop";
                        RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Construct Source filepath: " + userDesktopPath);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Exception while getting LoggedinUserDesktop [" + ex.ToString() + "]");
            }

            // A still-empty destination is only logged; the path below is then built from an empty
            // root.
            if (string.IsNullOrEmpty(ZalleRix.CommonClasses.RPCConstants.LeftSourcePath.ToString()))
            {
                RPCViewerDnDLog.WriteLogFile("H2V: RestoreFromHost : Source filepath: " + ZalleRix.CommonClasses.RPCConstants.LeftSourcePath);
            }

            if (ZalleRix.CommonClasses.RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                FilePath = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + cmpFile;
            }
            else
            {
                FilePath = ZalleRix.CommonClasses.RPCConstants.LeftSourcePath + "\\" + cmpFile;
            }
            try
            {
                FileInfo ff = new FileInfo(FilePath);

                // Missing folders are created, with the same desktop first-level folder handling
                // as enumeration.
                if (!ff.Exists)
                {
                    var desktop_Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    var desktoplength = desktop_Path.Length;
                    if (App.TestingLogEnable)
                    { RPCViewerDnDLog.WriteLogFile("desktop_Path 3: " + desktop_Path); }
                    if (FilePath.Contains(desktop_Path) && FilePath.Length > desktoplength)
                    {
                        int index = FilePath.IndexOf("\\", desktoplength + 1);
                        if (App.TestingLogEnable)
                        { RPCViewerDnDLog.WriteLogFile("index : " + index.ToString()); }
                        if (index != -1 && !Directory.Exists(FilePath.Substring(0, index + 1)))
                        {
                            RPCViewerDnDLog.WriteLogFile("Calling -MoveDEsktopFolder" + FilePath);
                            Directory.CreateDirectory(ff.Directory.FullName);
                            var guestName = FilePath.Substring(desktoplength + 1, (index - (desktoplength + 1)));
                            RPCViewerDnDLog.WriteLogFile("Name : " + guestName);
                            DesktopFolderMove.MoveDEsktopFolder(guestName, desktop_Path);
                        }
                        else
                        {
                            Directory.CreateDirectory(ff.Directory.FullName);
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(ff.Directory.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Couldnot create foldder for : " + FilePath + "\n e: " + ex.Message.ToString());
            }
            // Folder entries stop here, before any length is read from the stream.
            if (FilePath.EndsWith("\\"))
            {
                return restored;
            }

            string outfile = string.Empty;

            outfile = FilePath;

            if (outfile.Contains('\u0007') || outfile.Contains('\u0008') || outfile.Contains('\u000C') || outfile.Contains('\n') || outfile.Contains('\r') || outfile.Contains('\t') || outfile.Contains('\u000B') || outfile.Contains('\0') || outfile.Contains('/') || outfile.Contains('*') || outfile.Contains('?') || outfile.Contains('\"') || outfile.Contains('<') || outfile.Contains('>') || outfile.Contains('|'))
                outfile = outfile.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");


            FilePath = outfile;
            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("final path: " + FilePath); }

            // Unlike StartFTH2V, a plain restore deletes any old temp file and starts from zero.
            // If the delete fails, a random name is used instead.
            string TempFilepath = FilePath + ".rpctemp" + App.multipleCount;
            if (File.Exists(TempFilepath))
            {
                try
                {
                    File.SetAttributes(TempFilepath, FileAttributes.Normal);
                    File.Delete(TempFilepath);
                    RPCViewerDnDLog.WriteLogFile("Temp File deleted successfully H2V");
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Couldnot delete " + FilePath + "[" + ex.ToString() + "]");
                    TempFilepath = FilePath + "." + RandomString();
                }
            }
            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("RFH Starting Download for " + FilePath); }

            byte[] fllenbuff = new byte[8];
            SocketCommunication.GetInstance.Receive(ref fllenbuff, 8, (int)RecvErrStatus.RECV_ERR_DONE, true);
            long fileLen = m_Size = BitConverter.ToInt64(fllenbuff, 0);

            // A length below 1 records an ABORTED report with zero sizes and returns true, so the
            // next file is requested.
            if (fileLen < 1)
            {
                if (App.TestingLogEnable)
                { RPCViewerDnDLog.WriteLogFile("fileLen < 1"); }
                FileDetails objJsObject1 = new FileDetails();
                objJsObject1.file_name = FilePath.Substring(FilePath.LastIndexOf('\\') + 1);
                objJsObject1.file_size = SizeConvertor("0");
                objJsObject1.transferred_size = SizeConvertor("0");
                objJsObject1.transfer_type = "DOWNLOAD";
                objJsObject1.viewer_type = "1";
                objJsObject1.host_name = App.decodedhostdesc;
                objJsObject1.machine_id = App.MACID;
                objJsObject1.transfer_status = "ABORTED";
                objJsObject1.host_ip = App.HostPublicIP;
                objJsObject1.viewer_name = App.ViewerHostDec;
                if (App.connType == 1 || App.connType == 3)
                {
                    objJsObject1.viewer_ip = App.ViewerLocalIP;
                }
                else
                {
                    objJsObject1.viewer_ip = App.ViewerPublicIP;
                }
                string serializedObj1 = JsonConvert.SerializeObject(objJsObject1);
                if (!App.JsonArray.Contains(serializedObj1))
                    App.JsonArray.Add(serializedObj1);

                return restored;
            }
            if (App.TestingLogEnable)
            { RPCViewerDnDLog.WriteLogFile("RFH Starting Download for fileLen " + fileLen.ToString()); }
            string lmdFile = string.Empty;
            // The Linux last-modified string is read to keep the stream aligned; the map lookup
            // below decides the value actually used.
            if (App.IsHostLinux)
            {
                byte[] lfileByte = new byte[4];
                SocketCommunication.GetInstance.Receive(ref lfileByte, 4, (int)RecvErrStatus.RECV_ERR_DONE, true);
                var lfileByteLength = BitConverter.ToInt32(lfileByte, 0);

                byte[] lbuf = new byte[lfileByteLength];
                SocketCommunication.GetInstance.Receive(ref lbuf, lfileByteLength, (int)RecvErrStatus.RECV_ERR_DONE, true);

                string strMsg = lmdFile = m_strLMD = System.Text.Encoding.UTF8.GetString(lbuf, 0, lfileByteLength);
            }

            m_strLMD = string.Empty;
            H2VFileLMDArray.TryGetValue(tempFilePath, out lmdFile);
            m_strLMD = lmdFile;

            // The web API thread starts before the blocks are received.
            MInstance.WebAPIThreadLaunch("DOWNLOAD", 1000);
            restored = StartRestoreEngine(FilePath, fileLen, lmdFile, TempFilepath, ref stopwatch);

            return restored;
        }

        /// <summary>
        /// Returns six random letters in lower case: each character is 'A' plus a value from 0 to
        /// 25 before lowering. On any exception it returns "rpctemp1".
        /// </summary>
        private string RandomString()
        {
            try
            {
                StringBuilder GuidString = new StringBuilder();
                Random r = new Random();
                for (int i = 1; i < 7; i++)
                {
                    Char c = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * r.NextDouble() + 65)));
                    GuidString.Append(c);
                }
                return GuidString.ToString().ToLower();
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception while creating random string [" + ex.ToString() + "]");
                return "rpctemp1";
            }

        }

        /// <summary>
        /// One-byte end-of-block marker sent after a file's last block in the big-chunk protocol
        /// for the host OS type "2".
        /// </summary>
        private void SendH2VEndOfFileForMAC()
        {
            byte[] Buf = new byte[1];
            Buf[0] = Convert.ToByte(CommandId.NMsgH2VBlockEnd);
            SocketCommunication.GetInstance.Send(Buf, 1, true);
        }

        /// <summary>
        /// Turns UDP on and sends an alive acknowledgement after a switch command that the host did
        /// not answer with its negative switch value.
        /// </summary>
        private void H2VUDPSwitchUpdate()
        {
            App.IsEnableUdpConnection = true;
            App.IsUdpConnection = true;
            RPCViewerDnDLog.WriteLogFile("Switch to UDP download file 2 @ H2VUDPSwitchUpdate");

            var transferType = "[H2V] - Switch to UDP Sync ack";
            CommonEnum.GetInstance.Send172AliveACK(-1, false, transferType);
        }
    }
}
