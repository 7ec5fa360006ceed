/*
 * Lists a remote directory and deletes remote files and folders over the shared
 * `SocketCommunication` connection, then shows the results in the right-hand list of the transfer
 * window. `ListFiles` sends a length-prefixed path request and reads replies in batches.
 * `DeSerialize` cuts each batch into fixed 792-byte records and decodes them. Each record becomes
 * a `FolderItem`, staged in `RFoldersList` or `RFilesList` and shown in `RightFolderList` at once.
 * When a directory-complete record arrives, `RefreshRemoteListview` merges the staged lists into
 * the view. Icons are cached in `localIconCollection` across calls. The delete helpers use the
 * same request framing, wait for a 4-byte acknowledgement, and resend after reconnection when a
 * socket call throws.
 */
#pragma warning disable IDE1006

using Ninja.WebSockets;

using Spire.Pdf;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObbeZa

{
    public partial class FileTransferMainUI : Window, GongSolutions.Wpf.DragDrop.IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {

        #region Util Method

        /// <summary>
        /// Searches the visual tree depth-first and returns the first descendant of type `T`, or
        /// null when none exists. Each child is tested before its own subtree is searched, and a
        /// child's whole subtree is searched before its next sibling. So a deep match under the
        /// first child wins over a shallow match under a later sibling.
        /// </summary>
        private T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                if (v != null)
                {
                    if (v is T)
                    {
                        return (T)v;
                    }
                }
                // Recursing before moving to the next sibling is what makes the search depth-first
                // rather than level by level.
                T child = GetVisualChild<T>(v);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }
        #endregion
        #region Socket methods


        /// <summary>
        /// Requests the listing of `filePath` from the remote side and keeps receiving batches
        /// until a record typed `DIRECTORY_COMPELTE_FLAG` is read. The outer loop resends the whole
        /// request after a `SocketException` or `ObjectDisposedException` once the reconnection
        /// helpers have run. Any other exception ends the call with false. It returns true only
        /// when the complete flag was reached, and it restores the UI controls on every exit path.
        /// </summary>
        private bool ListFiles(string filePath, bool wait = false, int con = 0, bool bUDPtransfer = false)
        {

            // `breakout` stays true after socket failures so the outer loop repeats the request.
            // It is cleared on success and on any other exception.
            bool isSuccess = false;
            bool breakout = true;
            // Both counters are declared outside the retry loop and feed the folder and file count
            // message built after each batch.
            int Foldercount = 0;
            int FileCount = 0;
            // Both top controls stay disabled for the whole listing and are re-enabled only in the
            // final dispatcher call at the end of the method.
            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
            {
                RightTopPanel.IsEnabled = false;
                RightTopTopbar.IsEnabled = false;
            }));
            // The staging lists are recreated on every call. They collect folders and files
            // separately so that `RefreshRemoteListview` can later rebuild the view with all
            // folders before all files.
            RFilesList = new ObservableCollection<FolderItem>();
            RFoldersList = new ObservableCollection<FolderItem>();
            do
            {

                Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    // The wait cursor replaces only the plain arrow, so any other override cursor
                    // is left alone. It is restored further down only if it is still the wait
                    // cursor.
                    if (Mouse.OverrideCursor == Cursors.Arrow)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                    RightFolderListing.IsHitTestVisible = false;
                }));
                try
                {
                    int type = 3;
                    // A trailing backslash is added so the remote side always receives a directory
                    // form, for example "C:\Users" becomes "C:\Users\". The root request "\" is
                    // sent unchanged.
                    if (!filePath.EndsWith("\\"))
                    {
                        filePath = filePath + "\\";
                    }
                    #region Sending msg
                    // The request frame has three parts: one command byte, then a 4-byte length
                    // from `BitConverter` in machine byte order, then the UTF-8 path bytes. For
                    // example, "C:\" is 3 bytes, so the length prefix is 03 00 00 00 on a
                    // little-endian machine.
                    byte[] arrSendbuf = new byte[1];
                    arrSendbuf[0] = (byte)Common.COMMUNICATION_CODES.LISTFILES;// list of files in directory
                    byte[] arrSendbuf1 = System.Text.Encoding.UTF8.GetBytes(filePath);
                    byte[] arrTotalSize = BitConverter.GetBytes(arrSendbuf1.Length);
                    SocketCommunication.GetInstance.Send(arrSendbuf, 1, 0, false);
                    SocketCommunication.GetInstance.Send(arrTotalSize, 4, 0, false);
                    SocketCommunication.GetInstance.Send(arrSendbuf1, arrSendbuf1.Length, 0, false);  // FilePath
                    // The visible list is cleared before receiving because entries are added to it
                    // one at a time as records are parsed, not only when the listing completes.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() => {
                        RemoteFolderUp.IsHitTestVisible = false;
                        hostToViewer.IsEnabled = false;
                        RightFolderList.Clear();
                    }));
                    do
                    {
                        // A fresh struct for each batch. After parsing, it holds the last record
                        // read, whose type decides whether the directory is complete.
                        HtoVStruct remoteTransStruct = new HtoVStruct();
#endregion
                        #region Rec msg
                        byte[] arrReceiveLength = new byte[4];
                        int length = 0;

                        byte[] incomingData = null;
                        if (wait)
                        {
                            // For connection types 1 and 3, or a Mac host, each batch is preceded
                            // by a 4-byte length. Other connections read a fixed block of 59400
                            // bytes, and `wait` only changes the third argument passed to
                            // `Receive`.
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
                            {
                                SocketCommunication.GetInstance.Receive(ref arrReceiveLength, 4, -1, 0, false);
                                length = BitConverter.ToInt32(arrReceiveLength, 0);
                                if (App.TestingLogEnable)
                                {
                                    RPCFTLog.WriteLogFile("wait length RECEIVED: " + length.ToString());
                                }
                                // When the length value is -7, the localized folder-access message
                                // is shown on the UI thread. Execution then continues to the
                                // buffer allocation using that same length.
                                if (length == -7)
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1, "");
                                    }));
                                }
                                incomingData = new byte[length];
                                SocketCommunication.GetInstance.Receive(ref incomingData, length, 0, 0, false);
                            }
                            else
                            {
                                // The fixed block holds exactly 75 records of 792 bytes (75 × 792
                                // = 59400).
                                length = 59400;
                                incomingData = new byte[length];
                                SocketCommunication.GetInstance.Receive(ref incomingData, length, -1, 0, false);
                            }
                        }
                        else
                        {
                            // Same framing choice as the `wait` branch, except that `Receive` gets
                            // 0 instead of -1 as its third argument.
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
                            {
                                SocketCommunication.GetInstance.Receive(ref arrReceiveLength, 4, 0, 0, false);
                                length = BitConverter.ToInt32(arrReceiveLength, 0);
                                if (App.TestingLogEnable)
                                {
                                    RPCFTLog.WriteLogFile("nowait length RECEIVED: " + length.ToString());
                                }
                                if (length == -7)
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1, "");
                                    }));
                                }
                            }
                            else
                            {
                                length = 59400;
                            }
                            incomingData = new byte[length];
                            SocketCommunication.GetInstance.Receive(ref incomingData, length, 0, 0, false);
                        }
                        #endregion
                        #region Parse Msg
                        // The batch is walked in steps of 792 bytes. Each step is copied into a
                        // zero-filled scratch buffer, so a short final step is padded with zeros
                        // before `DeSerialize` reads it.
                        try
                        {
                            int incomingOffset = 0;
                            do
                            {
                                try
                                {
                                    byte[] ss = new byte[792];
                                    // The step size is the smaller of 792 and the bytes left. The
                                    // do-while enters at least once, so a zero-length batch gives
                                    // a chunk of 0 on the first pass.
                                    int chunk = Math.Min(ss.Length, (incomingData.Length - incomingOffset));
                                    Buffer.BlockCopy(incomingData, incomingOffset, ss, 0, chunk);
                                    DeSerialize(ss, ref remoteTransStruct);
                                    // An empty batch is treated as the end of the listing: the
                                    // record is forced to the complete flag, which ends both the
                                    // parse loop and the receive loop.
                                    if (chunk == 0)
                                    {
                                        remoteTransStruct.nType = FileListType.DIRECTORY_COMPELTE_FLAG;
                                    }
                                    incomingOffset += chunk;
                                    if (incomingOffset > incomingData.Length)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception es)
                                {
                                    RPCFTLog.WriteLogFile("incomingOffset " + incomingOffset.ToString() + " length: " + incomingData.Length.ToString());
                                    RPCFTLog.WriteLogFile("Exception while struct parsing " + es.ToString());
                                }
                                // `type` drives the outer receive loop, so the listing ends only
                                // when the last record examined carries the complete flag.
                                type = remoteTransStruct.nType;
                                // Plain folders and folder symlinks both become folder entries.
                                // They differ only in which icon they get on newer hosts.
                                if (remoteTransStruct.nType == FileListType.TYPE_FOLDERS || remoteTransStruct.nType == FileListType.TYPE_FOLDERSYMLNK)
                                {
                                    // Names containing control characters, NUL, a slash or
                                    // backslash, or any of * ? " < > | are skipped. They are
                                    // neither shown nor counted.
                                    if (!remoteTransStruct.m_name.ToString().Contains("\a") && !remoteTransStruct.m_name.ToString().Contains("\b") && !remoteTransStruct.m_name.ToString().Contains("\f") && !remoteTransStruct.m_name.ToString().Contains("\n")
                                     && !remoteTransStruct.m_name.ToString().Contains("\r") && !remoteTransStruct.m_name.ToString().Contains("\t") && !remoteTransStruct.m_name.ToString().Contains("\v") && !remoteTransStruct.m_name.ToString().Contains("\0")
                                     && !remoteTransStruct.m_name.ToString().Contains("\\") && !remoteTransStruct.m_name.ToString().Contains("/") && !remoteTransStruct.m_name.ToString().Contains("*")
                                     && !remoteTransStruct.m_name.ToString().Contains("?") && !remoteTransStruct.m_name.ToString().Contains("\"") && !remoteTransStruct.m_name.ToString().Contains("<") && !remoteTransStruct.m_name.ToString().Contains(">") && !remoteTransStruct.m_name.ToString().Contains("|"))
                                    {
                                        FolderItem hv = new FolderItem();
                                        hv.Path = WindowsPath(remoteTransStruct.m_FullPath.ToString());
                                        hv.isFolder = true;
                                        // For host version 1 or later the record type picks the
                                        // icon: `TYPE_FOLDERS` gets the folder icon and the
                                        // symlink type gets the drive icon. Older hosts decide by
                                        // path length instead.
                                        if (App.m_iFTHostVersion >= 1)
                                        {
                                            if (type == FileListType.TYPE_FOLDERS)
                                            {
                                                ImageSource imgsrc;
                                                // `localIconCollection` caches converted shell icons
                                                // under "Folder", "Drive" or a file extension, so
                                                // each icon is built from an HBITMAP only once.
                                                // Freezing makes the image usable from this non-UI
                                                // thread.
                                                if (localIconCollection.ContainsKey("Folder"))
                                                {
                                                    imgsrc = localIconCollection["Folder"];
                                                }
                                                else
                                                {
                                                    imgsrc = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                            IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                                    imgsrc.Freeze();
                                                    localIconCollection.Add("Folder", imgsrc);
                                                }
                                                imgsrc.Freeze();
                                                hv.Image = imgsrc;
                                            }
                                            else
                                            {
                                                ImageSource imgsrc;
                                                if (localIconCollection.ContainsKey("Drive"))
                                                {
                                                    imgsrc = localIconCollection["Drive"];
                                                }
                                                else
                                                {
                                                    imgsrc = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small, null, "").ToBitmap().GetHbitmap(),
                                                        IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                                    localIconCollection.Add("Drive", imgsrc);
                                                }
                                                // If freezing the drive icon throws here, the freeze
                                                // and assignment are retried on the application
                                                // dispatcher.
                                                try
                                                {
                                                    imgsrc.Freeze();
                                                    hv.Image = imgsrc;
                                                }
                                                catch (Exception)
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        imgsrc.Freeze();
                                                        hv.Image = imgsrc;
                                                    }));
                                                }
                                            }
                                        }
                                        else if (hv.Path.ToString().Length < 3)
                                        {
                                            ImageSource imgsrc;
                                            if (localIconCollection.ContainsKey("Drive"))
                                            {
                                                imgsrc = localIconCollection["Drive"];
                                            }
                                            else
                                            {
                                                imgsrc = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small, null, "").ToBitmap().GetHbitmap(),
                                                        IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                                localIconCollection.Add("Drive", imgsrc);
                                            }
                                            imgsrc.Freeze();
                                            hv.Image = imgsrc;
                                        }
                                        else
                                        {
                                            ImageSource imgsrc;
                                            if (localIconCollection.ContainsKey("Folder"))
                                            {
                                                imgsrc = localIconCollection["Folder"];
                                            }
                                            else
                                            {
                                                imgsrc = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                        IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                                imgsrc.Freeze();
                                                localIconCollection.Add("Folder", imgsrc);
                                            }
                                            imgsrc.Freeze();
                                            hv.Image = imgsrc;
                                        }
                                        // When listing the root "\", names without a colon get one
                                        // appended, so a name "C" is shown as "C:".
                                        if (filePath == "\\" && !remoteTransStruct.m_name.Contains(':'))
                                        {
                                            remoteTransStruct.m_name = remoteTransStruct.m_name + ":";
                                        }
                                        hv.Folder = remoteTransStruct.m_name.ToString();
                                        hv.ModifiedDate = remoteTransStruct.m_lmd;
                                        bool isspecialChar_fir = false;
                                        // If `IsSpecialCharacter` flags the path, its URL-encoded
                                        // form is used for the length test below. Encoding can
                                        // lengthen the path, for example a space becomes "+" and
                                        // "é" becomes "%c3%a9".
                                        string urlencodevalue = hv.Path;
                                        if (IsSpecialCharacter(hv.Path, ref isspecialChar_fir))
                                        {
                                            urlencodevalue = System.Web.HttpUtility.UrlEncode(hv.Path);//to avoid windows api crash
                                        }
                                        // Entries are added on the UI thread because the
                                        // collections are bound to the list. Entries whose tested
                                        // path is 248 characters or longer are left out of the
                                        // view but still counted in `Foldercount`.
                                        Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            if (urlencodevalue.Length < 248)
                                            {
                                                RFoldersList.Add(hv);
                                                RightFolderList.Add(hv);
                                            }
                                        });
                                        Foldercount++;
                                    }
                                }
                                else if (remoteTransStruct.nType == FileListType.TYPE_FILES)
                                {
                                    if (!remoteTransStruct.m_name.ToString().Contains("\a") && !remoteTransStruct.m_name.ToString().Contains("\b") && !remoteTransStruct.m_name.ToString().Contains("\f") && !remoteTransStruct.m_name.ToString().Contains("\n")
                                     && !remoteTransStruct.m_name.ToString().Contains("\r") && !remoteTransStruct.m_name.ToString().Contains("\t") && !remoteTransStruct.m_name.ToString().Contains("\v") && !remoteTransStruct.m_name.ToString().Contains("\0")
                                     && !remoteTransStruct.m_name.ToString().Contains("\\") && !remoteTransStruct.m_name.ToString().Contains("/") && !remoteTransStruct.m_name.ToString().Contains("*")
                                     && !remoteTransStruct.m_name.ToString().Contains("?") && !remoteTransStruct.m_name.ToString().Contains("\"") && !remoteTransStruct.m_name.ToString().Contains("<") && !remoteTransStruct.m_name.ToString().Contains(">") && !remoteTransStruct.m_name.ToString().Contains("|"))
                                    {
                                        FolderItem newEntry = new FolderItem();
                                        try
                                        {
                                            // The icon key is everything from the first dot
                                            // onward, so "report.final.pdf" uses ".final.pdf". A
                                            // name without a dot makes `Substring(-1)` throw,
                                            // which falls through to the bundled generic file
                                            // icon.
                                            var extension = remoteTransStruct.m_name.Substring(remoteTransStruct.m_name.IndexOf("."));
                                            ImageSource imgsrc;
                                            if (localIconCollection.ContainsKey(extension))
                                            {
                                                imgsrc = localIconCollection[extension];
                                            }
                                            else
                                            {
                                                imgsrc = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(extension, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                 IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                                localIconCollection.Add(extension, imgsrc);
                                            }
                                            imgsrc.Freeze();
                                            newEntry.Image = imgsrc;
                                        }
                                        catch (Exception)
                                        {
                                            // Fallback icon used whenever the extension lookup or
                                            // the icon conversion throws.
                                            ImageSource imgsrc = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
                                            imgsrc.Freeze();
                                            newEntry.Image = imgsrc;
                                        }

                                        try
                                        {
                                            // `lsize` arrives as text. A negative value is shown
                                            // as "NA" with 0 bytes, a non-negative value is kept
                                            // as text and parsed into `SizeInBytes`, and an empty
                                            // value is only logged.
                                            if (!string.IsNullOrEmpty(remoteTransStruct.lsize))
                                            {
                                                // Non-numeric size text makes `Convert.ToInt64`
                                                // throw here. The outer catch logs it and `Size` is
                                                // left unset.
                                                if (System.Convert.ToInt64(remoteTransStruct.lsize) < 0)
                                                {
                                                    newEntry.Size = "NA";
                                                    newEntry.SizeInBytes = 0;
                                                }
                                                else
                                                {
                                                    newEntry.Size = remoteTransStruct.lsize.ToString();
                                                    try
                                                    {
                                                        newEntry.SizeInBytes = Convert.ToInt64(remoteTransStruct.lsize);
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                RPCFTLog.WriteLogFile("hv.lsize is null or empty");
                                            }
                                        }
                                        catch (Exception es)
                                        {
                                            RPCFTLog.WriteLogFile("Unable to get size: " + remoteTransStruct.lsize.ToString() + "Error: " + es.ToString());
                                        }
                                        newEntry.Path = WindowsPath(remoteTransStruct.m_FullPath.ToString());
                                        newEntry.isFolder = false;
                                        if (filePath == "\\" && !remoteTransStruct.m_name.Contains(':'))
                                        {
                                            remoteTransStruct.m_name = remoteTransStruct.m_name + ":";
                                        }
                                        newEntry.Folder = remoteTransStruct.m_name.ToString();
                                        newEntry.ModifiedDate = remoteTransStruct.m_lmd.ToString();
                                        bool isspecialChar_sec = false;
                                        string urlencodevalue = newEntry.Path;
                                        if (IsSpecialCharacter(newEntry.Path, ref isspecialChar_sec))
                                        {
                                            urlencodevalue = System.Web.HttpUtility.UrlEncode(newEntry.Path);//to avoid windows api crash
                                        }
                                        Application.Current.Dispatcher.Invoke(delegate
                                        {
                                            if (urlencodevalue.Length < 248)
                                            {
                                                RightFolderList.Add(newEntry);
                                                RFilesList.Add(newEntry);
                                            }
                                        });
                                        FileCount++;
                                    }
                                }
                                else if (remoteTransStruct.nType == FileListType.DIRECTORY_COMPELTE_FLAG)
                                {
                                    break;
                                }
                            } while (incomingOffset < incomingData.Length);
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception while receiving: " + ex.ToString());
                        }
                        #endregion
                        // Only when the listing is complete are the staged lists merged into the
                        // view and the cursor and hit testing restored.
                        if (remoteTransStruct.nType == FileListType.DIRECTORY_COMPELTE_FLAG)
                        {
                            RefreshRemoteListview(remoteTransStruct.nType);
                            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                            {
                                if (Mouse.OverrideCursor == Cursors.Wait)
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                RightFolderListing.IsHitTestVisible = true;
                            }));
                        }
                        // The count message is rebuilt after every batch using localized singular
                        // or plural words. For example, 1 folder and 3 files gives "1" + folder
                        // word + ", 3" + files word, and zero of both gives the no-items text.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                            {
                                if (Foldercount > 0 && FileCount > 0)
                                {
                                    string folderCountstring = Foldercount > 1 ? global::ObbeZa.Properties.strings.Text_Folders : global::ObbeZa.Properties.strings.Text_Folder;
                                    string filecountstring = FileCount > 1 ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                                    RemoteItemsCountMsg = Foldercount.ToString() + " " + folderCountstring + ", " + FileCount.ToString() + " " + filecountstring;
                                }
                                else if (Foldercount > 0)
                                {
                                    string folderCountstring = Foldercount > 1 ? global::ObbeZa.Properties.strings.Text_Folders : global::ObbeZa.Properties.strings.Text_Folder;
                                    RemoteItemsCountMsg = Foldercount.ToString() + " " + folderCountstring;
                                }
                                else if (FileCount > 0)
                                {
                                    string filecountstring = FileCount > 1 ? global::ObbeZa.Properties.strings.Text_Files : global::ObbeZa.Properties.strings.Text_File;
                                    RemoteItemsCountMsg = FileCount.ToString() + " " + filecountstring;
                                }
                                else
                                {
                                    RemoteItemsCountMsg = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
                                }
                            }));
                    } while (type != FileListType.DIRECTORY_COMPELTE_FLAG);
                    // Reached only after a batch ended with the complete flag.
                    isSuccess = true;
                    breakout = false;
                }
                catch (SocketException e)
                {
                    InitiateReconnection("ListFiles SocketException", con, e.ToString());
                    CheckForReconnection("ListFiles SocketException", con);
                }
                catch (ObjectDisposedException e)
                {
                    InitiateReconnection("ListFiles ObjectDisposedException", con, e.ToString());
                    CheckForReconnection("ListFiles ObjectDisposedException", con);
                }
                catch (Exception e)
                {
                    breakout = false;
                    RPCFTLog.WriteLogFile("Exception in ListFiles.... " + e.ToString());
                    isSuccess = false;
                }
            } while (breakout);
            // The first call only records that the remote side has been loaded. Every later call,
            // whether it succeeded or not, calls `SaveDirectory`.
            if (!IsRemoteLoadedFirstTime)
            {
                IsRemoteLoadedFirstTime = true;
            }
            else
            {
                SaveDirectory();
            }
            // UI state is restored here whatever the outcome, including re-enabling the folder-up
            // button that was disabled when the request was sent.
            Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
            {
                RightTopPanel.IsEnabled = true;
                RightTopTopbar.IsEnabled = true;
                if (Mouse.OverrideCursor == Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
                RemoteFolderUp.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
            }));
            return isSuccess;
        }
        /// <summary>
        /// Runs synchronously on the dispatcher at `DataBind` priority. When given the complete
        /// flag, it replaces `RightFolderList` with the folders followed by the files, then empties
        /// both staging lists. Any other type only refreshes the items and clears the selection.
        /// </summary>
        private void RefreshRemoteListview(int type = 0)
        {
            try
            {
                Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(delegate
                {
                    if (type == FileListType.DIRECTORY_COMPELTE_FLAG)
                    {
                        RightFolderList.Clear();
                        // `Union` keeps folders before files and drops entries that are equal
                        // under `FolderItem`'s equality.
                        RightFolderList = new ObservableCollection<FolderItem>(RFoldersList.Union(RFilesList).ToList());
                        RFoldersList.Clear();
                        RFilesList.Clear();
                    }
                    RightFolderListing.Items.Refresh();
                    RightFolderListing.SelectedItem = null;
                }));
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RefreshRemoteListview : " + ex.ToString());
            }
        }
        /// <summary>
        /// Marshals the first `SizeOf(HtoVStruct)` bytes of `buffer` into `obj`. It then overwrites
        /// the three string fields by decoding UTF-8 text from fixed offsets: the name at 4, the
        /// size text at 260 and the full path at 536, with trailing NULs trimmed. `buffer` must
        /// hold at least the marshalled size, and the 792-byte record buffer is passed for this. On
        /// an exception the error is logged and `obj` keeps whatever was assigned before the
        /// failure.
        /// </summary>
        public static void DeSerialize(byte[] buffer, ref HtoVStruct obj)
        {
            try
            {
                int rawsize = Marshal.SizeOf(typeof(HtoVStruct));
                IntPtr buf = Marshal.AllocHGlobal(rawsize);
                Marshal.Copy(buffer, 0, buf, rawsize);
                obj = (HtoVStruct)Marshal.PtrToStructure(buf, obj.GetType());
                byte[] filenamebytes = new byte[256];
                byte[] filepathbytes = new byte[256];
                byte[] lsizebytes = new byte[256];
                // As many bytes as the marshalled string's length are copied into a 256-byte
                // buffer and decoded again as UTF-8. The zero padding left over is removed by
                // `Trim('\0')`.
                Buffer.BlockCopy(buffer, 4, filenamebytes, 0, obj.m_name.Length);
                obj.m_name = System.Text.Encoding.UTF8.GetString(filenamebytes).Trim('\0');
                Buffer.BlockCopy(buffer, 536, filepathbytes, 0, obj.m_FullPath.Length);
                obj.m_FullPath = System.Text.Encoding.UTF8.GetString(filepathbytes).Trim('\0');
                Buffer.BlockCopy(buffer, 260, lsizebytes, 0, obj.lsize.Length);
                obj.lsize = System.Text.Encoding.UTF8.GetString(lsizebytes).Trim('\0');

                Marshal.FreeHGlobal(buf);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : exception  " + ex.ToString());
            }
        }
        /// <summary>
        /// Sends a delete-folder request using the same framing as the listing request: command
        /// byte, 4-byte length, UTF-8 name. It then blocks for a 4-byte acknowledgement. An ack of
        /// 9 returns 1; any other ack shows a failure message and returns 0.
        /// </summary>
        private int RemoteDeleteFolderAsync(string name)
        {
            bool networkIssue = false;
            int returnVal = 0;
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Remote Delete Folder Name Send : " + name);
            }
            do
            {
                // The connection state is checked before every attempt, including attempts
                // repeated after a failed round.
                CheckForReconnection("RemoteDeleteFolderAsync", 0);
                byte[] arrSendbuf = new byte[1];
                arrSendbuf[0] = (byte)Common.COMMUNICATION_CODES.DELETEFOLDER;
                try
                {
                    byte[] arrParaBuf = Encoding.UTF8.GetBytes(name);
                    int paralength = arrParaBuf.Length;
                    SocketCommunication.GetInstance.Send(arrSendbuf, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(paralength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(arrParaBuf, paralength, 0, false);
                    byte[] arrAckbuf = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref arrAckbuf, 4, -1, 0, false);
                    int ack = BitConverter.ToInt32(arrAckbuf, 0);
                    if (ack == 9)
                    {
                        returnVal = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Folder Deletion failed");
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + ack.ToString());
                        Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                        {
                            // Only when `App.hostOsType` is "4" and the ack is -8 is the
                            // permission text shown. Every other failure shows the generic
                            // localized failure message with the name appended.
                            if (App.hostOsType == "4")
                            {
                                if (ack == -8)
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + name, 1, "");
                                }
                                else
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefolder + name, 1, "");
                                }
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefolder + name, 1, "");
                            }
                        }));
                        returnVal = 0;
                    }
                    networkIssue = false;
                }
                catch (Exception ex)
                {
                    // Any exception during send or receive marks a network issue, starts
                    // reconnection and repeats the whole request. This method sets no limit on the
                    // number of attempts.
                    networkIssue = true;
                    InitiateReconnection("RemoteDeleteFolderAsync", 0, ex.ToString());
                }
            }
            while (networkIssue);
            return returnVal;
        }
        /// <summary>
        /// Same request and acknowledgement exchange as the folder delete, but with the
        /// `DELETEFILE` command. Its failure message puts a space before the file name.
        /// </summary>
        private int RemoteDeleteFileAsync(string name)
        {
            bool networkIssue = false;
            int returnVal = 0;
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Remote Delete File Name Send : " + name);
            }
            do
            {
                CheckForReconnection("RemoteDeleteFileAsync", 0);
                byte[] arrSendbuf = new byte[1];
                arrSendbuf[0] = (byte)Common.COMMUNICATION_CODES.DELETEFILE;
                try
                {
                    byte[] arrParaBuf = Encoding.UTF8.GetBytes(name);
                    int paralength = arrParaBuf.Length;
                    SocketCommunication.GetInstance.Send(arrSendbuf, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(paralength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(arrParaBuf, paralength, 0, false);
                    byte[] arrAckbuf = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref arrAckbuf, 4, -1, 0, false);
                    int ack = BitConverter.ToInt32(arrAckbuf, 0);
                    if (ack == 9)
                    {
                        returnVal = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Delete File failed : " + name);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + ack.ToString());
                        Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                        {
                            if (App.hostOsType == "4")
                            {
                                if (ack == -8)
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + name, 1, "");
                                }
                                else
                                {
                                    CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile + " " + name, 1, "");
                                }
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile + " " + name, 1, "");
                            }
                        }));
                        returnVal = 0;
                    }
                    networkIssue = false;
                }
                catch (Exception ex)
                {
                    networkIssue = true;
                    InitiateReconnection("RemoteDeleteFileAsync", 0, ex.ToString());
                }
            }
            while (networkIssue);
            return returnVal;
        }
        #endregion

        #region Remote Right Configurations

        /// <summary>
        /// Context-menu handler that forwards to the shared delete routine.
        /// </summary>
        private void RightDelete_Click(object sender, RoutedEventArgs e)
        {
            RightClickDelete();
        }
        /// <summary>
        /// Runs on the UI thread. For connection types 2 and 4 it first checks the websocket link
        /// and gives up with a log entry and a message if it is down. It also does nothing when no
        /// context item is set. Otherwise it snapshots the selected rows and deletes them on a
        /// separate thread.
        /// </summary>
        private void RightClickDelete()
        {
            try
            {
                if (App.connType == 2 || App.connType == 4)
                {
                    bool bval = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (!bval)
                    {
                        RPCFTLog.WriteLogFile("RightClickDelete Websockcheck : " + bval.ToString());
                        UpdateMultipleTransferLogsUI("Items could not be deleted from remote computer");
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles, 1, "");
                        return;
                    }
                }
                if (RightCurrentContextItem == null)
                {
                    RPCFTLog.WriteLogFile("RightCurrentContextItem is null @ RightClickDelete");
                    return;
                }
                List<FolderItem> SelectedItemForDelete = new List<FolderItem>();
                IList collection = RightFolderListing.SelectedItems;
                // The selection is copied into a list here, so later changes to the selection do
                // not affect the delete run. A selected item that is not a `FolderItem` makes
                // `Cast` throw, which the catch below logs.
                SelectedItemForDelete = collection.Cast<FolderItem>().ToList();
                if (SelectedItemForDelete != null && SelectedItemForDelete.Count > 0)
                {
                    // Deleting on a new STA thread keeps the window responsive while each blocking
                    // delete request waits for its acknowledgement.
                    Thread DeleteRemoteItemsThread = new Thread(() =>
                    {
                        DeleteRemoteItems(SelectedItemForDelete);
                    });
                    DeleteRemoteItemsThread.SetApartmentState(ApartmentState.STA);
                    DeleteRemoteItemsThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightClickDelete : " + ex.ToString());
            }
        }
        #endregion
    }
}
