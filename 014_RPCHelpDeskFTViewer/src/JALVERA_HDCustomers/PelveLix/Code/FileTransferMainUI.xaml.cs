/*
 * Handles the connect/disconnect toggle, the hover cursors and the session button of the file
 * transfer window. When not connected, the connect button asks for admin credentials on the UI
 * dispatcher and ends the process if the prompt is cancelled. Otherwise it resets the UI and
 * output flags and calls InitiateReconnection. When connected, it stops output, releases the
 * semaphore, swaps in an empty response queue, sends a one-byte close buffer to the host and
 * records the session end. The session button brings forward a viewer or codec process already
 * tied to this host, or else stores per-host values in HostDesc.ini and starts the shortcut
 * executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using GongSolutions.Wpf.DragDrop;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Concurrent;
using Spire.Pdf.Print;


using System.Drawing.Printing;
using System.Printing;
using System.Security.Principal;
using System.Windows.Threading;
using System.Security.Cryptography;
//using ZlibNet;
using System.ComponentModel;
using System.Management;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Branches on bConnected: the first branch opens a connection, the second tears it down. A
        /// click handler already runs on the UI thread, so the Dispatcher.Invoke below runs at once
        /// and finishes before InitiateReconnection is called.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!bConnected)
            {
                bool bCancel = false;
                bIsDisconnectClicked = false;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    // EnterAdminCreds sets bCancel through the ref argument when the user cancels
                    // the credential prompt.
                    this.EnterAdminCreds(App.hostdesc, "", ref bCancel);
                    if (bCancel)
                    {
                        RPCFTLog.WriteLogFile("User cancelled");
                        Application.Current.Shutdown();
                        // Shutdown does not stop the code that follows it, so Kill ends the
                        // process at once, before the reconnection call below can run.
                        Process.GetCurrentProcess().Kill();

                    }

                    WriteOutput("\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + global::ObbeZa.Properties.strings.Text_Establishing, Colors.White);
                    CmdConnectingGrid.Visibility = Visibility.Visible;
                    bCmdForExit = false;
                    btnConnect.IsEnabled = false;
                    btnSave.IsEnabled = false;
                    bConnectClick = true;
                    bRunWriteOutputThread = true;
                    SessionEndUpdated = false;
                }));

                // Runs only after the dispatcher delegate has returned, so the buttons are already
                // disabled and the flags reset when the attempt starts.
                InitiateReconnection("Connect button click", 0, "Connect initiated by user");
            }
            else
            {
                // The flag is cleared before the semaphore slot is released, so anything woken by
                // the release already sees it as false. The old queue is then replaced, which
                // drops any responses still waiting in it.
                bRunWriteOutputThread = false;
                semaphore.Release(1);
                responseQue = new ConcurrentQueue<string>();
                bIsDisconnectClicked = true;
                RPCFTLog.WriteLogFile("***** EXit ouput thread set **********");

                bCmdForExit = true;
                btnImage.Source = new BitmapImage(new Uri("/Images/connect.png", UriKind.Relative));
                bConnected = false;

                InputCommandTextBox.Text = "";
                InputCommandTextBox.IsEnabled = false;
                bConnectClick = false;

                // A one-element buffer is sent with a length of 1. The meaning of the byte value
                // and of the 0 and false arguments lies with SocketCommunication.Send.
                byte[] closeBuffer = new byte[1];
                closeBuffer[0] = 47;
                SocketCommunication.GetInstance.Send(closeBuffer, 1, 0, false);
                RPCFTLog.WriteLogFile("Disconnect clicked user close sent to host");

                // Called only after the close has been sent and the UI has been reset to the
                // disconnected state.
                UpdateSessionEndTime(false);

            }
        }

        /// <summary>
        /// ForceCursor makes the button's hand cursor win over any cursor set by its child
        /// elements.
        /// </summary>
        private void btnSave_MouseMove(object sender, MouseEventArgs e)
        {
            btnSave.Cursor = Cursors.Hand;
            btnSave.ForceCursor = true;
        }
        private void btnSave_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this button.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnSave_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leave sets Arrow rather than null, so an application-wide override stays in place as
            // an arrow.
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void btnConnect_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnConnect_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Queries WMI Win32_Process by the process id and returns the CommandLine of the first
        /// row. It returns an empty string when no row comes back or the property is null, so
        /// callers can use Contains without a null check.
        /// </summary>
        private static string GetCommandLine(Process process)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
            {
                foreach (var obj in searcher.Get())
                {
                    return obj["CommandLine"]?.ToString() ?? string.Empty; // Return command line as string
                }
            }
            return string.Empty; // Return empty string if no command line found
        }
        private void btnSession_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bCoreViewerAlreadyRunning = false;
                string strParameter = string.Empty;

                List<Process> coreViewerProcesses = new List<Process>();

                string MainProcessName = "JALVERACoreViewer";
                string EngineProcessName = "JALVERACodecEngine";

                // For the RemoteDesktop product type both the viewer and engine names change. The
                // launcher name is built from ProductInfo.ImagePrefix in either case.
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    MainProcessName = "RemoteDesktopClient";
                    EngineProcessName = "RemoteDesktopCodecEngine";
                }

                // Retrieve all running viewer, viewer launcher and codec engine processes
                List<Process> jalveraCoreViewerProcesses = Process.GetProcessesByName(MainProcessName).ToList();
                List<Process> jalveraCoreViewerLProcesses = Process.GetProcessesByName(ProductInfo.ImagePrefix+"CoreViewerL").ToList();
                List<Process> jalveraCodecProcesses = Process.GetProcessesByName(EngineProcessName).ToList();


                // Combine the process lists
                coreViewerProcesses.AddRange(jalveraCoreViewerProcesses);
                coreViewerProcesses.AddRange(jalveraCoreViewerLProcesses);
                coreViewerProcesses.AddRange(jalveraCodecProcesses);


                // With no candidate processes the search is skipped and the code goes straight to
                // launching.
                if (coreViewerProcesses.Count() > 0)
                {
                    // strParameter is derived from the host MAC ID. A candidate counts as tied to
                    // this host when that derived value appears in its command line.
                    EncryptPasswords(App.hostMacID, out strParameter);
                    // Iterate through the processes to find one with specified hostid
                    foreach (Process process in coreViewerProcesses)
                    {
                        string commandLine = GetCommandLine(process);
                        string MainWindowTitle = process.MainWindowTitle;
                        bool bIsUsingSameHostId = commandLine.Contains(strParameter);
                        bool bIsLaunchInst = commandLine.Contains("LAUNCH_INSTANT" );
                        bool bIsListDevice = commandLine.Contains(App.hostMacID);
                        bool bIsSameWindow = MainWindowTitle.Contains(App.hostdesc);

                        // A process matches in three cases: its command line has the derived value
                        // without LAUNCH_INSTANT, or it has the raw host MAC ID, or it is an
                        // instant launch with the derived value whose window title contains
                        // hostdesc. An instant launch for this host whose title lacks hostdesc is
                        // passed over.
                        if ((bIsUsingSameHostId && !bIsLaunchInst) || bIsListDevice || (bIsUsingSameHostId && bIsLaunchInst && bIsSameWindow))
                        {
                            RPCFTLog.WriteLogFile(string.Format("Found CoreViewer process with hostid={0} (PID: {1})", App.hostMacID, process.Id));


                            IntPtr windowHandle = process.MainWindowHandle; // Get the main window handle of the process

                            // A match with no main window is only logged, and the loop moves on to
                            // the next candidate.
                            if (windowHandle == IntPtr.Zero)
                            {
                                RPCFTLog.WriteLogFile("No window handle found for the process.");
                            }
                            else
                            {
                                // Restore and bring window to foreground
                                ShowWindowAsync(windowHandle, SW_RESTORE);
                                // The handler returns early only when SetForegroundWindow
                                // succeeds. On failure the loop continues, and if nothing else
                                // matches, a new viewer is launched below.
                                if (!SetForegroundWindow(windowHandle))
                                {
                                    RPCFTLog.WriteLogFile("Failed to bring the window to the foreground.");
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile($"Window with hostid={App.hostMacID} brought to the front successfully.");
                                    bCoreViewerAlreadyRunning = true;
                                    return;
                                }
                            }
                        }
                    }

                    if (!bCoreViewerAlreadyRunning)
                    {
                        RPCFTLog.WriteLogFile("No CoreViewer process with hostid=" + App.hostMacID + " found.");
                    }
                }

                string currentExePath = Process.GetCurrentProcess().MainModule.FileName; // Get the current executable path
                string currentExeDirectory = System.IO.Path.GetDirectoryName(currentExePath); // Get the directory of current executable

                // Define the path for the shortcut executable in the same folder
                string strShortcutExePath = System.IO.Path.Combine(currentExeDirectory, ProductInfo.Name + "Shortcut.exe");
                

                // Check if the shortcut executable exists in the same folder
                if (!File.Exists(strShortcutExePath))
                {
                    RPCFTLog.WriteLogFile("Error: CalvaBexShortcut.exe not found in " + currentExeDirectory + ".");
                    return;
                }

                // Prepare command-line arguments
                string arguments = App.hostMacID + "|\"" + App.hostdesc + "\"|" + OwnerTopicID + "|" + App.username + "|RA|FTConnect";
                // Scheduler hosts with both ids set get a seventh field, ResourceUid_SchedulerUid,
                // joined by an underscore.
                if(App.IsSchedulerHost && !string.IsNullOrEmpty(App.ResourceUid) && !string.IsNullOrEmpty(App.SchedulerUid))
                {
                    arguments = arguments + "|" + App.ResourceUid + "_" + App.SchedulerUid;
                }

                RPCFTLog.WriteLogFile("Shortcut launch Argument : " + arguments);

                IniFileForUnicode Ini = new IniFileForUnicode("HostDesc.ini");
                // The stored key is OrginalHostkey unless the viewer module is CommandLine or the
                // personal key is the default. In either of those cases an empty string is encoded
                // instead.
                string ftpkey = App.OrginalHostkey;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    ftpkey = string.Empty;
                    RPCFTLog.WriteLogFile("CommandLine - No PK");
                }
                else if (App.IsPersonalKeyDefault)
                {
                    ftpkey = string.Empty;
                    RPCFTLog.WriteLogFile("FT - No PK"); 
                }
                
                // Each value is written with the host MAC ID as the third argument, as Base64 of
                // its UTF-8 bytes. Base64 is an encoding that the matching decode call reverses,
                // not encryption.
                Ini.WriteUnicode("FTKP", Convert.ToBase64String(Encoding.UTF8.GetBytes(ftpkey)), App.hostMacID);
                Ini.WriteUnicode("FTWAU", Convert.ToBase64String(Encoding.UTF8.GetBytes(App.hostOSUser)), App.hostMacID);
                Ini.WriteUnicode("FTWAP", Convert.ToBase64String(Encoding.UTF8.GetBytes(App.hostOSPass)), App.hostMacID);

                // IsAllowedUser is stored as the text 1 or 0.
                if (IsAllowedUser)
                {
                    Ini.WriteUnicode("IsAllowedUser", "1", App.hostMacID);
                }
                else
                {
                    Ini.WriteUnicode("IsAllowedUser", "0", App.hostMacID);
                }

                // With UseShellExecute false the file is started directly, not through the shell,
                // and CreateNoWindow false leaves any console window of the shortcut visible.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = strShortcutExePath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = false
                };

                // Start the shortcut process with arguments
                try
                {
                    // Disposing here releases only this Process object, while the started process
                    // keeps running. Start failures are caught and logged here, so the outer catch
                    // sees only errors from earlier steps.
                    using (Process newProcess = Process.Start(startInfo))
                    {
                        RPCFTLog.WriteLogFile($"Coreviewer process started successfully!");
                    }
                }
                catch (Exception exInner)
                {
                    RPCFTLog.WriteLogFile("Error starting coreviewer process: " + exInner.ToString());
                }
            }
            catch (Exception ex)
            {
                // A failure in WMI queries or process access ends the whole handler here, with no
                // fallback launch.
                RPCFTLog.WriteLogFile("E @ btnSession_Click : " + ex.ToString());
                return;
            }
           
        }

        private void btnSession_MouseMove(object sender, MouseEventArgs e)
        {
            // Same cursor handling as the save button: the hand cursor is forced over children,
            // then the application-wide override is set on enter and reset to Arrow on leave.
            btnSession.Cursor = Cursors.Hand;
            btnSession.ForceCursor = true;
        }

        private void btnSession_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnSession_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
