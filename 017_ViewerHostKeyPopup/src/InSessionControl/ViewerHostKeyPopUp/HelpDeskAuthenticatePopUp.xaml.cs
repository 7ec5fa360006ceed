/*
 * Shows a countdown window that names the connected technician and asks the user to allow host
 * authentication. The Yes and No buttons record the answer as AuthenticateHost in the UserAccess
 * section of RPCSettings.ini, signal a named cross-process event so a waiting process can read the
 * answer, and then exit. If 20 one-second ticks pass with no answer, the event is signalled with
 * nothing written. When App.cmdvalue is "25", the event name carries App.strViewerMacIDForCmdline,
 * and each tick also checks that the host process registered for this popup is still running.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Interaction logic for HelpDeskAuthenticatePopUp.xaml
    /// </summary>
    public partial class HelpDeskAuthenticatePopUp : Window
    {
        /// <summary>
        /// Ticks once a second; time holds the seconds left, starting at 20.
        /// </summary>
        private DispatcherTimer Timer;
        private int time = 20;
        private string TechName = string.Empty;
        private IniFile ini = new IniFile("RPCSettings.ini");
        public HelpDeskAuthenticatePopUp()
        {
            InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;
            No.Focus();

            // Polls up to 8 times, 100 ms apart, for the technician name, preferring FirstName
            // over Viewer, since the ini entry may not be written yet; this blocks the UI thread
            // for at most about 0.8 s.
            for (int i = 0; i < 8; i++)
            {
                TechName = ini.Read("FirstName", "ConnectedMachine");
                if (string.IsNullOrEmpty(TechName))
                {
                    TechName = ini.Read("Viewer", "ConnectedMachine");
                }
                if (!string.IsNullOrEmpty(TechName))
                    break;
                Thread.Sleep(100);
            }
            Log.WriteLogFile("TechName : "+TechName);
            string technam = string.Empty;
            // Names longer than 16 characters are cut to 15 characters plus "...", so a
            // 20-character name shows as 18 characters, while a 16-character name is shown whole;
            // the tooltip keeps the full name.
            if (TechName.Length > 16)
            {
                technam = TechName.Substring(0, 15) + "...";
            }
            else
            {
                technam = TechName;
            }
            TechnicianName.ToolTip = TechName;
            TechnicianName.Text = technam; 
            Ctext.Text = ViewerHostKeyPopup.Properties.strings.Ctext;
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(1);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        /// <summary>
        /// On the tick that brings time to 0 the popup times out: it signals the same end event as
        /// the buttons but writes no answer, then closes and ends the process.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            time--;
            CountDownTimer.Text = time.ToString();
            if (App.cmdvalue == "25")
            {
                CheckCmdHostRunning();
            }
            if (time == 0)
            {
                Timer.Stop();
                if (App.cmdvalue == "25")
                {
                    string eventname = PredefinedEvents.CMD_HOST_AUTH_END + App.strViewerMacIDForCmdline.ToString();
                    Log.WriteLogFile("Auth End event set in timer stop Event name " + eventname);
                    // Opening the named manual-reset event and setting it releases the process
                    // waiting on the same name.
                    var eventServer = new EventWaitHandle(false, EventResetMode.ManualReset, eventname);
                    eventServer.Set();
                }
                else
                {
                    var eventServer = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.HOST_AUTH_END);
                    eventServer.Set();
                }
                this.Close();
                Application.Current.Shutdown();
                Environment.Exit(0);				
            }
        }
        /// <summary>
        /// Looks up the host process id stored in CmdUtility_Settings under this popup's own
        /// process id. If the entry is missing or not numeric, or no process has that id, int.Parse
        /// or GetProcessById throws. The catch then ends the popup without signalling the event or
        /// recording an answer.
        /// </summary>
        private void CheckCmdHostRunning()
        {
            try
            {
                IniFile rpcSettingsIni = new IniFile("RPCSettings.ini");
                int currentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
                Log.WriteLogFile("Popup pid = "+currentProcessId);
                string HostProcessId = rpcSettingsIni.Read(currentProcessId.ToString(), "CmdUtility_Settings");
                Log.WriteLogFile("Host pid = " + HostProcessId);
                System.Diagnostics.Process.GetProcessById(int.Parse(HostProcessId));
                Log.WriteLogFile("cmd host still running.");
            }
            catch(Exception)
            {
                this.Close();
                System.Environment.Exit(0);
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }            
        }
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // The answer is written before the event is set, so the waiting process finds it once
            // released.
            ini.Write("AuthenticateHost", "1", "UserAccess");

            Timer.Stop();
            if (App.cmdvalue == "25")
            {
                string eventname = PredefinedEvents.CMD_HOST_AUTH_END + App.strViewerMacIDForCmdline.ToString();
                Log.WriteLogFile("Auth End event set in yes click Event name " + eventname);
                var eventServer = new EventWaitHandle(false, EventResetMode.ManualReset, eventname);
                eventServer.Set();
            }
            else
            {
                var eventServer = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.HOST_AUTH_END);
                eventServer.Set();
            }
            this.Close();
            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void Yes_MouseEnter(object sender, MouseEventArgs e)
        {
            // Leaves the cursor alone while the window shows a wait cursor; Mouse.OverrideCursor
            // applies to the whole application.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Yes_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("AuthenticateHost", "0", "UserAccess");
            if (App.cmdvalue == "25")
            {
                string eventname = PredefinedEvents.CMD_HOST_AUTH_END + App.strViewerMacIDForCmdline.ToString();
                Log.WriteLogFile("Auth End event set in No click Event name " + eventname);
                var eventServer = new EventWaitHandle(false, EventResetMode.ManualReset, eventname);
                eventServer.Set();
            }
            else
            {
                var eventServer = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedEvents.HOST_AUTH_END);
                eventServer.Set();
            }
			
            Timer.Stop();
            this.Close();
            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void No_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void No_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Lets the window be dragged by a left-button press anywhere on it; DragMove throws unless
        /// the left button is down, hence the state check.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
