/*
 * Receives the host's item enumeration in JSON chunks and rebases each host path from the host
 * source root onto the viewer destination. It drops entries flagged by the path-length check and
 * entries that resolve outside the destination. Existence then separates missing items from
 * existing ones. Missing folders and empty files are created locally, and existing files that
 * differ in size or timestamp are offered to the user for overwrite. The entries that remain are
 * mapped back to host paths and stored in H2VFileList, and App.H2VStop is polled throughout.
 */
using Newtonsoft.Json;
using ZalleRix.CommonClasses;
using ZalleRix.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;

namespace ZalleRix
{
    class H2VEnum
    {
        #region Private Declarations
        /// <summary>
        /// Assigned only at the end of a completed GetH2VTransferList, so it stays empty after a
        /// failed read or an early stop.
        /// </summary>
        public List<TransferFileDetails> H2VFileList;
        MainWindow MInstance;
        FileTransferH2V Fileh2v;
        string ViewerDestPath;
        string HostSourcePath;
        #endregion

        #region Public Method
        // Constructor
        public H2VEnum(MainWindow MainInstance, FileTransferH2V ftSubSeth2v)
        {
            H2VFileList = new List<TransferFileDetails>();
            MInstance = MainInstance;
            Fileh2v = ftSubSeth2v;

            ViewerDestPath = RPCConstants.LeftSourcePath;
            HostSourcePath = RPCConstants.RightSourcePath;
        }
        #endregion

        #region private Methods
        public bool ReceiveEnumeratedItemJsonListFromHost()
        {
            RPCViewerDnDLog.WriteLogFile(" Receiving Enumerated Item Json List From Host ");

            // Both roots are normalised to end with a backslash before any chunk is read or any
            // path is converted.
            if (!ViewerDestPath.EndsWith(@"\"))
            {
                ViewerDestPath = ViewerDestPath + @"\";
            }

            if (!HostSourcePath.EndsWith(@"\"))
            {
                HostSourcePath = HostSourcePath + @"\";
            }

            bool Result = true;
            string Response = string.Empty;
            string status = string.Empty;

            List<TransferFileDetails> Enumeratedh2vDetailsList = new List<TransferFileDetails>();

            // Reading continues while the latest parsed chunk reports "inprogress"; any other
            // status, including an empty one, ends the loop.
            do
            {
                // A failed read returns false at once and discards every chunk gathered so far.
                Result = CommonEnum.GetInstance.ReadJsonDataChuckWise(ref Response, false);
                if (!Result)
                {
                    return Result;
                }

                if (Response != null)
                {
                    H2VEnumItemsInfoWithStatus enumeratedh2vDetail = null;
                    try
                    {
                        // A chunk that fails to parse is ignored and status keeps its previous
                        // value, so a bad first chunk ends the loop with nothing received.
                        enumeratedh2vDetail = JsonConvert.DeserializeObject<H2VEnumItemsInfoWithStatus>(Response);
                    }
                    catch (Exception)
                    {
                    }

                    if (enumeratedh2vDetail != null)
                    {
                        List<TransferFileDetails> TempFileFolderList = enumeratedh2vDetail.h2v_items_details;
                        status = enumeratedh2vDetail.status;
                        int TempFileFolderCount = 0;

                        if (TempFileFolderList != null)
                        {
                            TempFileFolderCount = TempFileFolderList.Count();
                            Enumeratedh2vDetailsList.AddRange(TempFileFolderList);
                        }

                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile(" Received Enumerated Data Count : " + TempFileFolderCount + "  //  Status : " + status);
                        }
                    }
                }
            } while (status == "inprogress");


            // Each entry is rebuilt with its path rebased from HostSourcePath onto ViewerDestPath,
            // so the existence checks below work on local paths.
            Enumeratedh2vDetailsList = Enumeratedh2vDetailsList.Select(x => new TransferFileDetails { filepath = CommonEnum.GetInstance.RemoteToLocalPath(x.filepath, HostSourcePath, ViewerDestPath), size = x.size, lmd = x.lmd, type = x.type }).ToList();
            Enumeratedh2vDetailsList = Enumeratedh2vDetailsList.Where(x => CommonEnum.GetInstance.IsFilePathMoreThan248(x.filepath) == false).ToList();
            // Entries dropped by either filter never reach the existence check, so nothing is
            // created or transferred for them.
            Enumeratedh2vDetailsList = Enumeratedh2vDetailsList.Where(x => IsWithinViewerDestPath(x.filepath)).ToList();

            try
            {
                // Errors while building the transfer list are only logged; Result is still true
                // here, so the caller sees success.
                GetH2VTransferList(Enumeratedh2vDetailsList);
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("@E GetH2VTransferList - " + ex.ToString());
            }
            return Result;
        }

        private void GetH2VTransferList(List<TransferFileDetails> H2VTransferFilesList)
        {
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile(" H2V Finding the Existing Files at Viewer Side");
            }
            List<TransferFileDetails> OverwriteFilesList = new List<TransferFileDetails>();
            List<TransferFileDetails> TempOverwriteFilesList = new List<TransferFileDetails>();

            if (App.H2VStop) { return; }

            Existence existence = new Existence();
            // Afterwards H2VTransferFilesList holds only missing files (type 0),
            // OverwriteFilesList holds files that already exist, and existence.FolderList holds
            // the missing folders.
            existence.ExistingFiles(ref H2VTransferFilesList, ref OverwriteFilesList);
            RPCViewerDnDLog.WriteLogFile(" Existing Files : " + OverwriteFilesList.Count().ToString() + "  ///  Folder Creation : " + existence.FolderList.Count().ToString());

            try
            {
                // Folders are created before the empty files so that their parents exist; an
                // exception logs and skips the folders still left in the loop.
                if (existence.FolderList != null)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile(" Folder Creation Count " + existence.FolderList.Count());
                    }
                    foreach (TransferFileDetails item in existence.FolderList)
                    {
                        if (App.H2VStop) { break; }
                        Directory.CreateDirectory(item.filepath);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile(" E @ Folder Creation : " + ex.ToString());
            }

            // Zero-byte files are created locally here but stay in the list, so they are still
            // passed on with the other new files.
            H2VTransferFilesList.Where(x => x.size == 0 && !App.H2VStop).ToList().ForEach(Item =>
            {
                EmptyFileCreation(Item);
            });
            // The new files are stored in host-path form, the same form the overwrite candidates
            // are converted to below.
            H2VTransferFilesList = H2VTransferFilesList.Select(x => new TransferFileDetails { filepath = CommonEnum.GetInstance.LocalToRemotePath(x.filepath, HostSourcePath, ViewerDestPath), size = x.size, lmd = x.lmd, type = x.type }).ToList();

            if (OverwriteFilesList.Count() > 0 && !App.H2VStop)
            {
                Parallel.ForEach(OverwriteFilesList, (x) =>
                {
                    FileInfo fileInfo = new FileInfo(x.filepath);
                    long fileLength = fileInfo.Length;
                    // The local time is formatted like lmd, "MM/dd/yyyy HH:mm:ss" in invariant
                    // culture, so the two compare as strings. A host size of 1024 against a local
                    // length of 1000 marks the file for overwrite even when the times match.
                    string localLastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    if (!App.H2VStop)
                    {
                        if (fileLength != x.size || localLastWriteTime != x.lmd)
                        {
                            // Parallel.ForEach adds from several threads, hence the lock; the
                            // resulting order, and so the prompt order, is not fixed.
                            lock (TempOverwriteFilesList)
                            {
                                TempOverwriteFilesList.Add(x);
                            }
                        }
                        else
                        {
                            // Unchanged files are left out of the transfer, and their size is
                            // added to TotalSizeToSkipH2V instead.
                            Fileh2v.TotalSizeToSkipH2V = Fileh2v.TotalSizeToSkipH2V + fileLength;
                        }
                    }
                });

                OverwriteFilesList = TempOverwriteFilesList.ToList();
                OverwriteFilesList = OverwriteFilesList.Select(x => new TransferFileDetails { filepath = CommonEnum.GetInstance.LocalToRemotePath(x.filepath, HostSourcePath, ViewerDestPath), size = x.size, lmd = x.lmd, type = x.type }).ToList();
                RPCViewerDnDLog.WriteLogFile(" Overwrite Files List Count : " + OverwriteFilesList.Count());

                // Once the remember option is ticked, the answer given applies to the current file
                // and to every file after it.
                bool bisRemembermetick = false;
                for (int i = 0; i < OverwriteFilesList.Count; i++)
                {
                    string filepath = OverwriteFilesList[i].filepath;
                    bool bresult = false;
                    // The prompt runs on the window's dispatcher thread, and Invoke blocks until
                    // the user answers.
                    MInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                   {
                       bresult = MessageBoxPopup.ShowMsgBoxWithRemAll(null, strings.String_AlreadyFile + " [" + OverwriteFilesList[i].filepath + "] " + strings.String_Overrideit, ref bisRemembermetick, 3, "RemotePC");// Here files exists same
                   }));

                    // A stop during the prompts returns before H2VFileList is assigned.
                    if (!App.H2VStop)
                    {
                        if (bisRemembermetick)
                        {
                            if (!bresult)
                            {
                                // Answering no with remember ticked skips this file and all later
                                // ones.
                                break;
                            }
                            else
                            {
                                // GetRange(i, Count - i) takes the current file and all remaining
                                // ones; with 5 candidates and the box ticked at i = 2, entries 2,
                                // 3 and 4 are added.
                                H2VTransferFilesList.AddRange(OverwriteFilesList.GetRange(i, OverwriteFilesList.Count - i));
                                break;
                            }
                        }
                        else
                        {
                            if (bresult)
                            {
                                H2VTransferFilesList.Add(OverwriteFilesList[i]);
                            }
                        }
                    }
                    else { return; }
                }
            }

            RPCViewerDnDLog.WriteLogFile(" Adding Files to Global Dictionary : " + H2VTransferFilesList.Count());
            H2VFileList = H2VTransferFilesList;
        }

        private bool IsWithinViewerDestPath(string filepath)
        {
            try
            {
                // GetFullPath resolves relative segments, so with base "D:\dest\" the path
                // "D:\dest\..\x.txt" becomes "D:\x.txt" and is rejected.
                string basePath = Path.GetFullPath(ViewerDestPath);
                if (!basePath.EndsWith(@"\"))
                {
                    basePath = basePath + @"\";
                }
                string fullPath = Path.GetFullPath(filepath);
                // The comparison ignores case; the second test accepts the destination folder
                // itself, whose full path lacks the trailing separator.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(fullPath + @"\", basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot resolve count as outside the destination.
                return false;
            }
        }

        private void EmptyFileCreation(TransferFileDetails FileData)
        {
            string filepath = FileData.filepath;
            string lastWriteTime = FileData.lmd;

            try
            {
                // A file that already exists is left untouched, including its timestamp.
                if (!File.Exists(filepath))
                {
                    // The using block disposes the handle at once, so the file is not held open
                    // when its timestamp is set.
                    using (File.Create(filepath))
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile(" Empty File Created for Path: " + filepath);
                        }
                    }

                    try
                    {
                        // lmd is parsed by hand as "MM/dd/yyyy HH:mm:ss". Splitting on '/' gives
                        // month, day and "yyyy HH:mm:ss"; that part is split on the space into
                        // year and time, and the time on ':' into hour, minute and second.
                        string[] arr = lastWriteTime.Split('/');
                        string[] arr1 = arr[2].Split(' ');
                        string[] arr2 = arr1[1].Split(':');
                        DateTime createdDateTime = new DateTime(Convert.ToInt32(arr1[0]), Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1]), Convert.ToInt32(arr2[0]), Convert.ToInt32(arr2[1]), Convert.ToInt32(arr2[2]));

                        File.SetLastWriteTime(filepath, createdDateTime);
                    }
                    catch (Exception)
                    {
                        // If that layout does not fit, Convert.ToDateTime parses with the current
                        // culture. If that also fails, the outer catch logs the error and the
                        // empty file keeps its creation time.
                        File.SetLastWriteTime(filepath, Convert.ToDateTime(lastWriteTime));
                    }
                }
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Failed to Create Empty file for path: " + filepath);
                RPCViewerDnDLog.WriteLogFile("Exception : " + ex.ToString());
            }
        }
        #endregion
    }
}
