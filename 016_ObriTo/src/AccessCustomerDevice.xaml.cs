/*
 * Shows the panel for inviting a customer to a remote session. The constructor formats the session
 * ID and link from the ShareScreenMessage, starts loading countries on a background thread and
 * hides the SMS buttons for free-trial accounts. The email and SMS buttons open modal popups that
 * receive this control. DisplayEmailResponse and DisplaySMSResponse, which run on the UI thread,
 * store the sent model and swap the button panels for the result border. Resend serializes that
 * stored model, posts it on a background thread and sends a successful reply back through the
 * parse methods to the same display methods with isResend set.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for AccessCustomerDevice.xaml
    /// </summary>
    public partial class AccessCustomerDevice : UserControl
    {
        IxvaVan objIxvaVan;
        /// <summary>
        /// The email invite that was last shown as sent; btnResend_Click serializes it again and
        /// the resend message reads its customer_email.
        /// </summary>
        InviteViaEmailModel objInviteViaEmailModelJson;
        /// <summary>
        /// The SMS counterpart of objInviteViaEmailModelJson, used the same way for resend and for
        /// the ph_num in the message.
        /// </summary>
        InviteViaSMSModel objInviteViaSMSModelJson;
        /// <summary>
        /// Set to "EMAIL" or "SMS" when a popup opens; resend and reply parsing branch on it, and
        /// any other value, including the initial empty string, takes the SMS path.
        /// </summary>
        private string invitedVia = string.Empty;

        /// <summary>
        /// When null, the invite buttons do nothing and no session ID is shown.
        /// </summary>
        public ShareScreenMessage _ssMessage;
        /// <summary>
        /// Created anew on each copy click and cleared by ChangeButtontext after its first tick.
        /// </summary>
        private DispatcherTimer DisplayMessageTimer;

        public AccessCustomerDevice(IxvaVan obj, ShareScreenMessage ssMessage)
        {
            InitializeComponent();
            objIxvaVan = obj;
            _ssMessage = ssMessage;

            if (_ssMessage != null)
            {
                // connectionID must have at least nine characters or Substring throws; only the
                // first nine are used.
                string firstPart = _ssMessage.connectionID.Substring(0, 3);
                string secondPart = _ssMessage.connectionID.Substring(3, 3);
                string thirdPart = _ssMessage.connectionID.Substring(6, 3);

                // For example, "123456789" becomes "123-456-789", which is shown and also appended
                // to the help link.
                string sessionID = firstPart + "-" + secondPart + "-" + thirdPart;

                lblSessionIDLink.Content = "https://app.helpdesk.example/hd-app/help?id=" + sessionID;
                lblDisplaySessionID.Content = sessionID;
            }

            // Country loading runs on its own STA thread so the constructor does not wait for it;
            // nothing here joins the thread.
            Thread t1 = new Thread(objIxvaVan.GetCountries);
            t1.SetApartmentState(ApartmentState.STA);
            t1.Start();

            // Undone by ShowFreeTrialWithoutConfigureGrid in btnBack_Click.
            objIxvaVan.HideFreeTrialWithoutConfigureGrid();

            DisableSMSButtonForFreeTrailAccount();

            // Makes the control its own binding source for the XAML.
            this.DataContext = this;
        }

        /// <summary>
        /// Hides both SMS buttons only when FreeTrailDays has a non-blank value, PlanType is not
        /// "paid user" (case-insensitive) and AccountStatus is "Y". It is called again whenever a
        /// button panel is reshown, so those panels never bring the SMS button back.
        /// </summary>
        private void DisableSMSButtonForFreeTrailAccount()
        {
            IniFile _iniFile = new IniFile("RPCSettings.ini");
            // FreeTrailDays is looked up under a name that is itself read from the Username entry
            // of DesktopIconClick.
            string freeTrailDays = _iniFile.Read("FreeTrailDays", _iniFile.Read("Username", "DesktopIconClick"));
            string planType = _iniFile.Read("PlanType", "General Settings");
            string accountStatus = _iniFile.Read("AccountStatus", "General Settings");
            string ecomflag = _iniFile.Read("ecomflag", _iniFile.Read("Username", "DesktopIconClick"));
            // planType.ToLower() throws if Read returns null for PlanType.
            if (!string.IsNullOrWhiteSpace(freeTrailDays) && planType.ToLower() != "paid user" && accountStatus == "Y")
            {
                btnInviteViaSMS.Visibility = Visibility.Hidden;
                btnInviteViaSMSDisable.Visibility = Visibility.Hidden;
            }
        }

        #region Navigation 
        /// <summary>
        /// Clears the hosted content and restores the state the main window had before this panel
        /// was shown, including the free-trial grid hidden in the constructor.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            objIxvaVan.LoadDynamicUserControl.Content = null;
            objIxvaVan.LoggedInGridNewAccounts.Visibility = Visibility.Visible;
            objIxvaVan.txtEmailAddressOpt.Focus();
            objIxvaVan.VisibleorCollapseGroupsCombobox(System.Windows.Visibility.Visible);
            objIxvaVan.RetainTabSelection();
            objIxvaVan.ShowFreeTrialWithoutConfigureGrid();
        }

        private void imgCopyButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Copies the full help link, not just the dashed session ID.
                Clipboard.SetDataObject(lblSessionIDLink.Content);
                // The copy icon is swapped for a "copied" indicator for five seconds, and
                // ChangeButtontext swaps it back.
                imgCopyButton.Visibility = Visibility.Hidden;
                linkCopied.Visibility = Visibility.Visible;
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
        /// Runs on the first tick, then stops and drops the timer so it never fires again;
        /// exceptions are ignored.
        /// </summary>
        private void ChangeButtontext(object sender, EventArgs e)
        {
            try
            {
                imgCopyButton.Visibility = Visibility.Visible;
                linkCopied.Visibility = Visibility.Hidden;
                DisplayMessageTimer.Stop();
                DisplayMessageTimer = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so each leave handler resets it
        /// to null to restore normal cursor handling.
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

        private void btnInviteViaSMS_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnInviteViaSMS_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void btnInviteViaEmail_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void btnInviteViaEmail_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the help page with the system's default handler; a failure is only logged.
                Process.Start("https://app.helpdesk.example/hd-app/help");
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception @  [" + ex.ToString() + "]");
            }
        }

        #endregion

        #region Invite Via Email
        private void btnInviteViaEmail_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a session message or when ShowNetWorkErrorWindow returns false.
            if (_ssMessage == null || !objIxvaVan.ShowNetWorkErrorWindow())
                return;

            // The main window stays dimmed to 0.3 while the modal popup is open, because
            // ShowDialog blocks until it closes.
            Application.Current.MainWindow.Opacity = 0.3;
            invitedVia = "EMAIL";
            // The popup gets this control and the raw connection ID, not the dashed form.
            EmailPopUp objEmailPopUp = new EmailPopUp(objIxvaVan, this, _ssMessage.connectionID);
            objEmailPopUp.Owner = objIxvaVan;
            objEmailPopUp.ShowDialog();
            Application.Current.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// With isResend false it stores the model, hides both button panels and shows the result
        /// border. With isResend true it ignores the argument and only shows a fading status for
        /// the stored model, so a first send must come before any resend.
        /// </summary>
        public void DisplayEmailResponse(InviteViaEmailModel _objEmailModel, bool isResend = false)
        {
            try
            {
                // Marshals onto the UI thread because resend replies arrive on a background
                // thread; if Application.Current is null nothing happens.
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    if (isResend)
                    {
                        string message = "A session invitation is sent to " + objInviteViaEmailModelJson.customer_email;
                        objIxvaVan.ShowFadedStatus(message, TextAlignment.Center);
                    }
                    else
                    {
                        objInviteViaEmailModelJson = _objEmailModel;

                        spButtonSectionEnable.Visibility = Visibility.Hidden;
                        spButtonSectionDisable.Visibility = Visibility.Hidden;

                        brdResult.Visibility = Visibility.Visible;
                        txtResultContent1.Text = "An invitation sent to " + objInviteViaEmailModelJson.customer_email;
                        txtResultContent2.Text = "If customer did not receive mail ";
                    }

                    Mouse.OverrideCursor = Cursors.Hand;
                }));
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Requires a Storyboard resource named sbFadeAnimation on this control, and starts it
        /// against the given element.
        /// </summary>
        public void DisableControlAfterFewSecs(FrameworkElement fe)
        {
            Storyboard myStoryboard = this.Resources["sbFadeAnimation"] as Storyboard;
            myStoryboard.Begin(fe);
        }
        #endregion

        #region Invite Via SMS
        private void btnInviteViaSMS_Click(object sender, RoutedEventArgs e)
        {
            if (_ssMessage == null || !objIxvaVan.ShowNetWorkErrorWindow())
                return;

            Application.Current.MainWindow.Opacity = 0.3;
            invitedVia = "SMS";
            SMSPopUp objSMSPopUp = new SMSPopUp(objIxvaVan, this, _ssMessage.connectionID);
            objSMSPopUp.Owner = objIxvaVan;
            objSMSPopUp.ShowDialog();
            Application.Current.MainWindow.Opacity = 1;
        }

        /// <summary>
        /// Works like DisplayEmailResponse but for SMS: it stores the SMS model and reports its
        /// ph_num.
        /// </summary>
        public void DisplaySMSResponse(InviteViaSMSModel _objSMSModel, bool isResend = false)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    if (isResend)
                    {
                        string message = "A session invitation is sent to " + objInviteViaSMSModelJson.ph_num;
                        objIxvaVan.ShowFadedStatus(message, TextAlignment.Center);
                    }
                    else
                    {
                        objInviteViaSMSModelJson = _objSMSModel;

                        spButtonSectionEnable.Visibility = Visibility.Hidden;
                        spButtonSectionDisable.Visibility = Visibility.Hidden;

                        brdResult.Visibility = Visibility.Visible;
                        txtResultContent1.Text = "An invitation sent to " + objInviteViaSMSModelJson.ph_num;
                        txtResultContent2.Text = "If customer did not receive sms ";
                    }
                    Mouse.OverrideCursor = Cursors.Hand;
                }));
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        #endregion

        #region Resend Button 

        /// <summary>
        /// Restores the disabled button panel once the first installation step is ticked, and the
        /// enabled panel otherwise, then hides the result border.
        /// </summary>
        private void btnResultClose_Click(object sender, RoutedEventArgs e)
        {
            if (imgStatusTick1.Visibility == Visibility.Visible)
                spButtonSectionDisable.Visibility = Visibility.Visible;
            else
                spButtonSectionEnable.Visibility = Visibility.Visible;

            brdResult.Visibility = Visibility.Hidden;
            // Applied again because the panel just shown may hold the SMS buttons.
            DisableSMSButtonForFreeTrailAccount();
        }

        private void btnResend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!objIxvaVan.ShowNetWorkErrorWindow())
                    return;

                // Shows a wait cursor until a display method sets the hand cursor again.
                Mouse.OverrideCursor = Cursors.Wait;
                string json = string.Empty;
                // Picks the stored model by invitedVia; if no invite has been sent yet the
                // serialized model is null.
                if (invitedVia == "EMAIL")
                {
                    json = JsonConvert.SerializeObject(objInviteViaEmailModelJson);
                }
                else
                {
                    json = JsonConvert.SerializeObject(objInviteViaSMSModelJson);
                }

                // The post runs on a separate STA thread so the UI stays responsive; the JSON is
                // captured before the thread starts.
                Thread t1 = new Thread(() => ReSendInvite(_ssMessage.connectionID, json));
                t1.SetApartmentState(ApartmentState.STA);
                t1.Start();

            }
            catch (Exception ex)
            {
                brdResult.Visibility = Visibility.Visible;
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Posts the JSON to the invite endpoint with the connection ID appended. Only when
        /// ExecutePostURL returns true is the reply parsed, with isResend true, so the display
        /// method shows a fading status instead of the result border.
        /// </summary>
        public void ReSendInvite(string connectionID, string json)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            string url = "https://web1.helpdesk.example/helpdesk-api/api/accesscomputer/user/invite/" + connectionID;
            string result = string.Empty;
            if (objIxvaVan.ExecutePostURL(url, json, ref result))
            {
                if (invitedVia == "EMAIL")
                {
                    ParseInviteViaEmailIDResponse(result, true);
                }
                else
                {
                    ParseInviteViaSMSResponse(result, true);
                }
            }
        }

        /// <summary>
        /// Counts a send as successful only when status is "OK" and message.message is "success";
        /// any other reply shows nothing. Bad JSON or a missing message ends in the catch and is
        /// only logged.
        /// </summary>
        private void ParseInviteViaEmailIDResponse(string result, bool isResend = false)
        {
            try
            {
                EmailResponse objResult = JsonConvert.DeserializeObject<EmailResponse>(result);
                if (objResult.status == "OK" && objResult.message.message.Equals("success"))
                {
                    DisplayEmailResponse(objInviteViaEmailModelJson, isResend);
                }
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception in ParseCreateConnectionIDResponse  [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Parses the SMS reply with the same EmailResponse shape and the same success test as
        /// email.
        /// </summary>
        private void ParseInviteViaSMSResponse(string result, bool isResend = false)
        {
            try
            {
                EmailResponse objResult = JsonConvert.DeserializeObject<EmailResponse>(result);
                if (objResult.status == "OK" && objResult.message.message.Equals("success"))
                {
                    DisplaySMSResponse(objInviteViaSMSModelJson, isResend);
                }
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception in ParseCreateConnectionIDResponse  [" + ex.ToString() + "]");
            }
        }


        #endregion

        #region Control Hover Events

        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Marks the event handled, which suppresses the tooltip, when the text measured at the
        /// TextBlock's font fits within its width, so the tooltip appears only for clipped text. A
        /// sender that is not a TextBlock throws, and the exception is swallowed.
        /// </summary>
        private void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                var formattedText = new FormattedText(
                    tb.Text,
                    Thread.CurrentThread.CurrentCulture,
                    tb.FlowDirection,
                    new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch),
                    tb.FontSize,
                    tb.Foreground);

                if (formattedText.Width <= tb.ActualWidth)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Display Host Installation
        /// <summary>
        /// "0" ticks the first step and switches to the disabled button panel unless the result
        /// border is showing; "1" ticks all three steps. Any other value, including the default
        /// empty string, changes nothing.
        /// </summary>
        public void UpdateHostInstallationStatus(string status = "")
        {
            try
            {
                switch (status)
                {
                    case "0":
                        {
                            grdStatusText1.Visibility = Visibility.Hidden;
                            imgStatusTick1.Visibility = Visibility.Visible;
                            spButtonSectionEnable.Visibility = Visibility.Hidden;
                            if (brdResult.Visibility != Visibility.Visible)
                                spButtonSectionDisable.Visibility = Visibility.Visible;

                            DisableSMSButtonForFreeTrailAccount();
                        }
                        break;
                    case "1":
                        {
                            grdStatusText1.Visibility = Visibility.Hidden;
                            imgStatusTick1.Visibility = Visibility.Visible;
                            // Each RefreshControl call waits on the dispatcher so the visibility
                            // change just made is processed before the next step.
                            RefreshControl(grdStatusText1);
                            RefreshControl(imgStatusTick1);

                            grdStatusText2.Visibility = Visibility.Hidden;
                            imgStatusTick2.Visibility = Visibility.Visible;
                            RefreshControl(grdStatusText2);
                            RefreshControl(imgStatusTick2);

                            grdStatusText3.Visibility = Visibility.Hidden;
                            imgStatusTick3.Visibility = Visibility.Visible;
                            RefreshControl(grdStatusText3);
                            RefreshControl(imgStatusTick3);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                JALVERASuiteLog.WriteLogFile("Exception in UpdateHostInstallationStatus  [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Synchronously invokes an empty delegate at Normal priority on the object's dispatcher,
        /// so dispatcher work of higher priority gets processed before it returns; exceptions are
        /// ignored.
        /// </summary>
        public static void RefreshControl(DependencyObject obj)
        {
            try
            {
                obj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (NoArgDelegate)delegate { });
            }
            catch (Exception ex)
            {
            }
        }

        delegate void NoArgDelegate();
        #endregion
    }
}
