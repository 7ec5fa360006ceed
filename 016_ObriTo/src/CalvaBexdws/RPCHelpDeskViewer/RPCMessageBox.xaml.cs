/*
 * Shows a modal prompt whose buttons, layout and result depend on a numeric display type chosen at
 * construction. Plain buttons close the window, mostly with a DialogResult. The upgrade path posts
 * stored credentials for a token and opens a browser with it. The screenshot buttons write a
 * choice into RPCSettings.ini under a section named by the machine ID, then signal a named event
 * built from the same ID. Each of these handlers writes before it signals, so the setting is in
 * place when the event fires.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Threading;
using System.Net;
using System.Web;
using System.IO;
using Microsoft.Win32;
using ObriTo.Properties;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RPCMessageBox.xaml
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Kept apart from the constructor argument because types 6 and 7 are rewritten to 1, so
        /// that Button_Click_1 treats them as an OK dialog.
        /// </summary>
        private int m_nDisplayType;
        /// <summary>
        /// Names both the ini section used by the screenshot handlers and the named event they
        /// signal; empty unless the caller passes an ID.
        /// </summary>
        private string m_macID;
        public RPCMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each type adjusts the layout defined in XAML; values without a branch, such as 2, keep
        /// that layout unchanged.
        /// </summary>
        public RPCMessageBox(string displayString, int displayType, string header, string macID = "")
        {
            InitializeComponent();
            m_nDisplayType = displayType;
            m_macID = macID;
            rpcLabel.Text = displayString;
            headingLabel.Content = header;
            // Types 1 and 10 are set up identically here: the cancel button becomes a default OK
            // button and the OK button hides. They differ only in what Button_Click_1 does.
            if (displayType == 1)
            {
                rpcMsgCancel.Style = (Style)this.Resources["RPCMessaheboxButton"];
                rpcMsgCancel.Content = strings.OK;
                rpcMsgCancel.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Hidden;
                rpcMsgCancel.IsDefault = true;
            }
            else if (displayType == 3)
            {

                rpcMsgOk.Content = strings.Yes;
                rpcMsgCancel.Content = strings.No;

            }
            else if (displayType == 4)
            {
                rpcMsgOk.Style = (Style)this.Resources["RPCMessaheboxButton"];
                rpcMsgOk.Content = strings.Purchase;
                rpcMsgOk.Visibility = Visibility.Visible;
                rpcMsgCancel.Visibility = Visibility.Hidden;
            }
            else if (displayType == 5)
            {
                // Moves the cancel button in by 130 units from the right edge before the upgrade
                // button is shown.
                rpcMsgCancel.Margin = new Thickness(0, 0, 130, 15);
                rpcMsgUpgrade.Visibility = System.Windows.Visibility.Visible;
            }
            else if (displayType == 6)
            {
                // The version line is built as "WebProductVersion ( ReleaseDate )" from the
                // General Settings section.
                version.Text = ini.Read("WebProductVersion", "General Settings") + " ( " + ini.Read("ReleaseDate", "General Settings") +" )";
                About.Visibility = Visibility.Visible;
                m_nDisplayType = 1;
                MessageGrid.Visibility = Visibility.Hidden;
                rpcMsgCancel.Visibility = Visibility.Hidden;
                rpcMsgOk.Visibility = Visibility.Visible;
                rpcMsgOk.Margin = new Thickness(0, 0, 20, 15);
            }
            else if (displayType == 7)
            {
                m_nDisplayType = 1;
                MessageGrid.Visibility = Visibility.Hidden;
                rpcMsgCancel.Visibility = Visibility.Hidden;
                rpcMsgOk.Visibility = Visibility.Visible;
                rpcMsgOk.Margin = new Thickness(0, 0, 20, 15);
            }
            else if (displayType == 8)
            {
                // All three standard buttons are hidden, so the window offers only the remote and
                // local choices.
                this.Height = 230;
                rpcMsgRemote.Visibility = Visibility.Visible;
                rpcMsgLocal.Visibility = Visibility.Visible;

                rpcMsgOk.Visibility = Visibility.Hidden;
                rpcMsgCancel.Visibility = Visibility.Hidden;
                rpcMsgCancelwithoutDialog.Visibility = Visibility.Hidden;
            }
            else if (displayType == 9)
            {
                // Type 9 widens the window, shifts the label and swaps the standard buttons for
                // save, copy and a plain close.
                this.Height = 230;
                this.Width = 414;
                Canvas.SetLeft(rpcLabel, 30);
                rpcMsgSaveas.Visibility = Visibility.Visible;
                rpcMsgCopyClipboard.Visibility = Visibility.Visible;
                rpcMsgCancel.Visibility = Visibility.Hidden;
                rpcMsgCancelwithoutDialog.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Hidden;
            }
            else if (displayType == 10)
            {
                rpcMsgCancel.Style = (Style)this.Resources["RPCMessaheboxButton"];
                rpcMsgCancel.Content = strings.OK;
                rpcMsgCancel.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Hidden;
                rpcMsgCancel.IsDefault = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Worked cases: type 1, and 6 or 7 rewritten to 1, give true; type 10 leaves DialogResult
        /// unset; any other type, such as 3, gives false.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (m_nDisplayType == 1)
                DialogResult = true;
            else if (m_nDisplayType != 10)
                DialogResult = false;

            this.Close();
        }
        
        /// <summary>
        /// Reverses a Base64 encoding and reads the bytes as UTF-8; it throws FormatException on
        /// text that is not valid Base64.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] credentialBytes = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(credentialBytes);
        }
        private void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            string _userName = string.Empty;
            _userName = ini.Read("Username", "DesktopIconClick");
            string _password = string.Empty;
            DecryptPasswords(ini.Read("Password", "DesktopIconClick"), ref _password);
            // Whitespace-only values count as empty; in that case only a log line is written
            // before the dialog closes.
            if (_userName.Trim() != string.Empty && _password.Trim() != string.Empty)
            {
                try
                {
                    string postData = "";
                    // Each name and value is URL-encoded, and the isHelpDesk flag is appended as a
                    // literal.
                    postData = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(_userName) + "&" + HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(_password) + "&isHelpDesk=true";
                    HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create("https://web1.helpdesk.example/rpcnew/gettoken");
                    webrequest.Timeout = 12000; //12 secs 
                    webrequest.Method = "POST";
                    byte[] byteArray = Encoding.ASCII.GetBytes(postData);
                    webrequest.ContentType = "application/x-www-form-urlencoded";
                    webrequest.ContentLength = byteArray.Length;
                    // The body must be written and the stream closed before GetResponse sends the
                    // request.
                    Stream newStream = webrequest.GetRequestStream();
                    newStream.Write(byteArray, 0, byteArray.Length);
                    newStream.Close();

                    // HttpWebRequest raises WebException for error status codes, so those reach
                    // the catch block. The else branch below covers other non-OK replies and is
                    // the only path that returns without closing the dialog.
                    HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                    if (webresponse != null && webresponse.StatusCode == HttpStatusCode.OK)
                    {
                        string responseFromServer = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                        // A reply containing "error" in any letter case counts as failure;
                        // otherwise the trimmed body is used as the token.
                        if (responseFromServer.Trim() != string.Empty && !responseFromServer.ToLower().Contains("error"))
                        {
                            System.Diagnostics.Process.Start("https://www.helpdesk.example/rpcnew/auto?isHelpDesk=true&token=" + responseFromServer.Trim());
                            RPCSuiteLog.WriteLogFile("Upgrade - Launched");
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Token - empty");
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Token not found");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Eception while Redirection for upgrade account: " + ex.Message);
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Username / password - empty");
            }
            // Reached after success, failure or exception alike.
            DialogResult = true;
            this.Close();
        }
        private void Mouse_Hand(object sender, MouseEventArgs e)
        {
            // Leaves the cursor alone while the window shows a wait cursor; OverrideCursor applies
            // across the whole application until it is reset to null.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Mouse_Arrow(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void rpcMsgUpgrade_Click(object sender, RoutedEventArgs e)
        {
            IxvaVan.CallUpgradeURL();
            // Setting DialogResult on a modal window also closes it.
            DialogResult = true;
        }

        private void rpcMsgRemote_Click(object sender, RoutedEventArgs e)
        {
            // Type codes written per handler are 1 from Remote, 2 from Local, 3 from Save as and 4
            // from Copy to clipboard, each into this machine's section.
            ini.Write("PrintScreenType", "1", m_macID);
            // A named EventWaitHandle opens the existing system event if one already has that
            // name; Set on an auto-reset event releases one waiter.
            EventWaitHandle printScreenEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(m_macID));
            printScreenEvent.Set();
            this.Close();
        }

        private void rpcMsgLocal_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("PrintScreenType", "2", m_macID);
            // The window is minimized before the signal is sent.
            this.WindowState = WindowState.Minimized;
            EventWaitHandle printScreenEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(m_macID));
            printScreenEvent.Set();
            this.Close();
        }

        private void rpcMsgSaveas_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "BMP Image (*.bmp)|*.bmp|" +
                          "GIF Image (*.gif)|*.gif|" +
                          "JPEG Image (*.jpg,*.jpeg,*.jfif,*.jif)|*.jpg;*.jpeg;*.jfif;*.jif|" +
                          "PNG Image (*.png)|*.png|" +
                          "TIFF Image (*.tif,*.tiff)|*.tif;*.tiff";
            sfd.InitialDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"HelpDesk");
            // FilterIndex is 1-based, so 3 selects the JPEG entry, which matches the default file
            // name.
            sfd.FilterIndex = 3;
            sfd.FileName = "screenshot.jpg";
            // ShowDialog returns bool?; if the user cancels, nothing is written and this window
            // stays open.
            if ((bool)sfd.ShowDialog())
            {
                ini.Write("PrintScreenType", "3", m_macID);
                ini.Write("PrintScreenFilePath", sfd.FileName, m_macID);
                EventWaitHandle printScreenEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(m_macID));
                printScreenEvent.Set();
                this.Close();
            }
        }

        private void rpcMsgCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            ini.Write("PrintScreenType", "4", m_macID);
            EventWaitHandle printScreenEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(m_macID));
            printScreenEvent.Set();
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down, and
                // any exception here is ignored.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void rpcMsgCancelwithoutDialog_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult.
            this.Close();
        }
    }
}
