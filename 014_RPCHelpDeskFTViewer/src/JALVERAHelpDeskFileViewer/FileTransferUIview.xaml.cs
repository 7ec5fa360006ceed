/*
 * Lets the user browse folders on the remote computer in the right-hand panel of the file-transfer
 * window. Listing requests go over the shared socket connection, and the header combo box, buttons
 * and back history are kept in step with the result. Most handlers start an STA worker thread that
 * calls PopulateRemoteFolders or RefreshRemoteFolderListing, and those methods reach the UI only
 * through Dispatcher.Invoke. App.IsWebSocketFreeDic[0] is a shared busy flag: it is set false
 * while a remote operation runs and true when it ends. RPCConstants.RightSourcePath, the
 * PreviousRemoteFolderPaths stack and bRemoteHeaderChangeFromListing carry state between the
 * handlers.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region RightPanel Methods goes here.....


        /// <summary>
        /// Lists one remote folder and brings the panel in line with it. The literal "Computer"
        /// means the root list of drives and top folders. bUpdateHeader controls whether the header
        /// text changes, and bUpdatePreviousPath whether the path is recorded in the back history.
        /// bUpdateFocus puts the caret at the end of the header's text box. Callers run it on
        /// worker threads, so every control update below is marshalled through a Dispatcher.
        /// </summary>
        private void PopulateRemoteFolders(string path, bool bUpdateHeader = true, bool bUpdatePreviousPath = true, bool bUpdateFocus = false)
        {
            // Marks slot 0 of the busy flag as taken for the whole method. Every exit path,
            // including the early return below, sets it back to true.
            App.IsWebSocketFreeDic[0] = false;
            try
            {
                //To prevent socket sending at the same time 
                if (App.connType == 2 || App.connType == 4)
                {
                    // For connection types 2 and 4, the first websocket must be connected before
                    // anything is sent. If it is not, this early return skips the cleanup at the
                    // end of the method, so the cursor and busy flag are restored here instead.
                    var WebScoketCheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (WebScoketCheck == false)
                    {
                        RPCFTLog.WriteLogFile("PopulateRemoteFolders Websockcheck : " + WebScoketCheck);
                        Dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                        App.IsWebSocketFreeDic[0] = true;
                        return;
                    }
                }

                // The root view is produced by asking the remote side to list "\\".
                if (path.Equals("Computer"))
                {
                    IsRemoteNotInRoot = false;
                    // VersionCheckForListJson chooses between the JSON listing call and the older
                    // ListFiles call. In this branch ListFilesJson's return value is not checked,
                    // so the UI below is updated whether or not the listing succeeded.
                    if (VersionCheckForListJson())
                        ListFilesJson("\\", bUpdateHeader);
                    else
                        ListFiles("\\");

                    // Rebuilds the three drop-down collections from the new root listing.
                    // RightHeader_SelectionChanged later turns a chosen display name into a path
                    // through RemoteDropDownDict. If two folders share a display name, the first
                    // one's path is kept. Items with nType 4 are also recorded by path in
                    // RemoteDropDownDrivesDict.
                    this.Dispatcher.Invoke(() =>
                    {
                        RemoteDropDownDict.Clear();
                        RemoteDropDownList.Clear();
                        RemoteDropDownDrivesDict.Clear();
                        // ToList iterates over a snapshot, so the loop does not enumerate
                        // RightFolderList itself.
                        foreach (FolderItem item in RightFolderList.ToList())
                        {
                            if (item.isFolder == true)
                            {
                                if (!RemoteDropDownDict.ContainsKey(item.DisplayName))
                                    RemoteDropDownDict.Add(item.DisplayName, item.Path);

                                if (!RemoteDropDownList.Contains(item))
                                    RemoteDropDownList.Add(item);

                                if (item.nType == 4 && !RemoteDropDownDrivesDict.ContainsKey(item.Path))
                                    RemoteDropDownDrivesDict.Add(item.Path, true);
                            }
                        }

                        //To prevent user to create folder and delete file 
                        RemoteHome.IsEnabled = false;
                        // Opacity follows the enabled state, 0.5 for disabled and 1 for enabled.
                        // The same pairing is used for these buttons throughout the panel.
                        RemoteHome.Opacity = 0.5;
                        RemoteFolderUp.IsEnabled = false;
                        RemoteFolderUp.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });
                    // bRemoteHeaderChangeFromListing is raised around the header assignment so
                    // that RightHeader_SelectionChanged ignores this programmatic change.
                    // UpdateRightComboboxIcon receives RightSourcePath before the next statement
                    // reassigns it, so at that moment it still holds the earlier path.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        if (bUpdateHeader)
                        {
                            bRemoteHeaderChangeFromListing = true;
                            RightHeader.Text = path;
                            bRemoteHeaderChangeFromListing = false;
                            UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                        }
                        // After this assignment RightSourcePath holds the trimmed text "Computer",
                        // not "\\".
                        RPCConstants.RightSourcePath = path.Trim();
                    });
                }
                else
                {
                    // IsRemoteNotInRoot decides, at the end of the try block, whether viewerToHost
                    // is enabled.
                    IsRemoteNotInRoot = true;
                    bool PopulateRemoteFolder = false;
                    if (VersionCheckForListJson())
                        PopulateRemoteFolder = ListFilesJson(path, bUpdateHeader);
                    else
                        PopulateRemoteFolder = ListFiles(path);

                    // The header and RightSourcePath change only when the listing call returns
                    // true. A failed listing leaves the previous path stored, but the buttons
                    // below are still switched to their in-folder state.
                    if (PopulateRemoteFolder)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            if (bUpdateHeader)
                            {
                                bRemoteHeaderChangeFromListing = true;
                                RightHeader.Text = path;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                                bRemoteHeaderChangeFromListing = false;
                            }
                            RPCConstants.RightSourcePath = path.Trim();
                        });
                    }

                    // Inside a folder, Home, Up and New Folder become usable. Delete is kept
                    // disabled here whatever the listing contained.
                    this.Dispatcher.Invoke(() =>
                    {
                        //dir change to enable user
                        RemoteHome.IsEnabled = true;
                        RemoteHome.Opacity = 1;
                        RemoteFolderUp.IsEnabled = true;
                        RemoteFolderUp.Opacity = 1;
                        RightTopPanelCreateNewFolderBtn.Opacity = 1;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                        RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                    });
                }

                // The viewer-to-host control is enabled only away from the root list.
                this.Dispatcher.Invoke(() =>
                {
                    viewerToHost.IsEnabled = IsRemoteNotInRoot;
                });
            }
            catch (Exception exPopulateRemoteFolders1)
            {
                // Errors are only logged. The history, focus and cursor steps after this block
                // still run, and so does the release of the busy flag.
                RPCFTLog.WriteLogFile(String.Format("E@ try 1 PopulateRemoteFolders: {0}", exPopulateRemoteFolders1));
            }

            // The back button passes false here, so a path popped from history is not pushed
            // straight back onto it.
            if (bUpdatePreviousPath)
                UpdatePreviousPathToRemoteQueue(path);

            // When bUpdateFocus is set, the template's editable text box gets focus and its caret
            // moves to the end, so a long path shows its tail. The cursor goes back to the arrow
            // in every case.
            this.Dispatcher.Invoke(() =>
            {
                if (bUpdateFocus)
                {
                    try
                    {
                        //Used to show complete path when combobox editable is true
                        TextBox txt = (TextBox)RightHeader.Template.FindName("PART_EditableTextBox", RightHeader);
                        if (txt != null)
                        {
                            txt.Focus();
                            txt.CaretIndex = txt.Text.Length;
                        }
                    }
                    catch (Exception exPopulateRemoteFolders2)
                    {
                        RPCFTLog.WriteLogFile(String.Format("E@ try 2 PopulateRemoteFolders: {0}", exPopulateRemoteFolders2));
                    }
                }
                Mouse.OverrideCursor = Cursors.Arrow;
            });

            // Releases the busy flag. This line is reached after the normal path and after a
            // caught exception, but not after the early websocket return, which frees the flag
            // itself.
            App.IsWebSocketFreeDic[0] = true;
        }

        /// <summary>
        /// Lists the current remote folder again without changing the header text or the back
        /// history. wait, con and bUDPtransfer are forwarded to the listing call. con also
        /// identifies the connection passed to InitiateReconnection when the socket fails.
        /// </summary>
        private void RefreshRemoteFolderListing(string path, bool wait = false, int con=0,bool bUDPtransfer=false) 
        {
            // Uses the same busy-flag and websocket rules as PopulateRemoteFolders, including
            // restoring the cursor and flag on the early return.
            App.IsWebSocketFreeDic[0] = false;
            try
            {
                //To prevent socket sending at the same time 
                if (App.connType == 2 || App.connType == 4)
                {
                    var WebScoketCheck = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                    if (WebScoketCheck == false)
                    {
                        RPCFTLog.WriteLogFile("RefreshRemoteFolderListing Websockcheck : " + WebScoketCheck);
                        Dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                        App.IsWebSocketFreeDic[0] = true;
                        return;
                    }
                }

                // A pending manual keyboard focus is turned into IsRenameCallMultipletime for the
                // length of the listing. That flag is cleared again once the listing and scrolling
                // finish without an exception.
                if (IsManualKeyBoardFocus)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }

                // Makes sure the path ends with a separator. For example "C:\Users" becomes
                // "C:\Users\", while "D:\" is left unchanged.
                if (!path.EndsWith("\\"))
                    path = path + "\\";

                // ListFilesJson gets false for its header argument, so a refresh does not ask it
                // to update the header.
                if (VersionCheckForListJson())
                    ListFilesJson(path, false, con, bUDPtransfer);
                else
                    ListFiles(path, wait, con, bUDPtransfer);


                //To scroll the list to top.
                try
                {
                    // Scrolling back to the first row is best-effort. Any exception from it is
                    // swallowed so it cannot abort the refresh.
                    if (RightFolderListing != null && RightFolderListing.Items.Count > 0)
                    {
                        RightFolderListing.ScrollIntoView(RightFolderListing.Items[0]);
                    }
                }
                catch (Exception) { }

                IsRenameCallMultipletime = false;
            }
            catch (SocketException seRefreshRemoteFolderListing)
            {
                // A SocketException or a disposed socket starts InitiateReconnection for
                // connection con. Any other exception is only logged. In all three cases the busy
                // flag is released after the catch blocks.
                InitiateReconnection("RefreshRemoteFolderListing SocketException", con, seRefreshRemoteFolderListing.ToString());
            }
            catch (ObjectDisposedException odeRefreshRemoteFolderListing)
            {
                InitiateReconnection("RefreshRemoteFolderListing ObjectDisposedException", con, odeRefreshRemoteFolderListing.ToString());
            }
            catch (Exception exRefreshRemoteFolderListing)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshRemoteFolderListing  " + exRefreshRemoteFolderListing.ToString());
            }

            App.IsWebSocketFreeDic[0] = true;
        }

        /// <summary>
        /// Filters mouse double-clicks on the remote list before any navigation happens. Only a
        /// left-button double-click on a data row, outside cell-edit mode and folder/file edit
        /// mode, reaches RightFolderListing_MouseDoubleClick.
        /// </summary>
        private void RightList_MoseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A right-button double-click never opens anything. At the root list it is also
                // marked handled.
                if (e.ChangedButton == MouseButton.Right)
                {
                    if (RightHeader.Text.ToString() == "Computer")
                    {
                        e.Handled = true;
                    }
                    return;
                }
                Point mousePosition = e.GetPosition(sender as UIElement);
                // Hit-tests the click point, then walks up from the visual hit to find the
                // enclosing row, column header and cell, if any.
                HitTestResult hitTestResult = VisualTreeHelper.HitTest(RightFolderListing, mousePosition);
                DataGridRow DataGridSelectedRow = VisualHelperClass.GetParentOfType<DataGridRow>(hitTestResult.VisualHit);
                DataGridColumnHeader DataGridHeaders = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(hitTestResult.VisualHit);
                DataGridCell CellsAndHeaders = VisualHelperClass.GetParentOfType<DataGridCell>(hitTestResult.VisualHit);

                // A click during cell editing, or one that lands on no row, such as blank space or
                // a column header, only returns focus to the list.
                if (RightCurrentCellEditMode || DataGridSelectedRow == null)
                {
                    RightFolderListing.Focus();
                    return;
                }

                // Marking a cell hit as handled stops the DataGrid from processing the same
                // double-click further.
                if (CellsAndHeaders != null)
                {
                    e.Handled = true;
                }

                if (DataGridSelectedRow == null && DataGridHeaders == null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    RightFolderListing.SelectedItem = null;
                    return;
                }
                else if (DataGridSelectedRow == null && DataGridHeaders != null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    return;
                }

                // While a folder or file name is being edited, a double-click does not open
                // anything.
                if (IsFolderAndFileInEditMode)
                {
                    return;
                }

                // Opening a folder ends any rename state that was pending.
                if (_isFolderInRename == true)
                    _isFolderInRename = false;

                // The busy flag is held only while the handler runs. The handler starts its
                // listing thread and returns, and PopulateRemoteFolders sets the flag again on
                // that thread.
                App.IsWebSocketFreeDic[0] = false;
                RightFolderListing_MouseDoubleClick(sender, e);
                App.IsWebSocketFreeDic[0] = true;
            }
            catch (Exception exRightList_MoseDoubleClick)
            {
                RPCFTLog.WriteLogFile("E @ RightList_MoseDoubleClick : " + exRightList_MoseDoubleClick.ToString());
            }
        }

        /// <summary>
        /// Opens the remote folder selected in the list. If the selection is a file, it is only
        /// logged and the cursor is restored.
        /// </summary>
        private void RightFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string path;
            try
            {
                RightEdit = false;

                Mouse.OverrideCursor = Cursors.Wait;
                if (RightFolderListing.SelectedItem != null)
                {
                    FolderItem lv = new FolderItem();
                    lv = RightFolderListing.SelectedItem as FolderItem;
                    if (lv.isFolder)
                    {
                        // A BitLocker-locked drive is not opened. The user gets a message box, and
                        // the panel is refreshed.
                        if (lv.IsEncryptedDrive)
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                            RemoteRefresh_Click(null, null);
                            return;
                        }
                        // previouspath keeps the folder being left. RightSourcePath is set to the
                        // target before the listing thread starts.
                        path = (RightFolderListing.SelectedItem as FolderItem).Path;
                        previouspath = RPCConstants.RightSourcePath;
                        RPCConstants.RightSourcePath = path;
                        bool IsSocketConnected = false;
                        // IsSocketConnected is set true when CheckIfConnected fails, and that
                        // keeps the loop going. Each failed pass calls InitiateReconnection and
                        // CheckForReconnection. The first pass that finds the socket connected
                        // starts exactly one listing thread and ends the loop. The loop sets no
                        // limit on the number of passes.
                        do
                        {
                            if (SocketCommunication.GetInstance.CheckIfConnected())
                            {
                                IsSocketConnected = false;
                                Thread populatefolder = new Thread(() => {
                                    PopulateRemoteFolders(path);
                                });
                                // Every worker thread in this panel is created as STA before it
                                // starts.
                                populatefolder.SetApartmentState(ApartmentState.STA);
                                populatefolder.Start();
                            }
                            else
                            {
                                IsSocketConnected = true;
                                InitiateReconnection("RightFolderListing_MouseDoubleClick", 0, "RightFolderListing_MouseDoubleClick is not connected");
                                CheckForReconnection("RightFolderListing_MouseDoubleClick", 0);
                            }
                        }
                        while (IsSocketConnected);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(lv.Path + " is a file");
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_MouseDoubleClick : " + ex.ToString());
            }
        }
        #endregion

        #region Template_RightPanel_Methods_goes_here 

        /// <summary>
        /// Lists the folder shown in the header again. Both paths run on an STA worker thread, and
        /// the selection and cell-edit state are cleared at once on the calling thread.
        /// </summary>
        private void RemoteRefresh_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // At the root, RightSourcePath is set to "\\" and the root is listed through
                // PopulateRemoteFolders, which then stores "Computer" in RightSourcePath.
                if (RightHeader.Text.ToString() == "Computer")
                {
                    RPCConstants.RightSourcePath = "\\";
                    string RemotePath = RightHeader.Text.ToString();
                    Thread remoterefresh = new Thread(() => {
                        PopulateRemoteFolders(RemotePath);
                    });
                    remoterefresh.SetApartmentState(ApartmentState.STA);
                    remoterefresh.Start();
                }
                else
                {
                    // Elsewhere, the header text becomes the source path. The lambda reads
                    // RPCConstants.RightSourcePath when the thread runs, not when it is created.
                    RPCConstants.RightSourcePath = RightHeader.Text.ToString();

                    Thread remoterefresh = new Thread(() => {
                        RefreshRemoteFolderListing(RPCConstants.RightSourcePath);
                    });
                    remoterefresh.SetApartmentState(ApartmentState.STA);
                    remoterefresh.Start();
                }

                // Any cell edit in progress is abandoned, because the rows are about to be
                // replaced.
                if (RightCurrentCellEditMode)
                {
                    RightCurrentCellEditMode = false;
                }

                RightFolderListing.UnselectAll();
                RPCFTLog.WriteLogFile("Remote Refreshed...Path :[" + RPCConstants.RightSourcePath + "]");
            }
            catch (Exception exRemoteRefresh_Click)
            {
                RPCFTLog.WriteLogFile("E @ RemoteRefresh_Click : " + exRemoteRefresh_Click.ToString());
            }
        }

        private void RemoteRefresh_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor is shown on hover only if no wait cursor is active, either on the
            // window or as the override. This keeps the busy indicator visible during a listing.
            if (Cursor != Cursors.Wait && Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteRefresh_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait && Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteRefresh_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteRefresh_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The root listing and the button reset both run on an STA worker thread.
        /// </summary>
        private void RemoteHome_Click(object sender, RoutedEventArgs e)
        {
            Thread remotehome = new Thread(() => {
                RemoteHomeClickAsync();
            });
            remotehome.SetApartmentState(ApartmentState.STA);
            remotehome.Start();
        }


        /// <summary>
        /// Lists the root, which adds the path to the back history because the defaults are used.
        /// Then it disables the same buttons again and clears the progress display with an empty
        /// text and a value of zero.
        /// </summary>
        private void RemoteHomeClickAsync()
        {
            try
            {
                PopulateRemoteFolders("Computer");
                Dispatcher.Invoke(() =>
                {
                    //To prevent user to create folder and delete file 
                    RemoteHome.IsEnabled = false;
                    RemoteHome.Opacity = 0.5;
                    RemoteFolderUp.IsEnabled = false;
                    RemoteFolderUp.Opacity = 0.5;
                    RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                    RightTopPanelDeleteBtn.Opacity = 0.5;
                    RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                    RightTopPanelDeleteBtn.IsEnabled = false;
                    UpdateProgress(string.Empty, 0);
                });
            }
            catch (Exception exRemoteHomeClickAsync)
            {
                RPCFTLog.WriteLogFile("E @ RemoteHomeClickAsync : " + exRemoteHomeClickAsync.ToString());
            }
        }

        private void RemoteHome_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only the window's own Cursor is checked here. An override wait cursor is therefore
            // replaced by the hand on hover.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteHome_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteHome_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteHome_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Goes back to the remote folder on top of the history stack, after first asking the
        /// remote side whether it still exists.
        /// </summary>
        private void RemoteFolderPrevious_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            bool bIfUpdatedChk = false;
            Mouse.OverrideCursor = Cursors.Wait;
            // The progress display is cleared before the history is examined.
            UpdateProgress(string.Empty, 0);

            try
            {
                //Get previousPath in the Stack Update 
                string sPreviousPath = string.Empty;
                // With an empty stack nothing is sent. sPreviousPath stays empty, and the button
                // state is simply recomputed.
                if (PreviousRemoteFolderPaths.Count > 0)
                {
                    sPreviousPath = PreviousRemoteFolderPaths.Pop();
                    if (!string.IsNullOrEmpty(sPreviousPath))
                    {
                        bool bIsPathExist = false;
                        // The root label needs no check against the remote side.
                        if (sPreviousPath == "Computer")
                        {
                            bIsPathExist = true;
                        }
                        else
                        {
                            //Send 56
                            byte[] sendarray = new byte[1];
                            // Builds the existence request as three sends: the single byte 56,
                            // then the length as 4 bytes from BitConverter in machine byte order,
                            // then the path in UTF-8. For example, "D:\Data" is 7 bytes, so the
                            // length goes out as 07 00 00 00 on a little-endian machine.
                            sendarray[0] = 56;
                            byte[] data = System.Text.Encoding.UTF8.GetBytes(sPreviousPath);
                            byte[] sendLength = BitConverter.GetBytes(data.Length);

                            // The sends and the 4-byte receive run one after another on the
                            // calling UI thread, before any worker thread starts.
                            SocketCommunication.GetInstance.Send(sendarray, 1, 0);
                            SocketCommunication.GetInstance.Send(sendLength, 4);
                            SocketCommunication.GetInstance.Send(data, data.Length);

                            //Recv
                            byte[] recievedData = new byte[4];
                            SocketCommunication.GetInstance.Receive(ref recievedData, 4);

                            int iCheckPathFlag = BitConverter.ToInt32(recievedData, 0);
                            RPCFTLog.WriteLogFile("previous folder Receive : " + iCheckPathFlag);
                            // Only a reply of 57 counts as the path existing. Any other value
                            // leads to the unavailable message.
                            if (iCheckPathFlag == 57)
                            {
                                bIsPathExist = true;
                            }
                        }

                        if (bIsPathExist)
                        {
                            bIfUpdatedChk = true;
                            Thread remotePrevious = new Thread(() =>
                            {
                                // false for bUpdatePreviousPath keeps the popped path from being
                                // pushed again.
                                PopulateRemoteFolders(sPreviousPath, true, false);
                            });
                            remotePrevious.SetApartmentState(ApartmentState.STA);
                            remotePrevious.Start();
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("Folder path " + sPreviousPath + " does not exist at remote computer");
                            CommonUtilityFunctions.ShowMsgBox(this, "'" + sPreviousPath + "' is unavaiable", 1, "");
                        }
                    }
                }

                // The popped entry becomes the current history path whether or not it was reached.
                // It is an empty string when the stack was already empty, and
                // UpdatePreviousPathToRemoteQueue never pushes an empty current path.
                sPreviousRemoteQueuePath = sPreviousPath;
                UpdatePreviousRemoteFolderButtonUI();

                if (RightCurrentCellEditMode)
                {
                    RightCurrentCellEditMode = false;
                }
            }
            catch (Exception exRemotePrevious)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderPrevious_Click " + exRemotePrevious.ToString());
            }
            // If no listing thread was started, the cursor and busy flag are restored here.
            // Otherwise PopulateRemoteFolders restores them when it ends.
            if (!bIfUpdatedChk)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        private void RemoteFolderPrevious_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteFolderPrevious_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteFolderPrevious_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteFolderPrevious_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Records a navigation in the back history. For example, with "C:\A\" current, a visit to
        /// "C:\B\" pushes "C:\A\" and makes "C:\B\" current. Visiting the same path again pushes
        /// nothing, and an empty current path is never pushed.
        /// </summary>
        private void UpdatePreviousPathToRemoteQueue(string sFolderpath)
        {
            try
            {
                if (!string.IsNullOrEmpty(sFolderpath) && sFolderpath != sPreviousRemoteQueuePath)
                {
                    if (!string.IsNullOrEmpty(sPreviousRemoteQueuePath))
                    {
                        PreviousRemoteFolderPaths.Push(sPreviousRemoteQueuePath);
                    }
                    sPreviousRemoteQueuePath = sFolderpath;
                }

                UpdatePreviousRemoteFolderButtonUI();
            }
            catch (Exception exUpdatePreviousPathToRemoteQueue)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousPathToRemoteQueue " + exUpdatePreviousPathToRemoteQueue.ToString());
            }
        }

        /// <summary>
        /// Enables the back button exactly when the history stack is non-empty. The button is only
        /// changed when its state differs from the target.
        /// </summary>
        private void UpdatePreviousRemoteFolderButtonUI()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (PreviousRemoteFolderPaths.Count > 0)
                    {
                        if (!RemoteFoldePrevious.IsEnabled)
                        {
                            RemoteFoldePrevious.IsEnabled = true;
                            RemoteFoldePrevious.Opacity = 1;
                        }
                    }
                    else
                    {
                        if (RemoteFoldePrevious.IsEnabled)
                        {
                            RemoteFoldePrevious.IsEnabled = false;
                            RemoteFoldePrevious.Opacity = 0.5;
                        }
                    }
                });
            }
            catch (Exception exUpdatePreviousRemoteFolderButtonUI)
            {
                RPCFTLog.WriteLogFile("Exception in UpdatePreviousRemoteFolderButtonUI " + exUpdatePreviousRemoteFolderButtonUI.ToString());
            }
        }

        /// <summary>
        /// Goes up one level from the path in the header. The parent is worked out from the text,
        /// with no request to the remote side, and the listing itself runs on a worker thread.
        /// </summary>
        private void RemoteFolderUp_Click(object sender, RoutedEventArgs e)
        {
            string strRequiredPath;
            App.IsWebSocketFreeDic[0] = false;
            bool bIfUpdatedChk = false;
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress(string.Empty, 0);
            try
            {
                // At the root label, which is compared in its localized form, there is nothing to
                // go up to. Falling through restores the cursor and busy flag at the end.
                if (RightHeader.Text.ToString() != global::ObbeZa.Properties.strings.Header_Computer)
                {
                    // Trailing separators are trimmed and the text before the last "\" is kept.
                    // "C:\Users\Bob\" gives "C:\Users\", "C:\Users" gives "C:\", and "C:\" trims
                    // to "C:", which is two characters long and so gives "\". A name with no "\"
                    // also gives "\".
                    string strCompleteDir = RightHeader.Text.ToString().TrimEnd('\\');
                    string strPathUpdate = string.Empty;

                    if (strCompleteDir.Length > 2)
                    {
                        if (strCompleteDir.LastIndexOf(@"\") > 0)
                        {
                            strPathUpdate = strCompleteDir.Substring(0, strCompleteDir.LastIndexOf(@"\"));
                        }
                        else
                        {
                            strPathUpdate = @"\";
                        }
                    }
                    else
                    {
                        strPathUpdate = @"\";
                    }

                    strRequiredPath = string.Empty;
                    if (!strPathUpdate.EndsWith(@"\"))
                    {
                        strRequiredPath = strPathUpdate + @"\";
                    }
                    else
                    {
                        strRequiredPath = strPathUpdate;
                    }
                    // For host OS type "4", reaching "storage\emulated\" counts as the top. For
                    // example "storage\emulated\0" leads to "\".
                    if (App.hostOsType == "4")
                    {
                        if (strRequiredPath == @"storage\emulated\")
                            strRequiredPath = @"\";
                    }

                    // Set before the thread starts, so the restore below is skipped and
                    // PopulateRemoteFolders releases the cursor and flag instead.
                    bIfUpdatedChk = true;

                    Thread remoteFolderUp = new Thread(() =>
                    {
                        RemoteFolderUpClickAsync(strRequiredPath);
                    });
                    remoteFolderUp.SetApartmentState(ApartmentState.STA);
                    remoteFolderUp.Start();
                }
            }
            catch (Exception exRemoteFolderUp)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderUp_Click " + exRemoteFolderUp.ToString());
            }
            if (!bIfUpdatedChk)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        /// <summary>
        /// "\" is shown as the root list under its localized label, and any other path is listed
        /// directly. Exceptions are swallowed.
        /// </summary>
        private void RemoteFolderUpClickAsync(string strRequiredPath)
        {
            try
            {
                if (strRequiredPath == @"\")
                {
                    PopulateRemoteFolders(global::ObbeZa.Properties.strings.Header_Computer);
                }
                else
                {
                    PopulateRemoteFolders(strRequiredPath);
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoteFolderUp_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RemoteFolderUp_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RemoteFolderUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RemoteFolderUp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// On Enter, checks the path typed into the header with the remote side and then lists it.
        /// The busy flag is kept unless a listing thread takes over.
        /// </summary>
        private void RightHeader_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                App.IsWebSocketFreeDic[0] = false;
                bool bIfUpdatedChk = false;
                try
                {
                    // "\" or "computer" in any letter case, after trimming, goes straight to the
                    // root list without a remote check.
                    if (RightHeader.Text.ToString().Trim() != "\\" && RightHeader.Text.ToString().ToLower().Trim() != "computer")
                    {
                        RPCFTLog.WriteLogFile("Send 56");
                        //Send 56
                        byte[] sendarray = new byte[1];
                        // This is the same three-part request that the back button uses, carrying
                        // the typed header text.
                        sendarray[0] = 56;
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(RightHeader.Text.ToString());
                        byte[] sendLength = BitConverter.GetBytes(data.Length);

                        SocketCommunication.GetInstance.Send(sendarray, 1, 0);
                        SocketCommunication.GetInstance.Send(sendLength, 4);
                        SocketCommunication.GetInstance.Send(data, data.Length);

                        //Recv
                        byte[] recievedData = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref recievedData, 4);

                        int iCheckPathFlag = BitConverter.ToInt32(recievedData, 0);
                        RPCFTLog.WriteLogFile("Receive : " + iCheckPathFlag);

                        // Reply 57 lists the typed path. Reply 58 lists the directory part of the
                        // typed text, which is also written back to the header; for example
                        // "C:\Docs\a.txt" becomes "C:\Docs".
                        if (iCheckPathFlag == 57)
                        {
                            bIfUpdatedChk = true;
                            string RemotePath = RightHeader.Text.ToString();
                            Thread rightfoldeenter = new Thread(() => {
                                PopulateRemoteFolders(RemotePath, true, bUpdateFocus: true);
                            });
                            rightfoldeenter.SetApartmentState(ApartmentState.STA);
                            rightfoldeenter.Start();
                        }
                        else if (iCheckPathFlag == 58)
                        {
                            //Get Directory
                            string dirPath = Path.GetDirectoryName(RightHeader.Text.ToString());
                            bRemoteHeaderChangeFromListing = true;
                            RightHeader.Text = dirPath;
                            bRemoteHeaderChangeFromListing = false;
                            bIfUpdatedChk = true;

                            Thread rightfoldeenter = new Thread(() => {
                                PopulateRemoteFolders(dirPath, true, bUpdateFocus: true);
                            });
                            rightfoldeenter.SetApartmentState(ApartmentState.STA);
                            rightfoldeenter.Start();
                        }
                        else
                        {
                            // For any other reply, a message is shown and the header goes back to
                            // RightSourcePath. If that path is empty or "\", the header shows the
                            // root label instead.
                            UpdateMultipleTransferLogsUI("Folder path " + RightHeader.Text.ToString() + " does not exist at remote computer");
                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedRemotePathdoesnotexist, 1, string.Empty);
                            if (!string.IsNullOrEmpty(RPCConstants.RightSourcePath) && RPCConstants.RightSourcePath != "\\")
                            {
                                RightHeader.Text = RPCConstants.RightSourcePath;
                                UpdateRightComboboxIcon(RPCConstants.RightSourcePath);
                            }
                            else
                            {
                                RightHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                                UpdateRightComboboxIcon(global::ObbeZa.Properties.strings.Header_Computer);
                            }
                        }
                    }
                    else
                    {
                        bIfUpdatedChk = true;
                        Thread rightfoldeenter = new Thread(() => {
                            PopulateRemoteFolders("Computer", true, bUpdateFocus: true);
                        });
                        rightfoldeenter.SetApartmentState(ApartmentState.STA);
                        rightfoldeenter.Start();
                    }
                }
                catch (SocketException seRightHeader_KeyDown)
                {
                    RPCFTLog.WriteLogFile("Error on remote path validation: " + seRightHeader_KeyDown.Message);
                }
                catch (Exception exRightHeader_KeyDown)
                {
                    RPCFTLog.WriteLogFile("Exception on remote path validation: " + exRightHeader_KeyDown.Message);
                }
                // The flag is released here only when no listing thread was started.
                if (!bIfUpdatedChk)
                {
                    App.IsWebSocketFreeDic[0] = true;
                }
            }
        }

        /// <summary>
        /// Reacts only to a choice the user makes while the drop-down is open. Header changes from
        /// listing code are ignored through bRemoteHeaderChangeFromListing.
        /// </summary>
        private void RightHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!bRemoteHeaderChangeFromListing && (sender as ComboBox).IsDropDownOpen)
                {
                    FolderItem dItem = (FolderItem)RightHeader.SelectedValue;
                    if (dItem == null)
                        return;
                    string itemName = dItem.DisplayName;
                    string selectedpath = string.Empty;
                    // The display name is turned into a path through the dictionary built during
                    // the root listing. A missing name leaves selectedpath null, and it is passed
                    // on unchanged.
                    RemoteDropDownDict.TryGetValue(itemName, out selectedpath);

                    Thread comboBoxSelectstart = new Thread(new ThreadStart(() =>
                    {
                        RightHeaderSelectionChangedAsync(selectedpath);
                    }));
                    comboBoxSelectstart.SetApartmentState(ApartmentState.STA);
                    comboBoxSelectstart.Start();
                }
            }
            catch (Exception exRightHeader_SelectionChanged)
            {
                RPCFTLog.WriteLogFile("E @ RightHeader_SelectionChanged : " + exRightHeader_SelectionChanged.ToString());
            }
        }

        private void RightHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drive locked by BitLocker cannot be chosen. Marking the click handled stops the
            // selection before SelectionChanged fires.
            if (((FolderItem)((ComboBoxItem)sender).DataContext).IsEncryptedDrive)
            {
                CommonUtilityFunctions.ShowMsgBox(this, "This drive is locked by BitLocker encryption. Please unlock it before accessing.", 1, "Encrypted Drive");
                e.Handled = true;
                return;
            }            
        }

        private void RightHeaderSelectionChangedAsync(string selectedpath)
        {
            try
            {                
                // The header is not rewritten here, since the user just selected it. The combo box
                // icon is updated after the listing instead.
                PopulateRemoteFolders(selectedpath, false);
                UpdateRightComboboxIcon(selectedpath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a new folder on the remote computer and then lists it on a worker thread.
        /// </summary>
        private void RightNewFolder_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocketFreeDic[0] = false;
            Mouse.OverrideCursor = Cursors.Wait;
            // waitBeforeClose stays set until the work finishes, or is reset below if it never
            // starts.
            waitBeforeClose = true;
            bool isUpdatedChk = false;
            try
            {
                RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;
                string RightPath = string.Empty;
                if (RightCurrentContextItem != null)
                {
                    // When a folder is selected, the new folder goes into that folder's parent;
                    // for example "C:\Data\Reports" gives "C:\Data\". When a file or nothing is
                    // selected, the header path is used.
                    if (RightCurrentContextItem.isFolder)
                    {
                        RightPath = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    }
                    else
                    {
                        RightPath = RightHeader.Text.ToString();
                    }
                }
                else
                {
                    RightPath = RightHeader.Text.ToString();
                }

                if (!RightPath.EndsWith(@"\"))
                    RightPath = RightPath + @"\";

                if (string.IsNullOrEmpty(RightPath))
                    return;
                // RemoteNewFolderForAsync runs on the UI thread with the target path. Its returned
                // name and the header text, not RightPath, are then handed to
                // CreateNewFolderRemoteListingAsync on the worker thread.
                string NewFolderName = RemoteNewFolderForAsync(RightPath);
                isUpdatedChk = true;
                string RemotePath = RightHeader.Text.ToString();
                Thread startNewFolderCreateUpdating = new Thread(() =>
                {
                    CreateNewFolderRemoteListingAsync(RemotePath, NewFolderName);
                });
                startNewFolderCreateUpdating.SetApartmentState(ApartmentState.STA);
                startNewFolderCreateUpdating.Start();
            }
            catch (Exception exRightNewFolke_Click)
            {
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + exRightNewFolke_Click.ToString());
            }
            // If an exception stops the worker thread from starting, the close guard, cursor and
            // busy flag are reset here.
            if (!isUpdatedChk)
            {
                waitBeforeClose = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        #endregion
    }
}
