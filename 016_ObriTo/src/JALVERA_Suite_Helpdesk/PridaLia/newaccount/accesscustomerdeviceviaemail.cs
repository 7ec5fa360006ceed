/*
 * Shows the connection code, a help link and the invited email address after a session invitation,
 * and lets the user copy the link, resend the invite or go back. The constructor formats the
 * connection code and builds the link, which the copy handler and its five-second timer then swap
 * in and out of the label. A resend posts a JSON invite built from settings-file values to a
 * per-connection endpoint through IxvaVan and reports success in a faded status message. The host
 * can also call UpdateHostInstallationStatus to tick off the installation steps.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObriTo
{
    public partial class AccessCustomerDeviceViaEmail : UserControl
    {
        #region variables
        /// <summary>
        /// SessionIDLink keeps the full link, so the copy handler and the timer restore can use it
        /// while the label shows a shortened text. CustomerEmail is reused in the success message.
        /// </summary>
        string SessionIDLink = string.Empty, CustomerEmail = string.Empty;
        string _OptionalEmailAddress = string.Empty;
        public string ConnectionID = string.Empty;

        InviteViaEmailModel objInviteViaEmailModelJson;

        DispatcherTimer DisplayMessageTimer;
        #endregion variables

        IxvaVan objIxvaVan;
        ShareScreenMessage _ssMessage;
        /// <summary>
        /// The message's connectionID must have at least nine characters, or Substring throws and
        /// the control is not built.
        /// </summary>
        public AccessCustomerDeviceViaEmail(IxvaVan obj, ShareScreenMessage ssMessage, string OptionalEmailAddress = "")
        {
            InitializeComponent();
            objIxvaVan = obj;
            _OptionalEmailAddress = OptionalEmailAddress;
            _ssMessage = ssMessage;
            // Splits the first nine characters into groups of three, e.g. "123456789" becomes
            // "123-456-789".
            ConnectionID = _ssMessage.connectionID.Substring(0, 3) + "-" + _ssMessage.connectionID.Substring(3, 3) + "-" + _ssMessage.connectionID.Substring(6, 3);
            txtConnectionIDDisplay.Text = ConnectionID;
            txtEmailAddressOptDisplay.Inlines.Add(new Run("An Invitation has been sent to ") { FontSize = 12 });
            string emailAddress = OptionalEmailAddress;
            // Addresses over 25 characters are cut to 22 plus "...", e.g. a 30-character address
            // shows as 25 characters. The tooltip keeps the full text.
            if (OptionalEmailAddress.Length > 25)
            {
                emailAddress = OptionalEmailAddress.Substring(0, 22) + "...";
            }
            txtEmailAddressOptDisplay.Inlines.Add(new Run(emailAddress) { ToolTip = OptionalEmailAddress, FontSize = 13, FontWeight = FontWeights.SemiBold });

            lblSessionIDLink.Content = "https://app.support-portal.example/hd-app/help?id=" + ConnectionID;
            SessionIDLink = lblSessionIDLink.Content.ToString();

            // Hidden here and shown again only in btnBack_Click.
            objIxvaVan.HideFreeTrialWithoutConfigureGrid();
        }

        private void ucAccessCustomerDeviceViaEmail_Loaded(object sender, RoutedEventArgs e)
        {
            objIxvaVan.brdIsBusy.Visibility = Visibility.Collapsed;
            // Forces the collapsed busy overlay to take effect before loading goes on.
            RefreshControl(objIxvaVan.brdIsBusy);
        }

        #region botton events
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            //User is clicking the back button on the Invite via Email Popup. 
            objIxvaVan.LoadDynamicUserControl.Content = null;
            // Undoes what opening this control changed, in the host, so the email entry screen is
            // usable again.
            objIxvaVan.LoggedInGridNewAccounts.Visibility = Visibility.Visible;
            objIxvaVan.txtEmailAddressOpt.Focus();
            objIxvaVan.VisibleorCollapseGroupsCombobox(System.Windows.Visibility.Visible);
            objIxvaVan.RetainTabSelection();
            objIxvaVan.ShowFreeTrialWithoutConfigureGrid();
        }

        #endregion button events

        #region ICON MOUSE EVENTS
        //mouse hand cursoon over the controls events
        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region CLIPBOARD EVENTS
        private void imgCopyButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Mouse click on copybutton in link instance.This button action coping the copied link instance to clipboard       
            try
            {
                // Copies the stored full link, not the label, which may hold shortened text.
                System.Windows.Clipboard.SetDataObject(SessionIDLink);

                lblSessionIDLink.Content = "https://app.support-portal.example/hd-app/heldesk...";
                // Collapsing the copy button blocks a second click until the timer restores it, so
                // only one timer runs at a time.
                imgCopyButton.Visibility = System.Windows.Visibility.Collapsed;
                linkCopied.Visibility = System.Windows.Visibility.Visible;

                DisplayMessageTimer = new System.Windows.Threading.DispatcherTimer();
                DisplayMessageTimer.Interval = TimeSpan.FromSeconds(5);
                DisplayMessageTimer.Tick += ChangeButtontext;
                DisplayMessageTimer.Start();
            }
            catch (Exception cbe)
            {
                JALVERASuiteLog.WriteLogFile("Exception @ ClipBoard_Click [" + cbe.ToString() + "]");
            }
        }

        /// <summary>
        /// This timer action restores the link text and the copy button once the copied notice has been displayed.
        /// </summary>
        private void ChangeButtontext(object sender, EventArgs e)
        {
            try
            {
                // Runs once per copy: stopping and clearing the timer keeps it from firing again
                // every five seconds.
                lblSessionIDLink.Content = SessionIDLink;
                imgCopyButton.Visibility = System.Windows.Visibility.Visible;
                linkCopied.Visibility = System.Windows.Visibility.Collapsed;

                DisplayMessageTimer.Stop();
                DisplayMessageTimer = null;
            }
            catch (Exception) { }
        }
        #endregion

        #region Invite
        /// <summary>
        /// Mouse hand cursoon over the hyperlink events
        /// </summary>
        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void imgCopyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgCopyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void btnResendCustomer_Click(object sender, RoutedEventArgs e)
        {
            // A false result means a network error window was shown instead, so nothing is sent.
            if (!objIxvaVan.ShowNetWorkErrorWindow())
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            InviteViaEmailID();
            Mouse.OverrideCursor = null;
        }
        #endregion

        #region SEND INVITE
        private void InviteViaEmailID()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IniFile IniFileObj = new IniFile("RPCSettings.ini");
                // Reads the access token, then the user name stored with DesktopIconClick, then
                // uses that user name as the key for the topic.
                string at = IniFileObj.Read("ViewerAT", "AT");

                //Assigning the user name to a string, and reading the user name based at on that uses the reference, DesktopIconClick as the username isn't instinctly known.
                //This solution uses DesktopIconClick to read the users name.
                string username = IniFileObj.Read("Username", "DesktopIconClick");

                string topic = IniFileObj.Read(username, "AT");
                string Remotetype = "0";
                // Both branches copy the optional address, so an empty address is sent as an empty
                // customer_email.
                if (!string.IsNullOrWhiteSpace(_OptionalEmailAddress))
                {
                    CustomerEmail = _OptionalEmailAddress;
                }
                else
                {
                    CustomerEmail = _OptionalEmailAddress;
                }
                // Every field is URL-encoded except customer_email, which goes into the JSON as it
                // is.
                objInviteViaEmailModelJson = new InviteViaEmailModel
                {
                    token = System.Web.HttpUtility.UrlEncode(at),
                    proxy_topic = System.Web.HttpUtility.UrlEncode(topic),
                    remote_type = System.Web.HttpUtility.UrlEncode(Remotetype),
                    customer_email = CustomerEmail,
                    inviteType = System.Web.HttpUtility.UrlEncode("email")
                };
                String InviteViaEmailModelJson = Newtonsoft.Json.JsonConvert.SerializeObject(objInviteViaEmailModelJson);
                
                // The endpoint takes the bare code, e.g. "123-456-789" is sent as "123456789".
                SendInvite(ConnectionID.Replace("-", ""), InviteViaEmailModelJson);

                Mouse.OverrideCursor = null;
            }
            catch (Exception se)
            {
                Mouse.OverrideCursor = null;
                JALVERASuiteLog.WriteLogFile("Exception in CreateNewConnectionID  [" + se.ToString() + "]");
            }
        }

        public void SendInvite(string connectionID, string postData)
        {
            string responseString = string.Empty;
            string strRequiredUrl = "https://web1.support-portal.example/helpdesk-api/api/accesscomputer/user/invite/" + connectionID;
            // ExecutePostURL fills responseString through the ref parameter. A false result ends
            // the call with no message.
            var success = objIxvaVan.ExecutePostURL(strRequiredUrl, postData, ref responseString);
            if (success)
            {
                try
                {
                    EmailResponse userData = Newtonsoft.Json.JsonConvert.DeserializeObject<EmailResponse>(responseString);
                    // Only an "OK" status together with an inner message of "success" shows a
                    // notice. Any other reply is silently ignored.
                    if (userData.status == "OK" && userData.message.message.Equals("success"))
                    {
                        // Uses the application dispatcher so the status message is shown on the UI
                        // thread, whichever thread this runs on.
                        Application.Current?.Dispatcher.Invoke(delegate
                        {
                            string strNotificationMessage = "A session invitation is sent to " + CustomerEmail;
                            objIxvaVan.ShowFadedStatus(strNotificationMessage, System.Windows.TextAlignment.Center);
                            Mouse.OverrideCursor = Cursors.Hand;
                        });
                    }
                }
                catch (Exception)
                {
                    // A reply that cannot be parsed, or has no inner message, lands here.
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
        }
        #endregion

        #region Tooltip reveal when text is truncated
        private void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                Typeface f = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);

                FormattedText size = new FormattedText(tb.Text, System.Threading.Thread.CurrentThread.CurrentCulture, tb.FlowDirection, f, tb.FontSize, tb.Foreground);

                // Marking the event handled suppresses the tooltip when the measured text fits, so
                // it appears only for text cut off by the layout. If the sender is not a
                // TextBlock, the exception is swallowed and the tooltip opens.
                if (size.Width <= tb.ActualWidth) e.Handled = true;
            }
            catch (Exception) { }
        }
        #endregion
        public void UpdateHostInstallationStatus(string status = "")
        {
            try
            {
                // "0" ticks the first step, "1" ticks the second and third together, and any other
                // value, including the default empty string, changes nothing.
                switch (status)
                {
                    case "0":
                        grdStatusText1.Visibility = Visibility.Collapsed;
                        imgStatusTick1.Visibility = Visibility.Visible;
                        break;
                    case "1":
                        grdStatusText2.Visibility = Visibility.Collapsed;
                        imgStatusTick2.Visibility = Visibility.Visible;
                        RefreshControl(grdStatusText2);
                        RefreshControl(imgStatusTick2);

                        grdStatusText3.Visibility = Visibility.Collapsed;
                        imgStatusTick3.Visibility = Visibility.Visible;
                        RefreshControl(grdStatusText3);
                        RefreshControl(imgStatusTick3);
                        break;
                }
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception in UpdateHostInstallationStatus Via Email  [" + ex.ToString() + "]");
            }
        }
        
        public static void RefreshControl(DependencyObject obj)
        {
            //Force _control to be refreshed
            try
            {
                // Invoke waits until the empty delegate has run on the object's dispatcher,
                // letting work queued ahead of it run first so the visibility changes are
                // processed before the caller goes on.
                obj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new NoArgDelegate(delegate { }));
            }
            catch (Exception) { }
        }

        private delegate void NoArgDelegate();
    }
}
