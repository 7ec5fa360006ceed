/*
 * Shows a small always-on-top banner that is either a screenshot-saved notice, an error-report
 * confirmation or an update offer, chosen by the constructor arguments. Show() makes it topmost,
 * detaches it from its owner and calls AdjustWindows to stack it in the bottom-right corner among
 * other open banners. When one closes, NotificationWindowClosed shifts the banners above it down.
 * The update offer keeps its release date for the download button and syncs a do-not-show setting
 * through IxvaVan.
 */
using ObriTo.Properties;
using System;
using System.Windows;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Documents;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for NotificationBanner.xaml
    /// </summary>
    public partial class NotificationBanner : Window
    {
        /// <summary>
        /// Serializes AdjustWindows so that two banners never compute positions at the same time.
        /// </summary>
        private volatile object lockObject = new object();
        /// <summary>
        /// Other windows count as banners when their runtime type name matches this value.
        /// </summary>
        private readonly string name = typeof(NotificationBanner).Name;
        private string ReleaseDate;

        /// <summary>
        /// An empty UpdateVersion selects the notice layout; any other value selects the update
        /// layout.
        /// </summary>
        public NotificationBanner(string text, string UpdateVersion="", string releaseDate="")
        {
            InitializeComponent();
            // This message returns before any text is assigned, so the window keeps its XAML
            // defaults.
            if (text.Contains("Your connection request has been closed by"))
            {
                return;
            }
            if (UpdateVersion == "")
            {
                this.TextBoxShortDescription.Text = text;
                // Clearing Inlines also removes the Text just set, so the error-report case shows
                // an empty description.
                this.TextBoxShortDescription.Inlines.Clear();
                // The error-report confirmation hides the header, shows the status text and uses a
                // fixed 320 by 104 size.
                if(text== "Error report sent successfully.")
                {
                    this.Header.Visibility = Visibility.Collapsed;
                    this.txtSendErrorReportStatus.Visibility = Visibility.Visible;
                    this.Width = 320;
                    this.Height = 104;
                }
                else
                {
                    // Builds the notice, for example Screenshot "shot1" is saved, with the name in
                    // bold.
                    this.TextBoxShortDescription.Inlines.Add(new Run("Screenshot "));
                    this.TextBoxShortDescription.Inlines.Add(new Run("\"" + text + "\"")
                    {
                        FontWeight = FontWeights.Bold,
                    });
                    this.TextBoxShortDescription.Inlines.Add(new Run(" is saved. You can also access it from web under Remote Session Logs."));
                }
                
            }
            else
            {

                this.TextBoxShortDescription.Visibility = Visibility.Collapsed;
                this.versionText.Text = "RemotePC Helpdesk " + strings.Version + " " + UpdateVersion;
                this.UpdateGrid.Visibility = Visibility.Visible;
                // The download address in UpdateButton_Click is built from this date.
                this.ReleaseDate = releaseDate;
                // Ticks the box when the stored setting is "1", so it matches the choice written
                // by the checkbox handlers.
                if (IxvaVan.ReadINI("DoNotShowUpdate", "General Settings") == "1")
                    this.DNSCheckBox.IsChecked = true;
            }
        }

        private NotificationBanner(string title) {
        }

        public new void Show()
        {
            // Keyboard focus is captured before the window shows, so it can be given back
            // afterwards.
            var oki = Keyboard.FocusedElement;

            this.Topmost = true;

            base.Show();

            // Prevent window from closing with the app.
            this.Owner = null;

            // Reposition the remaining windows after this one closes
            this.Closed += new EventHandler(NotificationWindowClosed);

            // This runs after base.Show() because ActualWidth and ActualHeight stay zero until the
            // window has been laid out.
            this.AdjustWindows();
            if (oki != null)
            {
                oki.Focusable = true;
                Keyboard.Focus(oki);
            }
        }

        public new void ShowDialog()
        {
            // Blocks modal display, since a modal banner would skip the stacking done in Show().
            throw new NotImplementedException("ShowDialog() is not supported.  Use Show() instead.");
        }

        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        
        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            // Move any existing windows down if they are above this one
            foreach (Window window in Application.Current.Windows)
            {
                // Only other banners are moved; those above this one in the same column drop by
                // its height.
                if (window.GetType().Name.Equals(name) && !ReferenceEquals(window, this))
                {
                    if (window.Top < this.Top && window.Left == this.Left)
                    {
                        window.Top = window.Top + this.ActualHeight;

                        if (this.WindowsExistToTheRight(this.Left) == false)
                            window.Left = window.Left + this.ActualWidth;
                    }
                }
            }

            this.AdjustWindows();
        }

        private bool WindowsExistToTheRight(double left)
        {
            // Do any other windows exist to the right?
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType().Name.Equals(name) && !ReferenceEquals(window, this))
                {
                    // Returns true only when another banner is open and the given left equals the
                    // rightmost column position.
                    if (left == SystemParameters.WorkArea.Width - this.ActualWidth - 30)
                        return true;
                }
            }
            return false;
        }

        private void AdjustWindows()
        {
            lock (this.lockObject)
            {
                // Get the working area (i.e. screen minus task bar, if present)
                Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                // Worked example: with a 1920 by 1040 work area and a 320 by 104 banner, Left is
                // 1570 and top starts at 936.
                this.Left =  SystemParameters.WorkArea.Width - this.ActualWidth - 30;
                double top = SystemParameters.WorkArea.Height - this.ActualHeight;

                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType().Name.Equals(name) && !ReferenceEquals(window, this))
                    {
                        window.Topmost = true;

                        // Do any windows use this space?
                        if (this.Left == window.Left)
                        {
                            // Each other banner in the same column lifts this one by its height,
                            // so one neighbour gives 832.
                            top -= window.ActualHeight;
                        }

                        // Does this window go off the top of the screen?
                        if (top < 0)
                        {
                            // A full column starts a new one, a window width further left, back at
                            // the bottom.
                            this.Left -= this.ActualWidth;
                            top = workingArea.Bottom - this.ActualHeight; // reset top
                        }

                    }
                }
                this.Top = top;
            }
        }

        private void Cursor_Hand(Object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application until Cursor_Arrow sets it back to
            // null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Cursor_Arrow(Object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the download address in the default handler, using the release date given to
            // the constructor.
            System.Diagnostics.Process.Start("https://static.downloads.example/downloads/hd/" + this.ReleaseDate + "/HelpDeskViewer.exe");
        }

        private void DNSCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Stores "1" under DoNotShowUpdate in General Settings, the value the constructor
            // reads back.
            IxvaVan.WriteINI("DoNotShowUpdate", "1", "General Settings");
        }

        private void DNSCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            IxvaVan.WriteINI("DoNotShowUpdate", "0", "General Settings");
        }
    }
}
