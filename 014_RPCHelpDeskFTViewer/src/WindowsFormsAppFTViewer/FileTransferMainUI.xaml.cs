/*
 * Drives the local (left) pane of the file-transfer window: it lists either the "Computer" view or
 * the contents of one local folder, binds the result to LeftFolderList, and keeps the header, item
 * counts, selection messages, buttons and context menu in step with it. "Computer" is the root
 * view. It holds the user's special folders followed by every non-CD drive, and it disables home,
 * up, new-folder and delete. A real folder is read entry by entry through
 * FindFirstFileW/FindNextFile, with folders placed before files. Each listing saves its path to
 * HostDesc.ini under FTLocalPath and App.hostMacID. PopulateLocalListing reads that value back at
 * start-up to reopen the last folder. Most steps run inside try/catch and write failures to
 * RPCFTLog instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json.Linq;
//using Peer2peerWebSocket;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Controls.Primitives;
using System.Printing;
using System.Net.Http;
using System.Web.UI.WebControls;

namespace ObbeZa
{
    /// <summary>
    /// FileTransferMainUI.xaml の相互作用ロジック
    /// </summary>
    public partial class FileTransferMainUI : System.Windows.Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {

        /// <summary>
        /// Keyboard navigation for the left grid. Ctrl+Backspace goes to the Computer view through
        /// LocalHome_Click, Ctrl+Up goes to the parent through LocalFolderUp_Click, and Ctrl+Left
        /// goes back one step. Back only works while PreviousLocalFolderPaths holds at least one
        /// entry. The casts to RoutedEventArgs are valid because KeyEventArgs derives from it.
        /// </summary>
        private void LeftFolderListing_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Back)
                {
                    if (this.IsCtlPressed)
                        LocalHome_Click(sender, (RoutedEventArgs)e);
                }
                else if (e.Key == System.Windows.Input.Key.Up)
                {
                    if (this.IsCtlPressed)
                        LocalFolderUp_Click(sender, (RoutedEventArgs)e);
                }
                else if (e.Key == System.Windows.Input.Key.Left && this.IsCtlPressed && this.PreviousLocalFolderPaths.Count > 0)
                    LocalFolderPrevious_Click(sender, (RoutedEventArgs)e);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_PreviewKeyUp : " + ex.ToString());
            }
        }

        /// <summary>
        /// Marks Enter and Space as handled before viewerToHost sees them, so these keys do not
        /// reach the control's own key handling.
        /// </summary>
        private void viewerToHost_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Recomputes the selection count and total size shown in the status bar, then sets which
        /// transfer and delete buttons can be used for the current selection.
        /// </summary>
        private void LeftFolderListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                System.Windows.Controls.DataGrid dataGrid = sender as System.Windows.Controls.DataGrid;
                double FileSizeinBytes = 0.0;
                string totalTextSize = "";
                // OfType keeps only FolderItem entries from SelectedItems, so any other object in
                // the selection is ignored for the size total.
                List<FolderItem> folderList = Enumerable.ToList<FolderItem>(Enumerable.OfType<FolderItem>(dataGrid.SelectedItems));

                // A size total is given only when no folder is selected, because folders carry no
                // byte size here. For example, two files of 100 and 250 bytes give "350", and
                // files that are all 0 bytes give "0 bytes". If any folder is selected,
                // totalTextSize stays empty.
                if (!folderList.Any(fi => fi.isFolder))
                {
                    FileSizeinBytes = folderList.Sum(fi => fi.SizeInBytes);
                    totalTextSize = FileSizeinBytes > 0 ? FileSizeinBytes.ToString() : "0 bytes";
                }

                // The count comes from LeftFolderListing, while the sizes above come from the
                // sender grid. One selected item uses the singular resource text, more than one
                // uses the plural, and zero clears both messages.
                int SelectionCount = LeftFolderListing.SelectedItems.Count;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    if (SelectionCount == 1)
                    {
                        LocalItemsSelectedCountMsg = string.Format(" |  {0} {1} ", SelectionCount, ObbeZa.Properties.strings.String_item_selected);
                        LocalItemsSelectedSizeMsg = totalTextSize;
                    }
                    else if (SelectionCount > 1)
                    {
                        LocalItemsSelectedCountMsg = string.Format(" |  {0} {1} ", SelectionCount, ObbeZa.Properties.strings.String_items_selected);
                        LocalItemsSelectedSizeMsg = totalTextSize;
                    }
                    else
                    {
                        LocalItemsSelectedCountMsg = "";
                        LocalItemsSelectedSizeMsg = "";
                    }
                }));

                // LocalHome is disabled only in the Computer view, so this branch turns off
                // transfer and delete whenever drives and special folders are shown, whatever is
                // selected.
                if (!LocalHome.IsEnabled)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        viewerToHost.IsEnabled = false;
                        LeftTopPanelDeleteBtn.IsEnabled = false;
                        LeftTopPanelDeleteBtn.Opacity = 0.5;
                    }));
                }
                else if (LeftFolderListing.SelectedItems.Count == 0 || LeftFolderListing.SelectedItem == null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        viewerToHost.IsEnabled = false;
                        LeftTopPanelDeleteBtn.IsEnabled = false;
                        LeftTopPanelDeleteBtn.Opacity = 0.5;
                    }));
                }
                else
                {
                    // With a real selection inside a folder, delete is always enabled. Transfer to
                    // the host is enabled only when IsRemoteNotInRoot says the remote side is
                    // inside a folder too.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (IsRemoteNotInRoot)
                            viewerToHost.IsEnabled = true;
                        else
                            viewerToHost.IsEnabled = false;

                        LeftTopPanelDeleteBtn.IsEnabled = true;
                        LeftTopPanelDeleteBtn.Opacity = 1.0;
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs before the right-click is processed. It records whether the click landed on a
        /// column header and clears the rename flag. When both scroll bars are visible, it decides
        /// whether the context menu should be suppressed for this click. It then commits any
        /// pending cell edit.
        /// </summary>
        private void LeftFolderListing_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Point clickPosition = e.GetPosition((IInputElement)sender as UIElement);
                HitTestResult result = System.Windows.Media.VisualTreeHelper.HitTest((Visual)this.LeftFolderListing, clickPosition);
                DataGridRow dataGridRow = result.VisualHit.GetParentOfType<DataGridRow>();
                System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = result.VisualHit.GetParentOfType<System.Windows.Controls.Primitives.DataGridColumnHeader>();
                // A hit under a DataGridColumnHeader but not under any DataGridRow counts as a
                // header click. LeftFolderListing_ContextMenuOpening reads this flag to cancel the
                // menu.
                IsRightClickOnheader = false;
                if (dataGridRow == null && columnHeader != null)
                    IsRightClickOnheader = true;
                if (_isFolderInRename)
                    _isFolderInRename = false;
                var dataGrid = sender as System.Windows.Controls.DataGrid;
                var LeftListing = sender as System.Windows.Controls.DataGrid;
                if (LeftListing != null)
                {
                    ScrollViewer scrollViewer = this.FindVisualChild<ScrollViewer>(LeftListing);
                    // The scroll-bar hit test is only needed when both bars are shown. Otherwise
                    // the menu saved by HandleContextMenuOpening, if any, is put back, so a menu
                    // removed on an earlier click is not left missing.
                    if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible && scrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible)
                    {
                        HandleContextMenuOpening(LeftListing, clickPosition);
                    }
                    else
                    {
                        if (this.originalContextMenu != null)
                        {
                            dataGrid.ContextMenu = this.originalContextMenu;
                        }
                    }
                }
                // Commits any cell edit still in progress on the left grid, so that edit is
                // finished before the context menu opens.
                LeftFolderListing.CommitEdit();
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_PreviewMouseRightButtonDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes the grid's context menu when a right-click falls inside the strip along the
        /// right edge that is VerticalScrollBarWidth wide, or inside the strip along the bottom
        /// edge that is HorizontalScrollBarHeight tall. Otherwise it restores the saved menu.
        /// clickPosition must be relative to the grid itself, because it is compared with
        /// ActualWidth and ActualHeight.
        /// </summary>
        private void HandleContextMenuOpening(System.Windows.Controls.DataGrid dataGrid, System.Windows.Point clickPosition)
        {
            ScrollViewer scrollViewer = this.FindVisualChild<ScrollViewer>(dataGrid);
            double scrollBarWidth = System.Windows.SystemParameters.VerticalScrollBarWidth;
            double scrollBarHeight = System.Windows.SystemParameters.HorizontalScrollBarHeight;
            // The grid's menu is saved only the first time. Later calls may have set ContextMenu
            // to null, so the first non-cleared value must be kept to restore from.
            if (this.originalContextMenu == null)
            {
                this.originalContextMenu = dataGrid.ContextMenu;
            }
            if (scrollViewer != null)
            {
                double actualWidth = dataGrid.ActualWidth;
                double actualHeight = dataGrid.ActualHeight;

                bool isClickOnVerticalScrollBar = (clickPosition.X >= actualWidth - scrollBarWidth);
                bool isClickOnHorizontalScrollBar = (clickPosition.Y >= actualHeight - scrollBarHeight);

                bool isClickOnScrollBarBottomLeft = (clickPosition.X >= actualWidth - scrollBarWidth && clickPosition.Y < actualHeight - scrollBarHeight);
                bool isClickInBottomLeftEmptySpace = (clickPosition.Y >= actualHeight - scrollBarHeight && clickPosition.X < actualWidth - scrollBarWidth);

                // The two corner tests each imply one of the first two tests, so in effect the
                // menu is dropped for any click in the right or bottom strip. Example: for a grid
                // 400 wide and 300 tall with 17-pixel bars, a click at (390, 50) or at (100, 290)
                // removes the menu, while (100, 50) keeps it.
                if (isClickOnVerticalScrollBar || isClickOnHorizontalScrollBar || isClickOnScrollBarBottomLeft || isClickInBottomLeftEmptySpace)
                {
                    dataGrid.ContextMenu = null;
                }
                else
                {
                    dataGrid.ContextMenu = this.originalContextMenu;
                }
            }
        }


        private void LeftFolderListing_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LeftEdit = false;
        }
        /// <summary>
        /// Adjusts the left context menu just before it opens. In the Computer view, and after a
        /// header click, the menu is cancelled by setting Handled. The item visibility below is
        /// still updated in every case.
        /// </summary>
        private void LeftFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // The comparison is against the literal header text "Computer", which
                // LocalFilesFolderListing writes unchanged for the root view.
                if (LeftHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                }
                // A right-click on a column header cancels the menu. The rename visibility is then
                // left as it was, since the else-branches are skipped.
                if (IsRightClickOnheader)
                {
                    RightNewFolder.Visibility = System.Windows.Visibility.Collapsed;
                    e.Handled = true;
                }
                else if (LeftFolderListing.SelectedItems.Count != 1)
                {
                    LeftRename.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    LeftRename.Visibility = System.Windows.Visibility.Visible;
                }

                // Delete and its separator need at least one selected item. Rename, above, needs
                // exactly one.
                if (LeftFolderListing.SelectedItems.Count < 1)
                {
                    LeftDelete.Visibility = System.Windows.Visibility.Collapsed;
                    LeftSeparator.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    LeftDelete.Visibility = System.Windows.Visibility.Visible;
                    LeftSeparator.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListing_ContextMenuOpening : " + ex.ToString());
            }
        }
        /// <summary>
        /// The pointer over viewerToHost becomes a hand and goes back to an arrow on leave. Both
        /// changes are skipped while the window's own cursor is Wait, so a busy indicator is not
        /// replaced.
        /// </summary>
        private void viewerToHost_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void viewerToHost_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void viewerToHost_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #region Left Panel

        /// <summary>
        /// Bindable left-pane properties. Each setter stores the value and raises
        /// NotifyPropertyChanged with the property's name, which is how the bound controls learn
        /// about a new collection, image or message.
        /// </summary>
        public ObservableCollection<FolderItem> LocalDropDownList
        {
            get
            {
                return this.localDropDownList;
            }
            set
            {
                this.localDropDownList = value;
                this.NotifyPropertyChanged("LocalDropDownList");
            }
        }

        public ObservableCollection<FolderItem> LeftFolderList
        {
            get
            {
                return this._folderList;
            }
            set
            {
                this._folderList = value;
                this.NotifyPropertyChanged("LeftFolderList");
            }
        }
        public ImageSource LeftComboBoxImage
        {
            get
            {
                return this._leftComboBoxImage;
            }
            set
            {
                this._leftComboBoxImage = value;
                this.NotifyPropertyChanged("LeftComboBoxImage");
            }
        }

        /// <summary>
        /// Status-bar texts. LocalFilesFolderListing fills the item count, and
        /// LeftFolderListing_SelectionChanged fills the selected-item count and total size.
        /// </summary>
        public string LocalItemsCountMsg
        {
            get
            {
                return _localItemsCount;
            }
            set
            {
                _localItemsCount = value;
                NotifyPropertyChanged("LocalItemsCountMsg");
            }
        }
        public string LocalItemsSelectedCountMsg
        {
            get
            {
                return _localItemsSelectedCount;
            }
            set
            {
                _localItemsSelectedCount = value;
                NotifyPropertyChanged("LocalItemsSelectedCountMsg");
            }
        }
        public string LocalItemsSelectedSizeMsg
        {
            get
            {
                return _localItemsSelectedSize;
            }
            set
            {
                _localItemsSelectedSize = value;
                NotifyPropertyChanged("LocalItemsSelectedSizeMsg");
            }
        }

        /// <summary>
        /// Restores the last local folder at start-up. The path is read from HostDesc.ini under
        /// FTLocalPath and App.hostMacID, the same pair SaveLocalDirectory writes. The saved value
        /// "\" is treated as the Computer view.
        /// </summary>
        private void PopulateLocalListing()
        {
            try
            {
                IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                string lastvisitedLocalFolder = iniFileForUnicode.ReadUnicodeData("FTLocalPath", App.hostMacID);

                if (lastvisitedLocalFolder == @"\")
                {
                    lastvisitedLocalFolder = "Computer";
                }
                bool bIsValidpath = false;
                if (!lastvisitedLocalFolder.Equals("Computer") && !string.IsNullOrEmpty(lastvisitedLocalFolder))
                {
                    string longPath1 = string.Empty;
                    // Walks up the saved path until LongFilePathHandler reports it exists or no
                    // backslash is left. For example, if "C:\a\b" is missing but "C:\a" exists,
                    // the walk stops at "C:\a". If "C:\a" is missing too, the walk ends at "C:".
                    // That has no backslash, so it is rejected and the Computer view is shown.
                    while (LongFilePathHandler.LongPathFileStatus(lastvisitedLocalFolder, out longPath1) == PathStatus.DoesNotExist && lastvisitedLocalFolder.Contains('\\'))
                    {
                        lastvisitedLocalFolder = lastvisitedLocalFolder.Substring(0, lastvisitedLocalFolder.LastIndexOf('\\'));
                    }
                    if (lastvisitedLocalFolder.Contains('\\'))
                    {
                        bIsValidpath = true;
                    }
                }
                // For a valid path, the Computer view is listed first without a history entry,
                // which fills the drive combobox. The saved folder is then listed with a history
                // entry, so going back leads to where the user was, not to Computer.
                if (bIsValidpath)
                {
                    PopulateComputerLocalPath(false);
                    LocalFilesFolderListing(lastvisitedLocalFolder, true, true);
                }
                else
                {
                    PopulateComputerLocalPath();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateLocalListing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Lists the Computer view and rebuilds the drive combobox from it. The order matters
        /// because AddLocalRootFoldersToComboBox reads LeftFolderList. LocalFilesFolderListing sets
        /// that list inside a synchronous Dispatcher.Invoke, so it is filled before the second call
        /// runs.
        /// </summary>
        private void PopulateComputerLocalPath(bool bUpdatePreviousPath = true)
        {
            try
            {
                LocalFilesFolderListing("Computer", true, bUpdatePreviousPath);
                AddLocalRootFoldersToComboBox();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateComputerLocalPath : " + ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the combobox source from a snapshot of LeftFolderList. It should run only while
        /// the Computer view is listed, because it copies whatever the left grid currently holds.
        /// Both LocalDropDownList and localDropDownDict are cleared first, so the call can be
        /// repeated.
        /// </summary>
        private void AddLocalRootFoldersToComboBox()
        {
            try
            {
                LocalDropDownList.Clear();
                localDropDownDict.Clear();
                foreach (FolderItem folder in Enumerable.ToList<FolderItem>((IEnumerable<FolderItem>)this.LeftFolderList))
                {
                    // The dictionary maps display name to path. If two entries share a display
                    // name, the first one's path is kept. The list skips any item that Contains
                    // already finds by its equality test.
                    if (!localDropDownDict.ContainsKey(folder.DisplayName))
                    {
                        localDropDownDict.Add(folder.DisplayName, folder.Path);
                    }
                    if (!LocalDropDownList.Contains(folder))
                    {
                        LocalDropDownList.Add(folder);
                    }

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateComputerLocalPath : " + ex.ToString());
            }
        }

        /// <summary>
        /// Central listing routine for the left pane. It builds a FolderItem list for "Computer" or
        /// a folder, updates the buttons, header and combobox icon, and replaces LeftFolderList. It
        /// then sets the count message and optionally records history, and finally saves the path
        /// to the ini file. UI changes go through synchronous Dispatcher.Invoke calls, so they have
        /// finished before the next step runs.
        /// </summary>
        private void LocalFilesFolderListing(string path, bool bUpdateHeader = true, bool bUpdatePreviousPath = true)
        {
            try
            {
                RPCFTLog.WriteLogFile("LocalListing path : " + path);

                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }));

                // A manual keyboard-focus request is converted into IsRenameCallMultipletime for
                // the length of this listing. The flag is cleared again after the count message is
                // set.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }
                List<FolderItem> LocalFileFoldersDetails = new List<FolderItem>();
                int Foldercount = 0;
                int FileCount = 0;
                // RPCConstants.LeftSourcePath gets the path as passed in, before any trailing
                // backslash is added below.
                RPCConstants.LeftSourcePath = path;
                // Computer view: every navigation, new-folder and delete button is disabled, and
                // the progress text is cleared. The list is made from special folders first and
                // drives second. SystemDrivers is refreshed here for the header formatting below.
                if (path == "Computer")
                {
                    this.IsLocalNotInRoot = false;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.LocalHome.IsEnabled = false;
                        this.LocalHome.Opacity = 0.5;
                        this.LocalFolderUp.IsEnabled = false;
                        this.LocalFolderUp.Opacity = 0.5;
                        this.LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                        this.LeftTopPanelDeleteBtn.Opacity = 0.5;
                        this.LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                        this.LeftTopPanelDeleteBtn.IsEnabled = false;
                        this.UpdateProgress("", 0);
                    }));

                    List<FolderItem> localDrives = new List<FolderItem>(); ;
                    List<FolderItem> localShortcuts = new List<FolderItem>();

                    EnumerateLocalDrives(ref localDrives);
                    EnumerateLocalShortcuts(ref localShortcuts);

                    LocalFileFoldersDetails.AddRange(localShortcuts);
                    LocalFileFoldersDetails.AddRange(localDrives);
                    SystemDrivers = GetSystemDrives();
                }
                else
                {
                    this.IsLocalNotInRoot = true;
                    // Folder paths always end with a backslash from here on. The header, the
                    // history entry and the saved ini value all get this form, for example
                    // "D:\Data\".
                    if (!path.EndsWith("\\"))
                    {
                        path += "\\";
                    }
                    EnumerateLocalFolder(path, ref LocalFileFoldersDetails);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.LocalHome.IsEnabled = true;
                        this.LocalHome.Opacity = 1;
                        this.LocalFolderUp.IsEnabled = true;
                        this.LocalFolderUp.Opacity = 1;
                        this.LeftTopPanelCreateNewFolderBtn.IsEnabled = true;
                        this.LeftTopPanelCreateNewFolderBtn.Opacity = 1;
                        this.LeftTopPanelDeleteBtn.IsEnabled = false;
                        this.LeftTopPanelDeleteBtn.Opacity = 0.5;
                    }));
                }
                // The counts are taken before the list is swapped in, and they feed the status
                // message built in the next Invoke.
                Foldercount = LocalFileFoldersDetails.Where(x => x.isFolder).Count();
                FileCount = LocalFileFoldersDetails.Where(x => !x.isFolder).Count();
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                {
                    this.hostToViewer.IsEnabled = this.IsLocalNotInRoot;
                    if (bUpdateHeader)
                    {
                        // The header drops the trailing backslash, so "D:\Data\" shows as
                        // "D:\Data". The exception is when the trimmed text is in SystemDrivers;
                        // for example, if SystemDrivers contains "C:", then "C:\" is shown as
                        // "C:\".
                        string headerText = path;
                        // Handle special cases for display formatting
                        if (headerText != "Computer")
                        {
                            if (headerText.EndsWith("\\"))
                            {
                                headerText = headerText.TrimEnd('\\');
                                if (SystemDrivers.Contains(headerText))
                                {
                                    headerText = path;
                                }
                            }
                        }
                        // bLocalHeaderChangeFromListing is true only while this method sets
                        // LeftHeader.Text and its icon, so other code can tell that this header
                        // change came from a listing.
                        bLocalHeaderChangeFromListing = true;
                        LeftHeader.Text = headerText;
                        UpdateLeftComboboxIcon(headerText);
                        bLocalHeaderChangeFromListing = false;
                    }

                    // A new collection is assigned rather than refilled, so the setter's change
                    // notification rebinds the grid. The selection is cleared, which resets the
                    // selection messages and buttons through SelectionChanged. The Wait cursor is
                    // dropped only if it is still the override, so another cursor set in the
                    // meantime is kept.
                    LeftFolderList.Clear();
                    LeftFolderList = new ObservableCollection<FolderItem>(LocalFileFoldersDetails);
                    LeftFolderListing.SelectedItem = null;
                    if (Mouse.OverrideCursor == Cursors.Wait)
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }));
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    // Singular and plural resource texts are chosen per count. For example, 3
                    // folders and 1 file give "3 " + Text_Folders + ", 1 " + Text_File. Files
                    // alone give only the file part, and an empty listing gives
                    // Text_NoFilesorFolders.
                    if (Foldercount > 0)
                    {
                        string foldercountMsg = Foldercount > 1 ? ObbeZa.Properties.strings.Text_Folders : ObbeZa.Properties.strings.Text_Folder;

                        if (FileCount > 0)
                        {
                            string filecountMsg = FileCount > 1 ? ObbeZa.Properties.strings.Text_Files : ObbeZa.Properties.strings.Text_File;
                            LocalItemsCountMsg = Foldercount.ToString() + " " + foldercountMsg + ", " + FileCount.ToString() + " " + filecountMsg;
                        }
                        else
                        {
                            LocalItemsCountMsg = Foldercount.ToString() + " " + foldercountMsg;
                        }
                    }
                    else if (FileCount > 0)
                    {
                        string filecountMsg = FileCount > 1 ? ObbeZa.Properties.strings.Text_Files : ObbeZa.Properties.strings.Text_File;
                        LocalItemsCountMsg = FileCount.ToString() + " " + filecountMsg;
                    }
                    else
                    {
                        LocalItemsCountMsg = ObbeZa.Properties.strings.Text_NoFilesorFolders;
                    }
                }));

                IsRenameCallMultipletime = false;
                // Callers that move through history pass false, so going back does not push the
                // same path again.
                if (bUpdatePreviousPath)
                {
                    UpdatePreviousPathToLocalQueue(path);
                }

                // Every successful listing, including "Computer", becomes the folder
                // PopulateLocalListing reopens next time.
                SaveLocalDirectory(path);
                // In the Computer view, the combobox is refilled from the list that was just
                // bound.
                if (path == "Computer")
                {

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        AddLocalRootFoldersToComboBox();
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalFilesFolderListing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds one FolderItem per drive reported by DriveInfo, skipping CD-ROM drives. Each item
        /// uses the shell display name as its label and the root, such as "C:\", as its path.
        /// Because the try block wraps the whole loop, an exception stops at the failing drive and
        /// keeps the drives already added.
        /// </summary>
        private void EnumerateLocalDrives(ref List<FolderItem> LocalDrivers)
        {
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType != DriveType.CDRom)
                    {
                        string driveName = drive.Name;
                        string driveType = drive.DriveType.ToString();
                        string displayDrive = GetSystemDriveDisplayName(driveName);
                        FolderItem FolderInfo = new FolderItem();
                        FolderInfo.Folder = displayDrive;
                        FolderInfo.Path = driveName;
                        FolderInfo.isFolder = true;
                        FolderInfo.Image = GetLocalFileImage(driveName, 4, driveType);
                        LocalDrivers.Add(FolderInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateLocalDrives : " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the shell for the drive's display name. SHGFI_USEFILEATTRIBUTES makes SHGetFileInfo
        /// use the given attributes instead of reading the drive; 0x10 is FILE_ATTRIBUTE_DIRECTORY.
        /// It returns null if the call throws.
        /// </summary>
        public static string GetSystemDriveDisplayName(string driveRoot)
        {
            try
            {
                SHFILEINFO shinfo = new SHFILEINFO();
                const uint SHGFI_DISPLAYNAME = 0x000000200;
                const uint SHGFI_USEFILEATTRIBUTES = 0x00000010;

                uint flags = SHGFI_DISPLAYNAME | SHGFI_USEFILEATTRIBUTES;

                SHGetFileInfo(driveRoot, 0x10, ref shinfo, (uint)Marshal.SizeOf(shinfo), flags);
                return shinfo.szDisplayName;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Adds the Desktop, Documents, Downloads, Music, Pictures and Videos folders, in that
        /// order. Each one is added only if its directory exists. Every folder has its own try
        /// block, so a failure is logged with its name and path and the remaining folders are still
        /// tried.
        /// </summary>
        private void EnumerateLocalShortcuts(ref List<FolderItem> LocalShortcuts)
        {
            try
            {
                string path = string.Empty;
                string FolderName = string.Empty;
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    FolderName = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(path))
                    {
                        FolderItem localDesktop = new FolderItem();
                        localDesktop.Folder = FolderName;
                        localDesktop.isFolder = true;

                        localDesktop.Path = path;
                        localDesktop.Image = GetLocalSpecialFolderIcon(FolderName, path);
                        localDesktop.ModifiedDate = File.GetLastWriteTime(localDesktop.Path).ToString();
                        LocalShortcuts.Add(localDesktop);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + FolderName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Desktop Shortcut exception: " + ex.Message);
                }
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    FolderName = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(path))
                    {
                        FolderItem localMyDocument = new FolderItem();
                        localMyDocument.Folder = FolderName;
                        localMyDocument.isFolder = true;

                        localMyDocument.Path = path;
                        localMyDocument.Image = GetLocalSpecialFolderIcon(FolderName, path);
                        localMyDocument.ModifiedDate = File.GetLastWriteTime(localMyDocument.Path).ToString();
                        LocalShortcuts.Add(localMyDocument);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + FolderName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Documents Shortcut exception: " + ex.Message);

                }
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // Downloads is built as UserProfile + "Downloads" with a fixed label, so it is
                    // found only when it sits directly under the profile folder.
                    path = System.IO.Path.Combine(path, "Downloads");
                    FolderName = "Downloads";
                    if (Directory.Exists(path))
                    {
                        FolderItem localDownloadFolder = new FolderItem();
                        localDownloadFolder.Folder = FolderName;
                        localDownloadFolder.isFolder = true;

                        localDownloadFolder.Path = path;
                        localDownloadFolder.Image = GetLocalSpecialFolderIcon(FolderName, path);
                        localDownloadFolder.ModifiedDate = File.GetLastWriteTime(localDownloadFolder.Path).ToString();
                        LocalShortcuts.Add(localDownloadFolder);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + FolderName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Downloads Shortcut exception: " + ex.Message);
                }
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    FolderName = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(path))
                    {
                        FolderItem localMusicFolder = new FolderItem();
                        localMusicFolder.Folder = FolderName;
                        localMusicFolder.isFolder = true;

                        localMusicFolder.Path = path;
                        localMusicFolder.Image = GetLocalSpecialFolderIcon(FolderName, path);
                        localMusicFolder.ModifiedDate = File.GetLastWriteTime(localMusicFolder.Path).ToString();
                        LocalShortcuts.Add(localMusicFolder);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + FolderName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Music Shortcut exception: " + ex.Message);
                }
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    FolderName = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(path))
                    {
                        FolderItem localPictureFolder = new FolderItem();
                        localPictureFolder.Folder = FolderName;
                        localPictureFolder.isFolder = true;

                        localPictureFolder.Path = path;
                        localPictureFolder.Image = GetLocalSpecialFolderIcon(FolderName, path);
                        localPictureFolder.ModifiedDate = File.GetLastWriteTime(localPictureFolder.Path).ToString();
                        LocalShortcuts.Add(localPictureFolder);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + FolderName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Pictures Shortcut exception: " + ex.Message);
                }
                try
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    FolderName = path.TrimEnd(new char[] { '\\' }).Substring(path.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(path))
                    {
                        FolderItem localVideosFolder = new FolderItem();
                        localVideosFolder.Folder = FolderName;
                        localVideosFolder.isFolder = true;

                        localVideosFolder.Path = path;
                        localVideosFolder.Image = GetLocalSpecialFolderIcon(FolderName, path);
                        localVideosFolder.ModifiedDate = File.GetLastWriteTime(localVideosFolder.Path).ToString();
                        LocalShortcuts.Add(localVideosFolder);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + FolderName + " Path: " + path);
                    RPCFTLog.WriteLogFile("Videos Shortcut exception: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateLocalShortcuts : " + ex.ToString());
            }
        }

        /// <summary>
        /// Lists one directory with FindFirstFileW/FindNextFile. The FolderItems go into separate
        /// folder and file lists, which are appended folders first to the caller's list. The ref
        /// list is then replaced by a filtered copy that drops .rpctemp entries. Entries found
        /// before an exception are still returned.
        /// </summary>
        private void EnumerateLocalFolder(string path, ref List<FolderItem> LocalFileFoldersDetails)
        {
            List<FolderItem> FilesDetailsList = new List<FolderItem>();
            List<FolderItem> FolderdetailsList = new List<FolderItem>();
            IntPtr invalidHandleValue = new IntPtr(-1);
            WIN32_FIND_DATAW findFileData;
            IntPtr fileHandle = invalidHandleValue;
            try
            {
                var normalizedPath = ObbeZa.CommonEnum.GetInstance.NormalizeFilePath(path);
                // The search pattern appends "*" or "\*" so that every entry inside the normalized
                // path is enumerated. The item paths are still built from the path as given.
                fileHandle = FindFirstFileW(normalizedPath + (normalizedPath.EndsWith("\\") ? "*" : "\\*"), out findFileData);
                if (fileHandle != invalidHandleValue)
                {
                    do
                    {
                        if (findFileData.cFileName != "." &&
                            findFileData.cFileName != "..")
                        {
                            // "." and ".." are skipped. FilePath always has exactly one separator
                            // between the folder and the entry name.
                            string FilePath = path + (path.EndsWith("\\") ? "" : "\\") + findFileData.cFileName;
                            FolderItem FolderInfo = new FolderItem();
                            if ((findFileData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                FolderInfo.Folder = findFileData.cFileName;
                                FolderInfo.Path = FilePath;
                                FolderInfo.isFolder = true;
                                FolderInfo.Image = GetLocalFileImage(FolderInfo.DisplayName, 1);
                                // FILETIME halves are joined as high << 32 plus low. Low is cast
                                // to uint so a value with its top bit set is not sign-extended
                                // before the addition.
                                long fileDate = findFileData.ftLastWriteTime.dwHighDateTime;
                                fileDate = fileDate << 32;
                                FolderInfo.ModifiedDate = DateTime.FromFileTime((long)(fileDate + (uint)findFileData.ftLastWriteTime.dwLowDateTime)).ToString();
                                FolderdetailsList.Add(FolderInfo);
                            }
                            else
                            {
                                FolderInfo.Folder = findFileData.cFileName;
                                FolderInfo.Path = FilePath;
                                FolderInfo.isFolder = false;
                                FolderInfo.Image = GetLocalFileImage(findFileData.cFileName, 0);
                                // The size is rebuilt from the two 32-bit halves. A negative low
                                // word is corrected by adding 2^32, so low -1 becomes 4294967295.
                                // Each high unit adds 4294967296, so high 1 with low 0 gives
                                // 4294967296 bytes.
                                long size = findFileData.nFileSizeLow;
                                if (findFileData.nFileSizeLow < 0) size += 4294967296;
                                if (findFileData.nFileSizeHigh > 0) size += findFileData.nFileSizeHigh * 4294967296;
                                FolderInfo.Size = size.ToString();
                                FolderInfo.SizeInBytes = size;
                                long fileDate = findFileData.ftLastWriteTime.dwHighDateTime;
                                fileDate = fileDate << 32;
                                FolderInfo.ModifiedDate = DateTime.FromFileTime((long)(fileDate + (uint)findFileData.ftLastWriteTime.dwLowDateTime)).ToString();
                                FilesDetailsList.Add(FolderInfo);
                            }
                        }
                    }
                    while (FindNextFile(fileHandle, out findFileData));
                }
                else
                {
                    // An invalid search handle is reported both in the progress bar and in the
                    // multiple-transfer log, and the result is left empty.
                    UpdateProgress(ObbeZa.Properties.strings.String_Donothavepermissiontoaccess + " : " + path, 0);
                    UpdateMultipleTransferLogsUI("Access denied for folder path " + path);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EnumerateLocalFolder : " + ex.ToString());

            }
            finally
            {
                // The find handle is closed whether enumeration finished or threw, but only if
                // FindFirstFileW returned a valid handle.
                if (fileHandle != invalidHandleValue)
                    FindClose(fileHandle);
            }
            LocalFileFoldersDetails.AddRange(FolderdetailsList);
            LocalFileFoldersDetails.AddRange(FilesDetailsList);
            // The pattern is not anchored and its dot matches any character. Any name containing a
            // character followed by "rpctemp" is therefore dropped, for example "a.rpctemp" or
            // "a.rpctemp.txt".
            Regex rx = new Regex(".rpctemp", RegexOptions.Compiled);
            LocalFileFoldersDetails = LocalFileFoldersDetails.Where(x => !IsFileRPCTemp(x.Folder, rx)).ToList();
        }

        // return true if file is created by RPC and with extension .rpctemp
        private bool IsFileRPCTemp(string filename, Regex rx)
        {
            // This is true when the regex matches anywhere in the file name.
            if (rx.IsMatch(filename))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the current left path in HostDesc.ini under FTLocalPath and App.hostMacID, the
        /// pair PopulateLocalListing reads. A failed write is only logged.
        /// </summary>
        private void SaveLocalDirectory(string sLocalPath)
        {
            try
            {
                IniFileForUnicode iniFileForUnicode = new IniFileForUnicode("HostDesc.ini");
                iniFileForUnicode.WriteUnicode("FTLocalPath", sLocalPath, App.hostMacID, null);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SaveLocalDirectory : " + ex.ToString());
            }
        }
        #endregion Left Panel


    }
}
