/*
 * Provides a user control that invites a customer into a screen-share session, either by emailing
 * an invitation or by giving out the session link, ID and password. The constructor copies the
 * session details out of the ShareScreenMessage and picks which panel to show from the optional
 * email and the calling screen. The email path runs btnSend_Click, then InviteViaEmailID,
 * SendInvite and ParseInviteViaEmailIDResponse, and the last of these switches panels on the UI
 * thread when the server reports success. Separate handlers copy the link, open it, and download
 * and rename the host installer, and most of the rest set or clear a hand cursor on hover.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Net;
using System.IO;
using WebSocketSharp;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for InviteCustomer.xaml
    /// </summary>
    public partial class InviteCustomer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Host window that owns this control; it supplies the HTTP post, network check, status
        /// banner and navigation back to the main view.
        /// </summary>
        IxvaVan objIxvaVan;
        /// <summary>
        /// Session data from the server; the constructor, the success callback and the download
        /// handlers all read from it.
        /// </summary>
        ShareScreenMessage _ssMessage = null;
        private string SessionIDLink = string.Empty;
        private string CustomerEmail = string.Empty;
        /// <summary>
        /// True only when the constructor's frmScreen is exactly "AccessScreen"; it picks the "via
        /// email" result panel over the ordinary one.
        /// </summary>
        bool AccessScreen = false;
        /// <summary>
        /// When non-blank, this address takes priority over the text box both for display and for
        /// the address sent to the server.
        /// </summary>
        string _OptionalEmailAddress = string.Empty;
        /// <summary>
        /// Connection ID in dashed display form, e.g. "123456789" becomes "123-456-789".
        /// </summary>
        string ConnectionID = string.Empty;
        /// <summary>
        /// Created on each copy click and cleared again by ChangeButtontext after its first tick.
        /// </summary>
        DispatcherTimer DisplayMessageTimer;

        public InviteCustomer(IxvaVan obj, ShareScreenMessage ssMessage, string OptionalEmailAddress = "", string frmScreen = "")
        {
            InitializeComponent();
            objIxvaVan = obj;
            // The string is compared by exact, case-sensitive equality, so any other value,
            // including the default "", leaves the ordinary mode.
            if (frmScreen == "AccessScreen")
            {
                AccessScreen = true;
            }
            _OptionalEmailAddress = OptionalEmailAddress;
            _ssMessage = ssMessage;
            // Without a message none of the labels are filled and the request panel stays as laid
            // out in XAML.
            if (_ssMessage != null)
            {
                this.SessionIDLink = _ssMessage.con_link;
                // Splits the first nine characters into three groups of three; connectionID must
                // hold at least nine characters or Substring throws.
                this.ConnectionID = _ssMessage.connectionID.Substring(0, 3) + "-" + _ssMessage.connectionID.Substring(3, 3) + "-" + _ssMessage.connectionID.Substring(6, 3);
                lblSessionID.Text = this.ConnectionID;
                lblPassword.Text = _ssMessage.host_key;
                txtOption2Password.Text = _ssMessage.host_key;
                // With an address supplied, the request step is skipped and the result panel shows
                // at once, before any invite has been sent.
                if (!string.IsNullOrWhiteSpace(OptionalEmailAddress))
                {
                    if (AccessScreen)
                    {
                        txtEmailAddressOptDisplay.Content = OptionalEmailAddress;
                        txtPasswordDisplay.Visibility = Visibility.Collapsed;
                        txtConnectionIDDisplay.Text = this.ConnectionID;
                        spInviteRequest.Visibility = Visibility.Collapsed;
                        spInvitedResultViaEmail.Visibility = Visibility.Visible;
                        // The access-screen link is built from the dashed ConnectionID rather than
                        // from con_link, and the password display is collapsed in this mode.
                        lblSessionIDLinkViaEmail.Content = "https://app.helpdesk.example/hd-app/help?id=" + this.ConnectionID;
                    }
                    else
                    {
                        txtEmailAddressDisplay.Text = OptionalEmailAddress;
                        txtPasswordDisplay.Text = _ssMessage.host_key;
                        spInviteRequest.Visibility = Visibility.Collapsed;
                        spInvitedResult.Visibility = Visibility.Visible;
                    }
                }
            }
            objIxvaVan.HideFreeTrialWithoutConfigureGrid();
        }

        /// <summary>
        /// Returns to the host's logged-in view; clearing LoadDynamicUserControl.Content takes this
        /// control off screen, then focus and tab selection are restored.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            objIxvaVan.VisibleorCollapseGroupsCombobox(Visibility.Visible);
            objIxvaVan.LoadDynamicUserControl.Content = null;
            objIxvaVan.LoggedInGridNewAccounts.Visibility = System.Windows.Visibility.Visible;
            objIxvaVan.txtEmailAddressOpt.Focus();
            objIxvaVan.ShowFreeTrialWithoutConfigureGrid();
            objIxvaVan.RetainTabSelection();
        }

        /// <summary>
        /// Puts the full session link on the clipboard, swaps the copy icon for a "copied" marker,
        /// and starts a five-second timer that reverses the swap.
        /// </summary>
        private void imgCopyButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The full link is what gets copied, while the label shows only a shortened text.
                System.Windows.Clipboard.SetDataObject(SessionIDLink);
                lblSessionIDLink.Content = "https://app.helpdesk.example/hd-app/heldesk...";
                imgCopyButton.Visibility = System.Windows.Visibility.Collapsed;
                linkCopied.Visibility = System.Windows.Visibility.Visible;
                DisplayMessageTimer = new DispatcherTimer();
                DisplayMessageTimer.Interval = TimeSpan.FromSeconds(5);
                DisplayMessageTimer.Tick += ChangeButtontext;
                DisplayMessageTimer.Start();
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception @ ClipBoard_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Fires once per timer, because it stops the timer and drops the reference on its first
        /// tick; any failure here is ignored.
        /// </summary>
        private void ChangeButtontext(object sender, EventArgs e)
        {
            try
            {
                lblSessionIDLink.Content = "https://app.helpdesk.example/hd-app/heldesk/hd-app.....";
                imgCopyButton.Visibility = System.Windows.Visibility.Visible;
                linkCopied.Visibility = System.Windows.Visibility.Collapsed;
                DisplayMessageTimer.Stop();
                DisplayMessageTimer = null;
            }
            catch (Exception)
            {
            }
        }

        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void imgCopyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void imgCopyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Checks the network first, then validates the trimmed address and calls InviteViaEmailID
        /// only when it passes.
        /// </summary>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!objIxvaVan.ShowNetWorkErrorWindow())
                return;
            lblEmailAddErrorMsg.Visibility = Visibility.Collapsed;
            try
            {
                // Anchored pattern of dot-separated local parts, an @ sign and dotted host labels
                // that neither start nor end with a hyphen; IgnoreCase below also admits
                // upper-case letters.
                String expression = "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z";

                // In both error branches the text is cleared before the label is made visible,
                // because clearing it fires txtEmailAddress_TextChanged, which hides the label;
                // the opposite order would hide the message at once.
                if (string.IsNullOrWhiteSpace(txtEmailAddress.Text.Trim()))
                {
                    txtEmailAddress.Text = string.Empty;
                    txtEmailAddress.Focus();
                    lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                    lblEmailAddErrorMsg.Content = "Email address cannot be blank";
                    DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                }
                else if (!System.Text.RegularExpressions.Regex.IsMatch(txtEmailAddress.Text.Trim(), expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase) || txtEmailAddress.Text.Trim().Length > 80)
                {
                    txtEmailAddress.Text = string.Empty;
                    txtEmailAddress.Focus();
                    lblEmailAddErrorMsg.Content = "Enter a valid email address";
                    lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                    DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                }
                else
                {
                    InviteViaEmailID();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the form-encoded invite body and posts it, holding a wait cursor for the length
        /// of the call.
        /// </summary>
        private void InviteViaEmailID()
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Reads three values from RPCSettings.ini; the key of the third read is the value
                // returned by the second read.
                IniFile objIniFile = new IniFile("RPCSettings.ini");
                string RemoteAuthToken = objIniFile.Read("ViewerAT", "AT");
                string QueryString = objIniFile.Read("Username", "DesktopIconClick");
                string JALVERATopicID = objIniFile.Read(QueryString, "AT");
                // Fixed remote_type value sent with every email invite.
                string SessionType = "2";
                if (!string.IsNullOrWhiteSpace(_OptionalEmailAddress))
                {
                    CustomerEmail = _OptionalEmailAddress;
                }
                else
                {
                    CustomerEmail = txtEmailAddress.Text.Trim().ToString();
                }

                // Turns the dashed label text back into the bare ID for the URL path, e.g.
                // "123-456-789" becomes "123456789".
                string serialNumber = lblSessionID.Text.Replace("-", "");
                // Each value is URL-encoded, so characters such as '+' or '&' in the address or
                // token cannot break the field separation.
                string postData = "proxy_topic=" + System.Web.HttpUtility.UrlEncode(JALVERATopicID) +
                                    "&token=" + System.Web.HttpUtility.UrlEncode(RemoteAuthToken) +
                                    "&remote_type=" + System.Web.HttpUtility.UrlEncode(SessionType) +
                                    "&cust_email=" + System.Web.HttpUtility.UrlEncode(CustomerEmail);
                SendInvite(serialNumber, postData);
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                JALVERASuiteLog.WriteLogFile("Exception in CreateNewConnectionID  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Plays the sbFadeAnimation storyboard from this control's resources on the given element;
        /// the resource must exist or the cast yields null and Begin throws.
        /// </summary>
        public void DisableControlAfterFewSecs(FrameworkElement fe)
        {
            Storyboard sbfadeAnimation = this.Resources["sbFadeAnimation"] as Storyboard;
            sbfadeAnimation.Begin(fe);
        }

        /// <summary>
        /// Appends the bare connection ID to the invite endpoint and hands the response to the
        /// parser only when ExecutePostURLNew returns true; on false nothing is shown.
        /// </summary>
        public void SendInvite(string connectionID, string postData)
        {
            string url = "https://web1.helpdesk.example/helpdesk-api/api/sharescreen/user/invite/" + connectionID;
            string response = string.Empty;
            if (objIxvaVan.ExecutePostURLNew(url, postData, ref response))
            {
                ParseInviteViaEmailIDResponse(response);
            }
        }

        /// <summary>
        /// Expects JSON with a top-level status and a nested message.message; any response that
        /// fails to parse becomes null and is handled like a failed status.
        /// </summary>
        private void ParseInviteViaEmailIDResponse(string result)
        {
            try
            {
                EmailResponse inviteValues = null;
                try
                {
                    inviteValues = Newtonsoft.Json.JsonConvert.DeserializeObject<EmailResponse>(result);
                }
                catch (Exception ex)
                {

                }

                if (inviteValues != null && inviteValues.status == "OK")
                {
                    // A status of "OK" with any message other than "success" changes nothing on
                    // screen.
                    if (inviteValues.message.message.Equals("success"))
                    {
                        // Panel changes and the status banner are posted through the Dispatcher so
                        // the UI is updated on its own thread.
                        this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                        delegate ()
                        {
                            // Together with the block below, this covers three cases: a preset
                            // address in ordinary mode, a preset address in access-screen mode, or
                            // a typed address, which is shown from CustomerEmail.
                            if (!string.IsNullOrWhiteSpace(_OptionalEmailAddress) && !AccessScreen)
                            {
                                txtEmailAddressDisplay.Text = _OptionalEmailAddress;
                                txtPasswordDisplay.Text = _ssMessage.host_key;
                                spInviteRequest.Visibility = Visibility.Collapsed;
                                spInvitedResult.Visibility = Visibility.Visible;
                                lblInviteCustomer.Visibility = Visibility.Visible;
                                lblInviteCustomer1.Visibility = Visibility.Collapsed;
                            }

                            if (!string.IsNullOrWhiteSpace(_OptionalEmailAddress))
                            {
                                if (AccessScreen)
                                {
                                    txtEmailAddressOptDisplay.Content = _OptionalEmailAddress;
                                    txtConnectionIDDisplay.Text = this.ConnectionID;
                                    spInviteRequest.Visibility = Visibility.Collapsed;
                                    spInvitedResultViaEmail.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                txtEmailAddressDisplay.Text = CustomerEmail;
                                txtPasswordDisplay.Text = _ssMessage.host_key;
                                spInviteRequest.Visibility = Visibility.Collapsed;
                                spInvitedResult.Visibility = Visibility.Visible;
                                lblInviteCustomer.Visibility = Visibility.Visible;
                                lblInviteCustomer1.Visibility = Visibility.Collapsed;
                            }
                            string statusMsg = "A session invitation is sent to " + CustomerEmail;
                            objIxvaVan.ShowFadedStatus(statusMsg, System.Windows.TextAlignment.Center);
                        }));
                    }
                }
                else
                {
                    // On failure the raw response text is shown in the error label, and it fades
                    // out afterwards.
                    lblEmailAddErrorMsg.Visibility = Visibility.Visible;
                    lblEmailAddErrorMsg.Content = result;
                    DisableControlAfterFewSecs(lblEmailAddErrorMsg);
                }
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception in ParseCreateConnectionIDResponse  [" + ex.ToString() + "]");
            }
        }
        

        /// <summary>
        /// Hands the session link to Process.Start so the system opens it; failures are only
        /// logged.
        /// </summary>
        private void Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(SessionIDLink);
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception @ Hyperlink_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        private void btnSend_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnSend_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Gives the address box both logical and keyboard focus when the control loads.
        /// </summary>
        private void ucInviteCustomer_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmailAddress.Focus();
            Keyboard.Focus(txtEmailAddress);
        }

        private void btnDownload_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void btnDownload_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Starts an asynchronous download of the installer into the folder from
        /// GetDownloadFolderPath, keeping the URL's file name; the wait cursor set here is cleared
        /// in Client_DownloadFileCompleted.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (!objIxvaVan.ShowNetWorkErrorWindow())
                return;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            this.Cursor = System.Windows.Input.Cursors.Wait;
            string fileformat = _ssMessage.download_links.windows_host_installer;
            WebClient client = new WebClient();
            var url = new Uri(fileformat);
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            string downloadPath = GetDownloadFolderPath();
            string filename = System.IO.Path.GetFileName(fileformat);
            client.DownloadFileAsync(new System.Uri(fileformat), downloadPath + "\\" + filename);
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            this.Cursor = System.Windows.Input.Cursors.Wait;
        }

        /// <summary>
        /// Reads the value named by the GUID from the current user's Shell Folders key, falling
        /// back to an empty string.
        /// </summary>
        string GetDownloadFolderPath()
        {
            return Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders",
                "{374DE290-123F-4565-9164-39C4925E467B}", String.Empty).ToString();
        }

        /// <summary>
        /// Runs when the download ends; on error it logs, restores the cursors and leaves the file
        /// as it is.
        /// </summary>
        void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    JALVERASuiteLog.WriteLogFile("e.Error [ " + e.Error?.ToString() + "]");
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    this.Cursor = null;
                    return;
                }

                if (sender is WebClient) (sender as WebClient).DownloadFileCompleted -= Client_DownloadFileCompleted;
                string folderPath = GetDownloadFolderPath();
                string fileFormat = _ssMessage.download_links.windows_host_installer;
                string fileName = string.Empty;
                fileName = System.IO.Path.GetFileName(fileFormat);
                string destFile = folderPath + "\\" + fileName;
                // Builds the renamed file name, e.g. "HelpDeskInstaller.exe" with ID "123456789"
                // becomes "HelpDeskInstaller_123456789.exe", then "HelpDesk_123456789.exe" after
                // the replacement below.
                string targetFile = System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + _ssMessage.connectionID + ".exe";

                //Rename the file with sessionid

                FileInfo fi = new FileInfo(destFile);
                if (fileName.Contains("HelpDeskInstaller"))
                {
                    targetFile = targetFile.Replace("HelpDeskInstaller", "HelpDesk");
                }
                // A file already at the target name is deleted first, since FileInfo.MoveTo throws
                // when the destination exists.
                if (File.Exists(fi.Directory.FullName + "\\" + targetFile))
                {
                    File.Delete(fi.Directory.FullName + "\\" + targetFile);
                }
                fi.MoveTo(fi.Directory.FullName + "\\" + targetFile);                
                JALVERASuiteLog.WriteLogFile("Download completed ");
                string statusMsg = "Run the downloaded file " + targetFile + " to install HelpDesk screen share setup";
                objIxvaVan.ShowFadedStatus(statusMsg, System.Windows.TextAlignment.Left);
                Mouse.OverrideCursor = null;
                this.Cursor = null;
            }
            catch (WebException ex)
            {
                JALVERASuiteLog.WriteLogFile("WebException in DownloadFile [" + ex.ToString() + "]");
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception in DownloadFile [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Goes back from the result panel to the request panel and refills the box with the preset
        /// address, if there is one.
        /// </summary>
        private void btnInivteCustomer_Click(object sender, RoutedEventArgs e)
        {
            spInviteRequest.Visibility = Visibility.Visible;
            spInvitedResult.Visibility = Visibility.Collapsed;
            txtEmailAddress.Text = _OptionalEmailAddress;
        }

        /// <summary>
        /// Any edit hides the error label and resets its text to the blank-address message.
        /// </summary>
        private void txtEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            lblEmailAddErrorMsg.Content = "Email address cannot be blank";
            lblEmailAddErrorMsg.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void imgCopyButtonViaEmail_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgCopyButtonViaEmail_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void imgCopyButtonViaEmail_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Resends with the current preset or typed address and skips the validation in
        /// btnSend_Click.
        /// </summary>
        private void btnResendCustomer_Click(object sender, RoutedEventArgs e)
        {
            if (!objIxvaVan.ShowNetWorkErrorWindow())
                return;
            InviteViaEmailID();
        }

        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Enter raises btnSend's Click, so keyboard submission goes through the same validation;
        /// marking it handled stops further processing of the key.
        /// </summary>
        private void txtEmailAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSend.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }


        /// <summary>
        /// Shows a TextBlock's tooltip only when its text is wider than the block, measuring the
        /// text with the block's own font settings and suppressing the tooltip when it fits; a
        /// sender that is not a TextBlock throws, the exception is swallowed, and the tooltip
        /// opens.
        /// </summary>
        private void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock tblockText = sender as TextBlock;
                var fonts = new System.Windows.Media.Typeface(tblockText.FontFamily, tblockText.FontStyle, tblockText.FontWeight, tblockText.FontStretch);
                var formattedText = new System.Windows.Media.FormattedText(
                    tblockText.Text,
                    System.Threading.Thread.CurrentThread.CurrentCulture,
                    tblockText.FlowDirection,
                    fonts,
                    tblockText.FontSize,
                    tblockText.Foreground);
                if (!(formattedText.Width > tblockText.ActualWidth))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
