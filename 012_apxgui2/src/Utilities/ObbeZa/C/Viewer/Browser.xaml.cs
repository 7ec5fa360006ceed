// using Diagnostic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization
;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Authentication;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
// using TW;
using Newtonsoft.Json;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static Etier.IconHelper.IconReader;
// using static Decoder;
using System.Collections.ObjectModel;
using WebSocketClient;
using System.Windows.Shell;
using Microsoft.Win32;
// using UACHelper;
using System.Windows.Media.Effects;
using System.Security;
using System.Windows.Media.Animation;
using System.Security.AccessControl;
using System.Management;
using System.Security.Cryptography;
// using Jitbit.Utils;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Documents;
// using EditableTextBlockCtrl.Controls;
// using static ObbeZa.EncodingDetect;

namespace ObbeZa
{
	/// <summary>
	/// Main Window
	/// </summary>
	public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        #region Private Functions

        /// <summary>
        /// Fetches a directory listing from the remote host over the shared socket connection and
        /// fills the right-hand browser pane with it. Hosts that pass the version check are handed
        /// to the JSON listing; otherwise a command byte, a length and the UTF-8 path are sent, and
        /// the replies are read in blocks of fixed 792-byte records until an end-of-list record
        /// arrives. Each accepted record becomes a FolderItem with a cached icon, added on the UI
        /// thread to RightFolderList and to RFoldersList or RFilesList. Socket failures close the
        /// transport, may start suite reconnection and retry through ExecuteWithDelay; the result
        /// is true only when a full listing was read.
        /// </summary>
        bool ListFiles(string filePath, bool wait = false)
        {
            // When the version check passes, the JSON listing's result is returned directly, so
            // none of the UI disabling, retrying or record parsing below takes place on that path.
            if (VersionCheckForListJson())
            {
                return ListFilesJson(filePath);
            }

            // retrystatus is the return value; it is set true only after the inner loop has read a
            // whole listing, and false on every failure path. repeat drives the outer retry loop
            // and, with sleeptime, is handed by reference to ExecuteWithDelay, which can change
            // both.
            bool retrystatus = false;
            bool repeat = true;
            int sleeptime = 0;
            // Running totals of records whose names passed the character filter; they feed the
            // item-count text after every received block and are declared outside the retry loop,
            // so a retry does not reset them.
            int Foldercount = 0;
            int FileCount = 0;
            // Dispatcher.Invoke runs the delegate on the window's thread and waits for it to
            // finish, so the panels are disabled before any network traffic starts; every UI
            // change in this method uses the same pattern.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() => //handling cross thread operation
                {
                    RightTopPanel.IsEnabled = false;
                    RightTopTopbar.IsEnabled = false;
                }));
            // New collection instances are assigned rather than the old ones cleared; they are
            // filled only inside the dispatcher delegates below, alongside RightFolderList.
            RFilesList = new ObservableCollection<FolderItem>();
            RFoldersList = new ObservableCollection<FolderItem>();

            // Outer retry loop: each pass sends the request again and reads the full reply; it
            // runs again only after a socket or disposed-object failure for which ExecuteWithDelay
            // does not report giving up and repeat stays true.
            do
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        // The wait cursor is applied only when the override is currently Arrow; if
                        // no override is set (null), the cursor is left as it is.
                        if (Mouse.OverrideCursor == Cursors.Arrow)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                        }

                        RightFolderListing.IsHitTestVisible = false;
                    }));

                try
                {
                    // maxfilescount ends up holding the nType of the last parsed record, and the
                    // inner loop stops when it equals 3, the end-of-list marker; the starting
                    // value is overwritten by the first record.
                    int maxfilescount = 3;
                    //send command to get remote directory listing
                    if (remoteFileList != null)
                    {
                        // The remote list is emptied or created so that each attempt starts from
                        // no entries.
                        remoteFileList.Clear();
                    }
                    else
                    {
                        remoteFileList = new List<FileAttributeStruct>();
                    }

                    // A trailing backslash is ensured, e.g. "C:\Users" is sent as "C:\Users\"; an
                    // empty path becomes "\", the value the drive-name handling below checks for.
                    if (!filePath.EndsWith(@"\"))
                    {
                        filePath += @"\";
                    }

                    // Request frame: one command byte 6, then the UTF-8 byte count as a 4-byte
                    // integer in BitConverter's native order, then the path bytes. For "C:\" that
                    // is 6, the length 3 in four bytes, then the three bytes of C, colon and
                    // backslash; the three sends must go out in this order.
                    byte[] SendCommand = new byte[1];
                    SendCommand[0] = 6;

                    byte[] filepath = System.Text.Encoding.UTF8.GetBytes(filePath);
                    byte[] filelength = BitConverter.GetBytes(filepath.Length);
                    SocketCommunication.GetInstance.Send(SendCommand, 1);
                    SocketCommunication.GetInstance.Send(filelength, 4);
                    SocketCommunication.GetInstance.Send(filepath, filepath.Length);
                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        // Navigation and the transfer control are blocked and the visible list
                        // emptied before any reply is parsed, so rows from the previous folder are
                        // not mixed with the new listing.
                        RemoteFolderUp.IsHitTestVisible = false;//To avoid clicking up - down continuously
                        hostToViewer.IsEnabled = false;
                        RightFolderList.Clear();
                    }));

                    // Inner loop: each pass reads one block of records and the loop ends only once
                    // a record with nType 3 has been parsed, so a large listing can span several
                    // blocks.
                    do
                    {
                        HtoVStruct hv = new HtoVStruct();
                        byte[] receiveData = new byte[4];
                        int Messagelength = 0;

                        byte[] byData;
                        // wait selects the reads that pass -1 as the timeout for the length
                        // prefix; otherwise 0 is passed. On connection types 1 and 3 and on Mac
                        // hosts every block is preceded by its byte length as a 4-byte integer.
                        if (wait)
                        {
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
                            {
                                SocketCommunication.GetInstance.Receive(ref receiveData, 4, timeOut: -1);
                                Messagelength = BitConverter.ToInt32(receiveData, 0);
                                if (App.TestingLogEnable)
                                {
                                    RPCFTLog.WriteLogFile("wait length RECEIVED: " + Messagelength);
                                }
                                // A length of -7 is the host's file-stream error code; the user is
                                // asked to grant access to the folder in the remote machine's
                                // privacy settings.
                                if (Messagelength == -7) // FilestreamException
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1);
                                    }));
                                }
                                // The block body is read into a buffer sized exactly to the
                                // announced length.
                                byData = new byte[Messagelength];
                                SocketCommunication.GetInstance.Receive(ref byData, Messagelength);
                            }
                            else
                            {
                                // Other connection types send no length prefix, so a fixed
                                // 59400-byte block is read; 59400 / 792 = 75, exactly seventy-five
                                // records per block.
                                Messagelength = 59400;
                                byData = new byte[Messagelength];
                                SocketCommunication.GetInstance.Receive(ref byData, Messagelength, -1);
                            }
                        }
                        else
                        {
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
                            {
                                SocketCommunication.GetInstance.Receive(ref receiveData, 4, 0);
                                Messagelength = BitConverter.ToInt32(receiveData, 0);
                                if (App.TestingLogEnable)
                                {
                                    RPCFTLog.WriteLogFile("nowait length RECEIVED: " + Messagelength);
                                }
                                // Same file-stream error code as in the waiting branch, here
                                // reported with the full-size message box instead of the small
                                // one.
                                if (Messagelength == -7) // FilestreamException
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1);
                                    }));
                                }
                            }
                            else
                            {
                                Messagelength = 59400;
                            }
                            byData = new byte[Messagelength];
                            SocketCommunication.GetInstance.Receive(ref byData, Messagelength);
                        }
                        try
                        {
                            // Splits the block into 792-byte records: for a 1584-byte block the
                            // passes copy bytes 0-791 and then 792-1583, and the loop stops at
                            // offset 1584. A zero-length block gives stuffsize 0 on its first
                            // pass, which is turned into the end-of-list marker.
                            int incomingOffset = 0;
                            do
                            {
                                try
                                {
                                    // A fresh zero-filled buffer per record means a shorter final
                                    // segment reaches DeSerialize padded with zeros.
                                    byte[] receivedDataSegment = new byte[792];
                                    int stuffsize = Math.Min(receivedDataSegment.Length, byData.Length - incomingOffset);
                                    Buffer.BlockCopy(byData, incomingOffset, receivedDataSegment, 0, stuffsize);
                                    DeSerialize(receivedDataSegment, ref hv);
                                    //Indicates End of List
                                    if (stuffsize == 0)
                                    {
                                        hv.nType = 3;
                                    }
                                    incomingOffset += stuffsize;

                                    if (incomingOffset > byData.Length)
                                    {
                                        //Done with all all incoming data. 
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A parse failure is logged and does not stop the block; the
                                    // type checks below then run on hv as it stands.
                                    RPCFTLog.WriteLogFile($"incomingOffset {incomingOffset} length: {byData.Length}");
                                    RPCFTLog.WriteLogFile("Exception while struct parsing " + e);
                                }
                                // Records state their kind in nType: 0 is a file, 1 gets the
                                // folder icon, 4 gets the drive icon on newer hosts, and 3 marks
                                // the end of the list.
                                maxfilescount = hv.nType;
                                if (hv.nType == 1 || hv.nType == 4)
                                {
                                    // Names containing NUL, tab, newline, carriage return, bell,
                                    // backspace, vertical tab or form feed, or any of \ / * ? " <
                                    // > |, are skipped entirely.
                                    if (!hv.m_name.ToString().Contains("\x07") && !hv.m_name.ToString().Contains("\x08") && !hv.m_name.ToString().Contains("\x0C")
                                   && !hv.m_name.ToString().Contains("\n") && !hv.m_name.ToString().Contains("\r") && !hv.m_name.ToString().Contains("\t") && !hv.m_name.ToString().Contains("\x0B")
                                   && !hv.m_name.ToString().Contains("\0") && !hv.m_name.ToString().Contains("\\") && !hv.m_name.ToString().Contains("/") && !hv.m_name.ToString().Contains("*")
                                   && !hv.m_name.ToString().Contains("?") && !hv.m_name.ToString().Contains("\"") && !hv.m_name.ToString().Contains("<") && !hv.m_name.ToString().Contains(">") && !hv.m_name.ToString().Contains("|"))//To check for intra slash special characters RPCFT-R-101895
                                    {
                                        FolderItem fi = new FolderItem();
                                        // The host's full path is converted by WindowsPath; this
                                        // converted path is what the icon choice for older hosts
                                        // and the length limit below are based on.
                                        fi.Path = WindowsPath(hv.m_FullPath.ToString());
                                        fi.isFolder = true;
                                        // Hosts reporting version 1 or later distinguish folders
                                        // from drives through nType; for older hosts the choice is
                                        // made from the path length further down.
                                        if (App.m_iFTHostVersion >= 1)
                                        {
                                            if (maxfilescount == 1)
                                            {
                                                ImageSource folderImage;
                                                // Icons are cached in localIconCollection under
                                                // "Folder", "Drive" or a file extension, so each
                                                // native icon is converted into a WPF bitmap only
                                                // once and then reused for every later entry.
                                                if (localIconCollection.ContainsKey("Folder"))
                                                {
                                                    folderImage = localIconCollection["Folder"];

                                                }
                                                else
                                                {
                                                    folderImage = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                      IntPtr.Zero,
                                                      Int32Rect.Empty,
                                                     BitmapSizeOptions.FromEmptyOptions());
                                                    // Freezing makes the bitmap read-only, which lets
                                                    // WPF share it across many items and use it on the
                                                    // UI thread although it was created on the calling
                                                    // thread.
                                                    folderImage.Freeze();
                                                    localIconCollection.Add("Folder", folderImage);
                                                }
                                                folderImage.Freeze();
                                                fi.Image = folderImage;
                                            }
                                            else
                                            {
                                                ImageSource wpfBitmap;
                                          
                                                if (localIconCollection.ContainsKey("Drive"))
                                                {
                                                    wpfBitmap = localIconCollection["Drive"];
                                                }
                                                else
                                                {
                                                    var nativeBitmap = Etier.IconHelper.IconReader.GetDefaultDriveIcon(
                            Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap();
                                                    wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(nativeBitmap, IntPtr.Zero, Int32Rect.Empty,
                           BitmapSizeOptions.FromEmptyOptions());   
                                                    localIconCollection.Add("Drive", wpfBitmap);
                                                }
                                                // If freezing fails on the calling thread, the
                                                // freeze and the assignment are attempted again on
                                                // the application dispatcher.
                                                try
                                                {
                                                wpfBitmap.Freeze();
                                                fi.Image = wpfBitmap;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                                    //Do your Ui stuff here.
                                                    wpfBitmap.Freeze();
                                                    fi.Image = wpfBitmap;
                                                }));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For older hosts a path shorter than three
                                            // characters, such as "C:", is treated as a drive;
                                            // "C:\x" or anything longer gets the folder icon.
                                            if (fi.Path.ToString().Length < 3)
                                            {
                                                ImageSource driveImage;
                                                if (localIconCollection.ContainsKey("Drive"))
                                                {
                                                    driveImage = localIconCollection["Drive"];

                                                }
                                                else
                                                {
                                                    driveImage = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(
                            Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                    IntPtr.Zero,
                                                    Int32Rect.Empty,
                                                   BitmapSizeOptions.FromEmptyOptions());
                                                    localIconCollection.Add("Drive", driveImage);
                                                }
                                                driveImage.Freeze();
                                                fi.Image = driveImage;
                                            }
                                            else
                                            {
                                                ImageSource folderImage;
                                                if (localIconCollection.ContainsKey("Folder"))
                                                {
                                                    folderImage = localIconCollection["Folder"];
                                                }
                                                else
                                                {
                                                    folderImage = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(
                            Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                    IntPtr.Zero,
                                                    Int32Rect.Empty,
                                                   BitmapSizeOptions.FromEmptyOptions());
                                                    folderImage.Freeze();
                                                    localIconCollection.Add("Folder", folderImage);
                                                }
                                                folderImage.Freeze();
                                                fi.Image = folderImage;
                                            }
                                        }
                                        // At the root request (path "\") the entries are drive
                                        // names; a name without a colon gets one appended, so "C"
                                        // is shown as "C:".
                                        if (filePath == @"\" && !hv.m_name.Contains(':'))
                                        {
                                            hv.m_name = hv.m_name + ":";
                                        }
                                        fi.Folder = hv.m_name.ToString();
                                        // The folder's modified date is taken from the record as
                                        // delivered by the host.
                                        fi.ModifiedDate = hv.m_lmd;
                                       
                                        var havespecial = false;
                                  
                                        // The length limit is checked on the URL-encoded path when
                                        // IsSpecialCharacter reports special characters, else on
                                        // the raw path; only entries under 256 characters reach
                                        // the lists.
                                        string urlencodevalue = fi.Path;
                                        if(IsSpecialCharacter(fi.Path, ref havespecial))
                                        {
                                            urlencodevalue = HttpUtility.UrlEncode(fi.Path);
                                        }
                                        // The shared collections are changed on the UI thread,
                                        // because the visible list is bound there and these
                                        // collections are filled only inside such delegates.
                                        App.Current.Dispatcher.Invoke((Action)delegate
                    {

                        if (urlencodevalue.Length < 256)
                        {
                            RFoldersList.Add(fi);
                            RightFolderList.Add(fi);
                        }
                       
                    });
                                        Foldercount++;
                                    }
                                }
                                else if (hv.nType == 0)
                                {
                                    if (!hv.m_name.ToString().Contains("\x07") && !hv.m_name.ToString().Contains("\x08") && !hv.m_name.ToString().Contains("\x0C")
                                    && !hv.m_name.ToString().Contains("\n") && !hv.m_name.ToString().Contains("\r") && !hv.m_name.ToString().Contains("\t") && !hv.m_name.ToString().Contains("\x0B")
                                    && !hv.m_name.ToString().Contains("\0") && !hv.m_name.ToString().Contains("\\") && !hv.m_name.ToString().Contains("/") && !hv.m_name.ToString().Contains("*")
                                    && !hv.m_name.ToString().Contains("?") && !hv.m_name.ToString().Contains("\"") && !hv.m_name.ToString().Contains("<") && !hv.m_name.ToString().Contains(">") && !hv.m_name.ToString().Contains("|"))//To check for intra slash special characters RPCFT-R-101895
                                    {
                                        // File records go through the same name filter as folders
                                        // and end up in RFilesList instead of RFoldersList.
                                        FolderItem newEntry = new FolderItem();

                                        try
                                        {
                                            // The extension runs from the first dot to the end, so
                                            // "report.tar.gz" gives ".tar.gz" and ".profile" gives
                                            // the whole name; a name with no dot makes IndexOf
                                            // return -1, Substring throws, and the catch below
                                            // assigns the bundled image.
                                            string ex = hv.m_name.Substring((hv.m_name.IndexOf(".")));
                                            ImageSource fileImage;
                                            if (localIconCollection.ContainsKey(ex))
                                            {
                                                fileImage = localIconCollection[ex];

                                            }
                                            else
                                            {
                                                fileImage = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(
                                                    ex, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
                                                    IntPtr.Zero,
                                                     Int32Rect.Empty,
                                                     BitmapSizeOptions.FromEmptyOptions());
                                                localIconCollection.Add(ex, fileImage);
                                            }
                                            fileImage.Freeze();
                                            newEntry.Image = fileImage;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Fallback when no extension can be taken or its icon
                                            // cannot be loaded: the packaged generic file image,
                                            // loaded from the application resources and frozen for
                                            // each such entry.
                                            ImageSource image = (ImageSource)BitmapFrame.Create(Application.GetResourceStream(new System.Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
                                            image.Freeze();
                                            newEntry.Image = image;
                                        }
                                        try
                                        {
                                            // lsize arrives as text: "-1" or any other negative
                                            // value shows "NA" with 0 bytes, while "2048" is kept
                                            // as the displayed text and as 2048 bytes. Non-numeric
                                            // text makes the first conversion throw, which is
                                            // logged and leaves the size unset.
                                            if (!string.IsNullOrEmpty(hv.lsize))
                                            {
                                                if (Convert.ToInt64(hv.lsize) < 0)
                                                {
                                                    newEntry.Size = "NA";
                                                    newEntry.SizeInBytes = 0;
                                                }
                                                else
                                                {
                                                    newEntry.Size = hv.lsize.ToString();
                                                    try
                                                    {
                                                        newEntry.SizeInBytes = Convert.ToInt64(hv.lsize);
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }
                                                }
                                            }
                                            else
                                            {
                                                RPCFTLog.WriteLogFile($"hv.lsize is null or empty");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            RPCFTLog.WriteLogFile("Unable to get size: " + hv.lsize + "Error: " + e);
                                        }

                                        // Files get the same path conversion, root colon handling
                                        // and length limit as folders, and the date is stored as
                                        // text.
                                        newEntry.Path = WindowsPath(hv.m_FullPath.ToString());
                                        newEntry.isFolder = false;
                                        if (filePath == @"\" && !hv.m_name.Contains(':'))
                                        {
                                            hv.m_name = hv.m_name + ":";
                                        }
                                        newEntry.Folder = hv.m_name.ToString();
                                        newEntry.ModifiedDate = hv.m_lmd.ToString();
                                        var havespecial = false;

                                        string urlencodevalue = newEntry.Path;
                                        if (IsSpecialCharacter(newEntry.Path, ref havespecial))
                                        {
                                            urlencodevalue = HttpUtility.UrlEncode(newEntry.Path);
                                        }
                                        App.Current.Dispatcher.Invoke((Action)delegate
                    {

                        if (urlencodevalue.Length < 256)
                        {
                            RightFolderList.Add(newEntry);
                            RFilesList.Add(newEntry);

                        }
                      
                    });

                                        FileCount++;
                                    }
                                }
                                else if (hv.nType == 3) //EndOfList
                                {
                                    // The end marker stops parsing at once, even if the block
                                    // still holds bytes after that record.
                                    break;
                                }
                            } while (incomingOffset < byData.Length);

                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("Exception while receiving: " + e);
                        }

                        //Got full list. sorting it in grid
                        if (hv.nType == 3)
                        {
                            // Only after the end marker is the list refreshed and the cursor and
                            // hit testing restored; blocks read earlier leave the wait state in
                            // place.
                            RefreshRemoteListview(hv.nType);

                            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                            {
                                if (Mouse.OverrideCursor == Cursors.Wait)
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }

                                RightFolderListing.IsHitTestVisible = true;
                            }));
                        }
                        // The count text is rebuilt after every block, so it grows while a long
                        // listing streams in; e.g. 2 folders and 5 files show as "2 Folders, 5
                        // Files" in the localized words, and zero of both shows the no-files text.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (Foldercount > 0)
                            {
                                if (FileCount > 0)
                                {
                                    RemoteItemCountDis.Text = Foldercount + " " + Properties.strings.Text_Folders + ", " + FileCount + " " + Properties.strings.Text_Files;
                                }
                                else
                                {
                                    RemoteItemCountDis.Text = Foldercount + " " + Properties.strings.Text_Folders;
                                }
                            }
                            else
                            {
                                if (FileCount > 0)
                                {
                                    RemoteItemCountDis.Text = FileCount + " " + Properties.strings.Text_Files;
                                }
                                else
                                {
                                    RemoteItemCountDis.Text = Properties.strings.Text_NoFilesorFolders;
                                }
                            }
                        }));

                    } while (maxfilescount != 3);
                    // Reached only when an end marker ended the inner loop without an exception;
                    // this closes the retry loop with success.
                    retrystatus = true;
                    repeat = false;
                }
                catch (SocketException e)
                {
                    // Outside a suite launch, the client pipe is told of the network break. The
                    // transport for the current connection type is then closed: types 1 and 3 use
                    // the raw socket handler, types 2 and 4 the WebSocket.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + e.ToString());
                    }
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)//Added in Beta
                        {
                            // Shutdown can throw on a socket that is already broken; its exception
                            // is swallowed so Close still runs.
                            try
                            {
                                handler.Shutdown(SocketShutdown.Both);
                            }
                            catch (Exception)
                            { }
                            handler.Close();
                        }
                    }
                    else if ((App.connType == 2) || (App.connType == 4))
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket Exception in ListFiles.... " + e.ToString());

                    //To start reconnection thread for RPCFTSuite
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    var isconnected = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile($"suiteLaunch: {App.suiteLaunch} IsReconnecting: {App.SuiteReconnect} SocketConnected: {isconnected}");
                    }
                    // Suite reconnection starts only during a suite launch, when no suite
                    // reconnect is already in progress and the socket check reports disconnected;
                    // a new thread is created only when none exists or the previous one has
                    // finished, so this code never starts a second one while one is alive.
                    if (App.suiteLaunch && !App.SuiteReconnect && !isconnected)//While viewer is in reconnecting mode during suite launch, do not start this thread
                    { 
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            SuiteReconnectionThread?.Start();
                        }
                        else
                        {
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection...");
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                SuiteReconnectionThread?.Start();
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                            }
                        }
                    }
                    // ExecuteWithDelay receives the retry flag and the accumulated delay by
                    // reference; when it returns true the method gives up with false, otherwise
                    // the outer loop runs again as long as repeat is still true.
                    if (ExecuteWithDelay(ref repeat, ref sleeptime) == true)
                    {
                        retrystatus = false;
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");

                        break;
                    }
                }
                catch (ObjectDisposedException e)
                {
                    // A disposed socket or stream is handled the same way as a socket failure:
                    // notify, close the transport, possibly start suite reconnection, then retry
                    // or give up.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + e.ToString());
                    }
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)//Added in Beta
                        {
                            try
                            {
                                handler.Shutdown(SocketShutdown.Both);
                            }
                            catch (Exception)
                            { }
                            handler.Close();
                        }
                    }
                    else if ((App.connType == 2) || (App.connType == 4))
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket Exception in ListFiles.... " + e.ToString());

                    //To start reconnection thread for RPCFTSuite
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    var isconnected = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile($"suiteLaunch: {App.suiteLaunch} IsReconnecting: {App.SuiteReconnect} SocketConnected: {isconnected}");
                    }
                    if (App.suiteLaunch && !App.SuiteReconnect && !isconnected)//While viewer is in reconnecting mode during suite launch, do not start this thread
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection...");
                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                SuiteReconnectionThread.Start();
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                            }
                        }
                    }
                    if (ExecuteWithDelay(ref repeat, ref sleeptime) == true)
                    {
                        retrystatus = false;
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");

                        break;
                    }
                }
                catch (Exception e)
                {
                    // Any other error ends the attempt without a retry, and the method returns
                    // false.
                    repeat = false;
                    RPCFTLog.WriteLogFile("Exception in ListFiles.... " + e.ToString());
                    retrystatus = false;
                }

            } while (repeat);

            // The first call to get here only records that the remote pane has loaded; every later
            // call saves the directory through SaveDirectory, whether or not this listing
            // succeeded.
            if (!IsRemoteLoadedFirstTime)
            {
                IsRemoteLoadedFirstTime = true;
            }
            else
            {
                SaveDirectory();
            }
            // Panels, navigation and hit testing are re-enabled and the wait cursor removed after
            // success, give-up or error alike.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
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

            // True only when a full listing was received; false after giving up on retries or
            // after any other error.
            return retrystatus;
        }

        #endregion Private Functions
    }
}
