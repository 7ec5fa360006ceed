/*
 * Sends a viewer-side selection of local files and folders to the remote host and settles which of
 * them will actually be transferred. V2HFileEnumeration enumerates the selection and sends
 * protocol code 60 with the source path. It then streams the records to the host as JSON batches
 * and reads back which ones already exist there. V2HShowPopUp drops identical files, asks the user
 * about other clashes, and leaves the chosen file paths in V2HGlobalList with their total in
 * ltotalsize. Afterwards, folders the host lacks are created through FileTransferV2H. Socket
 * failures are retried through MainWindow.ExecuteWithDelay.
 */
using ZalleRix;
using ZalleRix.CommonClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ZalleRix
{
    class V2HEnum
    {
        /// <summary>
        /// Paths of the files, not folders, left to transfer after V2HShowPopUp; cleared at the
        /// start of each enumeration.
        /// </summary>
        public List<string> V2HGlobalList = new List<string>();
        private string ViewerSourcePath;
        private string HostDestPath;
        /// <summary>
        /// First holds the size of everything enumerated, which is sent to the host. V2HShowPopUp
        /// then replaces it with the total of what remains after the overwrite choices.
        /// </summary>
        public long ltotalsize = 0;
        /// <summary>
        /// Number of entries in V2HGlobalList once enumeration ends.
        /// </summary>
        public int	nfiles = 0;

        private Socket m_sock;
        private RPCNinjaWebSocketClient m_WebSock;

        /// <summary>
        /// Supplies UI dispatch, retry timing, space details and connection state.
        /// </summary>
        MainWindow MInstance;
        /// <summary>
        /// Used only for host-side folder creation in CreateFolder.
        /// </summary>
        FileTransferV2H Filev2h;
        


        /// <summary>
        /// leftpath is the local source root. SendProtocol60 sends it, and CreateFolder uses it to
        /// turn local folder paths into host-relative ones.
        /// </summary>
        public V2HEnum(string leftpath, string rightpath, MainWindow MainInstance, FileTransferV2H ftSubSetv2h)
        {
            ViewerSourcePath = leftpath;
            HostDestPath = rightpath;
            MInstance = MainInstance;
            Filev2h = ftSubSetv2h;
        }

        
        /// <summary>
        /// Runs the whole enumeration and logs the resulting file count and size; returns false if
        /// any step failed or the transfer was stopped.
        /// </summary>
        public bool V2HSendSelectedList(List<string> V2HSelectedfileslist)
        {
            if (V2HFileEnumeration(V2HSelectedfileslist))
            {
                RPCViewerDnDLog.WriteLogFile(" Total V2H item(s) count = " + nfiles.ToString());
                RPCViewerDnDLog.WriteLogFile(" Total V2H Transfer size = " + ltotalsize.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when every batch was exchanged, the transfer was not stopped, and
        /// every missing folder was created.
        /// </summary>
        private bool V2HFileEnumeration(List<string> v2hselectedlist)
        {
            RPCViewerDnDLog.WriteLogFile(" V2H V2HFileEnumeration() Enumerate & Send Data to Host");
            V2HGlobalList.Clear();
            bool bret = false;
            CArchiveList V2HReceivedlistFromHost = new CArchiveList();

            try
            {
                // The selection is loaded into a CArchiveList because Init_input_list reads its
                // input through that type.
                v2hselectedlist.ForEach(x => { V2HReceivedlistFromHost.add(x); });
                LocalFolderFileEnumerationForTransfer v2hlfe = new LocalFolderFileEnumerationForTransfer(1);


                List<TransferFileDetails> v2hTransferFilesListt = new List<TransferFileDetails>();
                List<TransferFileDetails> v2hTransfersListwithratio = new List<TransferFileDetails>();
                List<TransferFileDetails> v2hAlltransferFilesList = new List<TransferFileDetails>(); 
                List<string> FolderPath = new List<string>();

                v2hlfe.Init_input_list(ref V2HReceivedlistFromHost);

                // Protocol 60 and the source path go out only when enumeration produced at least
                // one record. FolderPath keeps the folder records; these become the folders to
                // create unless the host reports them as existing.
                if (v2hlfe.GetEnumData(ref v2hTransferFilesListt) > 0 && !App.stopFT)
                {
                    SendProtocol60();

                    ltotalsize = v2hTransferFilesListt.Select(x => x.size).Sum();
                    MInstance.TotalBackupSetSize = ltotalsize;

                    v2hAlltransferFilesList.AddRange(v2hTransferFilesListt);
                    FolderPath = v2hTransferFilesListt.Where(x => x.type == 1).Select(y => y.filepath).ToList();

                }

                RPCViewerDnDLog.WriteLogFile("V2H Send Total Files Enumerated To Host : " + v2hAlltransferFilesList.Count().ToString());

                bool bisFirstBatch = false;
                string status = string.Empty;

                // Sends the records in batches, the first of at most 100 and later ones of at most
                // 5000. A batch is marked "completed" when it is smaller than its limit. With 250
                // records, the first batch of 100 is "inprogress" and the second, of 150, is
                // "completed". With exactly 100, the second batch is empty and carries only the
                // "completed" status.
                do
                {
                    List<TransferFileDetails> Finallisttosend = new List<TransferFileDetails>();
                    int filecount = 5000;
                    if (!bisFirstBatch)
                    {
                        filecount = 100;
                        bisFirstBatch = true;
                    }

                    int fileslimit = Math.Min(filecount, v2hAlltransferFilesList.Count());
            
                    // The batch is cut from the pending list before the retry loop, so a retry
                    // resends the same records instead of taking new ones.
                    Finallisttosend.AddRange(v2hAlltransferFilesList.Take(fileslimit));
                    v2hAlltransferFilesList.RemoveRange(0, fileslimit);
                    
                    bool bretry = false;
                    int attempt = 0;
                    do
                    {
                        try
                        {
                            V2HEnumItemsInfoWithStatus temp_json = new V2HEnumItemsInfoWithStatus();


                            HashSet<string> ExistingFolders = new HashSet<string>();
                            List<TransferFileDetails> Existingfileslist = new List<TransferFileDetails>();


                            if (fileslimit < filecount)
                            {
                                status = "completed";
                            }
                            else
                            {
                                status = "inprogress";
                            }

                            temp_json.v2h_items_details_for_existence_check = Finallisttosend;
                            temp_json.status = status;

                            // The batch and its status are serialized as one JSON object and sent
                            // in chunks by CommonEnum.
                            string Serialize_temp_json = Newtonsoft.Json.JsonConvert.SerializeObject(temp_json);

                            if (App.TestingLogEnable)
                                RPCViewerDnDLog.WriteLogFile(" V2H SerializeObject Json");

                            CommonEnum.GetInstance.SendJsonDataChunkWise(Serialize_temp_json, false);

                            if (App.TestingLogEnable)
                                RPCViewerDnDLog.WriteLogFile(" Transfered Data file count : " + Finallisttosend.Count().ToString() + "  //  Status : " + temp_json.status);

                            // An empty batch gets no reply read; otherwise the host answers with
                            // the items it already has. Existing folders are removed from
                            // FolderPath so they are not created again, and existing files are
                            // collected for the overwrite prompt.
                            if (fileslimit != 0)
                            {
                                if (!App.stopFT)
                                {
                                    if (Existinglist(ref Existingfileslist))
                                    {
                                        ExistingFolders.UnionWith(Existingfileslist.Where(x => x.type == 1).Select(y => y.filepath).ToList());
                                        Existingfileslist = Existingfileslist.Where(x => x.type == 0).ToList();

                                        if (App.TestingLogEnable)
                                            RPCViewerDnDLog.WriteLogFile(" Received -  Existing Files = " + Existingfileslist.Count().ToString() + "  //   Existing Folders = " + ExistingFolders.Count().ToString());
                                        v2hTransfersListwithratio.AddRange(Existingfileslist);

                                        FolderPath = FolderPath.Where(x => !ExistingFolders.Contains(x)).ToList();
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }

                            // After the last batch, the host's space details are read. Then the
                            // pre-prompt total size is sent as 8 bytes from BitConverter, in the
                            // machine's byte order.
                            if (status == "completed" && !App.stopFT)
                            {
                                MInstance.ReceiveSpaceDetails();

                                byte[] total_transfer_size = BitConverter.GetBytes(ltotalsize);
                                SocketCommunication.GetInstance.Send(total_transfer_size, Convert.ToInt32(sizeof(long)), false);
                            }

                            bretry = false;
                            attempt = 0;
                        }
                        catch (SocketException e)
                        {
                            // On a socket error the connection state is rechecked. Unless
                            // ExecuteWithDelay signals to give up, continue jumps to the while
                            // (bretry) test and the same batch is sent again.
                            MInstance.Connectionestablished = false;
                            SocketCommunication.GetInstance.CheckIfConnected();
                            RPCViewerDnDLog.WriteLogFile("@E DoUploadForDragAndDrop SocketException : " + e.ToString());
                            if (MInstance.ExecuteWithDelay(ref bretry, ref attempt))
                            {
                                RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                                return false;
                            }
                            continue;
                        }
                        catch (ObjectDisposedException s)
                        {
                            MInstance.Connectionestablished = false;
                            SocketCommunication.GetInstance.CheckIfConnected();
                            RPCViewerDnDLog.WriteLogFile("@E DoUploadForDragAndDrop Exception : " + s.ToString());
                            if (MInstance.ExecuteWithDelay(ref bretry, ref attempt))
                            {
                                RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                                return false;
                            }
                            continue;
                        }
                        catch (Exception)
                        {
                            // Any other error flags App.abortFT and leaves only the retry loop;
                            // the batch loop still goes on while status is "inprogress".
                            App.abortFT = true;
                            break;
                        }

                    } while (bretry);

                    Finallisttosend.Clear();

                } while (status == "inprogress");   

                // The prompt and folder creation run only after all batches; the first failed
                // CreateFolder returns false and stops creating the rest.
                if (!App.stopFT)
                {
                    V2HShowPopUp(v2hTransferFilesListt, v2hTransfersListwithratio);
                    nfiles = V2HGlobalList.Count;

                    RPCViewerDnDLog.WriteLogFile(" Folder Creation At Host Side Count : " + FolderPath.Count().ToString());

                    foreach (var item in FolderPath)
                    {
                        if (!CreateFolder(item))
                        {
                            return bret;
                        }
                    }

                    bret = true;
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                RPCViewerDnDLog.WriteLogFile("V2HFileEnumeration Thread aborted : " + ex.InnerException?.ToString());
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("@E V2HFileEnumeration Exception : " + e.ToString());
            }

            return bret;
        }

        /// <summary>
        /// Drops from the transfer list every existing host file whose path, size and last-modified
        /// text all equal a local record, since it needs no copy. It then asks once per remaining
        /// clash whether to overwrite. The match is exact, so it depends on Existinglist having put
        /// host paths into Windows form. The reassigned list is local, so the outcome is carried
        /// only by V2HGlobalList and ltotalsize.
        /// </summary>
        private void V2HShowPopUp(List<TransferFileDetails> V2HTransferFilesList, List<TransferFileDetails> V2HExistingfileslist)
        {
            RPCViewerDnDLog.WriteLogFile(" Total Existing File Count : " + V2HExistingfileslist.Count().ToString());

            if (V2HExistingfileslist.Count() > 0 && !App.stopFT)
            {
                HashSet<string> ReplaceFiles = new HashSet<string>();
                HashSet<string> Removefilesfromlist = new HashSet<string>();


                ReplaceFiles.UnionWith(V2HExistingfileslist.Join(V2HTransferFilesList, file1 => new { file1.filepath, file1.size, file1.lmd }, file2 => new { file2.filepath, file2.size, file2.lmd }, (file1, file2) => file1).Select(x => x.filepath).ToList());

                V2HExistingfileslist.RemoveAll(file => ReplaceFiles.Contains(file.filepath));

                RPCViewerDnDLog.WriteLogFile(" Replace Files : " + ReplaceFiles.Count().ToString() + "  ///  OverWrite Files : " + V2HExistingfileslist.Count().ToString());


                bool bisRemembermetick = false;
                for (int i = 0; i < V2HExistingfileslist.Count; i++)
                {
                    String path = V2HExistingfileslist[i].filepath;

                    bool bresult = false;

                    // Dispatcher.Invoke runs the dialog on the UI thread and blocks until it
                    // closes, so bresult and the remember-all tick are set before they are read
                    // below.
                    MInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                      (System.Windows.Forms.MethodInvoker)(() =>
                      {
                          bresult = MessageBoxPopup.ShowMsgBoxWithRemAll(null, path + " exists in Remote Computer. Do you want to overwrite the existing file?", ref bisRemembermetick, 3, "CalvaBex");
                      }));

                    // With remember-all ticked, yes keeps this file and every later one, while no
                    // drops this file and every one after it. Example: with five clashes,
                    // answering no with the tick on the third removes the third to fifth, plus any
                    // earlier ones answered no.
                    if (bisRemembermetick)
                    {
                        if (bresult == true)
                            break;

                        int index = i;
                        int count = V2HExistingfileslist.Count - i;

                        Removefilesfromlist.UnionWith(V2HExistingfileslist.GetRange(index, count).Select(file => file.filepath).ToList());
                        break;
                    }

                    if (!bresult)
                        Removefilesfromlist.Add(V2HExistingfileslist[i].filepath);
                }

                // Identical and declined files are both dropped. Folder records stay in the list
                // but count 0 toward the recomputed size and are left out of V2HGlobalList.
                V2HTransferFilesList = V2HTransferFilesList.Where(file => !Removefilesfromlist.Contains(file.filepath) && !ReplaceFiles.Contains(file.filepath)).ToList();

                ReplaceFiles.Clear();
                Removefilesfromlist.Clear();
            }

            RPCViewerDnDLog.WriteLogFile(" Adding Files to Global List Count : " + V2HTransferFilesList.Count().ToString());

            V2HGlobalList = V2HTransferFilesList.Where(x => x.type == 0).Select(y => y.filepath).ToList();
            ltotalsize = V2HTransferFilesList.Select(x => x.size).Sum();

        }

        /// <summary>
        /// Sends the single byte 60, then the source path as a 4-byte length followed by its UTF-8
        /// bytes. The path is given a trailing backslash, which is removed again for a Linux host.
        /// The adjusted value stays in ViewerSourcePath, which CreateFolder later uses as the
        /// prefix to cut. Socket errors retry the whole sequence from byte 60 while
        /// ExecuteWithDelay allows it; other errors set App.abortFT.
        /// </summary>
        private void SendProtocol60()
        {
            bool bretry = false;
            int attempt = 0;
            do
            {
                try
                {
                    byte[] Protocolcode = new byte[1];
                    Protocolcode[0] = 60;

                    SocketCommunication.GetInstance.Send(Protocolcode, 1, false);
                    RPCViewerDnDLog.WriteLogFile(" Sent 60 - V2H");

                    if (!ViewerSourcePath.EndsWith("\\"))
                        ViewerSourcePath = ViewerSourcePath + "\\";

                    if (App.IsHostLinux)
                        ViewerSourcePath = ViewerSourcePath.TrimEnd('\\');

                    byte[] ViewerSourcePathByte = System.Text.Encoding.UTF8.GetBytes(ViewerSourcePath);
                    int ln = ViewerSourcePathByte.Length;
                    byte[] viewerLength = BitConverter.GetBytes(ln);

                    SocketCommunication.GetInstance.Send(viewerLength, sizeof(int), false);
                    SocketCommunication.GetInstance.Send(ViewerSourcePathByte, ln, false);
                    RPCViewerDnDLog.WriteLogFile(" V2H Sent ViewerSourcePath : " + ViewerSourcePath);
                }
                catch (SocketException e)
                {
                    MInstance.Connectionestablished = false;
                    SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("@E SendProtocol60 SocketException : " + e.ToString());
                    if (MInstance.ExecuteWithDelay(ref bretry, ref attempt))
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                    continue;
                }
                catch (ObjectDisposedException s)
                {
                    MInstance.Connectionestablished = false;
                    SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("@E SendProtocol60 Exception : " + s.ToString());
                    if (MInstance.ExecuteWithDelay(ref bretry, ref attempt))
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    RPCViewerDnDLog.WriteLogFile("@Exception V2H SendProtocol60 - " + ex.ToString());
                    App.abortFT = true;
                    break;
                }
            } while (bretry);
        }

        /// <summary>
        /// Reads one chunked JSON reply and turns it into records whose paths pass through
        /// WindowsPath; a null result becomes an empty list. Returns false only when the read
        /// fails, leaving ExistingList as given.
        /// </summary>
        private bool Existinglist(ref List<TransferFileDetails> ExistingList)
        {
            string jsonString = string.Empty;
            bool bExistingListStatus = false;

            if ((CommonEnum.GetInstance.ReadJsonDataChuckWise(ref jsonString, false)))
            {
                ExistingList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TransferFileDetails>>(jsonString) ?? new List<TransferFileDetails>();

                if (ExistingList != null)
                {
                    ExistingList = ExistingList.Select(x => new TransferFileDetails { filepath = CommonEnum.GetInstance.WindowsPath(x.filepath), lmd = x.lmd, size = x.size, type = x.type }).ToList();
                }
                bExistingListStatus = true;
            }

            return bExistingListStatus;
        }

        /// <summary>
        /// Asks the host to create one folder, named relative to the source root. For a Mac host
        /// this happens only when VersionCheckForAckFix is non-negative or host_OSType is "6" or
        /// "4". Otherwise the method returns true without sending anything.
        /// </summary>
        private bool CreateFolder(string TempItem)
        {
            if (!App.ISHostMAC || (App.ISHostMAC && MainWindow.VersionCheckForAckFix() >= 0 || (App.host_OSType == "6" || App.host_OSType == "4")))
            {

                bool bretry = false;
                int attempt = 0;
                do
                {
                    try
                    {
                        if (App.TestingLogEnable)
                            RPCViewerDnDLog.WriteLogFile(" Creating Folder at Host Side, FilePath : " + TempItem);

                        // Example: with ViewerSourcePath C:\Data\ the folder C:\Data\Sub\A\
                        // becomes Sub\A\. For a Linux host the prefix is C:\Data, so the cut
                        // leaves \Sub\A\, and trimming the leading backslash gives the same
                        // Sub\A\.
                        string remoteRelativePath = TempItem.Substring(ViewerSourcePath.Length);

                        if (remoteRelativePath.StartsWith("\\"))
                            remoteRelativePath = remoteRelativePath.TrimStart('\\');


                        if (!Filev2h.RemoteNewFolderForAsync(remoteRelativePath))
                        {
                            RPCViewerDnDLog.WriteLogFile("Creating folder at " + TempItem + " failed");
                            return false;
                        }

                        bretry = false;
                        attempt = 0;

                    }
                    catch (Exception e)
                    {
                        // Every exception type goes through the same reconnect check and
                        // ExecuteWithDelay. When that signals to give up, the method returns
                        // false; otherwise the loop repeats while bretry is set.
                        MInstance.Connectionestablished = false;
                        bool bsocconn = SocketCommunication.GetInstance.CheckIfConnected();
                        RPCViewerDnDLog.WriteLogFile("@E upload_dataForDragAndDrop Exception : " + e.ToString());
                        RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bsocconn.ToString());
                        if (MInstance.ExecuteWithDelay(ref bretry, ref attempt))
                        {
                            return false;
                        }
                    }
                } while (bretry);
            }
            return true;
        }

    }

}
