/*
 * Handles the file transfer window's shutdown, user stop requests, refresh and home navigation,
 * context menu states, and mouse hit testing and drag markers for the left and right folder lists.
 * It also sends protocol handshakes over the shared SocketCommunication instance and provides
 * byte-order helpers. A stop can come from the Stop button or from a named global event watched on
 * a background thread; both paths reach StopFileTransferProgressbar on the UI thread. Each message
 * starts with one command byte, sometimes followed by a 4-byte value or length and a payload.
 * App.connType picks the second channel (LANSecondSocket or webSock). The shared flags App.stopFT,
 * App.H2VStop and App.IsWebSocket1Free are set here and read by other code.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Automation;
using System.Threading;
using System.Windows.Media.Animation;
using 
	System.Reflection;
using System.Windows.Input;
using System.Collections.Generic;
using System.Text;
using Odyssey.Controls;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Interop;
using GongSolutions.Wpf.DragDrop.Utilities;
using GongSolutions.Wpf.DragDrop;
using WindowsHook;
using System.Runtime.CompilerServices;

namespace ObbeZa
{
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Tears down the session and ends the process. If the window was not started by the suite,
        /// it first tells the parent over the pipe that file transfer closed. It then marks
        /// closing, closes the handler and the web socket, and aborts any live worker threads. Both
        /// the error path and the normal path finish by running Shutdown and Kill on the UI thread,
        /// so the process is ended even when a step of the teardown throws.
        /// </summary>
        private void OnClose()
        {
            try
            {
                if (!App.suiteLaunch)
                {
                    ClientPipe.WriteMessage("106|FT Closed");
                }

                // Set before the connections close, so workers that check bCloseFT can tell a
                // deliberate close from a dropped connection.
                bCloseFT = true;

                if (handler != null)
                {
                    handler.Close();
                }
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                if (m_threadHandle != null && m_threadHandle.IsAlive)
                {
                    m_threadHandle.Abort();
                }
                if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                {
                    ViewerTohostThread.Abort();
                }
                if (HostToViewerThread != null && HostToViewerThread.IsAlive)
                {
                    HostToViewerThread.Abort();
                }
            }
            catch (Exception)
            {
                // An exception in any teardown step skips the steps after it, but the process is
                // still shut down and killed here.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                {
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                });
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
            {
                Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            });
        }
        private void MinimizeFT_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// For every connection type except 5, LaunchUI runs on its own thread so the Loaded
        /// handler returns at once. Start() without an argument passes null as the thread
        /// parameter.
        /// </summary>
        private void RPCFTViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.connType != 5)
            {
                Thread startWindow = new Thread(new ParameterizedThreadStart(this.LaunchUI));
                startWindow.Start();
            }
        }



        /// <summary>
        /// Centers the given window on screen and shows it modelessly with Show, despite the
        /// method's name, so the caller continues right away.
        /// </summary>
        public void ShowDialog(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            StopFileTransferProgressbar();
        }

        /// <summary>
        /// Runs on a background thread and waits for stop requests raised through the machine-wide
        /// manual-reset event "Global\\StopFileTransfer". Each signal is reset immediately so the
        /// next WaitOne blocks again. The stop is then marshalled to the UI thread, because
        /// StopFileTransferProgressbar touches controls. A thread abort closes the handle and
        /// exits. Other errors while waiting are logged and the wait resumes. Errors while opening
        /// the event are retried once per second, and after the fifth failure the method gives up.
        /// </summary>
        private void StopFileTransferEvent()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    // Opens the named event if it already exists, or creates it unsignalled.
                    // ManualReset means the event stays signalled until Reset, so the Reset below
                    // is what rearms the wait.
                    EventWaitHandle stopFT = new EventWaitHandle(initialState: false, EventResetMode.ManualReset, "Global\\StopFileTransfer");
                    while (true)
                    {
                        try
                        {
                            stopFT.WaitOne();
                            // Without this reset, WaitOne on a manual-reset event would return
                            // immediately on every pass and fire the stop repeatedly.
                            stopFT.Reset();
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                StopFileTransferProgressbar();
                            });
                        }
                        catch (ThreadAbortException)
                        {
                            stopFT.Close();
                            return;
                        }
                        catch (Exception ex3)
                        {
                            RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception at StopFileTransferEvent: " + ex3.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    count++;
                    RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception while creating  event (" + count + ") at WaitForWindowCloseEvent: " + ex.Message);
                    // Example: five consecutive creation failures give count values 1 through 5,
                    // about five seconds of sleeping, and then the loop ends with no watcher left.
                    if (count >= 5)
                    {
                        break;
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Stops the running transfer in whichever direction is active. If App.stopFT or
        /// App.H2VStop is already set, a stop is in progress and the call only flashes the wait
        /// cursor for 100 ms. Otherwise it re-enables hit testing on both panels and lists, then
        /// sends command byte 45. For host-to-viewer it goes on the main socket, when
        /// VersionCheckForAckFix allows it, and on the second channel. For viewer-to-host it goes
        /// on the second channel. When a channel is down, the worker thread is aborted instead and
        /// the buttons are updated.
        /// </summary>
        private void StopFileTransferProgressbar()
        {
            if (App.stopFT == true || App.H2VStop == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(100);
                Mouse.OverrideCursor = Cursors.Arrow;
                return;
            }
            try
            {
                // The lists and panels must become clickable again because the stop may leave the
                // transfer without a normal completion path to restore them.
                LeftTopPanel.IsHitTestVisible = true;
                RightTopPanel.IsHitTestVisible = true;
                LocalRefresh.IsHitTestVisible = true;
                RemoteRefresh.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
                LeftFolderListing.IsHitTestVisible = true;
                RPCFTLog.WriteLogFile("FileTransfer aborted by user");
                if (HostToViewer)
                {
                    // Only hosts for which VersionCheckForAckFix returns zero or more receive the
                    // stop byte on the main SocketCommunication channel. For older hosts, only the
                    // second channel is used.
                    if (VersionCheckForAckFix() >= 0)
                    {
                        byte[] ftpopetmsg = new byte[1];
                        ftpopetmsg[0] = Convert.ToByte(45);
                        SocketCommunication.GetInstance.Send(ftpopetmsg, 1, 0);
                    }

                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (LANSecondSocket != null)
                        {
                            if (LANSecondSocket.Connected)
                            {
                                // H2VStop is set before the byte is sent, so a second stop request
                                // arriving meanwhile hits the early return at the top.
                                App.H2VStop = true;
                                byte[] CmdBuf = new byte[1];
                                CmdBuf[0] = 45;
                                LANSecondSocket.Send(CmdBuf, 1, SocketFlags.None);
                                RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                            }
                            else
                            {
                                // With the second LAN socket present but disconnected, no stop
                                // byte can be delivered, so the receiving thread is aborted
                                // directly.
                                if (HostToViewerThread != null)
                                {
                                    if (HostToViewerThread.IsAlive)
                                    {
                                        HostToViewerThread.Abort();
                                        this.UpdateButtonVisibility();
                                    }

                                }
                            }
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            if (webSock.isConnected)
                            {
                                App.H2VStop = true;
                                webSock.SendData(45.ToString());
                                RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                            }
                            else
                            {
                                if (HostToViewerThread != null)
                                {
                                    if (HostToViewerThread.IsAlive)
                                    {
                                        HostToViewerThread.Abort();
                                        this.UpdateButtonVisibility();
                                    }

                                }
                            }

                        }
                        // Written for every stop attempt on connection types 2 and 4, whether or
                        // not the web socket was connected.
                        RPCFTLog.WriteLogFile("websock connection");
                        
                    }
                }
                else if (ViewerToHost)
                {
                    RPCFTLog.WriteLogFile("V2H FileTransfer aborted by user");
                    // Set first, so the sending side sees the stop flag even if none of the
                    // messages below can be sent.
                    App.stopFT = true;
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (LANSecondSocket != null)
                        {
                            if (LANSecondSocket.Connected)
                            {
                                byte[] CmdBuf = new byte[1];
                                CmdBuf[0] = 45;
                                LANSecondSocket.Send(CmdBuf, 1, SocketFlags.None);
                                RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                            }
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            if (webSock.isConnected)
                            {
                                webSock.SendData(45.ToString());
                                RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                            }
                        }
                    }
                    // If the main connection is already gone, the transfer object cannot be told
                    // to stop through the protocol, so its thread is aborted locally.
                    if (!SocketCommunication.GetInstance.CheckIfConnected())
                    {
                        if (ft != null)
                        {
                            ft.AbortThread();
                            this.UpdateButtonVisibility();
                        }
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("UNKNOWN Stop.");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in Stop_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes the local list for the path shown in the left header. At the "Computer" root,
        /// only LeftSourcePath is reset to a single backslash and no listing refresh is made.
        /// </summary>
        private void LocalRefresh_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (LeftHeader.Text.ToString() == "Computer")
            {
                RPCConstants.LeftSourcePath = "\\";
            }
            else
            {
                RPCConstants.LeftSourcePath = LeftHeader.Text.ToString();
                RefreshFolderListing(LeftHeader.Text.ToString());
            }
            RPCFTLog.WriteLogFile("Local Refreshed...Path :[" + RPCConstants.LeftSourcePath + "]");
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Refreshes the remote list. App.IsWebSocket1Free is cleared for the duration so other
        /// code that checks it holds off while this request uses the connection. At the "Computer"
        /// root, the drive list is repopulated; otherwise the current remote folder is re-listed.
        /// </summary>
        private void RemoteRefresh_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;
            if (RightHeader.Text.ToString() == "Computer")
            {
                RPCConstants.RightSourcePath = "\\";
                PopulateRemoteFolders(RightHeader.Text.ToString());
            }
            else
            {
                RPCConstants.RightSourcePath = RightHeader.Text.ToString();
                RefreshRemoteFolderListing(RightHeader.Text.ToString(), false);
            }
            RPCFTLog.WriteLogFile("Remote Refreshed...Path :[" + RPCConstants.RightSourcePath + "]");
            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }

        private void RightBar_PopulateItems(object sender, BreadcrumbItemEventArgs e)
        {

        }

        private void RightBar_BreadcrumbItemDropDownOpened(object sender, BreadcrumbItemEventArgs e)
        {
        }

        private void LeftFolderListing_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            LeftEdit = false;
        }

        /// <summary>
        /// Adjusts the local list's context menu before it opens. At the "Computer" root, and on a
        /// right-click over the header, the menu is suppressed by marking the event handled. Rename
        /// appears only when exactly one item is selected, and Delete appears only when at least
        /// one is selected.
        /// </summary>
        private void LeftFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (LeftHeader.Text.ToString() == "Computer")
            {
                e.Handled = true;
            }
            if (IsRightClickOnheader)
            {
                RightNewFolder.Visibility = Visibility.Collapsed;
                e.Handled = true;
            }
            else if (LeftFolderListing.SelectedItems.Count != 1)
            {
                LeftRename.Visibility = Visibility.Collapsed;
            }
            else
            {
                LeftRename.Visibility = Visibility.Visible;
            }
            if (LeftFolderListing.SelectedItems.Count < 1)
            {
                LeftDelete.Visibility = Visibility.Collapsed;
            }
            else
            {
                LeftDelete.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rules as the local menu, applied to the remote list. New Folder is shown unless the
        /// click was on the header. Rename needs exactly one selected item, and Delete needs one or
        /// more.
        /// </summary>
        private void RightFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (RightHeader.Text.ToString() == "Computer")
            {
                e.Handled = true;
            }
            if (IsRightClickOnheader)
            {
                RightNewFolder.Visibility = Visibility.Collapsed;
                e.Handled = true;
            }
            else
            {
                RightNewFolder.Visibility = Visibility.Visible;
            }
            if (RightFolderListing.SelectedItems.Count != 1)
            {
                RightRename.Visibility = Visibility.Collapsed;
            }
            else
            {
                RightRename.Visibility = Visibility.Visible;
            }
            if (RightFolderListing.SelectedItems.Count < 1)
            {
                RightDelete.Visibility = Visibility.Collapsed;
            }
            else
            {
                RightDelete.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the local side to the "Computer" root. Home, Up, New Folder and Delete are
        /// disabled and shown at half opacity, because none of them applies at the drive level. The
        /// progress text is then cleared.
        /// </summary>
        private void LocalHome_Click(object sender, RoutedEventArgs e)
        {
            PopulateFolders("Computer");
            Dispatcher.Invoke((Action)delegate
            {
                LocalHome.IsEnabled = false;
                LocalHome.Opacity = 0.5;
                LocalFolderUp.IsEnabled = false;
                LocalFolderUp.Opacity = 0.5;
                LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                LeftTopPanelDeleteBtn.Opacity = 0.5;
                LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                LeftTopPanelDeleteBtn.IsEnabled = false;
                UpdateProgress("");
            }
            );
        }

        /// <summary>
        /// Remote counterpart of LocalHome_Click. It additionally disables the host-to-viewer
        /// button while the root is shown. App.IsWebSocket1Free stays false while the remote drive
        /// list is requested.
        /// </summary>
        private void RemoteHome_Click(object sender, RoutedEventArgs e)
        {
           
                App.IsWebSocket1Free = false;
                this.hostToViewer.IsEnabled = false;

                this.PopulateRemoteFolders("Computer");
                base.Dispatcher.Invoke((Action)(() =>
                {
                    this.RemoteHome.IsEnabled = false;
                    this.RemoteHome.Opacity = 0.5;
                    this.RemoteFolderUp.IsEnabled = false;
                    this.RemoteFolderUp.Opacity = 0.5;
                    this.RightTopPanelCreateNewFolderBtn.Opacity = 0.5;
                    this.RightTopPanelDeleteBtn.Opacity = 0.5;
                    this.RightTopPanelCreateNewFolderBtn.IsEnabled = false;
                    this.RightTopPanelDeleteBtn.IsEnabled = false;
                    this.UpdateProgress("");
                }));
                App.IsWebSocket1Free = true;
            
            
         }

        /// <summary>
        /// Walks up from a saved local path to its nearest existing folder and lists it. If no
        /// backslash-containing ancestor exists, it falls back to the "Computer" root. Example:
        /// "C:\A\B" with B missing becomes "C:\A". If "C:\A" exists, it is listed; otherwise it is
        /// cut to "C:", which has no backslash, so the root is shown.
        /// </summary>
        private void EnumerateExistingFolders(string sLocPath)
        {
            try
            {
                // The backslash check stops the loop once no separator remains, so a path with no
                // existing ancestor does not loop forever.
                while (!System.IO.Directory.Exists(sLocPath) && sLocPath.Contains('\\'))
                {
                    sLocPath = sLocPath.Substring(0, sLocPath.LastIndexOf('\\'));
                }
                if (sLocPath.Contains('\\'))
                {
                    EnumerateFolder(sLocPath);
                }
                else
                {
                    PopulateFolders("Computer");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception EnumerateExistingFolders : " + ex);
            }
        }

        /// <summary>
        /// Shows the given remote path in the right header and enables the navigation buttons, with
        /// Delete kept disabled since nothing is selected. It then sends command byte 91, the UTF-8
        /// byte count as 4 bytes in BitConverter's machine order, and the UTF-8 bytes. It then
        /// blocks for a 4-byte reply and returns true only when the reply is 92.
        /// </summary>
        private bool SendInitialPath(string sPath)
        {
            Dispatcher.Invoke((Action)delegate
            {
                RightHeader.Text = sPath;
                RPCConstants.RightSourcePath = RightHeader.Text.Trim();
                RemoteHome.IsEnabled = true;
                RemoteHome.Opacity = 1.0;
                RemoteFolderUp.IsEnabled = true;
                RemoteFolderUp.Opacity = 1.0;
                RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                RightTopPanelCreateNewFolderBtn.Opacity = 1.0;
                RightTopPanelDeleteBtn.IsEnabled = false;
                RightTopPanelDeleteBtn.Opacity = 0.5;
            }
            );
            try
            {
                byte[] InitialPathBytes = new byte[1];
                InitialPathBytes[0] = 91;
                // The length is of the UTF-8 bytes, not of the string. Example: "C:\Data" is 7
                // characters and 7 bytes, so 7 is sent; non-ASCII characters would make the byte
                // count larger than the character count.
                byte[] StringBuf = Encoding.UTF8.GetBytes(sPath);
                byte[] lenbuf = BitConverter.GetBytes(StringBuf.Length);
                SocketCommunication.GetInstance.Send(InitialPathBytes, 1, 0);
                SocketCommunication.GetInstance.Send(lenbuf, 4, 0);
                SocketCommunication.GetInstance.Send(StringBuf, StringBuf.Length, 0);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendInitialPath : " + ex);
            }
            // The receive sits outside the try, so a failure here reaches the caller instead of
            // being logged. A send failure above is logged and the method still waits for a reply.
            byte[] AckBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref AckBytes, 4, 0, 0);
            int msg = BitConverter.ToInt32(AckBytes, 0);
            if (msg == 92)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exchanges file transfer versions with the host, but only when the host is new enough.
        /// That means a non-Mac host with iRPCVersionNo above 7611, a Mac host above 764, or
        /// App.hostOsType "6". It sends command byte 94 and the viewer version 9 as a 4-byte value,
        /// then stores the host's 4-byte reply in App.m_iFTHostVersion. On any error, the previous
        /// value of App.m_iFTHostVersion is kept and logged.
        /// </summary>
        private void SendViewerVer_GetHostVer()
        {
            if (!App.ISHostMAC && iRPCVersionNo > 7611 || App.ISHostMAC && iRPCVersionNo > 764 || App.hostOsType == "6")
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Viewer Version : [" + 9 + "]");
                try
                {

                    /////////////// Read Host Version/////////////////
                    byte[] Msg1 = new byte[1];
                    Msg1[0] = 94;
                    byte[] Msg2 = BitConverter.GetBytes(Convert.ToInt32(9));
                    SocketCommunication.GetInstance.Send(Msg1, 1, 0);
                    SocketCommunication.GetInstance.Send(Msg2, 4, 0);
                    byte[] AckBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref AckBytes, 4, 0, 0);
                    App.m_iFTHostVersion = BitConverter.ToInt32(AckBytes, 0);
                }
                catch (SocketException ex)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : SocketException SendViewerVer_GetHostVer : " + ex);
                }
                catch (Exception ex2)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerVer_GetHostVer : " + ex2);
                }

                RPCFTLog.WriteLogFile("FT-Initiator : Host Version : [" + App.m_iFTHostVersion + "]");
            }
            else
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Host RemotePC Version : [" + 9 + "] is Old, Stoped new features");
            }
        }

        /// <summary>
        /// Handles a left-button press on the local list. A press on empty space, outside edit
        /// mode, clears focus and selection. A press on a column header clears keyboard focus.
        /// During edit mode the press is ignored. A pending rename restores the name column width.
        /// For a press on an item, the item under the mouse is recorded before BeginDrag.
        /// </summary>
        private void LeftList_LeftButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Point mousePos = e.GetPosition((IInputElement)(UIElement)sender);
                System.Windows.Media.HitTestResult hitTestResults = System.Windows.Media.VisualTreeHelper.HitTest((Visual)this.LeftFolderListing, mousePos);
                ListBoxItem listBoxItem = VisualHelperClass.GetParentOfType<System.Windows.Controls.ListBoxItem>(hitTestResults.VisualHit);
                GridViewColumnHeader gridviewColumn = VisualHelperClass.GetParentOfType<System.Windows.Controls.GridViewColumnHeader>(hitTestResults.VisualHit);
                if (listBoxItem == null && gridviewColumn == null && !this.IsFolderAndFileInEditMode)
                {
                    this.IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    this.LeftFolderListing.SelectedItem = (System.Object)null;
                    return;
                }
                else if (listBoxItem == null && gridviewColumn != null)
                {
                    Keyboard.ClearFocus();
                    this.IsManualKeyBoardFocus = true;
                }
                if (this.IsFolderAndFileInEditMode)
                {
                    return;
                }
                if (this._isFolderInRename == true)
                {
                    this.LeftName.Width = this.previousleftColumnWidth;
                    this._isFolderInRename = false;
                }
                // The index comes from hit-testing each generated item container against the
                // mouse, not from the selection. It is -1 when the press was not over a realized
                // item.
                int selectedIndex = this.GetCurrentIndex(new GetPositionDelegate(e.GetPosition), this.LeftFolderListing);
                if (selectedIndex < 0)
                {
                    return;
                }
                if (this.LeftFolderListing.SelectedItems.Count == 0)
                {
                    return;
                }
                // Maps each selected item's position in Items to the item, so membership of the
                // pressed item in the selection can be checked.
                Dictionary<int, FolderItem> DirMap = new Dictionary<int, FolderItem>();
                foreach (FolderItem fileName in this.LeftFolderListing.SelectedItems)
                {
                    DirMap[this.LeftFolderListing.Items.IndexOf(fileName)] = fileName;
                }
                FolderItem dataItem = this.LeftFolderListing.Items[selectedIndex] as FolderItem;
                // Decides whether the drag carries one item or the whole selection. Example: item
                // 2 selected and the press on item 5 gives m_iLeftListIndex 5 and a single drag.
                // Two or more selected, or a press on an already selected item, gives -1 and a
                // selection drag.
                if ((!DirMap.ContainsValue(dataItem) && this.LeftFolderListing.SelectedItems.Count == 1) || this.LeftFolderListing.SelectedItems.Count > 1)
                {
                    if (this.LeftFolderListing.SelectedItems.Count > 1)
                    {
                        this.m_iLeftListIndex = -1;
                        this.m_bIsDragSingle = false;
                    }
                    else
                    {
                        this.m_iLeftListIndex = selectedIndex;
                        this.m_bIsDragSingle = true;
                    }
                }
                else if (DirMap.ContainsValue(dataItem))
                {
                    this.m_iLeftListIndex = -1;
                    this.m_bIsDragSingle = false;
                }
                this.BeginDrag(this.LeftFolderListing, "RPC_LEFTDATA", (System.Windows.Input.MouseEventArgs)e);
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception : Drag&Drop : LeftList_LeftButtonDown " + ex);
            }
        }

        /// <summary>
        /// Filters double clicks on the local list before forwarding them. A right-button double
        /// click at the "Computer" root is marked handled. A double click on empty space or on a
        /// header only clears focus. Edit mode blocks the action. Only a double click on an item
        /// reaches LeftFolderListing_MouseDoubleClick.
        /// </summary>
        private void LeftList_MoseDoubleClick(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                if (this.LeftHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                    return;
                }
                return;
            }
            Point mousePos = e.GetPosition((IInputElement)(UIElement)sender);
            System.Windows.Media.HitTestResult hitTestResults = System.Windows.Media.VisualTreeHelper.HitTest((Visual)this.LeftFolderListing, mousePos);
            ListBoxItem listBoxItem = VisualHelperClass.GetParentOfType<System.Windows.Controls.ListBoxItem>(hitTestResults.VisualHit);
            GridViewColumnHeader gridviewColumn = VisualHelperClass.GetParentOfType<System.Windows.Controls.GridViewColumnHeader>(hitTestResults.VisualHit);
            if (listBoxItem == null && gridviewColumn == null)
            {
                this.IsManualKeyBoardFocus = true;
                Keyboard.ClearFocus();
                this.LeftFolderListing.SelectedItem = (System.Object)null;
                return;
            }
            else if (listBoxItem == null && gridviewColumn != null)
            {
                this.IsManualKeyBoardFocus = true;
                Keyboard.ClearFocus();
                return;
            }
            if (this.IsFolderAndFileInEditMode)
            {
                return;
            }
            if (this._isFolderInRename == true)
            {
                this.LeftName.Width = this.previousleftColumnWidth;
                this._isFolderInRename = false;
            }
            this.LeftFolderListing_MouseDoubleClick(sender, e);
        }

        private void LeftList_DragEnter(System.Object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Treats the move as a drag only once the pointer has moved farther than the system's
        /// minimum drag distance, on either axis, from _startPoint. This keeps plain clicks from
        /// starting a drag.
        /// </summary>
        private void LeftList_PreviewMouseMove(System.Object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(null);
                Vector diff = (Vector)(this._startPoint - mousePos);
                if (Math.Abs(diff.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                {
                    this.BeginDrag(this.LeftFolderListing, "RPC_LEFTDATA", e);
                }
            }
        }

        /// <summary>
        /// Looks for the list item under the event source and returns quietly when the source is
        /// not inside one. It then builds a DataObject that carries the side marker ("RPC_LEFTDATA"
        /// or "RPC_RIGHTDATA") under the "RPC_FORMAT" format.
        /// </summary>
        private void BeginDrag(System.Windows.Controls.ListView ObjList, string Data, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var item = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (item == null)
                {
                    return;
                }
                var dataObject = new DataObject("RPC_FORMAT", Data);
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("Drag&Drop : Exception BeginDrag :" + ex + " Left/Right : " + Data);
            }
        }

        /// <summary>
        /// Same as the overload above, but takes a mouse event, which is the form the button-down
        /// and mouse-move handlers use.
        /// </summary>
        private void BeginDrag(System.Windows.Controls.ListView ObjList, string Data, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                var item = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (item == null)
                {
                    return;
                }
                var dataObject = new DataObject("RPC_FORMAT", Data);
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("Drag&Drop : Exception BeginDrag :" + ex + " Left/Right : " + Data);
            }
        }

        /// <summary>
        /// A drop onto the local list whose payload marker says it came from the remote list starts
        /// a host-to-viewer transfer, exactly as if the button had been clicked. Data from the
        /// local list itself is ignored.
        /// </summary>
        private void LeftList_DropEnter(System.Object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RPC_FORMAT"))
            {
                if ("RPC_RIGHTDATA" == e.Data.GetData("RPC_FORMAT") as System.String)
                {
                    RPCFTLog.WriteLogFile("Drag&Drop : Left DropEnter");
                    RoutedEventArgs ex = new RoutedEventArgs();
                    this.hostToViewer_Click(sender, ex);
                }
            }
        }

        /// <summary>
        /// Remote counterpart of LeftList_LeftButtonDown, with the same index and selection rules
        /// feeding m_iRightListIndex. Unlike the local handler, a press on a column header returns
        /// after clearing focus, so no drag starts from a header.
        /// </summary>
        private void RightList_LeftButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Point mousePos = e.GetPosition((IInputElement)(UIElement)sender);
                System.Windows.Media.HitTestResult hitTestResults = System.Windows.Media.VisualTreeHelper.HitTest((Visual)this.RightFolderListing, mousePos);
                ListBoxItem listBoxItem = VisualHelperClass.GetParentOfType<System.Windows.Controls.ListBoxItem>(hitTestResults.VisualHit);
                GridViewColumnHeader gridviewColumn = VisualHelperClass.GetParentOfType<System.Windows.Controls.GridViewColumnHeader>(hitTestResults.VisualHit);
                if (listBoxItem == null && gridviewColumn == null)
                {
                    this.IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    this.RightFolderListing.SelectedItem = (System.Object)null;
                    return;
                }
                else if (listBoxItem == null && gridviewColumn != null)
                {
                    Keyboard.ClearFocus();
                    this.IsManualKeyBoardFocus = true;
                    return;
                }
                if (this.IsFolderAndFileInEditMode)
                {
                    return;
                }
                if (this._isFolderInRename == true)
                {
                    this.RightName.Width = this.previousRightColumnWidth;
                    this._isFolderInRename = false;
                }
                int selectedIndex = this.GetCurrentIndex(new GetPositionDelegate(e.GetPosition), this.RightFolderListing);
                if (selectedIndex < 0)
                {
                    return;
                }
                if (this.RightFolderListing.SelectedItems.Count == 0)
                {
                    return;
                }
                Dictionary<int, FolderItem> DirMap = new Dictionary<int, FolderItem>();
                foreach (FolderItem fileName in this.RightFolderListing.SelectedItems)
                {
                    DirMap[this.RightFolderListing.Items.IndexOf(fileName)] = fileName;
                }
                FolderItem dataItem = this.RightFolderListing.Items[selectedIndex] as FolderItem;
                if ((!DirMap.ContainsValue(dataItem) && this.RightFolderListing.SelectedItems.Count == 1) || this.RightFolderListing.SelectedItems.Count > 1)
                {
                    if (this.RightFolderListing.SelectedItems.Count > 1)
                    {
                        this.m_iRightListIndex = -1;
                        this.m_bIsDragSingle = false;
                    }
                    else
                    {
                        this.m_iRightListIndex = selectedIndex;
                        this.m_bIsDragSingle = true;
                    }
                }
                else if (DirMap.ContainsValue(dataItem))
                {
                    this.m_iRightListIndex = -1;
                    this.m_bIsDragSingle = false;
                }
                this.BeginDrag(this.RightFolderListing, "RPC_RIGHTDATA", (System.Windows.Input.MouseEventArgs)e);
            }
            catch (System.Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception : Drag&Drop : RightList_LeftButtonDown " + ex);
            }
        }

        /// <summary>
        /// Filters double clicks on the remote list like the local handler does.
        /// App.IsWebSocket1Free is cleared around the forwarded call, because opening a remote
        /// folder uses the connection.
        /// </summary>
        private void RightList_MoseDoubleClick(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                if (this.RightHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                    return;
                }
                return;
            }
            Point mousePos = e.GetPosition((IInputElement)(UIElement)sender);
            System.Windows.Media.HitTestResult hitTestResults = System.Windows.Media.VisualTreeHelper.HitTest((Visual)this.RightFolderListing, mousePos);
            ListBoxItem listBoxItem = VisualHelperClass.GetParentOfType<System.Windows.Controls.ListBoxItem>(hitTestResults.VisualHit);
            GridViewColumnHeader gridviewColumn = VisualHelperClass.GetParentOfType<System.Windows.Controls.GridViewColumnHeader>(hitTestResults.VisualHit);
            if (listBoxItem == null && gridviewColumn == null)
            {
                this.IsManualKeyBoardFocus = true;
                Keyboard.ClearFocus();
                this.RightFolderListing.SelectedItem = (System.Object)null;
                return;
            }
            else if (listBoxItem == null && gridviewColumn != null)
            {
                this.IsManualKeyBoardFocus = true;
                Keyboard.ClearFocus();
                return;
            }
            if (this.IsFolderAndFileInEditMode)
            {
                return;
            }
            if (this._isFolderInRename == true)
            {
                this.RightName.Width = this.previousRightColumnWidth;
                this._isFolderInRename = false;
            }
            App.IsWebSocket1Free = false;
            this.RightFolderListing_MouseDoubleClick(sender, e);
            App.IsWebSocket1Free = true;
        }

        private void RightList_DragEnter(System.Object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// A drop onto the remote list whose marker says it came from the local list starts a
        /// viewer-to-host transfer through viewerToHost_Click.
        /// </summary>
        private void RightList_DropEnter(System.Object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("RPC_FORMAT"))
            {
                if ("RPC_LEFTDATA" == e.Data.GetData("RPC_FORMAT") as System.String)
                {
                    RPCFTLog.WriteLogFile("Drag&Drop : Right DropEnter");
                    RoutedEventArgs ex = new RoutedEventArgs();
                    this.viewerToHost_Click(sender, ex);
                }
            }
        }

        /// <summary>
        /// Remote counterpart of LeftList_PreviewMouseMove, using the same system drag thresholds.
        /// </summary>
        private void RightList_PreviewMouseMove(System.Object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(null);
                Vector diff = this._startPoint - mousePos;
                if (Math.Abs(diff.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                {
                    this.BeginDrag(this.RightFolderListing, "RPC_RIGHTDATA", (System.Windows.Input.MouseEventArgs)e);
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the given element, including the element itself, and
        /// returns the first element of type T. It returns null after passing the root.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Scans the items in order and returns the index of the first one whose container lies
        /// under the mouse, or -1. Items without a generated container count as misses, so the
        /// whole scan yields -1 while containers are still being generated.
        /// </summary>
        private int GetCurrentIndex(GetPositionDelegate getPosition, System.Windows.Controls.ListView lListViewe)
        {
            int index = -1;
            for (int i = 0; i < lListViewe.Items.Count; ++i)
            {
                var item = this.GetListViewItem(i, lListViewe);
                if (this.IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns null until the generator reports ContainersGenerated, so callers never hit-test
        /// against a half-built list. ContainerFromIndex also gives null for an item with no
        /// container.
        /// </summary>
        private System.Windows.Controls.ListViewItem GetListViewItem(int index, System.Windows.Controls.ListView lListViewe)
        {
            if (lListViewe.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return lListViewe.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.ListViewItem;
        }

        /// <summary>
        /// Compares the mouse position relative to the target with the target's descendant bounds,
        /// which are in the same coordinate space. A null target counts as not under the mouse.
        /// </summary>
        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            if (target == null)
            {
                return false;
            }
            Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }
        /// <summary>
        /// Reverses the two bytes of a 16-bit value. Example: 0x1234 becomes 0x3412. The mask after
        /// the right shift drops sign-extended bits, so negative inputs swap correctly too.
        /// </summary>
        public static Int16 SwapInt16(Int16 v)
        {
            return (Int16)(((v & (0xFF)) << 8) | ((v >> 8) & 0xFF));
        }

        public static UInt16 SwapUInt16(UInt16 v)
        {
            return (UInt16)(((v & (0xFF)) << 8) | ((v >> 8) & 0xFF));
        }

        /// <summary>
        /// Swaps a 32-bit value by swapping each 16-bit half with SwapInt16 and exchanging the
        /// halves, using VER_SUITE_TERMINAL as the shift distance between them.
        /// </summary>
        public static Int32 SwapInt32(Int32 v)
        {
            return (Int32)((SwapInt16((Int16)v) & 0xFFFF) << VER_SUITE_TERMINAL) | (SwapInt16((Int16)(v >> VER_SUITE_TERMINAL)) & 0xFFFF);
        }

        public static UInt32 SwapUInt32(UInt32 v)
        {
            return (UInt32)((SwapUInt16((UInt16)v) & 0xFFFFu) << VER_SUITE_TERMINAL) | (SwapUInt16((UInt16)(v >> VER_SUITE_TERMINAL)) & 0xFFFFu);
        }

        /// <summary>
        /// Reverses all eight bytes by swapping each 32-bit half and exchanging the halves.
        /// Example: 0x0102030405060708 becomes 0x0807060504030201.
        /// </summary>
        public static Int64 SwapInt64(Int64 v)
        {
            return (Int64)((SwapInt32((Int32)v) & 0xffffffffL) << 0x20) | (SwapInt32((Int32)(v >> 0x20)) & 0xffffffffL);
        }

        public static UInt64 SwapUInt64(UInt64 v)
        {
            return (UInt64)((SwapUInt32((UInt32)v) & 0xffffffffUL) << 0x20) | (SwapUInt32((UInt32)(v >> 0x20)) & 0xffffffffUL);
        }

        /// <summary>
        /// Stores the last folders under the host's section of HostDesc.ini. If the host is marked
        /// as a server machine in iniPath, only FTRemotePath is written, with an empty value.
        /// Otherwise both header paths are saved. They are read on the UI thread through the
        /// dispatcher, because the header controls belong to that thread. Errors are logged and do
        /// not propagate.
        /// </summary>
        private void SaveDirectory()
        {
            try
            {
                IniFileForUnicode IniUnicode = new IniFileForUnicode("HostDesc.ini");
                if (this.iniPath.Read("IsHostServerMachine", App.hostMacID) == "1")
                {
                    IniUnicode.WriteUnicode("FTRemotePath", "", App.hostMacID);
                }
                else
                {
                    base.Dispatcher.Invoke((Action)delegate
                    {
                        IniUnicode.WriteUnicode("FTLocalPath", this.LeftHeader.Text, App.hostMacID);
                        IniUnicode.WriteUnicode("FTRemotePath", this.RightHeader.Text, App.hostMacID);
                    }, new object[0]);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception : SaveDirectory : " + ex);
            }
        }
    }
}
