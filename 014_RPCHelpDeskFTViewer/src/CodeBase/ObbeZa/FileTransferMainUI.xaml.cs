/*
 * Builds the left, local pane of the file-transfer window: shell icons for files, folders, drives
 * and special folders, and folder navigation. Icons come from the Windows shell as GDI handles,
 * are copied into frozen WPF ImageSources and are cached by folder name or extension.
 * Double-clicks, the path header box and its drop-down, and the Up, Back, Home and Refresh buttons
 * all end in LocalFilesFolderListing. After most reloads the last sorted column is replayed
 * through DataGrid_Sorting, and a stack plus sPreviousLocalQueuePath records the Back history.
 * Column-width, edit-box sizing and focus handlers share the cell-edit flags set by both grids.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
//using JR.Utils.GUI.Forms;
using Newtonsoft.Json;
using GongSolutions.Wpf.DragDrop;
using System.Printing;
//using WpfLocalization.Extensions;
using Etier.IconHelper;
using Newtonsoft.Json.Linq;
using Spire.Pdf.Graphics;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Management;
using Microsoft.Win32;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, INotifyPropertyChanged, IDropTarget, IDragSource
    {

        #region Common Methods

        /// <summary>
        /// Returns a frozen icon for one listing row, picked by nType: folder, drive or other file.
        /// Folder and file-extension icons are cached in localIconCollection, so each distinct
        /// extension asks the shell only once. Drive icons are rebuilt on every call because they
        /// depend on the drive's name and type. Any exception, or an nType matching none of the
        /// three branches, falls through to the packaged rpcfile.png image, so the caller always
        /// gets an image.
        /// </summary>
        ImageSource GetLocalFileImage(string m_name, int nType, string driveType = "")
        {
            ImageSource oIcon;

            try
            {
                if (nType == (int)FileImageType.Folder)
                {
                    if (localIconCollection.ContainsKey("Folder"))
                    {
                        oIcon = localIconCollection["Folder"];
                    }
                    else
                    {
                        // The shell's default small folder icon is copied into a WPF BitmapSource
                        // through an HBITMAP, then cached under the fixed key "Folder" for every
                        // later folder row.
                        oIcon = Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultFolderIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty,
                                                                             BitmapSizeOptions.FromEmptyOptions());
                        localIconCollection.Add("Folder", oIcon);
                    }

                    // Freezing makes the shared cached image read-only, so many rows and other
                    // threads can use it. The object in the cache is frozen too, because the
                    // dictionary holds this same reference.
                    oIcon.Freeze();
                    return oIcon;
                }
                else if (nType == (int)FileImageType.Drive)
                {
                    oIcon = GetDriveIconImageSource(m_name, driveType);
                    oIcon.Freeze();
                    return oIcon;
                }
                else if (nType == (int)FileImageType.Others)
                {
                    // The extension is taken from the first dot onward, so "report.tar.gz" gives
                    // ".tar.gz" and gets its own cache entry. A name with no dot makes IndexOf
                    // return -1, Substring throws, and the catch sends it to the fallback image.
                    string sExt = m_name.Substring(m_name.IndexOf("."));
                    if(localIconCollection.ContainsKey(sExt))
                    {
                        oIcon = localIconCollection[sExt];
                    }
                    else
                    {
                        oIcon = Imaging.CreateBitmapSourceFromHBitmap(IconReader.IconFromExtension(sExt, IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty,
                                                                          BitmapSizeOptions.FromEmptyOptions());
                        localIconCollection.Add(sExt, oIcon);
                    }

                    oIcon.Freeze();
                    return oIcon;
                }
            }
            catch (Exception) { }
            // Fallback image loaded from the application's resources. It is reached both on
            // exceptions and when nType is not one of the three handled kinds.
            oIcon = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
            oIcon.Freeze();
            return oIcon;
        }

        /// <summary>
        /// Builds a drive icon from the drive's name and type. It deletes the temporary GDI bitmap
        /// once WPF has copied the pixels, so the handle does not outlive the call. The result is
        /// not frozen here; GetLocalFileImage freezes it.
        /// </summary>
        ImageSource GetDriveIconImageSource(string driveName, string driveType)
        {
            IntPtr hBitmap1 = IconReader.GetDefaultDriveIcon(IconReader.IconSize.Small, driveName, driveType).ToBitmap().GetHbitmap();
            BitmapSource oDriveImage = Imaging.CreateBitmapSourceFromHBitmap(hBitmap1, IntPtr.Zero, Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());

            // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI bitmap can be released
            // right after the copy.
            DeleteObject(hBitmap1);

            return oDriveImage;
        }
        /// <summary>
        ///  Double click event to handle folders/drive navigation in left side.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftList_MoseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Filters double-clicks before real navigation: right-button clicks, clicks on empty
            // space or on column headers, and clicks while an item is being edited never reach
            // LeftFolderListing_MouseDoubleClick.
            try
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    // On the drive list ("Computer"), a right double-click is marked handled so it
                    // does not go on to the grid. In any folder it is left unhandled, and it still
                    // never navigates.
                    if (LeftHeader.Text.ToString() == "Computer")
                    {
                        e.Handled = true;
                    }
                    return;
                }
                System.Windows.Point pt = e.GetPosition((UIElement)sender);
                // Hit-tests at the mouse position to find which visual part of the grid was
                // clicked. The row and header ancestors then tell a real item apart from blank
                // space or the header strip.
                HitTestResult result = VisualTreeHelper.HitTest(LeftFolderListing, pt);

                var row = VisualHelperClass.GetParentOfType<DataGridRow>(result.VisualHit);
                var header = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(result.VisualHit);

                // A click inside a cell is marked handled so the DataGrid does not also act on the
                // double-click, for example by starting a cell edit.
                if (VisualHelperClass.GetParentOfType<DataGridCell>(result.VisualHit) != null)
                    e.Handled = true;

                // Blank area below the rows: clear keyboard focus and the selection, so nothing
                // stays highlighted. IsManualKeyBoardFocus flags that focus was dropped on
                // purpose.
                if (row == null && header == null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    LeftFolderListing.SelectedItem = null;
                    return;
                }
                else if (row == null && header != null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    return;
                }
                else if (IsFolderAndFileInEditMode)
                {
                    return;
                }
                else if (_isFolderInRename)
                {
                    _isFolderInRename = false;
                }
                LeftFolderListing_MouseDoubleClick(sender, e);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftList_MoseDoubleClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// Double click event to handle folders/drive navigation in left side.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the selected row. An existing directory is listed in the left pane and becomes
            // RPCConstants.LeftSourcePath. An existing file is opened with its associated program.
            // A missing path is logged and the pane goes back to the drive list. The wait cursor
            // set here is reset to Arrow on the normal path and on the BitLocker early return.
            try
            {
                LeftEdit = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (LeftFolderListing.SelectedItem != null)
                {
                    FolderItem Folder = new FolderItem();
                    Folder = this.LeftFolderListing.SelectedItem as FolderItem;

                    bool bPathExists = false;
                    try
                    {
                        try
                        {
                            // GetAttributes is used only as a probe. A BitLocker-locked drive
                            // throws an IOException whose message names BitLocker, and that case
                            // shows a dialog and refreshes instead of navigating.
                            File.GetAttributes(Folder.Path);
                        }
                        catch (IOException ex)
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            if (ex.Message.Contains("locked by BitLocker") || ex.Message.Contains("BitLocker"))
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.String_BitlockerLockMsg, 1, global::ObbeZa.Properties.strings.String_EncryptedDrive);
                                LocalRefresh_Click(null, null);
                                return;
                            }
                        }
                        string sPathErrorMessage = string.Empty;
                        // LongFilePathHandler decides folder or file. Any status other than
                        // FileOrDirectoryNotFound counts as existing, and only DirectoryExists
                        // marks the item as a folder. Every other existing status is treated as a
                        // file.
                        PathStatus status = LongFilePathHandler.LongPathFileStatus(Folder.Path, out sPathErrorMessage);
                        bPathExists = status != PathStatus.FileOrDirectoryNotFound;

                        if (status == PathStatus.DirectoryExists)
                        {
                            Folder.isFolder = true;
                        }
                        else
                        {
                            Folder.isFolder = false;
                        }
                    }
                    catch (Exception) { }

                    if (bPathExists)
                    {
                        if (Folder.isFolder)
                        {
                            string sSelectedFolder = (this.LeftFolderListing.SelectedItem as FolderItem).Path;
                            RPCConstants.LeftSourcePath = sSelectedFolder;
                            LocalFilesFolderListing(sSelectedFolder);
                        }
                        else
                        {
                            try
                            {
                                string sFilePath = (this.LeftFolderListing.SelectedItem as FolderItem).Path;
                                // Process.Start on a file path opens it with its associated
                                // program. Failures, such as no associated program, are swallowed
                                // and only the log line below is written.
                                Process.Start(sFilePath);
                                UpdateMultipleTransferLogsUI("Opened file path " + sFilePath);
                            }
                            catch(Exception) { }

                            RPCFTLog.WriteLogFile(Folder.Path + " is a file");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(Folder.Path + " : doesn't exists so navigating to Home");
                        if(Folder != null)
                        {
                            if(Folder.isFolder)
                            {
                                UpdateMultipleTransferLogsUI("Folder path " + Folder.Path + " does not exist");
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("File path " + Folder.Path + " does not exist");
                            }
                        }
                        LocalFilesFolderListing("Computer");
                    }

                    // Re-applies the last sort only after entering a folder. Clearing
                    // SortDirection first gives DataGrid_Sorting a fresh state for the column,
                    // applied to the newly loaded rows.
                    if (_lastSortedColumn != null && Folder._isFolder)
                    {
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_MouseDoubleClick : " + ex.ToString());
            }
        }


        /// <summary>
        /// Icon for a named special folder, cached by folder name in SpecialIconCollection. With
        /// Local false, the generic folder icon is returned and not cached, so only local lookups
        /// fill the cache. The cache holds the first path's icon for a name, so later calls with
        /// the same name but another path get that first icon.
        /// </summary>
        public ImageSource GetSpecialFolderIcon(string foldername, string folderpath, bool Local = true)
        {
            if (SpecialIconCollection.ContainsKey(foldername))
            {
                return SpecialIconCollection[foldername];
            }
            else
            {
                if (Local == true)
                {
                    ImageSource oFolderImage = Imaging.CreateBitmapSourceFromHBitmap(ExtractIconsFromPath(folderpath).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty,
                                                                                       BitmapSizeOptions.FromEmptyOptions());
                    // The image is added before Freeze, but it is the same object, so the cached
                    // entry ends up frozen as well.
                    SpecialIconCollection.Add(foldername, oFolderImage);
                    oFolderImage.Freeze();
                    return oFolderImage;
                }
                else
                {
                    return GetDefaulrFolderImageSourceIcon();
                }
            }
        }



        /// <summary>
        /// Local counterpart of GetSpecialFolderIcon with its own cache. The first time a folder
        /// name is seen, it also records name to local path in
        /// LocaltoRemoteSpecialIconPathsMapping, and an existing mapping for that name is kept.
        /// </summary>
        public ImageSource GetLocalSpecialFolderIcon(string foldername, string folderpath)
        {
            if (LocalSpecialIconCollection.ContainsKey(foldername))
            {
                return LocalSpecialIconCollection[foldername];
            }
            else
            {
                if (!LocaltoRemoteSpecialIconPathsMapping.ContainsKey(foldername))
                {
                    LocaltoRemoteSpecialIconPathsMapping.Add(foldername, folderpath);
                }
                ImageSource oFolderImage = Imaging.CreateBitmapSourceFromHBitmap(ExtractIconsFromPath(folderpath).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty,
                                                                                       BitmapSizeOptions.FromEmptyOptions());
                LocalSpecialIconCollection.Add(foldername, oFolderImage);
                oFolderImage.Freeze();
                return oFolderImage;
            }
        }
        /// <summary>
        /// Asks the shell for the icon it shows for a path. Flags 0x101 ask SHGetFileInfo for an
        /// icon handle in small size, and that handle is wrapped as a System.Drawing.Icon.
        /// </summary>
        public System.Drawing.Icon ExtractIconsFromPath(string path)
        {
            SHFILEINFO shinfo = new SHFILEINFO();
            shinfo = new SHFILEINFO();
            FileTransferMainUI.SHGetFileInfo(path, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), 0x101);
            return System.Drawing.Icon.FromHandle(shinfo.hIcon);
        }



        /// <summary>
        /// Sets the small icon beside the left path box. The drive-list root, whether written
        /// "Computer", its localized header text or "\", gets the PC icon. A path matching a known
        /// drop-down entry gets that special folder's icon. Any other path gets the default folder
        /// icon.
        /// </summary>
        private void UpdateLeftComboboxIcon(string sFolderPath)
        {
            try
            {
                ImageSource imgForComboBox = null;

                if (sFolderPath == "Computer" || sFolderPath == global::ObbeZa.Properties.strings.Header_Computer || sFolderPath == "\\")
                {
                    imgForComboBox = LocalRemotePCImage;
                }
                else
                {
                    // Matches with or without a trailing backslash: "C:\Data", "C:\Data\" and a
                    // stored "C:\Data" all find the same entry. With no match, FirstOrDefault
                    // returns a default pair whose Key is null, and that leads to the default
                    // folder icon.
                    var key = localDropDownDict.FirstOrDefault(x => x.Value == sFolderPath || x.Value == sFolderPath + "\\"
                    || (!string.IsNullOrEmpty(sFolderPath) && x.Value == sFolderPath.TrimEnd(new char[] { '\\' }))).Key;
                    if (string.IsNullOrEmpty(key))
                    {
                        imgForComboBox = GetDefaulrFolderImageSourceIcon();
                    }
                    else
                    {
                        imgForComboBox = GetLocalSpecialFolderIcon(key, sFolderPath);
                    }
                }

                if (imgForComboBox != null)
                {
                    // The image property is set through the Dispatcher, so this method can also be
                    // called from a non-UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        LeftComboBoxImage = imgForComboBox;
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateLeftComboboxIcon : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a new frozen default folder icon on every call, with no caching. The temporary
        /// GDI bitmap is deleted after WPF has copied it.
        /// </summary>
        private ImageSource GetDefaulrFolderImageSourceIcon()
        {
            IntPtr hFolderBitmap = IconReader.GetDefaultFolderIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap();
            BitmapSource folderIcon = Imaging.CreateBitmapSourceFromHBitmap(hFolderBitmap,
              IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hFolderBitmap);
            folderIcon.Freeze();
            return folderIcon;
        }

        private ImageSource GetLocalAndRemotePCIcon()
        {
            // Shell stock "desktop PC" icon in the small size, used for the Computer level in the
            // left pane.
            BitmapSource pcIcon = Imaging.CreateBitmapSourceFromHBitmap(GetStockIcon(SIID_DESKTOPPC, 0x000000001).ToBitmap().GetHbitmap(),
                IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            pcIcon.Freeze();
            return pcIcon;
        }

        /// <summary>
        /// Gets a shell stock icon by id. cbSize must hold the struct size before the call. The
        /// 0x100 bit asks for an icon handle, and size is OR-ed in to pick its dimensions.
        /// </summary>
        private System.Drawing.Icon GetStockIcon(uint type, uint size)
        {
            SHSTOCKICONINFO info = new SHSTOCKICONINFO();
            info = new SHSTOCKICONINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);

            SHGetStockIconInfo(type, 0x100 | size, ref info);

            return System.Drawing.Icon.FromHandle(info.hIcon);
        }
        #endregion

        /// <summary>
        /// To handle refresh feature in left.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocalRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the current local folder, or the drive list when the header reads
            // "Computer". It then re-applies the last sort, clears the selection and resets the
            // cursor to Arrow even when an exception was logged.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (LeftHeader.Text.ToString() == "Computer")
                {
                    // "\" stands for the Computer level in RPCConstants.LeftSourcePath, the same
                    // root value that LocalFolderUp_Click produces.
                    RPCConstants.LeftSourcePath = "\\";
                    LocalFilesFolderListing("Computer");
                }
                else
                {
                    RPCConstants.LeftSourcePath = LeftHeader.Text.ToString();
                    LocalFilesFolderListing(RPCConstants.LeftSourcePath);
                }
                if (_lastSortedColumn != null)
                {
                    _lastSortedColumn.SortDirection = null;
                    DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                }
                LeftFolderListing.UnselectAll();
                RPCFTLog.WriteLogFile("Local Refreshed...Path :[" + RPCConstants.LeftSourcePath + "]");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalRefresh_Click : " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void LocalRefresh_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LocalRefresh_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The hover hand is set only when the window's Cursor is not Wait. This keeps the hand
        /// from replacing a busy cursor during long operations. The same rule is used by every pane
        /// button below.
        /// </summary>
        private void LocalRefresh_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalRefresh_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Home always lists the drive level and re-applies the last sort. Unlike Refresh, it does
        /// not set LeftSourcePath here.
        /// </summary>
        private void LocalHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LocalFilesFolderListing("Computer");
                if (_lastSortedColumn != null)
                {
                    _lastSortedColumn.SortDirection = null;
                    DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalHome_Click : " + ex.ToString());
            }
        }

        private void LocalHome_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalHome_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalHome_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LocalHome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Back button: pops the most recent earlier folder from PreviousLocalFolderPaths.
        /// "Computer" is always accepted. Any other path must still answer File.GetAttributes, or
        /// the user is told it is unavailable and the pane stays where it is. The popped path
        /// becomes the current history position, even when it no longer exists.
        /// </summary>
        private void LocalFolderPrevious_Click(object sender, RoutedEventArgs e)
        {
            UpdateProgress("", 0);
            try
            {
                string path = string.Empty;
                if (PreviousLocalFolderPaths.Count > 0)
                {
                    path = PreviousLocalFolderPaths.Pop();
                    if (!string.IsNullOrEmpty(path))
                    {
                        bool bPathExists = false;
                        if (path == "Computer")
                        {
                            bPathExists = true;
                        }
                        else
                        {
                            try
                            {
                                File.GetAttributes(path);
                                bPathExists = true;
                            }
                            catch (Exception) { }
                        }
                        if (bPathExists)
                        {
                            // The last two arguments of LocalFilesFolderListing differ from a
                            // normal navigation call, so listing a folder reached through Back
                            // goes a different way from an ordinary visit.
                            LocalFilesFolderListing(path, true, false);
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + path + " does not exist");
                            CommonUtilityFunctions.ShowMsgBox(this, "'" + path + "'" + " is unavaiable", 1, "");
                        }
                        if (_lastSortedColumn != null)
                        {
                            _lastSortedColumn.SortDirection = null;
                            DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                        }
                    }
                }
                // With an empty stack, path stays empty, so the current position becomes empty.
                // The next UpdatePreviousPathToLocalQueue call then stores its folder without
                // pushing anything.
                sPreviousLocalQueuePath = path;
                UpdatePreviousLocalFolderButtonUI();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderPrevious_Click " + ex.ToString());
            }
        }

        void LocalFolderPrevious_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        void LocalFolderPrevious_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalFolderPrevious_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LocalFolderPrevious_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the Back history. sPreviousLocalQueuePath is the current folder, and moving to a
        /// different non-empty folder pushes the old one onto the stack. Example: at C:\A, visiting
        /// C:\B pushes C:\A and makes C:\B current. Revisiting C:\B pushes nothing, so repeats do
        /// not pile up.
        /// </summary>
        void UpdatePreviousPathToLocalQueue(string sFolderpath)
        {
            try
            {
                if (!string.IsNullOrEmpty(sFolderpath))
                {
                    if (sFolderpath != sPreviousLocalQueuePath)
                    {
                        if (!string.IsNullOrEmpty(sPreviousLocalQueuePath))
                        {
                            PreviousLocalFolderPaths.Push(sPreviousLocalQueuePath);
                        }
                        sPreviousLocalQueuePath = sFolderpath;
                    }
                }
                UpdatePreviousLocalFolderButtonUI();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousPathToLocalQueue " + ex.ToString());
            }
        }

        /// <summary>
        /// Enables Back only when the stack holds entries, and dims it to half opacity when it is
        /// empty. It runs on the Dispatcher because history can change outside the UI thread, and
        /// it touches the button only when the state actually changes.
        /// </summary>
        void UpdatePreviousLocalFolderButtonUI()
        {
            try
            { 
                this.Dispatcher.Invoke(() =>
                {
                    if (PreviousLocalFolderPaths.Count > 0)
                    {
                        if (!LocalFolderPrevious.IsEnabled)
                        {
                            LocalFolderPrevious.IsEnabled = true;
                            LocalFolderPrevious.Opacity = 1;
                        }
                    }
                    else
                    {
                        if (LocalFolderPrevious.IsEnabled)
                        {
                            LocalFolderPrevious.IsEnabled = false;
                            LocalFolderPrevious.Opacity = 0.5;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousLocalFolderButtonUI " + ex.ToString());
            }
        }

        /// <summary>
        /// Goes to the parent folder by cutting text off the header path. Example: "C:\Data\Sub\"
        /// is trimmed to "C:\Data\Sub", cut to "C:\Data" and listed as "C:\Data\". "C:\Data"
        /// becomes "C:\". A drive root such as "C:\" trims to "C:", has length 2, becomes "\" and
        /// shows the drive list.
        /// </summary>
        private void LocalFolderUp_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("", 0);
            try
            {
                if (LeftHeader.Text != "Computer")
                {
                    string strText = LeftHeader.Text.TrimEnd(new char[] { '\\' });
                    string sPath = string.Empty;
                    if (strText.Length > 2)
                    {
                        if (strText.LastIndexOf("\\") > 0)
                        {
                            sPath = strText.Substring(0, strText.LastIndexOf("\\"));
                        }
                        else
                        {
                            sPath = "\\";
                        }
                    }
                    else
                    {
                        sPath = "\\";
                    }
                    string s_Path = string.Empty;
                    // Folder paths are passed with a trailing backslash, so a parent like "C:"
                    // becomes "C:\", the drive root, and not the drive's current directory.
                    if (!sPath.EndsWith("\\"))
                    {
                        s_Path = sPath + "\\";
                    }
                    else
                    {
                        s_Path = sPath;
                    }

                    if (s_Path == "\\")
                    {
                        LocalFilesFolderListing("Computer");
                    }
                    else
                    {
                        LocalFilesFolderListing(s_Path);
                    }
                    if (_lastSortedColumn != null)
                    {
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderUp_Click " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        void LocalFolderUp_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        void LocalFolderUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalFolderUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LocalFolderUp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Enter in the editable header navigates to the typed path. "computer" in any case, or
        /// "\", shows the drive list. A typed path is listed only if LongFilePathHandler reports an
        /// existing directory. Otherwise the text and icon go back to the last valid
        /// LeftSourcePath, or to the Computer header when none is set.
        /// </summary>
        private void LeftHeader_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    if (LeftHeader.Text.ToString().ToLower().Trim() != "computer" && LeftHeader.Text.ToString().Trim() != "\\")
                    {
                        string sErroMessage = string.Empty;
                        PathStatus isPathNotFound = LongFilePathHandler.LongPathFileStatus(LeftHeader.Text.ToString(), out sErroMessage);
                        {
                            if (isPathNotFound == PathStatus.DirectoryExists)
                            {
                                LocalFilesFolderListing(LeftHeader.Text.ToString());
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("Folder path " + LeftHeader.Text.ToString() + " does not exist");
                                CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedLocalPathdoesnotexist, 1, "");
                                if (!string.IsNullOrEmpty(RPCConstants.LeftSourcePath) && RPCConstants.LeftSourcePath != "\\")
                                {
                                    LeftHeader.Text = RPCConstants.LeftSourcePath;
                                    UpdateLeftComboboxIcon(RPCConstants.LeftSourcePath);
                                }
                                else
                                {
                                    LeftHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                                    UpdateLeftComboboxIcon(global::ObbeZa.Properties.strings.Header_Computer);
                                }
                            }
                        }
                    }
                    else
                    {
                        LocalFilesFolderListing("Computer");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftHeader_KeyDown : " + ex.ToString());
            }
        }

        private void LeftHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Acts only on a choice the user made in the open drop-down.
                // bLocalHeaderChangeFromListing is the flag checked here so that a header change
                // made while listing does not navigate again.
                if (!bLocalHeaderChangeFromListing && (sender as ComboBox).IsDropDownOpen)
                {
                    FolderItem item = (FolderItem)(LeftHeader.SelectedValue);
                    if (item == null)
                    {
                        return;
                    }
                    var key = item.DisplayName;
                    string sPath = string.Empty;
                    // The drop-down item's display name is the key into localDropDownDict. If the
                    // key is missing, TryGetValue leaves sPath null, and that null is what gets
                    // listed.
                    localDropDownDict.TryGetValue(key, out sPath);
                    LocalFilesFolderListing(sPath, false);
                    UpdateLeftComboboxIcon(sPath);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftHeader_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Probes a drop-down entry's path before the selection is made. A BitLocker-locked drive
        /// shows an encryption dialog and refreshes the pane, and any other IOException message is
        /// shown as an error. The event is not marked handled, so the selection still goes ahead
        /// afterward.
        /// </summary>
        private void LeftHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FolderItem dataContext = (FolderItem)((ComboBoxItem)sender).DataContext;
            try
            {
                File.GetAttributes(dataContext.Path);
            }
            catch (IOException ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                if (ex.Message.Contains("locked by BitLocker"))
                {
                    CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                    LocalRefresh_Click(null, null);
                }
                else
                {
                    CommonUtilityFunctions.ShowMsgBox(this, ex.Message, 1, "Error");
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Sizes the three grid columns. The Name column gets what is left after the 70-wide and
        /// 123-wide columns, but at least the larger of 40% of the grid and 200. Once the grid is
        /// wider than 55% of the primary screen, the extra width goes to both other columns.
        /// Example on a 1920 screen (limit 1056): width 800 gives 607/70/123. Width 1200 gives 144
        /// extra, so 719/214/267. Width 150 gives a Name column of 200. Three columns must exist.
        /// </summary>
        private void AdjustColumnwidth(DataGrid dataGrid)
        {
            // Get the width of the DataGrid
            double dataGridWidth = dataGrid.ActualWidth;

            // Calculate desired widths based on available space
            double tamount = 70;
            double laamount = 123;
            double ScreenPortion = 0.55;
            double MaxViewablewidth = SystemParameters.PrimaryScreenWidth * ScreenPortion;
            double namePercentage = 0.40;
            double nameMaxWidth = dataGridWidth * namePercentage;
            double minReducedwidth = 200;
            nameMaxWidth = Math.Max(nameMaxWidth, minReducedwidth);

            if (dataGridWidth > MaxViewablewidth)
            {
                double additionalSpace = dataGridWidth - MaxViewablewidth;
                tamount += additionalSpace;
                laamount += additionalSpace;
            }
            double nameWidth = Math.Max(dataGridWidth - tamount - laamount, 0);
            nameMaxWidth = Math.Max(nameMaxWidth, nameWidth);

            // Set column widths
            dataGrid.Columns[0].Width = (DataGridLength)Math.Max(nameMaxWidth, nameWidth);
            dataGrid.Columns[1].Width = (DataGridLength)tamount;
            dataGrid.Columns[2].Width = (DataGridLength)laamount;
        }
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;

            if (textbox == null)
            {
                return;
            }
            textbox.Focus();
            textbox.SelectAll();
        }
        /// <summary>
        /// Keeps the rename box inside the Name column. The typed text is measured with the box's
        /// own font, and the box is capped at the column width minus 45. Example: column 300 and
        /// text 280 wide gives 280 &gt; 255, so the width is 255. Shorter text sets NaN, which
        /// means automatic width. Measurement errors are ignored, and the box keeps its last width.
        /// </summary>
        private void EditTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textbox = sender as TextBox;

                if (textbox == null)
                {
                    return;
                }
                var inputText = textbox.Text;
                var formattedText = new FormattedText(
                  inputText,
                  System.Globalization.CultureInfo.CurrentCulture,
                  FlowDirection.LeftToRight,
                  new Typeface(textbox.FontFamily, textbox.FontStyle, textbox.FontWeight, textbox.FontStretch),
                  textbox.FontSize,
                  System.Windows.Media.Brushes.Black);
                var actualWidth = formattedText.Width;

                int nMax = 45;
                if (actualWidth > (LeftNamecoulmwidth - nMax))
                {
                    textbox.Width = LeftNamecoulmwidth - nMax;
                }
                else
                {
                    textbox.Width = double.NaN;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Right-pane version of the same sizing rule, measured against RightNamecoulmnwidth.
        /// </summary>
        private void Right_EdittableBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textbox = sender as TextBox;

                if (textbox == null)
                {
                    return;
                }
                var inputText = textbox.Text;
                var formattedText = new FormattedText(
                  inputText,
                  System.Globalization.CultureInfo.CurrentCulture,
                  FlowDirection.LeftToRight,
                  new Typeface(textbox.FontFamily, textbox.FontStyle, textbox.FontWeight, textbox.FontStretch),
                  textbox.FontSize,
                  System.Windows.Media.Brushes.Black);
                var actualWidth = formattedText.Width;

                int nMax = 45;
                if (actualWidth > (RightNamecoulmnwidth - nMax))
                {
                    textbox.Width = RightNamecoulmnwidth - nMax;
                }
                else
                {
                    textbox.Width = double.NaN;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The cell-edit flags set here and cleared in CellEditEnding keep the MouseEnter handlers
        /// from taking focus away from an open edit box.
        /// </summary>
        private void LeftFolderListing_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            LeftCurrentCellEditMode = true;
        }

        private void LeftFolderListing_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            LeftCurrentCellEditMode = false;
        }

        private void RightFolderListing_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            RightCurrentCellEditMode = true;
        }

        private void RightFolderListing_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            RightCurrentCellEditMode = false;
        }

        private void LeftDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnwidth(LeftFolderListing);
        }
        private void RightFolderListing_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnwidth(RightFolderListing);
        }

        /// <summary>
        /// Saves the Name columns' current rendered widths. DisplayValue is the computed width even
        /// when the column is star- or auto-sized.
        /// </summary>
        private void CalculateColumnwidth()
        {
            LeftNamecol = LeftFolderListing.Columns[0].Width.DisplayValue;
            RightNamecol = RightFolderListing.Columns[0].Width.DisplayValue;
        }
        /// <summary>
        /// Marks left-button presses on this element handled, so they stop here and do not bubble
        /// on to ancestors.
        /// </summary>
        private void RPCFTViewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Hovering the left grid gives it keyboard focus so keys act on it. This happens only when
        /// focus is on a grid other than the right one, or when focus is not on a grid at all. Both
        /// cases skip it while a cell is being edited, because an edit box inside a cell is not a
        /// DataGrid and would otherwise lose focus.
        /// </summary>
        private void LeftFolderListing_MouseEnter(object sender, MouseEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as DataGrid;
            if (focusedElement != null &&
                focusedElement.Name != "RightFolderListing" && !LeftCurrentCellEditMode)
            {
                LeftFolderListing.Focus();
            }
            else if (focusedElement == null && !LeftCurrentCellEditMode && !RightCurrentCellEditMode)
            {
                LeftFolderListing.Focus();
            }
        }

        private void LeftFolderListing_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Mirror of the left rule: hovering takes focus unless the left grid holds it or a cell in
        /// either grid is being edited.
        /// </summary>
        private void RightFolderListing_MouseEnter(object sender, MouseEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as DataGrid;
            if (focusedElement != null &&
                focusedElement.Name != "LeftFolderListing" && !RightCurrentCellEditMode)
            {
                RightFolderListing.Focus();
            }
            else if (focusedElement == null && !RightCurrentCellEditMode && !LeftCurrentCellEditMode)
            {
                RightFolderListing.Focus();
            }
        }

        /// <summary>
        /// Any mouse press in the right grid gives it focus first, even during an edit in the left
        /// pane.
        /// </summary>
        private void RightFolderListing_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RightFolderListing.Focus();
        }

    }
}
