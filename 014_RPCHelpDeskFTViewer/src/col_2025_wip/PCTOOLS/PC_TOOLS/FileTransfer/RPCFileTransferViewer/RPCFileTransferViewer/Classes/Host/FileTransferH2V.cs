/*
 * Downloads files and folders from a remote host to a local destination (host to viewer) for one
 * transfer index, over numbered socket connections. DoDownload checks that the destination is
 * writable. SendDatatoHost then sends the selected remote paths, receives the enumerated item list
 * (JSON through H2VEnum or the length-prefixed stream) and checks free disk space.
 * HostToViewerDownloadData and StartHostToViewerTransfer build the download set and drain a shared
 * queue on one or two connections, where Download_File, ReceiveCommandFromHost and
 * StartRestoreEngine write each file through a ".rpctemp" file. Per-index flags in App (stop,
 * abort, H2V stop) are polled throughout, and SendAndWaitForH2VAck closes the run and reports its
 * outcome.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using ObbeZa.Properties;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Web;
using System.Security.Cryptography;

namespace ObbeZa
{
    class FileTransferH2V
    {
        /// <summary>
        /// Remote path to size for every enumerated item. It is filled by the stream receive or
        /// copied from h2venum.H2VFileList, and cleared at the start of each SendDatatoHost attempt
        /// so that a retry starts from an empty list.
        /// </summary>
        private Dictionary<string, long> H2VBackupList;
        /// <summary>
        /// Remote paths of stream-enumerated files whose local copy is missing, differs or could
        /// not be inspected; each path is added at most once because every insert is guarded by
        /// ContainsKey.
        /// </summary>
        private Dictionary<string, long> FileSizeArray;
        /// <summary>
        /// Remote paths whose local counterpart exists but differs in size or last-modified text;
        /// ShowLegayOverridePopup asks the overwrite question only for paths marked true here.
        /// </summary>
        private Dictionary<string, bool> ExistingItemDictionary;
        /// <summary>
        /// Concurrent queue shared by the main engine (con1) and the dual-engine thread (con2);
        /// TryDequeue hands each queued path to exactly one of them, so no file is downloaded
        /// twice.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<string> dualEngineFileQueue = new System.Collections.Concurrent.ConcurrentQueue<string>();
        /// <summary>
        /// Remote paths whose local copy already matches in size and last-modified text; these are
        /// never added to temp_FTDict, and their sizes are summed into TotalSizeToSkipH2V.
        /// </summary>
        private Dictionary<string, bool> skipFileListH2V;
        /// <summary>
        /// Bytes that need no transfer because the local copies match; GetH2VTotalTransferSize
        /// subtracts this from the host's total before comparing it with free disk space.
        /// </summary>
        public long TotalSizeToSkipH2V;
        public long TotalBackupSetSize;
        /// <summary>
        /// Final remote path to size set that will be downloaded. In JSON mode it is the same
        /// dictionary object as H2VBackupList until StartHostToViewerTransfer replaces it with a
        /// sorted copy.
        /// </summary>
        Dictionary<string, long> temp_FTDict;
        /// <summary>
        /// Answer reused for every later existing file once the user ticks the remember-for-all box
        /// in the overwrite dialog.
        /// </summary>
        bool remDlgResultForOvrride = true;
        /// <summary>
        /// Set through the ref argument of the overwrite dialog; HostToViewerDownloadData resets it
        /// after each transfer so that the next download prompts again.
        /// </summary>
        bool isRemAllChkdForOvrride = false;
        /// <summary>
        /// True when the most recent overwrite decision was to skip; SendAndWaitForH2VAck reads it
        /// to report the transfer as skipped instead of completed.
        /// </summary>
        bool bOverrideCancelled = false;
        /// <summary>
        /// Local destination root; every remote path is rebuilt under it after RightSourcePath's
        /// length is cut off the front of that path.
        /// </summary>
        string LeftSourcePath;
        string RightSourcePath;
        FileTransferMainUI BInstance;
        CArchiveList m_InputList;
        /// <summary>
        /// Shared by both engine threads and passed by ref into the restore methods; its Elapsed
        /// value feeds the progress UI, and it is restarted wherever it is found stopped.
        /// </summary>
        Stopwatch stopwatch;
        private AESEncryptionTool encryptTool;
        CompressionHelper compressTool;
        /// <summary>
        /// Folder and file counters raised as directories are created or found and as files are
        /// completed, then shown by DoDownload after the transfer.
        /// </summary>
        public long nFolders;
        public long nFiles;

        //Dual Engine
        private Thread H2VDualEngineThread;

        //H2V Enumeration
        private H2VEnum h2venum;

        //H2V Enumeration OLd code
        bool SendH2VSelectedPathsLegacy(List<string> H2VSelectedPathsList, int itansferindex, int con1, bool bUDPtransfer)
        {
            // Writes each selected path as a 4-byte length followed by its UTF-8 bytes; for
            // example "C:\a" goes out as length 4 and then four bytes. Paths met after the stop
            // flag is set are not sent, but the 4-byte terminator below is always written.
            bool retval = true;
            int curlen = 0;
            foreach (string itemtosend in H2VSelectedPathsList)
            {
                if (!App.GetH2VStop(itansferindex))
                {
                    byte[] dirBytes = Encoding.UTF8.GetBytes(itemtosend);
                    curlen = dirBytes.Length;
                    byte[] curlenBytes = BitConverter.GetBytes(curlen);
                    SocketCommunication.GetInstance.Send(curlenBytes, 4, con1, bUDPtransfer);
                    SocketCommunication.GetInstance.Send(dirBytes, curlen, con1, bUDPtransfer);
                }
            }

            // The terminator is 0 for a normal end and -5 when a stop was requested; in the -5
            // case the method returns false so that SendDatatoHost does not go on to receive an
            // enumeration.
            if (!App.GetH2VStop(itansferindex))
            {
                curlen = 0;
            }
            else
            {
                curlen = -5;
                retval = false;
            }
            byte[] finalBytes = BitConverter.GetBytes(curlen);
            SocketCommunication.GetInstance.Send(finalBytes, 4, con1, bUDPtransfer);

            return retval;
        }

        /// <summary>
        /// Reads enumerated items as records: path length and path, an 8-byte size, then a
        /// length-prefixed last-modified string. A non-positive length ends the list, with -5
        /// meaning stopped (false) and any other value meaning done (true). Each record is mapped
        /// to a local path and sorted into skip, overwrite or new download; missing directories and
        /// empty files are created at once.
        /// </summary>
        bool ReceiveEnumeratedItemListFromHostLegacy(int itansferindex, int channelnumber, int con1, bool bUDPtransfer)
        {
            RPCFTLog.WriteLogFile("###### Old H2V Enumeration Starts ######");
            bool retval = true;
            bool IsdirectoryCreationFailed = false;
            bool isFirst = true;
            byte[] lenbytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lenbytes, 4, -1, con1, bUDPtransfer);
            int tempStrLen = BitConverter.ToInt32(lenbytes, 0);
            // An empty enumeration arrives as an immediate terminator, so the method returns with
            // nothing added to the lists.
            if (tempStrLen <= 0)
            {
                if (tempStrLen == -5)
                {
                    RPCFTLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped , recieved -5");
                    return false;
                }
                return true;
            }
            while (true)
            {
                // The first record's length was read before the loop, so only later records read
                // their length here.
                if (!isFirst)
                {
                    byte[] nextLenBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref nextLenBytes, 4, 0, con1, bUDPtransfer);
                    tempStrLen = BitConverter.ToInt32(nextLenBytes, 0);
                    if (tempStrLen <= 0)
                    {
                        if (tempStrLen == -5)
                        {
                            RPCFTLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped 1 , recieved -5");
                            retval = false;
                            break;
                        }
                        // This exit returns directly; only the -5 break goes on to the
                        // App.H2VSkippedFilesDic assignment after the loop.
                        return true;
                    }
                }
                isFirst = false;

                byte[] pathBytes = new byte[tempStrLen];
                SocketCommunication.GetInstance.Receive(ref pathBytes, tempStrLen, 0, con1, bUDPtransfer);
                string filepath = Encoding.UTF8.GetString(pathBytes, 0, tempStrLen);
                filepath = BInstance.WindowsPath(filepath);
                long filesize = 0;
                string filelmd = "";

                byte[] sizeBytes = new byte[8];
                SocketCommunication.GetInstance.Receive(ref sizeBytes, 8, 0, con1, bUDPtransfer);
                filesize = BitConverter.ToInt64(sizeBytes, 0);

                //recv the last modified date
                byte[] lmdLenBytes = new byte[4];
                SocketCommunication.GetInstance.Receive(ref lmdLenBytes, 4, 0, con1, bUDPtransfer);
                int lmdStrLength = BitConverter.ToInt32(lmdLenBytes, 0);
                byte[] lmdBytes = new byte[lmdStrLength];
                SocketCommunication.GetInstance.Receive(ref lmdBytes, lmdStrLength, 0, con1, bUDPtransfer);
                filelmd = Encoding.UTF8.GetString(lmdBytes, 0, lmdStrLength);

                // Dictionary.Add throws on a repeated key, so a path sent twice in one enumeration
                // raises an exception, and SendDatatoHost answers that exception by reconnecting
                // and retrying.
                H2VBackupList.Add(filepath, filesize);

                string relativeFilepathToRight = string.Empty;
                // Assumes every received path starts with RightSourcePath. For example, with
                // RightSourcePath "D:\share" and LeftSourcePath "C:\dl", "D:\share\docs\a.txt"
                // gives "\docs\a.txt", is trimmed to "docs\a.txt" and becomes "C:\dl\docs\a.txt".
                relativeFilepathToRight = filepath.Substring(RightSourcePath.Length);

                string leftExpandedPath = string.Empty; //This string has left selected items added with the relative method
                if (relativeFilepathToRight.StartsWith("\\"))
                    relativeFilepathToRight = relativeFilepathToRight.TrimStart('\\');
                if (LeftSourcePath.EndsWith("\\"))
                    leftExpandedPath = LeftSourcePath + relativeFilepathToRight;
                else
                    leftExpandedPath = LeftSourcePath + "\\" + relativeFilepathToRight;

                leftExpandedPath = BInstance.ValidateFilePath(leftExpandedPath);

                bool issplcharfile = false;
                if (BInstance.IsSpecialCharacter(leftExpandedPath, ref issplcharfile))
                {
                    string Expandedpath = HttpUtility.UrlEncode(leftExpandedPath);
                }

                // Check File Status
                string lastError = string.Empty;
                // The status of the local target selects the branch: existing file, existing
                // directory, missing path, or any other status, which is only logged.
                PathStatus pathStatus = LongFilePathHandler.LongPathFileStatus(leftExpandedPath, out lastError);

                // Handle File Exists
                if (pathStatus == PathStatus.FileExists)
                {
                    if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(leftExpandedPath, out ExtendedFileInfo fileItemDetails, out lastError))
                    {
                        long existingFileSize = fileItemDetails.Size;
                        string existingFileLastModifiedDate = fileItemDetails.LastWriteTime;

                        // Counts as unchanged only when the byte size is equal and both
                        // last-modified strings match exactly after trimming, so a different date
                        // format on either side leads to a re-download.
                        if ((existingFileSize == filesize) && (filelmd.Trim() == existingFileLastModifiedDate.Trim()))
                        {
                            if (!skipFileListH2V.Keys.Contains(filepath))
                            {
                                TotalSizeToSkipH2V += existingFileSize;
                                skipFileListH2V.Add(filepath, false);
                            }
                        }
                        else
                        {
                            // A differing local file is marked so that the overwrite prompt covers
                            // it, and it is also queued as a file to fetch.
                            ExistingItemDictionary[filepath] = true;
                            if (!FileSizeArray.ContainsKey(filepath))
                                FileSizeArray.Add(filepath, filesize);
                        }
                    }
                    else
                    {
                        // When the local file's details cannot be read, the file is treated as a
                        // new download without marking it existing, so no overwrite prompt appears
                        // for it.
                        RPCFTLog.WriteLogFile($"E @ FileInfo: Failed to get file info for path: {leftExpandedPath}, error: {lastError}");
                        if (!FileSizeArray.ContainsKey(filepath))
                            FileSizeArray.Add(filepath, filesize);
                    }
                }
                // Handle Directory Exists
                else if (pathStatus == PathStatus.DirectoryExists)
                {
                    nFolders++;
                }
                // Handle Path Doesn't Exist
                else if (pathStatus == PathStatus.DoesNotExist)
                {
                    // Check if path is a directory (ends with '\')
                    if (leftExpandedPath.EndsWith("\\"))
                    {
                        if (LongFilePathHandler.CreateLongPathDirectories(leftExpandedPath, out lastError))
                        {
                            nFolders++;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile($"E @ DirectoryCreation: Failed to create directory: {leftExpandedPath}" + " error: " + lastError);
                        }
                    }
                    else
                    {
                        if (!FileSizeArray.ContainsKey(filepath))
                            FileSizeArray.Add(filepath, filesize);
                    }
                }
                // Handle Invalid Status
                else
                {
                    RPCFTLog.WriteLogFile($"E @ ReceiveEnumeratedItemListFromHostLegacy: Invalid path: {leftExpandedPath}, status: {pathStatus}, error: {lastError}");
                }

                // Handle Zero-Byte File Creation
                if (filesize == 0)
                {
                    if (!filepath.EndsWith("\\"))
                    {
                        if (pathStatus != PathStatus.FileExists)
                        {
                            if (LongFilePathHandler.CreateEmptyFileWithLmd(leftExpandedPath, filelmd, out lastError))
                            {
                                nFiles++;
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile($"E @ CreateEmptyFile: Failed to create empty file for path: {leftExpandedPath}, error: {lastError}");
                            }
                        }
                    }
                }
            }

            App.H2VSkippedFilesDic[itansferindex] = IsdirectoryCreationFailed;

            return retval;
        }

        /// <summary>
        /// Walks H2VBackupList from its last entry to its first and decides for each path whether
        /// to download it. Chosen entries go into temp_FTDict, and their sizes are added to size.
        /// Only paths marked in ExistingItemDictionary prompt the user, while paths on the skip
        /// list are always excluded. The loop ends early as soon as any stop or abort flag for the
        /// index is set.
        /// </summary>
        void ShowLegayOverridePopup(int itansferindex, int channelnumber, ref long size)
        {
            for (int j = H2VBackupList.Count - 1; j >= 0; j--)
            {
                bool blnOverride = true;

                string path = H2VBackupList.ElementAt(j).Key;
                bool isexists = false;
                ExistingItemDictionary.TryGetValue(path, out isexists);
                if (isexists)
                {
                    // Once remember-for-all is ticked, later existing files reuse
                    // remDlgResultForOvrride instead of showing the dialog again.
                    if (!isRemAllChkdForOvrride)
                    {
                        // Dispatcher.Invoke runs the dialog on the UI thread and blocks this
                        // worker until the user answers, so blnOverride, set inside the delegate,
                        // is final when it is read below.
                        BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                        {
                            if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(null,
                                (path + " " + ObbeZa.Properties.strings.Message_existsinthisComputerDoyouwanttooverridetheexistingfile), ref isRemAllChkdForOvrride, 3, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name)))
                            {
                                remDlgResultForOvrride = false;
                                blnOverride = false;
                                bOverrideCancelled = true;
                                BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + path, channelnumber);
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
                        blnOverride = remDlgResultForOvrride;
                        if (!blnOverride)
                        {
                            bOverrideCancelled = true;
                            BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + path, channelnumber);
                        }
                        else
                            bOverrideCancelled = false;
                    }
                }
                // Files whose local copy already matches were put on the skip list during
                // enumeration and are never downloaded, whatever the prompt state.
                if (skipFileListH2V.Keys.Contains(path))
                {
                    blnOverride = false;
                }

                if (blnOverride)
                {
                    size += H2VBackupList.ElementAt(j).Value;
                    temp_FTDict.Add(path, H2VBackupList.ElementAt(j).Value);
                }

                if (App.GetstopFT(itansferindex) || App.GetabortFT(itansferindex) || App.GetH2VStop(itansferindex))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Prepares empty path dictionaries and the encryption, compression and archive helpers;
        /// temp_FTDict is created later, in HostToViewerDownloadData.
        /// </summary>
        public FileTransferH2V(FileTransferMainUI BrowserInstance)
        {
            RPCFTLog.WriteLogFile("H2V File transfer started...");
            BInstance = BrowserInstance;
            H2VBackupList = new Dictionary<string, long>();
            FileSizeArray = new Dictionary<string, long>();
            ExistingItemDictionary = new Dictionary<string, bool>();
            skipFileListH2V = new Dictionary<string, bool>();
            encryptTool = new AESEncryptionTool();
            compressTool = new CompressionHelper();
            m_InputList = new CArchiveList();
            stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Entry point for one remote-to-local transfer. The order of calls is: writable check,
        /// storing the roots and the selection, SendDatatoHost for enumeration and the disk check,
        /// and then, unless stopped or aborted, the download, the log upload and the folder and
        /// file counts in the UI.
        /// </summary>
        public void DoDownload(CArchiveList m_SendInputList, string leftpath, string rightpath, int itansferindex, int channelnumber, int con1, int con2, bool bUDPtransfer)
        {
            BInstance.CurrentBackedUpSizeDic[itansferindex] = 0;

            if (App.bSupportMultipleFT)
            {
                string errMsg = string.Empty;
                // TrimEnd followed by a single appended backslash gives exactly one trailing
                // separator, so both "C:\dl" and "C:\dl\" are checked as "C:\dl\".
                if (!LongFilePathHandler.IsPathWritable(leftpath.TrimEnd('\\') + "\\", out errMsg))
                {
                    BInstance.UpdateProgress(Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission + " : " + leftpath, 0);
                    // errMsg is compared with the exact strings returned by IsPathWritable; any
                    // other value falls to the generic failure message.
                    if (errMsg == "accessdeneid")
                    {
                        BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission, true);
                        BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " Insufficient access permissions for the destination folder " + leftpath + " at the local computer");
                    }
                    else if (errMsg == "longpath")
                    {
                        BInstance.UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                        BInstance.UpdateMultipleTransferCommentsUI(itansferindex, "File transfer skipped as path exceeded 248-characters", true);
                        RPCFTLog.WriteLogFile("H2V DoDownload Skipped Long Path Files : One or more file(s) didn't transfer successfully");
                        BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                    }
                    else
                    {
                        BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, true);
                        BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                        RPCFTLog.WriteLogFile("H2V DoDownload : One or more file(s) didn't transfer successfully");
                    }
                    return;
                }
            }
            LeftSourcePath = leftpath;
            RightSourcePath = rightpath;
            m_InputList = m_SendInputList;
            BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Text_Acquiringfiledetails + "...", false);
            BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local is acquiring file details");

            // SendDatatoHost returns false for a stop, for low disk space or for a failed
            // enumeration, and it has already shown its own message in each case.
            if (SendDatatoHost(itansferindex, channelnumber, con1, bUDPtransfer))
            {
                BInstance.UpdateProgress(Properties.strings.Text_Transferringfile_s, channelnumber);

                if (H2VBackupList.Count > 0)
                {
                    BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote " + rightpath + " to local " + leftpath + " transfer started");
                }
                if (!App.GetabortFT(itansferindex) && !App.GetH2VStop(itansferindex))
                {
                    HostToViewerDownloadData(itansferindex, channelnumber, con1, con2);
                    BInstance.UploadTransferLogsToWeb(itansferindex, true, "DOWNLOAD");

                    BInstance.UpdateMultipleTransferProgressSetDisplayNameAfterTransfer(itansferindex, nFolders, nFiles);
                }
                else
                {
                    BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted, channelnumber);
                }
            }
        }

        /// <summary>
        /// Builds the download set and records its size and file count per index for the progress
        /// UI. In JSON mode every enumerated entry is taken and the sizes are summed, for example 5
        /// MB plus 7 MB gives 12 MB. Otherwise ShowLegayOverridePopup chooses entries. The transfer
        /// then runs, and the closing acknowledgement is sent only when no stop or abort flag is
        /// set.
        /// </summary>
        void HostToViewerDownloadData(int itansferindex, int channelnumber, int con1, int con2)
        {
            if (H2VBackupList != null)
            {
                var enumerator = H2VBackupList.Reverse();
            }
            // Custom Code for Host to Viewer Backup For Override Support:::::
            #region GenerateBackupList
            temp_FTDict = new Dictionary<string, long>();
            long backupSetSize = 0;
            if (BInstance.VersionCheckForSupportJsonEnum())
            {
                backupSetSize = H2VBackupList.Sum(x => x.Value);
                temp_FTDict = H2VBackupList;
            }
            else
            {
                ShowLegayOverridePopup(itansferindex, channelnumber, ref backupSetSize);
            }

            // TotalBackupSetSizeDic must be set before StartHostToViewerTransfer, whose
            // dual-engine test reads it.
            TotalBackupSetSize = backupSetSize;
            BInstance.TotalBackupSetSizeDic[itansferindex] = TotalBackupSetSize;
            BInstance.TotalBackupFileCountDic[itansferindex] = temp_FTDict.Count;
            #endregion
            RPCFTLog.WriteLogFile(itansferindex.ToString() + " -> Total size to be download : " + backupSetSize.ToString() + " , count : " + temp_FTDict.Count.ToString());
            stopwatch.Start();
            StartHostToViewerTransfer(itansferindex, channelnumber, con1, con2);
            // Resets remember-for-all so that a later transfer on this instance asks about
            // overwrites again.
            isRemAllChkdForOvrride = false;
            // The closing handshake with the host is made only for a run that was not stopped or
            // aborted; otherwise the run is reported as cancelled.
            if (!App.GetstopFT(itansferindex) && !App.GetabortFT(itansferindex) && !App.GetH2VStop(itansferindex))
            {
                SendAndWaitForH2VAck(itansferindex, channelnumber, con1);
            }
            else
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation");
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted, channelnumber);
                BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local transfer cancelled");
            }
            if (stopwatch.IsRunning)
                stopwatch.Stop();
        }

        /// <summary>
        /// Sorts the set by size, largest first, and enqueues the keys as the sorted dictionary
        /// enumerates them. A second engine on con2 is used only when the total is above 10 * 1024
        /// * 1024 = 10,485,760 bytes, there is more than one file and the dual-engine version check
        /// is at least 0. For example, files of 8, 4 and 1 MB use two engines, while a single 50 MB
        /// file uses one. Exceptions are logged and not rethrown.
        /// </summary>
        void StartHostToViewerTransfer(int itansferindex, int channelnumber, int con1, int con2)
        {
            try
            {
                temp_FTDict = temp_FTDict.OrderByDescending(c => c.Value).ToDictionary(x => x.Key, x => x.Value);
                temp_FTDict.Keys.ToList().ForEach(dualEngineFileQueue.Enqueue);

                // Dual Engine
                if ((BInstance.TotalBackupSetSizeDic[itansferindex] > 10 * 1024 * 1024) && (temp_FTDict.Count() > 1) && BInstance.VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Parallel transfer H2V : " + con1.ToString());
                    // Send new socket connection to the host
                    BInstance.CheckForDualEngineSocketConnection(itansferindex, con1, con2);

                    H2VDualEngineThread = new Thread(() =>
                    {
                        StartH2VDualEngineTransfer(itansferindex, channelnumber, con2);
                    });
                    // Apartment state can only be set before Start, which is why it is set at this
                    // point.
                    H2VDualEngineThread.SetApartmentState(ApartmentState.STA);
                    H2VDualEngineThread.Start();

                    // The calling thread drains the same queue on con1 while the second thread
                    // works on con2.
                    HostToViewer_Download_Files(itansferindex, channelnumber, con1);

                    // Wait for stage 2 thread completion
                    WaitForDualEngineSecondHalfThread(itansferindex, con1);

                    RPCFTLog.WriteLogFile("H2V after join : " + con1.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile("Normal transfer H2V");
                    HostToViewer_Download_Files(itansferindex, channelnumber, con1
                        );
                }

                // UDP End
                if(App.GetIsUdpConnection(con1))
                {
                    string FNStr = "[H2V] - UDP End Sync 1 ack";
                    CommonEnum.GetInstance.Send172AliveACK(con1, -1, true, FNStr);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while H to V download : " + ex.Message);
            }
        }

        /// <summary>
        /// Drains the shared queue on one connection until it is empty or a stop or abort flag is
        /// set, downloading each path with Download_File. When big-chunk transfer is off and JSON
        /// enumeration is on, it sends a keep-alive acknowledgement after files 101, 201 and so on,
        /// because i is tested before it is incremented. An exception inside the outer try ends
        /// this connection's loop without a log entry, and any paths still queued remain for the
        /// other engine.
        /// </summary>
        void HostToViewer_Download_Files(int itansferindex, int channelnumber, int con)
        {
            try
            {
                bool isBigChunkTransfer = BInstance.VersionCheckForBigChunkTransfer();
                bool supportEnumJson = BInstance.VersionCheckForSupportJsonEnum();

                App.CheckIsEnableUdpConnection(con);

                int i = 0;
                while (dualEngineFileQueue.TryDequeue(out string strPath))
                {
                    // Checked after dequeuing, so when a stop is seen the path just taken is
                    // dropped rather than downloaded.
                    if (App.GetstopFT(itansferindex) || App.GetabortFT(itansferindex) || App.GetH2VStop(itansferindex))
                    {
                        RPCFTLog.WriteLogFile("Stop H2V tansferindex : " + itansferindex.ToString());
                        break;
                    }

                    Download_File(strPath, con, itansferindex, channelnumber);

                    if (!isBigChunkTransfer)
                    {
                        if (supportEnumJson && (i % 100 == 0) && i != 0)
                        {
                            string FNStr = "[H2V] - 100 files Sync 1 ack : " + i;
                            CommonEnum.GetInstance.Send172AliveACK(con, -1, true, FNStr);
                        }
                    }

                    i++;
                }
                RPCFTLog.WriteLogFile(String.Format("HostToViewer_Download_Files - Items Received through Websocket {0} : {1}", con, i));

                // UDP End
                try
                {
                    if (App.GetIsUdpConnection(con))
                    {
                        string FNStr = "[H2V] - UDP End Sync 1 ack";
                        CommonEnum.GetInstance.Send172AliveACK(con, -1, true, FNStr);
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Exception while H2V Send172AliveACK : " + e.Message);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Body of the con2 thread. It flags con2 as in use, drains the queue, clears the flag and
        /// then marks con2 free. An exception is logged, and the flag reset and free marking after
        /// it are then skipped.
        /// </summary>
        void StartH2VDualEngineTransfer(int itansferindex, int channelnumber, int con2)
        {
            try
            {
                BInstance.UpdateDualEngineSocketFlags(itansferindex, con2, true, false);
                HostToViewer_Download_Files(itansferindex, channelnumber, con2);
                BInstance.UpdateDualEngineSocketFlags(itansferindex, con2, false, false);
                App.UpdateSocketFreeDic(con2);
                RPCFTLog.WriteLogFile("V2HDualEngineThread ended : " + con2.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartV2HDualEngineTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Polls IsAlive every 200 ms and logs every tenth poll, which is about every two seconds.
        /// There is no timeout, so it waits for as long as the con2 thread runs.
        /// </summary>
        void WaitForDualEngineSecondHalfThread(int itansferindex, int con1)
        {
            if (H2VDualEngineThread != null)
            {
                RPCFTLog.WriteLogFile(con1.ToString() + " -> H2V Parallel transfer half part finished : " + H2VDualEngineThread.IsAlive.ToString());
                int logfile = 0;
                while (H2VDualEngineThread.IsAlive) //Scan thread till complete
                {
                    if (logfile % 10 == 0)
                        RPCFTLog.WriteLogFile("H2V Wait for Parallel Thread to Finish : " + itansferindex.ToString());
                    logfile++;
                    System.Threading.Thread.Sleep(200);
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("H2VDualEngineThread is null : " + con1.ToString());
            }
        }

        /// <summary>
        /// Sends the one-byte value 52 and then, for qualifying hosts, reads a 4-byte status. The
        /// host version is qualified by dropping its dots and reading the digits as a number:
        /// "7.3.2" gives 732, above 731, so it waits, while "7.3.1" gives 731 and waits only for
        /// the listed OS types. A version containing other non-digit characters makes
        /// Convert.ToInt32 throw. Status 0 with no partial failure reports completed or skipped;
        /// any other status reports a permission or generic failure.
        /// </summary>
        void SendAndWaitForH2VAck(int itansferindex, int channelnumber, int con)
        {
            byte[] ui16Protocol = new byte[1];
            ui16Protocol[0] = 52;
            SocketCommunication.GetInstance.Send(ui16Protocol, 1, con, true);

            if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || BInstance.RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6" || App.hostOsType == "4")
            {
                byte[] recbytes = new byte[4];
                RPCFTLog.WriteLogFile("Waiting for ack from host (H2V)");
                SocketCommunication.GetInstance.Receive(ref recbytes, 4, -1, con, true);
                int connfailstatus = BitConverter.ToInt32(recbytes, 0);
                RPCFTLog.WriteLogFile("got ack from host (H2V) : " + connfailstatus.ToString());
                if (connfailstatus == 0)
                {
                    if (!App.GetH2VPartialTransferFailure(itansferindex))
                    {
                        bool IsSingleOverriddenfolder = false;
                        if (bOverrideCancelled)
                        {
                            BInstance.UpdateProgress(Properties.strings.Text_SkippedFiletransfer, channelnumber);

                            // Update multi-ft ui
                            var currentpgv = BInstance.MultipleFTList.Where(x => x.TransferIndex == itansferindex).FirstOrDefault();

                            if (currentpgv != null && currentpgv.NumberOfSelectedItems == 1 && !currentpgv.IsSingleSelectedItemFolder)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    BInstance.MultipleFTList.Remove(currentpgv);
                                });
                                IsSingleOverriddenfolder = true;
                                BInstance.UpdateMultipleTransferLogsUI((currentpgv.DisplayName) + " set remote to local transfer skipped");
                            }
                        }
                        else
                        {
                            BInstance.UpdateProgress(Properties.strings.Text_Filetransfersuccessfullycompleted, channelnumber);
                        }
                        RPCFTLog.WriteLogFile("File transfer successfully completed");
                        // The skipped-files flag chooses the long-path message, and the extra
                        // wording about invalid characters is added only when the
                        // unsupported-files flag is also set.
                        if (App.GetH2VSkippedFiles(itansferindex))
                        {
                            if (App.GetH2VUnsupportedFiles(itansferindex))
                            {
                                BInstance.UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                                BInstance.UpdateMultipleTransferCommentsUI(itansferindex, "File transfer skipped, path must be ≤ 248 characters and should not contain \\a, \\b, \\f, \\n, \\r, \\t, \\v, \\0, /, *, ?, \", <, >, |", true);
                                RPCFTLog.WriteLogFile("H2V Skipped UnSupported and Long Path Files : One or more file(s) didn't transfer successfully");
                                BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                            }
                            else
                            {
                                BInstance.UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                                BInstance.UpdateMultipleTransferCommentsUI(itansferindex, "File transfer skipped as path exceeded 248-characters", true);
                                RPCFTLog.WriteLogFile("H2V Skipped Long Path Files : One or more file(s) didn't transfer successfully");
                                BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                            }
                        }
                        else if (App.GetH2VUnsupportedFiles(itansferindex))
                        {
                            BInstance.UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                            BInstance.UpdateMultipleTransferCommentsUI(itansferindex, "File transfer skipped due to invalid characters. Note: Path cannot contain \\a, \\b, \\f, \\n, \\r, \\t, \\v, \\0, /, *, ?, \", <, >, |", true);
                            RPCFTLog.WriteLogFile("H2V Skipped UnSupported Files : One or more file(s) didn't transfer successfully");
                            BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                        }
                        else if (!IsSingleOverriddenfolder)
                        {
                            BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local transfer completed");
                        }
                    }
                    else
                    {
                        BInstance.UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                        BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, true);
                        RPCFTLog.WriteLogFile("Viewer Issue: One or more file(s) didn't transfer successfully");
                        BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                    }
                }
                else if (App.GetH2VSourcePerIssueDic(itansferindex))
                {
                    BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission, true);
                    RPCFTLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully as host doesn't have permssion");
                    BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " selected items could not be transfered to remote computer due to no read/write permission");
                }
                else
                {
                    BInstance.UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, channelnumber);
                    BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Text_Oneormorefilesdidnottransfersucessfully, true);
                    RPCFTLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully");
                    BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " set remote to local one or more files didn't transfer successfully");
                }

                // Closes the transfer panel and restores the grid opacity on the UI thread; this
                // runs only on the branch where the host's status was read.
                BInstance.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(delegate
                {
                    BInstance.FTP_Close();
                    BInstance.FTGrid.Opacity = 1;
                }));
            }
        }

        /// <summary>
        /// Runs the enumeration handshake: protocol byte 21, the selected paths, the item list and
        /// then the total size check. It returns true only when all steps succeed, and each normal
        /// failure shows a message and returns false. Any exception triggers a reconnection and
        /// repeats the whole sequence, for as long as exceptions keep occurring.
        /// </summary>
        bool SendDatatoHost(int itansferindex, int channelnumber, int con1, bool bUDPtransfer)
        {
            bool bRetry = false;
            do
            {
                try
                {
                    // Cleared on every attempt, since a retry enumerates again and a leftover
                    // entry would make the stream receive's Add throw on a repeated path.
                    H2VBackupList.Clear();
                    App.CheckIsUdpConnection(con1);

                    SocketCommunication.GetInstance.SendOneByteProtocol(21, con1, bUDPtransfer);

                    //  Then send the client paths selected by the user (I.E. CLEFT)
                    //  We choose to do a SINGLE send when transfering client paths 
                    //  instead of a MULTIPLE send. This design decision was taken
                    //  because sending CLEFT selected by the user is infrequent
                    //  and can be afforded to be a little slow in return for a
                    //  simpler programming structure. Therefore we put the entire
                    //  paths in a buffer and do a single send. The opposite decision is
                    //  taken when SERVER side list is sent to the viewer. In
                    //  that case the number of paths being transfered can be simply
                    //  too much and hence we choose a MULTIPLE send sending
                    //  one path at a time.
                    if (SendH2VSelectedPaths(m_InputList.m_strList, itansferindex, con1, bUDPtransfer))
                    {
                        //  Now receive the list of directories and files present at Server's SRIGHT
                        //  In this case the number of files can be dynamic and hence
                        //  we choose, by design, to send one file name at a time.
                        if (ReceiveEnumeratedItemListFromHost(con1, itansferindex, channelnumber, bUDPtransfer))
                        {
                            if (GetH2VTotalTransferSize(con1, bUDPtransfer))
                            {
                                return true;
                            }
                            else
                            {
                                BInstance.UpdateProgress(Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination, channelnumber);
                                BInstance.UpdateMultipleTransferCommentsUI(itansferindex, Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination, true);
                                BInstance.UpdateMultipleTransferLogsUI((BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex)) + " selected items could not be transfered to local computer due to low disk space");
                            }
                        }
                        else
                        {
                            BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted, channelnumber);
                        }
                    }
                    else
                    {
                        BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted, channelnumber);
                    }
                    bRetry = false;
                }
                catch (Exception ex)
                {
                    bRetry = true;
                    BInstance.InitiateReconnection("SendDatatoHost", con1, ex.ToString());
                    BInstance.CheckForReconnection("SendDatatoHost", con1);
                }
            } while (bRetry == true);
            return false;
        }

        /// <summary>
        /// Chooses JSON or stream enumeration with the same version check that
        /// ReceiveEnumeratedItemListFromHost uses. In JSON mode it creates the H2VEnum instance
        /// that the receive step and CreateZeroKBFileForMAC read later.
        /// </summary>
        bool SendH2VSelectedPaths(List<string> H2VSelectedPathsList, int itansferindex, int con1, bool bUDPtransfer)
        {
            bool retval = true;

            if (BInstance.VersionCheckForSupportJsonEnum())
            {
                RPCFTLog.WriteLogFile("###### New Enumeration : Send Selected List to Host side");

                h2venum = new H2VEnum(LeftSourcePath, RightSourcePath, itansferindex, con1, bUDPtransfer, BInstance, this);
                retval = h2venum.H2VSendSelectedList(H2VSelectedPathsList);
            }
            else
            {
                retval = SendH2VSelectedPathsLegacy(H2VSelectedPathsList, itansferindex, con1, bUDPtransfer);
            }
            return retval;
        }

        /// <summary>
        /// The JSON branch depends on h2venum having been created by SendH2VSelectedPaths under the
        /// same version check. ToDictionary throws if two entries in H2VFileList share a filepath.
        /// The connection argument comes first here, unlike in the stream method.
        /// </summary>
        bool ReceiveEnumeratedItemListFromHost(int con1, int itansferindex, int channelnumber, bool bUDPtransfer)
        {
            bool retval = true;
            if (BInstance.VersionCheckForSupportJsonEnum())
            {
                RPCFTLog.WriteLogFile(con1.ToString() + " -> ###### New H2V Enumeration Starts #######");

                //Recieve JSON file from host
                if (h2venum.ReceiveEnumeratedItemJsonListFromHost())
                {
                    H2VBackupList = h2venum.H2VFileList.ToDictionary(m => m.filepath, m => m.size);
                }
                else
                {
                    retval = false;
                }
                RPCFTLog.WriteLogFile(con1.ToString() + " -> ###### Enumeration Completed - Ready To Receive Data ######");
                return retval;
            }

            retval = ReceiveEnumeratedItemListFromHostLegacy(itansferindex, channelnumber, con1, bUDPtransfer);
            return retval;
        }

        /// <summary>
        /// Reads the host's 8-byte total and subtracts the size already skipped; for example, 500
        /// MB reported with 120 MB skipped needs 380 MB. If free space is smaller, a message box is
        /// shown on the UI thread and the method returns false. An exception during the check is
        /// logged and treated as enough space. HostToViewerDownloadData later replaces
        /// TotalBackupSetSize with its own sum.
        /// </summary>
        bool GetH2VTotalTransferSize(int con1, bool bUDPtransfer)
        {
            byte[] tempSizeBytes = new byte[8];
            SocketCommunication.GetInstance.Receive(ref tempSizeBytes, 8, 0, con1, bUDPtransfer);
            if (tempSizeBytes != null)
            {
                TotalBackupSetSize = BitConverter.ToInt64(tempSizeBytes, 0);
                TotalBackupSetSize = TotalBackupSetSize - TotalSizeToSkipH2V;
                RPCFTLog.WriteLogFile("Total size recieved from host: " + TotalBackupSetSize.ToString() + "  Skipped: " + TotalSizeToSkipH2V.ToString());

                try
                {
                    // The drive name is the first path segment after slashes are normalised and
                    // leading backslashes removed: "C:\dl" gives "C:", and "\\server\share\x"
                    // gives "server".
                    string drivename = LeftSourcePath.Replace('/', '\\').TrimStart('\\').Split('\\')[0];
                    long freespace = BInstance.GetDriveFreeSpace(drivename, LeftSourcePath);

                    if (freespace < TotalBackupSetSize)
                    {
                        RPCFTLog.WriteLogFile("Total size recieved from host: " + TotalBackupSetSize.ToString() + "Disk Free Space : " + freespace.ToString());
                        BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                        {
                            CommonUtilityFunctions.ShowMsgBox(BInstance, ObbeZa.Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain, 1, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                        }));
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ GetH2VTotalTransferSize FreeSpace Check : " + ex.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads one path, repeating until it is complete or the H2V stop flag is set. The
        /// first request is a new download, and after a false result or a reconnecting exception
        /// the request becomes a resume. ThreadAbort, UnauthorizedAccess and IO exceptions leave
        /// isResumePacket unchanged: on a first attempt the loop ends, and during a resume it tries
        /// again. The runtime re-raises ThreadAbortException at the end of its catch block.
        /// </summary>
        void Download_File(string strPath, int con, int itansferindex, int channelnumber)
        {
            bool isResumePacket = false;

            App.CheckH2VSwitchToUdp(con);

            do
            {
                try
                {
                    if (App.GetH2VStop(itansferindex))
                    {
                        break;
                    }

                    if (!stopwatch.IsRunning)
                        stopwatch.Start();

                    App.CheckIsUdpConnection(con);

                    bool isTransferSuccess = true;
                    if (isResumePacket)
                    {
                        // Resumption process starts from host machine
                        RPCFTLog.WriteLogFile("Resuming Download for " + strPath + " in con : " + con.ToString());

                        if (BInstance.GetChannelWithIndex(itansferindex) == 0)
                            BInstance.CheckFTProgressBar();

                        InitiateH2VTransfer(strPath, con, itansferindex, channelnumber, ref isTransferSuccess, true);
                    }
                    else
                        InitiateH2VTransfer(strPath, con, itansferindex, channelnumber, ref isTransferSuccess, false);

                    if (isTransferSuccess == true)
                    {
                        isResumePacket = false;
                        // Both engines update the same per-index file count, so the read and
                        // increment are done under the shared lock.
                        lock (FileTransferMainUI._lockObject_filecount)
                        {
                            BInstance.CurrentBackupFileCountDic[itansferindex] = BInstance.GetCurrentBackupFileCount(itansferindex) + 1;
                        }
                    }
                    else
                    {
                        // A false result, which comes for example from the host's -50 UDP-switch
                        // signal, moves this connection to UDP and asks for a resume on the next
                        // pass.
                        isResumePacket = true;
                        H2VUDPSwitchUpdate(con);
                    }
                }
                catch (ThreadAbortException e)
                {
                    RPCFTLog.WriteLogFile("Download_File Thread aborted : " + e.ToString());
                }
                catch (UnauthorizedAccessException e)
                {
                    RPCFTLog.WriteLogFile("Download_File UnauthorizedAccessException : " + e.ToString());
                }
                catch (ObjectDisposedException e)
                {
                    // The catch blocks that set isResumePacket reconnect before looping, and the
                    // next pass asks the host to resume this file.
                    isResumePacket = true;
                    BInstance.InitiateReconnection("Download_File ObjectDisposedException", con, e.ToString());
                    if (stopwatch.IsRunning)
                        stopwatch.Stop();
                    BInstance.CheckForReconnection("Download_File", con);
                }
                catch (IOException e)
                {
                    RPCFTLog.WriteLogFile("Download_File IOException : " + e.ToString());
                }
                catch (Exception e)
                {
                    isResumePacket = true;
                    BInstance.InitiateReconnection("Download_File", con, e.ToString());
                    if (stopwatch.IsRunning)
                        stopwatch.Stop();
                    BInstance.CheckForReconnection("Download_File", con);
                }
            }
            while (isResumePacket == true);
            BInstance.UploadTransferLogsToWeb(itansferindex, false, "DOWNLOAD");
        }

        /// <summary>
        /// Sends a one-byte protocol (43 to resume, 42 for a new file), then a 4-byte length and
        /// the UTF-8 remote path, then reads the host's reply. For example, "D:\share\a.txt" goes
        /// out as length 14 and 14 bytes. The same remote path is passed as both path arguments of
        /// ReceiveCommandFromHost.
        /// </summary>
        void InitiateH2VTransfer(string strPath, int con, int itansferindex, int channelnumber, ref bool istransfersuccess, bool bResume)
        {
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Starting Download for " + strPath + " in con : " + con.ToString());
            }
            // Tell Server we are about to send command : FileTransfer_View2Server_DownloadFile
            // Then send the command protocol double byte.
            int UI16Protocol;
            if (bResume)
                UI16Protocol = 43;//RPCFT_V2HRESUME
            else
                UI16Protocol = 42;//RPCFT_V2H
            SocketCommunication.GetInstance.SendOneByteProtocol(UI16Protocol, con, true);

            //  Send the file name
            byte[] filenameBytes = System.Text.Encoding.UTF8.GetBytes(strPath);
            int filenameSize = filenameBytes.Length;
            byte[] strSizeBytes = BitConverter.GetBytes(filenameSize);
            SocketCommunication.GetInstance.Send(strSizeBytes, 4, con, true);
            SocketCommunication.GetInstance.Send(filenameBytes, filenameSize, con, true);

            //  Receive command
            istransfersuccess = ReceiveCommandFromHost(strPath, strPath, con, itansferindex, channelnumber);
        }
        /// <summary>
        /// Marks the connection as UDP-enabled and as UDP in the App dictionaries, then sends a
        /// sync acknowledgement, so that later sends and receives on this connection follow those
        /// flags.
        /// </summary>
        private void H2VUDPSwitchUpdate(int con)
        {
            App.IsEnableUdpConnectionDic[con] = true;
            App.IsUdpConnectionDic[con] = true;
            RPCFTLog.WriteLogFile("Switch to UDP download file 2 : " + con.ToString());
            string FNStr = "[H2V] - Switch to UDP Sync ack";
            CommonEnum.GetInstance.Send172AliveACK(con, -1, false, FNStr);
        }

        /// <summary>
        /// Reads a 4-byte command and acts on it: a new file, an overwrite prompt, folder creation,
        /// a resume, a missing file, a stop or a sync close. It returns false only when a restore
        /// returns false, which makes Download_File resume. A missing file is logged but counts as
        /// success, and an unknown command sets the abort flag, which stops the queue loop before
        /// its next file.
        /// </summary>
        bool ReceiveCommandFromHost(String strH2VFilePath, String cfilename, int con, int itansferindex, int channelnumber)
        {
            bool bMsgResult;
            bool isTransferSuccess = true;
            int nCommand = 0;
            byte[] cmdBytes = new byte[4];

            SocketCommunication.GetInstance.Receive(ref cmdBytes, 4, 0, con, true);
            if (cmdBytes != null)
                nCommand = BitConverter.ToInt32(cmdBytes, 0);

            if (App.TestingLogEnable)
                RPCFTLog.WriteLogFile("Received command : " + nCommand.ToString() + " with Con : " + con.ToString());

            switch ((H2VFT)nCommand)
            {
                case H2VFT.RPCFT_H2V_NEWFILE:
                    {
                        if (!stopwatch.IsRunning)
                            stopwatch.Start();
                        isTransferSuccess = RestoreFromHost(ref stopwatch, cfilename, con, itansferindex);
                        if (isTransferSuccess == false)
                            return false;
                        break;
                    }
                case H2VFT.RPCFT_H2V_ASKING_PERMISSION://check for file already available
                    {
                        bMsgResult = false;
                        // The prompt runs synchronously on the UI thread; the reply is 31 when the
                        // user agrees and 32 otherwise.
                        BInstance.Dispatcher.Invoke(DispatcherPriority.Normal,
                        (MethodInvoker)delegate
                        {
                            Window objSender = (BInstance as Window);
                            bMsgResult = CommonUtilityFunctions.ShowMsgBox(objSender,
                                    ObbeZa.Properties.strings.Message_FileexitsinRemoteComputerDoyouwanttooverwritetheexistingfile, 3, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                        });
                        if (bMsgResult)
                        {
                            bool bRetry = false;
                            // The send runs once; if it throws, the exception propagates through
                            // throw to Download_File, which reconnects and resumes.
                            do
                            {
                                try
                                {
                                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(31), 4, con, true);
                                    bRetry = false;
                                }
                                catch (Exception ex)
                                {
                                    bRetry = true;
                                    throw;
                                }
                            } while (bRetry == true);
                            if (!stopwatch.IsRunning)
                                stopwatch.Start();

                            isTransferSuccess = RestoreFromHost(ref stopwatch, cfilename, con, itansferindex);
                            if (isTransferSuccess == false)
                                return false;
                        }
                        else
                        {
                            bool bRetry = false;
                            do
                            {
                                try
                                {
                                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(32), 4, con, true);
                                    bRetry = false;
                                }
                                catch (Exception ex)
                                {
                                    bRetry = true;
                                    throw;
                                }
                            } while (bRetry == true);
                        }
                        break;
                    }
                case H2VFT.RPCFT_H2V_CREATE_FOLDER:
                    {
                        if (!CreateNewRemoteFolder(con, itansferindex, channelnumber))
                            App.abortFTDic[itansferindex] = true;
                        break;
                    }
                case H2VFT.RPCFT_H2V_RESUME:
                    {
                        if (!stopwatch.IsRunning)
                            stopwatch.Start();

                        // Resume path: StartFTH2V exchanges the offset of the partial temp file
                        // before any data arrives.
                        isTransferSuccess = StartFTH2V(strH2VFilePath, ref stopwatch, con, itansferindex);
                        if (isTransferSuccess == false)
                            return false;

                        break;
                    }
                case H2VFT.RPCFT_H2V_FILE_NOT_EXIST:
                    {
                        BInstance.UpdateMultipleTransferLogsUI("File doesn't exists : " + strH2VFilePath);
                        BInstance.UpdateMultipleTransferCommentsUI(itansferindex, "File doesn't exists", true);
                        if (cfilename != String.Empty)
                        {
                            RPCFTLog.WriteLogFile(cfilename + " skipped.");
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("a file was skipped.");
                        }
                        break;
                    }
                case H2VFT.RPCFT_H2V_STOP:
                    {
                        // Viewer stop transfer requested by user stopping abort will be call in the thread where we call stopping the file transfer

                        break;
                    }
                case H2VFT.RPCFT_FTP_CLOSE:
                    {
                        // this command is being used as sync ack command to set the socket pool till the completion of the current file transfer
                        break;
                    }
                default:
                    {
                        App.abortFTDic[itansferindex] = true;
                        RPCFTLog.WriteLogFile("Unknown Msg Received at ReceiveCommandFromHost : " + nCommand.ToString() + " from con : " + con.ToString());
                        break;
                    }
            }

            return isTransferSuccess;
        }

        #region CreateNewRemoteFolder
        /// <summary>
        /// Reads a length-prefixed remote directory path, maps it under LeftSourcePath and creates
        /// it if it is missing. It replies 27 on success and 28 on failure, and on failure it sets
        /// the abort flag and shows a message. An exception during creation counts as a failure.
        /// </summary>
        bool CreateNewRemoteFolder(int con, int itansferindex, int channelnumber)
        {
            byte[] StrSizeBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref StrSizeBytes, 4, 0, con, true);
            int tempStrSize = BitConverter.ToInt32(StrSizeBytes, 0);
            byte[] filePathBytes = new byte[tempStrSize];
            SocketCommunication.GetInstance.Receive(ref filePathBytes, tempStrSize, 0, con, true);
            String directoryPath = Encoding.UTF8.GetString(filePathBytes, 0, tempStrSize);
            directoryPath = BInstance.WindowsPath(directoryPath);

            // Get corresponding client sync path.
            string newdir = directoryPath.Substring(RightSourcePath.Length);
            string backupPath = string.Empty;
            if (newdir.StartsWith("\\"))
                newdir = newdir.TrimStart('\\');
            // Drops segments made only of dots and spaces but keeps empty ones, so the trailing
            // separator survives. For example, "docs\...\sub\" splits into docs, ..., sub and an
            // empty segment and becomes "docs\sub\".
            newdir = string.Join("\\", newdir.Split('\\').Where(s => s.Length == 0 || s.Trim('.', ' ').Length > 0));

            if (LeftSourcePath.EndsWith("\\"))
                backupPath = LeftSourcePath + newdir;
            else
                backupPath = LeftSourcePath + "\\" + newdir;

            bool bCreateFailed = false;
            try
            {
                string lastError = string.Empty;
                if (LongFilePathHandler.LongPathFileStatus(backupPath, out lastError) == PathStatus.DoesNotExist)
                {
                    if (!LongFilePathHandler.CreateLongPathDirectories(backupPath, out lastError))
                    {
                        RPCFTLog.WriteLogFile("Create directory failed @ CreateNEwREmoteFolder error " + lastError);
                        bCreateFailed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                bCreateFailed = true;
            }
            if (!bCreateFailed)
            {
                byte[] CI32protocolBytes = BitConverter.GetBytes(27); //CREATE_NEW_REMOTE_FOLDER_DONE
                SocketCommunication.GetInstance.Send(CI32protocolBytes, 4, con, true);
            }
            else
            {
                byte[] CI32protocolBytes = BitConverter.GetBytes(28);//CREATE_NEW_REMOTE_FOLDER_FAILED
                SocketCommunication.GetInstance.Send(CI32protocolBytes, 4, con, true);

                App.abortFTDic[itansferindex] = true;
                BInstance.UpdateProgress(backupPath + " " + Properties.strings.Message_couldnotbecreatedAbortingfiletransfer, channelnumber);
                return false;
            }

            return true;
        }// CreateNewRemoteFolder
        #endregion

        #region StartFTH2V
        /// <summary>
        /// Handles a resume. It reads the full file size and a length-prefixed last-modified
        /// string, and maps the remote path to a local one. It then sends back as an 8-byte offset
        /// the size of the existing "&lt;path&gt;.rpctemp&lt;con&gt;" file, so the host continues
        /// from there. For example, a 3,145,728-byte temp file gives offset 3145728, and the new
        /// chunks are appended to it.
        /// </summary>
        bool StartFTH2V(string strH2VResumeFilePath, ref Stopwatch stopwatch, int con, int itansferindex)
        {
            bool retval = true;
            byte[] resumeSizeBytes = new byte[8];
            SocketCommunication.GetInstance.Receive(ref resumeSizeBytes, 8, 0, con, true);
            long newoverideseekpos = BitConverter.ToInt64(resumeSizeBytes, 0);

            byte[] lenBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lenBytes, 4, 0, con, true);
            int tempStrLen = BitConverter.ToInt32(lenBytes, 0);

            byte[] lmdBytes = new byte[tempStrLen];
            SocketCommunication.GetInstance.Receive(ref lmdBytes, tempStrLen, 0, con, true);
            string lmdFile = Encoding.UTF8.GetString(lmdBytes, 0, tempStrLen);

            // Get corresponding viewer sync path and do the file transfer
            string filepath = string.Empty;
            filepath = strH2VResumeFilePath.Substring(RightSourcePath.Length);
            string backupPath = string.Empty;
            if (filepath.StartsWith("\\"))
                filepath = filepath.TrimStart('\\');
            filepath = string.Join("\\", filepath.Split('\\').Where(s => s.Length == 0 || s.Trim('.', ' ').Length > 0));

            if (LeftSourcePath.EndsWith("\\"))
                backupPath = LeftSourcePath + filepath;
            else
                backupPath = LeftSourcePath + "\\" + filepath;

            backupPath = ValidateFilePath(backupPath);
            string lastError = string.Empty;
            PathStatus itempathError = LongFilePathHandler.LongPathFileStatus(backupPath, out lastError);
            // The parent folder is created when neither a file nor a folder exists at the target
            // yet, so that the temp file can be created.
            if ((itempathError != PathStatus.FileExists) && (itempathError != PathStatus.DirectoryExists))
            {
                string nCreateDirectoryFailPath = LongFilePathHandler.GetLongPathDirectoryName(backupPath, out lastError);

                if (!string.IsNullOrEmpty(nCreateDirectoryFailPath))
                {
                    if (!LongFilePathHandler.CreateLongPathDirectories(nCreateDirectoryFailPath, out lastError))
                    {
                        RPCFTLog.WriteLogFile($"E @ CreateDirectory: Failed to create directory for path: {nCreateDirectoryFailPath}, error: {lastError}");
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile($"E @ GetParent: Invalid or root path for TempItem: {backupPath}, error: {lastError}");
                }
            }

            long seekPos = 0;
            string tempFilePath = backupPath;
            // This regex character class removes bell, backspace, form feed, newline, carriage
            // return, tab, vertical tab, NUL, '/', '*', '?', '"', '<', '>' and '|'. Colon and
            // backslash are kept, so "C:\dl\a?b.txt" becomes "C:\dl\ab.txt".
            string itempInAuthorisedCharsWithout = "[\\a\\b\\f\\n\\r\\t\\v\\0/*?\"<>|]";
            backupPath = Regex.Replace(tempFilePath, itempInAuthorisedCharsWithout, string.Empty);
            // The temp name ends with the connection number, so a resume finds its partial file
            // only when it is retried on the same connection, as Download_File does.
            string tempFileWithExtention = backupPath + ".rpctemp" + con.ToString();


            itempathError = LongFilePathHandler.LongPathFileStatus(tempFileWithExtention, out lastError);
            if (itempathError == PathStatus.FileExists)
            {
                try
                {
                    if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(tempFileWithExtention, out ExtendedFileInfo fileInfo, out lastError))
                    {
                        seekPos = fileInfo.Size;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile($"E @ FileInfo: Failed to get file info for path: {tempFileWithExtention}, error: {lastError}");
                        // If the temp file's size cannot be read, a fresh randomly named temp file
                        // is used and the offset stays 0, so the host sends the whole file again.
                        tempFileWithExtention = backupPath + "." + RandomString();
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile($"E @ FileInfo: Exception getting file info for path: {tempFileWithExtention}: {ex}");
                    tempFileWithExtention = backupPath + "." + RandomString();
                }
            }
            else
            {
                seekPos = 0;
            }

            byte[] SeekBytes = BitConverter.GetBytes(seekPos);
            SocketCommunication.GetInstance.Send(SeekBytes, 8, con, true);
            RPCFTLog.WriteLogFile("seekPos : " + seekPos.ToString() + ", con : " + con.ToString());
            // Start has no effect on a stopwatch that is already running.
            stopwatch.Start();
            retval = StartRestoreEngine(backupPath, newoverideseekpos, lmdFile, tempFileWithExtention, ref stopwatch, con, itansferindex);

            if (!retval)
                return retval;

            stopwatch.Stop();
            return retval;

        }
        #endregion

        /// <summary>
        /// Handles a new file. It maps the path (dropping leading ':' and '\'), creates the parent
        /// folder, and removes a stale temp file for this connection or picks a random name if
        /// removal fails. It then reads an 8-byte length: small or negative values create an empty
        /// file, while larger ones read a length-prefixed date and stream the data through
        /// StartRestoreEngine.
        /// </summary>
        bool RestoreFromHost(ref Stopwatch stopwatch, String tempFilePath, int con, int itansferindex)
        {
            bool retvalue = true;

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> H2V: Source filepath: " + tempFilePath);
            }

            string leftExpandedPath = string.Empty;
            string newSelectedItems = tempFilePath.Substring(RightSourcePath.Length).TrimStart(':');
            if (newSelectedItems.StartsWith("\\"))
                newSelectedItems = newSelectedItems.TrimStart('\\');
            newSelectedItems = string.Join("\\", newSelectedItems.Split('\\').Where(s => s.Length == 0 || s.Trim('.', ' ').Length > 0));

            if (LeftSourcePath.EndsWith("\\"))
                leftExpandedPath = LeftSourcePath + newSelectedItems;
            else
                leftExpandedPath = LeftSourcePath + "\\" + newSelectedItems;

            leftExpandedPath = ValidateFilePath(leftExpandedPath);

            string lastError = string.Empty;
            string tempFilePath1 = leftExpandedPath;
            string authorisedFileNameString = "[\\a\\b\\f\\n\\r\\t\\v\\0/*?\"<>|]";
            leftExpandedPath = Regex.Replace(tempFilePath1, authorisedFileNameString, string.Empty);
            if (LongFilePathHandler.LongPathFileStatus(leftExpandedPath, out lastError) == PathStatus.DoesNotExist)
            {
                string retCreateDirectoryFailPath = LongFilePathHandler.GetLongPathDirectoryName(leftExpandedPath, out lastError);

                if (!string.IsNullOrEmpty(retCreateDirectoryFailPath))
                {
                    if (!LongFilePathHandler.CreateLongPathDirectories(retCreateDirectoryFailPath, out lastError))
                    {
                        RPCFTLog.WriteLogFile($"E @ CreateDirectory: Failed to create directory: {retCreateDirectoryFailPath}, error: {lastError}");
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile($"E @ GetParent: Invalid or root path: {leftExpandedPath}, error: {lastError}");
                }
            }

            // A target ending in a backslash is a directory; the method returns before reading the
            // 8-byte length, so nothing more is taken from the socket for it.
            if (leftExpandedPath.EndsWith("\\"))
                return retvalue;

            string tempFilePath_ = leftExpandedPath + ".rpctemp" + con.ToString();
            if (LongFilePathHandler.LongPathFileStatus(tempFilePath_, out lastError) == PathStatus.FileExists)
            {
                try
                {
                    if (!LongFilePathHandler.SetFileAttributesNormal(tempFilePath_, out lastError))
                    {
                        RPCFTLog.WriteLogFile($"E @ SetAttributes: Could not set attributes for {tempFilePath_}, error: {lastError}");
                    }
                    // Attempt to delete the file
                    else if (!LongFilePathHandler.DeleteFile(tempFilePath_, out lastError))
                    {
                        RPCFTLog.WriteLogFile($"E @ DeleteTempFile: Could not delete {tempFilePath_}, error: {lastError}");
                    }

                    // If deletion fails, append a random string to create a unique temporary file name
                    if (lastError != string.Empty)
                    {
                        tempFilePath_ = $"{leftExpandedPath}.rpctemp{RandomString()}{con}";
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile($"E @ TempFile: Exception processing {tempFilePath_}: {ex}");
                    tempFilePath_ = $"{leftExpandedPath}.rpctemp{RandomString()}{con}";
                }
            }

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("RFH Starting Download for " + leftExpandedPath + "in con : " + con.ToString());
            }

            #region Solution for windows to mac switch empty packet issue

            byte[] CI32protocolBytes1 = new byte[8];
            SocketCommunication.GetInstance.Receive(ref CI32protocolBytes1, 8, 0, con, true);
            Int64 fileLen = BitConverter.ToInt64(CI32protocolBytes1, 0);
            // The branch depends on the length and the host. With ack-fix support and a host that
            // is not a Mac, -1 creates an empty file but 0 falls through to the normal path with
            // an expected size of 0. Without ack-fix support, or with a Mac host, any length below
            // 1 takes the second branch.
            if (fileLen < 0 && BInstance.VersionCheckForAckFix() >= 0 && !App.ISHostMAC)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Entered into new 0 kb flow");
                }
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("fileLen < 0");
                }

                // The remote path is passed as well so that CreateZeroKBFileForMAC can look up
                // that entry's last-modified time in the JSON list.
                CreateZeroKBFileForMAC(leftExpandedPath, tempFilePath);
                return retvalue;
            }
            else if ((fileLen < 1 && BInstance.VersionCheckForAckFix() < 0) || (fileLen < 1 && App.ISHostMAC))
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Entered into old 0 kb flow");
                }
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile($"fileLen < 1 {fileLen}");
                }

                CreateZeroKBFileForMAC(leftExpandedPath, tempFilePath);

                long file_size = 0;
                // A zero-size record with FT_ABORTED status is appended to App.JsonArray unless an
                // identical serialized string is already there.
                FileDetails file = new FileDetails();
                file.file_name = leftExpandedPath.Substring(leftExpandedPath.LastIndexOf('\\') + 1);
                file.file_size = BInstance.SizeConvertor(file_size.ToString());
                file.transferred_size = file_size.ToString();
                file.transfer_type = RPCConstants.FT_DOWNLOAD;
                file.viewer_type = "1";
                file.host_name = App.decodedhostdesc;
                file.machine_id = App.MACID;
                file.transfer_status = RPCConstants.FT_ABORTED;
                file.host_ip = App.HostPublicIP;
                file.viewer_name = App.ViewerHostDec;
                // For connection types 1 and 3 the record carries the viewer's local IP; for other
                // types it carries the public IP.
                if (App.connType == 1 || App.connType == 3)
                {
                    file.viewer_ip = App.ViewerLocalIP;
                }
                else
                {
                    file.viewer_ip = App.ViewerPublicIP;
                }
                string jsonObj = JsonConvert.SerializeObject(file);
                if (!App.JsonArray.Contains(jsonObj))
                {
                    App.JsonArray.Add(jsonObj);
                }
                return retvalue;
            }
            #endregion

            byte[] lenBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lenBytes, 4, 0, con, true);
            int tempStrLen = BitConverter.ToInt32(lenBytes, 0);

            byte[] lmdBytes = new byte[tempStrLen];
            SocketCommunication.GetInstance.Receive(ref lmdBytes, tempStrLen, 0, con, true);
            string lmdFile = Encoding.UTF8.GetString(lmdBytes, 0, tempStrLen);
            return StartRestoreEngine(leftExpandedPath, fileLen, lmdFile, tempFilePath_, ref stopwatch, con, itansferindex);
        }

        /// <summary>
        /// Replaces any existing local file with an empty one. If the JSON list has an entry whose
        /// filepath equals the remote path, its last-modified text is read as month/day/year,
        /// whitespace and hour:minute:second, and set as the last write time. With stream
        /// enumeration h2venum is null, so no time is set. Every failure here is either logged or
        /// ignored.
        /// </summary>
        private void CreateZeroKBFileForMAC(string filePath, string tempFilePath)
        {
            try
            {
                string lastError = string.Empty;

                // Check if file exists and attempt to delete it
                if (LongFilePathHandler.LongPathFileStatus(filePath, out lastError) == PathStatus.FileExists)
                {
                    if (App.TestingLogEnable) 
                        RPCFTLog.WriteLogFile("Overwriting Existing file at CreateZeroKBFileForMAC : " + filePath);
                    try
                    {
                        LongFilePathHandler.DeleteFile(filePath, out string lastError1);
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("File deletion failed at CreateZeroKBFileForMAC [" + filePath + "]" + ex.ToString());
                    }
                }

                // Create a new FileStream for the file
                FileStream fs = LongFilePathHandler.OpenFileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, out lastError);
                if (fs != null)
                {
                    fs.Close();  // Ensure the file is closed properly after creation
                }
                else
                {
                    RPCFTLog.WriteLogFile("E @ CreateFile: " + lastError);
                }

                // Set last write time for the file if LMD is available
                if (h2venum != null && h2venum.H2VFileList != null)
                {
                    string lmd = h2venum.H2VFileList.FirstOrDefault(x => x.filepath == tempFilePath)?.lmd;

                    if (!string.IsNullOrEmpty(lmd))
                    {
                        try
                        {
                            string[] date = lmd.Split('/');
                            // A null separator array makes Split break on whitespace, separating
                            // the year from the time part.
                            string[] yearTime = date[2].Split((char[])null); // Year and time part
                            string[] time = yearTime[1].Split(':');

                            DateTime lastWriteTime = new DateTime(
                                Convert.ToInt32(yearTime[0]), // Year
                                Convert.ToInt32(date[0]),     // Month
                                Convert.ToInt32(date[1]),     // Day
                                Convert.ToInt32(time[0]),     // Hour
                                Convert.ToInt32(time[1]),     // Minute
                                Convert.ToInt32(time[2])      // Second
                            );

                            LongFilePathHandler.SetLongPathFileProperties(filePath, null, null, null, lastWriteTime, out lastError);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Writes a file from a chunk stream into TempFilepath in append mode. When the stream ends
        /// it moves the temp file onto filePath and applies the last-modified time, unless stopFT
        /// or a host access error occurred, in which case the temp file is deleted. It returns
        /// false only for a TCP-to-UDP switch, which makes the caller resume. An exception closes
        /// the file, records it as aborted and is rethrown to Download_File.
        /// </summary>
        private bool StartRestoreEngine(string filePath, long originalSize, string lmdFile, string TempFilepath, ref Stopwatch stopwatch, int con, int itansferindex)
        {
            bool retvalue = true;
            bool isUdpSwitchAckReturned = false;
            bool metadataContainsSystem = false;
            String backupPath = filePath;

            string lastErrorMessage = string.Empty;
            bool isHostIssue = false;
            int bytesReceived = 0;
            FileStream newR = null;

            // Paths of up to 248 characters use a plain FileStream; longer ones are opened through
            // the long-path helper.
            if (TempFilepath.Length <= 248)
            {
                newR = new FileStream(TempFilepath, FileMode.Append, FileAccess.Write);
            }
            else
            {
                newR = LongFilePathHandler.OpenFileStream(TempFilepath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, out lastErrorMessage);
            }
            try
            {
                int AckFix = BInstance.VersionCheckForAckFix();
                bool AckAfter25Chunk = BInstance.VersionCheckForAckAfter25Chunk() >= 0;
                bool chuckBlockTransfer = BInstance.VersionCheckForBigChunkTransfer();
                bool isUdpAckSend = false;
                int chunkSendCount = 0;

                do
                {
                    byte[] SI32len = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref SI32len, 4, 60000, con, true);
                    Int32 initialLen = BitConverter.ToInt32(SI32len, 0);

                    // A length below 1 ends the stream: -5 sets the H2V stop flag, -1 marks a host
                    // read/write permission failure, and -50 returns false to switch to UDP. Any
                    // other value switches this connection to UDP only if a switch acknowledgement
                    // was already sent.
                    if (initialLen < 1)
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("initialLen < 1 :" + initialLen.ToString());
                        }

                        // In big-chunk mode with hostOsType "2", the single end-of-file byte is
                        // sent before the end signal is handled.
                        if (chuckBlockTransfer && App.hostOsType == "2")
                        {
                            SendH2VEndOfFileForMAC(con);
                        }


                        if (initialLen == -5)
                        {
                            App.H2VStopDic[itansferindex] = true;
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Stop FT : Restore Engine");
                        }
                        else if (initialLen == -1)
                        {
                            App.H2VSourcePerIssueDic[itansferindex] = true;
                            isHostIssue = true;
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Host File Access Denied : " + filePath);
                        }
                        else if (initialLen == -50)
                        {
                            retvalue = false;
                            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V StartRestoreEngine Recieved -50 from Host to Switch to UDP so return");
                            return false;
                        }
                        else if (isUdpSwitchAckReturned)
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V StartRestoreEngine Switch to UDP for -50 not response state");
                            H2VUDPSwitchUpdate(con);
                        }
                        break;
                    }
                    else
                    {
                        chunkSendCount++;
                    }

                    if (chuckBlockTransfer)
                    {
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Data Received : " + chunkSendCount.ToString());

                        // In big-chunk mode every chunk is acknowledged, and the returned flag
                        // records whether the switch acknowledgement has been sent.
                        isUdpSwitchAckReturned = SendH2VChuckACK(con, chunkSendCount, ref isUdpAckSend);
                    }
                    else if (AckFix >= 0)
                    {
                        // Send ack at every 25MB from Viewer (Currently Bidirectional supported).
                        bool sendAckForSuccess = false;
                        if (AckAfter25Chunk)
                        {
                            // With 25-chunk acknowledgements, chunks 25, 50, 75 and so on are
                            // acknowledged; without them every chunk is acknowledged.
                            if (chunkSendCount % 25 == 0)
                            {
                                sendAckForSuccess = true;
                                if (App.TestingLogEnable)
                                    RPCFTLog.WriteLogFile("H2V StartRestoreEngine 25 Ack : " + con.ToString());
                            }
                        }
                        else
                        {
                            sendAckForSuccess = true;
                        }

                        if (sendAckForSuccess)
                        {
                            // Check for switching Tcp to Udp
                            if (BInstance.SwichToUdpCheck(con))
                            {
                                RPCFTLog.WriteLogFile("H2V StartRestoreEngine Switch TCP to UDP : " + con.ToString());
                                // After 50 is sent, the rest of this pass still reads and writes
                                // the current chunk; the loop then ends and the method returns
                                // false so that Download_File resumes the file.
                                retvalue = false; // to switch from tcp to udp
                                byte[] buffer1 = new byte[1];
                                buffer1[0] = Convert.ToByte(50);
                                SocketCommunication.GetInstance.Send(buffer1, 1, con, true);
                                RPCFTLog.WriteLogFile("H2V StartRestoreEngine 50 Ack Sent : " + con.ToString());
                            }
                            else
                            {
                                byte[] ByteBuffer1 = new byte[1];
                                ByteBuffer1[0] = Convert.ToByte(68);
                                SocketCommunication.GetInstance.Send(ByteBuffer1, 1, con, true);
                            }
                        }
                    }

                    byte[] SI32IsCompressed = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref SI32IsCompressed, 4, 0, con, true);
                    Int32 isCompressed = BitConverter.ToInt32(SI32IsCompressed, 0);
                    // A zero in this field means the chunk is raw with initialLen bytes; any other
                    // value is the byte count of the compressed chunk that follows.
                    if (isCompressed == 0)
                        metadataContainsSystem = true;
                    else
                        metadataContainsSystem = false;

                    // Connection types 2 and 4, and Mac hosts that pass the remove-encryption
                    // check, send chunks unencrypted. Every other case reads a second 4-byte
                    // length and decrypts before any decompression.
                    if (App.connType == 2 || App.connType == 4 || ((App.ISHostMAC) && BInstance.VersionCheckForRemoveEncryption() >= 0))
                    {
                        if (!metadataContainsSystem)
                        {
                            byte[] newPacket = new byte[isCompressed];
                            SocketCommunication.GetInstance.Receive(ref newPacket, isCompressed, 0, con, true);

                            byte[] uncompressedData = compressTool.UncompressData(newPacket);
                            if (uncompressedData.Length != 0)
                            {
                                try
                                {
                                    newR.Write(uncompressedData, 0, uncompressedData.Length);
                                    bytesReceived = bytesReceived + uncompressedData.Length;
                                }
                                catch (Exception es)
                                {
                                    // A write failure only sets the partial-failure flag; the loop
                                    // keeps reading so that the socket stream stays in step with
                                    // the host.
                                    App.H2VPartialTransferFailureDic[itansferindex] = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + backupPath + "\n e: " + es.Message.ToString());
                                }
                            }
                            Array.Clear(newPacket, 0, newPacket.Length);
                            Array.Clear(uncompressedData, 0, uncompressedData.Length);
                        }
                        else
                        {
                            byte[] newPacket = new byte[initialLen];
                            SocketCommunication.GetInstance.Receive(ref newPacket, initialLen, 0, con, true);
                            if (newPacket.Length != 0)
                            {
                                try
                                {
                                    newR.Write(newPacket, 0, newPacket.Length);
                                    bytesReceived = bytesReceived + newPacket.Length;
                                }
                                catch (Exception es)
                                {
                                    App.H2VPartialTransferFailureDic[itansferindex] = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + backupPath + "\n e: " + es.Message.ToString());
                                }
                            }
                            Array.Clear(newPacket, 0, newPacket.Length);
                        }
                    }
                    else
                    {
                        byte[] SI32Len1 = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref SI32Len1, 4, 0, con, true);
                        Int32 initialLen1 = BitConverter.ToInt32(SI32Len1, 0);

                        if (!metadataContainsSystem)
                        {

                            byte[] newPacket = new byte[initialLen1];
                            SocketCommunication.GetInstance.Receive(ref newPacket, initialLen1, 0, con, true);
                            byte[] decryptData2 = encryptTool.DecryptData(newPacket);
                            byte[] uncompressedData1 = compressTool.UncompressData(decryptData2);

                            if (uncompressedData1.Length != 0)
                            {
                                try
                                {
                                    newR.Write(uncompressedData1, 0, uncompressedData1.Length);
                                    bytesReceived = bytesReceived + uncompressedData1.Length;
                                }
                                catch (Exception es)
                                {
                                    App.H2VPartialTransferFailureDic[itansferindex] = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + backupPath + "\n e: " + es.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            byte[] newPacket = new byte[initialLen1];
                            SocketCommunication.GetInstance.Receive(ref newPacket, initialLen1, 0, con, true);
                            byte[] decryptData2 = encryptTool.DecryptData(newPacket);
                            if (decryptData2.Length != 0)
                            {
                                try
                                {
                                    newR.Write(decryptData2, 0, decryptData2.Length);
                                    bytesReceived = bytesReceived + decryptData2.Length;
                                }
                                catch (Exception es)
                                {
                                    App.H2VPartialTransferFailureDic[itansferindex] = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + backupPath + "\n e: " + es.Message.ToString());
                                }
                            }
                        }
                    }
                    // Progress is reported with the chunk's wire length (initialLen), not with the
                    // number of bytes written.
                    if (App.bSupportMultipleFT)
                    {
                        BInstance.UpdateMultipleTransferUI(itansferindex, backupPath, initialLen, stopwatch.Elapsed);
                    }
                    else
                    {
                        BInstance.UpdateComment(backupPath, initialLen, originalSize, stopwatch.Elapsed, itansferindex, con);
                    }
                } while (retvalue == true);
                if (!retvalue)
                {
                    RPCFTLog.WriteLogFile("H2V StartRestoreEngine return for udp switch : " + con.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (newR != null)
                {
                    newR.Flush(true);
                    newR.Close();
                    newR = null;
                    FileDetails file = new FileDetails();
                    file.file_name = backupPath.Substring(backupPath.LastIndexOf('\\') + 1);
                    file.file_size = BInstance.SizeConvertor(originalSize.ToString());
                    file.transferred_size = BInstance.SizeConvertor(bytesReceived.ToString());
                    file.transfer_type = RPCConstants.FT_DOWNLOAD;
                    file.viewer_type = "1";
                    file.host_name = App.decodedhostdesc;
                    file.machine_id = App.MACID;
                    file.transfer_status = RPCConstants.FT_ABORTED;
                    file.host_ip = App.HostPublicIP;
                    file.viewer_name = App.ViewerHostDec;
                    if (App.connType == 1 || App.connType == 3)
                    {
                        file.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        file.viewer_ip = App.ViewerPublicIP;
                    }
                    string jsonObj = JsonConvert.SerializeObject(file);
                    if (!App.JsonArray.Contains(jsonObj))
                    {
                        App.JsonArray.Add(jsonObj);
                    }
                }
                RPCFTLog.WriteLogFile("Exception in RestoreitemForDragAndDrop [" + backupPath + "][ " + ex.ToString() + "]");
                throw ex;
            }
            finally
            {
                // The finally block also runs for the -50 return and for exceptions; after an
                // exception newR is already null, so no second record is made.
                if (retvalue)
                {
                    if (newR != null)
                    {
                        newR.Dispose();
                        newR.Close();
                        newR = null;
                        FileDetails file = new FileDetails();
                        file.file_name = backupPath.Substring(backupPath.LastIndexOf('\\') + 1);
                        file.file_size = BInstance.SizeConvertor(originalSize.ToString());
                        file.transferred_size = BInstance.SizeConvertor(bytesReceived.ToString());
                        file.transfer_type = RPCConstants.FT_DOWNLOAD;
                        file.viewer_type = "1";
                        file.host_name = App.decodedhostdesc;
                        file.machine_id = App.MACID;
                        file.host_ip = App.HostPublicIP;
                        file.viewer_name = App.ViewerHostDec;
                        // Only bytes written during this call are compared with originalSize: 1000
                        // of 1000 bytes is recorded as FT_SUCCESS, and 600 of 1000 as FT_ABORTED.
                        if (originalSize == bytesReceived)
                        {
                            file.transfer_status = RPCConstants.FT_SUCCESS;
                        }
                        else
                        {
                            file.transfer_status = RPCConstants.FT_ABORTED;
                        }
                        if (App.connType == 1 || App.connType == 3)
                        {
                            file.viewer_ip = App.ViewerLocalIP;
                        }
                        else
                        {
                            file.viewer_ip = App.ViewerPublicIP;
                        }
                        string jsonObj = JsonConvert.SerializeObject(file);
                        if (!App.JsonArray.Contains(jsonObj))
                        {
                            App.JsonArray.Add(jsonObj);
                        }
                    }

                }
                else
                {
                    if (newR != null)
                    {
                        newR.Dispose();
                        newR = null;
                    }
                }
            }

            if (!retvalue)
            {
                RPCFTLog.WriteLogFile("StartRestoreEngine Return");
                return false;
            }

            // The H2V stop flag set on -5 is not checked here; only stopFT and a host access error
            // lead to the cleanup branch.
            if (!App.GetstopFT(itansferindex) && isHostIssue == false)
            {
                if (LongFilePathHandler.LongPathFileStatus(filePath, out lastErrorMessage) == PathStatus.FileExists)
                {
                    try
                    {
                        if (App.TestingLogEnable) 
                            RPCFTLog.WriteLogFile("Overwriting Existing file at " + filePath);
                        LongFilePathHandler.SetFileAttributesNormal(filePath, out lastErrorMessage);
                        // If the old file cannot be deleted, the temp file is moved to "RPC" plus
                        // the original name in the same folder, for example "C:\dl\RPCa.txt", and
                        // a move to the original name is still attempted afterwards.
                        if (!LongFilePathHandler.DeleteFile(filePath, out lastErrorMessage))
                        {
                            RPCFTLog.WriteLogFile("File deletion failed [" + filePath + "] Error: " + lastErrorMessage);

                            int startingindex = filePath.LastIndexOf("\\");
                            string restofNewFilePath = filePath.Substring(startingindex + 1);
                            string newFilePath = filePath.Substring(0, startingindex) + "\\RPC" + restofNewFilePath;

                            if (!LongFilePathHandler.MoveLongPathFile(TempFilepath, newFilePath, out lastErrorMessage))
                            {
                                RPCFTLog.WriteLogFile("@StartRestoreEngine1 : Rename failed source " + TempFilepath + " destination " + newFilePath);
                            }
                        }

                        if (!LongFilePathHandler.MoveLongPathFile(TempFilepath, filePath, out lastErrorMessage))
                        {
                            RPCFTLog.WriteLogFile("@StartRestoreEngine2 : Rename failed source " + TempFilepath + " destination " + filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("File deletion failed [" + filePath + "]" + ex.ToString());
                        int startingindex = filePath.LastIndexOf("\\");
                        string restofNewFilePath = filePath.Substring(startingindex + 1);
                        string newFilePath = filePath.Substring(0, startingindex) + "\\RPC" + restofNewFilePath;

                        RPCFTLog.WriteLogFile("NewFilePath [" + newFilePath + "]");
                        if (!LongFilePathHandler.MoveLongPathFile(TempFilepath, newFilePath, out lastErrorMessage))
                        {
                            RPCFTLog.WriteLogFile("@StartRestoreEngine3 : Rename failed source " + TempFilepath + " destination " + filePath);
                        }
                    }
                }
                else
                {
                    if (!LongFilePathHandler.MoveLongPathFile(TempFilepath, filePath, out lastErrorMessage))
                    {
                        RPCFTLog.WriteLogFile("@StartRestoreEngine4 : Rename failed source " + TempFilepath + " destination " + filePath);
                    }
                }

                try
                {
                    try
                    {
                        // The last-modified text is first parsed as month/day/year, whitespace and
                        // hour:minute:second; if that parse throws, Convert.ToDateTime is tried
                        // instead.
                        string[] date = lmdFile.Split('/');
                        string[] yearTime = date[2].Split((char[])null); //year and time part
                        string[] time = yearTime[1].Split(':');
                        DateTime lastWriteTime = new DateTime(Convert.ToInt32(yearTime[0]), Convert.ToInt32(date[0]), Convert.ToInt32(date[1]), Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2]));
                        if (!LongFilePathHandler.SetLongPathFileProperties(filePath, null, null, null, lastWriteTime, out lastErrorMessage))
                        {
                            RPCFTLog.WriteLogFile("Failed to set last write time " + lastErrorMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        File.SetLastWriteTime(filePath, Convert.ToDateTime(lmdFile));
                        if (!LongFilePathHandler.SetLongPathFileProperties(filePath, null, null, null, Convert.ToDateTime(lmdFile), out lastErrorMessage))
                        {
                            RPCFTLog.WriteLogFile("Failed to set last write time " + lastErrorMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("last write for " + filePath + " couldnot be updated updated. Exception: " + ex.Message);
                }

                nFiles++;
            }
            else
            {
                if (isHostIssue)
                {
                    BInstance.UpdateMultipleTransferLogsUI(filePath + " remote to local transfer failed");
                }
                else
                {
                    BInstance.UpdateMultipleTransferLogsUI(filePath + " remote to local transfer cancelled");
                }
                try
                {
                    // On a stop or host failure the partial temp file is removed, so a later
                    // download of this path starts from offset 0.
                    if (LongFilePathHandler.LongPathFileStatus(TempFilepath, out lastErrorMessage) == PathStatus.FileExists)
                    {
                        LongFilePathHandler.SetFileAttributesNormal(TempFilepath, out lastErrorMessage);
                        LongFilePathHandler.DeleteFile(TempFilepath, out lastErrorMessage);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Couldn't delete " + TempFilepath + ". Exception: " + ex.Message);
                }
            }
            return retvalue;
        }

        /// <summary>
        /// Acknowledges one chunk in big-chunk mode. The first time SwichToUdpCheck returns true it
        /// sends 50, sets the ref flag and returns true; after that the check is skipped, and every
        /// other chunk gets 68 and a false result. The caller keeps the result so it can switch to
        /// UDP if the stream ends without a -50.
        /// </summary>
        private bool SendH2VChuckACK(int con, int blockCount, ref bool bUDPSwitchAckSent)
        {
            if (!bUDPSwitchAckSent && BInstance.SwichToUdpCheck(con))
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Switch TCP to UDP : " + blockCount.ToString());

                byte[] SwitchTcpTo = new byte[1];
                SwitchTcpTo[0] = Convert.ToByte(50);
                SocketCommunication.GetInstance.Send(SwitchTcpTo, 1, con, true);
                bUDPSwitchAckSent = true;
                RPCFTLog.WriteLogFile(con.ToString() + " -> H2V 50 Ack Sent : " + blockCount.ToString());

                return true;
            }
            else
            {
                byte[] ByteBuffer1 = new byte[1];
                ByteBuffer1[0] = Convert.ToByte(68);
                SocketCommunication.GetInstance.Send(ByteBuffer1, 1, con, true);

                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile(con.ToString() + " -> H2V Ack Sent : " + blockCount.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends the single byte 69; StartRestoreEngine calls this when a big-chunk stream ends and
        /// hostOsType is "2".
        /// </summary>
        void SendH2VEndOfFileForMAC(int con)
        {
            byte[] ByteBuffer1 = new byte[1];
            ByteBuffer1[0] = 69;
            SocketCommunication.GetInstance.Send(ByteBuffer1, 1, con, true);
        }


        /// <summary>
        /// Builds six characters from values 1 to 6. Floor(26 * r + 65) falls between 65 and 90,
        /// which is 'A' to 'Z', and the result is lowercased to six letters from a to z. It returns
        /// "rpctemp1" if an exception occurs.
        /// </summary>
        String RandomString()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                Random random = new Random();

                for (int i = 1; i < 7; i++)
                {
                    char c = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    builder.Append(c);
                }

                return builder.ToString().ToLower();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while creating random string [" + ex.ToString() + "]");
                return "rpctemp1";
            }
        }

        /// <summary>
        /// Removes the same control characters and the symbols '/', '*', '?', '"', '&lt;', '&gt;'
        /// and '|' as the regex in the restore methods, keeping ':' and '\'; for example
        /// "C:\dl\x&lt;1&gt;.txt" becomes "C:\dl\x1.txt". The Contains test means Replace runs only
        /// when at least one of these characters is present.
        /// </summary>
        public string ValidateFilePath(string tempPath)
        {
            if (tempPath.Contains("\a") || tempPath.Contains("\b") || tempPath.Contains("\f") || tempPath.Contains("\n") || tempPath.Contains("\r") || tempPath.Contains("\t")
                || tempPath.Contains("\v") || tempPath.Contains("\0") || tempPath.Contains("/") || tempPath.Contains("*") || tempPath.Contains("?") || tempPath.Contains("\"")
                || tempPath.Contains("<") || tempPath.Contains(">") || tempPath.Contains("|"))
            {
                tempPath = tempPath.Replace("\a", "")
                                            .Replace("\b", "")
                                            .Replace("\f", "")
                                            .Replace("\n", "")
                                            .Replace("\r", "")
                                            .Replace("\t", "")
                                            .Replace("\v", "")
                                            .Replace("\0", "")
                                            .Replace("*", "")
                                            .Replace("?", "")
                                            .Replace("\"", "")
                                            .Replace("<", "")
                                            .Replace(">", "")
                                            .Replace("|", "")
                                            .Replace("/", "");

            }
            return tempPath;
        }
    }
}
