/*
 * Code-behind for a borderless update prompt placed in the bottom-right of the screen's work area.
 * Picking an entry in DaysCombo writes the current time with a numeric suffix into
 * RPCSettings.ini. Depending on how the window was opened, that pick may also close it. The update
 * button and a clickable label launch RPCDownloader.exe; if launching by bare name fails, they
 * retry from this assembly's folder. Both then close. Hover handlers switch the global cursor
 * override between hand and arrow unless the window shows a wait cursor.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace ObriTo
{
    public partial class VersionUpdate : Window
    {
        /// <summary>
        /// This is set only by the second constructor. It decides whether a non-zero selection
        /// closes the window, and the selection handler clears it after each handled change.
        /// </summary>
        bool bcallingFromSuite;
        public VersionUpdate()
        {
            InitializeComponent();
            // IgnoreSelection is false here. If this assignment raises SelectionChanged, the
            // handler writes the "_1" entry, and because the index is 0 it does not close.
            DaysCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Wrapping the initial SelectedIndex assignment in IgnoreSelection keeps SelectionChanged
        /// from writing to the ini while the window is built.
        /// </summary>
        public VersionUpdate(bool bcallingFromSuite1)
        {
            InitializeComponent();
            bcallingFromSuite = bcallingFromSuite1;
            IgnoreSelection = true;
            DaysCombo.SelectedIndex = 0;
            IgnoreSelection = false;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so ini exists before any
        /// SelectionChanged raised during construction tries to write.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// The selection handler resets this to false on every call, so it suppresses exactly one
        /// programmatic change.
        /// </summary>
        private bool IgnoreSelection;
        private void CloseMenuStripItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseMenuStripItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this window. The
            // same wait-cursor check guards every hover handler below.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            // This is a relative URI into the application's resources, and the mouse-leave handler
            // restores the normal image.
            this.CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void CloseMenuStripItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            this.CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Find the right and bottom limits of the screen area
            Rect r = SystemParameters.WorkArea;
            // Aligns the window's bottom-right corner with the work area's, which excludes the
            // taskbar. For example, a 1920x1040 work area and a 400x200 window give Left 1520 and
            // Top 840.
            Left = r.Right - this.Width;
            Top = r.Bottom - this.Height;
        }

        private void DaysCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IgnoreSelection)
            {
                // Index 0 appends _1, 1 appends _2, 2 appends _5, 3 appends _10 and 4 appends _15;
                // any other index writes nothing. DateTime.Now.ToString uses the current culture,
                // so the timestamp's text layout depends on the machine.
                if (DaysCombo.SelectedIndex == 0)
                {
                    string time = DateTime.Now.ToString() + "_1";
                    WriteValueIntoIni(time);
                }
                else if (DaysCombo.SelectedIndex == 1)
                {
                    string time = DateTime.Now.ToString() + "_2";
                    WriteValueIntoIni(time);

                }
                else if (DaysCombo.SelectedIndex == 2)
                {
                    string time = DateTime.Now.ToString() + "_5";
                    WriteValueIntoIni(time);
                }
                else if (DaysCombo.SelectedIndex == 3)
                {
                    string time = DateTime.Now.ToString() + "_10";
                    WriteValueIntoIni(time);
                }
                else if (DaysCombo.SelectedIndex == 4)
                {
                    string time = DateTime.Now.ToString() + "_15";
                    WriteValueIntoIni(time);
                }
                // A non-zero choice closes the window only when it was not opened from the suite.
                // The suite flag is cleared in every handled case, so a later non-zero choice does
                // close it.
                if (DaysCombo.SelectedIndex != 0)
                {
                    if (!bcallingFromSuite)
                    {
                        Close();
                        bcallingFromSuite = false;
                    }
                    else
                    {
                        bcallingFromSuite = false;
                    }
                }
                else
                {
                    bcallingFromSuite = false;
                }
            }
            // This reset runs even when the event was skipped, which is what ends the suppression
            // set by the constructor.
            IgnoreSelection = false;
        }
        public void WriteValueIntoIni(string date)
        {
            // Passes the timestamp-plus-suffix string to IniFile together with the two fixed
            // names.
            ini.Write("UpdateDate", date, "DesktopIconClick");
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The bare name is resolved from the current environment. If that throws, the
                // exception is logged and the name is retried next to this assembly.
                Process.Start("RPCDownloader.exe");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception launching downloader: " + ex.ToString());
                string strPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                try
                {
                    // Keeps the path up to and including its last backslash. For example,
                    // X:\Dir\Viewer.exe becomes X:\Dir\ followed by RPCDownloader.exe.
                    Process.Start(strPath.Substring(0, strPath.LastIndexOf('\\') + 1) + "RPCDownloader.exe");
                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("Exception launching downloader(2) at " + strPath + ": " + ex1.ToString());
                }
            }
            // Runs whether or not either launch worked; a second failure is only logged.
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void UpgradeTextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Launches by bare name only, with no logging or folder retry.
            Process.Start("RPCDownloader.exe");
            Close();
        }

        private void Label_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Label_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed. The empty catch
                // swallows that and anything else, so the drag attempt never escapes this handler.
                this.DragMove();
            }
            catch (Exception)
            { }
        }

        private void UpdateBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void UpdateBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void CancelBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void CancelBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Follows the same launch, log and folder-retry sequence as UpdateBtn_Click, then closes.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("RPCDownloader.exe");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception launching downloader: " + ex.ToString());
                string strPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                try
                {
                    Process.Start(strPath.Substring(0, strPath.LastIndexOf('\\') + 1) + "RPCDownloader.exe");
                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("Exception launching downloader(2) at " + strPath + ": " + ex1.ToString());                
                }
            }
            Close();
        }
    }
}
