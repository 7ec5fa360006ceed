/*
 * Handles creating and renaming entries in the right-hand listing of the remote computer, and
 * type-to-search in the listings. Creating a folder and renaming each send a length-prefixed
 * request over the shared SocketCommunication instance and read a 4-byte acknowledgment. After a
 * socket or disposed-object exception they reconnect and resend the request. After the request, a
 * separate STA thread reloads the remote listing, then uses the UI dispatcher to select and scroll
 * to the affected row. For a new folder it also opens that row's name cell for editing.
 * App.IsWebSocketFreeDic[0], waitBeforeClose and Mouse.OverrideCursor are set while a request is
 * pending and restored when the work finishes or fails.
 */
using Microsoft.Win32;
using Spire.Pdf;
using System.Drawing.Imaging;
using System.Printing;
using ObbeZa;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;

using System;
using System.Collections.Concurrent;
//using ObbeZa.MultipleFileTransfer;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Shapes;
using System.Management;
//using ObbeZa.AttendForms.Popup;
using System.Windows.Threading;
//using CommonUtility;
using System.Security.AccessControl;
using System.Security.Principal;
using ObbeZa.Properties;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region MyPCGetFileTransferListing
        /// <summary>
        /// CreateNewFolderRemoteListingAsync
        /// </summary>
        private void CreateNewFolderRemoteListingAsync(string RemotePath, string newName)
        {
            // This runs on the worker thread started by the create-folder click. The catch
            // releases the busy flags and the wait cursor that the click handler left set once it
            // handed cleanup to this thread.
            try
            {
                // The listing is reloaded before the lookup below so that RightFolderList already
                // holds the new folder. The reload runs here, off the UI thread, so a slow remote
                // listing does not freeze the window.
                RefreshRemoteFolderListing(RemotePath, false);

                RPCFTLog.WriteLogFile("remote new folder name: " + newName);
                // Grid selection, scrolling and editing must happen on the UI thread. Invoke runs
                // this block there and makes the worker wait until it is done.
                System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    FolderItem newFolderItem = new FolderItem();
                    // newName is the full path returned by RemoteNewFolderForAsync, and it is
                    // matched against each entry's Path. First throws when no entry has that path,
                    // for example when creation failed and an empty path came back.
                    newFolderItem = RightFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == newName).First();

                    RPCFTLog.WriteLogFile("remote new folder name: "+ newFolderItem.Folder + " path: "+newFolderItem.Path + " displayName: "+newFolderItem.DisplayName);
                    
                    // Both the selection and RightCurrentContextItem are set, because
                    // SetCurrentRightItemInEditMode and RemoteRename work from them rather than
                    // from the click.
                    RightFolderListing.SelectedItem = this.RightCurrentContextItem = newFolderItem;
                    // The row is scrolled into view and the layout is updated so that its cells
                    // exist before BeginEdit is called on them.
                    RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                    RightFolderListing.UpdateLayout();
                    // Opens the new folder's name cell so the user can type a name straight away.
                    // Committing that name later goes through the RemoteRename path.
                    SetCurrentRightItemInEditMode(true, null);
                    waitBeforeClose = false;
                }));
            }
            catch (Exception ex)
            {
                // Reached when the reload or the lookup throws. It undoes each flag the click
                // handler set, because that handler's finally skipped its cleanup once
                // _calledRemoteNewFolder became true.
                RPCFTLog.WriteLogFile("E @ CreateNewFolderRemoteListingAsync : " + ex.ToString());
                waitBeforeClose = false;
                // Marks the socket channel as free again so other operations that check this entry
                // may proceed.
                App.IsWebSocketFreeDic[0] = true;
                System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    // Mouse.OverrideCursor belongs to the UI thread, so this thread resets it
                    // through the dispatcher.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }));
            }
        }
        #endregion
        /// <summary>
        /// Sends the create request synchronously on the UI thread, then passes the listing reload
        /// and the selection to a worker thread. The flags set at the top are cleared either by the
        /// finally below or by the worker.
        /// </summary>
        private void RightTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {
            // Entry 0 is marked busy for the whole create, and the wait cursor is shown until one
            // of the cleanup paths restores the arrow.
            App.IsWebSocketFreeDic[0] = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // Stays true while the remote operation is pending. It is cleared either by the
            // finally block here or later by CreateNewFolderRemoteListingAsync.
            waitBeforeClose = true;
            // Records whether cleanup has passed to the worker thread. While it stays false, the
            // finally block restores the cursor and the flags itself.
            bool _calledRemoteNewFolder = false;
            string newName, RemotePath;
            try
            {
                string folderName = RightHeader.Text;
                // An empty header means no remote folder is open. Returning here still runs the
                // finally, which resets the flags because _calledRemoteNewFolder is still false.
                if (string.IsNullOrEmpty(folderName))
                {
                    return; // other wise root folder path will get left \\ at the end just to accomodating empty new folder name
                }
                // Adds a trailing backslash so the remote side gets a directory path: "C:\Data"
                // becomes "C:\Data\", while "C:\Data\" is left unchanged.
                if(!folderName.EndsWith(@"\"))
                {
                    folderName = folderName + @"\";
                }

                // This blocks until the acknowledgment arrives. It returns the created folder's
                // path on success, an empty string for a rejected request, or the folderName
                // passed in when the WebSocket check fails.
                newName = RemoteNewFolderForAsync(folderName);
                // Set even when creation was refused. In that case the worker's lookup finds no
                // matching entry, and the worker's catch does the cleanup.
                _calledRemoteNewFolder = true;

                // The header text is copied into a local, without the added backslash, so the
                // worker never has to read a UI control from its own thread.
                RemotePath = RightHeader.Text.ToString();

                // The reload can take time, so it runs on its own thread and the UI stays
                // responsive.
                Thread worker = new System.Threading.Thread(() =>
                {
                    CreateNewFolderRemoteListingAsync(RemotePath, newName);
                });

                // The apartment state can only be set before Start, so it is fixed here.
                worker.SetApartmentState(ApartmentState.STA);
                worker.Start();
            }
            catch (System.Exception ex)
            {

                // Only logged. If the exception came before _calledRemoteNewFolder was set, the
                // finally below still restores the cursor and flags.
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + ex.ToString());
            }
            finally
            {
                // Cleans up only when no worker was started. Otherwise
                // CreateNewFolderRemoteListingAsync owns the reset, and resetting here would clear
                // the flags while the reload is still running.
                if (!_calledRemoteNewFolder)
                {
                    waitBeforeClose = false;
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    App.IsWebSocketFreeDic[0] = true;
                }
            }

        }

        /// <summary>
        /// Despite the name, this runs synchronously on the caller's thread. It sends type byte 40,
        /// a 4-byte path length and the UTF-8 path. On a success acknowledgment it then reads back
        /// a length-prefixed path for the created folder.
        /// </summary>
        private string RemoteNewFolderForAsync(string folderName)
        {
            // For connection types 2 and 4 the WebSocket link is checked first. If that check
            // fails, the method reports an error and returns the requested folderName unchanged,
            // without sending anything.
            if(App.connType == 2 || App.connType == 4)
            {
                bool stat = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (stat == false)
                {
                    RPCFTLog.WriteLogFile("RemoteNewFolderForAsync Websockcheck : " + stat.ToString());
                    UpdateMultipleTransferLogsUI("Folder path " + folderName + " could not be created at remote computer");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not Create folder", 1, "");
                    return folderName;
                }
            }
            // The loop repeats only after socket or disposed-object exceptions, once reconnection
            // has been started. Each pass resends the whole request from the type byte onward.
            bool _repeatOperations = true;
            string folderPath = string.Empty;
            while (_repeatOperations)
            {
                try
                {
                    // Wire format: [1 byte type][Int32 length][UTF-8 path bytes]. BitConverter
                    // writes the length in the machine's byte order.
                    byte[] FTPSendType = new byte[1]; //type
                    FTPSendType[0] = 40; //  Create new folder

                    // The length is a byte count, not a character count. For example, "C:\Ü\" is 5
                    // characters but 6 UTF-8 bytes.
                    byte[] pathToCreate = Encoding.UTF8.GetBytes(folderName); //folderpath
                    int pathLength = pathToCreate.Length;

                    SocketCommunication.GetInstance.Send(FTPSendType, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(pathToCreate, pathLength, 0, false);

                    byte[] Acknowledgment = new byte[4] { 0, 0, 0, 0 };

                    // The 4-byte acknowledgment is read into the zero-filled buffer and then
                    // converted with BitConverter.
                    SocketCommunication.GetInstance.Receive(ref Acknowledgment,4, 0, 0,false);

                    int ack = BitConverter.ToInt32(Acknowledgment, 0);
                    // Only this acknowledgment is followed by the returned path. Any other value
                    // is treated as a refusal, and nothing more is read for it.
                    if (ack == (int)FileTransferDataTypes.ComConstants.ACK_REMOTENEWFOLDERSUCCESS)
                    {
                        int recievePathlength = 0;
                        byte[] receivedPathLength = new byte[4];

                        SocketCommunication.GetInstance.Receive(ref receivedPathLength, 4, 0, 0,false);
                        // The remote side sends the path length first, as an Int32 in the same
                        // byte order as the request.
                        recievePathlength = BitConverter.ToInt32(receivedPathLength, 0);

                        // Reads exactly that many bytes in chunks. A negative length throws, and
                        // the general catch below ends the loop without a retry.
                        byte[] PathReceivedInBytes = ReceiveRemoteBytes(recievePathlength);
                        string _newFolderName = Encoding.UTF8.GetString(PathReceivedInBytes, 0, recievePathlength);


                        // The received path goes through WindowsPath before it is stored. This
                        // converted form is the value the caller matches against listing paths.
                        _newFolderName = WindowsPath(_newFolderName);
                        folderPath = _newFolderName; 


                        RPCFTLog.WriteLogFile("Remote New Folder Creation Success: " + _newFolderName);
                        // Success is reported in three places: the log file, the progress text and
                        // the transfer log panel.
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + _newFolderName);
                        UpdateMultipleTransferLogsUI("Folder path " + _newFolderName + " created at remote computer");
                    }
                    else
                    {
                        // On a refusal folderPath stays empty, so the caller gets an empty string
                        // and finds no row to select.
                        RPCFTLog.WriteLogFile("Remote New Folder Creation failed at location....." + folderName);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + ack.ToString());
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Thefolder + "  \"" + folderName + "\" " + global::ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied);
                        UpdateMultipleTransferLogsUI("Folder path " + folderName + " could not be created at remote computer");

                        CommonUtilityFunctions.ShowSmallMsgBox(this, "Could not create the Remote folder", 1, "");
                    }

                    // Reached after either kind of acknowledgment, so the loop ends once a reply
                    // has been processed.
                    _repeatOperations = false;
                }
                catch (SocketException se)
                {
                    // InitiateReconnection starts reconnecting and CheckForReconnection is then
                    // called. _repeatOperations stays true, so the request is sent again on the
                    // next pass.
                    InitiateReconnection("RemoteNewFolderForAsync SocketException", 0, se.ToString());
                    CheckForReconnection("RemoteNewFolderForAsync SocketException", 0);
                }
                catch (ObjectDisposedException ode)
                {
                    InitiateReconnection("RemoteNewFolderForAsync ObjectDisposedException", 0, ode.ToString());
                    CheckForReconnection("RemoteNewFolderForAsync ObjectDisposedException", 0);
                }
                catch (System.Exception ex)
                {
                    // Any other exception ends the loop, and the method returns the empty
                    // folderPath.
                    _repeatOperations = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + ex.ToString());
                }
            }
            return folderPath;
        }

        /// <summary>
        /// Reads exactly length bytes from the shared socket in chunks of at most 4096 bytes. For
        /// example, 10000 bytes are read as 4096, 4096 and 1808. A length of 0 returns an empty
        /// array.
        /// </summary>
        private static byte[] ReceiveRemoteBytes(int length)
        {
            // A negative length read from the wire is rejected before any allocation.
            if (length < 0)
            {
                throw new InvalidDataException("Invalid length received from remote computer: " + length);
            }
            using (MemoryStream received = new MemoryStream())
            {
                int remaining = length;
                while (remaining > 0)
                {
                    // Caps each read at 4096 bytes, so a large length never allocates one buffer
                    // of that size per read.
                    int chunkLength = Math.Min(remaining, 4096);
                    byte[] chunk = new byte[chunkLength];
                    // Each call asks Receive for chunkLength bytes, and the whole chunk is then
                    // appended to the stream.
                    SocketCommunication.GetInstance.Receive(ref chunk, chunkLength, 0, 0, false);
                    received.Write(chunk, 0, chunkLength);
                    remaining -= chunkLength;
                }
                // The result holds exactly length bytes, in the order they were received.
                return received.ToArray();
            }
        }

        /// <summary>
        /// Edits a row only when the selection is a FolderItem, at least one cell is selected and
        /// no right-hand cell is already being edited. It moves CurrentCell to the first selected
        /// cell and starts editing there.
        /// </summary>
        private void SetCurrentRightItemInEditMode(bool EditMode, object sender)
        {
            if ((RightFolderListing.SelectedItem is FolderItem))
            {
                this.RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;
                // The RightCurrentCellEditMode check stops a second BeginEdit while a cell is
                // already being edited.
                if ((RightFolderListing.SelectedCells.Count > 0) && !RightCurrentCellEditMode)
                {
                    DataGridCellInfo clickedCellInfo = RightFolderListing.SelectedCells[0];

                    // The row index comes from the item's position in Items, and the column is
                    // chosen by its DisplayIndex.
                    int clickedRowIndex = RightFolderListing.Items.IndexOf(clickedCellInfo.Item);
                    int clickedColumnIndex = clickedCellInfo.Column.DisplayIndex;

                    // BeginEdit acts on CurrentCell, so CurrentCell is set to the chosen row and
                    // column first.
                    RightFolderListing.CurrentCell = new
                        DataGridCellInfo(RightFolderListing.Items[clickedRowIndex],
                        RightFolderListing.Columns[clickedColumnIndex]);
                    RightFolderListing.Focus();
                    RightFolderListing.BeginEdit();
                    // Marks that a right-hand rename is in progress.
                    _isFolderInRename = true;
                }
            }
        }


        /// <summary>
        /// Shows a hand cursor over the new-folder button, unless the window's own Cursor property
        /// is Wait.
        /// </summary>
        private void RightTopPanelCreateNewFolderBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        /// <summary>
        /// Restores the arrow cursor when the mouse leaves, with the same Wait check as on entry.
        /// </summary>
        private void RightTopPanelCreateNewFolderBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        #region Rename(MyPC and Other side)
        /// <summary>
        /// User triggered rename for right remote
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditableTextBlockRight_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press sets RightEdit. Only Enter commits the rename, and it does so
            // synchronously between marking the socket channel busy and free.
            try
            {
                this.RightEdit = true;
                if ((e.Key == Key.Return))
                {
                    // isEnterpressed tells EditableTextBlock_LostKeyboardFocus not to call
                    // RemoteRename again when focus leaves the box after this commit.
                    isEnterpressed = true;

                    // The channel stays busy only while RemoteRename runs. The listing reload it
                    // starts continues on its own thread after the flag is cleared.
                    App.IsWebSocketFreeDic[0] = false;
                    this.RightEdit = false;
                    RemoteRename(sender);
                    RightCurrentCellEditMode = false;
                    App.IsWebSocketFreeDic[0] = true;

                    // Moving focus away ends the text edit. The resulting focus-loss event sees
                    // isEnterpressed set, so it skips a second rename.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    }
                }
                else
                {
                    // Any other key clears isEnterpressed, so a later click elsewhere commits the
                    // name through the focus-loss handler.
                    isEnterpressed = false;
                }
            }
            catch (System.Exception ex)
            {

                RPCFTLog.WriteLogFile("E @ EditableTextBlockRight_KeyDown : " + ex.ToString());
            }
        }
          
        /// <summary>
        /// On Autorename LEft and MyPC - on change in textblock imitate TextboxLostedFocus actions 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditableTextBlock_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Commits a rename when the edit box loses focus without Enter, for example when the
            // user clicks elsewhere.
            try
            {
                // Returns early when IsRenameCallMultipletime is set, so this event does not start
                // another rename.
                if (IsRenameCallMultipletime == true)
                {
                    return;
                }

                if (isEnterpressed == false)
                {

                    // anyWhereClick tells RemoteRename that empty text after a click-away means a
                    // silent cancel rather than an error.
                    anyWhereClick = true;
                    App.IsWebSocketFreeDic[0] = false;
                    RemoteRename(sender);
                    App.IsWebSocketFreeDic[0] = true;
                }
            }
            catch (Exception ex)
            {

                RPCFTLog.WriteLogFile("E @ EditableTextBlock_LostKeyboardFocus : " + ex.ToString());
            }
        }
        /// <summary>
        /// Reads the typed name from the first TextBox named EditTextBox inside the right grid. It
        /// builds the destination as the parent of the current path plus that name and calls the
        /// folder or file rename. It then starts a worker to reload the listing and select the
        /// right row.
        /// </summary>
        private void RemoteRename(object sender)
        {
            bool RenameSuccess = false;
            string sourceDirectory = string.Empty;
            string destinationDirectory = string.Empty;
            rightRemoteRename = true;
            bool updateMsgFlag = false;
            // to show context menu options as disabled..... Start
            IsFolderAndFileInEditMode = false;
            // to show context menu options as disabled..... End
            bool bRefreshList = false;
            // Stays empty when no EditTextBox is found, and then one of the empty-name branches
            // below is taken.
            string _todisplayname = "";
            foreach (var editTextBox in FindVisualChildren<TextBox>(RightFolderListing))
            {
                if (editTextBox.Name == "EditTextBox")
                {
                    _todisplayname = editTextBox.Text;
                    break;
                }
            }
            _todisplayname = _todisplayname.Trim();
            // updateMsgFlag is set only when the trimmed name differs from the displayed one. It
            // later decides whether a success message is shown.
            if (this.RightCurrentContextItem != null && this.RightCurrentContextItem.DisplayName != _todisplayname)
            {
                updateMsgFlag = true;
            }
            // With no context item, nothing is sent and no reload thread is started.
            if (RightCurrentContextItem == null)
            {
                RPCFTLog.WriteLogFile("RightCurrentContextItem is null @ RemoteRename");
                return;
            }
            if (!string.IsNullOrEmpty(_todisplayname))
            {
                if (RightCurrentContextItem.isFolder)
                {
                    sourceDirectory = this.RightCurrentContextItem.Path;
                    // Keeps everything up to and including the last separator. For example,
                    // "C:\Data\old.txt" renamed to "new.txt" gives "C:\Data\new.txt".
                    string _tempPath = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = _tempPath + _todisplayname;
                    try
                    {
                        // An unchanged name skips the network request, counts as a success and
                        // leaves bRefreshList false, so no reload happens.
                        if (sourceDirectory != destinationDirectory)
                        {
                            // RemoteRenameFolderAsync handles its own socket errors and retries.
                            // The catches here only see exceptions that escape it.
                            RenameSuccess = RemoteRenameFolderAsync(sourceDirectory, destinationDirectory);
                            bRefreshList = true;
                        }
                        else
                        {
                            RenameSuccess = true;
                        }
                    }
                    catch (SocketException se)
                    {
                        // These catches start reconnection without retrying the rename.
                        // RenameSuccess stays false, so the worker reselects the original path.
                        InitiateReconnection("RemoteRename Folder SocketException", 0, se.ToString());
                    }
                    catch (ObjectDisposedException ode)
                    {
                        InitiateReconnection("RemoteRename Folder ObjectDisposedException", 0, ode.ToString());
                    }
                    catch (System.Exception ex)
                    {
                        // to show context menu options as disabled..... Start
                        IsFolderAndFileInEditMode = false;
                        // to show context menu options as disabled..... End

                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1, "");
                        RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + ex.ToString());

                        try
                        {
                            // Reloads the listing with null arguments so the grid shows the remote
                            // state again after a failed rename.
                            RemoteRefresh_Click(null, null);

                        }
                        catch (Exception ex3444)
                        {

                            RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown refresh: " + ex3444.ToString());
                        }
                    }
                }
                else
                {
                    sourceDirectory = this.RightCurrentContextItem.Path;
                    string _tempPath = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    destinationDirectory = _tempPath + _todisplayname;
                    try
                    {
                        if (sourceDirectory != destinationDirectory)
                        {
                            // For files the request goes to RemoteRenameFileAsync, and the
                            // selected row's Folder is then set to the new name.
                            RenameSuccess = RemoteRenameFileAsync(sourceDirectory, destinationDirectory);
                            bRefreshList = true;
                         
                            (RightFolderListing.SelectedItem as FolderItem).Folder = _todisplayname;
                        }
                        else
                        {
                            RenameSuccess = true;
                        }
                    }
                    catch (SocketException se)
                    {
                        InitiateReconnection("RemoteRename File SocketException", 0, se.ToString());
                    }
                    catch (ObjectDisposedException ode)
                    {
                        InitiateReconnection("RemoteRename File ObjectDisposedException", 0, ode.ToString());
                    }
                    catch (System.Exception ex)
                    {

                        // Non-socket failures only show a message and log. bRefreshList is still
                        // true if the call had started, so the worker reloads the listing.
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1, "");
                        RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + ex.ToString());
                    }
                }
            }
            else if (anyWhereClick)
            {
                // An empty name left by clicking away sends nothing and counts as a success.
                // anyWhereClick is reset, so a later empty commit with Enter reports an error.
                bRefreshList = true;
                RenameSuccess = true;
                anyWhereClick = false;
            }
            else
            {
                // An empty name committed with Enter is an error. The listing is still reloaded so
                // the row shows its old name again.
                if (this.RightCurrentContextItem.isFolder)
                {
                    RPCFTLog.WriteLogFile("Remote Rename Folder Name is Empty");
                    UpdateMultipleTransferLogsUI("Folder path : " +RightCurrentContextItem.Path+ " Could not be renamed to Empty");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1, "");
                }
                else
                {
                    RPCFTLog.WriteLogFile("Remote Rename File Name is Empty");
                    UpdateMultipleTransferLogsUI("File path : " + RightCurrentContextItem.Path + " Could not be renamed to Empty");
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1, "");
                }
                bRefreshList = true;
                RenameSuccess = true;
            }
            RPCFTLog.WriteLogFile("Refresh RemoteList for   [" + RPCConstants.RightSourcePath + "] - " + Convert.ToString(bRefreshList));

            // Every path that gets past the null check ends here. The reload and reselection run
            // on a separate STA thread using the values computed above.
            Thread worker = new System.Threading.Thread(() =>
            {
                RenameFileFolderRemoteListingAsync(bRefreshList, RenameSuccess, updateMsgFlag, sourceDirectory, destinationDirectory);
            });

            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }

        #region Right Context Menu changes

        /// <summary>
        /// RenameFileFolderRemoteListingAsync
        /// </summary>
        private void RenameFileFolderRemoteListingAsync(bool bRefreshList, bool RenameSuccess, bool updateMsgFlag, string sourceDirectory, string destinationDirectory)
        {
            // Runs on the worker from RemoteRename. It optionally reloads the folder in
            // RPCConstants.RightSourcePath, then selects a row on the UI thread and resets the
            // cursor.
            try
            {

                if (bRefreshList)
                {
                    // The reload uses the current right-hand source path, not the parent of the
                    // renamed item.
                    RefreshRemoteFolderListing(RPCConstants.RightSourcePath, false);
                }

                System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    try
                    {
                        // After a failure the row is found by its old path; after a success, by
                        // the destination path. First throws when no row matches, and the inner
                        // catch logs it.
                        if (!RenameSuccess)
                        {
                            FolderItem newFolderItem = new FolderItem();
                            newFolderItem = RightFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == sourceDirectory).First();
                            RightFolderListing.SelectedItem = this.RightCurrentContextItem = newFolderItem;
                            RightFolderListing.UpdateLayout();
                            RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                        }
                        else
                        {
                            FolderItem newFolderItem = new FolderItem();
                            // Skips the lookup when the listing is empty. A listing without the
                            // destination path still makes First throw into the catch below.
                            if (RightFolderList.Count > 0)
                            {
                                newFolderItem = RightFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == destinationDirectory).First();
                                RightFolderListing.SelectedItem = this.RightCurrentContextItem = newFolderItem;
                                RightFolderListing.UpdateLayout();
                                RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                            }
                            if (updateMsgFlag)
                            {
                                // The message text uses the RemotefolderNewName field, not
                                // destinationDirectory.
                                UpdateProgress(global::ObbeZa.Properties.strings.Text_Successfullyrenamedthefilefolder + " : " + RemotefolderNewName);
                            }
                            this.IsFolderAndFileInEditMode = false;
                        }
                    }
                    catch (Exception ex)
                    {

                        RPCFTLog.WriteLogFile("Exception while RenameFileFolderRemoteListingAsync RemoteRename [" + ex.ToString() + "]");
                    }
                    // Placed after the inner try/catch, so the arrow cursor comes back whether or
                    // not the row lookup succeeded.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }));
            }
            catch (Exception ex)
            {

                RPCFTLog.WriteLogFile("E @ RenameFileFolderRemoteListingAsync : " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts an edit of the selected row's first column from the context menu. The wait cursor
        /// shown here is reset before the handler returns.
        /// </summary>
        private void RightRename_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            if (RightFolderListing.SelectedItem != null)
            {
                this.RightCurrentContextItem = RightFolderListing.SelectedItem as FolderItem;
                // Looks up the row index from the item, so it works regardless of which cell was
                // clicked.
                int rowIndex = this.RightFolderListing.Items.IndexOf(this.RightCurrentContextItem);
                int colIndex = 0;
                // Focus is placed on column 0 of that row before BeginEdit, so the edit opens in
                // that cell.
                this.SetFocusOnCell(this.RightFolderListing, rowIndex, colIndex);
                this.RightFolderListing.BeginEdit();
                _isFolderInRename = true;
            }
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        /// <summary>
        /// Renames a folder at the remote computer
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        private bool RemoteRenameFolderAsync(string oldName, string newName)
        {
            // Returns true only when the remote side acknowledges a successful rename. The
            // WebSocket check for connection types 2 and 4 returns false before anything is sent.
            if(App.connType == 2 || App.connType == 4)
            {
                bool stat = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (stat == false)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFolderAsync Websockcheck : " + stat.ToString());
                    UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed  at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1, "");
                    return false;
                }
            }
            bool _repeatOperations = true;

            bool isSuccess = false;
            // Held for the whole exchange, including retries, and cleared after the loop.
            waitBeforeClose = true;
            while (_repeatOperations)
            {
                try
                {
                    // Wire format: [1 byte type 3][Int32 old length][old UTF-8 path][Int32 new
                    // length][new UTF-8 path]. Both lengths are byte counts.
                    byte[] renameType = new byte[1];
                    renameType[0] = 3;

                    byte[] _oldName = Encoding.UTF8.GetBytes(oldName);
                    int _oldNameLength = _oldName.Length;

                    SocketCommunication.GetInstance.Send(renameType, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(_oldNameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(_oldName, _oldNameLength, 0, false);

                    byte[] _newName = Encoding.UTF8.GetBytes(newName);
                    int _newNameLength = _newName.Length;

                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(_newNameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(_newName, _newNameLength, 0, false);

                    byte[] Acknowledgment = new byte[4] { 0, 0, 0, 0 };

                    SocketCommunication.GetInstance.Receive(ref Acknowledgment,4, 0, 0,false);
                    int ack = BitConverter.ToInt32(Acknowledgment, 0);

                    // This acknowledgment is handled as a name clash only when RemotefolderNewName
                    // is non-empty; otherwise it falls to the failure branch. A true result from
                    // the box only logs, and a false one sends the overwrite code. isSuccess stays
                    // false either way.
                    if (ack == (int)FileTransferDataTypes.ComConstants.ACK_REMOTEFOLDERPRESENT && !string.IsNullOrEmpty(RemotefolderNewName))
                    {
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " already exists at remote computer");
                        if (CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1, ""))
                        {
                            RPCFTLog.WriteLogFile("This destination already contains a folder named :'" + newName + "   Rename operation ignored.");
                        }
                        else
                        {
                            // The overwrite reply is a 4-byte Int32 built from the same constants
                            // enumeration as the acknowledgments.
                            byte[] OverWriteFile = BitConverter.GetBytes((int)FileTransferDataTypes.ComConstants.ACK_REMOTERENAMING_OVERWRITE);
                            SocketCommunication.GetInstance.Send(OverWriteFile, 4, 0, false);
                        }
                    }
                    else if (ack == (int)FileTransferDataTypes.ComConstants.ACK_RENAMESUCCESS)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " renamed at remote computer to " + newName);
                        isSuccess = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("RemoteRename Folder Failed: " + ack.ToString());
                        UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed at remote computer to "+newName);
                        // When hostOsType is "4" and the acknowledgment is
                        // DIRECTORY_ACCESS_DENIED, a permissions message naming the old path is
                        // shown. Every other failure shows the generic message.
                        if(App.hostOsType=="4")
                        {
                            if(ack==(int)FileTransferDataTypes.ComConstants.DIRECTORY_ACCESS_DENIED)
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions."+oldName, 1, "");
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1, "");
                            }
                        }
                        else
                        {
                            
                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1, "");
                        }
                    }
                    // Any processed acknowledgment ends the loop, and IsFolderAndFileInEditMode is
                    // cleared so the context menu options are shown again.
                    _repeatOperations = false;
                    this.IsFolderAndFileInEditMode = false;
                }
                catch (SocketException se)
                {
                    // to show context menu options as disabled..... Start
                    this.IsFolderAndFileInEditMode = false;
                    // to show context menu options as disabled..... End
                    InitiateReconnection("RemoteRenameFolderAsync SocketException", 0, se.ToString());
                    // The loop keeps _repeatOperations true, so after reconnection the whole
                    // rename request is sent again.
                    CheckForReconnection("RemoteRenameFolderAsync SocketException", 0);
                }
                catch (ObjectDisposedException ode)
                {
                    InitiateReconnection("RemoteRenameFolderAsync ObjectDisposedException", 0, ode.ToString());
                    CheckForReconnection("RemoteRenameFolderAsync ObjectDisposedException", 0);
                }
                catch (System.Exception ex)
                {
                    // Other exceptions report the failure, end the loop and leave isSuccess false.
                    UpdateMultipleTransferLogsUI("Folder path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1, "");
                    _repeatOperations = false;
                    this.IsFolderAndFileInEditMode = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFolderAsync: " + ex.ToString());
                }
            }
            // Cleared once the loop ends, whatever the outcome.
            waitBeforeClose = false;
            return isSuccess;
        }
        /// <summary>
        /// Renames a file at the remote computer
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        private bool RemoteRenameFileAsync(string oldName, string newName)
        {

            // Mirrors RemoteRenameFolderAsync with type byte 2, and returns true only on the
            // rename-success acknowledgment. It does not clear IsFolderAndFileInEditMode itself.
            if(App.connType == 2 || App.connType == 4)
            {
                bool stat = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (stat == false)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFileAsync Websockcheck : " + stat.ToString());
                    UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1, "");
                    return false;
                }
            }
            bool isSuccess = false;
            bool _repeatOperations = true;
            waitBeforeClose = true;
            while (_repeatOperations)
            {
                try
                {
                    byte[] renameType = new byte[1];
                    // Same layout as the folder request; only this type byte differs.
                    renameType[0] = 2;

                    byte[] _oldName = Encoding.UTF8.GetBytes(oldName);
                    int _oldNameLength = _oldName.Length;

                    SocketCommunication.GetInstance.Send(renameType, 1, 0, false);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(_oldNameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(_oldName, _oldNameLength, 0, false);

                    byte[] _newName = Encoding.UTF8.GetBytes(newName);
                    int _newNameLength = _newName.Length;

                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(_newNameLength), 4, 0, false);
                    SocketCommunication.GetInstance.Send(_newName, _newNameLength, 0, false);

                    byte[] Acknowledgment = new byte[4] { 0, 0, 0, 0 };

                    SocketCommunication.GetInstance.Receive(ref Acknowledgment,4, 0, 0,false);
                    int ack = BitConverter.ToInt32(Acknowledgment, 0);
                    // The raw acknowledgment value is logged before it is classified.
                    RPCFTLog.WriteLogFile("Remote Rename ack : " + ack.ToString());
                    // The name-clash branch again needs a non-empty RemotefolderNewName. After the
                    // box, either the rename is skipped or the 4-byte overwrite code is sent, and
                    // false is returned in both cases.
                    if (ack == (int)FileTransferDataTypes.ComConstants.ACK_REMOTEFOLDERPRESENT && !string.IsNullOrEmpty(RemotefolderNewName))
                    {
                        UpdateMultipleTransferLogsUI("File path "+ oldName +" already exists at remote computer");
                        if (CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1, ""))
                        {
                            RPCFTLog.WriteLogFile(global::ObbeZa.Properties.strings.Message_Thisdestinationalreadycontainsafilenamed + newName + "   " + global::ObbeZa.Properties.strings.Message_Renameoperationignored);
                        }
                        else
                        {
                            byte[] OverWriteFile = BitConverter.GetBytes((int)FileTransferDataTypes.ComConstants.ACK_REMOTERENAMING_OVERWRITE);
                            SocketCommunication.GetInstance.Send(OverWriteFile, 4, 0, false);
                        }
                    }
                    else if (ack == (int)FileTransferDataTypes.ComConstants.ACK_RENAMESUCCESS)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        UpdateMultipleTransferLogsUI("File path " + oldName + " renamed at remote computer to " + newName);
                        isSuccess = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Rename File failed : " + ack.ToString());
                        UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                        // A permissions-specific message is shown only for hostOsType "4" with the
                        // access-denied acknowledgment.
                        if (App.hostOsType == "4")
                        {
                            if (ack == (int)FileTransferDataTypes.ComConstants.DIRECTORY_ACCESS_DENIED)
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions."+oldName, 1, "");
                            }
                            else
                            {
                                CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1, "");
                            }
                        }
                        else
                        {

                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1, "");
                        }
                    }
                    // Ends the loop after any processed acknowledgment.
                    _repeatOperations = false;
                }
                catch (SocketException se)
                {
                    InitiateReconnection("RemoteRenameFileAsync SocketException", 0, se.ToString());
                    // The loop repeats, so the file rename is sent again from the type byte after
                    // reconnection.
                    CheckForReconnection("RemoteRenameFileAsync SocketException", 0);
                }
                catch (ObjectDisposedException ode)
                {
                    InitiateReconnection("RemoteRenameFileAsync ObjectDisposedException", 0, ode.ToString());
                    CheckForReconnection("RemoteRenameFileAsync ObjectDisposedException", 0);
                }
                catch (System.Exception ex)
                {
                    UpdateMultipleTransferLogsUI("File path " + oldName + " could not be renamed at remote computer to " + newName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1, "");
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFile.... " + ex.ToString());
                    _repeatOperations = false;
                }
            }
            // Cleared after the loop, on success, on a refusal and on a non-socket exception
            // alike.
            waitBeforeClose = false;
            return isSuccess;
        }

        #endregion

        /// <summary>
        /// Builds a lowercase search prefix from typed keys, ignoring Escape ("\x1b") and Backspace
        /// ("\b"). The first key starts a search thread at once. Later keys go through
        /// debounceTimer, and debounceTimerTextReset clears the prefix after a pause.
        /// </summary>
        private void FolderListingSearch(string strkey, string leftorright)
        {
            if (strkey != "\x1b" && strkey != "\b")
            {
                searchtext += strkey;
                searchtext = searchtext.ToLower();
                RPCFTLog.WriteLogFile("searchtext : " + searchtext);
                // Snapshot for the immediate search. The debounced action below re-reads the
                // shared searchtext when it runs.
                string ssearchtext = searchtext;
                // A length of 1 means this key starts a new prefix, so the search starts without
                // waiting for more keys.
                if (searchtext.Length == 1)
                {
                    Thread worker = new System.Threading.Thread(() =>
                    {
                        FolderListingSearchInThread(ssearchtext, leftorright);
                    });

                    worker.SetApartmentState(ApartmentState.STA);
                    worker.Start();
                }
                else
                {
                    // Called with a value of 100 at ApplicationIdle priority. The search inside it
                    // is built from searchtext as it stands when the action runs.
                    debounceTimer.Debounce(100, parm =>
                    {
                        RPCFTLog.WriteLogFile("searchtext 1 r : " + ssearchtext);
                        if (!string.IsNullOrEmpty(searchtext))
                        {
                            List<char> charlist = searchtext.ToCharArray().ToList();
                            // Repeating one letter collapses to that letter. For example, "aaa"
                            // becomes "a", so the search uses a single-letter prefix instead of
                            // three identical letters.
                            if(charlist.Distinct().Count() ==1)
                            {
                                ssearchtext = charlist[0].ToString();
                            }
                        }
                        Thread worker = new System.Threading.Thread(() =>
                        {
                            FolderListingSearchInThread(ssearchtext, leftorright);
                        });

                        worker.SetApartmentState(ApartmentState.STA);
                        worker.Start();
                    }, null, DispatcherPriority.ApplicationIdle);
                }

                // Called with a value of 1000. When the action runs it empties searchtext, so the
                // next key has length 1 and starts a fresh search.
                debounceTimerTextReset.Debounce(1000, parm =>
                {
                    RPCFTLog.WriteLogFile("searchtext 1 : " + searchtext);
                    searchtext = String.Empty;
                }, null, DispatcherPriority.ApplicationIdle);
            }
        }
    }
}
