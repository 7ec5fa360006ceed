/*
 * A borderless, topmost, centered dialog that tells the user a remote connection has several
 * screens. The short constructor just shows a message at a fixed size. The full constructor shares
 * a caller's dictionary keyed by host description. It also starts a background thread that waits
 * on a named system event with that same description, so anything signalling that event closes the
 * dialog. When the window closes, it sets m_StopEvent, which ends the thread. The OK and close
 * buttons remove the host's dictionary entry, and OK also writes a setting to the ini file when
 * the checkbox is ticked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ObriTo.Properties;

namespace ObriTo
{
    public partial class MultipleMonitorMsg : Window
    {
        /// <summary>
        /// Mirrors the checkbox through the Checked and Unchecked handlers and is read only in
        /// Button_Click.
        /// </summary>
        private bool CheckBox = false;
        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// The caller's own dictionary, since Dictionary is a reference type, so removals here are
        /// visible to the caller. It stays null with the one-argument constructor.
        /// </summary>
        Dictionary<string, bool> MultipleMon;

        /// <summary>
        /// Serves both as the dictionary key and as the name of the system event the watcher thread
        /// opens.
        /// </summary>
        public string HostDes = string.Empty;

        string m_nMonitorNo = string.Empty;

        public string Message = string.Empty;

        /// <summary>
        /// Manual-reset and set by the Closed handler. It sits at index 1 in WaitAny, which tells
        /// the watcher to exit.
        /// </summary>
        ManualResetEvent m_StopEvent = new ManualResetEvent(false);

        /// <summary>
        /// No watcher thread or dictionary here, so closing only hides the window.
        /// </summary>
        public MultipleMonitorMsg(string sMessage)
        {
            this.InitializeComponent();
            this.Height = 260d;
        this.Width = 480d;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            this.MultiplMonWindowName.Content = sMessage;
        }

        public MultipleMonitorMsg(string HostD, string NoMonitor, ref Dictionary<string, bool> Dic)
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            this.MultipleMon = Dic;
            this.HostDes = HostD;
            this.m_nMonitorNo = NoMonitor;
            this.MultiplMonWindowName.Content = HostD;
           // As a background thread, it does not keep the process alive if the window is never
           // closed.
           Thread thrd = new Thread(WaitForCloseEvent);
            thrd.IsBackground = true;
            // Subscribed before the thread starts, so a close at any point after this still
            // releases the wait.
            this.Closed += (s, e) => m_StopEvent.Set();
            thrd.Start();
            // Builds the text from localized strings around the count. For example, a NoMonitor of
            // "2" is placed between the two phrases, with spaces on each side.
            this.MoniterMsg.Text = ObriTo.Properties.strings.This_RC_has + " " + NoMonitor + " " + ObriTo.Properties.strings.Multiple_Screens;
        }

        /// <summary>
        /// Lets the user drag the borderless window by pressing anywhere on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }


        private void MulMonMsg_Checked(object sender, RoutedEventArgs e)
        {
            this.CheckBox = true;
        }

        private void MulMonMsg_Unchecked(object sender, RoutedEventArgs e)
        {
            this.CheckBox = false;
        }

        private void MulMonMsg_MouseEnter(object sender, MouseEventArgs e)
        {
            // Keeps the wait cursor if one is shown, and otherwise shows a hand while hovering.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void MulMonMsg_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox)
            {
                // Runs only when the box is ticked, so leaving it unticked leaves RPCSettings.ini
                // unchanged.
                ini.Write("MonitorMsg", "0", "General Settings");
            }

            // With the short constructor, MultipleMon is null, so this step is skipped.
            if (MultipleMon != null && MultipleMon.ContainsKey(HostDes))
            {
                MultipleMon.Remove(HostDes);
            }
            this.Close();
        }


        /// <summary>
        /// Opens a helpdesk web page through the shell's default handler, then closes the dialog.
        /// </summary>
        private void Verification_Button(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/helpdesk/login");
            this.Close();
        }



        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void xToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hover image of the close icon. The leave and lost-focus handlers restore
            // the normal image.
            this.CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            this.CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            this.CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }


        /// <summary>
        /// Same as OK but never writes the ini setting.
        /// </summary>
        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MultipleMon != null && MultipleMon.ContainsKey(HostDes))
            {
                MultipleMon.Remove(HostDes);
            }
            this.Close();
        }

        /// <summary>
        /// Runs on the background thread, so every touch of the window goes through the Dispatcher.
        /// </summary>
        private void WaitForCloseEvent()
        {
            int nError = 0;
            while (true)
            {
                try
                {
                    // Opens or creates a manual-reset event named after HostDes, initially
                    // unsignalled, so any holder of that name can signal it.
                    System.Threading.EventWaitHandle objCloseEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, this.HostDes);
                    while (true)
                    {
                        try
                        {
                            // WaitAny returns the index of the signalled handle: 0 is the named
                            // event, 1 is the window having closed.
                            if (WaitHandle.WaitAny(new WaitHandle[] { objCloseEvent, m_StopEvent }) == 1) // Wait for close monitor msg event.
                            {
                                objCloseEvent.Close();
                                return;
                            }

                            // Manual reset means the event would stay signalled without this line,
                            // and the loop would call Close again at once. After the reset, the
                            // Closed handler's stop event gives index 1 on the next pass.
                            objCloseEvent.Reset();

                            // Close must run on the UI thread, and Invoke blocks until it has done
                            // so.
                            this.Dispatcher.Invoke(() =>
                            {
                                this.Close();
                            });
                            
                        }
                        catch (ThreadAbortException ett)
                        {
                            objCloseEvent.Close();
                            return;
                     
                        }
                        catch (Exception ee)
                        {
                            // Other errors are logged and the wait loop carries on.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCloseEvent : " + ee.Message);
                        }
                    }
                }
                catch (ThreadAbortException et)
                {
                    break;
                }
                catch (Exception ee)
                {
                    // A failure outside the inner loop, such as when creating the event, waits one
                    // second and retries. On failures 1 to 4 the count stays below 5 and the loop
                    // continues; the fifth failure breaks out, for five attempts in all.
                    Thread.Sleep(1000);
                    nError++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCloseEvent : " + ee.Message);
                    if (nError < 5) continue; // We will Check 5 times 
                    break;
                }
                
            }
        }


        
    }
}
