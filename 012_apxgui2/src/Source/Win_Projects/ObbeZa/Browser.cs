/*
 * Sets up the Browser window's file-transfer connection. It picks an identity string and unicode
 * level from host version checks, tears down any earlier socket and reconnection thread, reads the
 * owning token from RPCSettings.ini, then connects the way App.connType selects. For LAN-style
 * types it polls until handler is set; on timeout it signals a named event and loops again as type
 * 4, while type 5 only lays out the print strip and hands off to InitializeRPCPrintFlow. Once
 * connected on a first connection, it authenticates, exchanges version, OS and session data, and
 * either lists remote folders or shrinks the window to a strip that starts one drag or copy mode.
 * Failures close the socket or websocket, report through UpdateConnectionStatus and, in suite
 * launches, start at most one live SuiteReconnectionThread; finally the viewer name goes out as a
 * tagged, length-prefixed UTF-8 packet through the SocketCommunication singleton.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObbeZa
{
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Being async void, callers cannot await this method, and it hands control back to them at
        /// the first await, which only connection types 1 and 2 reach. An exception that escapes it
        /// is raised on the captured synchronization context instead of reaching the caller.
        /// Passing isReconnection as true keeps the current window layout and skips authentication
        /// and the first-connection handshake.
        /// </summary>
        public async void StartConnection(bool isReconnection = false)
        {
            // The same RPCSettings.ini object is used for every later read and write in this
            // method, including the attended flag, the launch source, the token owner and the
            // previous session values.
            IniFile ini = new IniFile("RPCSettings.ini");
            // isattended only matters in the middle branch below. Only the exact string "1" counts
            // as attended.
            string isattended = ini.Read("Attended", App.hostMacID);
            // The version checks are tried in order, so the unicode branch runs only when the
            // many-to-one check returns a negative value. Any non-negative result selects a
            // branch.
            if (VersionCheckForManyToOne() >= 0)
            {
                // The viewer and host ids are joined with an underscore: viewermacid "A1" and
                // hostMacID "B2" give "A1_B2".
                App.connFromMacIdOrHostdesc = App.viewermacid + "_" + App.hostMacID;
                // unicodesupport is "2" here, "1" in the next branch, and keeps its earlier value
                // when neither version check passes.
                unicodesupport = "2";
            }
            else if (VersionCheckForUnicodeSupport() >= 0)
            {
                // Attended sessions are identified by the host description, unattended ones by the
                // host MAC id.
                if (isattended == "1")
                    App.connFromMacIdOrHostdesc = App.hostdesc;
                else
                    App.connFromMacIdOrHostdesc = App.hostMacID;
                unicodesupport = "1";
            }
            else
            {
                // Hosts that pass neither version check fall back to the host description, and
                // unicodesupport is not touched.
                App.connFromMacIdOrHostdesc = App.hostdesc;
            }

            // Type 5 builds its own print layout inside the loop, and a reconnection keeps
            // whatever is on screen. Every other first connection disables the transfer grid and
            // shows the connecting overlay. Dispatcher.Invoke runs the change on the window's UI
            // thread and waits for it, so it works whichever thread calls this method.
            if (App.connType != 5 && !isReconnection)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    this.FTGrid.IsEnabled = false;
                    this.ConnectingGrid.Visibility = Visibility.Visible;
                });
            }
            // A reconnection thread that is still running is stopped before a fresh attempt
            // begins, so two connection attempts do not run side by side.
            if (SuiteReconnectionThread != null && SuiteReconnectionThread.IsAlive)
            {
                SuiteReconnectionThread.Abort();
            }
            // The previous socket is closed before a new one is made. Shutdown throws when the
            // socket is not connected, so that exception is swallowed and Close still runs.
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
            // In any of the four drag or copy modes the window becomes a 300 by 70 strip showing
            // FTPrint at the bottom-right of the work area. Left is Right minus Width plus 50:
            // with a work area ending at x 1920, Left is 1670, so the strip reaches 50 px past the
            // work area's right edge.
            if (App.H2VdragAndDrop || App.dragAndDrop || App.H2VCopyAndPaste || App.CopyAndPaste)
            {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                {
                    NormalFT.Visibility = Visibility.Hidden;
                    this.MinHeight = 70;
                    this.Height = 70;
                    this.Width = 300;
                    this.MinWidth = 300;
                    FTPrint.Visibility = Visibility.Visible;
                    Rect desktopWorkingArea1 = SystemParameters.WorkArea;
                    this.Left = desktopWorkingArea1.Right - (this.Width) + 50;
                    this.Top = desktopWorkingArea1.Bottom - (this.Height);
                });
            }

            // The launch flag is looked up first with "HelpDeskLauncher" as the second argument.
            string FromWeb = "HelpDeskLauncher";
            string LaunchedFromWeb = ini.Read("LaunchedFromWeb", FromWeb);
            // If nothing is found there, the same key is read again with "RPCAppLauncher", and
            // FromWeb keeps that name for the writes below.
            if (string.IsNullOrEmpty(LaunchedFromWeb))
            {
                FromWeb = "RPCAppLauncher";
                LaunchedFromWeb = ini.Read("LaunchedFromWeb", FromWeb);
            }
            // Only the exact, case-sensitive value "TRUE" counts as a web launch.
            if (LaunchedFromWeb.Equals("TRUE"))
            {
                // A web launch takes the token owner from the launcher entry and then writes the
                // flag back as "FALSE". A later start therefore takes the desktop-icon path unless
                // the launcher sets the flag again.
                OwnerTopicID = ini.Read("TokenOwner", FromWeb);
                ini.Write("LaunchedFromWeb", "FALSE", FromWeb);
            }
            else
            {
                // Otherwise the user name saved for a desktop-icon launch is used as the key to
                // look up the owner under "AT".
                string user = ini.Read("Username", "DesktopIconClick");
                OwnerTopicID = ini.Read(user, "AT");
            }
            // retryCount only grows when a non-type-3 LAN wait times out. It lives for this call
            // only, and reaching 3 ends the attempt with a failure message.
            int retryCount = 0;
            // The viewer's local IP is stored on App before any connection path runs.
            App.ViewerLocalIP = GetLocalIPAddress();
            // retryThroughTcp decides whether the do-while loop runs again. It is cleared at the
            // top of every pass, so only a LAN timeout in that pass can repeat the loop.
            bool retryThroughTcp;
            do
            {
                retryThroughTcp = false;
                // The LAN socket is set up on a worker thread and awaited, so the UI thread stays
                // free while it connects. The two fields are then set for the LAN path.
                if (App.connType == 1)
                {
                    await Task.Run(() => initializeSocketForLan());
                    IsLanConnectionFailedSwitchtoTCP = true;
                    allow_deny = "0";
                }
                else if (App.connType == 2)
                {
                    // Type 2 sets up the websocket client on a worker thread. Success or failure
                    // is judged later, after the loop, through WSFailed.
                    RPCFTLog.WriteLogFile("initializeClientSocketForWebSocket 1");
                    await Task.Run(() => initializeClientSocketForWebSocket(false));
                }
                else if (App.connType == 0 || App.connType == 3 || App.connType == 4)
                {
                    // Types 0, 3 and 4 run initializeGeneralFlow on the calling thread without
                    // awaiting. A type 1 attempt that timed out also reaches this call on its
                    // second pass, as type 4.
                    initializeGeneralFlow(false);
                }
                else if (App.connType == 5)
                {
                    // Type 5 uses the same 300 by 70 strip but also hides the connecting overlay
                    // and places the strip at Right minus Width minus 60. With a work area ending
                    // at x 1920, Left is 1560, leaving a 60 px gap.
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                    {
                        NormalFT.Visibility = Visibility.Hidden;
                        ConnectingGrid.Visibility = Visibility.Hidden;
                        this.MinHeight = 70;
                        this.Height = 70;
                        this.Width = 300;
                        this.MinWidth = 300;
                        FTPrint.Visibility = Visibility.Visible;
                        Rect desktopWorkingArea1 = SystemParameters.WorkArea;
                        this.Left = desktopWorkingArea1.Right - (this.Width) - 60;
                        this.Top = desktopWorkingArea1.Bottom - (this.Height);
                    });
                    // After handing off to the print flow the method returns. Type 5 therefore
                    // skips the handshake, the viewer-name packet and the final cursor reset.
                    InitializeRPCPrintFlow();
                    return;
                }
                RPCFTLog.WriteLogFile("Connection: " + App.connType);
                // Types 1 and 3 are judged by whether handler was assigned during initialization.
                // The loop polls it every 100 ms and blocks the current thread while it waits.
                if (App.connType == 1 || App.connType == 3)
                {
                    long failCount = 0;
                    while (handler == null)
                    {
                        Thread.Sleep(100);
                        failCount++;
                        // Type 3 gives up after 31 polls, about 3.1 s. It reports the failure,
                        // restores the normal cursor and leaves without any TCP retry.
                        if (App.connType == 3)
                        {
                            if (failCount > 30)
                            {
                                UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                });
                                return;
                            }

                        }
                        else if ((failCount > 100 && App.ISHostMAC) || (failCount > 20 && !App.ISHostMAC))
                        {
                            // Other LAN types time out after 101 polls (about 10.1 s) when the
                            // host is a Mac, or 21 polls (about 2.1 s) otherwise. Each timeout
                            // counts as one retry.
                            retryCount++;
                            // On the third retry the attempt ends: the status shows the failure
                            // and the cursor is restored.
                            if (retryCount == 3)
                            {
                                UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                });
                                return;
                            }
                            // This creates or opens the named global event as auto-reset and
                            // unsignalled, then sets it, so a process waiting on that name learns
                            // a retry is starting. The handle is closed straight away because only
                            // the signal matters.
                            IntPtr eventSignalled = CreateEvent(_Attributes, false, false, @"Global\CalvaBexFileTransferRetry");
                            if (eventSignalled != IntPtr.Zero)
                            {
                                SetEvent(eventSignalled);
                            }
                            CloseHandle(eventSignalled);

                            // After a one-second pause the connection type switches to 4. The flag
                            // is set and break leaves the polling loop.
                            System.Threading.Thread.Sleep(1000);
                            RPCFTLog.WriteLogFile("FT-Initiator : Connection trying through TCP.");
                            App.connType = 4;
                            retryThroughTcp = true;
                            break;
                        }
                    }
                    // continue jumps to the loop condition, which is now true. The next pass
                    // therefore runs initializeGeneralFlow as type 4 and skips this LAN block.
                    if (retryThroughTcp)
                    {
                        continue;
                    }
                    // Session times are recorded only for a first suite launch to a non-Helpdesk
                    // host that passes the session-id version check.
                    if (App.suiteLaunch && !App.SuiteReconnect && VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
                    {
                        string previousEndTime = ini.Read("PreviousEndTime", "General Settings");
                        string previousSessionId = ini.Read("PreviousSessionId", "General Settings");

                        // If the last session left both an end time and a session id behind, that
                        // end time is sent first, before the new start is recorded.
                        if (!string.IsNullOrEmpty(previousEndTime) && !string.IsNullOrEmpty(previousSessionId))
                        {
                            RPCFTLog.WriteLogFile("Previous End Session time update before start");
                            this.UpdateSessionEndTime(true);
                        }
                        // The start-time update runs on its own thread so the handshake below does
                        // not wait for it. A new Thread is a foreground thread by default, so it
                        // keeps the process alive until it finishes.
                        System.Threading.Thread UpdateSessionStartTime = new System.Threading.Thread(this.UpdateSessionStartTime);
                        UpdateSessionStartTime.Start();
                    }
                    // Reaching here means handler is set. The socket is handed to the
                    // SocketCommunication singleton before anything else, because every later Send
                    // in this method goes through that singleton.
                    RPCFTLog.WriteLogFile("LAN Connection Established");
                    SocketCommunication.GetInstance.SetSocketObject(handler);
                    Connectionestablished = true;
                    UpdateConnectionStatus("");

                    // IsLanConnSuccess must also be true before any handshake runs. Otherwise only
                    // the cursor is restored, in the else below.
                    if (IsLanConnSuccess)
                    {
                        if (handler != null)
                        {
                            // A reconnection skips authentication and the first-connection
                            // handshake and goes straight to the resume check below.
                            if (!isReconnection)
                            {
                                try
                                {
                                    //Authentication
                                    if (App.connType == 3)
                                    {
                                        // Type 3 uses Authentication, while type 1 uses
                                        // AuthenticationForViewerLaunch.
                                        this.Authentication();
                                    }
                                    else
                                    {
                                        AuthenticationForViewerLaunch();
                                    }

                                    // Plain transfer mode, with none of the four drag or copy
                                    // flags set, exchanges version, OS type and session id, then
                                    // opens a remote folder listing.
                                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
                                    {
                                        // These packets go out in this order, before any folder
                                        // request.
                                        SendViewerVer_GetHostVer();
                                        SendViewer_OSType();
                                        if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
                                        {
                                            // The session id is sent only to non-Helpdesk hosts
                                            // that pass the session-id version check, the same
                                            // test used for the start-time update above.
                                            SendFTLogSessionID();
                                        }
                                        //send initialpacket
                                        RPCFTLog.WriteLogFile("FT-Initiator : LAN Initial connection");
                                        // HostDesc.ini is read through IniFileForUnicode. The last
                                        // remote path is stored under FTRemotePath with the host
                                        // MAC id as the other argument.
                                        IniFileForUnicode HostDescIni = new IniFileForUnicode("HostDesc.ini");
                                        // Only hosts with transfer version 1 or higher are asked
                                        // to reopen a saved path.
                                        if (App.m_iFTHostVersion >= 1)
                                        {
                                            string path = HostDescIni.ReadUnicodeData("FTRemotePath", App.hostMacID);
                                            // Because of short-circuit evaluation, SendInitialPath
                                            // is only called for a saved folder other than
                                            // "Computer", and the saved folder is listed only when
                                            // that call returns true.
                                            if (!path.Equals("Computer") && !string.IsNullOrEmpty(path) && SendInitialPath(path))
                                            {
                                                /*
                                                 * Strange - In window form app, first trying with "Computer" for initialization and then going to required folder.
                                                 * Do not know the reason, but getting reply properly. Hence doing same here.
                                                 */
                                                PopulateRemoteFolders("Computer", false);
                                                // The connecting overlay is hidden between the two
                                                // listings, so the grid is fully visible when the
                                                // saved folder loads.
                                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                                {
                                                    ConnectingGrid.Visibility = Visibility.Hidden;
                                                    FTGrid.Opacity = 1;
                                                    NormalFT.Opacity = 1;
                                                });

                                                PopulateRemoteFolders(path, false);
                                            }
                                            else
                                            {
                                                // If there is no saved folder or SendInitialPath
                                                // fails, the overlay is hidden and the root is
                                                // listed.
                                                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                                {
                                                    ConnectingGrid.Visibility = Visibility.Hidden;
                                                    FTGrid.Opacity = 1;
                                                    NormalFT.Opacity = 1;
                                                });

                                                PopulateRemoteFolders("Computer", false);
                                                // On this LAN path the hostToViewer control is also
                                                // disabled after the root listing.
                                                hostToViewer.IsEnabled = false;
                                            }
                                        }
                                        else
                                        {
                                            // Hosts below transfer version 1 get only the root
                                            // listing.
                                            PopulateRemoteFolders("Computer", false);
                                        }
                                    }
                                    else
                                    {
                                        // In drag or copy mode, a Helpdesk session to a Mac host
                                        // still sends the viewer OS type.
                                        if (App.strProductname == "Helpdesk" && App.ISHostMAC)
                                        {
                                            SendViewer_OSType();
                                        }
                                        // These window properties are set directly rather than
                                        // through the Dispatcher. WPF throws
                                        // InvalidOperationException when they are touched from
                                        // another thread, so this branch relies on running on the
                                        // UI thread.
                                        this.MinHeight = 70;
                                        this.Height = 70;
                                        this.Width = 265;
                                        this.MinWidth = 265;
                                        // The strip is 265 by 70 with no border and can only be
                                        // minimised. With a work area ending at x 1920, Left
                                        // becomes 1705 here, 50 px past the right edge.
                                        this.WindowStyle = WindowStyle.None;
                                        this.ResizeMode = ResizeMode.CanMinimize;
                                        FTDrag.Visibility = Visibility.Visible;
                                        NormalFT.Visibility = Visibility.Hidden;
                                        ConnectingGrid.Visibility = Visibility.Hidden;
                                        FTPrint.Visibility = Visibility.Hidden;
                                        Rect desktopWorkingArea1 = SystemParameters.WorkArea;
                                        this.Left = desktopWorkingArea1.Right - (this.Width) + 50;
                                        this.Top = desktopWorkingArea1.Bottom - (this.Height);
                                        // Only one mode starts, checked in the order dragAndDrop,
                                        // CopyAndPaste, H2VCopyAndPaste, H2VdragAndDrop.
                                        if (App.dragAndDrop)
                                        {
                                            RPCFTLog.WriteLogFile("Drag and Drop");
                                            StartDragAndDrop();
                                        }
                                        else if (App.CopyAndPaste)
                                        {
                                            RPCFTLog.WriteLogFile("Copy paste - lan");
                                            StartCopyAndPaste();
                                        }
                                        else if (App.H2VCopyAndPaste)
                                        {
                                            RPCFTLog.WriteLogFile("Start H2V Copy");
                                            StartH2VCopy();
                                        }
                                        else if (App.H2VdragAndDrop)
                                        {
                                            RPCFTLog.WriteLogFile("Start H2V DragNDrop");
                                            StartH2VDrop();
                                        }
                                    }
                                }
                                catch (System.Net.Sockets.SocketException ex)
                                {
                                    // The "105|network break down" message goes over the client
                                    // pipe unless dragAndDrop, CopyAndPaste, H2VCopyAndPaste or a
                                    // suite launch is active.
                                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                                    {
                                        Rpcft_ClientIPC.ClientPipe.WriteMessage("105|network break down");
                                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                                    }
                                    // The socket is closed on failure. Shutdown can throw on a
                                    // socket that is already broken, so it is wrapped and Close
                                    // still runs.
                                    if (handler != null)
                                    {
                                        // shutdown and close new handler socket
                                        try
                                        {
                                            handler.Shutdown(SocketShutdown.Both);
                                        }
                                        catch (Exception)
                                        { }
                                        handler.Close();
                                    }
                                    // The connection is marked as down and the failure text is
                                    // shown before any reconnection is considered.
                                    Connectionestablished = false;
                                    UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                    RPCFTLog.WriteLogFile("LAN Connection Failed");
                                    // For a first suite launch, a reconnection thread starts only
                                    // if none exists or the last one has finished. If one is still
                                    // alive it is only logged, so at most one runs at a time.
                                    if (App.suiteLaunch && !App.SuiteReconnect)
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
                                }
                                catch (ObjectDisposedException ex)
                                {
                                    // A socket that is disposed during the handshake is handled
                                    // exactly like a socket error. Any other exception type is
                                    // swallowed by the last catch, and execution carries on to the
                                    // resume check.
                                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                                    {
                                        Rpcft_ClientIPC.ClientPipe.WriteMessage("105|network break down");
                                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                                    }
                                    // This is the same close sequence as above: the Shutdown error
                                    // is ignored and Close always runs.
                                    if (handler != null)
                                    {
                                        // shutdown and close new handler socket
                                        try
                                        {
                                            handler.Shutdown(SocketShutdown.Both);
                                        }
                                        catch (Exception)
                                        { }
                                        handler.Close();
                                    }
                                    Connectionestablished = false;
                                    UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                    RPCFTLog.WriteLogFile("LAN Connection Failed");
                                    // The same single-thread rule applies here: a new reconnection
                                    // thread is started only when none is alive.
                                    if (App.suiteLaunch && !App.SuiteReconnect)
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
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // This check runs on both first connections and reconnections, but
                            // only when there are pending entries in m_InputList.
                            if (m_InputList != null && m_InputList.m_strList.Count > 0 && ViewerToHost)
                            //ViewerToHost will be true if viewer is in V2H mode.
                            //Then only do the V2H related functionalities
                            {
                                if (App.TestingLogEnable)
                                {
                                    RPCFTLog.WriteLogFile("Updating sockets For V2H LAN Resume");
                                }
                                // Pending viewer-to-host transfers resume on the newly set socket.
                                StartFTV2HForResume();
                            }
                        }
                    }
                    else
                    {
                        // If the LAN connection did not succeed, nothing is sent. Only the busy
                        // cursor is cleared.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        });
                    }
                }
            } while (retryThroughTcp);
            // This block handles types 2, 4 and 6 after the loop, including a type 1 attempt that
            // fell back to type 4.
            if (App.connType == 2 || App.connType == 4 || App.connType == 6)
            {
                // WSFailed decides between the handshake and the failure path. On a reconnection
                // the handshake is redone only once, through IsFirstConnectionShiftToSuiteFT.
                if (!WSFailed)
                {
                    RPCFTLog.WriteLogFile("StartConnection isReconnection : " + isReconnection);
                    if (!isReconnection)
                    {
                        try
                        {
                            // Type 4 uses Authentication unless the product is Helpdesk. Helpdesk
                            // and types 2 and 6 use AuthenticationForViewerLaunch.
                            if (App.connType == 4 && App.strProductname != "Helpdesk")
                            {
                                //Authentication
                                Authentication();
                            }
                            else
                            {
                                AuthenticationForViewerLaunch();
                            }
                            // The handshake matches the LAN path: version, OS type and the session
                            // id if the check passes, then the folder listing.
                            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
                            {
                                SendViewerVer_GetHostVer();
                                SendViewer_OSType();
                                if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
                                {
                                    SendFTLogSessionID();
                                }
                                //send initialpacket
                                RPCFTLog.WriteLogFile("FT-Initiator : TCP Initial connection");
                                IniFileForUnicode HostDescIni = new IniFileForUnicode("HostDesc.ini");
                                if (App.m_iFTHostVersion >= 1)
                                {
                                    string path = HostDescIni.ReadUnicodeData("FTRemotePath", App.hostMacID);
                                    // As on the LAN path, the saved folder is opened only after
                                    // "Computer" has been listed and SendInitialPath has returned
                                    // true.
                                    if (!path.Equals("Computer") && !string.IsNullOrEmpty(path) && SendInitialPath(path))
                                    {
                                        /*
                                         * Strange - In window form app, first trying with "Computer" for initialization and then going to required folder.
                                         * Do not know the reason, but getting reply properly. Hence doing same here.
                                         */
                                        PopulateRemoteFolders("Computer", false);
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                        {
                                            ConnectingGrid.Visibility = Visibility.Hidden;
                                            FTGrid.Opacity = 1;
                                            NormalFT.Opacity = 1;
                                        });

                                        PopulateRemoteFolders(path, false);
                                    }
                                    else
                                    {
                                        // Unlike the LAN path, hostToViewer is left enabled after
                                        // the root listing here.
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                        {
                                            ConnectingGrid.Visibility = Visibility.Hidden;
                                            FTGrid.Opacity = 1;
                                            NormalFT.Opacity = 1;
                                        });

                                        PopulateRemoteFolders("Computer", false);
                                    }
                                }
                                else
                                {
                                    // Hosts below transfer version 1 get only the root listing.
                                    PopulateRemoteFolders("Computer", false);
                                }
                            }
                            else
                            {
                                if (App.strProductname == "Helpdesk" && App.ISHostMAC)
                                {
                                    SendViewer_OSType();
                                }
                                // The drag strip is placed at Right minus Width minus 60 here.
                                // With a work area ending at x 1920, Left is 1595, compared with
                                // 1705 on the LAN path.
                                this.MinHeight = 70;
                                this.Height = 70;
                                this.Width = 265;
                                this.MinWidth = 265;
                                this.WindowStyle = WindowStyle.None;
                                this.ResizeMode = ResizeMode.CanMinimize;
                                FTDrag.Visibility = Visibility.Visible;
                                NormalFT.Visibility = Visibility.Hidden;
                                ConnectingGrid.Visibility = Visibility.Hidden;
                                FTPrint.Visibility = Visibility.Hidden;
                                Rect desktopWorkingArea1 = SystemParameters.WorkArea;
                                this.Left = desktopWorkingArea1.Right - (this.Width) - 60;
                                this.Top = desktopWorkingArea1.Bottom - (this.Height);
                                // Only one mode starts, in the same priority order as on the LAN
                                // path.
                                if (App.dragAndDrop)
                                {
                                    RPCFTLog.WriteLogFile("Drag and Drop 2");
                                    StartDragAndDrop();
                                }
                                else if (App.CopyAndPaste)
                                {
                                    RPCFTLog.WriteLogFile("Started StartCopyAndPaste ws");
                                    StartCopyAndPaste();
                                }
                                else if (App.H2VCopyAndPaste)
                                {
                                    RPCFTLog.WriteLogFile("Start H2V Copy");
                                    StartH2VCopy();
                                }
                                else if (App.H2VdragAndDrop)
                                {
                                    RPCFTLog.WriteLogFile("Start H2V DragNDrop");
                                    StartH2VDrop();
                                }
                            }
                        }
                        catch (System.Net.Sockets.SocketException ex)
                        {
                            // On a socket error over this path, the pipe message follows the same
                            // conditions as on the LAN path.
                            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                            {
                                Rpcft_ClientIPC.ClientPipe.WriteMessage("105|network break down");
                                RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                            }
                            // The websocket wrapper is closed through CloseConnection instead of
                            // shutting down handler.
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                            Connectionestablished = false;
                            UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                            // The same reconnection rule applies: a new thread starts only when
                            // none is alive.
                            if (App.suiteLaunch && !App.SuiteReconnect)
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
                        }
                        catch (ObjectDisposedException ex)
                        {
                            // A disposed socket during the handshake gets the same pipe message,
                            // websocket close, status update and reconnection rule as a socket
                            // error.
                            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                            {
                                Rpcft_ClientIPC.ClientPipe.WriteMessage("105|network break down");
                                RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                            }
                            if (webSock != null)
                            {
                                webSock.CloseConnection();
                            }
                            Connectionestablished = false;
                            UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                            if (App.suiteLaunch && !App.SuiteReconnect)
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
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // This runs for a reconnection with a working websocket. The handshake is
                        // repeated only while IsFirstConnectionShiftToSuiteFT is true, and this
                        // path does not authenticate.
                        RPCFTLog.WriteLogFile("FT Hang Issue Found - IsFirstConnectionShiftToSuiteFT : " + IsFirstConnectionShiftToSuiteFT);
                        if (IsFirstConnectionShiftToSuiteFT)
                        {
                            // The flag is cleared before the try, so the handshake runs at most
                            // once even if it throws.
                            IsFirstConnectionShiftToSuiteFT = false;
                            try
                            {
                                // The version, OS, session-id and folder sequence is the same as
                                // on a first TCP connection.
                                if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
                                {
                                    SendViewerVer_GetHostVer();
                                    SendViewer_OSType();
                                    if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
                                    {
                                        SendFTLogSessionID();
                                    }
                                    //send initialpacket
                                    RPCFTLog.WriteLogFile("FT-Initiator : TCP Initial connection");
                                    IniFileForUnicode HostDescIni = new IniFileForUnicode("HostDesc.ini");
                                    if (App.m_iFTHostVersion >= 1)
                                    {
                                        string path = HostDescIni.ReadUnicodeData("FTRemotePath", App.hostMacID);
                                        if (!path.Equals("Computer") && !string.IsNullOrEmpty(path) && SendInitialPath(path))
                                        {
                                            /*
                                             * Strange - In window form app, first trying with "Computer" for initialization and then going to required folder.
                                             * Do not know the reason, but getting reply properly. Hence doing same here.
                                             */
                                            PopulateRemoteFolders("Computer", false);
                                            // The overlay is hidden between the root listing and
                                            // the saved-folder listing, as on the first-connection
                                            // path.
                                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                            {
                                                ConnectingGrid.Visibility = Visibility.Hidden;
                                                FTGrid.Opacity = 1;
                                                NormalFT.Opacity = 1;
                                            });

                                            PopulateRemoteFolders(path, false);
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                                            {
                                                ConnectingGrid.Visibility = Visibility.Hidden;
                                                FTGrid.Opacity = 1;
                                                NormalFT.Opacity = 1;
                                            });

                                            PopulateRemoteFolders("Computer", false);
                                        }
                                    }
                                    else
                                    {
                                        PopulateRemoteFolders("Computer", false);
                                    }
                                }
                                else
                                {
                                    if (App.strProductname == "Helpdesk" && App.ISHostMAC)
                                    {
                                        SendViewer_OSType();
                                    }
                                    // The drag-mode strip uses the same size and the minus-60
                                    // placement as the first-connection TCP path.
                                    this.MinHeight = 70;
                                    this.Height = 70;
                                    this.Width = 265;
                                    this.MinWidth = 265;
                                    this.WindowStyle = WindowStyle.None;
                                    this.ResizeMode = ResizeMode.CanMinimize;
                                    FTDrag.Visibility = Visibility.Visible;
                                    NormalFT.Visibility = Visibility.Hidden;
                                    ConnectingGrid.Visibility = Visibility.Hidden;
                                    FTPrint.Visibility = Visibility.Hidden;
                                    Rect desktopWorkingArea1 = SystemParameters.WorkArea;
                                    this.Left = desktopWorkingArea1.Right - (this.Width) - 60;
                                    this.Top = desktopWorkingArea1.Bottom - (this.Height);
                                    if (App.dragAndDrop)
                                    {
                                        RPCFTLog.WriteLogFile("Drag and Drop 2");
                                        StartDragAndDrop();
                                    }
                                    else if (App.CopyAndPaste)
                                    {
                                        RPCFTLog.WriteLogFile("Started StartCopyAndPaste ws");
                                        StartCopyAndPaste();
                                    }
                                    else if (App.H2VCopyAndPaste)
                                    {
                                        RPCFTLog.WriteLogFile("Start H2V Copy");
                                        StartH2VCopy();
                                    }
                                    else if (App.H2VdragAndDrop)
                                    {
                                        RPCFTLog.WriteLogFile("Start H2V DragNDrop");
                                        StartH2VDrop();
                                    }
                                }
                            }
                            catch (System.Net.Sockets.SocketException ex)
                            {
                                // The error handling is the same as on the first-connection TCP
                                // path: pipe message, websocket close, failure status and at most
                                // one live reconnection thread.
                                if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                                {
                                    Rpcft_ClientIPC.ClientPipe.WriteMessage("105|network break down");
                                    RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                                }
                                if (webSock != null)
                                {
                                    webSock.CloseConnection();
                                }
                                Connectionestablished = false;
                                UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                if (App.suiteLaunch && !App.SuiteReconnect)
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
                            }
                            catch (ObjectDisposedException ex)
                            {
                                // A disposed socket is treated like a socket error, and any other
                                // exception is swallowed by the last catch.
                                if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                                {
                                    Rpcft_ClientIPC.ClientPipe.WriteMessage("105|network break down");
                                    RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                                }
                                if (webSock != null)
                                {
                                    webSock.CloseConnection();
                                }
                                Connectionestablished = false;
                                UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                if (App.suiteLaunch && !App.SuiteReconnect)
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
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // When the websocket failed in any drag or copy mode, the failure text goes
                    // into all three strip fields. After two seconds for the user to read it, the
                    // whole process exits with code 0.
                    if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (MethodInvoker)delegate
                        {
                            DnDCenterProgress.Text = ObbeZa.Properties.strings.Text_Connectionfailedtryagain;
                            DnDProgress.Text = ObbeZa.Properties.strings.Text_Connectionfailedtryagain;
                            DnDFile.Text = "";
                        });
                        Thread.Sleep(2000);
                        Environment.Exit(0);
                    }
                    // In plain transfer mode a failed websocket leaves the window open and only
                    // clears the busy cursor.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                    });
                }
            }
            // Every path that reaches this point restores the normal cursor; type 5 and type 3
            // timeouts have already returned above.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            });

            // The viewer name is sent only in plain transfer mode. It also needs App.hostVersion
            // to be non-empty.
            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
            {
                if (App.hostVersion != "")
                {
                    try
                    {
                        string ViewerSystemName = string.Empty;
                        // Helpdesk reads the name from the "Assignme" key with App.hostdesc as the
                        // other argument. Other products read "Host Description" from RegSettings
                        // through iniPath, a separate ini object from the one opened above.
                        if (App.strProductname == "Helpdesk")
                        {
                            ViewerSystemName = ini.Read("Assignme", App.hostdesc);
                        }
                        else
                        {
                            ViewerSystemName = iniPath.Read("Host Description", "RegSettings");
                        }
                        // Only hosts with transfer version 1 or higher receive the name, so
                        // startresumefunctionality is set only for them.
                        if (App.m_iFTHostVersion >= 1)
                        {
                            // An empty name falls back to the Windows machine name.
                            if (string.IsNullOrEmpty(ViewerSystemName))
                            {
                                ViewerSystemName = Environment.MachineName;
                            }
                            // The packet starts with a one-byte marker whose value is 90.
                            byte[] ver = new byte[1];
                            ver[0] = 90;

                            string fl5 = ini.Read("flag5", "RegSettings");
                            // When flag5 is "1", the stored name is Base64-encoded UTF-8 and is
                            // decoded here. If it is not valid Base64, the FormatException is
                            // swallowed and the stored text is sent as it is.
                            if (fl5 == "1")
                            {
                                try
                                {
                                    var base64EncodedBytes = System.Convert.FromBase64String(ViewerSystemName);
                                    ViewerSystemName = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                                }
                                catch { }
                            }

                            // The length field counts UTF-8 bytes, not characters: "PC-Ü" has 4
                            // characters but 5 bytes, because Ü takes two bytes. That byte count
                            // is passed through SwapInt32 and then turned into four bytes by
                            // BitConverter.
                            byte[] int32Bytes = System.Text.Encoding.UTF8.GetBytes(ViewerSystemName);
                            byte[] c = BitConverter.GetBytes(SwapInt32(int32Bytes.Length));
                            // The marker, the four-byte length and the name bytes are sent as
                            // three separate calls and must stay in this order.
                            SocketCommunication.GetInstance.Send(ver, 1, 0);
                            SocketCommunication.GetInstance.Send(c, 4, 0);
                            SocketCommunication.GetInstance.Send(int32Bytes, int32Bytes.Length, 0);
                            RPCFTLog.WriteLogFile("FT-Initiator : Sending Viewer Name : " + ViewerSystemName);
                            // The second connection is started only if the host passes the
                            // dual-engine check, Flag_NeedWebSock2 is set, and the singleton
                            // reports no second connection yet.
                            if (VersionCheckForDualEngine() >= 0 && Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2())
                            {
                                // The one-byte marker with value 231 is sent on the main
                                // connection before the parallel TCP connection is started.
                                byte[] ss = new byte[1];
                                ss[0] = 231;
                                SocketCommunication.GetInstance.Send(ss, 1, 0);
                                StartParallel_SecTCPConnection();
                            }
                            // This is reached only after every send above has succeeded. Any
                            // exception skips it and leaves startresumefunctionality as it was.
                            startresumefunctionality = true;
                        }
                    }
                    catch (System.ArgumentOutOfRangeException ex)
                    {
                        // ArgumentOutOfRangeException is logged separately. Neither catch
                        // rethrows, so the method still ends normally.
                        RPCFTLog.WriteLogFile("FT-Initiator : ArgumentOutOfRangeException SendViewerName : " + ex);
                    }
                    catch (System.Exception ex)
                    {
                        // Every other exception while sending the name is logged and swallowed.
                        RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerName : " + ex);
                    }
                }
                else
                {
                    // An empty host version skips the name packet and is only logged.
                    RPCFTLog.WriteLogFile("FT-Initiator : App.hostVersion is Empty 1");
                }
            }
        }
    }
}
