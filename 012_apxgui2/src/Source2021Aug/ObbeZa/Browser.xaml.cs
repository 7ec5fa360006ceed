/*
 * Renames, creates and deletes items on the remote side of the browser. Every request goes over
 * the shared SocketCommunication instance as one command byte, a 4-byte length and the UTF-8 name,
 * and the reply is a 4-byte acknowledgement code. When a SocketException or
 * ObjectDisposedException occurs, the methods do several things: they send "105|network break
 * down" through ClientPipe in standalone mode, close the raw socket or websocket, clear
 * Connectionestablished, and, when launched from the suite, start StartSuiteReconnection on a
 * thread unless one is still alive. New-folder and delete requests repeat inside a do/while until
 * a reply is read, a non-transport error occurs, or ExecuteWithDelay reports that retrying is
 * over. RemoteRename runs after the edit box commits its text; it picks a folder or file request,
 * then refreshes the remote listing and reselects the affected row.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Microsoft.Win32;
using WindowsHook;
// using RPCFileTransfer;
using Borgstrup.EditableTextBlock;
using GongSolutions.Wpf.DragDrop;
using System.Web.Script.Serialization;
using System.Timers;
using WebSocketClient;
using System.Windows.Media.Animation;

namespace ObbeZa
{
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        #region Rename

        #region Remote

        /// <summary>
        /// Commits an inline rename in the right (remote) list. The new name is read from the
        /// sender, which is cast with "as" to EditableTextBlock. A folder or file rename request is
        /// sent for RightCurrentContextItem. The listing is then refreshed and the old or new row
        /// is reselected, depending on whether the rename succeeded. It makes one attempt with no
        /// retry loop, and returns nothing; the result shows only through selection and progress
        /// text.
        /// </summary>
        private void RemoteRename(object sender)
        {
            // renamed stays false unless the rename call returns true or source and destination
            // are equal. Later it decides whether the old or the new path is searched for when
            // reselecting the row.
            bool renamed = false;
            string sourceDirectory = string.Empty;
            string destinationDirectory = string.Empty;
            // Set before any request is made and not cleared anywhere in this method.
            rightRemoteRename = true;
            bool folderNameUpdated = false;
            IsFolderAndFileInEditMode = false;
            // The new name is stored in the shared RemotefolderNewName field, so other members of
            // the class can see the last name typed.
            RemotefolderNewName = (sender as Borgstrup.EditableTextBlock.EditableTextBlock).Text;
            // folderNameUpdated only decides whether the success text is shown at the end. An
            // unchanged name still counts as renamed, but it shows no progress message.
            if (RightCurrentContextItem.DisplayName != RemotefolderNewName)
            {
                folderNameUpdated = true;
            }

            // Both branches build the destination the same way; only the request sent and the
            // error message differ.
            if (RightCurrentContextItem.isFolder)
            {
                sourceDirectory = RightCurrentContextItem.Path;
                // Keeps everything up to and including the last separator and appends the new
                // name. For example, "C:\Data\Old" renamed to "New" gives dir "C:\Data\" and
                // destination "C:\Data\New". If the path has no separator, LastIndexOf gives -1,
                // the substring length becomes 0, and the destination is the bare new name.
                string dir = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                destinationDirectory = dir + RemotefolderNewName;

                try
                {
                    // The comparison is ordinal and case-sensitive, so a change of letter case
                    // alone is still sent to the remote side. Identical paths skip the round trip
                    // and count as success.
                    if (sourceDirectory != destinationDirectory)
                        renamed = RemoteRenameFolderAsync(sourceDirectory, destinationDirectory);
                    else
                        renamed = true;
                }
                catch (SocketException socketException)
                {
                    // The pipe notification and its log line are written only when the app was not
                    // launched by the suite.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                    }

                    // The connection is marked lost and the status bar text updated. There is no
                    // retry here, so renamed stays false and the old path is reselected after the
                    // refresh.
                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    // At most one reconnection thread runs at a time. A new thread is created only
                    // if none exists or the previous one has finished, and only while
                    // App.SuiteReconnect is false.
                    if (App.suiteLaunch && App.SuiteReconnect == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + socketException.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + socketException.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                }
                catch (ObjectDisposedException fileEx)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + fileEx.ToString());
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    if (App.suiteLaunch && App.SuiteReconnect == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + fileEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection ..." + fileEx.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                }
                catch (Exception ex)
                {
                    IsFolderAndFileInEditMode = false;
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                    RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + ex.ToString());
                    try
                    {
                        RemoteRefresh_Click(null, null);
                    }
                    catch (Exception ex2)
                    { RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown refresh: " + ex2.ToString()); }
                }
            }
            else
            {
                sourceDirectory = RightCurrentContextItem.Path;
                string dir = RightCurrentContextItem.Path.Substring(0, RightCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                destinationDirectory = dir + RemotefolderNewName;

                try
                {
                    if (sourceDirectory != destinationDirectory)
                    {
                        // After a file rename request returns, the selected row's Folder is set to
                        // the new name at once, before the listing refresh replaces the rows.
                        renamed = RemoteRenameFileAsync(sourceDirectory, destinationDirectory);
                        ((FolderItem)RightFolderListing.SelectedItem).Folder = RemotefolderNewName;
                    }
                    else
                        renamed = true;
                }
                catch (SocketException socketException)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    if (App.suiteLaunch && App.SuiteReconnect == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + socketException.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + socketException.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                }
                catch (ObjectDisposedException fileEx)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down..." + fileEx.ToString());
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    if (App.suiteLaunch && App.SuiteReconnect == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + fileEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + fileEx.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                }
                catch (Exception ex)
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                    RPCFTLog.WriteLogFile("Exception in EditableTextBlockRight_KeyDown  " + ex.ToString());
                }
            }

            // The refresh runs after both branches and after every failure, so the list always
            // reflects the remote folder in RPCConstants.RightSourcePath.
            RPCFTLog.WriteLogFile("Refresh RemoteList for   [" + RPCConstants.RightSourcePath + "]");

            RefreshRemoteFolderListing(RPCConstants.RightSourcePath);

            try
            {
                // On failure, the row whose Path equals the old path is reselected. First throws
                // InvalidOperationException if no row matches, and the catch below only logs it.
                if (renamed != true)
                {

                    FolderItem fitem = new FolderItem();
                    fitem = RightFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == sourceDirectory).First();
                    this.RightFolderListing.SelectedItem = RightCurrentContextItem = fitem;
                    RightFolderListing.UpdateLayout();
                    RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                }
                else
                {
                    FolderItem fitem = new FolderItem();
                    // The Count check skips the lookup for an empty list. A non-empty list without
                    // a row for the new path still makes First throw, and that is logged below.
                    if (RightFolderList.Count > 0)
                    {
                        fitem = RightFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == destinationDirectory).First();
                        this.RightFolderListing.SelectedItem = RightCurrentContextItem = fitem;
                        RightFolderListing.UpdateLayout();
                        RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                    }
                    if (folderNameUpdated)
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Successfullyrenamedthefilefolder);
                    }
                    // Edit mode is cleared again here only on the success path. The failure path
                    // relies on the clear made at the start.
                    IsFolderAndFileInEditMode = false;
                }
            }
            catch (Exception ex)
            { RPCFTLog.WriteLogFile("Exception while RemoteRename [" + ex.ToString() + "]"); }

            // The cursor is restored to the arrow whatever happened above, since every exception
            // is caught before this point.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        #endregion
        #endregion

        #region New Folder


        /// <summary>
        /// Asks the remote side to create folderName. It returns the path the server reports as
        /// created, converted by WindowsPath, or an empty string when the server rejects the
        /// request, a non-transport error occurs, or retries run out. Only SocketException and
        /// ObjectDisposedException lead to another pass of the loop.
        /// </summary>
        private string RemoteNewFolderForAsync(string folderName)
        {
            string strCreatedFolder = string.Empty;
            // RETRY keeps the loop running and is passed by reference to ExecuteWithDelay,
            // together with retryCount, after transport errors.
            bool RETRY = true;
            int retryCount = 0;
            do
            {
                try
                {
                    // The request frame is the command byte, then the byte length from
                    // BitConverter in platform byte order, then the UTF-8 bytes. The length counts
                    // bytes, not characters: "Café" has 4 characters but is sent with length 5.
                    byte[] byData = new byte[1];
                    byData[0] = 40;
                    byte[] byFileName = System.Text.Encoding.UTF8.GetBytes(folderName);
                    int byFileNameLength = byFileName.Length;

                    // The three sends must stay in this order, because the receiver reads the
                    // command, the length and then that many bytes.
                    SocketCommunication.GetInstance.Send(byData, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(byFileNameLength), 4, 0);
                    SocketCommunication.GetInstance.Send(byFileName, byFileNameLength, 0);

                    byte[] Ack = new byte[4];
                    // The reply code is read as a 4-byte Int32 in platform byte order.
                    SocketCommunication.GetInstance.Receive(ref Ack, 4, 0);
                    int acknowledgement = BitConverter.ToInt32(Ack, 0);

                    // Code 11 is followed by a second length-prefixed UTF-8 string holding the
                    // created path. Both parts must be read so that the next request does not
                    // receive leftover bytes.
                    if (acknowledgement == 11)
                    {
                        int lenToFetch = 0;
                        byte[] byLenToFetch = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref byLenToFetch, 4, 0);

                        lenToFetch = BitConverter.ToInt32(byLenToFetch, 0);

                        // The server's length sizes the buffer directly. A length of 0 yields an
                        // empty path. A negative length makes the allocation throw
                        // OverflowException, which the generic catch handles by stopping with an
                        // empty result.
                        byte[] bypath = new byte[lenToFetch];
                        SocketCommunication.GetInstance.Receive(ref bypath, lenToFetch, 0);
                        string path = System.Text.Encoding.UTF8.GetString(bypath, 0, lenToFetch);
                        path = WindowsPath(path);
                        strCreatedFolder = path;
                        RPCFTLog.WriteLogFile("Remote New Folder Creation Success: " + path);
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + path);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote New Folder Creation failed at location....." + folderName);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + acknowledgement);
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Thefolder + "  \"" + folderName + "\"  " + global::ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied);
                    }
                    // Any complete exchange ends the loop, whether it succeeded or not.
                    RETRY = false;

                }
                catch (SocketException socketException)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                    }

                    // connType 1 closes the raw socket and connType 2 the websocket; other values
                    // close neither here. Shutdown errors are swallowed because the socket may
                    // already be broken, and Close still runs afterwards.
                    if (App.connType == 1)
                    {
                        if (handler != null)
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
                    else if (App.connType == 2)
                    {
                        if (webSock != null)      // -- Websocket changes -- //
                        {
                            webSock.CloseConnection();
                        }
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    // The connection is checked after the local close. A suite reconnection starts
                    // only when CheckIfConnected reports false.
                    bool connectionStatus = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                            + " IsReconnecting: " + App.SuiteReconnect.ToString()
                            + " SocketConnected: " + connectionStatus.ToString());
                    if (App.suiteLaunch && App.SuiteReconnect == false && connectionStatus == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + socketException.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + socketException.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                    // A true result from ExecuteWithDelay ends the loop, and the empty result is
                    // returned. Otherwise the loop repeats the whole request for as long as RETRY
                    // is true.
                    if (ExecuteWithDelay(ref RETRY, ref retryCount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote New Folder");
                        break;
                    }
                }
                catch (ObjectDisposedException fileEx)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + fileEx.ToString());
                    }

                    if (App.connType == 1)
                    {
                        if (handler != null)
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
                    else if (App.connType == 2)
                    {
                        if (webSock != null)      // -- Websocket changes -- //
                        {
                            webSock.CloseConnection();
                        }
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                    bool connectionStatus = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                            + " IsReconnecting: " + App.SuiteReconnect.ToString()
                            + " SocketConnected: " + connectionStatus.ToString());
                    if (App.suiteLaunch && App.SuiteReconnect == false && connectionStatus == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + fileEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + fileEx.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                    if (ExecuteWithDelay(ref RETRY, ref retryCount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote New Folder");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    RETRY = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + ex.ToString());
                }
            }
            while (RETRY);

            return strCreatedFolder;
        }

        /// <summary>
        /// Sends a one-shot create request with command byte 1 and the same length-prefixed name
        /// frame. Success is only logged; any other code shows a failure message box. It has no
        /// retry loop and returns nothing. On transport errors it closes the transport, but it
        /// leaves Connectionestablished unchanged and starts no reconnection.
        /// </summary>
        private void RemoteNewFolderForBackup(string folderName)
        {
            try
            {
                byte[] byData = new byte[1];
                byData[0] = 1;
                byte[] byFileName = System.Text.Encoding.UTF8.GetBytes(folderName);
                int byFileNameLength = byFileName.Length;

                SocketCommunication.GetInstance.Send(byData, 1, 0);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(byFileNameLength), 4, 0);
                SocketCommunication.GetInstance.Send(byFileName, byFileNameLength, 0);

                byte[] acknoledgement = new byte[4];
                object[] param = new object[] { acknoledgement, handler, 4 };

                // Reads the 4-byte code into acknoledgement, and only the value 11 is treated as
                // success.
                SocketCommunication.GetInstance.Receive(ref acknoledgement, 4, 0);

                int AcknowledgedByte = BitConverter.ToInt32(acknoledgement, 0);
                if (AcknowledgedByte == 11)
                    RPCFTLog.WriteLogFile("Remote New Folder Creation Success : " + folderName);
                else
                {
                    RPCFTLog.WriteLogFile("Remote New Folder Creation failed....." + folderName);
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_FailedtocreateaNewFolder, 1);
                }
            }

            catch (SocketException socketException)
            {
                // Here the pipe notification depends on both App.NoOfArguements and App.port being
                // non-zero, rather than on App.suiteLaunch.
                if (App.NoOfArguements != 0 && App.port != 0)
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                }

                // This method and the delete methods treat connType 1 or 3 as the raw socket and 2
                // or 4 as the websocket.
                if (App.connType == 1 || App.connType == 3)
                {
                    if (handler != null)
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
                else if (App.connType == 2 || App.connType == 4)
                {
                    if (webSock != null)      // -- Websocket changes -- //
                    {
                        webSock.CloseConnection();
                    }
                }
            }
            catch (ObjectDisposedException fileEx)
            {
                if (App.NoOfArguements != 0 && App.port != 0)
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down....." + fileEx.ToString());
                }

                if (App.connType == 1 || App.connType == 3)
                {
                    if (handler != null)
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
                else if (App.connType == 2 || App.connType == 4)
                {
                    if (webSock != null)      // -- Websocket changes -- //
                    {
                        webSock.CloseConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteNewFolderForAsync" + ex.ToString());
            }
        }

        #endregion

        #region Delete

        #region Remote


        /// <summary>
        /// Deletes the remote folder name. It returns 1 when the reply code is 9, and 0 for a
        /// rejection, a non-transport error, or exhausted retries. A rejection is shown to the user
        /// in a message box and is not retried.
        /// </summary>
        private int RemoteDeleteFolderAsync(string name)
        {
            // waitBeforeClose is true while the request is in flight. Every branch clears it, and
            // it is cleared again after the loop, so a break or an exception cannot leave it set.
            waitBeforeClose = true;
            int returnValue = 0;
            bool RETRY = true;
            int retryCount = 0;
            do
            {
                try
                {
                    // Command byte 5 selects folder deletion. The length and the UTF-8 name follow
                    // in the same frame layout as the other requests.
                    byte[] byteCmd = new byte[1];
                    byteCmd[0] = 5;
                    byte[] byFileName = System.Text.Encoding.UTF8.GetBytes(name);
                    int byFileNameLength = byFileName.Length;

                    SocketCommunication.GetInstance.Send(byteCmd, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(byFileNameLength), 4, 0);
                    SocketCommunication.GetInstance.Send(byFileName, byFileNameLength, 0);

                    byte[] acknoledgement = new byte[4];

                    SocketCommunication.GetInstance.Receive(ref acknoledgement, 4, 0);
                    int AcknowledgedByte = BitConverter.ToInt32(acknoledgement, 0);
                    // Only code 9 counts as deleted. For a rejection, the code is logged along
                    // with the message that names the folder.
                    if (AcknowledgedByte == 9)
                    {
                        waitBeforeClose = false;
                        returnValue = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Folder Deletion failed");
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + AcknowledgedByte);
                        CommonUtilityFunctions.ShowMsgBox(this, (global::ObbeZa.Properties.strings.Message_Failedtodeletethefolder + name), 1);
                        waitBeforeClose = false;
                        returnValue = 0;
                    }
                    // Reached after any reply has been read, so a rejected delete is final.
                    RETRY = false;
                }
                catch (SocketException socketException)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down @ RemoteDeleteFolderAsync----->" + socketException.ToString());
                    }

                    // Closes the transport matching connType before the status is marked failed,
                    // so the next attempt runs against a closed transport unless the connection is
                    // restored.
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)      // -- Websocket changes -- //
                        {
                            webSock.CloseConnection();
                        }
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                    // The flag is cleared here as well, because control may leave the loop through
                    // the break below.
                    waitBeforeClose = false;
                    bool connectionStatus = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                            + " IsReconnecting: " + App.SuiteReconnect.ToString()
                            + " SocketConnected: " + connectionStatus.ToString());
                    if (App.suiteLaunch && App.SuiteReconnect == false && connectionStatus == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + socketException.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + socketException.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                    // Once ExecuteWithDelay signals the end of retrying, the method reports 0 and
                    // leaves the loop.
                    if (ExecuteWithDelay(ref RETRY, ref retryCount))
                    {
                        returnValue = 0;
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete Folder");
                        break;
                    }
                }
                catch (ObjectDisposedException fileEx)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down @ RemoteDeleteFolderAsync----->" + fileEx.ToString());
                    }

                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)      // -- Websocket changes -- //
                        {
                            webSock.CloseConnection();
                        }
                    }

                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                    waitBeforeClose = false;
                    bool connectionStatus = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                            + " IsReconnecting: " + App.SuiteReconnect.ToString()
                            + " SocketConnected: " + connectionStatus.ToString());
                    if (App.suiteLaunch && App.SuiteReconnect == false && connectionStatus == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + fileEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + fileEx.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                    if (ExecuteWithDelay(ref RETRY, ref retryCount))
                    {
                        returnValue = 0;
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete Folder");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in RemoteDeleteFolderAsync----->" + ex.ToString());
                    waitBeforeClose = false;
                    returnValue = 0;
                    RETRY = false;
                }
            }
            while (RETRY);

            waitBeforeClose = false;
            return returnValue;
        }

        /// <summary>
        /// Deletes the remote file name with command byte 4. Otherwise it works like
        /// RemoteDeleteFolderAsync: it returns 1 only for reply code 9, and 0 for a rejection, a
        /// non-transport error, or the end of retries. waitBeforeClose is held true for the
        /// duration.
        /// </summary>
        private int RemoteDeleteFileAsync(string name)
        {
            int returnValue = 0;
            bool RETRY = true;
            int retryCount = 0;
            waitBeforeClose = true;
            do
            {
                try
                {
                    byte[] byteCmd = new byte[1];
                    byteCmd[0] = 4;
                    byte[] byFileName = System.Text.Encoding.UTF8.GetBytes(name);
                    int byFileNameLength = byFileName.Length;

                    SocketCommunication.GetInstance.Send(byteCmd, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(byFileNameLength), 4, 0);
                    SocketCommunication.GetInstance.Send(byFileName, byFileNameLength, 0);

                    byte[] acknoledgement = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref acknoledgement, 4, 0);
                    int AcknowledgedByte = BitConverter.ToInt32(acknoledgement, 0);
                    // Code 9 is the only success value, as for folders. Any other value shows a
                    // message box with the file name, logs it, and is not retried.
                    if (AcknowledgedByte == 9)
                    {
                        waitBeforeClose = false;
                        returnValue = 1;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Delete File failed....." + name);
                        CommonUtilityFunctions.ShowMsgBox(this, (global::ObbeZa.Properties.strings.Message_Failedtodeletethefile + " " + name), 1);
                        waitBeforeClose = false;
                        returnValue = 0;
                    }
                    // Ends the loop after any reply, so only transport exceptions lead to another
                    // attempt.
                    RETRY = false;
                }
                catch (SocketException socketException)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                    }
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)      // -- Websocket changes -- //
                        {
                            webSock.CloseConnection();
                        }
                    }

                    // This line logs every time, so in standalone mode the failure is written
                    // twice, once by the pipe branch above.
                    RPCFTLog.WriteLogFile("Socket Exception in RemoteDeleteFileAsync----->" + socketException.ToString());
                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                    waitBeforeClose = false;
                    bool connectionStatus = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                            + " IsReconnecting: " + App.SuiteReconnect.ToString()
                            + " SocketConnected: " + connectionStatus.ToString());
                    if (App.suiteLaunch && App.SuiteReconnect == false && connectionStatus == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + socketException.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + socketException.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                    // When ExecuteWithDelay returns true, retrying ends with a result of 0.
                    // Otherwise the request is sent again from the start, including the command
                    // byte.
                    if (ExecuteWithDelay(ref RETRY, ref retryCount))
                    {
                        returnValue = 0;
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete File");
                        break;
                    }
                }
                catch (ObjectDisposedException fileEx)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + fileEx.ToString());
                    }
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)      // -- Websocket changes -- //
                        {
                            webSock.CloseConnection();
                        }
                    }

                    // The disposed-object case is logged under the same "Socket Exception" label
                    // as a real socket failure.
                    RPCFTLog.WriteLogFile("Socket Exception in RemoteDeleteFileAsync----->" + fileEx.ToString());
                    Connectionestablished = false;
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                    waitBeforeClose = false;
                    bool connectionStatus = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString()
                            + " IsReconnecting: " + App.SuiteReconnect.ToString()
                            + " SocketConnected: " + connectionStatus.ToString());
                    if (App.suiteLaunch && App.SuiteReconnect == false && connectionStatus == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + fileEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + fileEx.ToString());

                                SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                    }
                    // The retry decision is shared with the socket branch through the same RETRY
                    // and retryCount variables. Both kinds of failure therefore count against one
                    // limit, whatever ExecuteWithDelay enforces.
                    if (ExecuteWithDelay(ref RETRY, ref retryCount))
                    {
                        returnValue = 0;
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete File");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in RemoteDeleteFileAsync----->" + ex.ToString());
                    returnValue = 0;
                    RETRY = false;
                }
            } while (RETRY);

            // Clears the flag on every exit path before the result is returned to the caller.
            waitBeforeClose = false;
            return returnValue;
        }

        #endregion

        #endregion




    }
}
