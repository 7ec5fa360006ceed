/*
 * Builds the list of files to copy from a remote host to this computer for one transfer. H2VEnum
 * sends the chosen host items as JSON, then reads the host's enumeration in chunks until the
 * status stops being "inprogress". It maps each host path into the local destination folder and
 * drops items that fall outside it, are too long or hold invalid characters. It uses Existence to
 * split the rest into folders to create, new files and files already present. Unchanged existing
 * files are skipped, changed ones go through an overwrite prompt, and the result ends in
 * H2VFileList in host-path form.
 */
using Newtonsoft.Json;
using ObbeZa.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ObbeZa
{
    /// <summary>
    /// Holds the settings of one host-to-viewer transfer: the transfer index keys the App stop flag
    /// and per-transfer dictionaries, and the connection number prefixes every log line and goes to
    /// every CommonEnum call.
    /// </summary>
    class H2VEnum
    {
        /// <summary>
        /// Starts as an empty list and is replaced only at the end of GetH2VTransferList, so a
        /// failed read or an early stop leaves it empty.
        /// </summary>
        public List<TransferFileDetails> H2VFileList;
        private FileTransferMainUI BrowserInstance = null;
        private FileTransferH2V Fileh2v;
        int itansferindex;
        int con;
        bool bUDPtransfer;
        /// <summary>
        /// Local destination root; ends with a backslash once either receiving method has run, so
        /// the prefix checks and path mapping line up.
        /// </summary>
        string ViewerDestPath;
        string HostSourcePath;
        /// <summary>
        /// leftpath is the local (viewer) destination and rightpath the host source folder.
        /// </summary>
        public H2VEnum(string leftpath, string rightpath, int index, int connection, bool transfer, FileTransferMainUI browserInstance, FileTransferH2V filetransferh2v)
        {
            H2VFileList = new List<TransferFileDetails>();
            BrowserInstance = browserInstance;
            Fileh2v = filetransferh2v;
            itansferindex = index;
            con = connection;
            bUDPtransfer = transfer;
            ViewerDestPath = leftpath;
            HostSourcePath = rightpath;
        }
        /// <summary>
        /// Serializes the selected host paths into one JSON array and lets CommonEnum split it into
        /// chunks for the given connection.
        /// </summary>
        public bool H2VSendSelectedList(List<string> h2vSelectedList)
        {
            string h2vSelecteditemsJlist = JsonConvert.SerializeObject(h2vSelectedList);
            return CommonEnum.GetInstance.SendJsonDataChunkWise(h2vSelecteditemsJlist, itansferindex, con, bUDPtransfer, false);
        }

        /// <summary>
        /// Returns false only when a chunk read fails; a chunk that will not deserialize is
        /// ignored, and errors while building the list are logged while the result stays true.
        /// </summary>
        public bool ReceiveEnumeratedItemJsonListFromHost()
        {
            RPCFTLog.WriteLogFile(con + " -> Receiving Enumerated Item Json List From Host ");

            // Both roots need a trailing backslash for RemoteToLocalPath and for the StartsWith
            // test in IsWithinViewerDestPath.
            if (!ViewerDestPath.EndsWith(@"\"))
                ViewerDestPath += @"\";

            if (!HostSourcePath.EndsWith(@"\"))
                HostSourcePath += @"\";

            bool bresult = true;
            string receivedData = string.Empty;
            string receivedDataStatus = string.Empty;
            List<TransferFileDetails> receivedHostFilesEnumeratedDetails = new List<TransferFileDetails>();
            List<string> hostLongPathSkipFilesList = new List<string>();

            // Each chunk carries items plus a status; reading goes on while the last good status
            // is "inprogress".
            do
            {
                if (CommonEnum.GetInstance.ReadJsonDataChuckWise(ref receivedData, itansferindex, con, bUDPtransfer))
                {
                    H2VEnumItemsInfoWithStatus h2VEnumItemsInfoList = null;
                    try
                    {
                        // A bad chunk leaves the status as it was, so reading goes on after a bad
                        // chunk in mid-stream but stops if the very first chunk is bad (the status
                        // is still empty).
                        h2VEnumItemsInfoList = JsonConvert.DeserializeObject<H2VEnumItemsInfoWithStatus>(receivedData);
                    }
                    catch (Exception) { }

                    if (h2VEnumItemsInfoList != null)
                    {
                        var items_details = h2VEnumItemsInfoList.h2v_items_details;
                        var long_path_items_details = h2VEnumItemsInfoList.h2v_long_path_items_details;
                        receivedDataStatus = h2VEnumItemsInfoList.status;

                        int items_details_count = 0;
                        if (items_details != null)
                        {
                            items_details_count = items_details.Count();
                            receivedHostFilesEnumeratedDetails.AddRange(items_details);
                        }
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile(con + " -> Received Enumerated Data Count : " + items_details_count + "  //  Status : " + receivedDataStatus);
                        }
                        if (long_path_items_details != null)
                        {
                            // The host reports paths it could not handle separately; only their
                            // paths are kept, so they can be reported as skipped.
                            var fileSkippedList = long_path_items_details.Select(x => x.filepath).ToList();
                            hostLongPathSkipFilesList.AddRange(fileSkippedList);
                        }
                    }
                }
                else
                {
                    // Stops at once without building a transfer list, so H2VFileList keeps its
                    // empty value.
                    bresult = false;
                    return bresult;
                }

            } while (receivedDataStatus == "inprogress");

            // Rewrites each host path under the local destination; size, last-modified text and
            // type are copied unchanged.
            receivedHostFilesEnumeratedDetails = receivedHostFilesEnumeratedDetails.Select(x => new TransferFileDetails()
            {
                filepath = CommonEnum.GetInstance.RemoteToLocalPath(x.filepath, HostSourcePath, ViewerDestPath),
                size = x.size,
                lmd = x.lmd,
                type = x.type
            }).ToList();

            int mappedItemsCount = receivedHostFilesEnumeratedDetails.Count;
            // Drops mapped paths that do not stay inside the destination root, and logs how many
            // were dropped.
            receivedHostFilesEnumeratedDetails = receivedHostFilesEnumeratedDetails.Where(x => IsWithinViewerDestPath(x.filepath)).ToList();
            if (receivedHostFilesEnumeratedDetails.Count != mappedItemsCount)
            {
                RPCFTLog.WriteLogFile(con + " -> Skipped H2V Items outside the destination folder : " + (mappedItemsCount - receivedHostFilesEnumeratedDetails.Count));
            }

            try
            {
                GetH2VTransferList(receivedHostFilesEnumeratedDetails, hostLongPathSkipFilesList);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile(con + " -> @E GetH2VTransferList - " + e.ToString());
            }

            return bresult;
        }

        /// <summary>
        /// Accepts a path only if it starts with the destination root (case-insensitive) and no
        /// part of the rest is a run of dots. For example, with root C:\Dest\, "C:\Dest\..\x" is
        /// rejected because of its ".." part, while "C:\Dest\a..b\x" is kept.
        /// </summary>
        private bool IsWithinViewerDestPath(string localPath)
        {
            if (string.IsNullOrEmpty(localPath) || !localPath.StartsWith(ViewerDestPath, StringComparison.OrdinalIgnoreCase))
                return false;

            string relativePath = localPath.Substring(ViewerDestPath.Length);
            foreach (string segment in relativePath.Split('\\', '/'))
            {
                // A part counts as a run of dots when it contains ".." and is empty after trailing
                // spaces and dots are trimmed, as with ".." or "... ".
                if (segment.Contains("..") && segment.TrimEnd(' ', '.').Length == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs in this order: filter out long-path items, filter out invalid-character items, sort
        /// the rest by existence, create the missing folders, map paths back to host form, sort out
        /// existing files and prompt, then publish. A stop request between steps leaves H2VFileList
        /// untouched.
        /// </summary>
        private void GetH2VTransferList(List<TransferFileDetails> H2VTransferFilesList, List<string> H2VSkipFilesList)
        {
            RPCFTLog.WriteLogFile(con + " -> H2V Find the Existing Files at Viewer Side");

            List<TransferFileDetails> ExistingFiles = new List<TransferFileDetails>();
            HashSet<string> SkippedList = new HashSet<string>();
            HashSet<string> DoesntSupportCharList = new HashSet<string>();

            if (!ViewerDestPath.EndsWith(@"\"))
                ViewerDestPath += @"\";

            if (!HostSourcePath.EndsWith(@"\"))
                HostSourcePath += @"\";

            // Merges locally too-long paths with the host's own long-path list; the HashSet drops
            // duplicates so each path is reported once.
            SkippedList.UnionWith(H2VTransferFilesList.Where(x => CommonEnum.GetInstance.IsFilePathMoreThan248(x.filepath)).Select(y => y.filepath).ToList());
            SkippedList.UnionWith(H2VSkipFilesList);

            if (SkippedList.Count > 0)
            {
                RPCFTLog.WriteLogFile(con + " -> Skipped Files Count : " + SkippedList.Count);
                // Only entries that match a list path are removed here, but every entry in
                // SkippedList is counted, shown and logged.
                H2VTransferFilesList = H2VTransferFilesList.Where(y => !SkippedList.Contains(y.filepath)).ToList();

                HashSet<string> SkipListClone = new HashSet<string>();
                // The UI shows at most ten skipped entries and the log gets all of them. HashSet
                // order is not defined, so which ten appear is arbitrary.
                if (SkippedList.Count > 10)
                    SkipListClone.UnionWith(SkippedList.ToList().GetRange(0, 10));
                else
                    SkipListClone = SkippedList;

                // The UI updates run in parallel, so the messages can appear in any order.
                Parallel.ForEach(SkipListClone, x =>
                {
                    BrowserInstance.UpdateProgress("Skip the File/Folder : " + x, con);
                    BrowserInstance.UpdateMultipleTransferLogsUI("File transfer from remote to local computer skipped as " + x + " exceeded 248-character");
                });

                Parallel.ForEach(SkippedList, x =>
                {
                    RPCFTLog.WriteLogFile(con + " -> Skipped H2V File due to Long path : " + x);
                });

                // Marks this transfer as having skipped long-path items.
                App.H2VSkippedFilesDic[itansferindex] = true;
            }

            // Uses the browser's Windows path check; the UI note lists the characters that count
            // as invalid.
            DoesntSupportCharList.UnionWith(H2VTransferFilesList.Where(x => BrowserInstance.IsPathDoesntSupportWindows(x.filepath)).Select(y => y.filepath).ToList());

            if (DoesntSupportCharList.Count > 0)
            {
                RPCFTLog.WriteLogFile(con + " -> Skipped Unsupported Files Count : " + DoesntSupportCharList.Count);
                H2VTransferFilesList = H2VTransferFilesList.Where(y => !DoesntSupportCharList.Contains(y.filepath)).ToList();

                HashSet<string> DoesntSupportCharClone = new HashSet<string>();
                if (DoesntSupportCharList.Count > 10)
                    DoesntSupportCharClone.UnionWith(DoesntSupportCharList.ToList().GetRange(0, 10));
                else
                    DoesntSupportCharClone = DoesntSupportCharList;

                Parallel.ForEach(DoesntSupportCharClone, x =>
                {
                    BrowserInstance.UpdateProgress("Skip the File/Folder : " + x, con);
                    BrowserInstance.UpdateMultipleTransferLogsUI("File transfer skipped from remote to local computer due to invalid characters. Note: " + x + "  cannot contain \\a, \\b, \\f, \\n, \\r, \\t, \\v, \\0, /, *, ?, \", <, >, |");
                });

                Parallel.ForEach(DoesntSupportCharList, x =>
                {
                    RPCFTLog.WriteLogFile(con + " -> Skipped H2V File due to invalid characters path : " + x);
                });

                App.H2VUnsupportedFilesDic[itansferindex] = true;
            }

            // The remaining work runs only if no stop was requested, and H2VFileList is assigned
            // only inside this block.
            if (!App.GetH2VStop(itansferindex))
            {
                Existence ex = new Existence(itansferindex);
                // After this call H2VTransferFilesList holds only new files, ExistingFiles holds
                // files already present, and ex.FolderList holds the folders to create.
                ex.ExistingFiles(ref H2VTransferFilesList, ref ExistingFiles);
                RPCFTLog.WriteLogFile(con + " -> Existing Files : " + ExistingFiles.Count() + "  ///  Folder Creation : " + ex.FolderList.Count());
                string lastlongpatherror = string.Empty;

                try
                {
                    // Folders are created before any file transfer; a failed folder is logged but
                    // the loop goes on, and a stop ends it early.
                    foreach (TransferFileDetails item in ex.FolderList)
                    {
                        if (App.GetH2VStop(itansferindex))
                            break;

                        if (LongFilePathHandler.CreateLongPathDirectories(item.filepath, out lastlongpatherror))
                        {
                            Fileh2v.nFolders++;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("GetH2VTransferList : Error in creating directory");
                        }
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile(con + " -> E @ Folder Creation : " + e.ToString());
                }

                // Turns the new-file list back into host paths; from here on every entry added to
                // the transfer list is in host form.
                H2VTransferFilesList = H2VTransferFilesList.Select(x => new TransferFileDetails()
                                                                            {
                                                                                filepath = CommonEnum.GetInstance.LocalToRemotePath(x.filepath, HostSourcePath, ViewerDestPath),
                                                                                size = x.size,
                                                                                lmd = x.lmd,
                                                                                type = x.type
                                                                            }).ToList();

                List<string> SimilarItemsList = new List<string>();
                List<TransferFileDetails> OverwriteFilesList;

                if (ExistingFiles.Count() > 0 && !App.GetH2VStop(itansferindex))
                {
                    List<TransferFileDetails> TempList = new List<TransferFileDetails>();
                    OverwriteFilesList = new List<TransferFileDetails>();

                    // Checks the existing files in parallel against the local disk. Matching size
                    // and last-modified text mark a file as unchanged and add its size to the
                    // skipped total; any other file becomes an overwrite candidate.
                    Parallel.ForEach(ExistingFiles, new System.Action<TransferFileDetails>(x => {
                        if (App.GetH2VStop(itansferindex))
                            return;

                        long file_size = 0;
                        string file_lastwritetime = string.Empty;
                        string itemlongpatherror;
                        ExtendedFileInfo extendedFileInfo;

                        // A file whose details cannot be read lands in neither list, so it is
                        // neither transferred nor offered for overwrite.
                        if (!LongFilePathHandler.GetLongFileItemDetailsFileInfo(x.filepath, out extendedFileInfo, out itemlongpatherror))
                        {
                            RPCFTLog.WriteLogFile("E @ FileDetailsCheck: Failed to get file details for path: " + x.filepath + " Error: " + itemlongpatherror);
                            return;
                        }

                        if (extendedFileInfo.Type == 0)
                        {
                            file_size = extendedFileInfo.Size;
                            file_lastwritetime = extendedFileInfo.LastWriteTime;

                            if (file_size == x.size && file_lastwritetime == x.lmd)
                            {
                                // Both the shared list and the skipped-size total on Fileh2v are
                                // updated by parallel workers, so they are changed only under this
                                // lock.
                                lock (SimilarItemsList)
                                {
                                    SimilarItemsList.Add(x.filepath);
                                    Fileh2v.TotalSizeToSkipH2V += file_size;
                                }
                            }
                            else
                            {
                                lock (OverwriteFilesList)
                                {
                                    OverwriteFilesList.Add(x);
                                }
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("E @ FileDetailsCheck: Path is a directory, not a file: " + x.filepath);
                        }
                    }));

                    // Candidates get host paths like the other entries, and that host path is the
                    // one shown in the prompt.
                    TempList = OverwriteFilesList.ToList();
                    TempList = TempList.Select(x => new TransferFileDetails()
                    {
                        filepath = CommonEnum.GetInstance.LocalToRemotePath(x.filepath, HostSourcePath, ViewerDestPath),
                        size = x.size,
                        lmd = x.lmd,
                        type = x.type
                    }).ToList();

                    RPCFTLog.WriteLogFile(con + " -> Overwrite Files List Count : " + TempList.Count);

                    /*Overwrite message*/
                    bool bisRemembermetick = false;
                    bool bresult;
                    for (int item = 0; item < TempList.Count; item++)
                    {
                        string path = TempList[item].filepath;
                        bresult = false;
                        // Dispatcher.Invoke blocks until the message box on the UI thread returns,
                        // so bresult and the remember tick are set before they are read.
                        BrowserInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)(() =>
                        {
                            bresult = CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, path + " " + strings.Message_existsinthisComputerDoyouwanttooverridetheexistingfile, ref bisRemembermetick, 3, string.Format(strings.RemotePCHeader,ProductInfo.Name));
                        }));

                        // A stop after any prompt leaves the method at once, so H2VFileList is not
                        // updated.
                        if (App.GetH2VStop(itansferindex))
                            return;

                        // Without the remember tick each answer covers one file: yes adds it and
                        // no reports it as skipped.
                        if (!bisRemembermetick)
                        {
                            if (bresult)
                            {
                                H2VTransferFilesList.Add(TempList[item]);
                            }
                            else
                            {
                                BrowserInstance.UpdateProgress(strings.Text_Skipped + " : " + path, 0);
                            }
                            continue;
                        }

                        // With the remember tick, no ends the prompts and leaves this file and all
                        // files after it out.
                        if (!bresult)
                        {
                            //Not overwrite everything
                            break;
                        }

                        //overwrite everything
                        int rangeStart = item;
                        // With the remember tick, yes adds this file and all after it. For
                        // example, with 5 candidates and yes at index 2, GetRange(2, 3) adds
                        // indices 2 to 4.
                        int rangeCount = (TempList.Count - item);
                        H2VTransferFilesList.AddRange(TempList.GetRange(rangeStart, rangeCount));
                        break;
                    }
                    
                }

                // Tells the user about up to ten existing files that were left alone because they
                // did not change.
                if (!App.GetH2VStop(itansferindex))
                {
                    List<string> TempList = new List<string>();
                    if (SimilarItemsList.Count > 10)
                        TempList.AddRange(SimilarItemsList.ToList().GetRange(0, 10));
                    else
                        TempList.AddRange(SimilarItemsList);

                    Parallel.ForEach(TempList, item =>
                    {
                        BrowserInstance.UpdateMultipleTransferLogsUI(item + " already exists");
                    });
                    TempList.Clear();
                }

                RPCFTLog.WriteLogFile(con + " -> Adding Files to Global Dictionary : " + H2VTransferFilesList.Count());
                // Final list of host paths for this transfer: new files plus any files the user
                // chose to overwrite.
                H2VFileList = H2VTransferFilesList;
            }
        }
    }

    /// <summary>
    /// Splits an enumerated list into existing files, new items and folders, checking the local
    /// disk only where needed: every item under a missing folder is taken without checking.
    /// </summary>
    public class Existence
    {
        int itansferindex;
        public List<TransferFileDetails> fileFolderList;
        public List<TransferFileDetails> filesToTransfer;
        public List<TransferFileDetails> existsList;
        public List<TransferFileDetails> FolderList;

        public Existence(int index)
        {
            fileFolderList = new List<TransferFileDetails>();
            existsList = new List<TransferFileDetails>();
            FolderList = new List<TransferFileDetails>();
            filesToTransfer = new List<TransferFileDetails>();
            itansferindex = index;
        }
        /// <summary>
        /// Each CheckExistence call removes the head item from the working list (a missing folder
        /// also removes everything beneath it), so i-- brings the loop back to index 0 until the
        /// list is empty or a stop is requested.
        /// </summary>
        public void ExistingFiles(ref List<TransferFileDetails> h2vtransferfiles, ref List<TransferFileDetails> ExistingFiles)
        {
            fileFolderList = h2vtransferfiles;

            for (int i = 0; i < fileFolderList.Count(); i++)
            {
                if (!App.GetH2VStop(itansferindex))
                {
                    CheckExistence(fileFolderList[i]);
                    i--;
                }
                else
                    return;
            }

            // Type 1 marks folders and type 0 files; folders go to creation and files go back to
            // the caller as the list of new files to transfer.
            FolderList = filesToTransfer.Where(x => x.type == (1)).ToList();
            h2vtransferfiles = filesToTransfer.Where(x => x.type == (0)).ToList();
            ExistingFiles = existsList;
        }

        /// <summary>
        /// Sorts one item: an existing file goes to existsList and a missing file to
        /// filesToTransfer. A missing folder is added along with everything beneath it, while for
        /// an existing folder each item beneath it is checked.
        /// </summary>
        public void CheckExistence(TransferFileDetails item)
        {
            string path = item.filepath;
            bool isFolder = false;
            if (item.type == 1)
                isFolder = true;

            string lastLongpathError = string.Empty;
            PathStatus result = (LongFilePathHandler.LongPathFileStatus(path, out lastLongpathError));
            if (isFolder)
            {
                if (result == PathStatus.DoesNotExist)
                {
                    filesToTransfer.Add(item);
                    fileFolderList.Remove(item);
                    AddFilesInFolder(path);
                }
                else
                {
                    fileFolderList.Remove(item);
                    CheckFilesInFolder(path);
                }
            }
            else
            {
                if (result == PathStatus.Exist)
                {
                    existsList.Add(item);
                    fileFolderList.Remove(item);
                }
                else
                {
                    filesToTransfer.Add(item);
                    fileFolderList.Remove(item);
                }
            }
        }
        
        /// <summary>
        /// Folder and children are matched with a single trailing backslash so that a sibling such
        /// as "A2" is not taken as a child of "A". The working list is then replaced by a new list
        /// without those children.
        /// </summary>
        public void AddFilesInFolder(string folderPath)
        {
            List<TransferFileDetails> filesInfolder = fileFolderList.Where(x => x.filepath.StartsWith(folderPath.TrimEnd('\\') + @"\")).ToList();
            filesToTransfer.AddRange(filesInfolder);
            fileFolderList = fileFolderList.Except(filesInfolder).ToList();
        }
        
        /// <summary>
        /// Assumes the folder's children sit next to each other in the list: once a child has been
        /// handled, the first non-matching entry ends the scan.
        /// </summary>
        public void CheckFilesInFolder(string folderPath)
        {
            /*To find the files in a folder that when a folder contains files whose whole path already exists*/
            bool isSet = false;
            for (int i = 0; i < fileFolderList.Count(); i++)
            {
                if (!App.GetH2VStop(itansferindex))
                {
                    if (fileFolderList[i].filepath.StartsWith(folderPath))
                    {
                        isSet = true;
                        // The nested call removes at least the entry at i, so i-- keeps the next
                        // entry from being skipped.
                        CheckExistence(fileFolderList[i]);
                        i--;
                    }
                    else if (isSet)
                        return;
                }
                else
                    return;
            }
        }
    }
}
