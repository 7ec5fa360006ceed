/*
 * Uploads files and folders from the viewer to the connected host over the shared
 * SocketCommunication channel, encoding every header and length with BitConverter and every path
 * as UTF-8. DoUpload takes one of two routes. In the first, V2HEnum builds a list that goes
 * straight to ExportToHost. In the second, FileListEnumerator yields batches of up to 100 items;
 * Upload sends each batch as a list, reads back the host's skip and overwrite candidates, and
 * upload_data then streams the batch. Both routes pass each file through upload_file, which wraps
 * StartFileTransfer or InitiateResumeBackupV2H in a retry loop and sends chunks through the
 * compressing or plain sender. These calls share the parent paths, the exclusion and skip
 * dictionaries, the resume path with its saved size and timestamp, and global App flags that stop,
 * abort or switch the transport. Every run ends with the end-of-export exchange, a final host
 * acknowledgement and the drag-and-drop close-out.
 */
using Newtonsoft.Json;
using ZalleRix.CommonClasses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace ZalleRix
{
    class FileTransferV2H
    {
        /// <summary>
        /// Owning window; supplies the version checks, buffer size, acknowledgement waits, retry
        /// delays and UI hooks used throughout the upload.
        /// </summary>
        private MainWindow MInstance;
        /// <summary>
        /// Current selection; DoUpload replaces it with its argument, and both the batch enumerator
        /// and calculate_total_progress_info read from it.
        /// </summary>
        private CArchiveList m_InputList;
        private FileListEnumerator m_file_lst_enum;
        private ProgressInfo m_progress_info;
        /// <summary>
        /// Local paths the host reported as present with a different size or modification text;
        /// upload_data asks the user before overwriting these. Cleared at the start of every Upload
        /// attempt and whenever a host list reply begins.
        /// </summary>
        private Dictionary<string, bool> excludedFileList;
        /// <summary>
        /// Local paths the host reported with the same size and modification text as the local
        /// copy; upload_data does not send these.
        /// </summary>
        private Dictionary<string, bool> skipFileListV2H;
        /// <summary>
        /// Maps each path to its position in the list it came from; ExportToHost rebuilds it, and
        /// upload_data adds only paths not yet present.
        /// </summary>
        private Dictionary<string, int> V2HFileDict;
        /// <summary>
        /// Current batch on the list-based route: send_upload_list_info_to_host sends it as the
        /// file list and upload_data then walks it.
        /// </summary>
        private List<string> m_ftList;
        public AESEncryptionTool encryptTool;
        public CompressionHelper compressTool;
        /// <summary>
        /// Item count gathered by calculate_total_progress_info; within this class it is only
        /// logged.
        /// </summary>
        private long TotalFileCountV2H;
        /// <summary>
        /// Common parent folder of the dragged items for viewer-to-host backups, empty otherwise.
        /// Its length is cut off the front of each local path to form the host-relative part.
        /// </summary>
        private string m_strSource_parent_path;
        /// <summary>
        /// Destination parent, set when DoUpload runs with bIsViewerToHostBackup false.
        /// StartFileTransfer joins it with the relative part when neither drag-and-drop nor
        /// copy-and-paste mode is active.
        /// </summary>
        private string m_strDest_parent_path;
        /// <summary>
        /// Last answer given in the overwrite prompt. Once the remember-all box is ticked,
        /// upload_data applies this answer to later conflicts without asking. Starts true.
        /// </summary>
        public bool remDlgResultForOvrride_VTH = true;
        /// <summary>
        /// Written through the prompt's ref argument when the user chooses to reuse the answer for
        /// all remaining conflicts.
        /// </summary>
        public bool isRemAllChkdForOvrride_VTH;
        /// <summary>
        /// Path of the file whose transfer broke off. While it is non-empty, the next retry pass in
        /// upload_file tries the resume protocol for it instead of a fresh send.
        /// </summary>
        public string strResumeFilePath = string.Empty;
        /// <summary>
        /// Modification text (MM/dd/yyyy HH:mm:ss, invariant culture) of the file last started by
        /// StartFileTransfer; upload_file compares it with the file on disk to decide whether a
        /// resume is still valid.
        /// </summary>
        public string m_strLMD = string.Empty;
        /// <summary>
        /// Run timer that the upload methods receive by ref and start or stop as data flows.
        /// </summary>
        System.Diagnostics.Stopwatch m_stopwatch;
        /// <summary>
        /// Byte size of the file last started by StartFileTransfer, checked together with m_strLMD
        /// before resuming.
        /// </summary>
        public long m_Size;
        /// <summary>
        /// Bytes of the current file sent so far by StartFileTransfer. InitiateResumeBackupV2H
        /// continues its count from this value, and both methods reset it to zero when they write
        /// their record.
        /// </summary>
        public int V2Htransfer_size;

        /// <summary>
        /// Creates every collection and helper up front, so later methods can call Clear,
        /// TryGetValue and ContainsKey on them directly; only the window reference comes from the
        /// caller.
        /// </summary>
        public FileTransferV2H(MainWindow MainInstance)
        {
            RPCViewerDnDLog.WriteLogFile("V2H File transfer started...");

            MInstance = MainInstance;
            m_InputList = new CArchiveList();
            m_file_lst_enum = new FileListEnumerator();
            m_progress_info = new ProgressInfo();
            excludedFileList = new Dictionary<string, bool>();
            skipFileListV2H = new Dictionary<string, bool>();

            m_ftList = new List<string>();
            V2HFileDict = new Dictionary<string, int>();
            encryptTool = new AESEncryptionTool();
            compressTool = new CompressionHelper();
            m_stopwatch = new System.Diagnostics.Stopwatch();
        }

        /// <summary>
        /// Runs a whole upload for InputList and then closes the session. When
        /// bIsViewerToHostBackup is true, the common parent of App.dragDropPath becomes the source
        /// prefix. Otherwise it becomes the destination prefix and the source prefix stays empty,
        /// so Substring on its length keeps the full local path.
        /// </summary>
        public void DoUpload(CArchiveList InputList, bool bIsViewerToHostBackup = true)
        {
            m_InputList = InputList;
            int ret = 1;

            if (bIsViewerToHostBackup)
            {
                m_strSource_parent_path = getParentPath(App.dragDropPath);
                m_strDest_parent_path = "";
            }
            else
            {
                m_strSource_parent_path = "";
                m_strDest_parent_path = getParentPath(App.dragDropPath);
            }

            RPCViewerDnDLog.WriteLogFile("File transfer Drag SourcePath :  " + m_strSource_parent_path);
            RPCViewerDnDLog.WriteLogFile("File transfer Drop DestinationPath :  " + m_strDest_parent_path);

            //To monitor API thread
            MInstance.StartFTLOgAPIDict = new Dictionary<string, Thread>();

            Stopwatch stopwatch = new Stopwatch();

            List<string> FileEnumFilelist = new List<string>();

            long recordCount = 0;
            // Hosts that pass the JSON enumeration version check get the whole selection in one
            // pass through V2H_UploadData, and the count logged later is the file count V2HEnum
            // reports. Other hosts use the batched list exchange below. A stop already requested
            // skips both routes.
            if (MInstance.VersionCheckForSupportJsonEnum() && !App.stopFT)
            {
                recordCount = V2H_UploadData(m_InputList.m_strList);
                UploadStatus();
            }
            else
            {
                if (!App.stopFT)
                {
                    // Init_input_list primes the batch enumerator. calculate_total_progress_info
                    // walks a separate enumerator over the same list, so the total size that
                    // Upload sends is ready before the first batch.
                    m_file_lst_enum.Init_input_list(ref m_InputList);

                    calculate_total_progress_info();

                    // The 100 argument caps each batch; the loop keeps going while GetNextSet
                    // returns a positive value.
                    ret = m_file_lst_enum.GetNextSet(ref FileEnumFilelist, 100);
                    stopwatch.Start();
                    while (ret > 0)
                    {
                        // Each batch replaces the previous one in m_ftList, because Upload and
                        // upload_data read their paths from that field rather than from a
                        // parameter.
                        if (m_ftList != null)
                            m_ftList.Clear();

                        m_ftList.AddRange(FileEnumFilelist);
                        Upload();
                        recordCount = recordCount + FileEnumFilelist.Count();

                        FileEnumFilelist.Clear();
                        // Checked after each batch has gone through Upload, so a stop or abort
                        // takes effect at the next batch boundary.
                        if (UploadStatus())
                        {
                            break;
                        }
                        ret = m_file_lst_enum.GetNextSet(ref FileEnumFilelist, 100);
                    }
                }
            }

            if (stopwatch.IsRunning)
                stopwatch.Stop();

            // Runs after stopped and aborted runs too, so the end-of-export exchange precedes
            // Send47 in every case.
            SendAndWaitForV2HAck();

            MInstance.Send47();

            RPCViewerDnDLog.WriteLogFile("Total item count : " + recordCount.ToString());

            // When the run ended for lack of space, neither the completion line nor the abort line
            // is logged.
            if (!App.abortInsufficientSpace)
            {
                if (!App.abortFT && !App.stopFT && !App.H2VStop)
                {
                    RPCViewerDnDLog.WriteLogFile("File transfer complete");
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("File transfer aborted");
                }
            }
            // Closing drag-and-drop state can throw; the exception is only logged, so DoUpload
            // still returns normally.
            if (App.dragAndDrop || App.CopyAndPaste)
            {
                try
                {
                    MInstance.EndOfDragAndDrop();
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Exception closing After drag drop: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Checks the three global stop flags in a fixed order and returns true at the first match.
        /// A user stop therefore wins over a network abort and shows no error message. Returns
        /// false when no flag is set.
        /// </summary>
        bool UploadStatus()
        {
            if (App.stopFT)
            {
                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation");
                return true;
            }
            if (App.abortFT)
            {
                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                MInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
                return true;
            }
            if (App.H2VStop)
            {
                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                MInstance.UpdateDnDnCnPErrorMessage("File copy aborted.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the send list through V2HEnum using the current parent paths, then starts
        /// m_stopwatch and exports only when V2HSendSelectedList reports data. Returns V2HEnum's
        /// file count even when nothing was exported.
        /// </summary>
        public int V2H_UploadData(List<string> ftList)
        {
            V2HEnum objV2HEnum;

            objV2HEnum = new V2HEnum(m_strSource_parent_path, m_strDest_parent_path, MInstance, this);

            RPCViewerDnDLog.WriteLogFile("###### New V2H Enumeration starts ######");
            bool bData = objV2HEnum.V2HSendSelectedList(ftList);
            RPCViewerDnDLog.WriteLogFile("###### Enumeration Completed - Ready To Send Data ######");
            if (bData)
            {
                m_stopwatch.Start();
                ExportToHost(objV2HEnum.V2HGlobalList);
            }

            return objV2HEnum.nfiles;
        }

        /// <summary>
        /// Sends every path in Filelist in order through upload_file, without the host list
        /// exchange or overwrite prompt that upload_data uses. Afterwards it finishes the export
        /// and returns the socket flags to their idle state.
        /// </summary>
        private void ExportToHost(List<string> Filelist)
        {
            // Rebuilds the dictionary from Filelist, mapping each path to its index. The filter
            // reads the previous V2HFileDict, so paths already in it are left out. A path
            // appearing twice in Filelist makes ToDictionary throw ArgumentException. Example: [a,
            // b] over an empty dictionary gives {a:0, b:1}.
            V2HFileDict = Filelist.Select((x, index) => new { Item = x, Index = index }).Where(pair => !V2HFileDict.ContainsKey(pair.Item)).ToDictionary(pair => pair.Item, pair => pair.Index);
            // The socket flags are set before any chunk goes out. With UDP enabled, the UDP socket
            // is marked busy and the web socket free; otherwise it is the reverse. upload_data and
            // upload_file repeat the same pattern.
            if (App.IsEnableUdpConnection == true)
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

            //For Big packet chunk transfer
            bool bBigChuckTransfer;
            int _bufferSize;

            // Both settings are read once per export and passed down, so every file in the run
            // uses the same acknowledgement scheme and chunk size.
            bBigChuckTransfer = MInstance.VersionCheckForBigChunkTransfer();

            _bufferSize = MInstance.GetBufferSize();

            // AckCounter and AdvancePacketCount go by ref into every upload_file call, so the
            // chunk acknowledgement state carries from one file to the next until the final wait
            // below.
            int AckCounter = 0;
            int AdvancePacketCount = 3;

            for (int i = 0; i < Filelist.Count(); i++)
            {
                if (App.stopFT)
                {
                    break;
                }
                // i goes by ref, but upload_file hands it only to the resume method, which does
                // not change it, so the loop still steps one path at a time.
                upload_file(Filelist[i], ref m_stopwatch, ref i, _bufferSize, bBigChuckTransfer, ref AckCounter, ref AdvancePacketCount);
            }
            // WaitForV2HChuckEndACK is called once more with a zero count before the end-of-export
            // byte, matching the calls made per file during the transfer.
            if (bBigChuckTransfer)
            {
                int Dummy = 0;
                MInstance.WaitForV2HChuckEndACK(0, ref AckCounter, ref Dummy);
            }
            MInstance.WebAPIThreadLaunch("UPLOAD");
            try
            {
                // The end-of-export byte is skipped after a network abort. A failed send is only
                // logged, so the flag reset below still runs.
                if (!App.abortFT)
                {
                    Byte[] QuitDirExport = new Byte[] { 53 };  // finish dir export
                    SocketCommunication.GetInstance.Send(QuitDirExport, 1, false);
                    RPCViewerDnDLog.WriteLogFile("protocol 53 Send");
                }
            }
            catch (Exception)
            {
                RPCViewerDnDLog.WriteLogFile("Could not send Loop Complete to host");
            }
            App.IsUdpSocket1Free = true;
            App.IsWebSocket1Free = false;
        }

        #region Drag and drop V2H ...Parent path calculation
        /// <summary>
        /// Finds the longest folder prefix shared by all '|'-separated paths: it starts from the
        /// first path's parent folder and narrows it through returnCommonString for each path.
        /// Example: 'C:\A\B\f1.txt|C:\A\C\f2.txt' starts at 'C:\A\B\', stays there for the first
        /// path and narrows to 'C:\A\' for the second. A blank prefix stops the loop early. Any
        /// exception returns the prefix reached so far.
        /// </summary>
        string getParentPath(string paths)
        {
            RPCViewerDnDLog.WriteLogFile("total path: " + paths);
            string result = string.Empty;
            try
            {
                string[] arrPath = paths.Split('|');

                if (arrPath.Length > 0)
                {
                    // TrimEnd stops a trailing backslash on a folder from counting, so 'C:\A\B\'
                    // and 'C:\A\B' both yield 'C:\A\'; the +1 keeps the trailing separator.
                    result = arrPath[0].Substring(0, arrPath[0].TrimEnd('\\').LastIndexOf("\\") + 1);

                    foreach (string path in arrPath)
                    {
                        result = returnCommonString(result, path);
                        if (string.IsNullOrEmpty(result.Trim()))
                            break;
                    }
                }
            }
            catch (Exception) { }

            RPCViewerDnDLog.WriteLogFile("Parent path: " + result);
            return result;
        }

        /// <summary>
        /// Drops one trailing folder from string1 at a time until string2 contains it, then returns
        /// it trimmed. The test is Contains, a substring match anywhere in string2, not a prefix
        /// match. Example: 'C:\' against 'D:\x' trims to 'C:', finds no backslash, takes
        /// Substring(0, 0) and returns empty. Blank input on either side also returns empty.
        /// </summary>
        string returnCommonString(string string1, string string2)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(string1.Trim()) && !string.IsNullOrEmpty(string2.Trim()))
            {
                if (!string2.Contains(string1.Trim()))
                {
                    string1 = string1.Substring(0, string1.TrimEnd('\\').LastIndexOf("\\") + 1);
                    result = returnCommonString(string1, string2);
                }
                else
                {
                    return string1.Trim();
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Sends the export end byte. For hosts that pass the version or OS check, it then blocks
        /// for a 4-byte result: zero clears App.V2HPartialTransferFailure and any other value sets
        /// it. Other hosts get the end byte with no reply read. Any exception while sending or
        /// waiting ends the process with exit code 1.
        /// </summary>
        private void SendAndWaitForV2HAck()
        {
            Byte[] ackProtocol = new Byte[] { 41 };  //Export ends//Giving command to wait for the ACK and proceed to exit.
            RPCViewerDnDLog.WriteLogFile("Send 41 - To get the Ack");
            try
            {
                SocketCommunication.GetInstance.Send(ackProtocol, 1, true);
                // The host version is compared as an integer after its dots are removed; for
                // example '7.3.2' becomes 732, which passes. A version string that does not parse
                // throws and leads to the exit path below.
                if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || MainWindow.RPC_FT_H_OSTYPE == 7)  //MAC host will not up the app version
                {
                    RPCViewerDnDLog.WriteLogFile("Waiting for ack from host (V2H)");
                    Byte[] Host_Ack = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref Host_Ack, 4, -1, true);
                    int iHostAck = BitConverter.ToInt32(Host_Ack, 0);
                    RPCViewerDnDLog.WriteLogFile("got ack from host (V2H) : " + iHostAck);
                    if (iHostAck == 0)
                    {
                        // A zero reply covers only the host side. A local read failure recorded
                        // earlier by StartFileTransfer or the resume method is logged here but
                        // does not set the partial failure flag.
                        if (App.V2HReadFailure)
                        {
                            RPCViewerDnDLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                        }
                        App.V2HPartialTransferFailure = false;
                    }
                    else
                    {
                        App.V2HPartialTransferFailure = true;
                        RPCViewerDnDLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully");
                    }
                }
            }
            catch (Exception)
            {
                //Ack not received. Viewer abort handling.
                try
                {
                    Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Walks a second enumerator over m_InputList in steps of up to 1000 items, adding each
        /// step's count and size into m_progress_info. The total size is stored on MInstance, and
        /// Upload sends it to the host after each file list; the count is kept for logging.
        /// </summary>
        public void calculate_total_progress_info()
        {
            FileListEnumerator temp_file_lst_enum = new FileListEnumerator(ref m_InputList);

            long item_size = 0;
            long item_count = 0;
            int ret;

            ret = temp_file_lst_enum.GetNextSetInfo(ref item_count, ref item_size, 1000);

            while (ret > 0)
            {
                m_progress_info.inc_total_files(item_count);
                m_progress_info.add_to_total_size(item_size);
                ret = temp_file_lst_enum.GetNextSetInfo(ref item_count, ref item_size, 1000);
            }


            MInstance.TotalBackupSetSize = m_progress_info.get_total_size();

            TotalFileCountV2H = m_progress_info.get_total_files();

            RPCViewerDnDLog.WriteLogFile("Total item(s) count = " + TotalFileCountV2H);

            RPCViewerDnDLog.WriteLogFile("Total Backup set size = " + MInstance.TotalBackupSetSize);

        }

        /// <summary>
        /// Handles one batch. It sends the list command byte, the batch list, reads the host's
        /// reply, then sends the 8-byte total size, and finally streams the batch with upload_data.
        /// Socket and disposed-object errors go to MInstance.ExecuteWithDelay; its result and ref
        /// arguments decide whether the exchange repeats. Any other exception sets App.abortFT.
        /// upload_data runs after the loop whatever the outcome and stops early on the stop and
        /// abort flags.
        /// </summary>
        public void Upload()
        {
            bool bRetryUpload = false;
            int iRetryCount = 0;

            do
            {
                try
                {
                    // Clearing here means an interrupted earlier attempt cannot leave overwrite
                    // prompts for files the host does not report this time.
                    excludedFileList.Clear();
                    Byte[] FtpCommand = new Byte[] { 60 };
                    SocketCommunication.GetInstance.Send(FtpCommand, 1, false); //To host

                    //send file list
                    if (send_upload_list_info_to_host() == 1)
                    {
                        // The return value is not checked. A host stop reply shows up only through
                        // App.H2VStop, which DoUpload reads through UploadStatus after this batch.
                        get_upload_list_ack();

                        //Send Backup Set Size 
                        Byte[] bckupSetSzb = BitConverter.GetBytes(MInstance.TotalBackupSetSize);
                        // The total size is sent as 8 bytes, after the host's list reply has been
                        // fully read.
                        SocketCommunication.GetInstance.Send(bckupSetSzb, 8, false); //To host

                        RPCViewerDnDLog.WriteLogFile("Total Transffered set Size : [" + MInstance.TotalBackupSetSize + "]");
                    }
                    else
                    {
                        // A stopped list send returns 0. The retry loop ends here, but upload_data
                        // below still runs.
                        break;
                    }

                    bRetryUpload = false;
                    iRetryCount = 0;

                }
                catch (SocketException Ex)
                {
                    MInstance.Connectionestablished = false;
                    int count = iRetryCount;

                    bool bConnected = SocketCommunication.GetInstance.CheckIfConnected();

                    RPCViewerDnDLog.WriteLogFile("@E Upload SocketException : " + Ex.ToString());
                    //Retry connection silenlty
                    if (MInstance.ExecuteWithDelay(ref bRetryUpload, ref iRetryCount))
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (ObjectDisposedException Ex)
                {
                    MInstance.Connectionestablished = false;
                    int count = iRetryCount;

                    bool bConnected = SocketCommunication.GetInstance.CheckIfConnected();

                    RPCViewerDnDLog.WriteLogFile("@E Upload Exception : " + Ex.ToString());
                    //Retry connection silenlty
                    if (MInstance.ExecuteWithDelay(ref bRetryUpload, ref iRetryCount))
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (Exception)
                {
                    App.abortFT = true; //For Report - Connection failure
                    break;
                }
            } while (bRetryUpload);

            upload_data(ref m_stopwatch);
        }

        /// <summary>
        /// Sends the batch description as one stream. It starts with a 4-byte length and the UTF-8
        /// source parent path. Each path follows as a 4-byte length and the UTF-8 path; when
        /// App.CheckForInsufficientSpace is set, each also carries an 8-byte size, a 4-byte text
        /// length and the modification text. A 4-byte 0 ends the list, or -5 when a stop was
        /// requested, in which case the method returns 0 instead of 1.
        /// </summary>
        public int send_upload_list_info_to_host()
        {
            int ret = 1;
            int length = 0;

            if (App.IsHostLinux)
            {
                // Linux hosts get the parent path without a trailing backslash. The trim changes
                // the field itself, so later Substring calls cut one character less: parent
                // 'C:\A\' becomes 'C:\A', and 'C:\A\f.txt' then yields '\f.txt', whose leading
                // backslash the callers strip.
                m_strSource_parent_path = m_strSource_parent_path.TrimEnd('\\');
            }

            // send source parent path to remote PC for relative path calculation
            byte[] sourcePath = Encoding.UTF8.GetBytes(m_strSource_parent_path);
            int len = sourcePath.Length;
            byte[] source_len = BitConverter.GetBytes(len);

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source len: " + len);
            }

            SocketCommunication.GetInstance.Send(source_len, 4, false);
            SocketCommunication.GetInstance.Send(sourcePath, len, false);

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source path: " + m_strSource_parent_path);
            }

            // A stop flag set mid-list ends the loop, and the terminator below then carries -5
            // instead of 0.
            foreach (string fileArchive in m_ftList)
            {
                string itemRelativePath = string.Empty;
                itemRelativePath = fileArchive;

                if (App.stopFT)
                {
                    break;
                }

                // item path
                byte[] itemPath = Encoding.UTF8.GetBytes(itemRelativePath);
                length = itemPath.Length;

                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4, false);
                SocketCommunication.GetInstance.Send(itemPath, length, false);

                // Directory.Exists tells folders from other paths. A folder entry carries the same
                // three fields, filled with size 0 and the text '0', so every record has the same
                // layout. A path that is neither makes FileInfo.Length throw
                // FileNotFoundException, which Upload treats as a general failure and answers by
                // setting App.abortFT.
                if (App.CheckForInsufficientSpace)
                {
                    if (!Directory.Exists(fileArchive))
                    {
                        FileInfo fileInfo = new FileInfo(fileArchive);
                        long fileSize = fileInfo.Length;
                        // Uses the same pattern and invariant culture as get_upload_list_ack and
                        // StartFileTransfer, so text from both sides compares character for
                        // character.
                        string lastModifiedDate = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                        byte[] itemSize = BitConverter.GetBytes(fileSize);
                        byte[] lastModifiedTime = Encoding.UTF8.GetBytes(lastModifiedDate);
                        int lastModifiedLen = lastModifiedTime.Length;

                        byte[] lastModifiedLength = BitConverter.GetBytes(lastModifiedLen);
                        SocketCommunication.GetInstance.Send(itemSize, 8, false);

                        SocketCommunication.GetInstance.Send(lastModifiedLength, 4, false);
                        SocketCommunication.GetInstance.Send(lastModifiedTime, lastModifiedLen, false);
                    }
                    else
                    {
                        Int64 fileSize = 0;
                        string lastModifiedDate = "0";

                        byte[] itemSize = BitConverter.GetBytes(fileSize);
                        byte[] lastModifiedTime = Encoding.UTF8.GetBytes(lastModifiedDate);
                        int lastModifiedLen = lastModifiedTime.Length;

                        byte[] lastModifiedLength = BitConverter.GetBytes(lastModifiedLen);
                        SocketCommunication.GetInstance.Send(itemSize, 8, false);

                        SocketCommunication.GetInstance.Send(lastModifiedLength, 4, false);
                        SocketCommunication.GetInstance.Send(lastModifiedTime, lastModifiedLen, false);
                    }
                }
            }
            if (!App.stopFT)
            {
                length = 0;
            }
            else
            {
                length = -5;
                ret = 0;
            }

            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4, false);
            return ret;
        }

        /// <summary>
        /// Reads 4-byte command codes until code 19 arrives. Code 18 carries records, each a 4-byte
        /// name length, UTF-8 name, 8-byte size, 4-byte text length and modification text, ending
        /// at a length of 0 or less. Code 48 is only logged, and other codes are read past. After
        /// 19, MInstance.ReceiveSpaceDetails runs. Returns 1, or 0 when a -5 length arrives.
        /// </summary>
        public int get_upload_list_ack()
        {
            RPCViewerDnDLog.WriteLogFile("get_upload_list_ack - start");
            int ret = 1;
            int iCommandType;
            do
            {
                iCommandType = -1;

                Byte[] Command_type = new Byte[4];
                SocketCommunication.GetInstance.Receive(ref Command_type, 4, 0, false);
                iCommandType = BitConverter.ToInt32(Command_type, 0);
                RPCViewerDnDLog.WriteLogFile("Ack type : [" + iCommandType + "]");
                switch (iCommandType)
                {
                    case 18:
                        {
                            // Each 18 reply starts both lists afresh, so only the latest reply
                            // decides which files are prompted or skipped.
                            excludedFileList.Clear();
                            skipFileListV2H.Clear();

                            int length = 0;

                            Byte[] reply_length = new Byte[4];

                            do
                            {
                                SocketCommunication.GetInstance.Receive(ref reply_length, 4, 0, false);
                                length = BitConverter.ToInt32(reply_length, 0);

                                // A length of -5 where a name length is expected is the host's
                                // stop marker; App.H2VStop then makes UploadStatus end the batch
                                // loop in DoUpload.
                                if (length == -5)
                                {
                                    App.H2VStop = true;
                                    ret = 0; // It does not wait for the end command in get_upload_list_ack() of V2H, yet it's needed to update the state
                                    return ret;
                                }

                                if (length > 0)
                                {
                                    byte[] exclude_filelist = new byte[length];
                                    SocketCommunication.GetInstance.Receive(ref exclude_filelist, length, 0, false);

                                    string filename = Encoding.UTF8.GetString(exclude_filelist, 0, length);
                                    // The host's name is passed through MInstance.WindowsPath
                                    // before lookup, because the dictionaries are keyed by the
                                    // local paths that upload_data reads from m_ftList.
                                    filename = MInstance.WindowsPath(filename);
                                    byte[] file_len_b = new byte[8];
                                    SocketCommunication.GetInstance.Receive(ref file_len_b, 8, 0, false);
                                    long filesize = BitConverter.ToInt64(file_len_b, 0);

                                    byte[] lastModifiedLengthb = new byte[4];
                                    SocketCommunication.GetInstance.Receive(ref lastModifiedLengthb, 4, 0, false);
                                    int modifiedLength = BitConverter.ToInt32(lastModifiedLengthb, 0);

                                    byte[] lastModifiedTimeHost = new byte[modifiedLength];
                                    SocketCommunication.GetInstance.Receive(ref lastModifiedTimeHost, modifiedLength, 0, false);
                                    string lastModifiedDateHost = Encoding.UTF8.GetString(lastModifiedTimeHost, 0, modifiedLength);

                                    // Folders are read past without being recorded. For a file,
                                    // equal size and equal modification text put the path in
                                    // skipFileListV2H, while any difference, or a failure reading
                                    // the local file, puts it in excludedFileList. Example: the
                                    // same size but times one second apart means the user is asked
                                    // before overwriting.
                                    if (!Directory.Exists(filename))
                                    {
                                        try
                                        {
                                            FileInfo fileInfo = new FileInfo(filename);
                                            long fileSize = fileInfo.Length;
                                            string lastModifiedDateHostViewer = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                            if ((fileSize == filesize) && (lastModifiedDateHostViewer.Trim() == lastModifiedDateHost.Trim()))
                                            {
                                                if (!skipFileListV2H.ContainsKey(filename))
                                                {
                                                    skipFileListV2H.Add(filename, true);
                                                }
                                            }
                                            else
                                            {
                                                if (!excludedFileList.ContainsKey(filename))
                                                {
                                                    excludedFileList.Add(filename, true);
                                                }
                                            }
                                        }
                                        catch (Exception Ex)
                                        {
                                            if (!excludedFileList.ContainsKey(filename))
                                            {
                                                excludedFileList.Add(filename, true);
                                            }
                                            RPCViewerDnDLog.WriteLogFile("exception comparing files: " + Ex.ToString());
                                        }
                                    }



                                }
                            }
                            while (length > 0);
                            break;
                        }
                    case 48:
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("Received RPC_FT_CMD_SKIPITEM!!");
                        }
                        //file skipped
                        break;
                    // Code 19 leaves the switch, and the do-while test then ends the read loop.
                    case 19:
                        //get ack end
                        RPCViewerDnDLog.WriteLogFile("Received RPC_FT_CMD_UPLOAD_ACK_END!!");
                        break;

                }
            }
            while (iCommandType != 19);

            // Reached only when the reply ended with code 19; the -5 path returns earlier without
            // calling it.
            MInstance.ReceiveSpaceDetails();

            return ret;
        }

        #region V2H dragAndDrop
        /// <summary>
        /// Streams the current m_ftList batch. Folders are created on the host through
        /// RemoteNewFolderForAsync. A file is checked against excludedFileList for an overwrite
        /// prompt and skipFileListV2H for a silent skip, then sent by upload_file. Afterwards the
        /// method collects the remaining chunk acknowledgements, sends the end-of-export byte
        /// unless aborted, and resets the socket flags, as ExportToHost does.
        /// </summary>
        public void upload_data(ref Stopwatch stopwatch)
        {
            RPCViewerDnDLog.WriteLogFile("Starting FT for DnD");
            RPCViewerDnDLog.WriteLogFile("Count = " + m_ftList.Count);

            // The list is reversed and then walked from its last index down, so items go out in
            // their original order while each index points into the reversed list. Example: [a, b,
            // c] becomes [c, b, a], and indexes 2, 1, 0 visit a, b, c, so V2HFileDict records a:2,
            // b:1, c:0.
            m_ftList.Reverse();

            if (App.IsEnableUdpConnection == true)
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


            //For Big packet chunk transfer
            bool bBigChuckTransfer;
            int _bufferSize;

            bBigChuckTransfer = MInstance.VersionCheckForBigChunkTransfer();

            _bufferSize = MInstance.GetBufferSize();

            int AckCounter = 0;
            int AdvancePacketCount = 3;

            int item = m_ftList.Count - 1;
            while (item >= 0)
            {
                // Only the first index seen for a path is kept; a path already added by
                // ExportToHost or an earlier batch keeps its old index.
                if (!V2HFileDict.ContainsKey(m_ftList[item]))
                {
                    V2HFileDict.Add(m_ftList[item], item);
                }

                if (Directory.Exists(m_ftList[item]))
                {
                    // Outstanding big-chunk acknowledgements are waited for before the folder
                    // command, whose 4-byte status reply is read right after it.
                    if (bBigChuckTransfer)
                    {
                        int Dummy = 0;
                        MInstance.WaitForV2HChuckEndACK(0, ref AckCounter, ref Dummy);
                    }
                    // Folder creation is skipped only for a Mac host that fails both the
                    // acknowledgement-fix version check and the OS type test; every other host
                    // gets the command.
                    if (!App.ISHostMAC || (App.ISHostMAC && MainWindow.VersionCheckForAckFix() >= 0 || MainWindow.RPC_FT_H_OSTYPE == 7))
                    {
                        bool bRetryUpload = false;
                        int iRetryCount = 0;

                        do
                        {
                            try
                            {
                                // The folder name sent is the path after the source parent prefix,
                                // with leading backslashes removed. Example: parent 'C:\A\' and
                                // folder 'C:\A\B\C' send 'B\C'. With an empty parent, the full
                                // local path is sent.
                                string strPartialName = m_ftList[item].Substring(m_strSource_parent_path.Length); ;
                                string TempITem = string.Empty;

                                RPCViewerDnDLog.WriteLogFile("strPartialName = " + strPartialName);
                                if (strPartialName.StartsWith("\\"))
                                {
                                    strPartialName = strPartialName.TrimStart('\\');
                                }

                                TempITem = strPartialName;

                                RPCViewerDnDLog.WriteLogFile("TempITem = " + TempITem);

                                // A refusal from the host is only logged and the batch carries on,
                                // whereas an exception goes to the retry handler below.
                                if (!RemoteNewFolderForAsync(TempITem))
                                {
                                    RPCViewerDnDLog.WriteLogFile("Creating folder at " + TempITem + " failed");
                                } //We do this so that directories that are empty also get created on remote PC
                                bRetryUpload = false;
                                iRetryCount = 0;

                            }
                            catch (Exception Ex)
                            {
                                MInstance.Connectionestablished = false;

                                bool bConnected = SocketCommunication.GetInstance.CheckIfConnected();

                                RPCViewerDnDLog.WriteLogFile("@E upload_dataForDragAndDrop Exception : " + Ex.ToString());
                                RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + bConnected);

                                //Retry connection silenlty
                                if (MInstance.ExecuteWithDelay(ref bRetryUpload, ref iRetryCount))
                                {
                                    break;
                                }
                            }
                        } while (bRetryUpload);

                        // Stop and abort are checked after each folder, so the batch ends as soon
                        // as either flag is set.
                        if (App.stopFT)
                        {
                            break;
                        }
                        if (App.abortFT)
                        { //this flag will be set to false only if after retry the connection is established, then upload is resumed
                            break;
                        }
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("Connected MAC host machine : Ignoring Empty / Access denied folder creation");
                    }
                }
                else
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("File: " + m_ftList[item]);
                    }

                    // bOverride starts true, so new files and files the host did not report are
                    // sent without asking.
                    bool bOverride = true;
                    if (File.Exists(m_ftList[item])) //Override for remote PC
                    {
                        bool bVal = false;
                        // TryGetValue leaves bVal false for paths not in the list, so only
                        // host-reported conflicts reach the prompt.
                        excludedFileList.TryGetValue(m_ftList[item], out bVal);

                        if (bVal)
                        {
                            if (!isRemAllChkdForOvrride_VTH)
                            {
                                // Dispatcher.Invoke runs the prompt on the UI thread and waits for
                                // it, so bOverride is settled before the send decision below. The
                                // dialog writes isRemAllChkdForOvrride_VTH by ref, and the stored
                                // answer then serves later conflicts.
                                MInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate ()
                                {
                                    if (!MessageBoxPopup.ShowMsgBoxWithRemAll(null, m_ftList[item] + " exists in Remote Computer. Do you want to overwrite the existing file?", ref isRemAllChkdForOvrride_VTH, 3, "RemotePC"))
                                    {
                                        remDlgResultForOvrride_VTH = false;
                                        bOverride = false;
                                    }
                                    else
                                    {
                                        remDlgResultForOvrride_VTH = true;
                                    }
                                }));
                            }
                            else
                            {
                                bOverride = remDlgResultForOvrride_VTH;
                            }
                        }

                        // A match in the skip list cancels the send, whatever bOverride was.
                        bVal = false;
                        skipFileListV2H.TryGetValue(m_ftList[item], out bVal);

                        if (bVal)
                        {
                            bOverride = false;
                        }

                    }
                    if (bOverride && !App.stopFT)
                    {
                        upload_file(m_ftList[item], ref stopwatch, ref item, _bufferSize, bBigChuckTransfer, ref AckCounter, ref AdvancePacketCount);
                    }
                    // Stop and abort are checked after every file, so the rest of the batch is
                    // left unsent once either is set.
                    if (App.stopFT || App.abortFT)
                    {
                        break;
                    }
                }
                item--;
            }
            // Same closing sequence as ExportToHost: a final acknowledgement wait, the web API
            // launch, the end-of-export byte unless aborted, then the flag reset.
            if (bBigChuckTransfer)
            {
                int CountZero = 0;
                MInstance.WaitForV2HChuckEndACK(0, ref AckCounter, ref CountZero);
            }
            MInstance.WebAPIThreadLaunch("UPLOAD");
            try
            {
                if (!App.abortFT)
                {
                    Byte[] QuitDirExport = new Byte[] { 53 };  // finish dir export
                    SocketCommunication.GetInstance.Send(QuitDirExport, 1, false);
                    RPCViewerDnDLog.WriteLogFile("protocol 53 Send ");
                }
            }
            catch (Exception)
            {
                RPCViewerDnDLog.WriteLogFile("Could not send Loop Complete to host");
            }
            App.IsUdpSocket1Free = true;
            App.IsWebSocket1Free = false;
        }

        /// <summary>
        /// Sends one file, retrying until an attempt succeeds or ExecuteWithDelay gives up. The
        /// first attempt sends command 17 and calls StartFileTransfer. If that returns false after
        /// a transport switch, the path is kept as the resume target, byte 172 goes to the host,
        /// its 4-byte reply is awaited, and the loop repeats. On a repeat, the file resumes with
        /// command 35 if its size and modification text still match m_Size and m_strLMD; otherwise
        /// it is sent again from the start. When App.abortFT is already set nothing is sent, but
        /// the web API thread is still launched.
        /// </summary>
        public void upload_file(string strPath, ref Stopwatch stopwatch, ref int item, int _bufferSize, bool bBigChuckTransfer, ref int AckCounter, ref int AdvancePacketCount)
        {
            bool bRetryUpload;
            int iRetryCount;

            // A pending UDP switch request is applied before this file starts: outstanding chunk
            // acknowledgements are collected, the request flag is cleared and UDP is marked as the
            // busy socket.
            if (App.bSwitchToUdp)
            {
                if (bBigChuckTransfer)
                {
                    int Dummy = 0;
                    MInstance.WaitForV2HChuckEndACK(0, ref AckCounter, ref Dummy);
                }
                App.bSwitchToUdp = false;

                App.IsEnableUdpConnection = true;
                App.IsUdpConnection = true;
                App.IsUdpSocket1Free = false;
                App.IsWebSocket1Free = true;
                RPCViewerDnDLog.WriteLogFile("Switch to UDP upload file 1");
            }

            bRetryUpload = false;
            iRetryCount = 0;
            if (!App.abortFT)
            {
                iRetryCount = 0;

                do
                {
                    try
                    {
                        App.CheckIsUdpConnection();

                        bool bIsOperationSuccess = true;

                        // bRetryUpload is true only on a repeat pass. A repeat with an empty
                        // resume path leaves bIsOperationSuccess true and ends the loop without
                        // sending anything.
                        if (bRetryUpload)
                        {
                            if (strResumeFilePath != string.Empty)
                            {
                                // The file is read again for the check; a file deleted in the
                                // meantime throws FileNotFoundException, which the general handler
                                // below receives.
                                FileInfo fileInfo = new FileInfo(strResumeFilePath);
                                long fileSize = fileInfo.Length;
                                string lastModifiedDate = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                // Example: a file recorded at 120000 bytes that now holds 120500
                                // bytes fails this check and is sent again from the start.
                                if ((m_strLMD == lastModifiedDate) && (m_Size == fileSize))
                                {
                                    Byte[] FtpCommand = new Byte[] { 35 }; //  35- send Resume Command
                                    RPCViewerDnDLog.WriteLogFile("Sending 35 Protocol with resume ");
                                    SocketCommunication.GetInstance.Send(FtpCommand, 1, true);                    // Protocol

                                    if (!stopwatch.IsRunning)
                                    {
                                        stopwatch.Start();
                                    }

                                    bIsOperationSuccess = InitiateResumeBackupV2H(ref stopwatch, ref item, _bufferSize, bBigChuckTransfer, ref AckCounter, ref AdvancePacketCount);
                                }
                                else
                                {
                                    RPCViewerDnDLog.WriteLogFile(strResumeFilePath + " was changed at the Viewer.");
                                    //if file changed during resume handle sending fresh backup for the file
                                    Byte[] FtpCommand = new Byte[] { 17 }; //  17- send file Command
                                    RPCViewerDnDLog.WriteLogFile("Sending 17 Protocol with resume ");
                                    SocketCommunication.GetInstance.Send(FtpCommand, 1, true);                    // Protocol

                                    strResumeFilePath = string.Empty;
                                    bIsOperationSuccess = StartFileTransfer(strPath, ref stopwatch, _bufferSize, bBigChuckTransfer, ref AckCounter, ref AdvancePacketCount);
                                }
                            }
                        }
                        else
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("Sending 17 Protocol");
                            }
                            Byte[] FtpCommand = new Byte[] { 17 }; //  17- send file Command
                            SocketCommunication.GetInstance.Send(FtpCommand, 1, true);                    // Protocol
                            strResumeFilePath = string.Empty;
                            bIsOperationSuccess = StartFileTransfer(strPath, ref stopwatch, _bufferSize, bBigChuckTransfer, ref AckCounter, ref AdvancePacketCount);
                        }

                        // A false result means StartFileTransfer or the resume method stopped for
                        // a transport switch or an unexpected resume error. The flags then mark
                        // UDP busy and the path is kept so the next pass resumes it.
                        if (bIsOperationSuccess)
                        {
                            bRetryUpload = false;
                            iRetryCount = 0;
                        }
                        else
                        {
                            bRetryUpload = true;

                            App.IsEnableUdpConnection = true;
                            App.IsUdpConnection = true;
                            App.IsUdpSocket1Free = false;
                            App.IsWebSocket1Free = true;

                            strResumeFilePath = strPath;

                            Thread.Sleep(100);
                            RPCViewerDnDLog.WriteLogFile("Switch to UDP upload file con 0 2");

                            // The host must answer the switch with 4 bytes before the next pass
                            // sends its command; the reply value is not inspected.
                            Byte[] FtpCommand = new Byte[] { 172 };
                            SocketCommunication.GetInstance.Send(FtpCommand, 1, false); // to host
                            Byte[] Host_Ack = new byte[4];
                            RPCViewerDnDLog.WriteLogFile("Waiting for ack from host (V2H) switch to udp");
                            SocketCommunication.GetInstance.Receive(ref Host_Ack, 4, -1, false);
                            RPCViewerDnDLog.WriteLogFile("Received for ack from host (V2H) switch to udp");
                        }

                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception Ex)
                    {
                        // On any other exception, the path becomes the resume target and the timer
                        // stops. ExecuteWithDelay returns true to give up, and it receives
                        // bRetryUpload by ref, so it also decides whether another pass follows.
                        strResumeFilePath = strPath; //to ensure resume after reconnect

                        if (stopwatch.IsRunning)
                        {
                            stopwatch.Stop();
                        }

                        MInstance.Connectionestablished = false;
                        //Retry connection silenlty
                        if (MInstance.ExecuteWithDelay(ref bRetryUpload, ref iRetryCount))
                        {
                            break;
                        }
                        RPCViewerDnDLog.WriteLogFile("ResumeFile backup filepath " + strResumeFilePath);
                        bool bConnected = SocketCommunication.GetInstance.CheckIfConnected();

                        RPCViewerDnDLog.WriteLogFile("@E upload_file Exception : " + Ex.ToString());
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + bConnected);
                        }
                    }
                } while (bRetryUpload);
            }
            //Web API
            MInstance.WebAPIThreadLaunch("UPLOAD", 1000);
        }

        /// <summary>
        /// Asks the host to create one folder. It sends a command byte chosen by host version, a
        /// 4-byte path length and the UTF-8 path, then blocks for a 4-byte status. Status 11
        /// returns true; any other value is logged and returns false. Socket errors are not caught
        /// here and reach the caller's retry loop.
        /// </summary>
        public bool RemoteNewFolderForAsync(string folderName)
        {
            Byte[] FtpCommand = new Byte[1];

            if (MainWindow.VersionCheckForAckFix() >= 0)
            {
                FtpCommand[0] = 1;  //  create new folder, handled the same way as protocol 62
            }
            else
            {
                FtpCommand[0] = 62;  //  create new folder for older hosts
            }


            byte[] remote_folder_pathinfo = Encoding.UTF8.GetBytes(folderName);
            // The length sent is the UTF-8 byte count, which differs from folderName.Length for
            // non-ASCII names; for example 'é' is one character but two bytes.
            int remotepath_len = remote_folder_pathinfo.Length;

            SocketCommunication.GetInstance.Send(FtpCommand, 1, true);  // Protocol
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(remotepath_len), 4, true);  // Path Length Info
            SocketCommunication.GetInstance.Send(remote_folder_pathinfo, remotepath_len, true); // Path Info

            byte[] remote_folder_status = new byte[4];
            SocketCommunication.GetInstance.Receive(ref remote_folder_status, 4, 0, true);
            int iSucceeded = BitConverter.ToInt32(remote_folder_status, 0);

            if (iSucceeded == 11)
            {
                return true;
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("Folder creation failed : " + folderName);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Sends one file from the start. It sends a header (4-byte path length, UTF-8 path, 8-byte
        /// size and, for Linux hosts, the modification text), then the contents chunk by chunk,
        /// then a 4-byte completion code of 0, or -5 when stopped. Returns true when the file was
        /// sent, was empty or hit a read error. Returns false when a transport switch interrupts
        /// it, after -50 has been sent in place of a chunk. Other exceptions are recorded as
        /// ABORTED in App.JsonArray and rethrown to upload_file.
        /// </summary>
        private bool StartFileTransfer(string strSourceFilePath, ref Stopwatch stopwatch, int _bufferSize, bool bBigChuckTransfer, ref int AckCounter, ref int AdvancePacketCount)
        {
            // bRetryUpload is the success result. It starts true and is cleared only for a
            // transport switch or in the general exception handler, and the finally block writes
            // its record only while it is true.
            bool bRetryUpload = true;
            bool bExclude = false;
            int iTotalBytesTransfer = 0;
            V2Htransfer_size = 0;
            int count = 0;
            string strDestinationFilePath = string.Empty;


            // Outside drag-and-drop and copy-and-paste modes, the host path is the destination
            // parent plus the part after the source parent. Example: source parent 'C:\A\', file
            // 'C:\A\B\f.txt' and destination parent 'D:\Out' give 'D:\Out\B\f.txt'. In those
            // modes, the full local path is sent unchanged.
            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
            {
                string strPartialName = strSourceFilePath.Substring(m_strSource_parent_path.Length);

                if (strPartialName.StartsWith("\\"))
                {
                    strPartialName = strPartialName.TrimStart('\\');
                }

                if (m_strDest_parent_path.EndsWith("\\"))
                {
                    strDestinationFilePath = m_strDest_parent_path + strPartialName;
                }
                else
                {
                    strDestinationFilePath = m_strDest_parent_path + "\\" + strPartialName;
                }
            }
            else
            {
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("DnD path: " + strSourceFilePath);
                }
                strDestinationFilePath = strSourceFilePath;
            }

            string extn = Path.GetExtension(strSourceFilePath);
            // Files whose extension appears in EXCLUDE_EXTN followed by '|' go through the sender
            // without compression; all others are compressed.
            bExclude = RPCConstants.EXCLUDE_EXTN.Contains(extn + "|");


            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile(" strSourceFilePath for FileInfo :  " + strSourceFilePath);
            }
            FileInfo fileInfo = new FileInfo(strSourceFilePath);
            long fileSize = fileInfo.Length;
            // The size and modification text are saved to m_Size and m_strLMD before any data goes
            // out, so a later resume can tell whether the file changed since this attempt began.
            long iTotalBytesTransfer1 = m_Size = fileSize;
            string lastModifiedDate = m_strLMD = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // send the path length and item name to the Remote PC.
            byte[] Itempath = Encoding.UTF8.GetBytes(strDestinationFilePath);
            int Itempath_len = Itempath.Length;
            byte[] Req_Path_length = BitConverter.GetBytes(Itempath_len);

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("V2H FilePath : " + strDestinationFilePath);
            }

            // send the file size 
            byte[] FileSize = BitConverter.GetBytes(fileSize);

            //to get the LMD info in viewer
            byte[] lastModifiedTime = Encoding.UTF8.GetBytes(lastModifiedDate);
            int lastModifiedLen = lastModifiedTime.Length;
            byte[] lastModifiedLength = BitConverter.GetBytes(lastModifiedLen);

            try
            {
                int iIsVersionCheckForAckFix = MainWindow.VersionCheckForAckFix();
                bool bIsVersionCheckForAckAfter25Chunk = MInstance.VersionCheckForAckAfter25Chunk();
                int iAck = 1;
                Stopwatch bigStopWatch = new Stopwatch();

                // FileShare.ReadWrite does not block other processes from reading or writing the
                // file during the send. The first chunk is read before the header goes out, and a
                // failed read simply becomes length 0.
                FileStream fileStream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The buffer is one chunk long, or the whole file if smaller. Example: a 10-byte
                // file with a 51200-byte chunk size gets a 10-byte array, and the first read takes
                // the whole file.
                long FileContentsLength = Math.Min(_bufferSize, fileStream.Length);
                byte[] FileContents = new byte[FileContentsLength];
                int readlen = 0;
                int FileContentsLen1 = (int)FileContentsLength;

                try
                {
                    readlen = fileStream.Read(FileContents, 0, FileContentsLen1);
                }
                catch (Exception)
                {
                    readlen = 0;
                }

                SocketCommunication.GetInstance.Send(Req_Path_length, 4, true);
                SocketCommunication.GetInstance.Send(Itempath, Itempath_len, true);
                SocketCommunication.GetInstance.Send(FileSize, 8, true);

                if (App.IsHostLinux) //send LMD info for browse
                {
                    SocketCommunication.GetInstance.Send(lastModifiedLength, 4, true);
                    SocketCommunication.GetInstance.Send(lastModifiedTime, lastModifiedLen, true);
                }

                // A zero-length first read, from an empty file or a failed read, is reported as a
                // single 0 length right after the header and counts as success.
                if (readlen == 0)
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4, true);
                    fileStream.Dispose();
                    return bRetryUpload;
                }

                stopwatch.Start();

                while (readlen > 0)
                {
                    if (App.stopFT)
                    {
                        break;
                    }

                    // A requested transport switch interrupts the file between chunks. Outstanding
                    // acknowledgements are collected, -50 goes out where the next chunk length
                    // would, and the false result tells upload_file to switch and resume.
                    if (MainWindow.SwichToUdpCheck())
                    {
                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckEndACK(count, ref AckCounter, ref iAck);
                        }
                        Byte[] StopNotification = BitConverter.GetBytes(-50);
                        SocketCommunication.GetInstance.Send(StopNotification, 4, true);

                        RPCViewerDnDLog.WriteLogFile("V2H StartFileTransfer -50 Len Sent");

                        fileStream.Dispose();
                        bRetryUpload = false;
                        RPCViewerDnDLog.WriteLogFile("Switching To UDP From TCP [ SwitchToUDP = True ]");

                        return false;
                    }

                    // compress the file contents
                    if (!bExclude)
                    {
                        // The send helpers zero the buffer after sending, and the next Read
                        // refills it, so one array serves every full chunk.
                        SendChunkForProcessingWithCompression(FileContents, FileContents.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(FileContents, FileContents.Length);
                    }

                    count = count + 1;
                    iTotalBytesTransfer = iTotalBytesTransfer + readlen;
                    // V2Htransfer_size mirrors the running total, so a resume after a switch
                    // continues counting from the bytes already sent.
                    V2Htransfer_size = iTotalBytesTransfer;

                    //For Big packet chunk transfer
                    if (bBigChuckTransfer)
                    {
                        AckCounter++;

                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + count + ", AckCounter : " + AckCounter);
                        }
                    }

                    // Only the first chunk can arrive here short, meaning the whole file fit in
                    // one buffer; after its acknowledgement step the loop ends. Example: a
                    // 30000-byte file with a 51200-byte chunk size goes out as one chunk with
                    // count 1.
                    if (readlen < _bufferSize)
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("File less than 50KB");
                        }

                        // Acknowledgement pacing, repeated after every chunk. Big-chunk hosts go
                        // through WaitForV2HChuckACK with the shared counters. Otherwise, for
                        // hosts passing the acknowledgement-fix check, one byte is read after each
                        // chunk, or only after every 25th chunk (counts 25, 50, 75 …) when the
                        // 25-chunk check passes. For remaining hosts, nothing is read.
                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck);
                        }
                        else if (iIsVersionCheckForAckFix >= 0)
                        {
                            if (bIsVersionCheckForAckAfter25Chunk)
                            {
                                if (count % 25 == 0)
                                {
                                    byte[] Ack_Reply = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                    if (App.TestingLogEnable)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                    }
                                }
                            }
                            else
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                            }
                        }
                        break;
                    }

                    // A read failure mid-file becomes length 0. That ends the loop with completion
                    // code 0 but fewer bytes than the size, so the finally block records ABORTED.
                    try
                    {
                        readlen = fileStream.Read(FileContents, 0, FileContentsLen1);
                    }
                    catch (Exception)
                    {
                        readlen = 0;
                    }

                    // A short non-empty read is the last piece. It is copied into an array of
                    // exactly that length, since the helpers send the whole array they receive.
                    // The previous chunk's acknowledgement step runs before this piece is sent,
                    // and another runs after it.
                    if (readlen < _bufferSize && readlen > 0)
                    {
                        byte[] FileContents1 = new byte[readlen];
                        int i;
                        for (i = 0; i < readlen; i++)
                        {
                            FileContents1[i] = FileContents[i];
                        }

                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck);
                        }
                        else if (iIsVersionCheckForAckFix >= 0)
                        {
                            if (bIsVersionCheckForAckAfter25Chunk)
                            {
                                if (count % 25 == 0)
                                {
                                    byte[] Ack_Reply = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                    if (App.TestingLogEnable)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                    }
                                }
                            }
                            else
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                            }
                        }


                        // Stop is checked between the previous acknowledgement and this last
                        // piece, so a stop here leaves the piece unsent and the completion code
                        // becomes -5.
                        if (App.stopFT)
                        {
                            break;
                        }

                        if (!bExclude)
                        {
                            SendChunkForProcessingWithCompression(FileContents1, FileContents1.Length);       // send data
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(FileContents1, FileContents1.Length);       // send data
                        }

                        count = count + 1;
                        iTotalBytesTransfer = iTotalBytesTransfer + readlen;
                        V2Htransfer_size = iTotalBytesTransfer;

                        //For Big packet chunk transfer
                        if (bBigChuckTransfer)
                        {
                            AckCounter++;

                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + count + ", AckCounter : " + AckCounter);
                            }
                        }

                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck);
                        }
                        else if (iIsVersionCheckForAckFix >= 0)
                        {
                            if (bIsVersionCheckForAckAfter25Chunk)
                            {
                                if (count % 25 == 0)
                                {
                                    byte[] Ack_Reply = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                    if (App.TestingLogEnable)
                                    {
                                        RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                    }
                                }
                            }
                            else
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                            }
                        }
                        break;
                    }

                    // A full read: acknowledge the chunk just sent, then loop to send the new
                    // contents. Example with a 51200-byte chunk size and a 120000-byte file: chunk
                    // 1 is sent, 51200 read and acknowledged; chunk 2 is sent, 17600 read as the
                    // last piece; the piece goes out as chunk 3, and the total of 120000 matches
                    // the size.
                    if (bBigChuckTransfer)
                    {
                        MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck);
                    }
                    else if (iIsVersionCheckForAckFix >= 0)
                    {
                        //receive ack only for 50KB packet not for last packet

                        if (bIsVersionCheckForAckAfter25Chunk)
                        {
                            if (count % 25 == 0)
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                if (App.TestingLogEnable)
                                {
                                    RPCViewerDnDLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received");
                                }
                            }
                        }
                        else
                        {
                            byte[] Ack_Reply = new byte[1];
                            SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                        }
                    }
                }

                stopwatch.Stop();
                fileStream.Dispose();

                // The stop flag is read once, so the completion code and the abort exchange below
                // agree even if the flag changes in between.
                bool bIsStopped = App.stopFT;

                int iTransferCompleteCode = 0;
                if (bIsStopped)
                {
                    iTransferCompleteCode = -5; //For Quit commans
                    RPCViewerDnDLog.WriteLogFile("Upload Stopped by Host - StartFileTransfer() - Send [-5]");
                    if (bBigChuckTransfer)
                    {
                        MInstance.WaitForV2HChuckEndACK(count, ref AckCounter, ref iAck);
                    }
                }

                byte[] TransferCompleteCode = BitConverter.GetBytes(iTransferCompleteCode);
                SocketCommunication.GetInstance.Send(TransferCompleteCode, 4, true);

                try
                {
                    // After a stop over UDP, byte 172 goes to the host and its 4-byte reply is
                    // read and logged. A failure here is only logged and does not change the
                    // result.
                    if (bIsStopped && App.IsUdpConnection)
                    {
                        byte[] IsAbortSent = new byte[1];
                        IsAbortSent[0] = 172;
                        SocketCommunication.GetInstance.Send(IsAbortSent, 1, true); // to host
                        byte[] AbortAck = new byte[4];
                        RPCViewerDnDLog.WriteLogFile("Waiting for abort ack from host");
                        SocketCommunication.GetInstance.Receive(ref AbortAck, 4, 0, true);
                        int AbortAckDup = BitConverter.ToInt32(AbortAck, 0);
                        RPCViewerDnDLog.WriteLogFile("got abort ack from host ack : " + AbortAckDup);
                    }
                }
                catch (Exception Ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Start Transfer Abort : " + Ex);
                }

                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("Upload Finished");
                }

            } // end of try
            catch (UnauthorizedAccessException ex)
            {
                // Access and I/O errors mark a local read failure for the final acknowledgement
                // log, then send a 0 length and return true, so upload_file moves on to the next
                // file. The finally block still writes a record, usually ABORTED because fewer
                // bytes than the size were sent.
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file, error: " + ex.ToString());
                byte[] TransferCompleteCode = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(TransferCompleteCode, 4, true);

                return bRetryUpload;
            }
            catch (IOException ex)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("System.IO.IOException - when trying to fetch file, error: " + ex.ToString());
                byte[] TransferCompleteCode = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(TransferCompleteCode, 4, true);

                return bRetryUpload;
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("File Aborted [ StartFileTransfer Catch ] - Adding To Web API LOG App.Json");
                }
                // Any other exception is recorded as ABORTED with the bytes sent so far and then
                // rethrown. Clearing bRetryUpload keeps the finally block from adding a second
                // record.
                bRetryUpload = false; // if any acknowledgement fails, dont retry
                FileDetails ObjFileDetails = new FileDetails();
                ObjFileDetails.file_name = strSourceFilePath.Substring(strSourceFilePath.LastIndexOf('\\') + 1);
                ObjFileDetails.file_size = SizeConvertor(iTotalBytesTransfer1.ToString());
                ObjFileDetails.transferred_size = SizeConvertor(iTotalBytesTransfer.ToString());
                ObjFileDetails.transfer_type = "UPLOAD";
                ObjFileDetails.viewer_type = "1";
                ObjFileDetails.host_name = App.decodedhostdesc;
                ObjFileDetails.machine_id = App.MACID;
                ObjFileDetails.transfer_status = "ABORTED";
                V2Htransfer_size = 0;
                ObjFileDetails.host_ip = App.HostPublicIP;
                ObjFileDetails.viewer_name = App.ViewerHostDec;
                if (App.connType == 1 || App.connType == 3)
                {
                    ObjFileDetails.viewer_ip = App.ViewerLocalIP;
                }
                else
                {
                    ObjFileDetails.viewer_ip = App.ViewerPublicIP;
                }

                string data = JsonConvert.SerializeObject(ObjFileDetails);
                // A record identical to one already in App.JsonArray is not added again.
                if (!(App.JsonArray.Contains(data)))
                {
                    App.JsonArray.Add(data);
                }
                RPCViewerDnDLog.WriteLogFile("@E Exception StartFileTransfer [" + strSourceFilePath + "][ " + ex.Message + "]");
                throw ex;
            }
            finally
            {
                // The record is written for every true outcome, including empty and unreadable
                // files. SUCCESS requires the bytes sent to equal the size read at the start, so a
                // file that shrank or failed mid-read is recorded as ABORTED.
                if (bRetryUpload)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("[ StartFileTransfer finally ] - Adding To Web API LOG App.Json");
                    }
                    FileDetails ObjFileDetails = new FileDetails();
                    ObjFileDetails.file_name = strSourceFilePath.Substring(strSourceFilePath.LastIndexOf('\\') + 1);
                    ObjFileDetails.file_size = SizeConvertor(iTotalBytesTransfer1.ToString());
                    ObjFileDetails.transferred_size = SizeConvertor(iTotalBytesTransfer.ToString());
                    ObjFileDetails.transfer_type = "UPLOAD";
                    ObjFileDetails.viewer_type = "1";
                    ObjFileDetails.host_name = App.decodedhostdesc;
                    ObjFileDetails.machine_id = App.MACID;
                    ObjFileDetails.transfer_status = string.Empty;
                    V2Htransfer_size = 0;
                    ObjFileDetails.host_ip = App.HostPublicIP;
                    ObjFileDetails.viewer_name = App.ViewerHostDec;
                    if (iTotalBytesTransfer1 == iTotalBytesTransfer)
                    {
                        ObjFileDetails.transfer_status = "SUCCESS";
                    }
                    else
                    {
                        ObjFileDetails.transfer_status = "ABORTED";
                    }

                    if (App.connType == 1 || App.connType == 3)
                    {
                        ObjFileDetails.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        ObjFileDetails.viewer_ip = App.ViewerPublicIP;
                    }

                    string data = JsonConvert.SerializeObject(ObjFileDetails);
                    if (!(App.JsonArray.Contains(data)))
                    {
                        App.JsonArray.Add(data);
                    }
                }
            }
            return bRetryUpload;
        }


        #region V2H ResumeBackup

        /// <summary>
        /// Continues strResumeFilePath after command 35. It reads the host's 4-byte path length,
        /// path and 8-byte seek position, seeks the local file there and sends the rest under the
        /// same chunk, acknowledgement and completion rules as StartFileTransfer, but without a
        /// header. The host's path is only logged; the data comes from strResumeFilePath. A path
        /// length below 1 returns true without sending. Returns false for a transport switch or an
        /// unexpected error, which is recorded as ABORTED and not rethrown.
        /// </summary>
        private bool InitiateResumeBackupV2H(ref Stopwatch stopwatch, ref int indexNum, int _bufferSize, bool bBigChuckTransfer, ref int AckCounter, ref int AdvancePacketCount)
        {
            bool isSuccess = true;
            long totalbytes = 0;
            int count = 0;
            int iTotalBytesTransfer = 0;
            // Counting continues from V2Htransfer_size, which still holds the bytes sent before a
            // switch, so the final total compares against the full size. Example: 102400 of 120000
            // bytes sent, the host seeks to 102400, 17600 more go out, and the total matches for
            // SUCCESS.
            if (V2Htransfer_size != 0)
            {
                iTotalBytesTransfer = V2Htransfer_size;
            }

            FileInfo fileInfo = new FileInfo(strResumeFilePath);
            long fileSize = fileInfo.Length;

            totalbytes = fileSize;

            string extn = Path.GetExtension(strResumeFilePath);
            bool bExclude = false;
            bExclude = RPCConstants.EXCLUDE_EXTN.Contains(extn + "|");
            // get the Resume File Info
            Byte[] reply_length = new Byte[4];
            // The host answers the resume command with a 4-byte path length, the path and an
            // 8-byte position from which sending restarts.
            SocketCommunication.GetInstance.Receive(ref reply_length, 4, 0, true);
            int length = BitConverter.ToInt32(reply_length, 0);
            if (length < 1)
            {
                RPCViewerDnDLog.WriteLogFile("Resume Length < 1 received from host");
                return isSuccess;
            }
            byte[] resumeFilePath = new byte[length];
            SocketCommunication.GetInstance.Receive(ref resumeFilePath, length, 0, true);
            string filenameResume = Encoding.UTF8.GetString(resumeFilePath);
            filenameResume = MInstance.WindowsPath(filenameResume);
            RPCViewerDnDLog.WriteLogFile("V2H Resume FilePath : " + filenameResume);
            // get the seek position
            Byte[] seekByte = new Byte[8];
            SocketCommunication.GetInstance.Receive(ref seekByte, 8, 0, true);
            long seek_pos = BitConverter.ToInt64(seekByte, 0);
            RPCViewerDnDLog.WriteLogFile("Seek pos : " + seek_pos);


            try
            {
                // send the content from the seek pos
                FileStream fileStream = new FileStream(strResumeFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // The buffer is one chunk long, or the whole file if smaller, even though reading
                // starts at the seek position.
                long FileContentsLength = Math.Min(_bufferSize, fileStream.Length);
                byte[] FileContents = new byte[FileContentsLength];
                // A seek position at or past the end makes the first read return 0, which is
                // reported as a single 0 length and counts as success.
                fileStream.Seek(seek_pos, SeekOrigin.Begin);
                int readlen = 0;

                try
                {
                    readlen = fileStream.Read(FileContents, 0, Convert.ToInt32(FileContentsLength));
                }
                catch (Exception)
                {
                    readlen = 0;
                }

                if (readlen == 0)
                {
                    fileStream.Dispose();
                    byte[] TransferEmptyCode = BitConverter.GetBytes(0);
                    SocketCommunication.GetInstance.Send(TransferEmptyCode, 4, true);
                    return isSuccess;
                }

                int iIsVersionCheckForAckFix = MainWindow.VersionCheckForAckFix();
                // The resume route uses its own 25-chunk version check, so its acknowledgement
                // pacing can differ from a fresh send to the same host.
                bool bIsVersionCheckForAckAfter25Chunk = MInstance.VersionCheckForAckAfter25ChunkForResume();
                // The buffer is shrunk to the bytes actually read, because the send helpers send
                // the whole array; a short first read then takes the single-chunk branch below.
                if (readlen < FileContents.Length)
                {
                    Array.Resize(ref FileContents, readlen);
                }
                int iAck1 = 1;
                Stopwatch bigStopWatch = new Stopwatch();

                while (readlen > 0)
                {
                    if (App.stopFT)
                    {
                        break;
                    }

                    if (MainWindow.SwichToUdpCheck())
                    {
                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckEndACK(count, ref AckCounter, ref iAck1);
                        }
                        Byte[] StopNotification = BitConverter.GetBytes(-50);
                        SocketCommunication.GetInstance.Send(StopNotification, 4, true);

                        RPCViewerDnDLog.WriteLogFile("V2H InitiateResumeBackupV2H -50 Len Sent");

                        fileStream.Dispose();
                        return false;
                    }
                    // compress the file contents
                    if (!bExclude)
                    {
                        SendChunkForProcessingWithCompression(FileContents, FileContents.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(FileContents, FileContents.Length);
                    }

                    count = count + 1;
                    iTotalBytesTransfer = iTotalBytesTransfer + readlen;
                    Array.Clear(FileContents, 0, FileContents.Length);

                    //For Big packet chunk transfer
                    if (bBigChuckTransfer)
                    {
                        AckCounter++;

                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + count + ", AckCounter : " + AckCounter);
                        }
                    }

                    // As in StartFileTransfer, a short chunk ends the loop after its
                    // acknowledgement step; on resume this covers any remainder smaller than one
                    // chunk.
                    if (readlen < _bufferSize)
                    {
                        RPCViewerDnDLog.WriteLogFile("File less than 50KB 1");

                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck1);
                        }
                        else if (iIsVersionCheckForAckFix >= 0)
                        {
                            if (bIsVersionCheckForAckAfter25Chunk)
                            {
                                if (count % 25 == 0)
                                {
                                    byte[] Ack_Reply = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                    RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                }
                            }
                            else
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                            }
                        }
                        break;
                    }



                    try
                    {
                        readlen = fileStream.Read(FileContents, 0, _bufferSize);
                    }
                    catch (Exception)
                    {
                        readlen = 0;
                    }

                    // A short non-empty later read is copied into an exact-length array and sent
                    // as the last piece, with acknowledgement steps before and after it.
                    if (readlen < _bufferSize && readlen > 0)
                    {
                        byte[] buffer_partial = new byte[readlen];
                        int i;
                        for (i = 0; i < readlen; i++)
                        {
                            buffer_partial[i] = FileContents[i];
                        }

                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck1);
                        }
                        else if (iIsVersionCheckForAckFix >= 0)
                        {
                            if (bIsVersionCheckForAckAfter25Chunk)
                            {
                                if (count % 25 == 0)
                                {
                                    byte[] Ack_Reply = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                    RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                }
                            }
                            else
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                            }
                        }

                        if (App.stopFT)
                        {
                            break;
                        }

                        if (!bExclude)
                        {
                            SendChunkForProcessingWithCompression(buffer_partial, buffer_partial.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(buffer_partial, buffer_partial.Length);
                        }

                        count = count + 1;
                        iTotalBytesTransfer = iTotalBytesTransfer + readlen;

                        //For Big packet chunk transfer
                        if (bBigChuckTransfer)
                        {
                            AckCounter++;

                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("V2H Data Sent blockCount : " + count + ", AckCounter : " + AckCounter);
                            }
                        }

                        if (bBigChuckTransfer)
                        {
                            MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck1);
                        }
                        else if (iIsVersionCheckForAckFix >= 0)
                        {
                            if (bIsVersionCheckForAckAfter25Chunk)
                            {
                                if (count % 25 == 0)
                                {
                                    byte[] Ack_Reply = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                    RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                                }
                            }
                            else
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                            }
                        }
                        break;
                    }
                    if (bBigChuckTransfer)
                    {
                        MInstance.WaitForV2HChuckACK(count, ref AdvancePacketCount, ref AckCounter, ref bigStopWatch, ref iAck1);
                    }
                    else if (iIsVersionCheckForAckFix >= 0)
                    {
                        if (bIsVersionCheckForAckAfter25Chunk)
                        {
                            if (count % 25 == 0)
                            {
                                byte[] Ack_Reply = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                                RPCViewerDnDLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received");
                            }
                        }
                        else
                        {
                            byte[] Ack_Reply = new byte[1];
                            SocketCommunication.GetInstance.Receive(ref Ack_Reply, 1, 0, true);
                        }


                    }
                }
                // From here, the completion code and abort exchange follow the same sequence as
                // StartFileTransfer.
                fileStream.Dispose();

                bool bIsStopped = App.stopFT;

                int iTransferCompleteCode = 0;
                if (bIsStopped)
                {
                    iTransferCompleteCode = -5; //For Quit commans
                    RPCViewerDnDLog.WriteLogFile("Upload Stopped by Host - InitiateResumeBackupV2H() - Send [-5]");
                    if (bBigChuckTransfer)
                    {
                        MInstance.WaitForV2HChuckEndACK(count, ref AckCounter, ref iAck1);
                    }
                }

                byte[] TransferCompleteCode = BitConverter.GetBytes(iTransferCompleteCode);
                SocketCommunication.GetInstance.Send(TransferCompleteCode, 4, true);

                try
                {
                    if (bIsStopped && App.IsUdpConnection)
                    {
                        byte[] IsAbortSent = new byte[1];
                        IsAbortSent[0] = 172;
                        SocketCommunication.GetInstance.Send(IsAbortSent, 1, true); // to host
                        byte[] AbortAck = new byte[4];
                        RPCViewerDnDLog.WriteLogFile("Waiting for abort ack from host");
                        SocketCommunication.GetInstance.Receive(ref AbortAck, 4, 0, true);
                        int AbortAckDup = BitConverter.ToInt32(AbortAck, 0);
                        RPCViewerDnDLog.WriteLogFile("got abort ack from host ack : " + AbortAckDup);
                    }
                }
                catch (Exception Ex)
                {
                    RPCViewerDnDLog.WriteLogFile("Initiate Resume Transfer Abort : " + Ex);
                }
                RPCViewerDnDLog.WriteLogFile("InitiateResumeBackupV2H End");
            }
            catch (UnauthorizedAccessException)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file");
                byte[] TransferCompleteCode = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(TransferCompleteCode, 4, true);

                return isSuccess;
            }
            catch (IOException)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("System.IO.IOException - when trying to fetch file");
                byte[] TransferCompleteCode = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(TransferCompleteCode, 4, true);

                return isSuccess;
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("File Aborted [ InitiateResumeBackup Catch ] - Adding To Web API LOG App.Json");
                // Unlike StartFileTransfer, this error is not rethrown. The false result makes
                // upload_file treat it like a transport switch and try another pass at resuming.
                isSuccess = false; // if any acknowledgement fails, dont retry
                FileDetails ObjFileDetails = new FileDetails();
                ObjFileDetails.file_name = strResumeFilePath.Substring(strResumeFilePath.LastIndexOf('\\') + 1);
                ObjFileDetails.file_size = SizeConvertor(totalbytes.ToString());
                ObjFileDetails.transferred_size = SizeConvertor(iTotalBytesTransfer.ToString());
                ObjFileDetails.transfer_type = "UPLOAD";
                ObjFileDetails.viewer_type = "1";
                ObjFileDetails.host_name = App.decodedhostdesc;
                ObjFileDetails.machine_id = App.MACID;
                ObjFileDetails.transfer_status = "ABORTED";
                V2Htransfer_size = 0;
                ObjFileDetails.host_ip = App.HostPublicIP;
                ObjFileDetails.viewer_name = App.ViewerHostDec;
                if (App.connType == 1 || App.connType == 3)
                {
                    ObjFileDetails.viewer_ip = App.ViewerLocalIP;
                }
                else
                {
                    ObjFileDetails.viewer_ip = App.ViewerPublicIP;
                }

                string data = JsonConvert.SerializeObject(ObjFileDetails);
                if (!(App.JsonArray.Contains(data)))
                {
                    App.JsonArray.Add(data);
                }
                RPCViewerDnDLog.WriteLogFile("@E Exception StartFileTransfer [" + strResumeFilePath + "] Exception : [" + ex.Message + "]");

                return isSuccess;
            }
            finally
            {
                // isSuccess is still true after access and I/O errors and an empty read, so those
                // also get a record, marked SUCCESS only when the running total equals the file
                // size.
                if (isSuccess)
                {
                    RPCViewerDnDLog.WriteLogFile("Finally-InitiateResumeBackup Adding file to App.Json");
                    FileDetails ObjFileDetails = new FileDetails();
                    ObjFileDetails.file_name = strResumeFilePath.Substring(strResumeFilePath.LastIndexOf('\\') + 1);
                    ObjFileDetails.file_size = SizeConvertor(totalbytes.ToString());
                    ObjFileDetails.transferred_size = SizeConvertor(iTotalBytesTransfer.ToString());
                    ObjFileDetails.transfer_type = "UPLOAD";
                    ObjFileDetails.viewer_type = "1";
                    ObjFileDetails.host_name = App.decodedhostdesc;
                    ObjFileDetails.machine_id = App.MACID;
                    ObjFileDetails.host_ip = App.HostPublicIP;
                    ObjFileDetails.viewer_name = App.ViewerHostDec;
                    if (totalbytes == iTotalBytesTransfer)
                    {
                        ObjFileDetails.transfer_status = "SUCCESS";
                    }
                    else
                    {
                        ObjFileDetails.transfer_status = "ABORTED";
                    }

                    if (App.connType == 1 || App.connType == 3)
                    {
                        ObjFileDetails.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        ObjFileDetails.viewer_ip = App.ViewerPublicIP;
                    }

                    string data = JsonConvert.SerializeObject(ObjFileDetails);
                    if (!(App.JsonArray.Contains(data)))
                    {
                        App.JsonArray.Add(data);
                    }
                }
            }
            // Reset after the file is done, so the next fresh send starts its count at zero.
            V2Htransfer_size = 0;
            return isSuccess;
        }

        /// <summary>
        /// Sends one uncompressed chunk: a 4-byte plain length and a 4-byte zero, then either the
        /// raw bytes or a 4-byte length followed by the output of encryptTool.EncryptData. Raw
        /// bytes go out for connection types 2 and 4, and for host OS type '2' when the encryption
        /// version check passes. The caller's buffer is zeroed afterwards, so callers must refill
        /// it before the next send.
        /// </summary>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
        {
            byte[] FileContentsLength = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(FileContentsLength, 4, true);

            byte[] Fis_Complete = BitConverter.GetBytes(0);
            SocketCommunication.GetInstance.Send(Fis_Complete, 4, true);

            if (App.connType == 2 || App.connType == 4 || (App.host_OSType == "2" && MainWindow.VersionCheckForRemoveEncryption() >= 0))  //Adding version check for removing unwanted encryption between Viewer to MAC
            {
                SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, true);
            }
            else
            {
                byte[] fileContentsEncrypted = encryptTool.EncryptData(fileContents);
                byte[] fileContentsEncryptedLength = BitConverter.GetBytes(fileContentsEncrypted.Length);
                SocketCommunication.GetInstance.Send(fileContentsEncryptedLength, 4, true);
                SocketCommunication.GetInstance.Send(fileContentsEncrypted, fileContentsEncrypted.Length, true);
                Array.Clear(fileContentsEncrypted, 0, fileContentsEncrypted.Length);
            }

            Array.Clear(fileContents, 0, fileContents.Length);
        }

        /// <summary>
        /// Sends one compressed chunk: a 4-byte original length, a 4-byte compressed length, then
        /// either the compressed bytes or a 4-byte encrypted length and the encrypted compressed
        /// bytes, under the same connection and OS test as the uncompressed sender. Example on an
        /// encrypting connection: a 51200-byte chunk that compresses to 9000 bytes sends 51200,
        /// 9000, the encrypted length, then the encrypted bytes. Both the caller's buffer and the
        /// compressed copy are zeroed afterwards.
        /// </summary>
        public void SendChunkForProcessingWithCompression(byte[] fileContents, long dataLength)
        {
            byte[] FileContentsLength = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(FileContentsLength, 4, true);

            byte[] fileContentsCompressed = compressTool.compressFileAndWriteToFile(fileContents); // compress the file contents            
            int fileContentsCompressedLength = fileContentsCompressed.Length;

            if (App.connType == 2 || App.connType == 4 || (App.host_OSType == "2" && MainWindow.VersionCheckForRemoveEncryption() >= 0))  //Adding version check for removing unwanted encryption between Viewer to MAC
            {
                byte[] compressedFileContentsLength = BitConverter.GetBytes(fileContentsCompressedLength);
                SocketCommunication.GetInstance.Send(compressedFileContentsLength, 4, true);
                SocketCommunication.GetInstance.Send(fileContentsCompressed, fileContentsCompressedLength, true);
            }
            else
            {
                byte[] compressedFileContentsLength = BitConverter.GetBytes(fileContentsCompressedLength);
                SocketCommunication.GetInstance.Send(compressedFileContentsLength, 4, true);
                byte[] fileContentsEncrypted = encryptTool.EncryptData(fileContentsCompressed);
                int fileContentsEncryptedLength = fileContentsEncrypted.Length;
                byte[] fileContentsEncryptedLengthB = BitConverter.GetBytes(fileContentsEncryptedLength);
                SocketCommunication.GetInstance.Send(fileContentsEncryptedLengthB, 4, true);
                SocketCommunication.GetInstance.Send(fileContentsEncrypted, fileContentsEncryptedLength, true);
                Array.Clear(fileContentsEncrypted, 0, fileContentsEncrypted.Length);
            }

            Array.Clear(fileContents, 0, fileContents.Length);
            Array.Clear(fileContentsCompressed, 0, fileContentsCompressed.Length);
        }

        /// <summary>
        /// Formats a byte count given as text in powers of 1024. 0 gives '0 KB', values under 1024
        /// give bytes, and KB or MB apply while the scaled value stays under 1023; anything larger
        /// is GB, each rounded to two places. Examples: '500' gives '500 bytes', '1536' gives '1.5
        /// KB', '2097152' gives '2 MB'. Null or empty input returns an empty string, and
        /// non-numeric text makes Convert.ToDecimal throw FormatException. The output uses the
        /// current culture's decimal separator.
        /// </summary>
        public static string SizeConvertor(string value)
        {
            string SizeConvertValue = string.Empty;
            if (value != null && !string.IsNullOrEmpty(value))
            {
                decimal sizeValue = Convert.ToDecimal(value);
                if (sizeValue == 0) { SizeConvertValue = "0 KB"; }
                else if (sizeValue < 1024) { SizeConvertValue = Math.Round(sizeValue, 2).ToString() + " bytes"; }
                else if (sizeValue / 1024 < 1023)
                {
                    SizeConvertValue = Math.Round(sizeValue / 1024, 2).ToString() + " KB";
                }
                else if (sizeValue / (1024 * 1024) < 1023)
                {
                    SizeConvertValue = Math.Round((sizeValue / 1024) / 1024, 2).ToString() + " MB";
                }
                else { SizeConvertValue = Math.Round(sizeValue / (1024 * 1024 * 1024), 2).ToString() + " GB"; }
            }
            return SizeConvertValue;
        }

        #endregion
    }
}
