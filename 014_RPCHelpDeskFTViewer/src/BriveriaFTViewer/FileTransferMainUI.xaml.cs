/*
 * Handles the two folder grids of the transfer window: it sizes their name columns, sorts them
 * with folders and files kept in separate groups, and, for the left grid, creates new folders,
 * renames items in place and moves focus to a cell. A new folder is created on disk and appended
 * to the grid. The grid is then re-sorted by calling DataGrid_Sorting with the column's
 * SortDirection cleared, so the last direction is reused, and the new row is put into edit mode.
 * Pressing Enter or moving focus away ends the edit and calls LocalRename. LocalRename moves the
 * item on disk, reloads the listing and selects the item again. These steps share
 * LeftCurrentContextItem, the last sorted column and direction, and the flags isEnterpressed,
 * anyWhereClick and _isFolderInRename, so the order of calls matters.
 */
using Etier.IconHelper;
using GongSolutions.Wpf.DragDrop;
//using Microsoft.Communications.Connections;
using Microsoft.Win32;
//using RPCFTViewer.ClipZilla;
using ObbeZa.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Sockets;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Policy;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.UI;
using System.Dynamic;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;


namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, INotifyPropertyChanged, IDropTarget, IDragSource
    {
        /// <summary>
        /// Gives the first column 40% of the left grid's width, or 60% when the window is
        /// maximized. For example, a 500-wide grid gets a 200-wide name column, and a maximized
        /// 1000-wide grid gets 600. The width is applied only once the grid has at least three
        /// columns, and it is also stored in LeftNamecoulmwidth.
        /// </summary>
        private void LeftFolderListing_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double gridWith = this.LeftFolderListing.ActualWidth;
            double namedColWidth = gridWith * 0.4;
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                namedColWidth = gridWith * 0.6;
            }

            // Before the columns are generated, the width is neither applied nor stored.
            if (this.LeftFolderListing.Columns.Count >= 3)
            {
                this.LeftFolderListing.Columns[0].Width = namedColWidth;
                LeftNamecoulmwidth = namedColWidth;
            }
        }

        /// <summary>
        /// Same sizing rule as the left grid, applied to the right grid; the result is stored in
        /// RightNamecoulmnwidth.
        /// </summary>
        private void RightFolderListing_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            double gridWith = this.RightFolderListing.ActualWidth;
            double namedColWidth = gridWith * 0.4;
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                namedColWidth = gridWith * 0.6;
            }

            if (this.RightFolderListing.Columns.Count >= 3)
            {
                this.RightFolderListing.Columns[0].Width = namedColWidth;
                RightNamecoulmnwidth = namedColWidth;
            }
        }

        /// <summary>
        /// Custom sort for the left grid. It rebuilds LeftFolderList in the new order, binds the
        /// sender grid to it, and restores the selection from the shared drag history. Any
        /// exception is swallowed, so a failed sort leaves the old order on screen.
        /// </summary>
        public void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {

                // Clicking toggles the order: an Ascending column becomes Descending, and a
                // Descending column becomes Ascending.
                ListSortDirection direction = (e.Column.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                // A null SortDirection means the column has never been sorted, or a caller cleared
                // it to ask for a re-sort. In that case the last direction is reused instead of
                // toggling, which keeps the order the user chose after a folder is created or
                // renamed.
                if (e.Column.SortDirection == null)
                {
                    direction = _lastSortDirection;
                }
                //Tells the Data Grid the sorting has been handled
                e.Handled = true;
                // Folders and files are ordered separately so the two groups never mix. Both
                // queries read the LeftFolderList instance present at this point, before it is
                // replaced below.
                IEnumerable<FolderItem> folders = LeftFolderList.Where(item => item._isFolder);
                IEnumerable<FolderItem> files = LeftFolderList.Where(item => !item._isFolder);
                // The column is chosen by its trimmed header text. Only "Size", "Name" and "Date
                // Modified" are sorted.
                switch (e.Column.Header.ToString().Trim())
                {
                    case "Size":
                        // Sizes are compared as numbers through ParseFileSize. Any size text that
                        // does not parse counts as 0, so such entries sort together.
                        var folderssorted1 = (direction == ListSortDirection.Ascending)
                                    ? folders.OrderBy(item => ParseFileSize(item.Size))
                                    : folders.OrderByDescending(item => ParseFileSize(item.Size));
                        var filessorted1 = (direction == ListSortDirection.Ascending)
                                     ? files.OrderBy(item => ParseFileSize(item.Size))
                                     : files.OrderByDescending(item => ParseFileSize(item.Size));
                        // Ascending puts folders first and then files. Descending puts files
                        // first, so the whole list reads as the exact reverse of the ascending
                        // order.
                        IEnumerable<FolderItem> sortedItem1 = (direction == ListSortDirection.Ascending)
                                ? folderssorted1.Concat(filessorted1)
                                : filessorted1.Concat(folderssorted1);

                        // The ObservableCollection constructor runs the lazy queries before
                        // LeftFolderList is reassigned, so the sort still reads the old items.
                        LeftFolderList = new ObservableCollection<FolderItem>(sortedItem1);
                        IList templist1 = LeftFolderListing.SelectedItems;
                        (sender as DataGrid).ItemsSource = LeftFolderList;
                        // Storing the direction on the column shows the header arrow and gives the
                        // next click something to toggle from.
                        e.Column.SortDirection = direction;

                        // Remembered so that new-folder creation and rename can re-apply this sort
                        // later.
                        _lastSortedColumn = e.Column;
                        _lastSortDirection = direction;
                        // Clears the selection and then re-selects the items held in
                        // SharedResources.GlobalDragSelectHistory against the new collection.
                        LeftFolderListing.UnselectAll();
                        foreach (Object o in SharedResources.GlobalDragSelectHistory)
                        {
                            LeftFolderListing.SelectedItems.Add(o);
                        }
                        break;
                    // Names are ordered with the default string comparer. Folders and files are
                    // still grouped as in the Size case.
                    case "Name":
                        var folderssorted2 = (direction == ListSortDirection.Ascending)
                                    ? folders.OrderBy(item => item._displayName)
                                    : folders.OrderByDescending(item => item._displayName);
                        var filessorted2 = (direction == ListSortDirection.Ascending)
                                     ? files.OrderBy(item => item._displayName)
                                     : files.OrderByDescending(item => item._displayName);
                        IEnumerable<FolderItem> sortedItem2 = (direction == ListSortDirection.Ascending)
                                ? folderssorted2.Concat(filessorted2)
                                : filessorted2.Concat(folderssorted2);


                        LeftFolderList = new ObservableCollection<FolderItem>(sortedItem2);
                        IList templist2 = LeftFolderListing.SelectedItems;
                        (sender as DataGrid).ItemsSource = LeftFolderList;
                        e.Column.SortDirection = direction;

                        _lastSortedColumn = e.Column;
                        _lastSortDirection = direction;
                        LeftFolderListing.UnselectAll();
                        foreach (Object o in SharedResources.GlobalDragSelectHistory)
                        {
                            LeftFolderListing.SelectedItems.Add(o);
                        }
                        break;
                    // Dates are ordered by ModifiedDateSort and not by the displayed date text.
                    case "Date Modified":
                        var folderssorted3 = (direction == ListSortDirection.Ascending)
                                    ? folders.OrderBy(item => item.ModifiedDateSort)
                                    : folders.OrderByDescending(item => item.ModifiedDateSort);
                        var filessorted3 = (direction == ListSortDirection.Ascending)
                                     ? files.OrderBy(item => item.ModifiedDateSort)
                                     : files.OrderByDescending(item => item.ModifiedDateSort);
                        IEnumerable<FolderItem> sortedItem3 = (direction == ListSortDirection.Ascending)
                                ? folderssorted3.Concat(filessorted3)
                                : filessorted3.Concat(folderssorted3);

                        LeftFolderList = new ObservableCollection<FolderItem>(sortedItem3);
                        IList templist3 = LeftFolderListing.SelectedItems;
                        (sender as DataGrid).ItemsSource = LeftFolderList;
                        e.Column.SortDirection = direction;

                        _lastSortedColumn = e.Column;
                        _lastSortDirection = direction;
                        LeftFolderListing.UnselectAll();
                        foreach (Object o in SharedResources.GlobalDragSelectHistory)
                        {
                            LeftFolderListing.SelectedItems.Add(o);
                        }
                        break;
                }

            }
            catch (Exception)
            {
            }



        }

        /// <summary>
        /// Returns the size only when the whole string is a plain integer, and 0 otherwise. For
        /// example, "1024" gives 1024, while "1 KB", an empty string or null all give 0.
        /// </summary>
        private long ParseFileSize(string size)
        {
            if (long.TryParse(size, out long result))
            {
                return result;
            }
            return 0;

        }

        /// <summary>
        /// Mirror of DataGrid_Sorting for the right grid. It uses RightFolderList and its own last
        /// column and direction, so the two grids keep their sort state apart.
        /// </summary>
        private void RightFolderListing_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {

                // Toggles the order exactly as in the left grid. A cleared SortDirection falls
                // back to _RightlastSortDirection.
                ListSortDirection direction = (e.Column.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
                if (e.Column.SortDirection == null)
                {
                    direction = _RightlastSortDirection;
                }
                //Tells the Data Grid the sorting has been handled
                e.Handled = true;
                // Splits the items into folders and files, evaluated against the current
                // RightFolderList.
                IEnumerable<FolderItem> folders = RightFolderList.Where(item => item._isFolder);
                IEnumerable<FolderItem> files = RightFolderList.Where(item => !item._isFolder);
                // Uses the same header names as the left grid; any other header is handled without
                // being sorted.
                switch (e.Column.Header.ToString().Trim())
                {
                    case "Size":
                        var folderssorted1 = (direction == ListSortDirection.Ascending)
                                    ? folders.OrderBy(item => ParseFileSize(item.Size))
                                    : folders.OrderByDescending(item => ParseFileSize(item.Size));
                        var filessorted1 = (direction == ListSortDirection.Ascending)
                                     ? files.OrderBy(item => ParseFileSize(item.Size))
                                     : files.OrderByDescending(item => ParseFileSize(item.Size));
                        // Folders come first when ascending and files come first when descending,
                        // which gives a full reversal.
                        IEnumerable<FolderItem> sortedItem1 = (direction == ListSortDirection.Ascending)
                                ? folderssorted1.Concat(filessorted1)
                                : filessorted1.Concat(folderssorted1);

                        // Replaces the right list with the sorted copy and binds the grid to it.
                        RightFolderList = new ObservableCollection<FolderItem>(sortedItem1);
                        (sender as DataGrid).ItemsSource = RightFolderList;
                        e.Column.SortDirection = direction;

                        _RightlastSortedColumn = e.Column;
                        _RightlastSortDirection = direction;
                        // Rebuilds the selection from the shared drag-selection history after the
                        // grid is rebound.
                        RightFolderListing.UnselectAll();
                        foreach (Object o in SharedResources.GlobalDragSelectHistory)
                        {
                            RightFolderListing.SelectedItems.Add(o);
                        }

                        break;
                    case "Name":
                        var folderssorted2 = (direction == ListSortDirection.Ascending)
                                    ? folders.OrderBy(item => item._displayName)
                                    : folders.OrderByDescending(item => item._displayName);
                        var filessorted2 = (direction == ListSortDirection.Ascending)
                                     ? files.OrderBy(item => item._displayName)
                                     : files.OrderByDescending(item => item._displayName);
                        IEnumerable<FolderItem> sortedItem2 = (direction == ListSortDirection.Ascending)
                                ? folderssorted2.Concat(filessorted2)
                                : filessorted2.Concat(folderssorted2);


                        // Name order for the right grid, built from the same folder-then-file
                        // grouping.
                        RightFolderList = new ObservableCollection<FolderItem>(sortedItem2);
                        (sender as DataGrid).ItemsSource = RightFolderList;
                        e.Column.SortDirection = direction;

                        _RightlastSortedColumn = e.Column;
                        _RightlastSortDirection = direction;
                        RightFolderListing.UnselectAll();
                        foreach (Object o in SharedResources.GlobalDragSelectHistory)
                        {
                            RightFolderListing.SelectedItems.Add(o);
                        }

                        break;
                    case "Date Modified":
                        var folderssorted3 = (direction == ListSortDirection.Ascending)
                                    ? folders.OrderBy(item => item.ModifiedDateSort)
                                    : folders.OrderByDescending(item => item.ModifiedDateSort);
                        var filessorted3 = (direction == ListSortDirection.Ascending)
                                     ? files.OrderBy(item => item.ModifiedDateSort)
                                     : files.OrderByDescending(item => item.ModifiedDateSort);
                        IEnumerable<FolderItem> sortedItem3 = (direction == ListSortDirection.Ascending)
                                ? folderssorted3.Concat(filessorted3)
                                : filessorted3.Concat(folderssorted3);

                        // Date order for the right grid, keyed on ModifiedDateSort.
                        RightFolderList = new ObservableCollection<FolderItem>(sortedItem3);

                        (sender as DataGrid).ItemsSource = RightFolderList;
                        e.Column.SortDirection = direction;

                        _RightlastSortedColumn = e.Column;
                        _RightlastSortDirection = direction;
                        RightFolderListing.UnselectAll();
                        foreach (Object o in SharedResources.GlobalDragSelectHistory)
                        {
                            RightFolderListing.SelectedItems.Add(o);
                        }

                        break;
                }

            }
            catch (Exception)
            {
            }



        }





        /// <summary>
        /// Records the width of the left-grid cell that raised the event and sets
        /// iscellSizechanged. Any sender that is not a DataGridCell is ignored.
        /// </summary>
        private void LeftCell_SizedChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGridCell)
            {
                LeftNamecoulmwidth = ((System.Windows.Controls.DataGridCell)(sender)).ActualWidth;
                this.iscellSizechanged = true;
            }
        }
        /// <summary>
        /// Same as LeftCell_SizedChanged, but stores the width in RightNamecoulmnwidth. Both
        /// handlers set the same iscellSizechanged flag.
        /// </summary>
        private void RightCell_SizedChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGridCell)
            {
                RightNamecoulmnwidth = ((System.Windows.Controls.DataGridCell)(sender)).ActualWidth;
                this.iscellSizechanged = true;
            }
        }


        /// <summary>
        /// Context-menu "new folder" for the left grid. It picks a parent directory, creates the
        /// folder, re-sorts the grid, selects the new row and opens it for renaming. A wait cursor
        /// is shown until the arrow is restored on every path.
        /// </summary>
        private void LeftNewFolder_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                String parentDirectory = String.Empty;
                if (LeftCurrentContextItem != null)
                {
                    // A selected folder gives its own containing directory, not the folder itself.
                    // The text is cut just after the last separator, so "C:\Data\Reports" yields
                    // "C:\Data\".
                    if (LeftCurrentContextItem.isFolder == true)
                    {
                        string currentPath = LeftCurrentContextItem.Path;
                        parentDirectory = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    }
                    else
                    {
                        // With a file selected, or nothing selected, the directory shown in
                        // LeftHeader is used.
                        parentDirectory = LeftHeader.Text.ToString();
                    }
                }
                else
                {
                    parentDirectory = LeftHeader.Text.ToString();
                }

                // With no directory to work in there is nothing to create. The cursor is reset
                // here because this return skips the reset at the end of the method.
                if (String.IsNullOrEmpty(parentDirectory))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    return;
                }

                FolderItem newFolder = CreateNewDirectory(parentDirectory);
                if (newFolder != null)
                {
                    // Check if the list is sorted or not
                    if (_lastSortedColumn != null)
                    {
                        // Clearing SortDirection makes DataGrid_Sorting reuse _lastSortDirection.
                        // This puts the appended folder in its sorted place without flipping the
                        // order.
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                    // The new row is selected, scrolled into view and laid out so its cell exists
                    // before edit mode is requested.
                    LeftFolderListing.SelectedItem = LeftCurrentContextItem = newFolder;
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    LeftFolderListing.UpdateLayout();
                    // When edit mode cannot start because no cell is selected, the left source
                    // path is listed again instead.
                    if (!SetCurrentItemInEditMode(true, sender))
                    {

                        LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);


                    }
                    // The success message is shown whether or not the row could be put into edit
                    // mode.
                    UpdateProgress(ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newFolder.Path, 0);
                }
            }
            catch (Exception ex)
            {
                UpdateProgress(ObbeZa.Properties.strings.Text_Foldercreationfailed, 0);
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        /// <summary>
        /// Creates a uniquely named folder under parentFolder and appends it to the left grid. It
        /// returns the new FolderItem, or null when the parent does not exist or creation fails.
        /// </summary>
        private FolderItem CreateNewDirectory(String parentFolder)
        {
            string newDirect = ObbeZa.Properties.strings.String_NewFolder;


            string newDirectoryName = newDirect;
            string newPath = newDirectoryName;
            string trace = string.Empty;
            try
            {
                // trace receives diagnostic text from the path helper; it is logged only when
                // creation fails.
                var status = LongFilePathHandler.LongPathFileStatus(parentFolder, out trace);
                if (status == PathStatus.DoesNotExist) //if the parent directory is deleted/inaccessible/null/no instance, etc
                {
                    return null;
                }
                // Starts with the localized base name. If it is taken, the loop tries the base
                // name followed by 1, 2 and so on.
                newPath = System.IO.Path.Combine(parentFolder, newDirect);
                status = LongFilePathHandler.LongPathFileStatus(newPath, out trace);
                int i = 1;
                // Verify if the the folder exists with the provided new folder name 
                while (status == PathStatus.DirectoryExists)
                {
                    newDirectoryName = string.Format("{0} {1}", newDirect, i);
                    // Change the folder name to be created accordingly, if it exists.
                    newPath = System.IO.Path.Combine(parentFolder, newDirectoryName);
                    status = LongFilePathHandler.LongPathFileStatus(newPath, out trace);
                    i++;
                }



                // On failure the user gets three reports: a progress line, a transfer-log entry
                // and a small message box. The method then returns null so callers skip selection
                // and edit mode.
                if (!LongFilePathHandler.CreateLongPathDirectories(newPath, out trace))
                {

                    RPCFTLog.WriteLogFile("Exeception in CreateNewDirectory  " + trace);
                    UpdateProgress(ObbeZa.Properties.strings.Text_Thefolder + "  \"" + newPath + "\" " + ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied, 0);
                    UpdateMultipleTransferLogsUI("Folder path " + newPath + " could not be created");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not create the folder", 1);

                    return null;
                }
                else
                {
                    // The item is built by hand, with the closed-folder small icon and the current
                    // local time as text, so the grid can show it before any reload.
                    FolderItem item = new FolderItem();

                    item.Folder = newDirectoryName;
                    item.isFolder = true;

                    item.Path = newPath;



                    item.Image = IconReader.GetFolderIcon(item.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                    item.ModifiedDate = DateTime.Now.ToString();

                    // The grid's current items are copied into a new collection with the new
                    // folder appended at the end. The grid is rebound to that collection, while
                    // LeftFolderList itself is not changed here.
                    ObservableCollection<FolderItem> folders = new ObservableCollection<FolderItem>();
                    foreach (object folderItem in LeftFolderListing.Items)
                    {
                        folders.Add(folderItem as FolderItem);
                    }
                    folders.Add(item);

                    LeftFolderListing.ItemsSource = folders;
                    UpdateMultipleTransferLogsUI("Folder path " + newPath + " created");
                    return item;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exeception in CreateNewDirectory  " + ex.ToString());
                UpdateProgress(ObbeZa.Properties.strings.Text_Thefolder + "  \"" + newPath + "\" " + ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied, 0);
                UpdateMultipleTransferLogsUI("Folder path " + newPath + " could not be created");
                CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not create the folder", 1);
            }


            return null;

        }

        /// <summary>
        /// Toolbar "new folder" button. It works like LeftNewFolder_Click, but always creates
        /// inside the directory shown in LeftHeader, whatever is selected.
        /// </summary>
        private void LeftTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                string parentDirectory = LeftHeader.Text;
                if (String.IsNullOrEmpty(parentDirectory))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    return;
                }

                FolderItem newItem = CreateNewDirectory(parentDirectory);
                if (newItem != null)
                {
                    //To Sort the currently sorting column:
                    if (_lastSortedColumn != null)
                    {
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }
                    // Unlike the context-menu path, LeftCurrentContextItem is not set here.
                    // SetCurrentItemInEditMode takes it from the selection.
                    LeftFolderListing.SelectedItem = newItem;
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    LeftFolderListing.UpdateLayout();

                    if (!SetCurrentItemInEditMode(true, sender))
                    {
                        LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);

                    }
                    UpdateProgress(ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newItem.Path, 0);
                }
            }
            catch (Exception ex)
            {
                UpdateProgress(ObbeZa.Properties.strings.Text_Foldercreationfailed, 0);
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + ex.ToString());
            }

            Mouse.OverrideCursor = Cursors.Arrow;



        }


        /// <summary>
        /// Puts the left grid's first selected cell into edit mode and sets LeftCurrentContextItem
        /// from the selection. It returns false, and does nothing, when no cell is selected.
        /// </summary>
        private bool SetCurrentItemInEditMode(bool EditMode, Object sender)
        {
            bool ret = false;
            if (LeftFolderListing.SelectedCells.Count > 0)
            {
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;

                DataGridCellInfo currentCellInfo = LeftFolderListing.SelectedCells[0];
                // BeginEdit acts on the grid's current cell, so the current cell is first moved to
                // the row and column of the selected cell.
                int currentRowIndex = LeftFolderListing.Items.IndexOf(currentCellInfo.Item);
                int currentColIndex = currentCellInfo.Column.DisplayIndex;
                LeftFolderListing.CurrentCell = new DataGridCellInfo(LeftFolderListing.Items[currentRowIndex], LeftFolderListing.Columns[currentColIndex]);


                LeftFolderListing.BeginEdit();

                ret = true;
                // Marks that a rename is in progress.
                _isFolderInRename = true;
            }
            return ret;



        }

        private void LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows a hand over the button unless the window's cursor is the wait cursor.
        /// </summary>
        private void LeftTopPanelCreateNewFolderBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Restores the arrow on leaving, again leaving a wait cursor alone.
        /// </summary>
        private void LeftTopPanelCreateNewFolderBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Key handler for the inline name editor. Any key flags the edit as manual. Enter commits
        /// the rename at once and then re-applies the last sort.
        /// </summary>
        private void EditableTextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                LeftEdit = true;
                IsManualKeyBoardFocus = true;
                if (e.Key == Key.Return)
                {
                    // Setting isEnterpressed before the rename stops the focus loss caused by
                    // CommitEdit and Focus below from renaming a second time.
                    isEnterpressed = true;
                    LeftEdit = false;
                    LocalRename(sender);
                    IsManualKeyBoardFocus = false;
                    LeftCurrentCellEditMode = false;
                    _isFolderInRename = false;

                    LeftFolderListing.CommitEdit();
                    LeftFolderListing.Focus();
                    // Check if the list is sorted or not
                    if (_lastSortedColumn != null)
                    {
                        // Re-sorts in the last direction so the renamed item moves to its sorted
                        // position.
                        _lastSortedColumn.SortDirection = null;
                        DataGrid_Sorting(LeftFolderListing, new DataGridSortingEventArgs(_lastSortedColumn));
                    }

                }
                else
                {
                    // Any other key clears the flag, so a later loss of focus will perform the
                    // rename.
                    isEnterpressed = false;
                }
            }
            catch (Exception ex)
            {

                RPCFTLog.WriteLogFile("E @ EditableTextBlock_KeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Renames when the editor loses focus, unless Enter already did it or
        /// IsRenameCallMultipletime is set. Edit mode is cleared in either case.
        /// </summary>
        private void EditableTextBlock_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (IsRenameCallMultipletime == false && this.isEnterpressed == false)
                {
                    // anyWhereClick is true only while this call runs. It tells LocalRename not to
                    // show the empty-name message when the user simply clicks elsewhere.
                    anyWhereClick = true;
                    LocalRename(sender);
                    anyWhereClick = false;
                }
                LeftCurrentCellEditMode = false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ EditableTextBlock_LostKeyboardFocus_1 : " + ex.ToString());
            }
        }
        /// <summary>
        /// Applies the typed name to LeftCurrentContextItem on disk. It then reloads the left
        /// listing and selects either the renamed item or the original one. Failures are logged and
        /// reported to the user, and none escape the method.
        /// </summary>
        private void LocalRename(object sender)
        {
            try
            {
                IsFolderAndFileInEditMode = false;
              
                bool isRenamed = false;
                string sourceDirectory = string.Empty;
                String destinationDirectory = string.Empty;
                bool chkFileModified = false;
                string newName = "";
                // The new name comes from the first TextBox named "EditTextBox" found in the
                // grid's visual tree. If none is found, the name stays empty and is handled as an
                // empty name.
                foreach (TextBox txtBlk in this.FindVisualChildren<TextBox>(LeftFolderListing))
                {
                    if (txtBlk.Name == "EditTextBox")
                    {
                        newName = txtBlk.Text;
                       break;
                    }
                }

            
                newName = newName.Trim();
                // Without a context item there is nothing to rename, so the method logs and
                // returns before the cursor reset at the end.
                if (LeftCurrentContextItem == null) { RPCFTLog.WriteLogFile("LeftCurrentContextItem is null @ LocalRename"); return; }
                // chkFileModified controls whether a success message is shown after a rename that
                // actually changed the name.
                if (LeftCurrentContextItem.DisplayName != newName)
                {
                    chkFileModified = true;
                }
                if (LeftCurrentContextItem.isFolder == true)
                {

                    sourceDirectory = LeftCurrentContextItem.Path;
                    sourceDirectory = sourceDirectory.Trim();
                    // The destination keeps the parent path, including its trailing separator, and
                    // swaps the last segment. For example, "C:\Data\Old" renamed to "New" becomes
                    // "C:\Data\New".
                    String parentDirectory = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = parentDirectory + newName;
                    destinationDirectory = destinationDirectory.Trim();

                    try
                    {
                        if (!String.IsNullOrEmpty(newName))
                        {
                            // An unchanged path skips the move, so nothing is reported.
                            if (sourceDirectory != destinationDirectory)
                            {
                                string trace;
                                if (LongFilePathHandler.MoveLongPathDirectory(sourceDirectory, destinationDirectory, out trace))
                                {
                                    isRenamed = true;
                                    UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " renamed to " + destinationDirectory);
                                }
                                else
                                {
                                    // Any false result from the move is reported to the user as a
                                    // name collision at the destination.
                                    IsFolderAndFileInEditMode = false;
                                    RPCFTLog.WriteLogFile("LocalRename Folder Exists : " + destinationDirectory);
                                    UpdateMultipleTransferLogsUI("Folder path " + destinationDirectory + " already exists");
                                    CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + destinationDirectory + "'", 1);
                                }
                            }
                        }
                        else
                        {
                            // An empty name gives an error only for explicit commits, such as
                            // Enter, and not when focus is lost.
                            if (anyWhereClick == false)
                            {

                                RPCFTLog.WriteLogFile("Local Rename Folder Name is Empty");
                                UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                                CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Couldnotrenamethefolder, 1);
                            }

                        }
                        IsFolderAndFileInEditMode = false;
                    }
                    catch (Exception ex)
                    {
                        IsFolderAndFileInEditMode = false;
                        RPCFTLog.WriteLogFile("Exception in LocalRename Folder" + ex.ToString());
                        UpdateMultipleTransferLogsUI("Folder path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Couldnotrenamethefolder, 1);
                    }

                    // The listing is reloaded whatever the outcome, so the grid matches the disk
                    // before the item is looked up again.
                    LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                    try
                    {
                        if (isRenamed == false)
                        {
                            FolderItem templistitem = new FolderItem();
                            // Selects the original path when the rename did not happen. First
                            // throws when no item matches, and the empty catch below leaves the
                            // selection as it is.
                            templistitem = (LeftFolderList.ToList().Cast<FolderItem>().ToList().Where(x => x.Path == sourceDirectory)).First();
                            LeftFolderListing.SelectedItem = LeftCurrentContextItem = templistitem;
                            LeftFolderListing.UpdateLayout();
                            LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);

                        }
                        else
                        {
                            FolderItem templistitem = new FolderItem();
                            // After a successful rename, the item is found again under its new
                            // path and selected.
                            templistitem = (LeftFolderList.ToList().Cast<FolderItem>().ToList().Where(x => x.Path == destinationDirectory)).First();
                            LeftFolderListing.SelectedItem = LeftCurrentContextItem = templistitem;
                            LeftFolderListing.UpdateLayout();
                            LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                            if (chkFileModified == true)
                            {
                                UpdateProgress(ObbeZa.Properties.strings.Text_Successfullyrenamedthefilefolder, 0);
                            }
                            IsFolderAndFileInEditMode = false;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                else
                {
                    // Same flow for a file as for a folder, but using MoveLongPathFile. On success
                    // the selected item's Folder value is also set to the new name.
                    sourceDirectory = LeftCurrentContextItem.Path;
                    sourceDirectory = sourceDirectory.Trim();
                    String parentDirectory = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = parentDirectory + newName;
                    destinationDirectory = destinationDirectory.Trim();

                    try
                    {
                        if (!String.IsNullOrEmpty(newName))
                        {
                            if (sourceDirectory != destinationDirectory)
                            {
                                string trace;
                                if (LongFilePathHandler.MoveLongPathFile(sourceDirectory, destinationDirectory, out trace))
                                {
                                    (LeftFolderListing.SelectedItem as FolderItem).Folder = newName;

                                    isRenamed = true;

                                    UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " renamed to " + destinationDirectory);

                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("LocalRename File Exists : " + destinationDirectory);
                                    UpdateMultipleTransferLogsUI("File path " + destinationDirectory + " already exists");
                                    CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + destinationDirectory + "'", 1);
                                }
                            }

                        }
                        else
                        {
                            if (anyWhereClick == false)
                            {
                                RPCFTLog.WriteLogFile("Local Rename File Name is Empty");
                                UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                                CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Couldnotrenamethefile, 1);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exeception in LocalRename File  " + ex.ToString());
                        UpdateMultipleTransferLogsUI("File path " + sourceDirectory + " could not be renamed to " + destinationDirectory);
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Couldnotrenamethefile, 1);


                    }

                    // Reloads the left listing and then reselects the file under its old or new
                    // path, as in the folder branch.
                    LocalFilesFolderListing(RPCConstants.LeftSourcePath, true, true);
                    try
                    {
                        if (isRenamed == false)
                        {
                            FolderItem templistitem = new FolderItem();
                            templistitem = (LeftFolderList.ToList().Cast<FolderItem>().ToList().Where(x => x.Path == sourceDirectory)).First();
                            LeftFolderListing.SelectedItem = LeftCurrentContextItem = templistitem;
                            LeftFolderListing.UpdateLayout();
                            LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);

                        }
                        else
                        {
                            FolderItem templistitem = new FolderItem();
                            templistitem = (LeftFolderList.ToList().Cast<FolderItem>().ToList().Where(x => x.Path == destinationDirectory)).First();
                            LeftFolderListing.SelectedItem = LeftCurrentContextItem = templistitem;
                            LeftFolderListing.UpdateLayout();
                            LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                            if (chkFileModified == true)
                            {
                                UpdateProgress(ObbeZa.Properties.strings.Text_Successfullyrenamedthefilefolder, 0);
                            }
                            IsFolderAndFileInEditMode = false;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LocalRename : " + ex.ToString());
            }

            // Resets the cursor that the click handlers may have set to wait.
            Mouse.OverrideCursor = Cursors.Arrow;


        }

        /// <summary>
        /// Starts an inline rename of the selected left item. It focuses column 0, the column that
        /// the size handler widens, and then begins editing it.
        /// </summary>
        private void LeftRename_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (LeftFolderListing.SelectedItem != null)
                {
                    LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                    int rowIndex = LeftFolderListing.Items.IndexOf(LeftCurrentContextItem);
                    int colIndex = 0;
                    // The target cell must hold focus before BeginEdit, so that the edit opens in
                    // that cell.
                    SetFocusOnCell(LeftFolderListing, rowIndex, colIndex);
                    LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                    LeftFolderListing.BeginEdit();
                    _isFolderInRename = true;
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LeftRename_Click : " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Scrolls to the row and focuses its cell at columnIndex. Indices out of range, or rows
        /// and cells without a generated container, are ignored.
        /// </summary>
        private void SetFocusOnCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            if (dataGrid.Items.Count > 0 && rowIndex >= 0 && rowIndex < dataGrid.Items.Count && columnIndex >= 0 && columnIndex < dataGrid.Columns.Count)
            {
                // Scrolling first makes the virtualized grid generate the row container, which
                // ContainerFromIndex would otherwise return as null.
                dataGrid.ScrollIntoView(dataGrid.Items[rowIndex]);
                DataGridRow rowContainer = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                if (rowContainer != null)
                {
                    DataGridCell cell = GetCell(dataGrid, rowContainer, columnIndex);
                    if (cell != null)
                    {
                        cell.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// Finds the cell container for columnIndex inside a row. It returns null for a null row,
        /// or when the cell still has not been generated after scrolling the column into view.
        /// </summary>
        private DataGridCell GetCell(DataGrid dataGrid, DataGridRow row, int columnIndex)
        {
            if (row == null)
            {
                return null;
            }
            var presenter = GetVisualChild<DataGridCellsPresenter>(row);
            DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            if (cell == null)
            {
                // A null cell means the column was not generated yet. The row and column are
                // scrolled into view and the lookup is tried once more.
                dataGrid.ScrollIntoView(row, dataGrid.Columns[columnIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            }
            return cell;
        }
    }
}
