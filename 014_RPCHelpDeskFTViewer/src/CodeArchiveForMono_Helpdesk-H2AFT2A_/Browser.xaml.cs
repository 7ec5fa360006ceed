/*
 * Runs the file-transfer browser window's connection setup and starts transfers between the viewer
 * (left list) and the host (right list). A LAN listener accepts two TCP connections in turn. The
 * first becomes `handler` and is registered with `SocketCommunication`. The second gets its own
 * receive thread. Timer callbacks check the success flags after a delay and, on failure, mark the
 * channel failed and close it; in copy-and-paste or drag-and-drop modes they end the process. The
 * click handlers check paths and the selection, fill `m_InputList`, lock the panels and start an
 * STA worker thread that runs the upload or the host-to-viewer restore.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
// using ObbeZa.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
// using WebSocket_Tcp;
// using WebSocket_Tcp_Con2;
using static ObbeZa.RPCConstants;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
using FileAttributes = System.IO.FileAttributes;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Threading.Timer;

namespace ObbeZa
{
    /// <summary>
    ///     Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {


        /// <summary>
        /// Accepted LAN connection. AcceptCallback sets it and ReceiveCallback reassigns it. It is
        /// passed to every CFileTransfer upload, and CloseSocket_Click shuts it down for connection
        /// types 1 and 3.
        /// </summary>
        private Socket handler;
        /// <summary>
        /// Listening socket created by LanConnectionListenerThread. It serves both accepts and is
        /// shut down by TimeOut when no connection arrives.
        /// </summary>
        Socket LANServerSocket;
        /// <summary>
        /// Second connection, accepted synchronously on the same listener right after the first one
        /// succeeds.
        /// </summary>
        private Socket LANSecondSocket;
        /// <summary>
        /// WebSocket channel passed to uploads and closed by CloseSocket_Click (types 2 and 4) and
        /// by the WebSocket timeout callbacks.
        /// </summary>
        private WebSocketClient.RPCWebSocketClient webSock;
        public WebSocketClient_Con2.RPCWebSocketClient_Con2 webSock2;
        /// <summary>
        /// Set true by AcceptCallback once the first LAN client is accepted, which stops TimeOut
        /// from acting.
        /// </summary>
        public bool IsLanConnSuccess;
        public bool IsLanSecondConnSucess;
        /// <summary>
        /// Only read in this code: each WebSocket timeout callback treats false as a failed
        /// connection.
        /// </summary>
        public bool IsWSConnSuccess;
        /// <summary>
        /// Set by TimeOut or by a bind or listen failure in LanConnectionListenerThread.
        /// </summary>
        public bool LANFailed;
        public bool WSFailed;
        /// <summary>
        /// TimeOut aborts this thread if it is still alive when neither LAN connection has
        /// succeeded.
        /// </summary>
        private Thread m_threadHandle;
        /// <summary>
        /// Each worker-thread field is aborted (if still alive) before its click handler starts a
        /// replacement, so only one thread per direction runs at a time.
        /// </summary>
        private Thread ViewerTohostThread;
        private Thread HostToViewerThread;
        private Thread SecondConnForLan;
        /// <summary>
        /// List of paths to transfer, rebuilt on every transfer start and read by the worker thread
        /// that the click handler then starts. Folders are stored with a trailing backslash.
        /// </summary>
        private CArchiveList m_InputList;
        /// <summary>
        /// Kept after an upload so StartFTV2HForResume can resume the same transfer object.
        /// </summary>
        private CFileTransfer ft;

        /// <summary>
        /// Holds the accept callback in a field while BeginAccept is pending.
        /// </summary>
        private AsyncCallback aCallback1;
        /// <summary>
        /// When true, together with a stored list index and exactly one selected item, the click
        /// handlers take the item at that index instead of walking SelectedItems. Both paths reset
        /// it to false.
        /// </summary>
        private bool m_bIsDragSingle;
        /// <summary>
        /// Cleared after each StartFTV2H upload so the choice does not carry into the next
        /// viewer-to-host transfer.
        /// </summary>
        public bool isRemAllChkdForOvrride_VTH;
        public bool isRemAllChkdForSkip_VTH;
        private const int VER_SUITE_BLADE = 0x00000400;

        /// <summary>
        /// Timer callback for the LAN wait. It acts only if neither LAN connection has succeeded
        /// and a thread handle exists. It then sets LANFailed, aborts that thread and shuts down
        /// the listener. Any exception from the shutdown or close is ignored.
        /// </summary>
        private void TimeOut(object state)
        {
            if (IsLanConnSuccess == false && m_threadHandle != null && IsLanSecondConnSucess == false)
            {
                RPCFTLog.WriteLogFile("LAN Timeout");
                LANFailed = true;
                if (m_threadHandle.IsAlive)
                {
                    m_threadHandle.Abort();
                }
                try
                {
                    LANServerSocket.Shutdown(SocketShutdown.Both);
                    LANServerSocket.Close();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Adapter so CloseAfterDragAndDrop can be scheduled with a System.Threading.Timer, whose
        /// callback must take an object state.
        /// </summary>
        private void TimerCloseAfterDragAndDrop(object state)
        {
            CloseAfterDragAndDrop();
        }

        /// <summary>
        /// Timer callback for the first WebSocket. If IsWSConnSuccess is still false when it fires,
        /// it sets WSFailed and closes webSock. In any copy-and-paste or drag-and-drop mode, it
        /// first tells the user and ends the process.
        /// </summary>
        private void TimeOutForWS(object state)
        {
            if (IsWSConnSuccess == false)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;


                // MessageBox.Show blocks this timer thread until the user dismisses it, so the
                // process only exits after the message is acknowledged.
                if (App.CopyAndPaste || App.H2VCopyAndPaste || App.dragAndDrop)
                {

                    MessageBox.Show(Properties.strings.Message_operationterminatedunexpectedlyTryagain);

                    try
                    {
                        // Exit code 1 marks the process ending as a failure.
                        Environment.Exit(1);
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                try
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }

        /// <summary>
        /// Same timeout handling for the second WebSocket. Failure here is judged directly from the
        /// client: it is null or isConnected_Con2 is false. There is no separate success flag.
        /// </summary>
        private void TimeOutForWS_Con2(object state)
        {
            if (webSock2 == null || !webSock2.isConnected_Con2)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;


                if (App.CopyAndPaste || App.H2VCopyAndPaste || App.dragAndDrop)
                {
                    MessageBox.Show(Properties.strings.Message_operationterminatedunexpectedlyTryagain);
                    try
                    {
                        Environment.Exit(1);
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                try
                {
                    if (webSock2 != null)
                    {
                        webSock2.CloseConnection();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock 2 Connection Success : timeout check");
            }

        }

        /// <summary>
        /// Timeout variant that never exits the process. On failure it shows the connection-failed
        /// status and closes webSock.
        /// </summary>
        private void TimeOutForWSPrint(object state)
        {
            RPCFTLog.WriteLogFile("TimeOutForWSPrint Start");
            if (IsWSConnSuccess == false)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    this.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }

        /// <summary>
        /// Creates an IPv4 stream listener, binds it to address 0 (any local interface) on
        /// App.port, listens with a backlog of 10 and starts an asynchronous accept that completes
        /// in AcceptCallback. A bind or listen failure sets LANFailed so the caller can fall back.
        /// </summary>
        public void LanConnectionListenerThread()
        {
            RPCFTLog.WriteLogFile("Starting LAN Thread: " + App.port);

            LANServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            if ((LANServerSocket != null))
            {
                IPEndPoint localEnd = new IPEndPoint(0, App.port);
                try
                {
                    LANServerSocket.Bind(localEnd);
                    RPCFTLog.WriteLogFile(" LANServerSocket Connection State: " + LANServerSocket.Connected);
                    try
                    {
                        LANServerSocket.Listen(10);
                        RPCFTLog.WriteLogFile("Lan Listen Start");
                        aCallback1 = AcceptCallback;
                        LANServerSocket.BeginAccept(aCallback1, LANServerSocket);

                    }
                    catch (Exception ex)
                    {
                        LANFailed = true;
                        RPCFTLog.WriteLogFile("JALVERA : LAN : Create : listen failed" + ex);
                    }

                }
                catch (Exception ex)
                {
                    LANFailed = true;
                    RPCFTLog.WriteLogFile("JALVERA : LAN : Create : bind failed....." + ex);
                }
            }
            else
            {
                LANFailed = true;
                RPCFTLog.WriteLogFile("JALVERA : LAN : Create : Failed.....");
            }
        }

        public void UdpConnection()
        {
        }

        /// <summary>
        /// 20 s send and 25 s receive limits. These apply to blocking Send and Receive calls on the
        /// socket, not to Begin/End asynchronous calls.
        /// </summary>
        public void SetTimeoutForSocket(Socket sock)
        {
            sock.SendTimeout = 20000;
            sock.ReceiveTimeout = 25000;
        }

        #region TRANSFERCONNECTIONMETHODS

        /// <summary>
        /// Runs on a thread-pool thread when the first client connects. It stores the connection,
        /// marks LAN success, applies timeouts and hands the socket to SocketCommunication. It then
        /// blocks for the second connection, unlocks the grid, starts the second connection's
        /// receive thread and, if the version check allows, starts the parallel connection.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            RPCFTLog.WriteLogFile("DEBUG_LOG : AcceptCallback");

            Socket listener = null;

            try
            {
                RPCFTLog.WriteLogFile("LAN Connection Accept");

                listener = (Socket)ar.AsyncState;
                handler = listener.EndAccept(ar);
                // Set before waiting for the second connection. TimeOut needs both success flags
                // false, so from here on it leaves the listener open while Accept waits.
                IsLanConnSuccess = true;

                RPCFTLog.WriteLogFile("LAN Connection Success");

                RPCFTLog.WriteLogFile("Connection Status: " + handler.Connected);

                // Leaves Nagle's algorithm on, so small writes on this connection may be coalesced
                // before sending.
                handler.NoDelay = false;

                SetTimeoutForSocket(handler);

                SocketCommunication.GetInstance.SetSocketObject(handler);

                // Calling Listen again on the same listener changes its backlog to 5 for the
                // second accept.
                listener.Listen(5);

                // Blocking Accept holds this callback thread until the second client connects. The
                // grid below stays disabled until then.
                LANSecondSocket = listener.Accept();
                RPCFTLog.WriteLogFile("Second Connection Status: " + LANSecondSocket.Connected);

                // This callback is not on the UI thread, so control changes must be marshalled
                // through the Dispatcher.
                Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    FTGrid.IsEnabled = true;
                    this.FTGrid.Opacity = 1;

                }));

                if (SecondConnForLan != null)
                {
                    if (SecondConnForLan.IsAlive == true)
                        SecondConnForLan.Abort();
                }

                SecondConnForLan = new Thread(ReceiveForSecondConn);
                if (SecondConnForLan != null)
                {
                    SecondConnForLan.Start();
                    RPCFTLog.WriteLogFile("Launched Second Connection Thread");
                }

                // The parallel connection starts only when the second socket is connected and
                // VersionCheckForDualEngine returns zero or more.
                if (LANSecondSocket.Connected == true && VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Launched Second Connection After Dual thred Thread");
                    StartParallel_SecLANConnectionForSuite();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in AcceptCallback....." + e);
            }
        }

        /// <summary>
        /// Completes an asynchronous receive whose state is an object array holding the socket at
        /// index 1. That socket becomes `handler`, and the returned byte count is not used.
        /// </summary>
        public void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                object[] objs = new object[3];
                objs = (object[])ar.AsyncState;
                handler = (Socket)objs[1];
                handler.EndReceive(ar);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in ReceiveCallback....." + e);
            }
        }

        #endregion

        /***********TransferFuctionForVTHAndHTV************/
        #region TRANSFERFUNCTIONS

        private void CloseSocket_Click(object sender, RoutedEventArgs e)
        {
            // Closes whichever channel the connection type uses: TCP for types 1 and 3, WebSocket
            // for types 2 and 4. Any other value does nothing.
            if (App.connType == 1 || App.connType == 3)
            {
                if ((handler != null))
                {
                    handler.Shutdown(SocketShutdown.Both);
                    handler.Close();
                }
            }
            else if (App.connType == 2 || App.connType == 4)
            {
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Starts a viewer-to-host upload. Checks run in order: source (left) path, destination
        /// (right) path, then a non-empty selection. A path is rejected if it is empty, a single
        /// backslash, or "Computer" with any trailing backslashes (e.g. "Computer\\" trims to
        /// "Computer").
        /// </summary>
        private void viewerToHost_Click(object sender, RoutedEventArgs e)
        {
            if (LeftSourcePath == "\\" || LeftSourcePath.TrimEnd(new char[] { '\\' }) == "Computer" || LeftSourcePath == "")
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvalidsourcepaths, 1, "");
                }));
            }
            else if (RightSourcePath == "" || RightSourcePath.TrimEnd(new char[] { '\\' }) == "Computer" || RightSourcePath == "\\")
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvaliddestinationpath, 1, "");
                }));
            }
            else if (LeftFolderListing.SelectedItems.Count == 0)
            {
                // With nothing selected, a hint appears in ReconnectionMessage, and
                // backupTimer_Tick clears it when the 3-second timer fires.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    ReconnectionMessage.Text = Properties.strings.Message_Selectfiles_folderstotransfer;
                    if (backupTimer != null)
                    {
                        backupTimer.Interval = TimeSpan.FromMilliseconds(3000); // 3 seconds
                        backupTimer.IsEnabled = true;
                        backupTimer.Tick += backupTimer_Tick;
                    }

                }));
            }
            else
            {

                // Clears abort, stop and error state left by an earlier transfer so the new worker
                // does not stop at once.
                App.abortInsufficientSpace = false;
                App.abortFT = false;
                App.stopFT = false;
                App.H2VStop = false;
                App.error = false;
                App.V2HDestPerIssue = false;
                App.V2HPartialTransferFailure = false;
                App.V2HReadFailure = false;

                ViewerToHost = true;

                m_InputList = new CArchiveList();

                // Single-drag case: uses the item at the stored index, then resets the drag flag
                // and sets the index to -1 so the next click falls back to the selection.
                if (m_bIsDragSingle && m_iLeftListIndex >= 0 && LeftFolderListing.SelectedItems.Count == 1)
                {
                    try
                    {
                        FolderItem template = (FolderItem)LeftFolderListing.Items[m_iLeftListIndex];

                        if (template.isFolder == false)
                        {
                            m_InputList.add(template.Path);
                        }
                        else
                        {
                            // The trailing backslash marks the entry as a folder, e.g. C:\Data
                            // becomes C:\Data\ while a file path is added unchanged.
                            m_InputList.add(template.Path + "\\");
                        }
                        m_bIsDragSingle = false;
                        m_iLeftListIndex = -1;

                    }
                    catch (Exception exception)
                    {
                        RPCFTLog.WriteLogFile("Exception : viewerToHost_Click :" + exception);
                    }
                }
                else
                {

                    foreach (FolderItem template in LeftFolderListing.SelectedItems)
                    {
                        if (template.isFolder == false)
                        {
                            m_InputList.add(template.Path);
                        }
                        else
                        {
                            m_InputList.add(template.Path + "\\");
                        }
                    }

                    m_bIsDragSingle = false;
                    m_iLeftListIndex = -1;
                }

                if (ViewerTohostThread != null)
                {
                    if (ViewerTohostThread.IsAlive == true)
                        ViewerTohostThread.Abort();
                }

                // The apartment state can only be set before Start, so it is set here on the new
                // thread.
                ViewerTohostThread = new Thread(new ThreadStart(StartFTV2H));

                ViewerTohostThread.SetApartmentState(ApartmentState.STA);
                ViewerTohostThread.Start();

                // Locks both panels, the refresh buttons and the direction buttons for the length
                // of the transfer. H2VRestoreThread restores hit testing when a host-to-viewer
                // transfer ends.
                LeftTopPanel.IsHitTestVisible = false;
                RightTopPanel.IsHitTestVisible = false;
                LocalRefresh.IsHitTestVisible = false;
                RemoteRefresh.IsHitTestVisible = false;
                RightFolderListing.IsHitTestVisible = false;
                LeftFolderListing.IsHitTestVisible = false;


                viewerToHost.IsEnabled = false;
                hostToViewer.IsEnabled = false;

                Stop.Visibility = Visibility.Visible;

            }


        }

        /// <summary>
        /// Worker body for a click-started upload. App.IsWebSocket1Free is false while DoUpload
        /// runs the whole list over whichever channels are set. Afterwards the two remembered
        /// prompt choices are cleared.
        /// </summary>
        private void StartFTV2H()
        {
            App.IsWebSocket1Free = false;
            ft = new CFileTransfer(this);
            ft.DoUpload(m_InputList, handler, webSock, true);
            isRemAllChkdForOvrride_VTH = false;
            isRemAllChkdForSkip_VTH = false;
            App.IsWebSocket1Free = true;
        }

        /// <summary>
        /// Drag-and-drop upload. If it throws while any drag, copy or host-to-viewer copy mode is
        /// on, the window is closed through CloseAfterDragAndDrop.
        /// </summary>
        private void StartFTV2HForDragAndDrop()
        {
            try
            {
                ft = new CFileTransfer(this);
                ft.DoUploadForDragAndDrop(m_InputList, handler, webSock, true);
            }
            catch (Exception ex)
            {
                if (App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                {
                    CloseAfterDragAndDrop();
                }
            }
        }

        /// <summary>
        /// Copy-and-paste upload. An exception closes the window only when drag-and-drop mode is
        /// also on.
        /// </summary>
        private void StartFTV2HForCopyAndPaste()
        {
            RPCFTLog.WriteLogFile("started StartFTV2HForCopyAndPaste");
            try
            {
                ft = new CFileTransfer(this);
                ft.DoUploadForCopyAndPaste(m_InputList, handler, webSock, true);
            }
            catch (Exception ex)
            {
                if (App.dragAndDrop)
                {
                    CloseAfterDragAndDrop();
                }
            }
        }

        /// <summary>
        /// Resumes the stored transfer only if one exists and at least one of the three channels is
        /// non-null. All three are passed, and any of them may be null.
        /// </summary>
        private void StartFTV2HForResume()
        {

            if (ft != null)
            {
                if (handler != null || webSock != null || webSock2 != null)
                {
                    ft.ResumeV2h(handler, webSock, webSock2);
                }
            }
        }

        /// <summary>
        /// Probes write access by creating a randomly named file with a one-byte buffer and
        /// DeleteOnClose, so the probe file is removed when the stream is disposed. Any exception
        /// counts as not writable: it returns false or rethrows when throwIfFails is set.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                using (FileStream probe = File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                    RPCFTLog.WriteLogFile("Dir: " + dirPath + " is writable");
                }
                return true;
            }
            catch
            {
                RPCFTLog.WriteLogFile("Dir: " + dirPath + " doesn't have write permissions");
                if (throwIfFails)
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Starts a host-to-viewer restore. The order is: source (right) path check, reset of the
        /// transfer flags, destination (left) path check, destination write probe, then a non-empty
        /// selection. The flags are reset even if a later check stops the transfer.
        /// </summary>
        private void hostToViewer_Click(object sender, RoutedEventArgs e)
        {
            Isprogressbaropen = true;
            if (RightSourcePath == "" || RightSourcePath.TrimEnd(new char[] { '\\' }) == "Computer" || RightSourcePath == "\\")
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvalidsourcepaths, 1, "");
                }));
            }
            else
            {


                App.abortInsufficientSpace = false;
                App.abortFT = false;
                App.stopFT = false;
                App.H2VStop = false;
                App.error = false;
                App.H2VPartialTransferFailure = false;

                if (LeftSourcePath == "\\" || LeftSourcePath.TrimEnd(new char[] { '\\' }) == "Computer" || LeftSourcePath == "")
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvaliddestinationpath, 1, "");
                    }));
                }
                else if (IsDirectoryWritable(LeftSourcePath.TrimEnd(new char[] { '\\' }) + "\\") == false)
                {
                    UpdateProgress(Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission);
                }
                else
                {
                    m_InputList = new CArchiveList();


                    if (RightFolderListing.SelectedItems.Count == 0)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                        {
                            ReconnectionMessage.Text = Properties.strings.Message_Selectfiles_folderstotransfer;
                            if (backupTimer != null)
                            {
                                backupTimer.Interval = TimeSpan.FromMilliseconds(3000); // 3 seconds
                                backupTimer.IsEnabled = true;
                                backupTimer.Tick += backupTimer_Tick;
                            }

                        }));
                    }
                    else
                    {
                        // Marks a host-to-viewer transfer as running. H2VRestoreThread clears it
                        // when it finishes.
                        HostToViewer = true;

                        if (m_bIsDragSingle && m_iRightListIndex >= 0 &&
                            RightFolderListing.SelectedItems.Count == 1)
                        {
                            try
                            {
                                FolderItem template = (FolderItem)RightFolderListing.Items[m_iRightListIndex];

                                if (template.isFolder == false)
                                {
                                    m_InputList.add(template.Path);
                                }
                                else
                                {
                                    m_InputList.add(template.Path + "\\");
                                }

                                m_bIsDragSingle = false;
                                m_iRightListIndex = -1;
                            }
                            catch (Exception exception)
                            {
                                RPCFTLog.WriteLogFile("Exception : hostToViewer_Click : " + exception);
                            }
                        }
                        else
                        {
                            foreach (FolderItem template in RightFolderListing.SelectedItems)
                            {
                                RPCFTLog.WriteLogFile("DROP : Path :" + template.Path);
                                if (template.isFolder == false)
                                {
                                    m_InputList.add(template.Path);
                                }
                                else
                                {
                                    m_InputList.add(template.Path + "\\");
                                }
                            }
                            m_bIsDragSingle = false;
                            m_iRightListIndex = -1;
                        }

                        if (HostToViewerThread != null)
                        {
                            if (HostToViewerThread.IsAlive == true)
                                HostToViewerThread.Abort();
                        }

                        // H2VRestoreThread takes an object, so this is a parameterized thread.
                        // Start() without an argument passes null.
                        HostToViewerThread = new Thread(H2VRestoreThread);

                        HostToViewerThread.SetApartmentState(ApartmentState.STA);
                        HostToViewerThread.Start();
                        LeftTopPanel.IsHitTestVisible = false;
                        RightTopPanel.IsHitTestVisible = false;
                        LocalRefresh.IsHitTestVisible = false;
                        RemoteRefresh.IsHitTestVisible = false;
                        RightFolderListing.IsHitTestVisible = false;
                        LeftFolderListing.IsHitTestVisible = false;

                        hostToViewer.IsEnabled = false;
                        viewerToHost.IsEnabled = false;

                        Stop.Visibility = Visibility.Visible;
                    }
                }
            }
        }



        private void backupTimer_Tick(object sender, EventArgs e)
        {
            ReconnectionMessage.Text = string.Empty;
        }

        /// <summary>
        /// DispatcherTimer version of TimeOutForWSPrint, run on the UI thread. It disables itself
        /// first so the check happens once per start.
        /// </summary>
        private void PrintTimer_Tick(object sender, EventArgs e)
        {
            printTimer.IsEnabled = false;
            RPCFTLog.WriteLogFile("TimeOutForWSPrint Start");
            if (IsWSConnSuccess == false)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    this.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }

        /// <summary>
        /// Worker body for host-to-viewer restores. It marks WebSocket 1 busy, resets progress and
        /// the previous-file markers, then asks the host to prepare the list. If that succeeds and
        /// no abort or stop is set, it runs the backup and writes any API log entries. It always
        /// tries to refresh the local list and unlock the panels.
        /// </summary>
        private void H2VRestoreThread(Object obj)
        {
            App.IsWebSocket1Free = false;
            try
            {
                H2VBackupList.Clear();

                UpdateProgress(Properties.strings.Text_Acquiringfiledetails + "...");
                App.previousFile1 = string.Empty;
                App.previousFile2 = string.Empty;
                try
                {
                    // Progress is shown before the host is contacted. An error here is only logged
                    // so the transfer still goes ahead.
                    OnProgressBarStatusChanged("Start", 0, "0", 0);
                    FTP_Show();
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(" exception while intializing ftp " + ex);
                }
                // A false result means the host-side setup did not complete, and the transfer is
                // reported as aborted.
                if (InitiateBackupFromHost(m_InputList))
                {
                    UpdateProgress(Properties.strings.Text_Transferringfile_s);

                    // Abort or stop may have been set while the host was preparing, so they are
                    // checked again before copying.
                    if (!App.abortFT && !App.H2VStop)
                    {
                        StartH2VBackup();
                        if (App.JsonArray.Count > 0)
                        {
                            #region============================Log For_API==============================
                            // Joins the collected entries into a JSON array; each entry must
                            // already be JSON text. For entries {a} and {b} the loop gives
                            // "[{a},{b}," and the trim gives "[{a},{b}]".
                            List<string> jsonEntries = new List<string>(App.JsonArray);
                            String jsonText = "[";
                            foreach (var Data in jsonEntries)
                            {
                                jsonText = jsonText + Data + ",";
                            }
                            jsonText = jsonText.TrimEnd(',') + "]";
                            IniFile ini = new IniFile("Path.INI");
                            string jsonpath = ini.Read("path", "Path");
                            string random = RPCConstants.RandomString(4) + "_ft.json";
                            // Plain string concatenation, so the folder read from Path.INI must
                            // end with a path separator. Four random characters plus "_ft.json"
                            // name the file.
                            string filepath = jsonpath + random;
                            File.WriteAllText(filepath, jsonText);
                            // The log file is handed off on its own thread, and the shared entry
                            // list is cleared so the next transfer starts empty.
                            Thread backUpCreationThread = new Thread(new ParameterizedThreadStart(StartFTLOgAPI));
                            backUpCreationThread.Start(filepath);
                            App.JsonArray.Clear();
                            #endregion
                        }

                    }
                    else
                    {
                        UpdateProgress(Properties.strings.Text_Filetransferaborted);
                    }

                }
                else
                {
                    UpdateProgress(Properties.strings.Text_Filetransferaborted);
                }
                UpdateButtonVisibility();

                UpdateLocalList();


                HostToViewer = false;

                // Unlocks the panels on the UI thread, since this method runs on the worker
                // thread.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
                {
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;

                }));
            }
            catch (Exception e)
            {
                // Any exception ends the restore with a disconnected status and a log entry.
                UpdateProgress("File transfer Disconnected");
                RPCFTLog.WriteLogFile("FT exception " + e);
            }

            // Outside the try, so WebSocket 1 is marked free again whether the restore succeeded
            // or threw.
            App.IsWebSocket1Free = true;
        }


        /// <summary>
        /// Converts a path to backslash form with a drive colon. "/C/Users/a" becomes "\C\Users\a",
        /// then "C\Users\a", then "C:\Users\a"; "/D" becomes "D", then "D:\". "/" becomes "\" and
        /// is returned unchanged. For a Helpdesk Mac host or host OS type 7, the path is returned
        /// after the leading backslashes are trimmed, with no colon added.
        /// </summary>
        public string WindowsPath(string filepath)
        {
            if (filepath.Contains("/"))
            {
                // A path with forward slashes first loses any backslashes and colons, e.g. "/C:/x"
                // becomes "/C/x", so the drive colon is added again only once below.
                filepath = filepath.Replace("\\", "").Replace(":", "");
            }

            filepath = filepath.Replace('/', '\\');

            if (filepath != "\\")
            {
                filepath = filepath.TrimStart(new char[] { ('\\') });

                if ((App.strProductname == "Helpdesk"  && App.ISHostMAC == true) || (RPC_FT_H_OSTYPE == 7))
                {
                    return filepath;
                }

                // The colon goes before the first backslash, so the first segment is taken as the
                // drive letter. A path with no backslash gets "X:\" only when it is a single
                // character.
                if (!filepath.Contains(":"))
                {
                    int index = filepath.IndexOf('\\');
                    if (index != -1)
                    {
                        filepath = filepath.Insert(index, ":");
                    }
                    else if (filepath.Length == 1)
                    {
                        filepath = filepath.Insert(1, ":");
                        filepath = filepath.Insert(2, "\\");
                    }
                }
            }
            return filepath;
        }

        #endregion
    }
}
