/*
 * Lists the contents of a folder on the remote host and shows them in the right-hand grid of the
 * file transfer window. ListFilesJson sends a request over SocketCommunication and receives a
 * gzipped JSON reply in length-prefixed chunks through RecieveJsonByteArray. It unzips the reply
 * with UnZipByteArrayToString, deserializes it into HostFileDetails, and turns each entry into a
 * FolderItem with an icon from GetHostFileImage. The helpers share the RemoteIconCollection,
 * RemoteSpecialIconCollection and RemoteComboBoxIconCollection caches with the rest of the partial
 * class. UI changes go through Dispatcher.Invoke, so the listing can run off the UI thread while
 * the grid, header and combobox icon are updated on it.
 */
namespace ObbeZa
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using ObbeZa.Properties;
    using GongSolutions.Wpf.DragDrop;
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using System.Threading;
    using System.Windows.Media.Imaging;
    using System.Diagnostics;
    using System.Windows.Forms.VisualStyles;
    using System.Reflection;
    using System.IO.Compression;
    using System.Net.Sockets;
    using System.Windows.Threading;
    using Application = System.Windows.Application;

    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, GongSolutions.Wpf.DragDrop.IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// This function is used to list and store the files and folders
        /// </summary>
        /// <param name="filePath">This parameter has the path of the Host folder</param>
        /// <returns></returns>
        #region ListFilesJson

        public bool ListFilesJson(string filePath, bool bUpdateHeader = true,int con = 0,bool transfer = false,bool bcheckreconnection = false)
        {
            // bRet stays false until a listing is bound to the grid, or until the
            // permission-denied branch sets it before returning.
            bool bRet = false;
            int Foldercount = 0, FileCount = 0;
            // Dispatcher.Invoke is synchronous, so the remote panel, up button and host-to-viewer
            // control are disabled before any request is sent. The success path and the
            // permission-denied path turn them back on.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
            {
                RightTopPanel.IsEnabled = false;
                RightTopTopbar.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                RightFolderListing.IsHitTestVisible = false;
                RemoteFolderUp.IsHitTestVisible = false;
                hostToViewer.IsEnabled = false;
            }));

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }));
            // Fresh collections are assigned here. The grid is later bound to a new
            // RightFolderList, and these two are only cleared.
            RFilesList = new ObservableCollection<FolderItem>();
            RFoldersList = new ObservableCollection<FolderItem>();

            // Retry loop: any exception in the request or in building the list sets bisexcep and
            // calls InitiateReconnection, then the whole request is sent again. The loop ends only
            // on a finished listing or on the permission-denied return.
            bool bisexcep = false;
            do
            {
                // On the first pass the reconnection check runs only if the caller asked for it.
                // bcheckreconnection is then forced to true, so every retry checks first.
                if (bcheckreconnection)
                {
                    CheckForReconnection( "ListFilesJson", con );
                }
                bcheckreconnection = true;
                try
                {
                    // The host always receives a path that ends in a backslash, for example "C:"
                    // becomes "C:\". The root "\" is left as it is.
                    if (!filePath.EndsWith(@"\"))
                        filePath += @"\";
                    RPCFTLog.WriteLogFile(con.ToString() + " -> filePath : " + filePath);
                    string targetFilePath = filePath;
                    // Only the path sent on the wire becomes "//". filePath stays "\", so the
                    // header, the ini entry and the root checks below still see the root.
                    if (App.hostOsType == "6" && filePath == "\\")
                    {
                        targetFilePath = "//";
                        RPCFTLog.WriteLogFile(con.ToString() + " -> FilePath for Linux Home Directory : " + targetFilePath);
                    }
                    // Request layout: one opcode byte, then a 4-byte length from BitConverter in
                    // machine byte order, then the UTF-8 path. For example "C:\" is sent as the
                    // opcode, the int 3 and 3 bytes.
                    byte[] nCommandFolder = new byte[1];
                    nCommandFolder[0] = (byte)OpCode.GET_FILESINFOLDERJSON;
                    SocketCommunication.GetInstance.Send(nCommandFolder, 1, con, transfer);

                    byte[] chunklen = System.Text.Encoding.UTF8.GetBytes(targetFilePath);
                    int chkLen = chunklen.Length;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(chkLen), 4, con, transfer);
                    SocketCommunication.GetInstance.Send(chunklen, chkLen, con, transfer);
                    string jsonstring = string.Empty;

                    RPCFTLog.WriteLogFile(con.ToString() + " -> Wait for Json Array");
                    bool hostpathpermission = true;
                    // This flag is copied into every FolderItem so each item knows the host type
                    // without reading App.
                    bool bIsHostLinux = false;
                    if (App.hostOsType == "6")
                    {
                        bIsHostLinux = true;
                    }
                    // hostpathpermission is cleared by the receiver when the host reports no
                    // access. In that case the returned bytes are only a placeholder and are not
                    // unzipped.
                    byte[] jsonBytearray = RecieveJsonByteArray(ref hostpathpermission,con,transfer);
                    RPCFTLog.WriteLogFile(con.ToString() + " -> Got Json Array");

                    if (hostpathpermission)
                    {
                        jsonstring = UnZipByteArrayToString(jsonBytearray);
                        
                        RPCFTLog.WriteLogFile(con.ToString() + " -> Json Array to Json Done");

                        // If deserializing throws, the exception is logged and this empty list is
                        // kept, so the grid shows an empty folder rather than failing.
                        List<HostFileDetails> HostDetailsList = new List<HostFileDetails>();
                        try
                        {
                            HostDetailsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HostFileDetails>>(jsonstring);
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("Exception when Deserialize json Object " + e.ToString());
                        }

                        // Entries are sorted by nType: folders are everything that is neither 0
                        // nor 4, drives are 4, and files are 0. IsExtDoesNotContains drops any
                        // entry whose whole name is one of the reserved single characters.
                        List<FolderItem> RemoteFolderList = HostDetailsList.Where(y => y.nType != 0 && y.nType != 4  && IsExtDoesNotContains(y.m_name)).Select(x => new FolderItem
                        {
                            bishostLinux = bIsHostLinux,
                            Path = WindowsPath(x.m_FullPath),
                            isFolder = true,
                            Image = GetHostFileImage(x.m_name, x.nType),
                            Folder = GetFolderName(filePath, x.m_name),
                            ModifiedDate = x.m_lmd,
                            nType = x.nType,
                        }).ToList();


                        // Only at the root of a Windows host do folder entries get special-folder
                        // icons, looked up by their DisplayName.
                        if (filePath == "\\" && App.hostOsType == ((int)HostType.HOST_TYPE_WIN).ToString())
                        {
                            RemoteFolderList.ForEach(x => x.Image = GetRemoteSpecialFolderIcon(x.DisplayName));
                        }
                        // Drives get a DisplayNameSort prefixed with "2", so sorting on that field
                        // groups them apart from items that carry another prefix. Their icon comes
                        // from bytes sent by the host.
                        List<FolderItem> drivelist = HostDetailsList.Where(y => y.nType == 4 && IsExtDoesNotContains(y.m_name)).Select(x => new FolderItem
                        {
                            bishostLinux = bIsHostLinux,
                            Path = WindowsPath(x.m_FullPath),
                            isFolder = true,
                            Image = GetHostFileImage(x.m_FullPath, x.nType, x.imageBytes,x.driveType),
                            Folder = GetFolderName(filePath, x.m_name),
                            ModifiedDate = x.m_lmd,
                            DisplayNameSort = "2"+GetFolderName(filePath, x.m_name),
                            nType = x.nType,
                            IsEncryptedDrive = x.isBitlocked
                        }).ToList();

                        // Size keeps the host's text, or "NA" for a negative size. SizeInBytes is
                        // the parsed number, or 0 if it can't be parsed.
                        List<FolderItem> files = HostDetailsList.Where(y => y.nType == 0 && IsExtDoesNotContains(y.m_name)).Select(x => new FolderItem
                        {
                            bishostLinux = bIsHostLinux,
                            Path = WindowsPath(x.m_FullPath),
                            isFolder = false,
                            Image = GetHostFileImage(x.m_name, x.nType),
                            Size = GetHostFileSize(x.lsize),
                            SizeInBytes = GetHostFileSizeBytes(x.lsize),
                            Folder = GetFolderName(filePath, x.m_name),
                            ModifiedDate = x.m_lmd,
                            nType = x.nType
                        }).ToList();

                        // The grid order is folders, then drives, then files, unless the sort that
                        // is reapplied below changes it.
                        List<FolderItem> RemoteFilesAndFolderList = new List<FolderItem>();
                        RemoteFilesAndFolderList.AddRange(RemoteFolderList);
                        RemoteFilesAndFolderList.AddRange(drivelist);
                        RemoteFilesAndFolderList.AddRange(files);

                        // Drive icons for the path combobox are only refreshed when the root is
                        // listed, because that is the listing that contains the drives.
                        if (filePath == "\\")
                        {
                            StoreRemoteDriveIcons(HostDetailsList);
                        }

                        RPCFTLog.WriteLogFile(con.ToString() + " -> Adding to List Done");
                        // Drives count as folders in the status text. For example 2 folders, 3
                        // drives and 4 files give Foldercount 5 and FileCount 4.
                        Foldercount = RemoteFolderList.Count + drivelist.Count;
                        FileCount = files.Count;
                        // The combined list holds its own references, so clearing the per-kind
                        // lists and the raw JSON data here doesn't empty what is about to be
                        // bound.
                        jsonstring = string.Empty;
                        Array.Clear(jsonBytearray, 0, jsonBytearray.Length);
                        files.Clear();
                        RemoteFolderList.Clear();
                        drivelist.Clear();
                        HostDetailsList.Clear();
                        Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            // The grid is bound to a brand-new collection built from the combined
                            // list, and the old collection is cleared first.
                            RightFolderList.Clear();
                            RightFolderList = new ObservableCollection<FolderItem>(RemoteFilesAndFolderList);

                            RFoldersList.Clear();
                            RFilesList.Clear();

                            RightFolderListing.Items.Refresh();
                            RightFolderListing.SelectedItem = null;
                            // The last sorted column has its direction reset and is passed back to
                            // the grid's sorting handler, so the handler sorts the new items by
                            // that column again.
                            if (_RightlastSortedColumn != null)
                            {
                                _RightlastSortedColumn.SortDirection = null;
                                RightFolderListing_Sorting(RightFolderListing, new DataGridSortingEventArgs(_RightlastSortedColumn));
                            }

                        }));
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            if (Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            RightFolderListing.IsHitTestVisible = true;
                        }));

                        // Builds the status text with singular or plural words. For example 5
                        // folders and 1 file give "5 " + Text_Folders + ", 1 " + Text_File, and 0
                        // of both give Text_NoFilesorFolders.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            if (Foldercount > 0)
                            {
                                string foldermsg = Foldercount > 1 ? global::ObbeZa.Properties.strings.Text_Folders : global::ObbeZa.Properties.strings.Text_Folder;
                                if (FileCount > 0)
                                {
                                    string filemsg = FileCount > 1 ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                                    RemoteItemsCountMsg = Foldercount.ToString() + " " + foldermsg + ", " + FileCount.ToString() + " " + filemsg;
                                }
                                else
                                    RemoteItemsCountMsg = Foldercount.ToString() + " " + foldermsg;
                            }
                            else
                            {
                                if (FileCount > 0)
                                {
                                    string filemsg = FileCount > 1 ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                                    RemoteItemsCountMsg = FileCount.ToString() + " " + filemsg;
                                }
                                else
                                    RemoteItemsCountMsg = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
                            }
                        }));

                        Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            // When bUpdateHeader is false, the header, RightSourcePath and
                            // combobox icon keep their earlier values.
                            if (bUpdateHeader)
                            {
                                if (!string.IsNullOrEmpty(filePath) || filePath != "\\")
                                    RPCConstants.RightSourcePath = filePath;
                                else
                                    RPCConstants.RightSourcePath = "Computer";

                                // bRemoteHeaderChangeFromListing is true only around the header
                                // assignment and icon update, so code that reads it during those
                                // calls sees that the change came from a listing.
                                bRemoteHeaderChangeFromListing = true;
                                RightHeader.Text = RPCConstants.RightSourcePath;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                                bRemoteHeaderChangeFromListing = false;
                            }
                        }));
                        bRet = true;
                    }
                    else
                    {
                        // If the host denies access to its root, there is no folder to fall back
                        // to, so the process ends with exit code 0.
                        if (filePath == "\\")
                        {
                            RPCFTLog.WriteLogFile(con.ToString() + " -> Root Path don't have Permision So Exit");
                            System.Environment.Exit(0); 
                        }     
                        
                        // On a denied subfolder the header goes back to previouspath, or to
                        // "Computer" when previouspath is empty. The grid keeps its old contents.
                        Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            RightFolderListing.Items.Refresh();
                            RightFolderListing.SelectedItem = null;

                            if (!string.IsNullOrEmpty(previouspath))
                                RPCConstants.RightSourcePath = previouspath;
                            else
                                RPCConstants.RightSourcePath = "Computer";

                            RightHeader.Text = RPCConstants.RightSourcePath;
                            UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                        }));
                        // This early return skips the ini write and the final re-enable block, so
                        // the controls and cursor are restored here instead.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            if (Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            RightTopPanel.IsEnabled = true;
                            RightTopTopbar.IsEnabled = true;
                            RemoteFolderUp.IsHitTestVisible = true;
                            RightFolderListing.IsHitTestVisible = true;
                        }));
                        bRet = true;
                        return false;
                    }
                    bisexcep = false;
                }
                catch (Exception e)
                {
                    bisexcep = true;
                    InitiateReconnection("ListFilesJson", con, e.ToString());
                }

            } while (bisexcep);

            // After a successful listing the path is saved under hostMacID in HostDesc.ini, with
            // the root saved as "Computer".
            IniFileForUnicode IniUnicode = new IniFileForUnicode("HostDesc.ini");
            if (filePath == "\\")
            {
                IniUnicode.WriteUnicode("FTRemotePath", "Computer", App.hostMacID);
            }
            else
            {
                IniUnicode.WriteUnicode("FTRemotePath", filePath, App.hostMacID);
            }

            // Undoes the disabling done at the start, and resets the cursor only if it is still
            // the wait cursor.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
            {
                RightTopPanel.IsEnabled = true;
                RightTopTopbar.IsEnabled = true;
                if (Mouse.OverrideCursor == System.Windows.Input.Cursors.Wait)
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                RemoteFolderUp.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
            }));

            return bRet;
        }

        /// <summary>
        /// Returns true unless the name is exactly one of the listed strings. It tests equality,
        /// not substrings, so "a*b" is kept and "*" is dropped.
        /// </summary>
        private bool IsExtDoesNotContains(string m_name)
        {
            if (!new List<string>() { "\a", "\b", "\f", "\n", "\r", "\t", "\v", "\0", @"\", @"/", "*", "?", @"""", "<", ">", "|" }.Contains(m_name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// At the root of a host that is not Windows, a colon is added to names that have none, for
        /// example "D" becomes "D:". All other names are returned unchanged.
        /// </summary>
        private string GetFolderName(string filePath, string m_name)
        {
            if (filePath == "\\" && App.hostOsType != ((int)HostType.HOST_TYPE_WIN).ToString() && !m_name.Contains(':'))
            {
                m_name = m_name + ":";
            }
            return m_name;
        }

        /// <summary>
        /// Returns the size text as it is when it parses to zero or more, for example "2048" stays
        /// "2048" and "-1" becomes "NA". Text that isn't a number makes Convert.ToInt64 throw, and
        /// the exception goes to the caller.
        /// </summary>
        private string GetHostFileSize(string lsize)
        {
            if (!string.IsNullOrEmpty(lsize) && Convert.ToInt64(lsize) >= 0)
            {
                return lsize;
            }
            return "NA";
        }

        
        
        /// <summary>
        /// Parses the size into a long, and returns 0 for empty text or text that won't parse. For
        /// example "abc" gives 0 and "1024" gives 1024.
        /// </summary>
        private long GetHostFileSizeBytes(string lsize)
        {
            if (!string.IsNullOrEmpty(lsize) && !string.IsNullOrEmpty(lsize))
            {
                long sizeInBytes = 0;
                try
                {
                    sizeInBytes = Convert.ToInt64(lsize);
                }
                catch(Exception)
                {
                    // Catch the exception to proceed further
                }
                return sizeInBytes;
            }
            return 0;
        }
        /// <summary>
        /// This is an helper function to convert gzipped byte array to string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string UnZipByteArrayToString(byte[] bytes)
        {
            // Null or empty input, or a failed decompression, gives an empty string. The failure
            // is logged instead of thrown.
            string responseString = string.Empty;
            try
            {
                if (bytes != null && bytes.Length > 0)
                {
                    // The gzip stream is disposed before mso.ToArray() is read, so all
                    // decompressed data has been written by then.
                    using (var msi = new MemoryStream(bytes))
                    using (var mso = new MemoryStream())
                    {
                        using (var gs = new System.IO.Compression.GZipStream(msi, System.IO.Compression.CompressionMode.Decompress))
                        {
                            CopyTo(gs, mso);
                        }

                        responseString = System.Text.Encoding.UTF8.GetString(mso.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UnZipByteArrayToString : " + e.ToString());
            }
            return responseString;
        }

        /// <summary>
        /// Copies in 51,200-byte blocks until Read returns 0. Only the bytes actually read in each
        /// block are written.
        /// </summary>
        private void CopyTo(Stream src, Stream dest)
        {
            byte[] temparray = new byte[1024*50];
            int i;
            while ((i = src.Read(temparray, 0, temparray.Length)) != 0)
            {
                dest.Write(temparray, 0, i);
            }
        }

        /// <summary>
        /// Reads 4-byte length prefixes with the three-argument Receive and adds each chunk,
        /// stopping at the first length of zero or less. That terminating length is not included in
        /// the result.
        /// </summary>
        private byte[] RecieveJsonByteArray1()
        {
            List<byte> jarray = new List<byte>();
            while (true)
            {
                byte[] bytes = new byte[4];
                SocketCommunication.GetInstance.Receive(ref bytes, 4, 0);
                int chklen = 0;
                chklen = BitConverter.ToInt32(bytes, 0);
                if (chklen <= 0)
                    break;
                byte[] dataByte = new byte[chklen];
                SocketCommunication.GetInstance.Receive(ref dataByte, chklen, 0);
                jarray.AddRange(dataByte);
            }
            return jarray.ToArray();
        }
        /// <summary>
        /// This function is used to read the content of json from host
        /// </summary>
        /// <returns></returns>
        private byte[] RecieveJsonByteArray(ref bool hostpathpermission,int con = 0,bool transfer = false)
        {
            // Reply layout: a stream of 4-byte lengths, each followed by that many bytes, ending
            // with a length of zero or less. Negative first lengths are status codes from the
            // host.
            List<byte> jarray = new List<byte>();
            try
            {
                byte[] bytes = new byte[4];
                // Only this first length read passes -1 as the third argument. The chunk and
                // length reads in the loop below pass 0.
                SocketCommunication.GetInstance.Receive(ref bytes, 4, -1, con, transfer);
                int chklen = BitConverter.ToInt32(bytes, 0);
                if (App.ISHostMAC)
                {
                    RPCFTLog.WriteLogFile("Length RECEIVED: " + chklen);

                    // A one-byte array is returned only as a placeholder, because the caller
                    // checks hostpathpermission and doesn't unzip it.
                    if (chklen == -7)   // Process does not have permission to read files and folders
                    {
                        hostpathpermission = false;
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1);
                        }));
                        return new byte[1];
                    }
                }
                // The same -7 status from this host type is also treated as a denial, but it gets
                // a small message box.
                if(App.hostOsType == ((int)HostType.HOST_TYPE_LINUX).ToString() && chklen == -7)
                {
                    hostpathpermission = false;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, "Permission to Access is denied", 1, "");
                    }));
                    return new byte[1];
                }
                if (App.hostOsType == ((int)HostType.HOST_TYPE_ANDROID).ToString() )
                {
                    RPCFTLog.WriteLogFile("Length RECEIVED: " + chklen);
                    if (chklen == -4) // Waiting for permission to read files and folders
                    {
                        // While the host waits for permission, the next length is read inside
                        // ShowPermessionMessageBox and replaces chklen. A positive value then
                        // flows into the chunk loop below like a normal reply.
                        ShowPermessionMessageBox(ref chklen, this, "Waiting for permissions to read files and folders", con: con, transfer: transfer);

                        if (chklen == -6) // Specified directory is not public
                        {
                            hostpathpermission = false;
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, "The Access was denied because of specified directory is not public", 1, "");
                            }));
                            return new byte[1];
                        }
                        else if (chklen == -10) // Timeout exception while reading the files from Android
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                try
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, "Connection time out", 1, string.Format(global::ObbeZa.Properties.strings.RemotePCHeader, ProductInfo.Name));
                                }
                                catch (Exception e)
                                {
                                    RPCFTLog.WriteLogFile("E @ RecieveJsonByteArray -10 case : " + e);
                                }
                            }));

                            SendCloseFTCommandToHost();
                        }
                    }
                }
                // For example the lengths 100, 40 and 0 collect 140 bytes. The 0 length ends the
                // loop without another read.
                while (chklen > 0)
                {
                    byte[] dataByte = new byte[chklen];
                    SocketCommunication.GetInstance.Receive(ref dataByte, chklen, 0, con, transfer);
                    jarray.AddRange(dataByte);
                    bytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref bytes, 4, 0, con, transfer);
                    chklen = BitConverter.ToInt32(bytes, 0);
                }
            }
            catch (Exception e)
            {
                // A socket failure is only logged, and the bytes gathered so far are returned.
                // Because of this, the caller's retry loop doesn't see it as an exception.
                RPCFTLog.WriteLogFile("E @ RecieveJsonByteArray : " + e.ToString());
            }
            return jarray.ToArray();
        }

        /// <summary>
        /// Shows a non-modal box, so this thread goes on to block on the next length from the host.
        /// It closes the box once that length arrives, and the new length is handed back through
        /// chuncklen.
        /// </summary>
        public void ShowPermessionMessageBox(ref int chuncklen, Window parent, string displayString, int displayType = 1, string header = "", int con = 0, bool transfer = false)
        {
            RPCSmallMessageBox msgBox;
            try
            {
            msgBox = null;
            // Show returns at once, so the parent is dimmed to 0.7 opacity and then set back to 1
            // within the same dispatcher call.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
            {
                msgBox = new RPCSmallMessageBox(displayString, displayType, header, true);
                if (parent == null || parent.WindowState == System.Windows.WindowState.Minimized)
                {
                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    msgBox.Owner = parent;
                    msgBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    parent.Opacity = 0.7;
                }
                msgBox.ShowInTaskbar = false;
                msgBox.Show();   
                if (parent != null)
                {
                    parent.Opacity = 1;
                }
                    
            }));
            {
                int iCount = 0;
                byte[] szdata = new byte[4];
                SocketCommunication.GetInstance.Receive(ref szdata, 4, -1, con, transfer);
                chuncklen = BitConverter.ToInt32(szdata, 0);
                RPCFTLog.WriteLogFile("Length RECEIVED: " + chuncklen);

                // Waits at most about 1.1 seconds, 11 sleeps of 100 ms, for the box to exist
                // before asking the dispatcher to close it.
                while (msgBox == null)
                {
                    iCount++;
                    Thread.Sleep(100);
                    if (iCount > 10)
                    {
                        break;
                    }
                }
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    msgBox.Close();
                }));
            }
            }
            catch(Exception e)
            {
                RPCFTLog.WriteLogFile("E @ ShowPermessionMessageBox : " + e.ToString());
            }
        }

        /// <summary>
        /// Marks the transfer window as closed in App. It records the session end time only when
        /// VersionCheckForSessionId returns zero or more and the app was started from the suite,
        /// then calls UserClose(true).
        /// </summary>
        private void SendCloseFTCommandToHost()
        {
            RPCFTLog.WriteLogFile("Send Close FT Command To Host Start");
            try
            {
                App.IsFTUIOpen = false;

                if ((VersionCheckForSessionId()>=0) && App.suiteLaunch)
                {
                    UpdateSessionEndTime();
                }

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }));
                UserClose(true);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ SendCloseFTCommandToHost : " + e.ToString());
            }
            RPCFTLog.WriteLogFile("Send Close FT Command To Host End");
        }
        /// <summary>
        /// This function is used to get the file image based on its type(File/Folder) and extension
        /// </summary>
        /// <param name="m_name">This parameter holds the file name</param>
        /// <param name="nType">This parameter holds the type of file(File/Folder)</param>
        /// <returns></returns>
        private ImageSource GetHostFileImage(string m_name, int nType, byte[] imageBytes = null,string driveType="")
        {
            ImageSource imgsrc;
            try
            {
                // Folder icons are built once and cached under the key "Folder", so later folders
                // reuse the same frozen image.
                if (nType == (int)RPCConstants.Filetype.TYPE_FOLDER)
                {
                    if (RemoteIconCollection.ContainsKey("Folder"))
                    {
                        imgsrc = (RemoteIconCollection["Folder"]);
                        
                    }
                    else
                    {
                        imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                        RemoteIconCollection.Add("Folder", imgsrc);
                    }
                    // A frozen image is read-only and can be used by a thread other than the one
                    // that created it, which lets the listing build icons outside the dispatcher.
                    imgsrc.Freeze();
                    return imgsrc;
                }
                else if (nType == (int)RPCConstants.Filetype.TYPE_DRIVE)
                {
                    // For drives only the host-sent bytes are used. The driveType argument doesn't
                    // affect the drive icon.
                    imgsrc = GetRemoteDriveIcons(imageBytes);
                    imgsrc.Freeze();
                    return imgsrc;
                }
                else if (nType == (int)RPCConstants.Filetype.TYPE_FILE)
                {
                    // The key runs from the first dot to the end, so "report.tar.gz" is cached as
                    // ".tar.gz". A name with no dot makes Substring throw, and the catch falls
                    // back to the generic file image below.
                    string extension = m_name.Substring(m_name.IndexOf("."));
                    if (RemoteIconCollection.ContainsKey(extension))
                    {
                        imgsrc = (RemoteIconCollection[extension]);
                    }
                    else
                    {
                        imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(extension, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                        RemoteIconCollection.Add(extension, imgsrc);
                    }

                    imgsrc.Freeze();
                    return imgsrc;
                }
            }
            catch (Exception)
            {
            }
            // Any type not handled above, or any failure while building an icon, gets the bundled
            // rpcfile.png.
            imgsrc = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
            imgsrc.Freeze();
            return imgsrc;
        }

        /// <summary>
        /// With no bytes it uses the default drive icon. Otherwise it decodes the bytes as a bitmap
        /// image. In both cases the GDI handle made by GetHbitmap is released with DeleteObject
        /// once the WPF copy exists.
        /// </summary>
        private ImageSource GetRemoteDriveIcons(byte[] ImageBytes)
        {
            ImageSource imgsrc;
            if (ImageBytes == null)
            {
                using (var driveIcon = Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small, "", ""))
                using (var driveBitmap = driveIcon.ToBitmap())
                {
                    IntPtr hDriveBitmap = driveBitmap.GetHbitmap();
                    try
                    {
                        imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hDriveBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(hDriveBitmap);
                    }
                }
                return imgsrc;
            }
            using (var ms = new MemoryStream(ImageBytes))
            {
                using (var icon = new System.Drawing.Bitmap(ms))
                {
                    var source = icon.GetHbitmap();
                    try
                    {
                        imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(source, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(source);
                    }
                }
            }
            imgsrc.Freeze();
            return imgsrc;
        }

        #region SaveDirectory

        /// <summary>
        /// This function store the last visited folder in Host
        /// </summary>
        private void SaveDirectory()
        {
            IniFileForUnicode IniUnicode;
            try
            {
                // The saved remote path is cleared when IsHostServerMachine is "1" for this host.
                // Otherwise the header text is saved, and that is read on the dispatcher because
                // RightHeader is a UI element.
                IniFile IniViewer = new IniFile("RPCSettings.ini");
                string hostserv = IniViewer.Read("IsHostServerMachine", App.hostMacID);
                IniUnicode = new IniFileForUnicode("HostDesc.ini");
                if (hostserv == "1")
                {
                    IniUnicode.WriteUnicode("FTRemotePath", string.Empty, App.hostMacID);

                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IniUnicode.WriteUnicode("FTRemotePath", RightHeader.Text, App.hostMacID);
                    }));
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception : SaveDirectory : " + e?.ToString());
            }
        }

        #endregion

        /// <summary>
        /// To Get Icon for Special Folder in Remote
        /// </summary>
        /// <param name="foldername"></param>
        /// <returns></returns>
        public ImageSource GetRemoteSpecialFolderIcon(string foldername)
        {
            try
            {
                if (RemoteSpecialIconCollection.ContainsKey(foldername))
                {
                    return RemoteSpecialIconCollection[foldername];
                }

                if (LocaltoRemoteSpecialIconPathsMapping.ContainsKey(foldername))
                {
                    string RemoteFolderName = LocaltoRemoteSpecialIconPathsMapping[foldername];

                    ImageSource FileIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ExtractIconsFromPath(RemoteFolderName).ToBitmap().GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    RemoteSpecialIconCollection.Add(foldername, FileIcon);
                    
                    FileIcon.Freeze();
                    return FileIcon;
                }
                else
                {
                    return GetDefaulrFolderImageSourceIcon();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ GetRemoteSpecialFolderIcon : " + e.ToString());
                return GetDefaulrFolderImageSourceIcon();
            }
        }

        #endregion

        /// <summary>
        /// Updates the icon of the remote combobox for the given folder path
        /// </summary>
        private void UpdateRightComboboxIcon(string sFolderPath)
        {
            try
            {
                ImageSource ImgForComboBox = null;
                if (sFolderPath == "Computer" || sFolderPath == global::ObbeZa.Properties.strings.Header_Computer || sFolderPath == "\\")
                {
                    ImgForComboBox = LocalRemotePCImage;
                }
                else if (RemoteDropDownDrivesDict.ContainsKey(sFolderPath) || RemoteDropDownDrivesDict.ContainsKey(sFolderPath + '\\') || (!string.IsNullOrEmpty(sFolderPath) && RemoteDropDownDrivesDict.ContainsKey(sFolderPath.TrimEnd(new char[] { '\\' }))))
                {
                    string drivetype = "";
                    byte[] imageBytes = null;
                    // This lookup needs FullPath to equal the path exactly, unlike the drive test
                    // above. For example, "D:" with a stored "D:\" finds no bytes and gets the
                    // default drive icon.
                    foreach (KeyValuePair<string, RemoteDriveInfo> entry in RemoteComboBoxIconCollection)
                    {
                        if(entry.Value.FullPath == sFolderPath)
                        {
                            drivetype = entry.Key;
                            imageBytes = entry.Value.IconBytes;
                            break;
                        }
                    }
                    ImgForComboBox = GetHostFileImage(sFolderPath, (int)RPCConstants.Filetype.TYPE_DRIVE, imageBytes, drivetype);

                }
                else
                {
                   // The folder name is the key whose value equals the path, the path plus a
                   // backslash, or the path without trailing backslashes.
                   string FolderName =  RemoteDropDownDict.FirstOrDefault(x => x.Value == sFolderPath || x.Value == sFolderPath + '\\' || (!string.IsNullOrEmpty(sFolderPath) && x.Value == sFolderPath.TrimEnd(new char[] { '\\' }))).Key;
                    if (string.IsNullOrEmpty(FolderName))
                    {
                        ImgForComboBox = GetDefaulrFolderImageSourceIcon();
                    }
                    else
                    {
                        ImgForComboBox = GetRemoteSpecialFolderIcon(FolderName);
                    }
                    
                }
                if (ImgForComboBox != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        RightComboBoxImage = ImgForComboBox;
                    }));
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateRightComboboxIcon : " + e.ToString());
            }
        }

        #region RemoteDropdown

        /// <summary>
        /// To Store the Unique remote drive icons during  transfer
        /// </summary>
        /// <param name="HostDetailsList"></param>
        public void StoreRemoteDriveIcons(List<HostFileDetails> HostDetailsList)
        {
            try
            {
                // The cache is rebuilt from scratch and keyed by full path, so a duplicate path
                // keeps its first entry.
                RemoteComboBoxIconCollection.Clear();
                foreach (HostFileDetails details in HostDetailsList)
                {
                    // Filling stops at the first entry without a drive type, so only the drive
                    // entries listed before that entry are stored.
                    if (string.IsNullOrEmpty(details.driveType))
                    {
                        break;
                    }
                    if (!RemoteComboBoxIconCollection.ContainsKey(details.m_FullPath))
                    {
                        RemoteComboBoxIconCollection.Add(details.m_FullPath, new RemoteDriveInfo { IconBytes = details.imageBytes, FullPath = details.m_FullPath });
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ StoreRemoteDriveIcons : " + e.ToString());
            }
        }
        #endregion

        /// <summary>
        /// For Filling ReMote Machine DropDown
        /// </summary>
        public ObservableCollection<FolderItem> RemoteDropDownList
        {
            get { return remoteDropDownList; }
            // Assigning a new collection raises PropertyChanged, so bindings to the dropdown pick
            // up the new instance.
            set
            {
                remoteDropDownList = value;
                NotifyPropertyChanged("RemoteDropDownList");
            }
        }
    }
}
