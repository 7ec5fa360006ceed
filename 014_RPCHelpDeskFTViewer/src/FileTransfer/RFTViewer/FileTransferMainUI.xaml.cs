/*
 * Drives the remote-side pane of the file transfer window: it lists and navigates remote folders,
 * tracks selection counts and sizes, and deletes remote items over the shared socket connection. A
 * delete first marks websocket slot 0 busy, asks the user to confirm, and sends each folder on its
 * own. Files go either one by one or as pipe-joined batches, depending on a remote version check.
 * A background refresh of the remote listing follows. Keyboard handlers use a Ctrl flag, set in
 * PreviewKeyDown and cleared in KeyUp, to turn Ctrl+Up, Ctrl+Left and Ctrl+Backspace into
 * navigation on key-up. The context menu handlers decide which items show from where the
 * right-click landed and how many rows are selected.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using WebSocketSharp;
using Path = System.IO.Path;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window
    {
        #region Public properties

        /// <summary>
        /// Items shown in the remote listing grid; replacing the collection raises a change
        /// notification so bindings pick up the new list.
        /// </summary>
        public ObservableCollection<FolderItem> RightFolderList
        {
            get { return _RfolderList; }
            set { _RfolderList = value; NotifyPropertyChanged("RightFolderList"); }
        }

        /// <summary>
        /// Icon shown in the remote path combo box; setting it notifies bindings.
        /// </summary>
        public ImageSource RightComboBoxImage
        {
            get { return _rightComboBoxImage; }
            set { _rightComboBoxImage = value; NotifyPropertyChanged("RightComboBoxImage"); }
        }

        /// <summary>
        /// Status bar text for the number of items in the current remote folder, bound through
        /// property-change notification.
        /// </summary>
        public string RemoteItemsCountMsg
        {
            get { return _remoteItemsCount; }

            set { _remoteItemsCount = value; NotifyPropertyChanged("RemoteItemsCountMsg"); }
        }

        /// <summary>
        /// Status bar text for how many remote rows are selected; SelectionChanged sets it to an
        /// empty string when nothing is selected.
        /// </summary>
        public string RemoteItemsSelectedCountMsg
        {
            get { return _remoteItemsSelectedCount; }

            set { _remoteItemsSelectedCount = value; NotifyPropertyChanged("RemoteItemsSelectedCountMsg"); }
        }

        /// <summary>
        /// Status bar text for the total byte size of the selected remote rows; SelectionChanged
        /// leaves it empty when the selection holds a folder.
        /// </summary>
        public string RemoteItemsSelectedSizeMsg
        {
            get { return _remoteItemsSelectedSize; }

            set { _remoteItemsSelectedSize = value; NotifyPropertyChanged("RemoteItemsSelectedSizeMsg"); }
        }

        #endregion

        /// <summary>
        /// Deletes the given remote items after confirmation, then reports the outcome in the
        /// progress area and transfer log and refreshes the remote listing on a new thread. UI work
        /// goes through the Dispatcher so it runs correctly whichever thread calls this method.
        /// </summary>
        void DeleteRemoteItems(List<FolderItem> SelectedItemForDelete)
        {
            // Slot 0 is marked busy for the whole delete. It is set back to true at the end only
            // when no refresh thread was started; once the refresh is launched, this method leaves
            // the flag false.
            App.IsWebSocketFreeDic[0] = false;

            bool bIsServeractive = false;
            try
            {
                // A null or empty list skips the prompt and all deletes; only the cursor is
                // restored and the busy flag is released.
                if (SelectedItemForDelete != null && SelectedItemForDelete.Count > 0)
                {
                    bool bDeleteItems = false;
                    // ShowMsgBox returns true when the user confirms; on false nothing is deleted
                    // and the busy flag is released at the end.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        bDeleteItems = CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, 3, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                    }));
                    if (bDeleteItems)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                        }));

                        // Kept only for a single selection, so the log line can name the exact
                        // path and say whether it was a file or a folder.
                        FolderItem SelectedItemForDeleteFolder = null;
                        if (SelectedItemForDelete.Count == 1)
                        {
                            SelectedItemForDeleteFolder = SelectedItemForDelete[0];
                        }
                        int iError = 0;
                        bool bOptimizedDelete = false;
                        String sFolderDetailsNotDeted = String.Empty;

                        string sFilenames = "";
                        // Byte limit for one batched file-name string, counted in UTF-8 bytes of
                        // the whole pipe-joined text.
                        int iFileNameMaxLenAgent = 59400;


                        // If the version check throws, bOptimizedDelete stays false and every file
                        // is deleted with its own request.
                        try
                        {
                            bOptimizedDelete = VersionCheckForOptimizedDeleteSupport();
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception in RightDelete_Click - OptimizedDelete: " + ex.ToString());
                        }

                        foreach (var item in SelectedItemForDelete)
                        {
                            try
                            {
                                // Folders are always deleted one at a time, even in batched mode;
                                // any return other than 1 counts as an error.
                                if (item.isFolder)
                                {
                                    if (RemoteDeleteFolderAsync(item.Path) != 1)
                                    {
                                        iError++;
                                    }
                                }
                                else
                                {
                                    // Names build up as "|name1|name2..." with a leading
                                    // separator. Before a name is added, the joined length is
                                    // checked. Example: pending text of 59,398 bytes plus "|ab" (3
                                    // bytes) gives 59,401, which is over 59,400. The pending batch
                                    // is sent and a new batch starts as "|ab".
                                    if (bOptimizedDelete)
                                    {
                                        string sCurrFileName = item.Path.ToString();

                                        String sCombineNewFileNames = String.Empty;
                                        sCombineNewFileNames = sFilenames + ("|" + sCurrFileName);
                                        if (Encoding.UTF8.GetBytes(sCombineNewFileNames).Length > iFileNameMaxLenAgent)
                                        {
                                            // One failed batch adds exactly one to iError, however
                                            // many names it carried.
                                            int iStatus = RemoteDeleteFileAsyncOptimized(sFilenames);
                                            sFilenames = String.Empty;
                                            sFilenames = sFilenames + ("|" + sCurrFileName);

                                            if (iStatus != 1)
                                            {
                                                iError++;
                                            }
                                        }
                                        else
                                        {
                                            sFilenames = sFilenames + ("|" + sCurrFileName);
                                        }
                                    }
                                    else if (RemoteDeleteFileAsync(item.Path) != 1)
                                    {
                                        iError++;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Exception in RightDelete_Click  " + ex.ToString());
                            }
                        }

                        // Sends whatever is left after the loop, so the last partial batch is not
                        // lost; in per-file mode sFilenames stays empty and this is skipped.
                        if (bOptimizedDelete && !string.IsNullOrEmpty(sFilenames))
                        {
                            int iStatus = RemoteDeleteFileAsyncOptimized(sFilenames);
                            sFilenames = String.Empty;
                            if (iStatus != 1)
                            {
                                iError++;
                            }
                        }

                        // ContextIdle priority lets pending UI work run before the wait cursor is
                        // cleared.
                        this.Dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                        // The message depends on iError, not on how many items failed. A single
                        // failed batch of many files still gives iError == 1 and the singular
                        // message. The log names the path only when exactly one item was selected.
                        if (iError > 0)
                        {
                            if (iError == 1)
                            {
                                UpdateProgress(Properties.strings.Text_Couldnotdeletefolderfile, 0);
                                if (SelectedItemForDeleteFolder != null)
                                {
                                    if (SelectedItemForDeleteFolder.isFolder)
                                    {
                                        UpdateMultipleTransferLogsUI("Folder path " + SelectedItemForDeleteFolder.Path + " could not be deleted from remote computer");
                                    }
                                    else
                                    {
                                        UpdateMultipleTransferLogsUI("File path " + SelectedItemForDeleteFolder.Path + " could not be deleted from remote computer");
                                    }
                                }
                                else
                                {
                                    UpdateMultipleTransferLogsUI("Item could not be deleted from remote computer");
                                }
                            }
                            else
                            {
                                UpdateProgress(Properties.strings.Text_Couldnotdeletefoldersfiles, 0);
                                UpdateMultipleTransferLogsUI("Items could not be deleted from remote computer");
                            }
                        }
                        else
                        {
                            // Success wording is plural or singular by the number of selected
                            // items, not by how many requests were sent.
                            if (SelectedItemForDelete.Count > 1)
                            {
                                UpdateProgress(Properties.strings.Text_foldersfilesdeletedsucessfully, 0);
                            }
                            else
                            {
                                UpdateProgress(Properties.strings.Text_folderfiledeletedsucessfully, 0);
                            }
                            if (SelectedItemForDeleteFolder != null)
                            {
                                if (SelectedItemForDeleteFolder.isFolder)
                                {
                                    UpdateMultipleTransferLogsUI("Folder path " + SelectedItemForDeleteFolder.Path + " deleted from remote computer");
                                }
                                else
                                {
                                    UpdateMultipleTransferLogsUI("File path " + SelectedItemForDeleteFolder.Path + " deleted from remote computer");
                                }
                            }
                            else
                            {
                                UpdateMultipleTransferLogsUI("Items deleted from remote computer");
                            }
                        }
                        // Setting this stops the method from releasing the busy flag below, since
                        // a refresh is about to use the connection. The refresh reloads the folder
                        // currently stored as the right source path.
                        bIsServeractive = true;
                        System.Threading.Thread _thread = new Thread(() =>
                        {
                            RefreshRemoteFolderListing(RPCConstants.RightSourcePath, false, 0, false);
                        });
                        _thread.SetApartmentState(ApartmentState.STA);
                        _thread.Start();
                    }
                }

                this.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RightClickDelete " + ex.ToString());
            }

            // Reached on cancel, on empty input and on an exception before the refresh starts; in
            // those cases the slot is marked free again.
            if (!bIsServeractive)
            {
                App.IsWebSocketFreeDic[0] = true;
            }
        }

        /// <summary>
        /// Sends a batch of file names to be deleted on the remote computer.
        /// </summary>
        int RemoteDeleteFileAsyncOptimized(string name)
        {
            // Returns 1 when the remote side accepts the batch and 0 when it rejects it. A
            // rejection also shows a failure message box to the user.
            bool Connectionfailed = false;
            int status = 0;

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Remote Delete File Name Send : " + name);
            }

            // The loop repeats the whole send/receive exchange whenever an exception is thrown,
            // with no upper bound. A normal reply, success or rejection, ends it.
            do
            {
                CheckForReconnection("RemoteDeleteFileAsyncOptimized", 0);
                // The retry count starts at 0 on every pass, so each attempt reports itself as a
                // first try to Send and to InitiateReconnection.
                int _retryCount = 0;
                try
                {
                    // Request layout: one operation byte of value 4, then the name length as a
                    // 4-byte integer in the machine's byte order, then the UTF-8 bytes of the
                    // pipe-joined names.
                    byte[] ops = new byte[1];
                    ops[0] = 4;
                    byte[] b_name = Encoding.UTF8.GetBytes(name);
                    int len = b_name.Length;

                    SocketCommunication.GetInstance.Send(ops, 1, _retryCount, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(len), 4, _retryCount, false);
                    SocketCommunication.GetInstance.Send(b_name, len, _retryCount, false);

                    byte[] acceptedFlag = new byte[4];
                    // Blocks for a 4-byte reply; only the integer value 9 is treated as success.
                    SocketCommunication.GetInstance.Receive(ref acceptedFlag, 4, -1, 0, false);

                    if (BitConverter.ToInt32(acceptedFlag, 0) == 9)
                    {
                        status = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Delete File failed RemoteDeleteFileAsyncOptimized ");
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_Failedtodeletethefile, 1, "");
                        }));
                        status = 0;
                    }

                    Connectionfailed = false;
                }
                catch (Exception ex)
                {
                    // Any exception during the exchange starts a reconnection and marks the pass
                    // as failed, so the loop checks the connection and sends the same batch again.
                    Connectionfailed = true;
                    InitiateReconnection("RemoteDeleteFileAsyncOptimized", _retryCount, ex.ToString());
                }

            } while (Connectionfailed);

            return status;
        }

        /// <summary>
        /// The hand cursor is shown only when the window is not showing the wait cursor, so
        /// hovering does not hide a busy state.
        /// </summary>
        private void RightTopPanelDeleteBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void RightTopPanelDeleteBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RightTopPanelDeleteBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RightTopPanelDeleteBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Typed characters run a type-to-find search in the remote grid unless a rename edit is
        /// active. A space is ignored so it does not become part of the search.
        /// </summary>
        private void RightFolderListing_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (!RightEdit)
                {
                    string searchchar = e.Text;

                    if (searchchar != " ")
                    {
                        FolderListingSearch(searchchar, "right");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_OnPreviewTextInput : " + ex.ToString());
                // Clears the accumulated search text so a failed search does not leave a partial
                // prefix for the next key.
                searchtext = string.Empty;
            }


        }

        /// <summary>
        /// Bubbling key handler for the remote grid: Delete, F5 refresh, F2 rename and Enter to
        /// open a folder.
        /// </summary>
        private void RightFolderListing_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // The "Computer" root lists drives rather than deletable items, so Delete only
                    // shows a message there.
                    if (RPCConstants.RightSourcePath == "Computer")
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Couldnotdeletefolderfile, 1, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                        return;
                    }
                    else
                    {
                        RightClickDelete();
                    }
                }
                else if (e.Key == Key.F5)
                {
                    RemoteRefresh_Click(sender, e);
                }

                // Rename is not started while the header shows the root "Computer" view.
                if (e.Key == Key.F2)
                {
                    if (RightHeader.Text != Properties.strings.Header_Computer)
                    {
                        SetCurrentRightItemInEditMode(true, sender);
                    }
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // An Enter that ends a rename only clears the rename flag instead of opening
                    // the selected item.
                    if (!rightRemoteRename)
                    {
                        if (RightFolderListing.SelectedItems.Count == 1)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;

                            if (RightFolderListing.SelectedItem != null)
                            {
                                FolderItem selectedItem = new FolderItem();
                                selectedItem = (RightFolderListing.SelectedItem as FolderItem);

                                if (selectedItem.isFolder)
                                {
                                    string path = (RightFolderListing.SelectedItem as FolderItem).Path;
                                    // The source path is updated before the connection check, so
                                    // the reconnect loop below keeps this folder as the target.
                                    RPCConstants.RightSourcePath = path;

                                    bool Connectionfailed = false;

                                    // Repeats until the socket reports connected, calling
                                    // reconnection on each pass; there is no retry limit here.
                                    do
                                    {
                                        if (SocketCommunication.GetInstance.CheckIfConnected())
                                        {
                                            Connectionfailed = false;
                                            // The flag is raised only while the header text is
                                            // set, so code reacting to the header change can tell
                                            // the change came from the listing.
                                            bRemoteHeaderChangeFromListing = true;
                                            RightHeader.Text = path;
                                            bRemoteHeaderChangeFromListing = false;

                                            // Folder population runs on its own STA thread so the
                                            // key handler returns without waiting for the remote
                                            // listing.
                                            System.Threading.Thread thrPopulateOtherSideFolders = new Thread(() =>
                                            {
                                                PopulateRemoteFolders(path, true, true, false);
                                            });

                                            thrPopulateOtherSideFolders.SetApartmentState(ApartmentState.STA);
                                            thrPopulateOtherSideFolders.Start();
                                        }
                                        else
                                        {
                                            Connectionfailed = true;

                                            InitiateReconnection("RightFolderListing_KeyDown", 0, "Return and Enter socket is not connected");
                                            CheckForReconnection("RightFolderListing_KeyDown", 0);
                                        }

                                    } while (Connectionfailed);

                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile(selectedItem.Path + " is a file");
                                }
                            }
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }
                    else
                    {
                        rightRemoteRename = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_KeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Tunnelling key handler that runs before KeyDown. Marking the event handled stops it
        /// reaching KeyDown handlers that do not ask for handled events.
        /// </summary>
        private void RightFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    if (RPCConstants.RightSourcePath == "Computer")
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Couldnotdeletefolderfile, 1, string.Format(Properties.strings.CalvaBexHeader, ProductInfo.Name));
                        // The root cannot be deleted from, so the websocket slot is marked free
                        // before leaving.
                        App.IsWebSocketFreeDic[0] = true;
                        return;
                    }
                    else
                    {
                        // The delete is started and the key is marked handled so the bubbling
                        // KeyDown does not start a second delete.
                        RightClickDelete();
                        e.Handled = true;
                    }
                }

                // The Ctrl state is tracked here and cleared in KeyUp; PreviewKeyUp reads it to
                // recognise Ctrl shortcuts.
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    IsCtlPressed = true;
                }
                // Ctrl+Up and Ctrl+Left are swallowed so the grid does not move its selection; the
                // navigation itself runs in PreviewKeyUp.
                if (e.Key == Key.Up && IsCtlPressed)
                {
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Left && IsCtlPressed)
                {
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.F2)
                {
                    // F2 is swallowed at the root view or with several rows selected, because
                    // rename needs exactly one real item.
                    if (RightHeader.Text.ToString() == Properties.strings.Header_Computer || RightFolderListing.SelectedItems.Count > 1)
                    {
                        e.Handled = true;
                        return;
                    }
                    if (RightHeader.Text != Properties.strings.Header_Computer)
                    {
                        SetCurrentRightItemInEditMode(true, sender);
                    }
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // Enter opens a folder only when no cell or rename edit is in progress;
                    // otherwise it just clears the rename flag.
                    if (!RightEdit && !RightCurrentCellEditMode)
                    {
                        if (RightFolderListing.SelectedItems.Count == 1)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;

                            if (RightFolderListing.SelectedItem != null)
                            {
                                FolderItem selectedItem = new FolderItem();
                                selectedItem = (RightFolderListing.SelectedItem as FolderItem);

                                if (selectedItem.isFolder)
                                {
                                    string path = (RightFolderListing.SelectedItem as FolderItem).Path;
                                    RPCConstants.RightSourcePath = path;

                                    // Passed by reference to ExecuteWithDelay, which counts
                                    // retries and decides when to stop.
                                    int socketRetry = 0;
                                    bool Connectionfailed = false;

                                    do
                                    {
                                        if (SocketCommunication.GetInstance.CheckIfConnected())
                                        {
                                            Connectionfailed = false;
                                            bRemoteHeaderChangeFromListing = true;
                                            RightHeader.Text = path;
                                            bRemoteHeaderChangeFromListing = false;

                                            System.Threading.Thread thrPopulateOtherSideFolders = new Thread(() =>
                                            {
                                                PopulateRemoteFolders(path, true, true, false);
                                            });

                                            thrPopulateOtherSideFolders.SetApartmentState(ApartmentState.STA);
                                            thrPopulateOtherSideFolders.Start();
                                        }
                                        else
                                        {
                                            // On a lost connection, the loss is reported to the
                                            // parent pipe unless launched from the suite. The
                                            // transport that matches the connection type is
                                            // closed, and the status text is switched to the
                                            // failure message.
                                            Connectionfailed = true;
                                            if (!App.suiteLaunch)
                                            {
                                                ClientPipe.WriteMessage("105|network break down");
                                                RPCFTLog.WriteLogFile("network break down.....");
                                            }
                                            // Types 1 and 3 use the LAN socket and types 2 and 4
                                            // use the websocket; any other value closes neither.
                                            if (App.connType == 1 || App.connType == 3)
                                            {
                                                CloseLanMainSocketIfRunning();
                                            }
                                            else if (App.connType == 2 || App.connType == 4)
                                            {
                                                if (webSock != null)
                                                    webSock.CloseConnection();
                                            }
                                            Connectionestablished = false;
                                            UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                                            bool b = SocketCommunication.GetInstance.CheckIfConnected();

                                            if (App.TestingLogEnable)
                                            {
                                                RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                                                + " IsReconnecting: " + App.SuiteReconnect.ToString()
                                                + " SocketConnected: " + b.ToString());
                                            }
                                            // In a suite launch with no reconnection already
                                            // underway and the socket still down, a reconnection
                                            // thread is started. A new thread is created only if
                                            // none exists or the previous one has finished.
                                            if (App.suiteLaunch && !App.SuiteReconnect && !b)
                                            {
                                                if (SuiteReconnectionThread == null)
                                                {
                                                    RPCFTLog.WriteLogFile("Suite Reconnection...");
                                                    SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                                                    if (SuiteReconnectionThread != null)
                                                    {
                                                        SuiteReconnectionThread.Start();
                                                    }
                                                }
                                                else if (!SuiteReconnectionThread.IsAlive)
                                                {
                                                    RPCFTLog.WriteLogFile("Suite reconnection...");
                                                    SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                                                    if (SuiteReconnectionThread != null)
                                                    {
                                                        SuiteReconnectionThread.Start();
                                                    }
                                                }
                                                else
                                                {
                                                    RPCFTLog.WriteLogFile("Suite reconnection - Active");
                                                }

                                            }
                                            // When ExecuteWithDelay returns true the loop is left
                                            // without connecting, and the folder is not opened
                                            // even though RightSourcePath was already changed.
                                            if (ExecuteWithDelay(ref Connectionfailed, ref socketRetry, 0))
                                            {
                                                RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
                                                break;
                                            }
                                        }
                                    } while (Connectionfailed);

                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile(selectedItem.Path + " is a file");
                                }
                            }
                            Mouse.OverrideCursor = Cursors.Arrow;
                            // Only the single-selection Enter is marked handled; with zero or
                            // several rows selected Enter passes on to the grid.
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        rightRemoteRename = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Performs the Ctrl navigation shortcuts on key release: Ctrl+Backspace goes home, Ctrl+Up
        /// goes to the parent folder and Ctrl+Left goes back.
        /// </summary>
        private void RightFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Back)
                {
                    if (IsCtlPressed)
                    {
                        RemoteHome_Click(sender, e);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (IsCtlPressed)
                    {
                        RemoteFolderUp_Click(sender, e);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (IsCtlPressed)
                    {
                        // Going back is attempted only when there is at least one earlier remote
                        // path in the history.
                        if (PreviousRemoteFolderPaths.Count > 0)
                        {
                            RemoteFolderPrevious_Click(sender, e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_PreviewKeyUp : " + ex.ToString());
            }
        }

        /// <summary>
        /// Ctrl release clears the flag so later plain Up, Left or Backspace keys are not taken as
        /// shortcuts.
        /// </summary>
        private void RightFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                this.IsCtlPressed = false;
            }
        }

        /// <summary>
        /// Enter and Space are swallowed so the keyboard cannot trigger this control; it has to be
        /// activated another way.
        /// </summary>
        private void hostToViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works out where the right-click landed before the context menu opens. ContextMenuOpening
        /// reads IsRightClickOnheader to hide menu items.
        /// </summary>
        private void RightFolderListing_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(sender as UIElement);
            HitTestResult r = VisualTreeHelper.HitTest(RightFolderListing, p);
            // Walks up from the hit visual to find the enclosing row and column header; both are
            // null when the click hits empty space.
            DataGridRow row = VisualHelperClass.GetParentOfType<DataGridRow>(r.VisualHit);
            DataGridColumnHeader columnHeader = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(r.VisualHit);
            IsRightClickOnheader = false;

            // A click counts as on the header only when it is inside a column header and not
            // inside a row.
            if (row == null && columnHeader != null)
            {
                IsRightClickOnheader = true;
            }

            if (_isFolderInRename)
            {
                _isFolderInRename = false;
            }

            DataGrid gd = sender as DataGrid;
            var grid = sender as DataGrid;
            bool contextMenuHandled = false;
            if (grid != null)
            {
                // When both scrollbars are visible, HandleContextMenuOpening deals with the menu
                // at this point. Otherwise the saved original menu is put back on the grid.
                System.Windows.Controls.ScrollViewer scrollViewer = this.FindVisualChild<ScrollViewer>(grid);
                if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible && scrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible)
                {
                    HandleContextMenuOpening(grid, p);
                    contextMenuHandled = true;
                }
            }

            if (!contextMenuHandled && originalContextMenu != null)
            {
                gd.ContextMenu = originalContextMenu;
            }

            // A right-click during cell editing commits the edit first, so the menu does not act
            // on a half-edited row.
            if (RightCurrentCellEditMode)
            {
                RightFolderListing.CommitEdit();
            }
        }

        /// <summary>
        /// Adjusts the remote context menu to the current view and selection just before it opens.
        /// </summary>
        private void RightFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // At the "Computer" root the menu is suppressed entirely.
                if (RightHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                }

                // A right-click on a column header hides New Folder and suppresses the menu.
                if (IsRightClickOnheader == true)
                {
                    RightNewFolder.Visibility = Visibility.Collapsed;
                    e.Handled = true;
                }
                else
                {
                    RightNewFolder.Visibility = Visibility.Visible;
                }

                // Rename is offered only for exactly one selected row.
                if (RightFolderListing.SelectedItems.Count != 1)
                {
                    RightRename.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RightRename.Visibility = Visibility.Visible;
                }

                // Delete and its separator need at least one selected row.
                if (RightFolderListing.SelectedItems.Count < 1)
                {
                    RightDelete.Visibility = Visibility.Collapsed;
                    Righteparator.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RightDelete.Visibility = Visibility.Visible;
                    Righteparator.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_ContextMenuOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Recomputes the selection count and size text for the status bar, and enables or disables
        /// the remote delete button and the transfer button.
        /// </summary>
        private void RightFolderListing_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var grid = sender as DataGrid;

                double dirTotalSize = 0;
                string totalTextSize = string.Empty;
                var folderList = grid.SelectedItems.OfType<FolderItem>().ToList();

                // Size is summed only when every selected item is a file; any folder in the
                // selection leaves the size text empty, since folder sizes are not known here.
                bool isFoldersPresent = folderList.Any(fi => fi.isFolder == true);
                if (!isFoldersPresent)
                {
                    dirTotalSize = folderList.Sum(fi => fi.SizeInBytes);
                    // The raw byte count is shown as a plain number. Example: files of 100 and 250
                    // bytes give "350". A sum of 0 gives "0 bytes".
                    totalTextSize = dirTotalSize > 0 ? dirTotalSize.ToString() : "0 bytes";
                }

                // Captured outside the dispatcher call so the message code uses the count taken at
                // the start of this handler.
                int SelectionCount = RightFolderListing.SelectedItems.Count;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    if (SelectionCount == 1)
                    {
                        RemoteItemsSelectedCountMsg = String.Format(" |  {0} {1} ", SelectionCount, Properties.strings.String_item_selected);
                        RemoteItemsSelectedSizeMsg = totalTextSize;
                    }
                    else if (SelectionCount > 1)
                    {
                        RemoteItemsSelectedCountMsg = String.Format(" |  {0} {1} ", SelectionCount, Properties.strings.String_items_selected);
                        RemoteItemsSelectedSizeMsg = totalTextSize;
                    }
                    else
                    {
                        RemoteItemsSelectedCountMsg = "";
                        RemoteItemsSelectedSizeMsg = "";
                    }
                }));

                // A disabled Home button is taken as the remote side being unavailable, so both
                // buttons are disabled whatever is selected.
                if (!RemoteHome.IsEnabled)
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        hostToViewer.IsEnabled = false;
                        RightTopPanelDeleteBtn.IsEnabled = false;
                        RightTopPanelDeleteBtn.Opacity = 0.5;
                    }));
                }
                else
                {
                    // With no selection both buttons are dimmed to half opacity and disabled.
                    if (RightFolderListing.SelectedItems.Count == 0 || RightFolderListing.SelectedItem == null)
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            hostToViewer.IsEnabled = false;
                            RightTopPanelDeleteBtn.IsEnabled = false;
                            RightTopPanelDeleteBtn.Opacity = 0.5;
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // The transfer button also depends on IsLocalNotInRoot, so it stays
                            // disabled unless that flag is true.
                            hostToViewer.IsEnabled = IsLocalNotInRoot;
                            RightTopPanelDeleteBtn.IsEnabled = true;
                            RightTopPanelDeleteBtn.Opacity = 1;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RightFolderListing_SelectionChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Leaving the grid resets the cursor to the arrow unless the wait cursor is showing.
        /// </summary>
        private void RightFolderListing_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void ReceiveText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The hand cursor is set on hover unless the window shows the wait cursor.
        /// </summary>
        private void ReceiveText_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Restores the arrow cursor on leave unless a wait cursor override is active.
        /// </summary>
        private void ReceiveText_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
    }
}
