/*
 * Prepares a viewer-to-host transfer. It expands the user's local selection into files and
 * folders, checks with the host which of them already exist there, and leaves the final list of
 * files to send in V2HGlobalList, with its count and size. V2HSendSelectedList drives
 * V2HFileEnumeration, which opens the exchange with SendProtocol16, sends the host-mapped item
 * list as JSON batches, and reads back the host's existing items through Existinglist after each
 * non-empty batch. It then sends the total size and asks the host for space details. V2HShowPopUp
 * drops identical files and asks the user about overwrites, and CreateFolder makes each missing
 * folder on the host, with network steps retried after InitiateReconnection on exceptions and
 * App.GetstopFT polled between steps.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace ObbeZa
{
    /// <summary>
    /// Holds the state for one transfer index and one connection number. The two path roots are
    /// rewritten in place to end with a backslash, and every later path mapping uses them in that
    /// form.
    /// </summary>
    internal class V2HEnumeration : IDisposable
    {
        /// <summary>
        /// Result of enumeration: only plain files (type 0) that survived long-path skipping,
        /// identical-file removal and the overwrite prompts. V2HShowPopUp replaces this list rather
        /// than appending to it.
        /// </summary>
        public List<TransferFileDetails> V2HGlobalList;
        string ViewerSourcePath, HostDestPath;
        /// <summary>
        /// Count and byte total of V2HGlobalList, set by V2HFileEnumeration only when no stop was
        /// requested during batching.
        /// </summary>
        public long ltotalsize = 0;
        public int nfiles = 0;
        FileTransferMainUI BInstance;
        int itansferindex, con;
        bool bUDPtransfer;
        FileTransferV2H Filev2h;

        /// <summary>
        /// Only stores its arguments; nothing is sent until V2HSendSelectedList is called. leftpath
        /// is the local source root and rightpath the host destination root.
        /// </summary>
        public V2HEnumeration(string leftpath, string rightpath, int index, int connection, bool transfer, FileTransferMainUI BrowserInstance, FileTransferV2H filetransferv2h)
        {
            V2HGlobalList = new List<TransferFileDetails>();
            ViewerSourcePath = leftpath;
            HostDestPath = rightpath;
            BInstance = BrowserInstance;
            itansferindex = index;
            con = connection;
            bUDPtransfer = transfer;
            Filev2h = filetransferv2h;
        }

        /// <summary>
        /// Returns whatever V2HFileEnumeration returns, and logs the final file count and size only
        /// when that result is true.
        /// </summary>
        public bool V2HSendSelectedList(List<string> V2HSelectedfileslist)
        {
            var result = V2HFileEnumeration(V2HSelectedfileslist);

            if (result == true)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> Total V2H item(s) count = " + nfiles);
                RPCFTLog.WriteLogFile(con.ToString() + " -> Total V2H Transfer size = " + ltotalsize.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true once batching has finished with no stop request and every missing folder
        /// has been created. A stop request, a failed existing-list read, a failed folder creation
        /// or an exception caught below makes it return false.
        /// </summary>
        private bool V2HFileEnumeration(List<string> v2hselectedlist)
        {
            RPCFTLog.WriteLogFile(con.ToString() + " -> V2H V2HFileEnumeration() Enumerate & Send Data to Host");

            // Both roots get a trailing backslash before SendProtocol16 sends them, and before
            // LocalToRemotePath and RemoteToLocalPath use them for mapping.
            if (!ViewerSourcePath.EndsWith("\\"))
            {
                ViewerSourcePath = ViewerSourcePath + "\\";
            }
            if (!HostDestPath.EndsWith("\\"))
            {
                HostDestPath = HostDestPath + "\\";
            }

            V2HGlobalList.Clear();
            bool bretuenvalue = false;
            CArchiveList V2HReceivedlistFromHost = new CArchiveList();
            long l_totalFileSize = 0;

            try
            {
                // The selection is copied into a CArchiveList because Init_input_list takes that
                // type by reference.
                v2hselectedlist.ForEach(x => { V2HReceivedlistFromHost.add(x); });
                LocalFolderFileEnumerationForTransfer lcl_Enum_file = new LocalFolderFileEnumerationForTransfer(BInstance.RPC_FT_V_OSTYPE, itansferindex);
                List<TransferFileDetails> FileListToSend = new List<TransferFileDetails>();
                List<TransferFileDetails> ExistingList = new List<TransferFileDetails>();
                List<V2HEnumItemsInfo> V2HEnumdata = new List<V2HEnumItemsInfo>();
                HashSet<string> SkippedList = new HashSet<string>();
                List<string> NewFolderListToCreate = new List<string>();

                // Start : V2H Enumeration
                lcl_Enum_file.Init_input_list(ref V2HReceivedlistFromHost);

                BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Acquiringfiledetails, con);
                BInstance.UpdateMultipleTransferCommentsUI(itansferindex, ObbeZa.Properties.strings.Text_Acquiringfiledetails + "...", false);
                BInstance.UpdateMultipleTransferLogsUI(BInstance.GetMultipleTransferProgressItemDisplayName(itansferindex) + " set local to remote is acquiring file details");
                // GetEnumData fills FileListToSend and returns its item count. With no items or a
                // stop request, this block is skipped, but the batch loop below still sends one
                // empty batch.
                if (lcl_Enum_file.GetEnumData(ref FileListToSend) > 0 && !App.GetstopFT(itansferindex))
                {
                    // Handshake before any list. When SendProtocol16 reports a host permission
                    // issue, the method leaves here with no list sent; SendProtocol16 records the
                    // issue in App.V2HDestPerIssueDic.
                    if (!SendProtocol16())
                        return true;

                    // Both the local path and its mapped host path are checked against the
                    // 248-character limit. Failing either check puts the local path into
                    // SkippedList.
                    SkippedList.UnionWith(FileListToSend.Where(x => CommonEnum.GetInstance.IsFilePathMoreThan248(x.filepath) || CommonEnum.GetInstance.IsFilePathMoreThan248(CommonEnum.GetInstance.LocalToRemotePath(x.filepath, HostDestPath, ViewerSourcePath))).Select(x => x.filepath).ToList());
                    if (SkippedList.Count > 0)
                    {
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Skipped Files Count : " + SkippedList.Count);
                        // Null entries and empty paths are also dropped here, but only when
                        // something was skipped.
                        FileListToSend = FileListToSend.Where(x => x != null && !SkippedList.Contains(x.filepath) && !String.IsNullOrEmpty(x.filepath)).ToList();
                        HashSet<string> s = new HashSet<string>();
                        // At most ten skipped paths are shown in the UI, while the loop below logs
                        // every one. Which ten is not fixed, because a HashSet has no defined
                        // order.
                        if (SkippedList.Count > 10)
                            s.UnionWith(SkippedList.ToList().GetRange(0, 10));
                        else
                            s = SkippedList;

                        // Parallel.ForEach gives no ordering, so these UI and log lines can appear
                        // in any order.
                        Parallel.ForEach(s, (x) =>
                        {
                            RPCFTLog.WriteLogFile(string.Format("File transfer complete channel number {0}", con));
                            BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Skipped + " : " + x, con);
                            BInstance.UpdateMultipleTransferLogsUI("File transfer from local to remote computer skipped as " + x + " exceeded 248-character");
                        });
                        Parallel.ForEach(SkippedList, (x) =>
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Skipped V2H File due to Long path : " + x);
                        });

                        // Flags this transfer index as having skipped files in
                        // App.V2HSkippedFilesDic.
                        App.V2HSkippedFilesDic[itansferindex] = true;
                    }

                    // Items are converted to host paths and keep their type; the host checks
                    // existence against these paths.
                    V2HEnumdata = FileListToSend.Select(x => new V2HEnumItemsInfo { filepath = CommonEnum.GetInstance.LocalToRemotePath(x.filepath, HostDestPath, ViewerSourcePath), type = x.type }).ToList();
                    // Type 1 items are folders. This is the candidate list for CreateFolder, later
                    // narrowed to the folders the host reports as missing.
                    NewFolderListToCreate = V2HEnumdata.Where(x => x.type == 1).Select(y => y.filepath).ToList();
                    // The total is taken before the host existence check and the overwrite
                    // prompts, so it can exceed ltotalsize, which is computed later from
                    // V2HGlobalList.
                    l_totalFileSize = FileListToSend.Select(x => x.size).Sum();
                    //Once all files enumerated, Send Last Data empty then Send existing files list and then send total data size
                }
                RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Send Total Files Enumerated To Host : " + V2HEnumdata.Count());

                bool sendcompleted = false;
                string sendstatus = string.Empty;
                // The first batch holds up to 100 items and later batches up to 5000; a batch
                // shorter than its limit is marked completed and ends the loop. With 250 items,
                // 100 go out inprogress and then 150 completed. With exactly 100 items, a second
                // empty batch carries the completed status. With 0 items, the first empty batch is
                // already completed.
                do
                {
                    List<V2HEnumItemsInfo> EnumList_To_Send = new List<V2HEnumItemsInfo>();

                    int tobesend = 5000;
                    if (!sendcompleted)
                    {
                        // sendcompleted only records that the smaller first batch has been taken;
                        // the end of sending is governed by sendstatus.
                        tobesend = 100; sendcompleted = true;
                    }//initial run
                    int sendingcount = Math.Min(tobesend, V2HEnumdata.Count);

                    EnumList_To_Send.AddRange(V2HEnumdata.Take(sendingcount));
                    // Removing the batch from V2HEnumdata means the folder pruning below touches
                    // only items not yet sent.
                    V2HEnumdata.RemoveRange(0, sendingcount);

                    bool bReconnection = false;
                    // Retry loop for the current batch: after an exception, the same
                    // EnumList_To_Send is sent again once the connection is restored.
                    do
                    {
                        BInstance.CheckForReconnection("V2HFileEnumeration", con);

                        // A reconnected session repeats the protocol 16 handshake before the batch
                        // is resent.
                        if (bReconnection)
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Reconnected Successfully - Exchanging The Protocol");
                            if (!SendProtocol16()) return true;
                        }

                        try
                        {
                            V2HEnumItemsInfoWithStatus V2Henumdata = new V2HEnumItemsInfoWithStatus();
                            List<string> NonExistingFolders = new List<string>();
                            HashSet<string> ExistingFolders = new HashSet<string>();
                            List<TransferFileDetails> afterModify = new List<TransferFileDetails>();

                            if (sendingcount < tobesend)
                            {
                                sendstatus = "completed";
                            }
                            else
                            {
                                sendstatus = "inprogress";
                            }

                            V2Henumdata.v2h_items_details_for_existence_check = EnumList_To_Send;
                            V2Henumdata.status = sendstatus;

                            var jsonlastitem = JsonConvert.SerializeObject(V2Henumdata);
                            RPCFTLog.WriteLogFile(con.ToString() + " -> V2H SerializeObject Json");
                            // The batch goes out as one JSON object carrying the items and the
                            // inprogress or completed status.
                            CommonEnum.GetInstance.SendJsonDataChunkWise(jsonlastitem, itansferindex, con, bUDPtransfer, true);

                            RPCFTLog.WriteLogFile(con.ToString() + " -> Transfered Data file count : " + EnumList_To_Send.Count().ToString() + "  //  Status : " + V2Henumdata.status);

                            //Read Existing Files Data
                            if (sendingcount != 0)
                            {
                                // A host reply is read only after a non-empty batch, so an empty
                                // completed batch expects no existing-items reply. A stop request
                                // at this point returns false.
                                if (!App.GetstopFT(itansferindex))
                                {
                                    // On a successful read, existing files accumulate across
                                    // batches. Folders from this batch that the host lacks become
                                    // NonExistingFolders, and NewFolderListToCreate loses every
                                    // folder the host already has.
                                    if (Existinglist(ref afterModify, ref ExistingFolders))
                                    {
                                        ExistingList.AddRange(afterModify);
                                        NonExistingFolders = EnumList_To_Send.Where(x => x.type == 1).Select(y => y.filepath).ToList().Where(x => !ExistingFolders.Contains(x)).ToList();
                                        NewFolderListToCreate = NewFolderListToCreate.Where(x => !ExistingFolders.Contains(x)).ToList();
                                    }
                                    else
                                        return false;

                                    // Unsent items whose path starts with a missing folder's path
                                    // are removed from V2HEnumdata rather than sent for checking.
                                    // They stay in FileListToSend and are still transferred.
                                    if (NonExistingFolders.Count() > 0)
                                    {
                                        RPCFTLog.WriteLogFile(con.ToString() + " -> V2H NonExistingFolders.Count() : " + NonExistingFolders.Count());
                                        int countBefore = V2HEnumdata.Count;
                                        V2HEnumdata = V2HEnumdata.Where(x => NonExistingFolders.All(fp => !x.filepath.StartsWith(fp))).ToList();
                                        RPCFTLog.WriteLogFile(con.ToString() + " -> Count Of Files Present in Non-Existing Folders : " + (countBefore - V2HEnumdata.Count).ToString());
                                    }

                                }
                                else
                                    return false;
                            }

                            // After the last batch, the total enumerated size goes to the host as
                            // an 8-byte BitConverter value, followed by the space exchange in
                            // ReceiveSpaceDetails.
                            if (sendstatus == "completed" && !App.GetstopFT(itansferindex))
                            {
                                byte[] ById = BitConverter.GetBytes(l_totalFileSize);     //Send Total Enumarated File Size
                                SocketCommunication.GetInstance.Send(ById, 8, con, bUDPtransfer);
                                RPCFTLog.WriteLogFile(con.ToString() + " -> Total V2H Transfer File Size : " + l_totalFileSize);

                                Filev2h.ReceiveSpaceDetails(con, itansferindex, bUDPtransfer, true);
                            }

                            EnumList_To_Send.Clear();
                            bReconnection = false;
                        }
                        catch (Exception err)
                        {
                            // Any exception, including one from reading the reply, triggers
                            // reconnection and repeats the whole batch step.
                            bReconnection = true;
                            BInstance.InitiateReconnection("V2HFileEnumeration", con, err.ToString());
                        }
                    } while (bReconnection);
                } while (sendstatus == "inprogress");

                // Prompts, counting and folder creation run only if no stop was requested during
                // the batches.
                if (!App.GetstopFT(itansferindex))
                {
                    V2HShowPopUp(FileListToSend, ExistingList);

                    // nfiles and ltotalsize describe the final list after deduplication and
                    // prompts, not what was enumerated.
                    nfiles = V2HGlobalList.Count;
                    ltotalsize = V2HGlobalList.Select(x => x.size).Sum();

                    // V2H - Create the folders
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Folder Creation At Host Side Count : " + NewFolderListToCreate.Count().ToString());
                    // The first folder that cannot be created returns false at once, and the
                    // folders after it are not attempted.
                    foreach (string TempItem in NewFolderListToCreate)
                    {
                        if (!CreateFolder(TempItem))
                            return bretuenvalue;
                    }

                    bretuenvalue = true;
                }

                // The final status text depends only on the stop flag, not on bretuenvalue.
                if (!App.GetstopFT(itansferindex))
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.String_Transferringfiles, 0);
                }
                else
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransferaborted, 0);
                }
            }
            catch (System.Threading.ThreadAbortException Terr)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> V2HFileEnumeration Thread aborted : " + Terr.InnerException?.ToString());
            }
            catch (Exception err)
            {
                RPCFTLog.WriteLogFile(con.ToString() + " -> @E V2HFileEnumeration Exception : " + err.ToString());
            }

            return bretuenvalue;
        }

        /// <summary>
        /// Decides which enumerated items are actually sent. Existing host files are mapped back to
        /// local paths so they can be matched against V2HTransferFilesList. The parameter is
        /// reassigned to a filtered new list, so the caller's FileListToSend is not modified; the
        /// result goes into V2HGlobalList.
        /// </summary>
        private void V2HShowPopUp(List<TransferFileDetails> V2HTransferFilesList, List<TransferFileDetails> V2HExistingfileslist)
        {
            RPCFTLog.WriteLogFile(con.ToString() + " -> Existing File Count : " + V2HExistingfileslist.Count());

            if (V2HExistingfileslist.Count() > 0 && !App.GetstopFT(itansferindex))
            {
                V2HExistingfileslist = V2HExistingfileslist.Select(x => new TransferFileDetails { filepath = CommonEnum.GetInstance.RemoteToLocalPath(x.filepath, HostDestPath, ViewerSourcePath), size = x.size, lmd = x.lmd }).ToList();
                HashSet<string> SimilarItemsList = new HashSet<string>();
                HashSet<string> Removefilesfromlist = new HashSet<string>();

                // A file counts as already present only when path, size and lmd all match as a
                // tuple. Example: local a.txt (10, t1) against host a.txt (10, t1) is identical
                // and dropped, while host b.txt (25, t3) against local b.txt (20, t2) stays as an
                // overwrite candidate.
                SimilarItemsList.UnionWith(V2HExistingfileslist.Join(V2HTransferFilesList,
                                       file1 => new Tuple<string, long, string>(file1.filepath, file1.size, file1.lmd),
                                       file2 => new Tuple<string, long, string>(file2.filepath, file2.size, file2.lmd),
                                        (file1, file2) => file1).Select(x => x.filepath).ToList());

                //check since we use join query with file lmd
                V2HExistingfileslist.RemoveAll(file => SimilarItemsList.Contains(file.filepath));
                // What remains in V2HExistingfileslist are host files with the same path but a
                // different size or lmd.
                RPCFTLog.WriteLogFile(con.ToString() + " -> Similar Items Files : " + SimilarItemsList.Count() + "  ///  Over Write Files : " + V2HExistingfileslist.Count());

                //Duplicate files check
                bool bisRemembermetick = false;
                // One prompt per overwrite candidate, shown on the UI thread through
                // Dispatcher.Invoke; this thread waits for each answer before moving on.
                for (int i = 0; i < V2HExistingfileslist.Count; ++i)
                {
                    string path = V2HExistingfileslist[i].filepath;
                    bool bresult = false;

                    // The loop body runs once, because of the break after the invoke.
                    while (true)
                    {
                        BInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(
                delegate
                {
                    bresult = CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, path + " " + ObbeZa.Properties.strings.Message_existsinRemoteComputerDoyouwanttooverwritetheexistingfile, ref bisRemembermetick, (int)CommonUtilityFunctions.slideshowdecision.YesNo, string.Format(ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                }
                ));
                        break;
                    }
                    // With the remember box ticked, the current answer applies to this candidate
                    // and every later one. No excludes all of them from index i onward, Yes keeps
                    // them all, and the loop ends either way.
                    if (bisRemembermetick)
                    {
                        if (!bresult)
                        {
                            int tempindex = i;
                            int templength = V2HExistingfileslist.Count - i;

                            V2HExistingfileslist.GetRange(tempindex, templength).ForEach(file => Removefilesfromlist.Add(file.filepath));
                        }

                        break;
                    }

                    // Without the remember box, No excludes only this file.
                    if (!bresult)
                    {
                        Removefilesfromlist.Add(V2HExistingfileslist[i].filepath);
                        BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Skipped + " : " + path, 0);
                    }
                }

                // Declined overwrites and identical files are both filtered out of the send list
                // by path.
                V2HTransferFilesList = V2HTransferFilesList.Where(file => !Removefilesfromlist.Contains(file.filepath) && !SimilarItemsList.Contains(file.filepath)).ToList();

                List<string> newList = new List<string>();
                // Only up to ten identical files are reported in the transfer log UI.
                if (SimilarItemsList.Count > 10)
                    newList.AddRange(SimilarItemsList.ToList().GetRange(0, 10));
                else
                    newList.AddRange(SimilarItemsList);

                Parallel.ForEach(newList, (x) =>
                {
                    BInstance.UpdateMultipleTransferLogsUI(x + " already exists at remote computer");
                });

                newList.Clear();
                SimilarItemsList.Clear();
                Removefilesfromlist.Clear();
            }

            RPCFTLog.WriteLogFile(con.ToString() + " -> Adding Files to Global List Count : " + V2HTransferFilesList.Count());

            // Only type 0 items are kept, so folders never enter V2HGlobalList; they are handled
            // through CreateFolder instead.
            V2HGlobalList = V2HTransferFilesList.Where(x => x.type == 0).ToList();
        }

        /// <summary>
        /// Starts a viewer-to-host session on con. It marks which of the UDP and web sockets is
        /// busy, sends action byte 16, then sends the source and destination roots, each as a
        /// 4-byte length followed by UTF-8 bytes. Returns false only when the host replies with a
        /// non-zero permission code; any exception restarts the whole sequence after reconnection.
        /// </summary>
        public bool SendProtocol16()
        {
            bool returnvalue = true;
            bool bReconnection = false;

            do
            {
                BInstance.CheckForReconnection("SendProtocol16", con);

                try
                {
                    // UDP is marked busy only when the connection is UDP and this transfer asked
                    // for UDP; otherwise the web socket is marked busy.
                    if (App.GetIsUdpConnection(con) && bUDPtransfer)
                    {
                        App.IsUdpSocketFreeDic[con] = false;
                        App.IsWebSocketFreeDic[con] = true;
                    }
                    else
                    {
                        App.IsUdpSocketFreeDic[con] = true;
                        App.IsWebSocketFreeDic[con] = false;
                    }

                    byte[] byAction = new byte[1];
                    byAction[0] = 16; //Send Protocol - V2H
                    SocketCommunication.GetInstance.Send(byAction, 1, con, bUDPtransfer);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Sent 16 - V2H");

                    // V2H TO HOST DATA
                    byte[] temp = System.Text.Encoding.UTF8.GetBytes(ViewerSourcePath);
                    // The length is the UTF-8 byte count, not the character count, so paths with
                    // non-ASCII characters are framed by their encoded size.
                    Int32 len = temp.Length;
                    byte[] bSize = BitConverter.GetBytes(len);
                    SocketCommunication.GetInstance.Send(bSize, 4, con, bUDPtransfer);
                    SocketCommunication.GetInstance.Send(temp, len, con, bUDPtransfer);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Enumeration Sent m_strSource_parent_path : " + ViewerSourcePath);

                    byte[] temp1 = System.Text.Encoding.UTF8.GetBytes(HostDestPath);
                    Int32 len1 = temp1.Length;
                    byte[] bSize1 = BitConverter.GetBytes(len1);
                    SocketCommunication.GetInstance.Send(bSize1, 4, con, bUDPtransfer);
                    SocketCommunication.GetInstance.Send(temp1, len1, con, bUDPtransfer);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> V2H Enumeration Sent m_strDest_parent_path : " + HostDestPath);

                    // The separators are added after sending. If this runs before
                    // V2HFileEnumeration, the host receives the roots as given; later calls send
                    // them with the backslash.
                    if (!HostDestPath.EndsWith("\\"))
                    {
                        HostDestPath = HostDestPath + "\\";
                    }
                    if (!ViewerSourcePath.EndsWith("\\"))
                    {
                        ViewerSourcePath = ViewerSourcePath + "\\";
                    }

                    // The permission reply is read only when the host version, with dots removed,
                    // exceeds 731 or hostOsType is 6 or 4; otherwise returnvalue stays true.
                    if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || App.hostOsType == "6" || App.hostOsType == "4")
                    {
                        int v2hTransferIssue = 0;

                        byte[] permissionIssue = new byte[4]; //host permission issue
                        SocketCommunication.GetInstance.Receive(ref permissionIssue, 4, 0, con, bUDPtransfer);
                        v2hTransferIssue = BitConverter.ToInt32(permissionIssue, 0);
                        // Zero means no permission issue. Any other value makes the method return
                        // false and flags the transfer index in App.V2HDestPerIssueDic.
                        if (v2hTransferIssue == 0)
                        {
                            returnvalue = true;
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Received No permission issue for V2H transfer " + v2hTransferIssue);
                        }
                        else
                        {
                            returnvalue = false;
                            App.V2HDestPerIssueDic[itansferindex] = true;
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Received permission issue for V2H transfer " + v2hTransferIssue);
                        }
                    }

                    bReconnection = false;
                }
                catch (Exception err)
                {
                    bReconnection = true;
                    BInstance.InitiateReconnection("SendProtocol16", con, err.ToString());
                }
            } while (bReconnection == true);

            return returnvalue;
        }

        /// <summary>
        /// Reads one JSON reply listing host items that already exist, and returns true whenever
        /// the chunked read succeeds, even if the JSON cannot be parsed. In that case ExistingList
        /// keeps the caller's value. Paths are converted with WindowsPath, folders (type 1) are
        /// added to ExistingFolders, and only files (type 0) remain in ExistingList.
        /// </summary>
        private bool Existinglist(ref List<TransferFileDetails> ExistingList, ref HashSet<string> ExistingFolders)
        {
            RPCFTLog.WriteLogFile(con.ToString() + " -> Receiving Existing Files/Folders");

            string receivedjson = string.Empty;
            bool bretvalue = false;

            if (CommonEnum.GetInstance.ReadJsonDataChuckWise(ref receivedjson, itansferindex, con, bUDPtransfer))
            {
                try
                {
                    ExistingList = JsonConvert.DeserializeObject<List<TransferFileDetails>>(receivedjson);
                }
                catch (Exception)
                {
                }

                // A JSON null yields null, which skips the conversion below.
                if (ExistingList != null)
                {
                    ExistingList = ExistingList.Select(x => new TransferFileDetails { filepath = CommonEnum.GetInstance.WindowsPath(x.filepath), lmd = x.lmd, size = x.size, type = x.type }).ToList();
                    ExistingFolders.UnionWith(ExistingList.Where(x => x.type == 1).Select(y => y.filepath).ToList());
                    ExistingList = ExistingList.Where(x => x.type == 0).ToList();
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Received -  Existing Files = " + ExistingList.Count() + "  //   Existing Folders = " + ExistingFolders.Count());
                }

                bretvalue = true;
            }

            return bretvalue;
        }

        /// <summary>
        /// Creates one folder on the host through RemoteNewFolderForAsync, retrying after
        /// reconnection on exceptions. For a Mac host it runs only when VersionCheckForAckFix() is
        /// non-negative or hostOsType is 6 or 4; otherwise it returns true without sending
        /// anything.
        /// </summary>
        private bool CreateFolder(string TempItem)
        {
            if (!App.ISHostMAC || (App.ISHostMAC && BInstance.VersionCheckForAckFix() >= 0 || (App.hostOsType == "6" || App.hostOsType == "4")))
            {
                bool bReconnection = false;

                do
                {
                    BInstance.CheckForReconnection("CreateFolder", con);

                    try
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Creating Folder at Host Side, FilePath : " + TempItem);
                        }

                        // A refused folder aborts the whole transfer index: ViewerToHostDic is
                        // cleared, abortFTDic is set and an error box is shown before returning
                        // false.
                        if (!Filev2h.RemoteNewFolderForAsync(TempItem, con, bUDPtransfer))
                        {
                            //abort V2H backup
                            BInstance.ViewerToHostDic[itansferindex] = false;
                            App.abortFTDic[itansferindex] = true;
                            CommonUtilityFunctions.ShowMsgBox(null, ObbeZa.Properties.strings.Message_FileTransferFailed, (int)CommonUtilityFunctions.slideshowdecision.OK, "");
                            RPCFTLog.WriteLogFile("Backup Failed due to permission problem. Try for different destination.");
                            return false;
                        }

                        // Counts each created folder on the shared FileTransferV2H instance.
                        Filev2h.nFolders++;
                        bReconnection = false;
                    }
                    catch (Exception err)
                    {
                        bReconnection = true;
                        BInstance.InitiateReconnection("CreateFolder", con, err.ToString());
                    }
                } while (bReconnection == true);
            }
            return true;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only records that disposal happened; no resources are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        void IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Reached when disposal goes through IDisposable, as in a using block.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reached when Dispose is called through a V2HEnumeration reference. Like the explicit
        /// interface method, it only runs Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
