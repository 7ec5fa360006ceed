/*
 * A WPF dialog that collects a two-step verification passcode sent by email or SMS, counts down
 * how long it stays valid, and verifies or resends it through a web service. The constructor
 * stores the credentials and the login mode, masks the user name for SSO logins and calls
 * Change2FAPopupUI, which starts the one-second DispatcherTimer that drives FiveMinTimer. The
 * verify, resend and send-by-email handlers reset the input and timer state and then call
 * HttpWebResponseHandler. That method posts an encrypted body built by ServerCommunicator, waits
 * for the reply and reads its JSON status. Results that end the dialog go into App.sRetun2FA (and
 * App.oReturn2FA) before Close, while errors the user can recover from are shown through
 * DisplayUItext, which hides them again after ten seconds.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for Login2FAuthentication.xaml
    /// </summary>
    public partial class Login2FAuthentication : Window
    {
        #region names
        /// <summary>
        /// Saved window position that MainScreen_StateChanged puts back when the window returns to
        /// the normal state.
        /// </summary>
        private double leftprev;
        private double topprev;

        /// <summary>
        /// Login inputs captured once by the constructor and passed unchanged into every encrypted
        /// request body built in HttpWebResponseHandler; the proxy name and password become the
        /// proxy credentials of each request.
        /// </summary>
        private string sMacID = string.Empty;
        private string sUserName = string.Empty;
        private string sPassword = string.Empty;
        private string sProxyName = string.Empty;
        private string sProxyPassword = string.Empty;
        /// <summary>
        /// Compared with "2fa email enabled" to choose the email layout and the "email" or "sms"
        /// channel argument of each request; Expierd_resend_now also accepts "2fa enabled" after
        /// lowercasing.
        /// </summary>
        private string s2FAType = string.Empty;
        private string MaskEmail = string.Empty;
        private string MaskPhoneNo = string.Empty;

        //post data
        private const int VERIFY = 1;
        /// <summary>
        /// VERIFY and RESEND are the action codes HttpWebResponseHandler branches on, and the same
        /// code is forwarded into the encrypted body.
        /// </summary>
        private const int RESEND = 2;

        /// <summary>
        /// Countdown state shared by FiveMinTimer and every restart site: SecondsTick and
        /// MuinitsTick form the displayed mm:ss, while FiveMinTick counts only the ticks that step
        /// the seconds down and ends the countdown when it reaches 0. Each restart sets them to 0,
        /// 5 and 290 together.
        /// </summary>
        private int SecondsTick;
        private int FiveMinTick = 290; //5 min remaining while entering SMS Passcode
        private int MuinitsTick = 5; //5 min remaining while entering SMS Passcode

        /// <summary>
        /// True only after the expiry tick in FiveMinTimer; Send_via_email reads it to decide
        /// whether the expired UI must be restored and the countdown restarted. The next tick of a
        /// new timer sets it back to false.
        /// </summary>
        private bool IsTimerStop;
        /// <summary>
        /// Set by Send_via_email just before it builds the resend request, which then asks for the
        /// "email" channel.
        /// </summary>
        private bool sendVieEmail;

        //default 12 secs.
        private int HTTPTIMEOUT = 12000;

        /// <summary>
        /// FromSeconds_timer2FA hides messages shown by DisplayUItext after 10 seconds;
        /// FromMinutes_timer2FA is the one-second countdown tick and is replaced by a new instance
        /// on every restart.
        /// </summary>
        DispatcherTimer FromSeconds_timer2FA;
        DispatcherTimer FromMinutes_timer2FA;

        /// <summary>
        /// When either flag is set, HttpWebResponseHandler uses the SSO encryption helper with
        /// VERIFY_REQUEST or RESEND_REQUEST and the twofa endpoint; when both are false it uses
        /// AUTHENTICATION and the validateLogin endpoint.
        /// </summary>
        private bool bSSO2FALogin;
        private bool bThirdParty2FALogin;

        /// <summary>
        /// Builds the encrypted form body for each request and supplies the AGENT prefix of the
        /// User-Agent header.
        /// </summary>
        ServerCommunicator CommunicatorObj;

        private const string Authentication2FA_Post = "https://web1.helpdesk.example/hd/api/login/v3/validateLogin";
        private const string auth = "https://web1.helpdesk.example/hd/api/login/validateLogin";
        private const string AuthenticationSSO2FA_Post = "https://web1.helpdesk.example/hd/api/login/v1/twofa";
        /// <summary>
        /// Opened by helpToolStripMenuItem_Click.
        /// </summary>
        private const string HelpTool_Link = "https://www.helpdesk.example/help/helpdesk/windows/two_step_verification.htm";

        /// <summary>
        /// Request kind names handed to the ServerCommunicator encryption helpers, chosen by the
        /// login mode.
        /// </summary>
        private const string AUTHENTICATION = "TRUSTED_2FA";
        private const string RESEND_REQUEST = "2FA_RESEND";
        private const string VERIFY_REQUEST = "2FA_VERIFY";
        private const string REGISTER = "REGISTER";

        /// <summary>
        /// Json Serilize to string from Complex Json.
        /// </summary>
        public class Error
        {
            public string description { get; set; }
        }

        /// <summary>
        /// Shape of an error reply body; only the description of the first errors entry is read, in
        /// the WebException branch of HttpWebResponseHandler.
        /// </summary>
        public class RootObject
        {
            public string status { get; set; }
            public int code { get; set; }
            public int errorsCount { get; set; }
            public List<Error> errors { get; set; }
        }
        #endregion

        /// <summary>
        /// Stores the login inputs, adjusts the header text for the UI language and the SSO user
        /// name, then starts the countdown through Change2FAPopupUI. Nothing is sent to the server
        /// until the user verifies or asks for a resend.
        /// </summary>
        public Login2FAuthentication(String MacID, String UserName, String Password, String ProxyName, String ProxyPassword, String s2FA_Type, String Mask_Email, bool bSSOLogin, bool isThirdParty2FA)
        {
            InitializeComponent();
            bThirdParty2FALogin = isThirdParty2FA;
            try
            {
                string culture = String.Empty;
                // For German or Spanish the header is cut to its first 60 characters plus "..."
                // and the full text becomes the tooltip. If the string is shorter than 60
                // characters, Substring throws and the empty catch leaves the header unchanged.
                culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                if (culture == "de" || culture == "es")
                {
                    headerContent_Text1.Text = ObriTo.Properties.strings.Enter_Verfi_Code_email.Substring(0, 60) + "...";
                    headerContent_Text1.ToolTip = ObriTo.Properties.strings.Enter_Verfi_Code_email;
                }
            }
            catch (Exception)
            { }

            sMacID = MacID;
            sUserName = UserName;
            sPassword = Password;
            sProxyName = ProxyName;
            sProxyPassword = ProxyPassword;
            s2FAType = s2FA_Type;
            MaskEmail = Mask_Email;
            bSSO2FALogin = bSSOLogin;

            if (bSSO2FALogin)
            {
                int pos = UserName.IndexOf("@");
                if (pos >= 5)
                {
                    string maskuserName = String.Empty;
                    for (int idx = 5; idx < pos; ++idx)
                    {
                        maskuserName += "X";
                    }

                    string strNewString = UserName;
                    strNewString = strNewString.Remove(4, pos - 5).Insert(4, maskuserName);
                    headerContent_Text2.Text = strNewString;
                }
            }
            // Created before Change2FAPopupUI so that every later request in this window can use
            // it.
            CommunicatorObj = new ServerCommunicator();
            // Runs after the masking above, so for the email type its headerContent_Text2
            // assignment replaces the masked user name with the masked email.
            Change2FAPopupUI();

            // Turning Topmost on and then off brings the new window in front of others without
            // keeping it pinned on top.
            Topmost = true;
            Topmost = false;
        }

        /// <summary>
        /// makes the popup ui changes
        /// </summary>
        private void Change2FAPopupUI()
        {
            // The match is exact and case-sensitive; any other type keeps the default layout with
            // Receive_verification shown.
            if (s2FAType == "2fa email enabled")
            {
                headerContent_Text1.Text = ObriTo.Properties.strings.Enter_Verfi_Code_email;

                // Masked emails of 52 characters or more are cut from the front and keep their
                // last 52 characters. For example, a 60-character address is shown from index 8
                // on, and the cropped text is logged.
                if (MaskEmail.Length < 52)
                {
                    headerContent_Text2.Text = MaskEmail;
                }
                else
                {
                    String strCropedEmail = String.Empty;
                    strCropedEmail = MaskEmail.Substring(MaskEmail.Length - 52);
                    RPCSuiteLog.WriteLogFile("cropped email:" + strCropedEmail.ToString());
                    headerContent_Text2.Text = strCropedEmail;
                }

                Receive_verification.Visibility = Visibility.Hidden;
            }

            // 290 is 5 × 58, the number of decrementing ticks in five displayed minutes (see
            // FiveMinTimer).
            FiveMinTick = 4 * 60 + 50;
            SecondsTick = 0;
            MuinitsTick = 5;
            // Stopping the previous timer before creating a new one keeps two timers from both
            // calling FiveMinTimer and stepping the countdown twice per second; the same pattern
            // repeats in Expierd_resend_now, DisplayUItext and Send_via_email.
            if (FromMinutes_timer2FA != null)
            {
                FromMinutes_timer2FA.Stop();
            }

            Timer_Lable.Visibility = Visibility.Visible;
            FromMinutes_timer2FA = new DispatcherTimer();
            FromMinutes_timer2FA.Tick += (senderAr, eAr) =>
            {
                FiveMinTimer();
            };
            FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
            FromMinutes_timer2FA.Start();
        }

        /// <summary>
        /// sets up UI of SMS passcode timer both as clock and text after details are entered
        /// </summary>
        private void FiveMinTimer()
        {
            // Runs once per second from FromMinutes_timer2FA. Trace from a restart (SecondsTick 0,
            // MuinitsTick 5, FiveMinTick 290): tick 1 shows 04:59 and sets SecondsTick to 58,
            // ticks 2 to 59 show 04:58 down to 04:01 and decrement FiveMinTick, and tick 60 shows
            // 03:59. Each minute takes 59 ticks and 58 decrements, so FiveMinTick reaches 0 after
            // tick 295 and the expiry branch runs on tick 296.
            IsTimerStop = false;
            string strResend = string.Empty;
            // Zero-pads the seconds, so 7 becomes "07" and 0 becomes "00".
            string timetoDisplay = SecondsTick < 10 ? "0" + SecondsTick.ToString() : SecondsTick.ToString();
            if (timetoDisplay == "00")
            {
                // A "00" tick starts a new displayed minute, so the minute drops by one and the
                // label shows :59. Over a countdown MuinitsTick goes from 5 to 4 on the first
                // tick, then to 3, 2, 1 and 0. The step from 0 to -1 on the expiry tick wraps it
                // to 5, and the check below turns that into 4.
                MuinitsTick--;
                if (MuinitsTick < 0)
                {
                    MuinitsTick = 5;
                }
                if (MuinitsTick == 5 && SecondsTick >= 0)
                {
                    MuinitsTick = 4;
                }
                strResend = "0" + MuinitsTick.ToString() + ":59";
            }
            else
            {
                // Same guard for ticks that do not show "00", so the label never shows 5 as the
                // leading minute.
                if (MuinitsTick == 5 && SecondsTick >= 0)
                {
                    MuinitsTick = 4;
                }
                strResend = "0" + MuinitsTick.ToString() + ":" + timetoDisplay;
            }
            Timer_Lable.Text = ObriTo.Properties.strings.Code_will_expire + " " + strResend + " " + ObriTo.Properties.strings.minutes;
            // On expiry the countdown stops, IsTimerStop is set, Verify is swapped for
            // ResendNow_Button and the passcode box is disabled, so asking for a new code is the
            // only way forward.
            if (FiveMinTick == 0)
            {
                FromMinutes_timer2FA.Stop();
                IsTimerStop = true;
                // The grey palette is applied unless both 2FA-disabled messages are visible.
                // Expierd_resend_now, Click_here_resend and Send_via_email later put the pale
                // yellow background and border back.
                if (error2fa2Dis.Visibility != Visibility.Visible || error2fa1Dis.Visibility != Visibility.Visible)
                {
                    EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 246, 246, 246));
                    ResendCode_Lable.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 170, 170));
                    EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 234, 234, 234));
                    ForgotPasswordButton.Visibility = Visibility.Visible;
                }

                Verify_Lable.Visibility = Visibility.Visible;
                ResendNow_Button.Visibility = Visibility.Visible;
                Timer_Lable.Visibility = Visibility.Hidden;
                verify2fa.Visibility = Visibility.Hidden;
                verify2fa.IsHitTestVisible = false;
                otp2fav.IsEnabled = false;
            }

            // On the tick that showed :59 (SecondsTick 0) the seconds jump to 58 without counting
            // toward FiveMinTick; every other tick decrements both counters.
            if (SecondsTick == 0)
            {
                SecondsTick = 58;
            }
            else
            {
                SecondsTick--;
                FiveMinTick--;
            }
        }

        /// <summary>
        /// Resends OTP after 5 mins
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expierd_resend_now(object sender, RoutedEventArgs e)
        {
            //otp change
            EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 253, 225));
            // Handler for ResendNow_Button after expiry. It restores the active colours that
            // FiveMinTimer greyed out, re-enables and clears the passcode box, restarts the
            // countdown, then asks for a new code.
            ResendCode_Lable.Foreground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 242, 240, 211));

            verify2fa.Visibility = Visibility.Visible;
            Timer_Lable.Visibility = Visibility.Visible;
            ResendCode_Lable.Visibility = Visibility.Visible;
            ForgotPasswordButton.Visibility = Visibility.Visible;
            ResendNow_Button.Visibility = Visibility.Hidden;
            Verify_Lable.Visibility = Visibility.Hidden;
            verify2fa.IsHitTestVisible = true;
            otp2fav.IsEnabled = true;
            otp2fav.Password = "";
            otp2fav.Focus();

            //otp end

            FiveMinTick = 4 * 60 + 50;
            SecondsTick = 0;
            MuinitsTick = 5;
            // The old timer is stopped first so that only the new instance drives FiveMinTimer.
            if (FromMinutes_timer2FA != null)
            {
                FromMinutes_timer2FA.Stop();
            }

            Timer_Lable.Visibility = Visibility.Visible;
            FromMinutes_timer2FA = new DispatcherTimer();
            FromMinutes_timer2FA.Tick += (senderAr, eAr) =>
            {
                FiveMinTimer();
            };
            FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
            FromMinutes_timer2FA.Start();

            // Both "2fa email enabled" and "2fa enabled" (after lowercasing) send the same RESEND
            // with an empty channel override; for any other type the UI is reset but no request is
            // sent.
            if (s2FAType.ToLower() == "2fa email enabled") // this is for 2fa email
            {
                HttpWebResponseHandler(RESEND, String.Empty, String.Empty);
            }
            if (s2FAType.ToLower() == "2fa enabled")// this is for 2fa sms
            {
                HttpWebResponseHandler(RESEND, String.Empty, String.Empty);
            }

        }

        void MainScreen_StateChanged(object sender, EventArgs e)
        {
            // Only a return to the Normal state moves the window; minimizing or maximizing leaves
            // the stored position alone.
            if (WindowState == WindowState.Normal)
            {
                Left = leftprev;
                Top = topprev;
            }
        }

        void MainScreen_Activated(object sender, EventArgs e)
        {
            // The passcode box gets focus on every activation, so the user can type straight away
            // after switching back to the window.
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            otp2fav.Focus();
        }

        void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancellation is reported through App.sRetun2FA as "CLOSE_2FA_WIN" before the window
            // closes; the close menu item below does the same.
            App.sRetun2FA = "CLOSE_2FA_WIN";
            Close();
        }

        void xToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.sRetun2FA = "CLOSE_2FA_WIN";
            Close();
        }

        /// <summary>
        /// Called by Verify_Click before any request is made. When the check fails it shows
        /// Enter_valid_code in red through DisplayUItext and returns false, so no request is sent;
        /// a null Password returns false with no message.
        /// </summary>
        private bool InputValidationOTPText()
        {
            if (otp2fav.Password != null)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");  //if only numeric
                System.Text.RegularExpressions.Match m = regex.Match(otp2fav.Password);
                if (otp2fav.Password.Length < 2 || m != regex.Match(otp2fav.Password))
                {
                    DisplayUItext(ObriTo.Properties.strings.Enter_valid_code, 1);
                    return false;
                }
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Shows a message in errorText and arms a 10-second timer whose tick runs ResetTextInUI.
        /// Code 1 paints the message red; code 2 paints it green and restarts the countdown,
        /// because it is used when a new code has been sent; other values keep the current colour.
        /// The forgot-password and resend links and both disabled messages are hidden while the
        /// message is shown.
        /// </summary>
        private void DisplayUItext(String strDisplaytext,int colorcode)
        {
            ForgotPasswordButton.Visibility = Visibility.Hidden;
            ResendCode_Lable.Visibility = Visibility.Hidden;
            ForgotPasswordButton.Visibility = Visibility.Hidden;
            error2fa1Dis.Visibility = Visibility.Hidden;
            error2fa2Dis.Visibility = Visibility.Hidden;
            if (colorcode == 1) //ERROR CODE
            {
                errorText.Foreground = Brushes.Red;
            }
            else if (colorcode == 2) //sucess  CODE
            {
                errorText.Foreground = Brushes.Green;
                // Same restart as in Change2FAPopupUI: reset the counters to 290, 0 and 5, stop
                // the old timer and start a fresh one-second timer.
                FiveMinTick = 4 * 60 + 50;
                SecondsTick = 0;
                MuinitsTick = 5;
                if (FromMinutes_timer2FA != null)
                {
                    FromMinutes_timer2FA.Stop();
                }
                ResendNow_Button.Visibility = Visibility.Hidden;
                Timer_Lable.Visibility = Visibility.Visible;
                FromMinutes_timer2FA = new DispatcherTimer();
                FromMinutes_timer2FA.Tick += (senderAr, eAr) =>
                {
                    FiveMinTimer();
                };
                FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
                FromMinutes_timer2FA.Start();
            }
            errorText.Visibility = Visibility.Visible;
            errorText.Content = strDisplaytext;
            // The message timer is created once and reused; each call sets its 10-second interval
            // again and enables it.
            if (FromSeconds_timer2FA == null)
            {
                FromSeconds_timer2FA = new DispatcherTimer();
            }
            FromSeconds_timer2FA.Interval = TimeSpan.FromSeconds(10);   
            FromSeconds_timer2FA.IsEnabled = true;
            FromSeconds_timer2FA.Tick += ResetTextInUI;
        }

        /// <summary>
        /// Sends the typed code only when validation passes. The box is cleared and its Enter_Code
        /// prompt restored in either case, so a rejected code must be typed again.
        /// </summary>
        void Verify_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (InputValidationOTPText())
            {
                    HttpWebResponseHandler(VERIFY, otp2fav.Password.ToString(), String.Empty);
                    Mouse.OverrideCursor = Cursors.Wait;
            }
            otp2fav.Password = "";
            otp2fav.Tag = ObriTo.Properties.strings.Enter_Code;
        }

        /// <summary>
        /// Resend link used while the code is still valid: it re-enables input and asks for a new
        /// code with no channel override. The countdown is not restarted here; it restarts only
        /// when the server answers "Resent the passcode", through DisplayUItext with code 2.
        /// </summary>
        void Click_here_resend(object sender, System.Windows.RoutedEventArgs e)
        {

            otp2fav.Password = "";
            otp2fav.Tag = ObriTo.Properties.strings.Enter_Code;
            Verify_Lable.Visibility = Visibility.Hidden;
            verify2fa.Visibility = Visibility.Visible;
            verify2fa.IsHitTestVisible = true;
            otp2fav.IsEnabled = true;
            otp2fav.Focus();
            EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 253, 225));
            EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 242, 240, 211));
            HttpWebResponseHandler(RESEND, String.Empty, String.Empty);
        }

        /// <summary>
        /// Asks for the code by email. If the countdown has already expired (IsTimerStop), it first
        /// restores the active UI and restarts the timer as Expierd_resend_now does; otherwise the
        /// running countdown continues until a successful reply restarts it.
        /// </summary>
        void Send_via_email(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsTimerStop)
            {
                EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 253, 225));
                ResendCode_Lable.Foreground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
                EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 242, 240, 211));

                verify2fa.Visibility = Visibility.Visible;
                Timer_Lable.Visibility = Visibility.Visible;
                ResendCode_Lable.Visibility = Visibility.Visible;
                ForgotPasswordButton.Visibility = Visibility.Visible;
                ResendNow_Button.Visibility = Visibility.Hidden;
                Verify_Lable.Visibility = Visibility.Hidden;
                verify2fa.IsHitTestVisible = true;
                otp2fav.IsEnabled = true;
                otp2fav.Password = "";

                FiveMinTick = 4 * 60 + 50;
                SecondsTick = 0;
                MuinitsTick = 5;
                if (FromMinutes_timer2FA != null)
                {
                    FromMinutes_timer2FA.Stop();
                }

                Timer_Lable.Visibility = Visibility.Visible;
                FromMinutes_timer2FA = new DispatcherTimer();
                FromMinutes_timer2FA.Tick += (senderAr, eAr) =>
                {
                    FiveMinTimer();
                };
                FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
                FromMinutes_timer2FA.Start();
            }
            sendVieEmail = true;
            otp2fav.Password = "";
            otp2fav.Tag = ObriTo.Properties.strings.Enter_Code;
            // Because sendVieEmail was set just above, the request always carries "email" as the
            // resend type.
            HttpWebResponseHandler(RESEND, String.Empty, sendVieEmail ? "email" : String.Empty);
        }

        /// <summary>
        /// Tick handler of FromSeconds_timer2FA. It hides the message and brings back the
        /// forgot-password and resend links, unless either 2FA-disabled message is visible, in
        /// which case they stay hidden.
        /// </summary>
        void ResetTextInUI(object sender, EventArgs e)
        {
            errorText.Visibility = Visibility.Hidden;
            if (error2fa1Dis.Visibility != Visibility.Visible && error2fa2Dis.Visibility != Visibility.Visible)
            {
                ForgotPasswordButton.Visibility = Visibility.Visible;
                ResendCode_Lable.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Http Web request and Response handler
        /// Retry mechanism for both 2fa sms and email.
        /// </summary>
        bool HttpWebResponseHandler(int iVerfy, string sPasscode, string sResend_type = "")
        {
            // Runs on the UI thread and blocks until the server answers or HTTPTIMEOUT (12000 ms)
            // runs out. It returns false for UNAUTHORIZED, FORBIDDEN and INTERNAL_SERVER_ERROR
            // replies and true otherwise, even after closing the window. Every caller in this
            // window ignores the return value, because the dialog's results go through
            // App.sRetun2FA.
            otp2fav.Focus();
            String sPostData = String.Empty;
            // sMsgID stays empty and is passed to the encryption helpers as it is.
            String sMsgID = String.Empty;
            #region PostData

            String urlString = "";
            // A plain login uses the validateLogin endpoint with AUTHENTICATION; SSO and
            // third-party logins use the twofa endpoint with the verify or resend request name.
            if (!bSSO2FALogin && !bThirdParty2FALogin)
            {
                if (iVerfy == VERIFY)
                {
                    // VERIFY passes the typed passcode with an empty resend type, while RESEND
                    // passes sResend_type, which is "email" only when called from Send_via_email.
                    sPostData = CommunicatorObj.GetAESGCMEncryption(sMacID, sUserName, sPassword, sMsgID, AUTHENTICATION, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, String.Empty);
                }
                else if (iVerfy == RESEND)
                {
                    sPostData = CommunicatorObj.GetAESGCMEncryption(sMacID, sUserName, sPassword, sMsgID, AUTHENTICATION, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, sResend_type);
                }
                urlString = "https://web1.helpdesk.example/helpdesk-api/api/login/validateLogin";
            }
            else
            {
                if (iVerfy == VERIFY)
                {
                    sPostData = CommunicatorObj.GetAESGCMEncryptionForSSO(sMacID, sUserName, sPassword, sMsgID, VERIFY_REQUEST, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, String.Empty);
                }
                else if (iVerfy == RESEND)
                {
                    sPostData = CommunicatorObj.GetAESGCMEncryptionForSSO(sMacID, sUserName, sPassword, sMsgID, RESEND_REQUEST, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, sResend_type);
                }
                urlString = "https://web1.helpdesk.example/helpdesk-api/api/login/v1/twofa";
            }
            #endregion
            try
            {
                // Only the length of the body is logged, so the encrypted body built from the
                // password does not reach the log.
                RPCSuiteLog.WriteLogFile("Post Data length: " + (sPostData ?? String.Empty).Length);
                RPCSuiteLog.WriteLogFile("urlString: " + urlString);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlString);
                request.Timeout = HTTPTIMEOUT;
                request.Method = "POST";
                // The default proxy of the request gets the proxy name and password from the
                // constructor as its credentials.
                IWebProxy proxy = request.Proxy;
                proxy.Credentials = new NetworkCredential(sProxyName, sProxyPassword);
                request.Proxy = proxy;
                // The body is sent as ASCII bytes, and ContentLength is taken from this byte count
                // so that it matches what is written to the request stream.
                Byte[] byteArray = Encoding.ASCII.GetBytes(sPostData);

                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                request.UserAgent = CommunicatorObj.AGENT + App.Version;

                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                // HttpWebRequest.GetResponse throws WebException for error status codes and
                // timeouts, so error replies are handled in the WebException catch rather than
                // here.
                var response = (HttpWebResponse)request.GetResponse();


                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    if (response != null)
                        RPCSuiteLog.WriteLogFile("NO INTERNET: URL status code - " + response.StatusCode);
                    else
                        RPCSuiteLog.WriteLogFile("NO INTERNET: response null");
                    App.sRetun2FA = "NO INTERNET";
                }



                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // The raw reply text is stored in IxvaVan.ThirdParty2FALoginResponse before any
                // parsing.
                IxvaVan.ThirdParty2FALoginResponse = responseString;
                JavaScriptSerializer jsonObj = new JavaScriptSerializer();
                // JavaScriptSerializer turns a JSON object into a Dictionary<string, object>; the
                // casts below rely on the reply body being a JSON object.
                ICollection Items = jsonObj.DeserializeObject(responseString) as ICollection;

                // Get the values from collection
                object outValue = new object();
                String strstatus = String.Empty;
                if (((Dictionary<string, object>)Items).TryGetValue("status", out outValue))
                {
                    strstatus = outValue.ToString();
                }

                if("OK" == strstatus)
                {
                    if (iVerfy == VERIFY)
                    {
                        String strMessage = String.Empty;
                        // On a successful verify, the message field holds a second JSON document,
                        // which is parsed again into Items.
                        if (((Dictionary<string, object>)Items).TryGetValue("message", out outValue))
                        {
                            strMessage = outValue.ToString();
                        }
                        if (!string.IsNullOrEmpty(strMessage))
                        {
                            Items = jsonObj.DeserializeObject(strMessage) as ICollection;
                            String sisLegecyUser = "true";
                            try
                            {
                                IniFile iniobj = new IniFile("RPCSettings.ini");
                                // isLegacyUser is saved to RPCSettings.ini under "General
                                // Settings". A JSON false becomes "False" through ToString, which
                                // sets App.NewNewAccount to true. Failures here are only logged,
                                // so the error check below still runs.
                                if (((Dictionary<string, object>)Items).TryGetValue("isLegacyUser", out outValue))
                                {
                                    sisLegecyUser = outValue.ToString();
                                    iniobj.Write("isLegacyUser", sisLegecyUser, "General Settings");
                                    App.NewNewAccount = sisLegecyUser == "False" ? true : false; // NEW NEW USER
                                }
                            }
                            catch (Exception e1)
                            {
                                RPCSuiteLog.WriteLogFile("couldn't get isLegacyUser: " + e1.ToString());
                            }
                            // When the nested document has an error key, its value and the whole
                            // dictionary are handed to App and the window closes. Without that
                            // key, the method falls through to its final return with the dialog
                            // still open.
                            if (((Dictionary<string, object>)Items).TryGetValue("error", out outValue))
                            {
                                App.sRetun2FA = outValue.ToString();
                                App.oReturn2FA = Items;
                                //To capture the incorrect OTP response.
                                Close();
                                return true;
                            }
                        }
                    }
                    else if (iVerfy == RESEND)
                    {
                        String strMessage = String.Empty;
                        if (((Dictionary<string, object>)Items).TryGetValue("message", out outValue))
                        {
                            strMessage = outValue.ToString();
                        }
                        // Only this exact text shows the success message and restarts the
                        // countdown; any other OK message returns true with no visible change.
                        if (strMessage == "Resent the passcode")
                        {
                            DisplayUItext(ObriTo.Properties.strings.Verfi_Code_Sent_Succ, 2);
                        }
                        return true;
                    }
                }
                else if ("UNAUTHORIZED" == strstatus)
                {
                    // An UNAUTHORIZED status in a reply that did not throw is treated as a wrong
                    // code.
                    DisplayUItext(ObriTo.Properties.strings.Enter_valid_code, 1); return false;

                }

            }
            catch (WebException exweb)
            {
                try
                {
                    // WebException.Response is null when no reply arrived, for example after a
                    // timeout. The resulting exception is caught by the outer handler of this
                    // block, which logs it and closes the window.
                    using (Stream stream = exweb.Response.GetResponseStream())
                    {
                        using (StreamReader streamreader = new StreamReader(stream))
                        {
                            string resultstatus = String.Empty;
                            string errormessage = String.Empty;
                            // Failures to read or parse the error body are only logged;
                            // resultstatus then stays empty and the default branch shows the
                            // generic error.
                            try
                            {
                                String user2FADetails = streamreader.ReadToEnd();
                                JavaScriptSerializer jsonObj = new JavaScriptSerializer();
                                ICollection Items = jsonObj.DeserializeObject(user2FADetails) as ICollection;

                                // Get the values from collection
                                object outValue = new object();

                                if (Items != null)
                                {
                                    if (((Dictionary<string, object>)Items).TryGetValue("status", out outValue))
                                    {
                                        resultstatus = outValue.ToString();
                                        RootObject Jsonres = jsonObj.Deserialize<RootObject>(user2FADetails);
                                        // Takes the description of the first entry in errors, or
                                        // null if the list is empty.
                                        errormessage = Jsonres.errors.FirstOrDefault()?.description;
                                    }
                                }
                            }
                            catch (Exception excp1)
                            {
                                RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(2FALogin) " + excp1);
                            }


                            switch (resultstatus)
                            {
                                case "FORBIDDEN":
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI : " + errormessage);
                                    return false;
                                case "UNAUTHORIZED":
                                    // Three exact messages end the dialog, with the message in
                                    // App.sRetun2FA and App.oReturn2FA set to null. Any other
                                    // UNAUTHORIZED message is shown to the user as a wrong code.
                                    if (errormessage == "2FA Status has been changed.")
                                    {
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + errormessage);
                                        App.sRetun2FA = errormessage;
                                        App.oReturn2FA = null;
                                        /// to cancel Authentication UI with invalidate
                                        Close();
                                        return false;
                                    }
                                    if (errormessage == "Canceled User")
                                    {
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + errormessage);
                                        App.sRetun2FA = errormessage;
                                        App.oReturn2FA = null;
                                        /// to cancel Authentication UI with invalidate
                                        Close();
                                        return false;
                                    }
                                    if (errormessage == "Invalid username or password")
                                    {
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + errormessage);
                                        App.sRetun2FA = errormessage;
                                        App.oReturn2FA = null;
                                        /// to cancel Authentication UI with invalidate
                                        Close();
                                        return false;
                                    }

                                    if (error2fa1Dis.Visibility == Visibility.Visible || error2fa2Dis.Visibility == Visibility.Visible)
                                    {
                                        error2fa1Dis.Visibility = Visibility.Hidden;
                                        error2fa2Dis.Visibility = Visibility.Hidden;
                                    }
                                    DisplayUItext(ObriTo.Properties.strings.Enter_valid_code, 1);  
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 2: " + errormessage);
                                    return false;
                                case "INTERNAL_SERVER_ERROR":
                                    DisplayUItext(ObriTo.Properties.strings.Error_Occurred_TryAgain, 1);
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI : " + errormessage);
                                    return false;
                                case "BAD_REQUEST":
                                    
                                    // Only a BAD_REQUEST with exactly this message stops the
                                    // countdown, shows the disabled messages, reports "2FA
                                    // Disabled" and closes the window; any other BAD_REQUEST
                                    // changes nothing and the method returns true.
                                    if ("2FA not enabled for this account" == errormessage)
                                    {
                                        if (FromMinutes_timer2FA != null)
                                        {
                                            FromMinutes_timer2FA.Stop();
                                        }

                                        errorText.Visibility = Visibility.Hidden;
                                        ForgotPasswordButton.Visibility = Visibility.Hidden;
                                        ResendCode_Lable.Visibility = Visibility.Hidden;
                                        error2fa1Dis.Visibility = Visibility.Visible;
                                        error2fa2Dis.Visibility = Visibility.Visible;
                                        ResendNow_Button.IsEnabled = false;
                                        ResendNow_Button.Visibility = Visibility.Hidden;

                                        //UI update
                                        ///2fa is disabled 2FA Disabled
                                        App.sRetun2FA = "2FA Disabled";
                                        Close();
                                    }
                                    break;
                                default:
                                    DisplayUItext(ObriTo.Properties.strings.Error_Occurred_TryAgain, 1);
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI default case : " + errormessage);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log line records the action code, 1 for verify and 2 for resend.
                    RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler : " + iVerfy + " Exception " + ex);
                    // we can close the 2fa ui in case of any exceptions
                    Close();
                }
            }

            catch (Exception)
            {
            }
            

            // Also reached when the outer empty catch absorbs an exception that is not a
            // WebException.
            return true;
        }
        

        /// <summary>
        /// on mouse enter window changes it to pointer mouse icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void xToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover feedback is skipped while the window's cursor is Wait; otherwise the hand
            // cursor is forced through Mouse.OverrideCursor until the matching MouseLeave clears
            // it.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        //window move
        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by pressing the left button on any area that
            // raises this event.
            DragMove();
        }

        /// <summary>
        /// on mouse leave hand mouse pointer changes the original mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void xToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                // Setting OverrideCursor to null returns control of the cursor to the elements
                // under the mouse.
                Mouse.OverrideCursor = null;
            }
        }

        void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            // Keyboard focus on the close item shows its hover image, and LostFocus restores the
            // normal one.
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        void helpToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            // The help icon switches to its hover image together with the hand cursor, and
            // MouseLeave switches both back.
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/helpicon@1x_MouseHover.png", UriKind.Relative));
        }

        void helpToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/helpicon@1x.png", UriKind.Relative));
        }

        void helpToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
            // Focus uses a separate help.png image and clears any forced cursor.
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/help.png", UriKind.Relative));
        }

        void helpToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/helpicon@1x.png", UriKind.Relative));
        }

        void menu2_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        void menu2_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        void VerifyButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        void VerifyButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        void CancelButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        void CancelButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        void ResendNow_Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The button background turns a lighter red on hover and a darker red on leave. The
            // as-cast expects the sender to be a Label.
            Color red = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#fb6666");
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                (sender as System.Windows.Controls.Label).Background = new System.Windows.Media.SolidColorBrush(red);
            }
        }

        void ResendNow_Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Color red = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#ce4a4a");
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
                (sender as System.Windows.Controls.Label).Background = new System.Windows.Media.SolidColorBrush(red);
            }
        }

        void ResendCodeButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The resend label text turns a darker blue on hover and a lighter blue on leave,
            // again expecting a Label sender.
            Color ResendCodeBlue = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#145F8E");
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
                (sender as System.Windows.Controls.Label).Foreground = new System.Windows.Media.SolidColorBrush(ResendCodeBlue);
            }
        }

        void ResendCodeButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Color ResendCodeBlue = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#358db3");
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
                (sender as System.Windows.Controls.Label).Foreground = new System.Windows.Media.SolidColorBrush(ResendCodeBlue);
            }
        }

        void otp2fav_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a URL opens HelpTool_Link through the shell, normally in the
            // default browser.
            Process.Start(HelpTool_Link);
        }

        void xToolStripMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
        }

        void Paste_Click(object sender, RoutedEventArgs e)
        {
            // Paste happens only when the clipboard holds text; the Tag prompt is cleared first so
            // it disappears once the pasted code is in the box.
            if (System.Windows.Clipboard.ContainsText())
            {
                otp2fav.Tag = "";
                otp2fav.Paste();
            }
        }

        void contextMenu2faShow(object sender, RoutedEventArgs e)
        {
            if (otp2fav.Password == "")
            {

            }
            else if (System.Windows.Clipboard.ContainsText() == true)
            {
                
            }
        }

        bool ctrlPress = false;
        void otp2fav_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ignore the delete key for the label purpose
            if (e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Back)
            {
                // The length is checked before the key is applied, so deleting the last remaining
                // character puts the Enter_Code prompt back in Tag.
                if (otp2fav.Password.Length <= 1)
                {
                    otp2fav.Tag = ObriTo.Properties.strings.Enter_Code;
                }
            }
            else
            {
                // Space is swallowed here, before it can reach the passcode box.
                if (e.Key == System.Windows.Input.Key.Space)
                {
                    e.Handled = true;
                    return;
                }
                else if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
                {
                    // A Ctrl key-down followed directly by V clears the prompt, as a paste; any
                    // other key resets ctrlPress, so the V must come right after Ctrl.
                    ctrlPress = true;
                }
                else if (ctrlPress && (e.Key == System.Windows.Input.Key.V))
                {
                    otp2fav.Tag = "";
                    ctrlPress = false;
                }
                else ctrlPress = false;
            }
        }
        void otp2fa_previewtextinput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Typed text passes when it contains at least one digit. For example, "5" goes through
            // and clears the prompt, while "a" is marked handled and dropped.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[0-9]+");  //if only numeric
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
                return;
            }
            otp2fav.Tag = "";
            
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }
        void Window_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
