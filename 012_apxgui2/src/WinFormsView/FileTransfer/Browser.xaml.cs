/*
 * Fills the two panes of a file browser window: the left pane from the local file system and the
 * right pane from a remote listing obtained through ListFiles. On the local side, PopulateFolders
 * builds either a "Computer" root (special user folders plus every drive except CD-ROM) or a
 * folder listing through the .NET directory APIs, while EnumerateFolder lists a folder through
 * FindFirstFileW/FindNextFile. Both set LeftHeader, RPCConstants.LeftSourcePath, LeftFolderList
 * and ItemsCountMessage. GetLocalFileImage caches frozen icons in localIconCollection, which
 * PopulateFolders also seeds with a "Drive" icon. RefreshRemoteFolderListing wraps ListFiles and,
 * on socket or disposed-object errors, marks the connection lost and may start
 * StartSuiteReconnection on its own thread.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Etier.IconHelper;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
// using RemoteConsoleForm;
using Spire.Pdf;

namespace ObbeZa
{
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {

        /// <summary>
        /// Lists a remote path in the right pane. "Computer" is handled as the remote root: "\\" is
        /// listed, the drop-down is filled from the result, and Home, Up, New Folder, Delete and
        /// hostToViewer are disabled. Any other path enables navigation and New Folder but leaves
        /// Delete disabled. Any exception is swallowed after the cursor is reset.
        /// </summary>
        private void PopulateRemoteFolders(string path, bool doubleclick = false)
        {
            try
            {
                if (path.Equals("Computer"))
                {
                    // Unlike the other branch, the return value is ignored here, so the header and
                    // RightSourcePath below are updated even if the listing fails.
                    ListFiles("\\", false);
                    this.Dispatcher.Invoke(() =>
                    {
                        RemoteDropDownDict.Clear();
                        // Reads RightFolderList as it stands after ListFiles returns, so each
                        // top-level remote entry becomes a drop-down item keyed by its display
                        // name.
                        foreach (FolderItem FI in RightFolderList)
                        {
                            RemoteDropDownDict.Add(FI.DisplayName, FI.Path);
                            RemoteDropDownList.Add(FI);
                        }
                        RemoteHome.IsEnabled = false;
                        RemoteHome.Opacity = 0.5;
                        RemoteFolderUp.IsEnabled = false;
                        RemoteFolderUp.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                        hostToViewer.IsEnabled = false;
                    });

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The wait cursor is set here and set back to the arrow at the end of the
                        // method; the catch block also resets it, so an exception does not leave
                        // it stuck on the wait cursor.
                        Mouse.OverrideCursor = Cursors.Wait;
                        // When the navigation came from the drop-down, the flag is consumed (reset
                        // to false) and the header text is left as the drop-down set it; otherwise
                        // the header shows the requested path.
                        if (IsRightDropDownSelected)
                        {
                            IsRightDropDownSelected = false;
                        }
                        else
                        {
                            RightHeader.Text = path;
                        }
                        RPCConstants.RightSourcePath = path.Trim();
                    });
                }
                else
                {

                    // On a failed listing the header and RightSourcePath keep their previous
                    // values, but the buttons below are enabled either way.
                    if (ListFiles(path, false))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (IsRightDropDownSelected)
                            {
                                IsRightDropDownSelected = false;
                            }
                            else
                            {
                                RightHeader.Text = path;
                            }
                            RPCConstants.RightSourcePath = path.Trim();
                        });
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        RemoteHome.IsEnabled = true;
                        RemoteHome.Opacity = 1.0;
                        RemoteFolderUp.IsEnabled = true;
                        RemoteFolderUp.Opacity = 1.0;
                        RightTopPanelCreateNewFolderBtn.Opacity = 1.0;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });
                }

                this.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                });
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Refreshes the right list view synchronously at DataBind priority. Only type 3 rebuilds
        /// RightFolderList from the two staging lists; every other value just re-reads the current
        /// items and clears the selection.
        /// </summary>
        private void RefreshRemoteListview(int type = 0)
        {
            this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(() =>
            {

                if (type == 3)
                {
                    RightFolderList.Clear();
                    // Folders come before files in the new collection; Union also drops any item
                    // equal to an earlier one under FolderItem's equality. The staging lists are
                    // emptied afterwards so the next load starts from nothing.
                    RightFolderList = new ObservableCollection<FolderItem>(RFoldersList.Union(RFilesList).ToList());
                    RFoldersList.Clear();
                    RFilesList.Clear();
                }
                RightFolderListing.Items.Refresh();
                RightFolderListing.SelectedItem = null;
            }));
        }

        /// <summary>
        /// Lists a local folder with the Win32 find API instead of Directory APIs. Unlike
        /// PopulateFolders, hidden entries are not filtered out, and no SaveDirectory or
        /// special-folder handling takes place. Counts of folders and files feed ItemsCountMessage.
        /// </summary>
        public void EnumerateFolder(string path)
        {
            int iDir = 0;
            int iFile = 0;
            ObservableCollection<FolderItem> localFileCol = new ObservableCollection<FolderItem>();
            ObservableCollection<FolderItem> localFolderCol = new ObservableCollection<FolderItem>();
            this.Dispatcher.Invoke(() =>
            {
                LocalHome.IsEnabled = true;
                LocalHome.Opacity = 1.0;
                LocalFolderUp.IsEnabled = true;
                LocalFolderUp.Opacity = 1.0;
                LeftTopPanelCreateNewFolderBtn.IsEnabled = true;
                LeftTopPanelCreateNewFolderBtn.Opacity = 1.0;
                LeftTopPanelDeleteBtn.IsEnabled = false;
                LeftTopPanelDeleteBtn.Opacity = 0.5;
            });

            try
            {
                // The old instance is emptied here and a new collection is assigned in the finally
                // block, so the pane is rebuilt even when enumeration throws.
                LeftFolderList.Clear();
                // Same one-shot flag pattern as the remote side: a drop-down selection has already
                // set the header, so the flag is cleared and the header left alone.
                if (IsPathChangedFromDropDown)
                {
                    IsPathChangedFromDropDown = false;
                }
                else
                {
                    LeftHeader.Text = path;
                }

                // Taken from the header text rather than from path, so after a drop-down selection
                // the path stored is the text the drop-down put in the header.
                RPCConstants.LeftSourcePath = LeftHeader.Text.Trim();
                // -1 is the Win32 INVALID_HANDLE_VALUE that FindFirstFileW returns on failure;
                // findHandle starts with it so the finally block knows whether there is a handle
                // to close.
                IntPtr handle = new IntPtr(-1);
                WIN32_FIND_DATAW findData;
                IntPtr findHandle = handle;


                try
                {
                    // The wildcard asks for every entry, e.g. "C:\Data" becomes "C:\Data\*".
                    findHandle = FindFirstFileW(path + @"\*", out findData);
                    if (findHandle != handle)
                    {
                        do
                        {
                            // Skips the "." and ".." entries; continue in a do-while jumps to the
                            // loop condition, so FindNextFile is still called.
                            if (findData.cFileName == "." || findData.cFileName == "..")
                                continue;

                            // Adds a separator only when needed: "C:\" + "a.txt" gives "C:\a.txt",
                            // "C:\Data" + "a.txt" gives "C:\Data\a.txt".
                            string fullpath = path + (path.EndsWith(@"\") ? "" : @"\") + findData.cFileName;
                            if ((findData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                FolderItem folder = new FolderItem();
                                folder.Folder = findData.cFileName;
                                folder.Path = fullpath;
                                folder.isFolder = true;
                                // A FILETIME is split into two 32-bit halves; the high half is
                                // shifted up 32 bits and the low half added, with the cast to uint
                                // keeping a low word whose top bit is set from being read as
                                // negative. DateTime.FromFileTime then converts to local time.
                                long highBits = findData.ftLastWriteTime.dwHighDateTime;
                                highBits = highBits << 32;
                                folder.ModifiedDate = DateTime.FromFileTime(highBits + (uint)findData.ftLastWriteTime.dwLowDateTime).ToString();
                                folder.Image = GetLocalFileImage(folder.DisplayName, 1);
                                localFolderCol.Add(folder);
                                iDir = iDir + 1;
                            }
                            else
                            {

                                FolderItem file = new FolderItem();
                                file.Folder = findData.cFileName;
                                file.Image = GetLocalFileImage(findData.cFileName, 0);
                                file.Path = fullpath;
                                file.isFolder = false;
                                // The low size word arrives as a signed value, so a negative one
                                // is moved back into the 0..4294967295 range, e.g. -1 becomes
                                // 4294967295. The high word is then scaled by 4294967296, so high
                                // 1 and low 0 give 4294967296 bytes.
                                long bits = findData.nFileSizeLow;
                                if (findData.nFileSizeLow < 0)
                                    bits = (long)findData.nFileSizeLow + (long)UInt32.MaxValue + 1;
                                if (findData.nFileSizeHigh > 0)
                                    bits = bits + (long)findData.nFileSizeHigh * ((long)UInt32.MaxValue + 1);
                                file.Size = bits.ToString();
                                file.SizeInBytes = bits;


                                long highBits = findData.ftLastWriteTime.dwHighDateTime;
                                highBits = highBits << 32;
                                file.ModifiedDate = DateTime.FromFileTime(highBits + (uint)findData.ftLastWriteTime.dwLowDateTime).ToString();
                                localFileCol.Add(file);
                                iFile = iFile + 1;
                            }
                        } while (FindNextFile(findHandle, out findData));
                    }
                    else
                    {
                        // Reached for any FindFirstFileW failure, not only access denial, and the
                        // pane is then left empty.
                        UpdateProgress(Properties.strings.String_Donothavepermissiontoaccess + " " + path);
                    }
                }
                finally
                {
                    // The handle is closed only if one was opened, and whatever was collected
                    // before an exception is still published, folders first.
                    if (findHandle != handle) FindClose(findHandle);
                    LeftFolderList = new ObservableCollection<FolderItem>(localFolderCol.Union(localFileCol).ToList());
                }

            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in PopulateRemoteFolders  " + e.ToString());
            }


            // Builds the status text from the two counts, e.g. 3 folders and 2 files give "3
            // <Folders>, 2 <Files>"; with both counts zero the no-items text is used.
            if (iDir > 0)
            {
                if (iFile > 0)
                {
                    ItemsCountMessage = iDir + " " + Properties.strings.Text_Folders + ", " + iFile + " " + Properties.strings.Text_Files;
                }
                else
                {
                    ItemsCountMessage = iDir + " " + Properties.strings.Text_Folders;
                }
            }
            else if (iFile > 0)
            {
                ItemsCountMessage = iFile + " " + Properties.strings.Text_Files;
            }
            else
            {
                ItemsCountMessage = Properties.strings.Text_NoFilesorFolders;
            }

            this.LeftFolderListing.SelectedItem = null;
        }

        /// <summary>
        /// Returns a small icon: nType 1 for folders, 4 for drives, 0 for files by extension. Icons
        /// are cached in localIconCollection under "Folder", "Drive" or the extension. Any other
        /// nType, or any exception, falls through to the packaged rpcfile.png image.
        /// </summary>
        ImageSource GetLocalFileImage(String m_name, int nType)
        {
            try
            {
                switch (nType)
                {
                    case 1:
                        {

                            ImageSource m_Image;
                            if (localIconCollection.ContainsKey("Folder"))
                            {
                                m_Image = localIconCollection["Folder"];
                            }
                            else 
                            {
                                m_Image = Imaging.CreateBitmapSourceFromHBitmap((IconReader.GetDefaultFolderIcon(IconReader.IconSize.Small).ToBitmap()).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                localIconCollection.Add("Folder", m_Image);
                            }

                            // Freezing makes the image read-only so it can be used from threads
                            // other than the one that created it.
                            m_Image.Freeze();
                            return m_Image;
                        }
                    case 4:
                        {
                            ImageSource m_Image;
                            if (localIconCollection.ContainsKey("Drive"))
                            {
                                m_Image = localIconCollection["Drive"];
                            }
                            else 
                            {
                                m_Image = Imaging.CreateBitmapSourceFromHBitmap((IconReader.GetDefaultDriveIcon(IconReader.IconSize.Small).ToBitmap()).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                localIconCollection.Add("Drive", m_Image);
                            }

                            m_Image.Freeze();
                            return m_Image;
                        }
                    case 0:
                        {
                            // The key runs from the first dot, so "archive.tar.gz" gives ".tar.gz"
                            // and is cached apart from ".gz". A name with no dot makes IndexOf
                            // return -1, Substring throws, and the fallback image is returned.
                            String extn = m_name.Substring(m_name.IndexOf("."));
                            ImageSource m_Image;
                            if (localIconCollection.ContainsKey(extn))
                            {
                                m_Image = localIconCollection[extn];
                            }
                            else 
                            {
                                m_Image =  Imaging.CreateBitmapSourceFromHBitmap((IconReader.IconFromExtension((extn), IconReader.IconSize.Small).ToBitmap()).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                localIconCollection.Add(extn, m_Image);
                            }

                            m_Image.Freeze();
                            return m_Image;
                        }
                }
            }
            catch (Exception e)
            {
            }
            // The fallback is loaded from the application resources on each call and is not
            // cached.
            var m_Image1 = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream); 
            m_Image1.Freeze();
            return m_Image1;
        }

        /// <summary>
        /// Shows a local folder in the left pane. The header and LeftSourcePath are set before
        /// anything is listed. "Computer" builds the root view; any other name is resolved to
        /// CurentPath and listed. Entries whose display name is already in the list are not added
        /// again.
        /// </summary>
        private void PopulateFolders(string item)
        {
            string sFolderName = item, trace = item;
            LeftHeader.Text = item;
            RPCConstants.LeftSourcePath = LeftHeader.Text.Trim();
            // The first call only sets the flag; every later call runs SaveDirectory before the
            // list is cleared.
            if (!IsLocalLoadedFirstTime)
            {
                IsLocalLoadedFirstTime = true;
            }
            else
            {
                SaveDirectory();
            }

            LeftFolderList.Clear();            

            int iDir = 0;
            int iFile = 0;


            // Root view: there is no current path and navigation, create and delete controls are
            // disabled.
            if (trace.Equals("Computer"))
            {
                isInsideSpecialFolder = false;
                CurentPath = String.Empty;

                this.Dispatcher.Invoke(() =>
                {
                    LocalHome.IsEnabled = false;
                    LocalHome.Opacity = 0.5;
                    LocalFolderUp.IsEnabled = false;
                    LocalFolderUp.Opacity = 0.5;
                    LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                    LeftTopPanelDeleteBtn.Opacity = 0.5;
                    LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                    LeftTopPanelDeleteBtn.IsEnabled = false;
                    viewerToHost.IsEnabled = false;
                });

                // Each special folder has its own try block, so one failing folder is logged with
                // its name and path while the others are still added.
                string path = string.Empty;
                string ShortcutName = string.Empty;

                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    // Takes the last path segment as the display name: "C:\Users\name\Desktop\"
                    // trims to "C:\Users\name\Desktop", the substring from the last backslash is
                    // "\Desktop", and Trim leaves "Desktop". An empty path makes LastIndexOf
                    // return -1 and Substring throw, which is logged.
                    ShortcutName = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');
                    if (Directory.Exists(path))
                    {
                        FolderItem folder = new FolderItem();
                        folder.Folder = ShortcutName;
                        ImageSourceConverter cc = new ImageSourceConverter();
                        folder.isFolder = true;
                        folder.Path = path;
                        folder.Image = IconReader.GetFolderIcon(folder.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        folder.ModifiedDate = System.IO.File.GetLastWriteTime(folder.Path).ToString();
                        // The duplicate check applies only to the visible list:
                        // App.specialFolderList gets the item on every root visit, and iDir counts
                        // it even when it was not shown.
                        if (!LeftFolderList.Where(FI => FI.Folder == ShortcutName).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        App.specialFolderList.Add(folder);
                        iDir++;
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Desktop Shortcut exception: " + e1.Message);
                }

                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    ShortcutName = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');
                    if (Directory.Exists(path))
                    {
                        FolderItem folder = new FolderItem();
                        folder.Folder = ShortcutName;
                        ImageSourceConverter cc = new ImageSourceConverter();
                        folder.isFolder = true;
                        folder.Path = path;
                        folder.Image = IconReader.GetFolderIcon(folder.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        folder.ModifiedDate = System.IO.File.GetLastWriteTime(folder.Path).ToString();
                        if (!LeftFolderList.Where(FI => FI.Folder == ShortcutName).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        App.specialFolderList.Add(folder);
                        iDir++;
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Documents Shortcut exception: " + e1.Message);
                }

                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // Downloads is found by joining the user profile path with "Downloads", and
                    // its display name is fixed rather than taken from the path.
                    path = System.IO.Path.Combine(path, "Downloads");
                    ShortcutName = "Downloads";
                    if (Directory.Exists(path))
                    {
                        FolderItem folder = new FolderItem();
                        folder.Folder = ShortcutName;
                        ImageSourceConverter cc = new ImageSourceConverter();
                        folder.isFolder = true;
                        folder.Path = path;
                        folder.Image = IconReader.GetFolderIcon(folder.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        folder.ModifiedDate = System.IO.File.GetLastWriteTime(folder.Path).ToString();
                        if (!LeftFolderList.Where(FI => FI.Folder == ShortcutName).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        App.specialFolderList.Add(folder);
                        iDir++;
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Downloads Shortcut exception: " + e1.Message);
                }

                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    ShortcutName = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');
                    if (Directory.Exists(path))
                    {
                        FolderItem folder = new FolderItem();
                        folder.Folder = ShortcutName;
                        ImageSourceConverter cc = new ImageSourceConverter();
                        folder.isFolder = true;
                        folder.Path = path;
                        folder.Image = IconReader.GetFolderIcon(folder.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        folder.ModifiedDate = System.IO.File.GetLastWriteTime(folder.Path).ToString();
                        if (!LeftFolderList.Where(FI => FI.Folder == ShortcutName).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        App.specialFolderList.Add(folder);
                        iDir++;
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Music Shortcut exception: " + e1.Message);
                }

                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    ShortcutName = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');
                    if (Directory.Exists(path))
                    {
                        FolderItem folder = new FolderItem();
                        folder.Folder = ShortcutName;
                        ImageSourceConverter cc = new ImageSourceConverter();
                        folder.isFolder = true;
                        folder.Path = path;
                        folder.Image = IconReader.GetFolderIcon(folder.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        folder.ModifiedDate = System.IO.File.GetLastWriteTime(folder.Path).ToString();
                        if (!LeftFolderList.Where(FI => FI.Folder == ShortcutName).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        App.specialFolderList.Add(folder);
                        iDir++;
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Pictures Shortcut exception: " + e1.Message);
                }

                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    ShortcutName = path.TrimEnd('\\').Substring(path.TrimEnd('\\').LastIndexOf('\\')).Trim('\\');
                    if (Directory.Exists(path))
                    {
                        FolderItem folder = new FolderItem();
                        folder.Folder = ShortcutName;
                        ImageSourceConverter cc = new ImageSourceConverter();
                        folder.isFolder = true;
                        folder.Path = path;
                        folder.Image = IconReader.GetFolderIcon(folder.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                        folder.ModifiedDate = System.IO.File.GetLastWriteTime(folder.Path).ToString();
                        if (!LeftFolderList.Where(FI => FI.Folder == ShortcutName).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        App.specialFolderList.Add(folder);
                        iDir++;
                    }
                }
                catch (Exception e1)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Videos Shortcut exception: " + e1.Message);
                }

                // Every drive except CD-ROM is listed under its root name, e.g. "C:\", as both
                // display name and path.
                foreach (DriveInfo dir in DriveInfo.GetDrives())
                {
                    if (dir.DriveType != DriveType.CDRom)
                    {
                        string dirPath = dir.Name;
                        FolderItem folder = new FolderItem();
                        folder.Folder = dirPath;
                        folder.Path = dirPath;
                        folder.isFolder = true;
                        folder.Image = IconReader.GetFileIcon(folder.Path, IconReader.IconSize.Small, false);

                        // The first icon found for D:, E: or F: is stored under "Drive", the key
                        // GetLocalFileImage uses for drive icons, and is never replaced
                        // afterwards.
                        if(folder.Path == "D:\\" || folder.Path == "E:\\" || folder.Path == "F:\\")
                        {
                            if(!localIconCollection.ContainsKey("Drive"))
                            {
                                localIconCollection.Add("Drive", folder.Image);
                            }
                        }

                        if (!LeftFolderList.Where(FI => FI.Folder == dirPath).Any())
                        {
                            LeftFolderList.Add(folder);
                        }
                        iDir++;
                    }

                }

            }
            else
            {
                // A name matching a special folder (e.g. "Desktop") switches CurentPath to that
                // folder's full path; otherwise an existing directory becomes CurentPath with a
                // trailing backslash. If the list is empty or nothing matches, CurentPath keeps
                // its previous value.
                if (App.specialFolderList.Count > 0)
                {
                    FolderItem folder1 = App.specialFolderList.Find(x => x.Folder == trace);
                    if (folder1 != null)
                    {
                        isInsideSpecialFolder = true;
                        sFolderName = CurentPath = folder1.Path;
                    }
                    else if (Directory.Exists(sFolderName + "\\"))
                    {
                        isInsideSpecialFolder = false;
                        if (sFolderName.EndsWith("\\"))
                        {
                            CurentPath = sFolderName;
                        }
                        else
                            CurentPath = sFolderName + "\\";
                    }
                }



                try
                {
                    // When the entries returned are rooted paths, Path.Combine returns the entry
                    // itself, so dir equals directory.
                    foreach (var directory in Directory.GetDirectories(CurentPath))
                    {
                        string dir = string.Empty;
                        if (!sFolderName.EndsWith("\\"))
                            dir = Path.Combine(sFolderName + "\\", directory);
                        else
                            dir = Path.Combine(sFolderName, directory);

                        DirectoryInfo info = new DirectoryInfo(dir);

                        // Hidden folders are skipped and not counted. An access error from
                        // GetDirectories goes to the outer catch, so files are then not listed
                        // either.
                        if ((info.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            string dirName = System.IO.Path.GetFileName(directory);

                            FolderItem folder = new FolderItem();
                            folder.Folder = dirName;
                            folder.Path = dir;
                            folder.isFolder = true;
                            folder.ModifiedDate = System.IO.File.GetLastWriteTime(directory).ToString();

                            // A failed icon lookup leaves Image unset instead of dropping the
                            // entry.
                            try
                            {
                                folder.Image = IconReader.GetFolderIcon(dir, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                            }
                            catch (Exception e)
                            {
                            }

                            if (!LeftFolderList.Where(FI => FI.Folder == dirName).Any())
                            {
                                LeftFolderList.Add(folder);
                            }
                            iDir++;
                        }
                    }


                    DirectoryInfo dirInfo = new DirectoryInfo(CurentPath);
                    // Hidden files are filtered out with the attribute mask before any item is
                    // built.
                    foreach (var file in dirInfo.GetFiles().Where(file => ((file.Attributes & FileAttributes.Hidden) == 0)))
                    {
                        FolderItem fileItem = new FolderItem();
                        fileItem.Folder = file.Name;
                        fileItem.isFolder = false;
                        fileItem.SizeInBytes = file.Length;
                        fileItem.Size = file.Length.ToString();
                        fileItem.ModifiedDate = System.IO.File.GetLastWriteTime(file.FullName).ToString();
                        ImageSourceConverter cc = new ImageSourceConverter();
                        try
                        {
                            fileItem.Image = IconReader.GetFileIcon(file.FullName, IconReader.IconSize.Small, false);
                        }
                        catch (Exception e)
                        {
                        }
                        fileItem.Path = file.FullName;
                        if(!LeftFolderList.Where(FI => FI.Folder == file.Name).Any())
                        {
                            LeftFolderList.Add(fileItem);
                        }


                        iFile++;
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Exception in PopulateRemoteFolders  " + e.ToString());
                }
            }


            if (iDir > 0)
            {
                if (iFile > 0)
                {
                    ItemsCountMessage = iDir + " " + Properties.strings.Text_Folders + ", " + iFile + " " + Properties.strings.Text_Files;
                }
                else
                {
                    ItemsCountMessage = iDir + " " + Properties.strings.Text_Folders;
                }
            }
            else if (iFile > 0)
            {
                ItemsCountMessage = iFile + " " + Properties.strings.Text_Files;
            }
            else
            {
                ItemsCountMessage = Properties.strings.Text_NoFilesorFolders;
            }


            // Scrolls back to the first row so a new listing does not open at the old scroll
            // position.
            try
            {
                if (LeftFolderListing != null && LeftFolderListing.Items.Count > 0)
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[0]);
            }
            catch (Exception ex3) { }
        }

        /// <summary>
        /// Reloads a remote folder into the right pane. The header is set and the list cleared on
        /// the UI thread before ListFiles runs. SocketException and ObjectDisposedException are
        /// handled the same way: the connection is marked lost and, in suite mode, reconnection may
        /// start. Any other exception is only logged.
        /// </summary>
        private void RefreshRemoteFolderListing(string path, bool wait = false)
        {
            try
            {
                // While a keyboard-focus rename is pending, IsRenameCallMultipletime stays true
                // for the whole listing; it is reset only when the listing finishes without an
                // exception.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    RightHeader.Text = path;
                    RightFolderList.Clear();
                }));

                // ListFiles always gets a trailing separator, e.g. "C:\Data" becomes "C:\Data\".
                if (!path.EndsWith("\\"))
                    path = path + "\\";

                this.ListFiles(path, wait);

                try
                {
                    if (RightFolderListing != null && RightFolderListing.Items.Count > 0)
                        RightFolderListing.ScrollIntoView(RightFolderListing.Items[0]);
                }
                catch (Exception ex3) { }

                IsRenameCallMultipletime = false;
            }
            catch (SocketException e)
            {
                // Outside suite mode the connection loss is reported over ClientPipe with a "105|"
                // message and logged.
                if (!App.suiteLaunch)
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down..." + e.ToString());
                }

                Connectionestablished = false;
                UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                // In suite mode a reconnection thread starts only when no reconnection is already
                // flagged and no earlier thread is still alive; a live thread is just logged.
                if (App.suiteLaunch && !App.SuiteReconnect)
                {
                    if (SuiteReconnectionThread == null)
                    {
                        RPCFTLog.WriteLogFile("Suite Reconnection..." + e.ToString());
                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                        if(SuiteReconnectionThread != null) SuiteReconnectionThread.Start();
                    }
                    else if (!SuiteReconnectionThread.IsAlive)
                    {
                        RPCFTLog.WriteLogFile("Suite reconnection..." + e.ToString());
                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                        if(SuiteReconnectionThread != null) SuiteReconnectionThread.Start();
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                if (!App.suiteLaunch)
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down..." + e.ToString());
                }

                Connectionestablished = false;
                UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                if (App.suiteLaunch && !App.SuiteReconnect)
                {
                    if (SuiteReconnectionThread == null)
                    {
                        RPCFTLog.WriteLogFile("Suite Reconnection..." + e.ToString());
                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                        if(SuiteReconnectionThread != null)SuiteReconnectionThread.Start();
                    }
                    else if (!SuiteReconnectionThread.IsAlive)
                    {
                        RPCFTLog.WriteLogFile("Suite reconnection..." + e.ToString());
                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                        if(SuiteReconnectionThread != null) SuiteReconnectionThread.Start();
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshRemoteFolderListing  " + e.ToString());
            }
        }

        /// <summary>
        /// Runs as the body of a new thread, so the thread ends at the first await and the rest
        /// continues on the thread pool. In suite mode it sets SuiteReconnect, which stops
        /// RefreshRemoteFolderListing from starting further threads, then runs
        /// initializeGeneralFlow(true). Independently, connType 2 is switched to 4 before
        /// StartConnection(true) runs, so both steps can run one after the other.
        /// </summary>
        public async void StartSuiteReconnection()
        {
            if (App.suiteLaunch)
            {
                RPCFTLog.WriteLogFile("SuiteReconnect: true");
                App.SuiteReconnect = true;
                await Task.Run(() => this.initializeGeneralFlow(true));
            }
            if (App.connType == 2)
            {
                App.connType = 4;
                RPCFTLog.WriteLogFile("StartConnection 1");
                await Task.Run(() => this.StartConnection(true));
            }
        }
    }
}
