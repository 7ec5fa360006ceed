/*
 * Uploads locally selected files and folders to the remote host over numbered connections through
 * SocketCommunication. DoUpload stores the source and destination roots, then either lets
 * V2HEnumeration exchange the selection as JSON or pages the list 100 items at a time, sending
 * paths and metadata, reading which destination files already exist, asking about overwrites and
 * creating folders. Files to send are queued in dualEngineFileQueue and drained by one or two
 * threads, each running upload_file to send chunks and pace acknowledgements. Failures reconnect
 * and resume from the per-connection in-flight record, and App-level dictionaries keyed by
 * transfer index or connection carry stop, abort and error state between all steps.
 */
using Newtonsoft.Json;
using Ninja.WebSockets;
//using RPCFTViewer.IOPackage;
using ObbeZa.Properties;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ObbeZa
{
    using CProgressInfo = ZalleRix.CommonClasses.ProgressInfo;
    /// <summary>
    /// The roots set in DoUpload must be in place before any path conversion. When two connections
    /// are used, both worker threads share this object, so the file queue is a concurrent queue and
    /// nFiles is updated with Interlocked.
    /// </summary>
    class FileTransferV2H : IDisposable
    {
        /// <summary>
        /// Selection to upload, replaced by DoUpload. The legacy flow pages it through
        /// m_file_lst_enum, and the JSON flow hands its m_strList to V2HEnumeration.
        /// </summary>
        private CArchiveList m_InputList;
        /// <summary>
        /// Pages m_InputList into batches of at most 100 paths for the legacy flow. Init_input_list
        /// must run before GetNextSet.
        /// </summary>
        private CFileListEnumerator m_file_lst_enum;
        /// <summary>
        /// Accumulates the total file count and size in calculate_total_progress_info. Those totals
        /// are then copied into BInstance's per-transfer dictionaries.
        /// </summary>
        private CProgressInfo m_progress_info;

        /// <summary>
        /// Paths reported by the host as already existing whose size or last-write string differ
        /// from the local file, or that could not be compared. upload_data asks the user before
        /// sending any entry found here. The map is cleared before each list exchange.
        /// </summary>
        private Dictionary<string, bool> excludedFileList = new Dictionary<string, bool>();

        /// <summary>
        /// Main window. It owns the per-transfer progress dictionaries, reconnection, version
        /// checks and every UI update made here.
        /// </summary>
        private FileTransferMainUI BInstance;
        /// <summary>
        /// Local root of the selection. Every uploaded path must start with it, because host paths
        /// are formed by cutting this prefix off.
        /// </summary>
        private string m_strSource_parent_path;
        /// <summary>
        /// Remote root that the relative part of each local path is appended to.
        /// </summary>
        private string m_strDest_parent_path;
        /// <summary>
        /// Encrypts each chunk, compressed or not, when the connection type and host do not allow
        /// plaintext. See the two SendChunkForProcessing methods for the condition.
        /// </summary>
        public AESEncryptionTool encryptTool;
        /// <summary>
        /// Compresses the chunks of every file whose extension is not matched in
        /// RPCConstants.EXCLUDE_EXTN.
        /// </summary>
        public CompressionHelper compressTool;

        /// <summary>
        /// Current batch of local paths in the legacy flow. Long paths are filtered out of it, and
        /// upload_data reverses it in place.
        /// </summary>
        private List<string> m_ftList;
        /// <summary>
        /// Maps each path of the current batch to its index in that list. It is rebuilt for every
        /// batch, and in upload_data the first occurrence of a path wins.
        /// </summary>
        Dictionary<string, int> V2HFileDict;
        /// <summary>
        /// Destination paths whose size and last-write string match the local copy exactly.
        /// upload_data never sends these, even after an overwrite answer of Yes.
        /// </summary>
        Dictionary<string, bool> skipFileListV2H = new Dictionary<string, bool>();

        /// <summary>
        /// Files waiting to be sent. It is concurrent because the con1 loop and the
        /// second-connection thread dequeue from it at the same time, so each path is taken by one
        /// thread only.
        /// </summary>
        ConcurrentQueue<string> dualEngineFileQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Path-to-size map of the files chosen for sending. StartViewerToHostTransfer orders it
        /// and feeds its keys into dualEngineFileQueue.
        /// </summary>
        Dictionary<string, long> temp_FTDict;

        /// <summary>
        /// Memory of the overwrite dialog: once the remember-all box is ticked, later conflicts
        /// reuse remDlgResultForOvrride_VTH without asking. bOverrideCancelled records that the
        /// last answer was No, and it changes the final status and log text.
        /// </summary>
        private bool isRemAllChkdForOvrride_VTH = false;
        private bool remDlgResultForOvrride_VTH = true;
        private bool bOverrideCancelled = false;

        /// <summary>
        /// Counts shown after a multi-transfer set completes. nFolders grows for each folder
        /// created, and nFiles for each file finished in StartFileTransfer, using Interlocked since
        /// two threads may finish files at once.
        /// </summary>
        public long nFolders = 0;
        public long nFiles = 0;

        /// <summary>
        /// Elapsed transfer time for the progress and rate display. It is started and stopped
        /// around each phase, and stopped during reconnection so the waiting is not counted.
        /// </summary>
        Stopwatch m_stopwatch;

        /// <summary>
        /// Second-connection worker started in StartViewerToHostTransfer.
        /// WaitForDualEngineSecondHalfThread polls it until it ends.
        /// </summary>
        Thread V2HDualEngineThread;

        #region Constructor

        /// <summary>
        /// Creates the helpers and empty maps. The source and destination roots stay null until
        /// DoUpload sets them.
        /// </summary>
        public FileTransferV2H(FileTransferMainUI BrowserInstance)
        {
            RPCFTLog.WriteLogFile("V2H File transfer started...");
            this.BInstance = BrowserInstance;
            this.m_InputList = new CArchiveList();
            this.m_file_lst_enum = new CFileListEnumerator();
            this.m_progress_info = new CProgressInfo();
            m_stopwatch = new Stopwatch();
            encryptTool = new AESEncryptionTool();
            compressTool = new CompressionHelper();
            V2HFileDict = new Dictionary<string, int>();
            m_ftList = new List<string>();
            temp_FTDict = new Dictionary<string, long>();
        }

        #endregion

        #region Wait-For-Chunk-ACK

        #region V2H
        /// <summary>
        /// Adaptive acknowledgement window for big-chunk mode. AckCounter is the number of chunks
        /// sent but not yet acknowledged, and AdvancePacketCount is the window. When the counter
        /// reaches the window, half the window (rounded up) of one-byte acks is read, each paired
        /// with the send time of the oldest chunk. The wait plus those send times is compared to a
        /// threshold, the window grows by one (maximum 10) or shrinks, and the buffer size is
        /// recomputed. Example: a window of 3 with 3 outstanding reads 2 acks, leaving 1; a total
        /// of 800 ms grows the window to 4 and the buffer to 80 KB.
        /// </summary>
        private void WaitForV2HChuckACK(int con, int blockCount, ref int AdvancePacketCount, ref int AckCounter, ref Stopwatch TransferStopwatch, ref int ReceiveblockCount, ref int bufferSize, ref Queue<double> sentDataTimeQueue)
        {
            if (App.TestingLogEnable)
                RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Wait for Ack Timer Start : " + blockCount.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString() + ", ReceiveblockCount : " + ReceiveblockCount.ToString());

            // Below the window nothing is read, and the sender keeps several chunks in flight.
            // This is the normal fast path.
            if (AckCounter >= AdvancePacketCount)
            {
                TransferStopwatch.Reset();
                TransferStopwatch.Start();
                double sentDataTime = 0;

                // Number of acks to read now: a window of 1 gives 1, 3 gives 2, 4 gives 2, and 10
                // gives 5.
                int ackboundary = ((AdvancePacketCount + 1) / 2);

                for (int i = 1; i <= ackboundary; i++)
                {
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Wait for Ack : " + i.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString() + ", ReceiveblockCount : " + ReceiveblockCount.ToString());

                    byte[] RecVBytes = new byte[1];
                    // Blocks for one ack byte with a 60000 timeout. The byte's value is only
                    // logged; every arrival counts as one acknowledged chunk.
                    SocketCommunication.GetInstance.Receive(ref RecVBytes, 1, 60000, con, true);
                    AckCounter--;
                    ReceiveblockCount++;

                    // StartFileTransfer enqueues one send time per chunk, so acks are matched to
                    // chunks in sending order. Dequeue throws InvalidOperationException if the
                    // queue is empty.
                    double sendtime = sentDataTimeQueue.Dequeue();
                    sentDataTime += sendtime;

                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Ack Received : " + i.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString() + " -> " + RecVBytes[0].ToString() + ", sentTime : " + sendtime.ToString());
                }

                TransferStopwatch.Stop();
                double rtt = TransferStopwatch.Elapsed.TotalMilliseconds;

                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Ack Received Timer End : " + blockCount.ToString() + ", rtt : " + rtt.ToString() + ", sentTime : " + sentDataTime.ToString() + ", AdvancePacketCount : " + AdvancePacketCount.ToString() + ", AckCounter : " + AckCounter.ToString());

                // The measured wait alone misses the time spent pushing the chunks out, so their
                // send times are added to get a round-trip estimate.
                rtt = rtt + sentDataTime;

                // The threshold drops from 1000 to 500 ms while two or more chunks are still
                // outstanding after this read, so a deep pipeline must be faster to keep growing.
                int MinimumDelayV2H = 1000;
                if (AckCounter >= 2)
                    MinimumDelayV2H = 500;

                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Ack : " + blockCount.ToString() + ", rtt : " + rtt.ToString() + ", minRtt : " + MinimumDelayV2H.ToString());

                // Fast enough: the window widens by one up to a cap of 10, which caps the buffer
                // at 600 KB.
                if (rtt < MinimumDelayV2H)
                {
                    if (AdvancePacketCount < 10)
                    {
                        AdvancePacketCount = AdvancePacketCount + 1;
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Increase AdvancePacketCount : " + AdvancePacketCount.ToString());
                    }
                }
                else if (AdvancePacketCount > 1)
                {
                    // The window shrinks in proportion to how late the round trip was. The cast
                    // happens before the division, so 1450 ms against 1000 gives 450/100 + 1 = 5,
                    // and a window of 3 falls to the floor of 1.
                    int delayValue = (int)(rtt - MinimumDelayV2H) / 100 + 1;
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Decrease AdvancePacketCount delay : " + delayValue.ToString());

                    if (AdvancePacketCount - delayValue > 1)
                        AdvancePacketCount = AdvancePacketCount - delayValue;
                    else
                        AdvancePacketCount = 1;

                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Decrease AdvancePacketCount : " + AdvancePacketCount.ToString());

                    // After shrinking, the outstanding chunks may still reach the new window, so
                    // the same wait runs again; with a window of 1 and one chunk outstanding it
                    // reads one more ack. The repetition ends once the window is 1, the round trip
                    // is under the threshold, or the counter is below the window.
                    WaitForV2HChuckACK(con, blockCount, ref AdvancePacketCount, ref AckCounter, ref TransferStopwatch, ref ReceiveblockCount, ref bufferSize, ref sentDataTimeQueue);
                }

                // Runs after both growing and shrinking, so the next read in StartFileTransfer
                // uses a buffer matched to the new window.
                bufferSize = GetBufferSize(AdvancePacketCount);
            }
            else
            {
                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Skip ACK Read");
            }
        }
        /// <summary>
        /// Drains every outstanding big-chunk ack, leaving AckCounter at 0; the loop count is fixed
        /// from the counter's value on entry. It is used before an end marker on abort or resume,
        /// before a UDP switch, and after the queue is empty. Send-time entries are not dequeued
        /// here; callers clear SentDataTimeQueue when a connection's work ends or a resume starts.
        /// </summary>
        private void WaitForV2HChuckEndACK(int con, int blockCount, ref int AckCounter, ref int ReceiveblockCount)
        {
            for (int i = AckCounter; i >= 1; i--)
            {
                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Wait for Ack End : " + blockCount.ToString() + ", AckCounter : " + AckCounter.ToString() + ", : " + i.ToString() + ", ReceiveblockCount : " + ReceiveblockCount.ToString());

                byte[] RecVBytes = new byte[1];
                // Uses the same 60000 timeout as the windowed wait. Each byte counts as one chunk
                // whatever its value.
                SocketCommunication.GetInstance.Receive(ref RecVBytes, 1, 60000, con, true);
                AckCounter--;
                ReceiveblockCount++;

                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Ack End Received : " + blockCount.ToString() + ", : " + i.ToString() + " -> " + RecVBytes[0].ToString());
            }
        }
        /// <summary>
        /// Buffer size from the window when the newer websocket is in use: 20 KB per packet up to
        /// 4, 30 KB up to 6, 40 KB up to 8, and 60 KB above. Examples: 3 gives 61440 bytes, 5 gives
        /// 153600, and 10 gives 614400. With the old websocket the size is fixed at 51200 whatever
        /// the window.
        /// </summary>
        public int GetBufferSize(int AdvancePacketCount)
        {
            if (App.bUseOldWebsocket == false)
            {
                if (AdvancePacketCount <= 4)
                    return (20 * AdvancePacketCount) * 1024;
                else if (AdvancePacketCount <= 6)
                    return (30 * AdvancePacketCount) * 1024;
                else if (AdvancePacketCount <= 8)
                    return (40 * AdvancePacketCount) * 1024;
                else
                    return (60 * AdvancePacketCount) * 1024;
            }
            return 51200;//50 KB
        }
        #endregion V2H
        #endregion Wait-For-ACK

        #region V2HLegacyUpload

        /// <summary>
        /// Legacy flow. It prepares the enumerator and computes totals, then sends batches of up to
        /// 100 paths through Upload. This continues until the enumerator returns no more, or a
        /// batch ends with a stop, abort, permission or disk-space flag. nResult, bkupLst and
        /// nFileCount are passed by reference so DoUpload sees the final count.
        /// </summary>
        private void ViewerToHostLegacyEnumTransfer(int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer, ref int nResult, ref List<string> bkupLst, ref long nFileCount)
        {
            FileTransferV2H UploadInstance = this;

            // Each stage checks the stop flag first, so a stop during setup skips the remaining
            // stages and the batch loop.
            if (!App.GetstopFT(itansferindex))
            {
                m_file_lst_enum.Init_input_list(ref m_InputList);
            }

            if (!App.GetstopFT(itansferindex))
                calculate_total_progress_info(itansferindex);

            if (!App.GetstopFT(itansferindex))
                nResult = m_file_lst_enum.GetNextSet(ref bkupLst, 100);

            // Started even when stopped; DoUpload stops it afterwards.
            m_stopwatch.Start();

            if (!App.GetstopFT(itansferindex))
            {
                while (nResult > 0)
                {
                    if (m_ftList != null)
                    {
                        m_ftList.Clear();
                    }

                    // A fresh index map for each batch, so positions from the previous batch do
                    // not leak into this one.
                    V2HFileDict = new Dictionary<string, int>();
                    // The enumerator's list becomes the working batch.
                    // SendAndReceiveTransferItemsInfo later replaces m_ftList with a filtered
                    // copy.
                    m_ftList = bkupLst;

                    UploadInstance.Upload(itansferindex, channelnumber, con1, con2, bUDPtransfer);
                    // Adds the size of the batch just taken from the enumerator.
                    nFileCount += bkupLst.Count();

                    // Emptied so that GetNextSet fills it with the next batch.
                    bkupLst.Clear();

                    // Ends paging, after the reason is reported, when any stop, abort, disk-space
                    // or permission flag is set.
                    if (!ValidateV2HTransfer(itansferindex, channelnumber))
                    {
                        break;
                    }

                    nResult = m_file_lst_enum.GetNextSet(ref bkupLst, 100);
                }
            }
        }

        /// <summary>
        /// Totals the selection for the progress display using a separate enumerator over
        /// m_InputList, so m_file_lst_enum's paging position is untouched. Each GetNextSetInfo call
        /// reports the count and size for up to 1000 items, which are added until it returns 0 or a
        /// stop is seen, with a 10 ms pause between calls. The totals are written to BInstance even
        /// when a stop ended the loop early; a stop before the first call returns without writing
        /// them.
        /// </summary>
        public void calculate_total_progress_info(int itansferindex)
        {
            CFileListEnumerator file_lst_enum = new CFileListEnumerator(ref m_InputList);
            long filelen = 0;
            long filecnt = 0;


            if (App.GetstopFT(itansferindex))
                return;

            var nResult = file_lst_enum.GetNextSetInfo(ref filecnt, ref filelen, 1000);

            if (!App.GetstopFT(itansferindex))
                while (nResult > 0)
                {
                    m_progress_info.inc_total_files(filecnt);
                    m_progress_info.add_to_total_size(filelen);

                    nResult = file_lst_enum.GetNextSetInfo(ref filecnt, ref filelen, 1000);

                    if (App.GetstopFT(itansferindex))
                        break;

                    Thread.Sleep(10);
                }

            BInstance.TotalBackupSetSizeDic[itansferindex] = m_progress_info.get_total_size();
            BInstance.TotalBackupFileCountDic[itansferindex] = m_progress_info.get_total_files();

            RPCFTLog.WriteLogFile("Total item(s) count = " + BInstance.GetTotalBackupFileCount(itansferindex));
            RPCFTLog.WriteLogFile("Total Backup set size = " + BInstance.GetTotalBackupSetSize(itansferindex));
        }

        /// <summary>
        /// Sends command 16 and the batch's path list, then reads the host's existing-file report
        /// and disk-space answer. Paths that reach 248 characters, locally or once mapped to the
        /// host, are removed first and reported as skipped. Socket, disposed-object and other
        /// exceptions stop the stopwatch, reconnect and repeat the whole exchange from the top. An
        /// IOException is only logged and not retried, and any result other than 1 from the list
        /// send ends the method without reading acks.
        /// </summary>
        private void SendAndReceiveTransferItemsInfo(int itansferindex, int channelnumber, int con1, bool bUDPtransfer)
        {
            bool bnewconnection = false;

            do
            {
                try
                {
                    if (!m_stopwatch.IsRunning)
                    {
                        m_stopwatch.Start();
                    }

                    // Marks which path of this connection is in use: with UDP available and
                    // requested the UDP socket is taken, otherwise the websocket.
                    if (App.GetIsUdpConnection(con1) && bUDPtransfer)
                    {
                        App.IsUdpSocketFreeDic[con1] = false;
                        App.IsWebSocketFreeDic[con1] = true;
                    }
                    else
                    {
                        App.IsUdpSocketFreeDic[con1] = true;
                        App.IsWebSocketFreeDic[con1] = false;
                    }

                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Acquiringfiledetails, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, (ObbeZa.Properties.strings.Text_Acquiringfiledetails + "..."), false);
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote is acquiring file details");

                    List<string> longPaths = new List<string>();
                    // Collected in two passes, by local length and by mapped host length. Distinct
                    // keeps a path that is long in both forms from being reported twice.
                    longPaths.AddRange(m_ftList.Where(x => x.Length >= 248).ToList());
                    longPaths.AddRange(m_ftList.Where(x => LocalToRemotePath(x, m_strSource_parent_path, m_strDest_parent_path).Length >= 248).ToList());
                    var skippedList = longPaths.Distinct().ToList();

                    skippedList.ForEach(x =>
                    {
                        RPCFTLog.WriteLogFile("SubItem len " + x.Length);
                        BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + x, channelnumber);
                        BInstance.UpdateMultipleTransferLogsUI("local to remote " + x + " skipped due to long path");
                    });

                    // Both filters must hold, so a short local path whose host form reaches 248
                    // characters is dropped too.
                    m_ftList = m_ftList.Where(x => x.Length < 248).ToList();
                    m_ftList = m_ftList.Where(x => LocalToRemotePath(x, m_strSource_parent_path, m_strDest_parent_path).Length < 248).ToList();

                    // Read later by SendAndWaitForV2HAck to choose the skipped-files message.
                    if (skippedList.Count > 0)
                    {
                        App.V2HSkippedFilesDic[itansferindex] = true;
                    }

                    // Cleared before the host's new report arrives, so stale conflicts from an
                    // earlier batch are not prompted.
                    excludedFileList.Clear();

                    byte[] vbyte = new byte[1];
                    vbyte[0] = 16;
                    // The command byte must precede the roots and list that
                    // send_upload_list_info_to_host writes.
                    SocketCommunication.GetInstance.Send(vbyte, 1, con1, bUDPtransfer);

                    if (send_upload_list_info_to_host(itansferindex, con1, bUDPtransfer) == 1)
                    {
                        get_upload_list_ack(itansferindex, con1, bUDPtransfer);
                    }
                    else
                    {
                        break;
                    }
                    bnewconnection = false;
                }
                catch (System.Net.Sockets.SocketException sex)
                {
                    // Stopped so the reconnection wait is not counted in transfer time. The loop
                    // then repeats the exchange on the restored connection.
                    if (m_stopwatch.IsRunning)
                        m_stopwatch.Stop();

                    bnewconnection = true;
                    BInstance.InitiateReconnection("SendAndReceiveTransferItemsInfo SocketException", con1, sex.ToString());
                    BInstance.CheckForReconnection("SendAndReceiveTransferItemsInfo", con1);
                }
                catch (ObjectDisposedException oe)
                {
                    if (m_stopwatch.IsRunning)
                        m_stopwatch.Stop();

                    bnewconnection = true;
                    BInstance.InitiateReconnection("SendAndReceiveTransferItemsInfo ObjectDisposedException", con1, oe.ToString());
                    BInstance.CheckForReconnection("SendAndReceiveTransferItemsInfo", con1);
                }
                catch (IOException oi)
                {
                    // An IOException ends the method without retry or reconnection, and the caller
                    // goes on to check the flags.
                    RPCFTLog.WriteLogFile("SendAndReceiveTransferItemsInfo IOException : " + oi.ToString());
                    bnewconnection = false;
                }
                catch (Exception ex)
                {
                    if (m_stopwatch.IsRunning)
                        m_stopwatch.Stop();

                    bnewconnection = true;
                    BInstance.InitiateReconnection("SendAndReceiveTransferItemsInfo Exception", con1, ex.ToString());
                    BInstance.CheckForReconnection("SendAndReceiveTransferItemsInfo", con1);
                }

            } while (bnewconnection);
        }

        /// <summary>
        /// Maps a local path to its host form for the length filter. It cuts FromPath off the
        /// front, trims leading backslashes and appends the rest to ToPath without inserting a
        /// separator. Example with ToPath ending in a backslash: C:\Data\a.txt under C:\Data onto
        /// D:\Up\ gives D:\Up\a.txt. filepath must be at least as long as FromPath, or Substring
        /// throws.
        /// </summary>
        private string LocalToRemotePath(string filepath, string FromPath, string ToPath)
        {
            string stritem = filepath.Substring(FromPath.Length);

            if (stritem.StartsWith("\\"))
                stritem = stritem.TrimStart('\\');

            return ToPath + stritem;
        }

        /// <summary>
        /// Writes the batch in the legacy list protocol. First come the source root and the
        /// destination root, each as a 4-byte length plus UTF-8 bytes, then an optional permission
        /// reply, then one record per item, then a 4-byte terminator. Lengths use BitConverter's
        /// byte order. Returns 1 on success, 0 when a stop cut the batch, and -1 on a permission
        /// refusal, in which case no items and no terminator are sent.
        /// </summary>
        public int send_upload_list_info_to_host(int itansferindex, int con1, bool bUDPtransfer)
        {
            int nRet = 1;
            int nbytestosend = 0;

            #region Begin Enum

            byte[] remotesource = Encoding.UTF8.GetBytes(m_strSource_parent_path);
            int remotesource_len = remotesource.Length;
            byte[] buff_remotesourcelen = BitConverter.GetBytes(remotesource_len); //to byte[]
            SocketCommunication.GetInstance.Send(buff_remotesourcelen, 4, con1, bUDPtransfer);
            SocketCommunication.GetInstance.Send(remotesource, remotesource_len, con1, bUDPtransfer);
            RPCFTLog.WriteLogFile(con1.ToString() + " -> V2H Enumeration Sent m_strSource_parent_path : " + m_strSource_parent_path);

            byte[] remotedestination = Encoding.UTF8.GetBytes(m_strDest_parent_path);
            int remotedestination_len = remotedestination.Length;
            byte[] buff_remotedestinationlen = BitConverter.GetBytes(remotedestination_len); //to byte[]
            SocketCommunication.GetInstance.Send(buff_remotedestinationlen, 4, con1, bUDPtransfer);
            SocketCommunication.GetInstance.Send(remotedestination, remotedestination_len, con1, bUDPtransfer);
            RPCFTLog.WriteLogFile(con1.ToString() + " -> V2H Enumeration Sent m_strDest_parent_path : " + m_strDest_parent_path);

            // Newer hosts answer with a 4-byte permission result. The version check strips the
            // dots and parses the digits, so 7.4.0 gives 740 and qualifies, while 7.3.1 gives 731
            // and does not. Host OS types 6 and 4 qualify whatever the number. Convert.ToInt32
            // throws on a version containing other characters.
            if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || App.hostOsType == "6" || App.hostOsType == "4")
            {
                int accessPermission = 0;
                byte[] m_lenbuff = new byte[4];
                SocketCommunication.GetInstance.Receive(ref m_lenbuff, 4, 0, con1, bUDPtransfer);
                accessPermission = BitConverter.ToInt32(m_lenbuff, 0);

                // Zero means the destination is writable. Any other value sets the per-transfer
                // permission flag that Upload and ValidateV2HTransfer read.
                if (accessPermission == 0)
                {
                    RPCFTLog.WriteLogFile(con1.ToString() + " -> Received No permission issue for V2H transfer " + accessPermission.ToString());
                }
                else
                {
                    App.V2HDestPerIssueDic[itansferindex] = true;
                    RPCFTLog.WriteLogFile(con1.ToString() + " -> Received permission issue for V2H transfer " + accessPermission.ToString());
                    return -1;
                }
            }

            #endregion Begin Enum

            try
            {
                foreach (string TempItem in m_ftList)
                {
                    // Same mapping as GetConvertedHostFilePath: the relative part is appended to
                    // the destination root, with one backslash inserted when the root lacks it.
                    string stritem = TempItem.Substring(m_strSource_parent_path.Length);
                    string strSubItemPath = string.Empty;

                    if (stritem.StartsWith("\\"))
                        stritem = stritem.TrimStart('\\');

                    if (m_strDest_parent_path.EndsWith("\\"))
                        strSubItemPath = m_strDest_parent_path + stritem;
                    else
                        strSubItemPath = m_strDest_parent_path + "\\" + stritem;

                    // An entry whose host path ends with a backslash is sent only to a MAC host;
                    // for other hosts it is left out of the list.
                    if ((!strSubItemPath.EndsWith("\\")) || App.ISHostMAC)
                    {
                        if (App.GetstopFT(itansferindex))
                            break;

                        // With the disk-space check on, each record also carries an 8-byte size
                        // and a length-prefixed last-write string.
                        if (App.CheckForInsufficientSpace)
                        {
                            string msg = string.Empty;
                            PathStatus pathStatus = LongFilePathHandler.LongPathFileStatus(TempItem, out msg);
                            if (pathStatus == PathStatus.FileExists)
                            {
                                ExtendedFileInfo nFileInfo;
                                // If the file's details cannot be read, nothing is sent for it, so
                                // that path does not appear in the list at all.
                                if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(TempItem, out nFileInfo, out msg))
                                {
                                    byte[] destItem = Encoding.UTF8.GetBytes(strSubItemPath);
                                    nbytestosend = destItem.Length;
                                    byte[] buff_upload_data = BitConverter.GetBytes(nbytestosend); //to byte[]
                                    SocketCommunication.GetInstance.Send(buff_upload_data, 4, con1, bUDPtransfer);
                                    SocketCommunication.GetInstance.Send(destItem, nbytestosend, con1, bUDPtransfer);

                                    long fileLen = nFileInfo.Size;
                                    string lmdFile = nFileInfo.LastWriteTime;
                                    byte[] len = BitConverter.GetBytes(fileLen);
                                    var lmdFileBytes = Encoding.UTF8.GetBytes(lmdFile);
                                    int lmdFileLen = lmdFileBytes.Length;
                                    byte[] lmdFileLenBytes = BitConverter.GetBytes(lmdFileLen);

                                    SocketCommunication.GetInstance.Send(len, 8, con1, bUDPtransfer);
                                    SocketCommunication.GetInstance.Send(lmdFileLenBytes, 4, con1, bUDPtransfer);
                                    SocketCommunication.GetInstance.Send(lmdFileBytes, lmdFileLen, con1, bUDPtransfer);
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("E @ send_upload_list_info_to_host Failed to get file info for " + TempItem + ", error: " + msg);
                                }
                            }
                            else
                            {
                                // Paths that are not existing files, such as folders, go with size
                                // 0 and the string 0.
                                byte[] destItem = Encoding.UTF8.GetBytes(strSubItemPath);
                                nbytestosend = destItem.Length;
                                byte[] buff_upload_data = BitConverter.GetBytes(nbytestosend); //to byte[]
                                SocketCommunication.GetInstance.Send(buff_upload_data, 4, con1, bUDPtransfer);
                                SocketCommunication.GetInstance.Send(destItem, nbytestosend, con1, bUDPtransfer);

                                long fileLen = 0;
                                string lmdFile = "0";
                                byte[] len = BitConverter.GetBytes(fileLen);
                                var lmdFileBytes = Encoding.UTF8.GetBytes(lmdFile);
                                int lmdFileLen = lmdFileBytes.Length;
                                byte[] lmdFileLenBytes = BitConverter.GetBytes(lmdFileLen);

                                SocketCommunication.GetInstance.Send(len, 8, con1, bUDPtransfer);
                                SocketCommunication.GetInstance.Send(lmdFileLenBytes, 4, con1, bUDPtransfer);
                                SocketCommunication.GetInstance.Send(lmdFileBytes, lmdFileLen, con1, bUDPtransfer);
                            }
                        }
                        else
                        {
                            // Send size of file/folder name
                            byte[] destItem = Encoding.UTF8.GetBytes(strSubItemPath);
                            // Without the space check, each record is just the 4-byte length and
                            // the UTF-8 path.
                            nbytestosend = destItem.Length;
                            byte[] buff_upload_data = BitConverter.GetBytes(nbytestosend); //to byte[]
                            SocketCommunication.GetInstance.Send(buff_upload_data, 4, con1, bUDPtransfer);
                            SocketCommunication.GetInstance.Send(destItem, nbytestosend, con1, bUDPtransfer);
                        }
                    }
                }
            }
            catch (IOException IOe)
            {
                // Only logged, so the loop ends early but the terminator below is still written.
                RPCFTLog.WriteLogFile("send_upload_list_info_to_host IOException : " + IOe.ToString());
            }

            #region End Enum

            // Send a "0" to mark end of this set
            if (!App.GetstopFT(itansferindex))
            {
                nbytestosend = 0;
            }
            else
            {
                // A stop turns the terminator into -5 and makes the caller skip reading acks,
                // since it treats only 1 as success.
                nbytestosend = -5;
                nRet = 0;
            }

            // Ok, we have gone thru the complete list, mark end of this set...
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nbytestosend), 4, con1, bUDPtransfer);

            #endregion

            return nRet;
        }

        /// <summary>
        /// Reads the host's reply to the list: a series of 4-byte message types until 19 arrives.
        /// Type 18 carries records of existing files, each a 4-byte path length, the UTF-8 path, an
        /// 8-byte size and a length-prefixed last-write string, ended by a length of 0 or below. A
        /// length of -5 instead sets the stop flag and returns 0 at once, without the disk-space
        /// read. Type 48 and unknown values are ignored, and after 19 ReceiveSpaceDetails reads the
        /// disk-space answer. The return value is not examined by SendAndReceiveTransferItemsInfo.
        /// </summary>
        public int get_upload_list_ack(int itansferindex, int con1, bool bUDPtransfer)
        {
            RPCFTLog.WriteLogFile("get_upload_list_ack - start : " + con1.ToString());
            int nRet = 1;
            int host_reply;

            do
            {
                host_reply = -1;

                byte[] buff_hostReply = new byte[4];
                SocketCommunication.GetInstance.Receive(ref buff_hostReply, 4, 0, con1, bUDPtransfer);
                host_reply = BitConverter.ToInt32(buff_hostReply, 0);
                RPCFTLog.WriteLogFile(con1.ToString() + " -> Ack type : [" + host_reply.ToString() + "]");

                switch (host_reply)
                {
                    case 18:
                        // This is the list of files that already exist at the destination.

                        excludedFileList.Clear();
                        // Both maps are rebuilt from this report alone, so each 18 message
                        // replaces what an earlier one set.
                        skipFileListV2H.Clear();
                        int _DestPathStrLen = 0;
                        byte[] len_DestPath = new byte[4];

                        do
                        {
                            // First byte is a length
                            // Get the size of path name of file to exclude
                            SocketCommunication.GetInstance.Receive(ref len_DestPath, 4, 0, con1, bUDPtransfer);
                            _DestPathStrLen = BitConverter.ToInt32(len_DestPath, 0);

                            if (_DestPathStrLen == -5)
                            {
                                App.stopFTDic[itansferindex] = true;
                                nRet = 0;
                                return nRet;
                            }

                            // Receive the filename from socket
                            if (_DestPathStrLen > 0)
                            {
                                byte[] Arr_DestPath = new byte[_DestPathStrLen];
                                SocketCommunication.GetInstance.Receive(ref Arr_DestPath, _DestPathStrLen, 0, con1, bUDPtransfer);
                                String str_DestPath = Encoding.UTF8.GetString(Arr_DestPath, 0, _DestPathStrLen);
                                // The host's path is converted with WindowsPath before it is
                                // checked on this machine and used as a key in the two maps.
                                str_DestPath = BInstance.WindowsPath(str_DestPath);

                                byte[] fileLen = new byte[8];
                                SocketCommunication.GetInstance.Receive(ref fileLen, 8, 0, con1, bUDPtransfer);
                                long nFileLen = BitConverter.ToInt64(fileLen, 0);

                                byte[] lmdFileLen = new byte[4];
                                SocketCommunication.GetInstance.Receive(ref lmdFileLen, 4, 0, con1, bUDPtransfer);
                                int nLmdFileLen = BitConverter.ToInt32(lmdFileLen, 0);

                                byte[] srcFileLmd = new byte[nLmdFileLen];
                                SocketCommunication.GetInstance.Receive(ref srcFileLmd, nLmdFileLen, 0, con1, bUDPtransfer);
                                String clientLmd = Encoding.UTF8.GetString(srcFileLmd, 0, nLmdFileLen);

                                string errorMsg = string.Empty;
                                // Compared against whatever is found at that path on this machine.
                                PathStatus pathStatus = LongFilePathHandler.LongPathFileStatus(str_DestPath, out errorMsg);
                                if (pathStatus == PathStatus.FileExists)
                                {
                                    try
                                    {
                                        ExtendedFileInfo fileInfo;
                                        if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(str_DestPath, out fileInfo, out errorMsg))
                                        {
                                            long serverLen = fileInfo.Size;
                                            string serverLmd = fileInfo.LastWriteTime;

                                            // Both the size and the last-write string must match
                                            // exactly, so a stamp formatted differently counts as
                                            // a change. Example: the same 2048 bytes with
                                            // different stamps puts the path in excludedFileList.
                                            if ((serverLen == nFileLen) && (serverLmd == clientLmd))
                                            {
                                                if (!skipFileListV2H.ContainsKey(str_DestPath))
                                                {
                                                    skipFileListV2H.Add(str_DestPath, true);
                                                }
                                            }
                                            else
                                            {
                                                if (!excludedFileList.ContainsKey(str_DestPath))
                                                {
                                                    excludedFileList.Add(str_DestPath, true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            RPCFTLog.WriteLogFile("E @ FileInfo: Failed to get file info for path: " + str_DestPath + ", error: " + errorMsg);
                                            // A file that cannot be read for comparison is treated
                                            // as changed, so the user is asked rather than the
                                            // file being skipped.
                                            if (!excludedFileList.ContainsKey(str_DestPath))
                                            {
                                                excludedFileList.Add(str_DestPath, true);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (!excludedFileList.ContainsKey(str_DestPath))
                                        {
                                            excludedFileList.Add(str_DestPath, true);
                                        }
                                        RPCFTLog.WriteLogFile("exception comparing files: " + e.ToString());
                                    }
                                }
                                else
                                {
                                    // Folders are not logged. Other statuses, such as a missing
                                    // path, are logged and left out of both maps.
                                    if (pathStatus != PathStatus.DirectoryExists)
                                    {
                                        RPCFTLog.WriteLogFile("E @ CheckPath: Path is not a file or does not exist: " + str_DestPath + ", status: " + pathStatus + ", error: " + errorMsg);
                                    }
                                }
                            }
                        } while (_DestPathStrLen > 0);

                        break;
                    /////////////////////////////////////////////////////////////////////////
                    case 19:
                        // Ok, the list of existing files has completed
                        // We are done

                        RPCFTLog.WriteLogFile("Received RPC_FT_CMD_UPLOAD_ACK_END!!");

                        break;

                    case 48:

                        break;
                    /////////////////////////////////////////////////////////////////////////
                    default:

                        break;
                }//end-switch-case
            } while (host_reply != 19);

            ReceiveSpaceDetails(con1, itansferindex, bUDPtransfer, false);

            return nRet;
        }
        public void Upload(int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            SendAndReceiveTransferItemsInfo(itansferindex, channelnumber, con1, bUDPtransfer);

            if (!App.GetabortFT(itansferindex) && !App.GetH2VStop(itansferindex) && !App.GetstopFT(itansferindex) && !App.GetabortInsufficientSpace(itansferindex) && !App.GetV2HDestPerIssue(itansferindex))
            {
                BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Transferringfile_s, channelnumber);
                BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote transfer started");

                if (!m_stopwatch.IsRunning)
                {
                    m_stopwatch.Start();
                }

                upload_data(itansferindex, channelnumber, con1, con2, bUDPtransfer);

                if (m_stopwatch.IsRunning)
                {
                    m_stopwatch.Stop();
                }
            }
            else
            {
                if (App.GetV2HDestPerIssue(itansferindex))
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission, true);
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " Insufficient access permissions for the destination folder " + m_strDest_parent_path + " at the remote computer");
                }
                else
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Message_Filetransferstopped, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Message_Filetransferstopped, true);
                }
            }
        }

        public void upload_data(int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            // Reversing the batch and then walking from the last index back to 0 visits it in its
            // original order, while the indexes refer to the reversed list. [A,B,C] becomes
            // [C,B,A] and is walked A, B, C, with A recorded at index 2.
            m_ftList.Reverse();  // need to reverse for same structure in remote client

            long nBigFileSize = 0;
            temp_FTDict = new Dictionary<string, long>();

            try
            {
                for (var index = m_ftList.Count - 1; index >= 0; index--)
                {
                    // The first occurrence of a repeated path wins.
                    if (!V2HFileDict.ContainsKey(m_ftList[index]))
                    {
                        V2HFileDict.Add(m_ftList[index], index);
                    }

                    string errorMsg = string.Empty;
                    PathStatus pathStatus = LongFilePathHandler.LongPathFileStatus(m_ftList[index], out errorMsg);

                    if (pathStatus == PathStatus.DirectoryExists)
                    {
                        // Folders are always created for non-MAC hosts. A MAC host gets them only
                        // if VersionCheckForAckFix returns 0 or more, or its OS type is 6 or 4.
                        if ((!App.ISHostMAC) || (App.ISHostMAC && (BInstance.VersionCheckForAckFix() >= 0 || App.hostOsType == "6" || App.hostOsType == "4")))
                        {
                            bool bnewconnection = false;

                            do
                            {
                                // Waits for any reconnection in progress before each attempt, so a
                                // retry after an exception runs on the restored connection.
                                BInstance.CheckForReconnection("upload_data", con1);

                                try
                                {
                                    if (!m_stopwatch.IsRunning)
                                    {
                                        m_stopwatch.Start();
                                    }
                                    string stritem = m_ftList[index].Substring(m_strSource_parent_path.Length);
                                    string strSubItemPath = string.Empty;

                                    if (stritem.StartsWith("\\"))
                                        stritem = stritem.TrimStart('\\');

                                    if (m_strDest_parent_path.EndsWith("\\"))
                                        strSubItemPath = m_strDest_parent_path + stritem;
                                    else
                                        strSubItemPath = m_strDest_parent_path + "\\" + stritem;

                                    RPCFTLog.WriteLogFile("upload_data. Dest FilePath : " + strSubItemPath);

                                    // A refusal ends the whole run as a permission problem. The
                                    // abort flag is set, a message box is shown, and the method
                                    // returns before any file of this batch is sent.
                                    if (!RemoteNewFolderForAsync(strSubItemPath, con1, bUDPtransfer))
                                    {
                                        BInstance.ViewerToHostDic[itansferindex] = false;
                                        App.abortFTDic[itansferindex] = true;
                                        CommonUtilityFunctions.ShowMsgBox(null, Properties.strings.Message_FileTransferFailed, MessageBoxButton.OK, "");
                                        RPCFTLog.WriteLogFile("Backup Failed due to permission problem. Try for different destination.");
                                        return;
                                    }
                                    // Counted only after the host confirms creation.
                                    nFolders++;
                                    bnewconnection = false;
                                }
                                catch (Exception ex)
                                {
                                    if (m_stopwatch.IsRunning)
                                        m_stopwatch.Stop();

                                    // Any exception retries this folder after reconnection, with
                                    // no limit on the number of attempts.
                                    bnewconnection = true;
                                    BInstance.InitiateReconnection("upload_data", con1, ex.ToString());
                                }

                            } while (bnewconnection);
                        }
                    }

                    else // if file
                    {
                        bool bOverride = true;

                        // The overwrite question is raised only for paths that exist as files on
                        // this machine and appear in excludedFileList.
                        if (LongFilePathHandler.LongPathFileStatus(m_ftList[index], out errorMsg) == PathStatus.FileExists)
                        {
                            #region Get Overwrite option details

                            bool d = false;
                            excludedFileList.TryGetValue(m_ftList[index], out d);
                            if (d)
                            {
                                if (!isRemAllChkdForOvrride_VTH)
                                {
                                    // The dialog must run on the UI thread. Invoke blocks this
                                    // thread until the user answers, so the transfer pauses
                                    // meanwhile.
                                    BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        bool blnRemAll = isRemAllChkdForOvrride_VTH;
                                        // No skips the file and, if remember-all was ticked, makes
                                        // later conflicts skip without asking. The Yes branch
                                        // records only the checkbox state.
                                        if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, m_ftList[index] + " " + Properties.strings.Message_existsinRemoteComputerDoyouwanttooverwritetheexistingfile, ref blnRemAll, MessageBoxButton.YesNo, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name)))
                                        {
                                            isRemAllChkdForOvrride_VTH = blnRemAll;
                                            remDlgResultForOvrride_VTH = false;
                                            bOverrideCancelled = true;
                                            BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + m_ftList[index], channelnumber);
                                            bOverride = false;
                                        }
                                        else
                                        {
                                            isRemAllChkdForOvrride_VTH = blnRemAll;
                                            bOverrideCancelled = false;
                                        }
                                    }));
                                }
                                else
                                {
                                    // Remember-all is set, so the stored answer decides without a
                                    // dialog.
                                    bOverride = remDlgResultForOvrride_VTH;
                                }

                            }

                            bool f = false;
                            skipFileListV2H.TryGetValue(m_ftList[index], out f);
                            // An identical copy on the host overrides any overwrite answer, so the
                            // file is never re-sent.
                            if (f)
                            {
                                bOverride = false;
                            }
                            #endregion Get Overwrite option details
                        }
                        if (bOverride)
                        {
                            ExtendedFileInfo iTemp;
                            // Files whose details cannot be read are logged and left out of
                            // temp_FTDict, so they are neither sent nor counted in nBigFileSize.
                            if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(m_ftList[index], out iTemp, out errorMsg))
                            {
                                nBigFileSize += iTemp.Size;

                                // Add throws on a repeated key. The general catch below then ends
                                // the loop, and sending goes ahead with what was collected so far.
                                temp_FTDict.Add(m_ftList[index], iTemp.Size);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("E @ upload_data Failed to get file info for " + m_ftList[index] + ", error: " + errorMsg);
                            }
                        }
                    }
                }//for
            }
            catch (IOException IOe)
            {
                // An IOException returns without sending anything from this batch.
                RPCFTLog.WriteLogFile("upload_data IOException : " + IOe.ToString());
                return;
            }
            catch (Exception e)
            {
                // Other exceptions only log, so the files already collected are still sent.
                RPCFTLog.WriteLogFile("Exception upload_data : " + e.Message);
            }

            RPCFTLog.WriteLogFile("Total size to be transferred : " + BInstance.GetTotalBackupSetSize(itansferindex));
            RPCFTLog.WriteLogFile("Actual size to be transferred for current chunk : " + nBigFileSize);

            // Sends every file kept from this batch, over one or two connections.
            StartViewerToHostTransfer(itansferindex, channelnumber, con1, con2, bUDPtransfer);
        }

        /// <summary>
        /// Reads one disk-space byte from the host when the JSON flow asks for it or the space
        /// check is enabled, and only when no permission issue was reported. A 0 shows a low-space
        /// message on the UI thread and sets the insufficient-space flag that Upload,
        /// ViewerToHostUploadData and ValidateV2HTransfer stop on. Any other value lets the
        /// transfer go on.
        /// </summary>
        public void ReceiveSpaceDetails(int con, int itansferindex, bool bUDPtransfer, bool bNewJsonFlow)
        {
            if (bNewJsonFlow || App.CheckForInsufficientSpace)
            {
                if (!App.GetV2HDestPerIssue(itansferindex))
                {
                    byte[] spaceAckByte = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref spaceAckByte, 1, 0, con, bUDPtransfer);
                    if (spaceAckByte[0] == 0)
                    {
                        BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            CommonUtilityFunctions.ShowMsgBox(BInstance, Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain, MessageBoxButton.OK, String.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                        }));
                        App.abortInsufficientSpaceDic[itansferindex] = true;
                    }
                }
            }
        }

        #endregion V2HLegacyUpload
        #region R2H
        /// <summary>
        /// Recovers after a failure on this connection. It resets the ack window to 3 with no
        /// outstanding chunks, takes the files recorded as in flight on con, and lets
        /// StartResumeFileTransfer ask the host which one to resume. The recorded queue is then
        /// cleared and refilled with the resumed file, if any. Unless only the single failed file
        /// is retried, the other in-flight files are sent again: in big-chunk mode those the host
        /// lacks or holds in a different form, otherwise only a file that changed locally.
        /// </summary>
        private void InitiateV2HResumeTransfer(int con, int itansferindex, ref int _bufferSize, bool bBigChuckTransfer, bool bSingleAckTransfer, bool b25AckTransfer, ref int AckCounter, ref int AdvancePacketCount, ref Queue<double> SentDataTimeQueue, bool retryFile, bool retrySingleFile)
        {
            RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateV2HResumeTransfer Start");

            LatestFileDetails Rfiledetails = null;
            string sChangedFile = string.Empty;

            // Send times from before the failure would no longer match any ack, so the queue is
            // emptied along with the counter.
            AckCounter = 0;
            AdvancePacketCount = 3;
            SentDataTimeQueue.Clear();

            _bufferSize = BInstance.GetBufferSize();

            List<LatestFileDetails> V2HResumeTransferList = CommonEnum.GetInstance.GetLatestTransferFilesFromQueue(con);

            StartResumeFileTransfer(con, itansferindex, ref V2HResumeTransferList, ref Rfiledetails, ref sChangedFile, _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue);

            CommonEnum.GetInstance.ClearLatestTransferFilesQueue(con);

            // Keeps the resumed file recorded so that a further failure can resume it again.
            if (Rfiledetails != null)
            {
                CommonEnum.GetInstance.UpdateLatestTransferFilesQueue(Rfiledetails, con);
            }

            if (retrySingleFile == false)
            {
                if (bBigChuckTransfer)
                {
                    List<LatestFileDetails> V2HResumeFileTransferList = GetListOfFilesForResumeTransfer(con, itansferindex, bBigChuckTransfer, V2HResumeTransferList);

                    RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateV2HResumeTransfer Got Resume Files List");

                    if (V2HResumeFileTransferList != null)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateV2HResumeTransfer Resume Files List Count : " + V2HResumeFileTransferList.Count.ToString());

                        foreach (LatestFileDetails items in V2HResumeFileTransferList)
                        {
                            // A stop ends the resume loop at once, leaving the rest of the list
                            // unsent.
                            if(App.GetstopFT(itansferindex))
                            {
                                return;
                            }

                            upload_file(items.filepath, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue, false, false);
                        }
                    }
                }
                else
                {
                    // Outside big-chunk mode, only a file changed at the viewer is re-sent whole;
                    // the other in-flight entries are not sent.
                    if (!string.IsNullOrEmpty(sChangedFile))
                    {
                        upload_file(sChangedFile, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue, false, false);
                    }
                }
            }
        }

        #region GetListOfFilesForResumeTransfer

        /// <summary>
        /// Asks the host which in-flight files still need sending. In big-chunk mode, a
        /// V2HEnumeration on con sends command 16, then a JSON object with the files' host paths
        /// and status completed, and the host's JSON reply lists what it holds. An entry is kept
        /// when the host lacks it or its last-write string or size differ. The exchange ends with
        /// an 8-byte zero size and a one-byte ack. Outside big-chunk mode the input list is
        /// returned unchanged, and any exception repeats the exchange after reconnection.
        /// </summary>
        private List<LatestFileDetails> GetListOfFilesForResumeTransfer(int con, int itansferindex, bool bBigChuckTransfer, List<LatestFileDetails> ResumePathsList)
        {
            List<LatestFileDetails> V2HResumeFileList = new List<LatestFileDetails>();
            bool bnewconnection = false;

            do
            {
                try
                {
                    BInstance.CheckForReconnection("GetListOfFilesForResumeTransfer", con);

                    // A null or empty list skips the exchange and yields an empty result.
                    if (ResumePathsList != null && ResumePathsList.Count > 0)
                    {
                        if (bBigChuckTransfer)
                        {
                            V2HEnumeration V2HEnumModule = new V2HEnumeration(m_strSource_parent_path, m_strDest_parent_path, itansferindex, con, true, BInstance, this);

                            bool v2hsenttype16 = V2HEnumModule.SendProtocol16();

                            if (v2hsenttype16)
                            {
                                V2HEnumItemsInfoWithStatus rv2ei = new V2HEnumItemsInfoWithStatus();

                                List<V2HEnumItemsInfo> r2hdata = ResumePathsList.Select(x => new V2HEnumItemsInfo
                                {
                                    filepath = GetConvertedHostFilePath(x.filepath),
                                    type = 0,
                                }).ToList();

                                rv2ei.v2h_items_details_for_existence_check = r2hdata;

                                rv2ei.status = "completed";
                                string jsonToSend = JsonConvert.SerializeObject(rv2ei);
                                RPCFTLog.WriteLogFile(con.ToString() + " -> Resume Sent Json : " + jsonToSend);

                                bool IsJsonSend = CommonEnum.GetInstance.SendJsonDataChunkWise(jsonToSend, itansferindex, con, true, true);

                                if (IsJsonSend)
                                {
                                    String jsonToReceive = string.Empty;
                                    bool isJsonReceived = CommonEnum.GetInstance.ReadJsonDataChuckWise(ref jsonToReceive, itansferindex, con, true);

                                    if(isJsonReceived)
                                    {
                                        RPCFTLog.WriteLogFile(con.ToString() + " -> Resume Received Json : " + jsonToReceive);

                                        List<TransferFileDetails> hostResumeList = null;
                                        try
                                        {
                                            // A reply that does not parse leaves the list null,
                                            // and every entry is then treated as missing and sent
                                            // again.
                                            hostResumeList = JsonConvert.DeserializeObject<List<TransferFileDetails>>(jsonToReceive);
                                        }
                                        catch (Exception) { }
                                        if(hostResumeList != null)
                                        {
                                            // Host paths are converted with WindowsPath so they
                                            // can be compared with the results of
                                            // GetConvertedHostFilePath.
                                            hostResumeList = hostResumeList.Select(x => new TransferFileDetails
                                            {
                                                filepath = CommonEnum.GetInstance.WindowsPath(x.filepath),
                                                size = x.size,
                                                type = x.type,
                                                lmd = x.lmd,
                                            }).ToList();
                                        }

                                        foreach (LatestFileDetails ritems in ResumePathsList)
                                        {
                                            TransferFileDetails hostDetails = null;
                                            if (hostResumeList != null)
                                            {
                                                hostDetails = hostResumeList.FirstOrDefault(y => y.filepath == GetConvertedHostFilePath(ritems.filepath));
                                            }


                                            if (hostDetails == null || ritems.lmd != hostDetails.lmd || ritems.size != hostDetails.size) // Not found in host or Found but modified
                                            {
                                                V2HResumeFileList.Add(ritems);
                                                RPCFTLog.WriteLogFile(con.ToString() + " -> Add detailsitem to Resume List : " + ritems.filepath);
                                            }
                                        }
                                    }

                                    //send file size
                                    byte[] fileSize = BitConverter.GetBytes((long)0);
                                    // The zero size and the ack read below close the exchange that
                                    // command 16 opened. They are sent even when no JSON reply was
                                    // received.
                                    SocketCommunication.GetInstance.Send(fileSize, 8, con, true);

                                    //receive file size ack
                                    byte[] sizeAck = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref sizeAck, 1, 0, con, true);
                                    RPCFTLog.WriteLogFile(con.ToString() + " -> Resume Received sizeAck : " + sizeAck[0].ToString());
                                }

                            }

                        }
                        else
                        {
                            V2HResumeFileList = ResumePathsList;
                        }
                    }
                    bnewconnection = false;
                }
                catch (Exception ex)
                {
                    bnewconnection = true;
                    BInstance.InitiateReconnection("GetListOfFilesForResumeTransfer", con, ex.ToString());
                }

            } while (bnewconnection);

            return V2HResumeFileList;
        }
        /// <summary>
        /// Sends command 35 and reads which file and offset the host wants to resume. The named
        /// path is matched by position against the in-flight list after each entry is mapped with
        /// GetConvertedHostFilePath. If the local file still has the recorded last-write string and
        /// size, it is removed from the list and sent from the host's offset; a changed file is
        /// returned in sChangedFile for a full re-send. Every outcome except a matched resume sends
        /// a 4-byte zero to end the host's resume flow, and nothing is sent when the host names no
        /// file.
        /// </summary>
        private void StartResumeFileTransfer(int con, int itansferindex, ref List<LatestFileDetails> V2HResumeTransferList, ref LatestFileDetails Rfiledetails, ref string sChangedFile, int _bufferSize, bool bBigChuckTransfer, bool bSingleAckTransfer, bool b25AckTransfer, ref int AckCounter, ref int AdvancePacketCount, ref Queue<double> SentDataTimeQueue)
        {
            try
            {
                List<string> _hfileList = V2HResumeTransferList.Select(x => GetConvertedHostFilePath(x.filepath)).ToList();

                //send resume command
                byte[] fileResumeCommand = new byte[1];
                fileResumeCommand[0] = 35;
                RPCFTLog.WriteLogFile("sending 35 command from resume with : " + con);

                SocketCommunication.GetInstance.Send(fileResumeCommand, 1, con, true);

                string newPath = string.Empty;
                long fileLen = 0;

                if (GetResumeFileDetailsFromHost(ref newPath, ref fileLen, con))
                {
                    bool hostResume = true;

                    RPCFTLog.WriteLogFile(con.ToString() + " -> v2h resume path from host : " + newPath);

                    // Positions in _hfileList match V2HResumeTransferList, so the index picks the
                    // recorded details of the same file.
                    int listIndexOf = _hfileList.IndexOf(newPath);
                    if (listIndexOf >= 0)
                    {
                        LatestFileDetails RfiledetailsPrev = V2HResumeTransferList[listIndexOf];

                        if (RfiledetailsPrev != null)
                        {
                            string strSourceFilePath = RfiledetailsPrev.filepath;

                            RPCFTLog.WriteLogFile(con.ToString() + " -> v2h viewer resume path : " + strSourceFilePath);

                            if (!string.IsNullOrEmpty(strSourceFilePath))
                            {
                                string errorMsg = string.Empty;
                                PathStatus pathStatusRes = LongFilePathHandler.LongPathFileStatus(strSourceFilePath, out errorMsg);

                                if (pathStatusRes == PathStatus.FileExists)
                                {
                                    Rfiledetails = GetFileDetailsInfo(strSourceFilePath);

                                    // Resuming is only done when the file is the one partly sent
                                    // before, with the same last-write string and size as
                                    // recorded.
                                    if (RfiledetailsPrev.lmd == Rfiledetails.lmd && RfiledetailsPrev.size == Rfiledetails.size)
                                    {
                                        hostResume = false;

                                        // Removed so that the later re-send in
                                        // InitiateV2HResumeTransfer does not send it again.
                                        V2HResumeTransferList.RemoveAt(listIndexOf);

                                        // Example: the host reports 1048576 bytes already written,
                                        // so the file is opened, seeked to that offset, and only
                                        // the rest is sent, with no new details header.
                                        var status = StartFileTransfer(strSourceFilePath, Rfiledetails, true, fileLen, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue);

                                        // False comes only from a UDP switch in the middle of the
                                        // file. The connection is switched, and the same file is
                                        // resumed again through upload_file.
                                        if (!status)
                                        {
                                            V2HUDPSwitchUpdate(con);
                                            upload_file(strSourceFilePath, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue, true, true);
                                        }

                                    }
                                    else
                                    {
                                        sChangedFile = strSourceFilePath;
                                        RPCFTLog.WriteLogFile(con.ToString() + " -> " + strSourceFilePath + " was changed at the Viewer.");
                                    }
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateV2HNormalTransfer File doesn't exists : " + strSourceFilePath);
                                    BInstance.UpdateMultipleTransferLogsUI("File doesn't exists : " + strSourceFilePath);
                                }
                            }
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> v2h resume path from host not found in backup list : " + newPath);
                    }

                    if (hostResume)
                    {
                        //send 0 to host
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Sending Zero to Exit Resume Transfer Flow");
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, con, true);
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> v2h resume path from host is empty");
                }
            }
            catch (IOException IOe)
            {
                BInstance.InitiateReconnection("StartResumeFileTransfer", con, IOe.ToString());

                if (m_stopwatch.IsRunning)
                    m_stopwatch.Stop();

                // On an IOException the remaining entries are recorded again for this connection,
                // walking the list from the end. upload_file is then called with an empty path and
                // both retry flags, so the resume handshake starts over after reconnection.
                for (int index = V2HResumeTransferList.Count - 1; index >= 0; index--)
                {
                    CommonEnum.GetInstance.UpdateLatestTransferFilesQueue(V2HResumeTransferList[index], con);
                }

                upload_file("", con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue, true, true);
            }
        }

        /// <summary>
        /// Reads the host's resume answer: a 4-byte path length, the UTF-8 path converted with
        /// WindowsPath, and an 8-byte offset. A length below 1 means there is nothing to resume and
        /// returns false before any more bytes are read.
        /// </summary>
        private bool GetResumeFileDetailsFromHost(ref string newPath, ref long fileLen, int con)
        {
            byte[] RecBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref RecBytes, 4, 0, con, true);
            int pathLen = BitConverter.ToInt32(RecBytes, 0);

            if (pathLen < 1)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> Resume Length < 1 received from host");
                return false;
            }

            //Resume file path
            byte[] RecfilePathBytes = new byte[pathLen];
            SocketCommunication.GetInstance.Receive(ref RecfilePathBytes, pathLen, 0, con, true);
            newPath = Encoding.UTF8.GetString(RecfilePathBytes);
            newPath = BInstance.WindowsPath(newPath);

            //Resume file lengh
            byte[] RecFilelenBytes = new byte[8];
            SocketCommunication.GetInstance.Receive(ref RecFilelenBytes, 8, 0, con, true);
            fileLen = BitConverter.ToInt64(RecFilelenBytes, 0);

            return true;
        }

        #endregion GetListOfFilesForResumeTransfer

        #endregion R2H

        #region V2HNormalTransfer

        /// <summary>
        /// Checks the per-transfer flags in a fixed order and reports the first one set. A
        /// permission issue returns false silently because Upload has already shown its message;
        /// disk space, stop, network abort and a stop during acknowledgement each show their own
        /// text. The legacy loop stops paging on false, while the JSON flow ignores the result.
        /// </summary>
        private bool ValidateV2HTransfer(int itansferindex, int channelnumber)
        {
            if (App.GetV2HDestPerIssue(itansferindex))
            {
                return false;
            }
            else
            {
                if (App.GetabortInsufficientSpace(itansferindex))
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to Low disk space in destination");

                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination, true);
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " selected items could not be transfered to remote computer due to low disk space");

                    return false;
                }
                else if (App.GetstopFT(itansferindex))
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation");

                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransferaborted, channelnumber);
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote transfer cancelled");

                    return false;
                }
                else if (App.GetabortFT(itansferindex))
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");

                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain, true);
                    BInstance.UpdateMultipleTransferLogsUI("Unable to transfer " + BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " to remote computer");

                    return false;
                }
                else if (App.GetH2VStop(itansferindex))
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");

                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransferaborted, channelnumber);
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote transfer cancelled");

                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Closes the run with command 41. Hosts that pass the version check (the same digit
        /// parsing as the list exchange), or that report OS type 7 or 4, answer with a 4-byte
        /// status read with timeout -1. Zero selects a completion message based on read failures,
        /// long-path skips or a declined overwrite; any other value sets the partial-failure flag
        /// that UpdateUIAfterV2H checks. Any exception reconnects and sends 41 again.
        /// </summary>
        private void SendAndWaitForV2HAck(int itansferindex, int channelnumber, int con1)
        {
            byte[] vbyte = new byte[1];
            vbyte[0] = 41;

            bool bnewconnection = false;
            do
            {
                BInstance.CheckForReconnection("SendAndWaitForV2HAck", con1);
                try
                {
                    SocketCommunication.GetInstance.Send(vbyte, 1, con1, true);

                    if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || BInstance.RPC_FT_H_OSTYPE == 7 || App.hostOsType == "4")
                    {
                        byte[] m_lenbuff = new byte[4];
                        int m_len = 0;

                        RPCFTLog.WriteLogFile(con1.ToString() + " -> Waiting for ack from host (V2H)");
                        SocketCommunication.GetInstance.Receive(ref m_lenbuff, 4, -1, con1, true);
                        m_len = BitConverter.ToInt32(m_lenbuff, 0);
                        RPCFTLog.WriteLogFile(con1.ToString() + " -> Got ack from host (V2H) - " + m_len);

                        if (m_len == 0)
                        {
                            if (App.GetV2HReadFailure(itansferindex))
                            {
                                BInstance.UpdateProgress(ObbeZa.Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission, channelnumber);
                                BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission, true);
                                RPCFTLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                                BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote one or more files didn't transfer successfully");
                            }
                            else
                            {
                                if (App.GetV2HSkippedFiles(itansferindex))
                                {
                                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, "File transfer skipped as path exceeded 248-characters", true);
                                    RPCFTLog.WriteLogFile("V2H Skipped Files : One or more file(s) didn't transfer successfully");
                                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote one or more files didn't transfer successfully");
                                }
                                else
                                {
                                    bool skip = false;
                                    if (bOverrideCancelled)
                                    {
                                        // When the user declined to overwrite the only selected
                                        // item and it is a file, its progress row is removed on
                                        // the UI thread, and the set is logged as skipped instead
                                        // of completed.
                                        ProgressBarViewModel currentpgv = BInstance.MultipleFTList.Where(x => x.TransferIndex == itansferindex)?.FirstOrDefault();

                                        if (currentpgv != null && currentpgv.NumberOfSelectedItems == 1 && !currentpgv.IsSingleSelectedItemFolder)
                                        {
                                            Application.Current.Dispatcher.Invoke((Delegate)new Action(() =>
                                            {
                                                BInstance.MultipleFTList.Remove(currentpgv);
                                            }));

                                            skip = true;
                                            BInstance.UpdateMultipleTransferLogsUI(currentpgv.DisplayName + " set local to remote transfer skipped");
                                        }
                                    }

                                    if (!skip)
                                        BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote transfer completed");
                                }
                            }
                            // Reached only for status 0; hosts that send no status leave the flag
                            // as it was.
                            App.V2HPartialTransferFailureDic[itansferindex] = false;
                        }
                        else
                        {
                            App.V2HPartialTransferFailureDic[itansferindex] = true;
                            BInstance.UpdateProgress(ObbeZa.Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission, channelnumber);
                            BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission, true);
                            RPCFTLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully" + m_len);
                            BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote one or more files didn't transfer successfully");
                        }
                    }
                    bnewconnection = false;
                }
                catch (Exception ex)
                {
                    bnewconnection = true;
                    BInstance.InitiateReconnection("SendAndWaitForV2HAck", con1, ex.ToString());
                }
            } while (bnewconnection);
        }

        /// <summary>
        /// Thread body for the second connection. It marks con2 busy in the dual-engine flags,
        /// drains the shared queue with ViewerToHost_Upload_Files, then clears the flags and frees
        /// the socket. Exceptions are logged and end the thread, which
        /// WaitForDualEngineSecondHalfThread then sees as no longer alive.
        /// </summary>
        private void StartV2HDualEngineTransfer(int itansferindex, int channelnumber, int con2)
        {
            try
            {
                BInstance.UpdateDualEngineSocketFlags(itansferindex, con2, true, true);

                ViewerToHost_Upload_Files(itansferindex, channelnumber, con2);

                BInstance.UpdateDualEngineSocketFlags(itansferindex, con2, false, true);
                App.UpdateSocketFreeDic(con2);

                RPCFTLog.WriteLogFile("V2HDualEngineThread ended : " + con2.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartV2HDualEngineTransfer : " + ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Final UI step after a run. For channel 0, the single-transfer view is closed and
        /// refreshed and its panels are made clickable again on the UI thread. For other channels,
        /// the set name is updated with the folder and file counts and the remote listing is
        /// refreshed. A completion message is shown only when no error, stop or abort flag is set,
        /// worded as skipped when the last overwrite answer was No.
        /// </summary>
        private void UpdateUIAfterV2H(int channelnumber, int itansferindex, int con, bool bUDPtransfer)
        {
            if (channelnumber == 0)
            {
                BInstance.FTP_Close();
                BInstance.UpdateButtonVisibilityv();
                BInstance.UpdateRemoteList(true, 0, false);
                BInstance.UpdateArrow();

                BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    BInstance.LeftTopPanel.IsHitTestVisible = true;
                    BInstance.RightTopPanel.IsHitTestVisible = true;
                    BInstance.LocalRefresh.IsHitTestVisible = true;
                    BInstance.RemoteRefresh.IsHitTestVisible = true;
                    BInstance.RightFolderListing.IsHitTestVisible = true;
                    BInstance.LeftFolderListing.IsHitTestVisible = true;
                }));
            }
            else
            {
                BInstance.UpdateMultipleTransferProgressSetDisplayNameAfterTransfer(itansferindex, nFolders, nFiles);

                String refreshpathv = RPCConstants.RightSourcePath;
                // The root label Computer is requested as a single backslash.
                if (refreshpathv.Equals("Computer"))
                {
                    refreshpathv = "\\";
                }
                BInstance.ListFilesJson(refreshpathv, false, con, bUDPtransfer, true);

                BInstance.UpdateArrow();
            }

            if (!App.GetabortInsufficientSpace(itansferindex) && !App.GetV2HPartialTransferFailure(itansferindex) && !App.GetV2HDestPerIssue(itansferindex) && !App.GetV2HReadFailure(itansferindex) && !App.GetFileNotExist(itansferindex) && !App.GetabortFT(itansferindex) && !App.GetstopFT(itansferindex) && !App.GetH2VStop(itansferindex))
            {
                RPCFTLog.WriteLogFile(string.Format("File transfer complete channel number {0}", channelnumber));

                if (bOverrideCancelled)
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_SkippedtheFiletransfer, channelnumber);
                }
                else
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransfercomplete, channelnumber);
                }
            }
        }

        /// <summary>
        /// Sends the one-byte command 53 on con1 after a batch's files, unless the transfer was
        /// aborted. Send failures are only logged so the run can still finish.
        /// </summary>
        private void Send53ProtocolForCrossPlatform(int itansferindex, int con1, bool bUDPtransfer)
        {
            try
            {
                if (!App.GetabortFT(itansferindex))
                {
                    byte[] valueBytes = new byte[1];
                    valueBytes[0] = 53;
                    SocketCommunication.GetInstance.Send(valueBytes, 1, con1, bUDPtransfer);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Could not send Loop Complete to host : " + ex.ToString());
            }
        }

        /// <summary>
        /// Blocks the con1 thread until the second-connection thread ends, polling every 200 ms and
        /// logging every tenth poll, about every 2 seconds. There is no timeout. When no second
        /// thread was started it only logs.
        /// </summary>
        private void WaitForDualEngineSecondHalfThread(int itansferindex, int con1)
        {
            if (V2HDualEngineThread != null)
            {
                RPCFTLog.WriteLogFile(con1.ToString() + " -> V2H Parallel transfer half part finished : " + V2HDualEngineThread.IsAlive.ToString());

                int waitSec = 0;
                while (V2HDualEngineThread.IsAlive)
                {
                    if (waitSec % 10 == 0)
                    {
                        RPCFTLog.WriteLogFile("V2H Wait for Parallel Thread to Finish : " + itansferindex.ToString());
                    }

                    waitSec = waitSec + 1;
                    Thread.Sleep(200);
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("V2HDualEngineThread is null : " + con1.ToString());
            }
        }

        /// <summary>
        /// Worker loop for one connection, run on con1 and, in parallel mode, also on con2. It
        /// reads the host's capabilities once, keeps its own ack window starting at 3 and its own
        /// send-time queue, and calls upload_file for each path it takes from the shared queue. It
        /// stops when the queue is empty or a stop is set. All exceptions are swallowed, so a
        /// failure here ends this connection's share silently.
        /// </summary>
        private void ViewerToHost_Upload_Files(int itansferindex, int channelnumber, int con)
        {
            try
            {
                CommonEnum cmn = CommonEnum.GetInstance;
                // Entries left by earlier work on this connection would otherwise be taken as
                // in-flight files by a resume.
                cmn.ClearLatestTransferFilesQueue(con);

                bool bBigChuckTransfer = BInstance.VersionCheckForBigChunkTransfer();
                bool bSingleAckTransfer = BInstance.VersionCheckForAckFix() > 0;
                bool b25AckTransfer = BInstance.VersionCheckForAckAfter25Chunk() > 0;
                bool isJsonEnumeration = BInstance.VersionCheckForSupportJsonEnum();

                int _bufferSize = BInstance.GetBufferSize();

                int AckCounter = 0;
                int AdvancePacketCount = 3;
                Queue<double> SentDataTimeQueue = new Queue<double>();

                App.CheckIsEnableUdpConnection(con);
                int uploadCount = 0;
                while (dualEngineFileQueue.TryDequeue(out string filePath))
                {
                    if (App.GetstopFT(itansferindex))
                    {
                        break;
                    }

                    upload_file(filePath, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue, false, false);

                    if (!bBigChuckTransfer && isJsonEnumeration)
                    {
                        // Without big chunks but with JSON enumeration, a keep-alive sync goes out
                        // after every hundredth file beyond the first hundred. The count is
                        // checked before it is incremented, so it fires after the 101st, the 201st
                        // file and so on.
                        if (uploadCount % 100 == 0 && uploadCount != 0)
                        {
                            string MsgForAckLog = "[V2H] - 100 files Sync 1 ack : " + uploadCount.ToString();
                            cmn.Send172AliveACK(con, -1, true, MsgForAckLog);
                        }
                    }
                    uploadCount++;
                }

                RPCFTLog.WriteLogFile($"ViewerToHost_Upload_Files - Items Send through Websocket {con} : {uploadCount}");

                // All outstanding big-chunk acks must be read before the connection is released or
                // reused.
                if (bBigChuckTransfer)
                {
                    // Sync before End
                    int ackEndCount = 0;
                    WaitForV2HChuckEndACK(con, 0, ref AckCounter, ref ackEndCount);
                }
                // Sync before exit
                {
                    try
                    {
                        // On a UDP connection one last sync ack is sent before leaving; a failure
                        // here is only logged.
                        if (App.GetIsUdpConnection(con))
                        {
                            string MsgForAckLog = "[V2H] - UDP End Sync 1 ack";
                            cmn.Send172AliveACK(con, -1, true, MsgForAckLog);
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception while V2H Send172AliveACK : " + ex.Message);
                    }
                }
                cmn.ClearLatestTransferFilesQueue(con);
                SentDataTimeQueue.Clear();
            }
            catch (Exception) { }
        }
        #endregion V2HNormalTransfer

        #region V2H
        /// <summary>
        /// JSON flow. V2HEnumeration sends the selection, collects the host's answers and builds
        /// the global list with its total size and file count. Only when that succeeds are the
        /// totals stored, the stopwatch started and the list uploaded; the module is disposed
        /// either way. Returns the enumerated file count, or the passed-in count when enumeration
        /// failed.
        /// </summary>
        private long ViewerToHostJsonEnumTransfer(string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer, long nFileCount)
        {
            V2HEnumeration V2HEnumModule = new V2HEnumeration(leftpath, rightpath, itansferindex, con1, bUDPtransfer, BInstance, this);

            RPCFTLog.WriteLogFile(con1.ToString() + " -> ###### New V2H Enumeration starts ######");

            bool v2hsentenum = V2HEnumModule.V2HSendSelectedList(m_InputList.m_strList);

            RPCFTLog.WriteLogFile(con1.ToString() + " -> ###### Enumeration Completed - Ready To Send Data ######");

            if (v2hsentenum)
            {
                nFileCount = V2HEnumModule.nfiles;
                BInstance.TotalBackupSetSizeDic[itansferindex] = V2HEnumModule.ltotalsize;
                BInstance.TotalBackupFileCountDic[itansferindex] = V2HEnumModule.nfiles;

                m_stopwatch.Start();
                ViewerToHostUploadData(V2HEnumModule.V2HGlobalList, itansferindex, channelnumber, con1, con2, bUDPtransfer);
                ValidateV2HTransfer(itansferindex, channelnumber);
            }

            if (V2HEnumModule != null)
            {
                V2HEnumModule.Dispose();
            }

            return nFileCount;
        }

        /// <summary>
        /// Uploads a list already decided by the enumeration. Both maps are built with
        /// ToDictionary, so a repeated path in the list throws ArgumentException. The same flag
        /// check as Upload then decides between transferring and reporting why not.
        /// </summary>
        public void ViewerToHostUploadData(List<TransferFileDetails> v2hfiledataList, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            V2HFileDict = new Dictionary<string, int>();
            temp_FTDict = new Dictionary<string, long>();

            V2HFileDict = v2hfiledataList.Select((x, index) => new { Item = x.filepath, Index = index }).Where(pair => !V2HFileDict.ContainsKey(pair.Item)).ToDictionary(pair => pair.Item, pair => pair.Index);
            temp_FTDict = v2hfiledataList.ToDictionary(m => m.filepath, m => m.size);

            if (!App.GetabortFT(itansferindex) && !App.GetH2VStop(itansferindex) && !App.GetstopFT(itansferindex) && !App.GetabortInsufficientSpace(itansferindex) && !App.GetV2HDestPerIssue(itansferindex))
            {
                BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Transferringfile_s, channelnumber);
                // The start is logged only when there is something to send.
                if (temp_FTDict.Count > 0)
                {
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local " + m_strSource_parent_path + " to remote " + m_strDest_parent_path + " transfer started");
                }

                if (!m_stopwatch.IsRunning)
                {
                    m_stopwatch.Start();
                }

                StartViewerToHostTransfer(itansferindex, channelnumber, con1, con2, bUDPtransfer);

                if (m_stopwatch.IsRunning)
                {
                    m_stopwatch.Stop();
                }
            }
            else
            {
                if (App.GetV2HDestPerIssue(itansferindex))
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission, true);
                    BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " Insufficient access permissions for the destination folder " + m_strDest_parent_path + " at the remote computer");
                }
                else
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Message_Filetransferstopped, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Message_Filetransferstopped, true);
                }
            }
        }

        /// <summary>
        /// Queues the chosen files and sends them. The map is ordered by size, largest first, and
        /// its keys are enqueued. Two connections are used when the whole set exceeds 10485760
        /// bytes (10 MB), this batch has more than one file, and VersionCheckForDualEngine is not
        /// negative. A second STA thread then drains the queue on con2 while this thread drains it
        /// on con1 and afterwards waits for the other. Example: three files totalling 12 MB use
        /// both connections, while a batch of one file uses one whatever the size.
        /// </summary>
        private void StartViewerToHostTransfer(int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            try
            {
                temp_FTDict = temp_FTDict.OrderByDescending(c => c.Value).ToDictionary(x => x.Key, x => x.Value);

                // Both workers take paths from the front of this one queue.
                temp_FTDict.Keys.ToList().ForEach(dualEngineFileQueue.Enqueue);

                if (BInstance.GetTotalBackupSetSize(itansferindex) > 10485760L && temp_FTDict.Count() > 1 && BInstance.VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Parallel transfer V2H : " + con1.ToString());

                    BInstance.CheckForDualEngineSocketConnection(itansferindex, con1, con2);

                    V2HDualEngineThread = new Thread(() => StartV2HDualEngineTransfer(itansferindex, channelnumber, con2));
                    V2HDualEngineThread.SetApartmentState(ApartmentState.STA);
                    V2HDualEngineThread.Start();

                    ViewerToHost_Upload_Files(itansferindex, channelnumber, con1);

                    WaitForDualEngineSecondHalfThread(itansferindex, con1);

                    RPCFTLog.WriteLogFile("V2H after join : " + con1.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile("Normal transfer V2H : " + con1.ToString());
                    ViewerToHost_Upload_Files(itansferindex, channelnumber, con1);
                }
            }
            catch (IOException IOe)
            {
                RPCFTLog.WriteLogFile("E @ StartViewerToHostTransfer IOException : " + IOe.ToString());
            }
            catch (Exception ex)
            {
                // Any other exception marks the transfer aborted, which later checks turn into the
                // unable-to-transfer message.
                App.abortFTDic[itansferindex] = true;
                RPCFTLog.WriteLogFile("E @ StartViewerToHostTransfer - Exception while uploading : " + ex.Message);
            }

            // Sent on every path out, including after exceptions.
            Send53ProtocolForCrossPlatform(itansferindex, con1, bUDPtransfer);
        }

        #endregion V2H

        #region Common.
        /// <summary>
        /// Entry point for one upload set. It resets the sent size, stores the selection and both
        /// roots, and chooses the JSON flow when the host supports it, or the legacy batched flow
        /// otherwise. If no stop, abort, disk-space or permission flag is set afterwards, the final
        /// command 41 exchange runs. The transfer log is uploaded and the UI updated in every case.
        /// </summary>
        public void DoUpload(CArchiveList m_SendInputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            BInstance.CurrentBackedUpSizeDic[itansferindex] = 0;

            m_InputList = m_SendInputList;

            int nResult = 1;
            // The roots must be set before either flow runs, because every host path is derived
            // from them.
            m_strSource_parent_path = leftpath;
            m_strDest_parent_path = rightpath;

            RPCFTLog.WriteLogFile("File transfer SourcePath :  " + m_strSource_parent_path);
            RPCFTLog.WriteLogFile("File transfer DestinationPath :  " + m_strDest_parent_path);

            BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Text_Acquiringfiledetails + "...", false);

            List<string> bkupLst = new List<string>();
            long nFileCount = 0;

            if (BInstance.VersionCheckForSupportJsonEnum() && App.GetstopFT(itansferindex) == false)
            {
                nFileCount = ViewerToHostJsonEnumTransfer(leftpath, rightpath, itansferindex, channelnumber, con1, con2, bUDPtransfer, nFileCount);
            }
            else
            {
                if (App.GetstopFT(itansferindex) == false)
                {
                    ViewerToHostLegacyEnumTransfer(itansferindex, channelnumber, con1, con2, bUDPtransfer, ref nResult, ref bkupLst, ref nFileCount);
                }
            }

            if (m_stopwatch.IsRunning)
            {
                m_stopwatch.Stop();
            }

            if (!App.GetabortFT(itansferindex) && !App.GetstopFT(itansferindex) && !App.GetH2VStop(itansferindex) && !App.GetabortInsufficientSpace(itansferindex) && !App.GetV2HDestPerIssue(itansferindex))
            {
                SendAndWaitForV2HAck(itansferindex, channelnumber, con1);

                RPCFTLog.WriteLogFile(con1.ToString() + " -> Total item count : " + nFileCount);
            }

            BInstance.UploadTransferLogsToWeb(itansferindex, true, "UPLOAD");
            UpdateUIAfterV2H(channelnumber, itansferindex, con1, bUDPtransfer);
        }

        #region WebSocket 
        /// <summary>
        /// Sends one chunk uncompressed: the chunk length and a 0 as two int values, then the
        /// bytes. Plaintext goes out when the connection type is 2 or 4, or when host OS type 2
        /// passes VersionCheckForRemoveEncryption; otherwise the bytes are encrypted and sent with
        /// SendByteArrayWithLength. The returned milliseconds cover only the payload send, not the
        /// header or encryption, and StartFileTransfer queues them for the round-trip estimate.
        /// </summary>
        public double SendChunkForProcessingWithoutCompression(byte[] fileContents, int con, ref Stopwatch TransferStopwatch)
        {
            SocketCommunication.GetInstance.SendIntValue(fileContents.Length, con, true);
            SocketCommunication.GetInstance.SendIntValue(0, con, true);

            if (App.connType == 2 || App.connType == 4 || (App.hostOsType == "2" && BInstance.VersionCheckForRemoveEncryption() >= 0))
            {
                ResetTransferStopWatch(ref TransferStopwatch);
                SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, con, true);
                return GetTransferSendTime(ref TransferStopwatch);
            }
            else
            {
                byte[] encrypted = encryptTool.EncryptData(fileContents);
                ResetTransferStopWatch(ref TransferStopwatch);
                SocketCommunication.GetInstance.SendByteArrayWithLength(encrypted, con, true);
                return GetTransferSendTime(ref TransferStopwatch);
            }
        }

        /// <summary>
        /// Compressed variant. The original length goes first, then the compressed bytes via
        /// SendByteArrayWithLength when plaintext is allowed (the same condition as the
        /// uncompressed variant). Otherwise the compressed length is sent, then the encrypted
        /// bytes. Compression runs before the stopwatch starts, so only the send is timed.
        /// </summary>
        public double SendChunkForProcessingWithCompression(byte[] fileContents, int con, ref Stopwatch TransferStopwatch)
        {
            SocketCommunication.GetInstance.SendIntValue(fileContents.Length, con, true);

            byte[] compressed = compressTool.CompressData(fileContents);
            if (App.connType == 2 || App.connType == 4 || (App.hostOsType == "2" && (BInstance.VersionCheckForRemoveEncryption() >= 0)))
            {
                ResetTransferStopWatch(ref TransferStopwatch);
                SocketCommunication.GetInstance.SendByteArrayWithLength(compressed, con, true);
                return GetTransferSendTime(ref TransferStopwatch);
            }
            else
            {
                SocketCommunication.GetInstance.SendIntValue(compressed.Length, con, true);
                byte[] encrypted = encryptTool.EncryptData(compressed);
                ResetTransferStopWatch(ref TransferStopwatch);
                SocketCommunication.GetInstance.SendByteArrayWithLength(encrypted, con, true);
                return GetTransferSendTime(ref TransferStopwatch);
            }
        }

        /// <summary>
        /// Restarts from zero so that each chunk is timed on its own.
        /// </summary>
        private void ResetTransferStopWatch(ref Stopwatch TransferStopwatch)
        {
            TransferStopwatch.Reset();
            TransferStopwatch.Start();
        }

        private double GetTransferSendTime(ref Stopwatch TransferStopwatch)
        {
            TransferStopwatch.Stop();
            double localdiff = TransferStopwatch.Elapsed.TotalMilliseconds;
            return localdiff;
        }
        #endregion Websocket
        #region VTHCommon
        /// V2H specific file transfer api
        public void upload_file(string strPath, int con, int itansferindex, ref int _bufferSize, bool bBigChuckTransfer, bool bSingleAckTransfer, bool b25AckTransfer, ref int AckCounter, ref int AdvancePacketCount, ref Queue<double> SentDataTimeQueue, bool retryFile = false, bool retrySingleFile = false)
        {
            // Sends one file on one connection, or runs a resume when retryFile is set. A UDP
            // switch flagged for this connection is applied first, after draining big-chunk acks
            // so that none are left in flight. The loop repeats while retryFile is true. A false
            // result from the transfer (a mid-file UDP switch) switches to UDP and retries as a
            // single-file resume, while a disposed-object or other general exception reconnects
            // and retries as a full resume. Success adds one to the set's file count.
            if(App.GetV2HSwitchToUdp(con))
            {
                if (bBigChuckTransfer)
                {
                    // Sync before UDP Switch
                    int ackEndCount = 0;
                    WaitForV2HChuckEndACK(con, 0, ref AckCounter, ref ackEndCount);
                }
                // Sync before UDP Switch 
                App.CheckV2HSwitchToUdp(con);
            }

            do
            {
                try
                {
                    // An abort ends the loop at once, even in the middle of retries.
                    if (!App.GetabortFT(itansferindex))
                    {
                        if (!m_stopwatch.IsRunning)
                        {
                            m_stopwatch.Start();
                        }

                        App.CheckIsUdpConnection(con);

                        bool istransfersuccess = true;

                        if (retryFile)
                        {
                            if(BInstance.GetChannelWithIndex(itansferindex) == 0)
                                BInstance.CheckFTProgressBar();

                            InitiateV2HResumeTransfer(con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue, retryFile, retrySingleFile);
                        }
                        else
                        {
                            InitiateV2HNormalTransfer(strPath, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref istransfersuccess, ref SentDataTimeQueue);
                        }

                        if (istransfersuccess)
                        {
                            retryFile = false;
                            // Locked because both connection threads update the same per-transfer
                            // count.
                            lock (FileTransferMainUI._lockObject_filecount)
                            {
                                BInstance.CurrentBackupFileCountDic[itansferindex] = BInstance.GetCurrentBackupFileCount(itansferindex) + 1;
                            }

                        }
                        else
                        {
                            retryFile = true;
                            V2HUDPSwitchUpdate(con);
                            retrySingleFile = true;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                catch (ThreadAbortException thab)
                {
                    // These three exception types are only logged, and retryFile keeps its current
                    // value. The loop therefore ends after a first attempt but continues when
                    // already retrying.
                    RPCFTLog.WriteLogFile("upload_file Thread aborted : " + thab.ToString());
                }
                catch (UnauthorizedAccessException noPermission)
                {
                    RPCFTLog.WriteLogFile("upload_file UnauthorizedAccessException : " + noPermission.ToString());
                }
                catch (ObjectDisposedException IOe)
                {
                    // A disposed socket is treated like a lost connection, so the next pass
                    // resumes after reconnection.
                    retryFile = true;
                    BInstance.InitiateReconnection("upload_file ObjectDisposedException", con, IOe.ToString());

                    if (m_stopwatch.IsRunning)
                        m_stopwatch.Stop();

                    BInstance.CheckForReconnection("upload_file", con);
                }
                catch (IOException IOe)
                {
                    RPCFTLog.WriteLogFile("upload_file IOException : " + IOe.ToString());
                }
                catch (Exception e)
                {
                    retryFile = true;
                    BInstance.InitiateReconnection("upload_file", con, e.ToString());

                    if (m_stopwatch.IsRunning)
                        m_stopwatch.Stop();

                    BInstance.CheckForReconnection("upload_file", con);
                }
            } while (retryFile);

            // Called after every upload_file run with false as the second argument, whereas
            // DoUpload passes true.
            BInstance.UploadTransferLogsToWeb(itansferindex, false, "UPLOAD");
        }

        /// <summary>
        /// Moves the connection to UDP. It enables and selects UDP, marks the UDP socket busy and
        /// the websocket free, waits 100 ms, then sends a sync keep-alive.
        /// </summary>
        private void V2HUDPSwitchUpdate(int con)
        {
            App.IsEnableUdpConnectionDic[con] = true;
            App.IsUdpConnectionDic[con] = true;
            App.IsUdpSocketFreeDic[con] = false;
            App.IsWebSocketFreeDic[con] = true;
            Thread.Sleep(100);

            RPCFTLog.WriteLogFile("Switch to UDP upload file con 2 : " + con.ToString());
            string MsgForAckLog = "[V2H] - Switch to UDP Sync ack";
            CommonEnum.GetInstance.Send172AliveACK(con, -1, false, MsgForAckLog);
        }

        /// <summary>
        /// Fresh send of one file. If the file exists, its details are recorded as in flight for
        /// this connection so that a later resume can find it, command 17 is sent, and
        /// StartFileTransfer streams it from the start. A missing file sets the read-failure flag
        /// and leaves istransfersuccess as passed, so the caller counts it and moves on.
        /// </summary>
        private void InitiateV2HNormalTransfer(string strPath, int con, int itansferindex, ref int _bufferSize, bool bBigChuckTransfer, bool bSingleAckTransfer, bool b25AckTransfer, ref int AckCounter, ref int AdvancePacketCount, ref bool istransfersuccess, ref Queue<double> SentDataTimeQueue)
        {
            string errorMsg1 = string.Empty;
            PathStatus pathStatus = LongFilePathHandler.LongPathFileStatus(strPath, out errorMsg1);
            if (pathStatus == PathStatus.FileExists)
            {
                LatestFileDetails filedetails = GetFileDetailsInfo(strPath);
                CommonEnum.GetInstance.UpdateLatestTransferFilesQueue(filedetails, con);

                SocketCommunication.GetInstance.SendOneByteProtocol(17, con, true);
                istransfersuccess = StartFileTransfer(strPath, filedetails, false, 0, con, itansferindex, ref _bufferSize, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, ref SentDataTimeQueue);
            }
            else
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> InitiateV2HNormalTransfer File doesn't exists : " + strPath);
                App.V2HReadFailureDic[itansferindex] = true;
            }
        }

        /// <summary>
        /// Streams one file to the host in chunks. A fresh send first writes the host path, size
        /// and last-write string, while a resume seeks to the host's offset instead. Each chunk is
        /// compressed unless its extension is listed, then sent, timed and acknowledged according
        /// to the host's ack mode, and the buffer may change between chunks. A 4-byte end marker
        /// follows: 0, or -5 on a stop or read failure. Returns false only when a UDP switch
        /// interrupts the file; open and access errors send a 0 to the host and return true.
        /// </summary>
        private bool StartFileTransfer(string strSourceFilePath, LatestFileDetails filedetails, bool ResumeTransfer, long hostseekfileLen, int con, int itansferindex, ref int _bufferSize, bool bBigChuckTransfer, bool bSingleAckTransfer, bool b25AckTransfer, ref int AckCounter, ref int AdvancePacketCount, ref Queue<double> SentDataTimeQueue)
        {
            if (App.TestingLogEnable)
                RPCFTLog.WriteLogFile("StartFileTransfer with con : " + con.ToString() + " and Local Path : " + strSourceFilePath);

            bool status = true; 
            // blockCount drives the every-25th-chunk ack rule; ReceiveblockCount is only logged.
            int blockCount = 0, totalSentBytes = 0, upload_len = 0, bytes_read = 0, ReceiveblockCount = 1;
            Stopwatch TransferStopwatch = new Stopwatch();

            if (ResumeTransfer)
            {
                // Resumed files use their own version check for the 25-chunk ack rule.
                b25AckTransfer = BInstance.VersionCheckForAckAfter25ChunkForV2HResume() > 0;
            }

            // Establish the input/output streams
            string nremotefilepath = GetConvertedHostFilePath(strSourceFilePath);
            string fileExtension = System.IO.Path.GetExtension(@strSourceFilePath);
            // The list is searched for the extension followed by a pipe. A file without an
            // extension searches for the pipe alone, so it matches whenever the list holds any
            // entry.
            bool isExcludedFile = RPCConstants.EXCLUDE_EXTN.Contains(fileExtension + "|");
            long fileLen = filedetails.size;
            string lmdFile = filedetails.lmd;

            //Prepare file details web json
            FileDetails filewebdetsils = GetFileDetailsForWebJson(strSourceFilePath, fileLen);

            if (App.TestingLogEnable)
                RPCFTLog.WriteLogFile("StartFileTransfer with con : " + con.ToString() + " and Remote Path : " + nremotefilepath);

            string errorMsg = string.Empty;
            try
            {
                System.IO.FileStream fsource_file = null;
                // Paths of up to 248 characters are opened directly, and longer ones through
                // LongFilePathHandler. Both allow read and write sharing, so a file open in
                // another process can still be read.
                if (strSourceFilePath.Length <= 248)
                {
                    fsource_file = new System.IO.FileStream(@strSourceFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                }
                else
                {
                    fsource_file = LongFilePathHandler.OpenFileStream(strSourceFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite, out errorMsg);
                }//locked by other process

                if (fsource_file == null)
                {
                    RPCFTLog.WriteLogFile("E @ FileOpen: Failed to open file stream for path: " + strSourceFilePath + ", error: " + errorMsg);
                    // Raised as an IOException so that the catch below reports the failure to the
                    // host.
                    throw new IOException(errorMsg);
                }

                if (ResumeTransfer)
                {
                    fsource_file.Seek(hostseekfileLen, System.IO.SeekOrigin.Begin);
                }
                else
                {
                    SendFileDetailsToHost(con, nremotefilepath, fileLen, lmdFile);
                }

                // The first buffer never exceeds the file length. A zero-length file reads 0
                // bytes, skips the loop and gets end marker 0, so it still arrives as an empty
                // file.
                long bufferSize = Math.Min(_bufferSize, fsource_file.Length);
                byte[] fileContents = new byte[bufferSize];
                upload_len = (int)bufferSize;

                bool readFailed = false;
                try
                {
                    bytes_read = fsource_file.Read(fileContents, 0, upload_len);
                }
                catch (Exception readEx)
                {
                    bytes_read = 0;
                    readFailed = true;
                    App.V2HReadFailureDic[itansferindex] = true;
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Read failed for " + strSourceFilePath + " : " + readEx.ToString());
                }
                // A read shorter than the buffer, as after a resume seek, shrinks the array so
                // that only real bytes are sent.
                if (bytes_read > 0 && bytes_read < fileContents.Length)
                    Array.Resize(ref fileContents, bytes_read); // resumed file: only the rest after the seek was read

                int bufferSizeT = _bufferSize;
                while (bytes_read > 0)
                {
                    if (App.GetstopFT(itansferindex))
                        break;

                    // send data to other end
                    if (CheckForUDPSwitch(con, blockCount, bBigChuckTransfer, ref AckCounter, ref AdvancePacketCount, ref ReceiveblockCount))
                    {
                        // A pending UDP switch ends this file here. The stream is closed, and
                        // false makes upload_file switch and resume the same file.
                        fsource_file.Dispose();
                        return false;
                    }

                    if (!isExcludedFile)
                    {
                        double diff = SendChunkForProcessingWithCompression(fileContents, con, ref TransferStopwatch);
                        SentDataTimeQueue.Enqueue(diff);
                    }
                    else
                    {
                        double val = SendChunkForProcessingWithoutCompression(fileContents, con, ref TransferStopwatch);
                        SentDataTimeQueue.Enqueue(val);
                    }

                    blockCount++;
                    totalSentBytes += bytes_read;

                    IncrementAckCounter(con, bBigChuckTransfer, ref AckCounter, blockCount);

                    if (App.bSupportMultipleFT)
                    {
                        BInstance.UpdateMultipleTransferUI(itansferindex, strSourceFilePath, fileContents.Length, m_stopwatch.Elapsed);
                    }
                    else
                    {
                        BInstance.UpdateComment(strSourceFilePath, fileContents.Length, fileLen, m_stopwatch.Elapsed, itansferindex, con, ProgressBarStatusChangedcallback);
                    }

                    // A short chunk was the file's last, so only its ack remains to be awaited.
                    if (bytes_read < _bufferSize)
                    {
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile("File less than 50KB 1 : " + con.ToString());

                        WaitforAckFromHost(con, itansferindex, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, blockCount, ref ReceiveblockCount, ref TransferStopwatch, ref bufferSizeT, ref SentDataTimeQueue);
                        break;
                    }

                    // Adopts the buffer size chosen by the last ack wait; it applies from the next
                    // read on.
                    _bufferSize = bufferSizeT;

                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("StartFileTransfer with blockCount : " + blockCount.ToString() + " and bufferSize : " + _bufferSize.ToString());

                    // Example: a 150 KB file with a 60 KB buffer sends two 60 KB chunks in this
                    // loop, then the 30 KB tail through the branch below, three chunks in all.
                    long fileSizeT = Math.Min(_bufferSize, fsource_file.Length);
                    fileContents = new byte[fileSizeT];
                    upload_len = (int)fileSizeT;

                    try
                    {
                        bytes_read = fsource_file.Read(fileContents, 0, upload_len);
                    }
                    catch (Exception readEx)
                    {
                        bytes_read = 0;
                        readFailed = true;
                        App.V2HReadFailureDic[itansferindex] = true;
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Read failed for " + strSourceFilePath + " : " + readEx.ToString());
                    }

                    // The tail of the file is copied into an array of its exact length. It is sent
                    // after waiting for the previous chunk's ack, then acknowledged itself before
                    // the loop is left. A read of exactly 0 instead ends the loop at the while
                    // condition.
                    if (bytes_read < _bufferSize && bytes_read > 0)
                    {
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile("File less than 50KB 2 : " + con.ToString());

                        //send remaining bytes
                        byte[] readBytes = new byte[bytes_read];
                        for (int i = 0; i < bytes_read; i++)
                        {
                            readBytes[i] = fileContents[i];
                        }

                        WaitforAckFromHost(con, itansferindex, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, blockCount, ref ReceiveblockCount, ref TransferStopwatch, ref bufferSizeT, ref SentDataTimeQueue);

                        if (App.GetstopFT(itansferindex))
                            break;

                        if (!isExcludedFile)
                        {
                            double val = SendChunkForProcessingWithCompression(readBytes, con, ref TransferStopwatch);
                            SentDataTimeQueue.Enqueue(val);
                        }
                        else
                        {
                            double val = SendChunkForProcessingWithoutCompression(readBytes, con, ref TransferStopwatch);
                            SentDataTimeQueue.Enqueue(val);
                        }

                        blockCount++;
                        totalSentBytes += bytes_read;

                        IncrementAckCounter(con, bBigChuckTransfer, ref AckCounter, blockCount);

                        if (App.bSupportMultipleFT)
                        {
                            BInstance.UpdateMultipleTransferUI(itansferindex, strSourceFilePath, readBytes.Length, m_stopwatch.Elapsed);
                        }
                        else
                        {
                            BInstance.UpdateComment(strSourceFilePath, readBytes.Length, fileLen, m_stopwatch.Elapsed, itansferindex, con, null);
                        }

                        WaitforAckFromHost(con, itansferindex, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, blockCount, ref ReceiveblockCount, ref TransferStopwatch, ref bufferSizeT, ref SentDataTimeQueue);
                        break;
                    }

                    // Ack for the chunk just sent, awaited after the next chunk has already been
                    // read from disk.
                    WaitforAckFromHost(con, itansferindex, bBigChuckTransfer, bSingleAckTransfer, b25AckTransfer, ref AckCounter, ref AdvancePacketCount, blockCount, ref ReceiveblockCount, ref TransferStopwatch, ref bufferSizeT, ref SentDataTimeQueue);
                }//while

                // A read failure is treated like a stop, so the host receives the -5 marker
                // instead of 0.
                bool isAborted = App.GetstopFT(itansferindex) || readFailed;

                int remLen = 0;
                filewebdetsils.transferred_size = BInstance.SizeConvertor(totalSentBytes.ToString());

                if (isAborted)
                {
                    remLen = -5;

                    if (bBigChuckTransfer)
                    {
                        WaitForV2HChuckEndACK(con, blockCount, ref AckCounter, ref ReceiveblockCount);
                    }

                    filewebdetsils.transfer_status = RPCConstants.FT_ABORTED;

                }
                else
                {

                    filewebdetsils.transfer_status = RPCConstants.FT_SUCCESS;

                }

                // A resumed file in big-chunk mode drains its acks before the end marker even when
                // not aborted.
                if (ResumeTransfer && bBigChuckTransfer)
                {
                    WaitForV2HChuckEndACK(con, blockCount, ref AckCounter, ref ReceiveblockCount);
                }

                byte[] endMsg = BitConverter.GetBytes(remLen);
                SocketCommunication.GetInstance.Send(endMsg, 4, con, true);

                fsource_file.Close();

                // File transfer completed

                try
                {
                    // After an abort on UDP, an extra keep-alive is sent; failures are only
                    // logged.
                    if (isAborted && App.GetIsUdpConnection(con))
                    {
                        string MsgForAckLog = "[V2H] - Abort 2 ack";
                        CommonEnum.GetInstance.Send172AliveACK(con, 0, true, MsgForAckLog);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Start Transfer Abort : " + ex.ToString());
                }

                string stextW = JsonConvert.SerializeObject(filewebdetsils);
                // One web record per distinct JSON string; an identical record already in
                // App.JsonArray is not added twice.
                if (!App.JsonArray.Contains(stextW))
                {
                    App.JsonArray.Add(stextW);
                }

                Interlocked.Increment(ref nFiles);

                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile("Upload Finished : " + con.ToString());

                if(App.GetstopFT(itansferindex))
                {
                    BInstance.UpdateMultipleTransferLogsUI(strSourceFilePath + " local to remote transfer cancelled");
                }
            }
            catch (UnauthorizedAccessException Ue)
            {
                App.V2HReadFailureDic[itansferindex] = true;
                RPCFTLog.WriteLogFile(con.ToString() + " -> UnauthorizedAccessException - when trying to fetch file, error: " + Ue.ToString());
                BInstance.UpdateMultipleTransferLogsUI(strSourceFilePath + " local to remote transfer failed");

                // The host still expects an end marker for this file, so a 0 is sent. The method
                // then returns true, and the caller counts the file as done.
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, con, true);

                return status;
            }
            catch (IOException Ioe)
            {
                App.V2HReadFailureDic[itansferindex] = true;
                RPCFTLog.WriteLogFile("System.IO.IOException - when trying to fetch file, error: " + Ioe.ToString());
                BInstance.UpdateMultipleTransferLogsUI(strSourceFilePath + " local to remote transfer failed");

                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, con, true);

                return status;
            }

            return status;
        }

        /// <summary>
        /// Handles the ack for each chunk according to the host's mode. Big-chunk hosts use the
        /// adaptive window. Single-ack hosts send one byte per chunk, or only on every 25th chunk
        /// (blockCount 25, 50, 75) when b25AckTransfer is set. A byte of 45 sets the stop flag,
        /// which StartFileTransfer checks before the next chunk. Hosts in neither mode get no ack
        /// reads.
        /// </summary>
        private void WaitforAckFromHost(int con, int itansferindex, bool bBigChuckTransfer, bool bSingleAckTransfer, bool b25AckTransfer, ref int AckCounter, ref int AdvancePacketCount, int blockCount, ref int ReceiveblockCount, ref Stopwatch TransferStopwatch, ref int bufferSize, ref Queue<double> sentDataTimeQueue)
        {
            if (bBigChuckTransfer)
            {
                WaitForV2HChuckACK(con, blockCount, ref AdvancePacketCount, ref AckCounter, ref TransferStopwatch, ref ReceiveblockCount, ref bufferSize, ref sentDataTimeQueue);
            }
            else if (bSingleAckTransfer)
            {
                byte[] vbyte = new byte[1];
                if (b25AckTransfer)
                {
                    if (blockCount % 25 == 0)
                    {
                        SocketCommunication.GetInstance.Receive(ref vbyte, 1, 0, con, true);

                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received : " + con.ToString());
                    }
                }
                else
                {
                    SocketCommunication.GetInstance.Receive(ref vbyte, 1, 0, con, true);
                }

                // When no byte was read the array still holds 0, so this check only fires on a
                // real reply.
                if (vbyte[0] == 45)
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Upload Stopped by host @ WaitforAckFromHost");
                    App.stopFTDic[itansferindex] = true;
                }
            }
        }

        /// <summary>
        /// Only big-chunk mode counts outstanding chunks; the other modes read acks without a
        /// counter.
        /// </summary>
        private void IncrementAckCounter(int con, bool bBigChuckTransfer, ref int AckCounter, int blockCount)
        {
            if (bBigChuckTransfer)
            {
                AckCounter++;
                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Data Sent blockCount : " + blockCount.ToString() + ", AckCounter : " + AckCounter.ToString());
            }
        }

        /// <summary>
        /// Header of a fresh file: the host path and the last-write string as length-prefixed
        /// strings, with the 8-byte size between them.
        /// </summary>
        private void SendFileDetailsToHost(int con, string TempItem, long fileLen, string lmdFile)
        {
            SocketCommunication.GetInstance.SendStringAsByteArrayWithLength(TempItem, con, true);
            SocketCommunication.GetInstance.SendLongValue(fileLen, con, true);
            SocketCommunication.GetInstance.SendStringAsByteArrayWithLength(lmdFile, con, true);
        }

        /// <summary>
        /// Maps a local path under the source root to the host. It cuts the root off, trims leading
        /// backslashes, and joins the rest to the destination root with exactly one backslash.
        /// Example: C:\Data\sub\a.txt under C:\Data onto D:\Up gives D:\Up\sub\a.txt, and a root of
        /// D:\Up\ gives the same. The path must start with the source root, and DoUpload must have
        /// set both roots.
        /// </summary>
        private string GetConvertedHostFilePath(string strSourceFilePath)
        {
            string strSubItemPath = string.Empty;
            string stritem = strSourceFilePath.Substring(m_strSource_parent_path.Length);

            if (stritem.StartsWith("\\"))
                stritem = stritem.TrimStart('\\');

            if (m_strDest_parent_path.EndsWith("\\"))
                strSubItemPath = m_strDest_parent_path + stritem;
            else
                strSubItemPath = m_strDest_parent_path + "\\" + stritem;

            return strSubItemPath;
        }

        /// <summary>
        /// When BInstance reports a pending switch for this connection, outstanding big-chunk acks
        /// are read and a length of -50 is sent in place of the next chunk. True tells
        /// StartFileTransfer to stop this file.
        /// </summary>
        private bool CheckForUDPSwitch(int con, int blockCount, bool bBigChuckTransfer, ref int AckCounter, ref int AdvancePacketCount, ref int ReceiveblockCount)
        {
            if (BInstance.SwichToUdpCheck(con))
            {
                if (bBigChuckTransfer)
                {
                    WaitForV2HChuckEndACK(con, blockCount, ref AckCounter, ref ReceiveblockCount);
                }

                byte[] RecVBytes = BitConverter.GetBytes(-50);
                SocketCommunication.GetInstance.Send(RecVBytes, 4, con, true);
                RPCFTLog.WriteLogFile("V2H CheckForUDPSwitch -50 Len Sent : " + con.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the web log record. The name is the text after the last backslash, or the whole
        /// path when there is none. The viewer IP is the local one for connection types 1 and 3 and
        /// the public one otherwise. The status and transferred size are filled in at the end of
        /// StartFileTransfer.
        /// </summary>
        private FileDetails GetFileDetailsForWebJson(string strSourceFilePath, long fileLen)
        {
            FileDetails fsFileWebDetails = new FileDetails();
            fsFileWebDetails.file_name = strSourceFilePath.Substring(strSourceFilePath.LastIndexOf('\\') + 1);


            fsFileWebDetails.file_size = BInstance.SizeConvertor(fileLen.ToString());
            fsFileWebDetails.transfer_type = RPCConstants.FT_UPLOAD;
            fsFileWebDetails.viewer_type = "1";

            fsFileWebDetails.host_name = App.decodedhostdesc;
            fsFileWebDetails.machine_id = App.MACID;
            fsFileWebDetails.transfer_status = string.Empty;

            fsFileWebDetails.host_ip = App.HostPublicIP;

            fsFileWebDetails.viewer_name = App.ViewerHostDec;

            if (App.connType == 1 || App.connType == 3)
            {
                fsFileWebDetails.viewer_ip = App.ViewerLocalIP;
            }
            else
            {
                fsFileWebDetails.viewer_ip = App.ViewerPublicIP;
            }

            return fsFileWebDetails;
        }

        /// <summary>
        /// Never returns null. When details cannot be read, the result keeps its default fields and
        /// the error is logged.
        /// </summary>
        private LatestFileDetails GetFileDetailsInfo(string strPath)
        {
            LatestFileDetails nfiledetails = new LatestFileDetails();
            string errorMsg = string.Empty;
            try
            {
                ExtendedFileInfo nFileInfo;

                if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(strPath, out nFileInfo, out errorMsg))
                {
                    nfiledetails.filepath = nFileInfo.FilePath;
                    nfiledetails.size = nFileInfo.Size;
                    nfiledetails.lmd = nFileInfo.LastWriteTime;
                }
                else
                {
                    RPCFTLog.WriteLogFile("E @ GetFileItemDetailsFileInfo:error message:" + errorMsg);
                }
            }
            catch (Exception ee)
            {
                RPCFTLog.WriteLogFile("E @ GetFileItemDetailsFileInfo : " + ee.ToString());
            }

            return nfiledetails;
        }
        #endregion VTHCommon
        #region others

        /// <summary>
        /// Adapts the progress callback to BInstance; the transfer index is not passed on.
        /// </summary>
        private void ProgressBarStatusChangedcallback(string currentpath, long rate, string displaymessage, int con, int itansferindex)
        {
            BInstance.OnProgressBarStatusChanged(currentpath, rate, displaymessage, con);
        }

        /// <summary>
        /// Creates a folder on the host: command 1, then the 4-byte length and the UTF-8 name,
        /// followed by reading a 4-byte reply. Only 11 counts as created. Any other value is logged
        /// and returns false, which upload_data treats as a permission failure.
        /// </summary>
        public bool RemoteNewFolderForAsync(string folderName, int con, bool bUDPtransfer)
        {
            byte[] RemoteNewFolder = new byte[1] { 1 };
            byte[] folderNameByte = Encoding.UTF8.GetBytes(folderName);
            int folderLen = folderNameByte.Length;

            SocketCommunication.GetInstance.Send(RemoteNewFolder, 1, con, bUDPtransfer);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(folderLen), 4, con, bUDPtransfer);
            SocketCommunication.GetInstance.Send(folderNameByte, folderLen, con, bUDPtransfer);

            byte[] RecBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref RecBytes, 4, 0, con, bUDPtransfer);

            int nRecbytes = BitConverter.ToInt32(RecBytes, 0);

            if (nRecbytes == 11)
            {
                return true;
            }
            RPCFTLog.WriteLogFile("Folder creation failed : " + folderName);
            return false;
        }

        #region Dispose-Implementation
        #region IDisposable Support
        /// <summary>
        /// Dispose only sets this flag; no helper or thread is released.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// The explicit interface call also suppresses finalization, which the public Dispose does
        /// not.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #endregion

        #endregion //others

        #endregion

    }
}
