/*
 * Shared logic for the two-step verification screens. It holds the wrapper from the first login
 * step and builds the title and masked destination from it. A one-second DispatcherTimer counts
 * down a five-minute code lifetime. A Resend command calls the OnResending hook, clears the
 * passcode, restarts the countdown and keeps IsResending true for five seconds. Login validates
 * the passcode and calls the OnLogin hook, which derived classes fill with the real request.
 * Unregistering stops both timers.
 */
using IxvaVan.Common;
using ObriTo.Model;
using IxvaVan.Wrapper;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Handle all logic in Sign In view for the application.
    /// </summary>
    public class LoginTwoStepVerificationBaseViewModel : LoginBaseViewModel
    {
        #region Properties
        public LoginTwoStepWrapper Model { get; set; }
        private string twoStepVerificationTitle;
        private string verificationCodeExpireTime;
        private bool isTimeExpired;
        private bool isResending;
        private bool isResendEmail;
        /// <summary>
        /// Holds the masked phone or email that the code was sent to, with a leading space.
        /// </summary>
        private string maskedMobileorEmailAddress;
        private bool userShouldEditValueNow;
        /// <summary>
        /// Both timers are created inside Dispatcher callbacks, so they tick on the UI thread.
        /// </summary>
        DispatcherTimer timer;
        DispatcherTimer timerResend;
        /// <summary>
        /// Only the minute and second parts are used; the date is year 1 so the value is a plain
        /// 00:05:00 duration.
        /// </summary>
        private DateTime timeTotal = new DateTime(1, 1, 1, 0, 5, 0);

        public DelegateCommand ResendCommand { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates the view for Login.
        /// </summary>
        public LoginTwoStepVerificationBaseViewModel(LoginTwoStepWrapper wrapper, Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate loginCallback) : base(redirectUICallback, loginCallback)
        {
            // Starts the countdown before Model is assigned; that works because timer setup does
            // not read Model, while setInitialData does.
            RegisterEvents(true);
            Model = wrapper;
            setInitialData();
        }

        #endregion
        #region Methods
        private void setInitialData()
        {
            // The leading space separates the label from the EnterTheVerificationCode text.
            string submit = " ";
            submit += Model.IsMobile ? ResourceLoader.Instance.LoadString("MobileNumber") : ResourceLoader.Instance.LoadString("EmailAddressSmallCase");
            TwoStepVerificationTitle = ResourceLoader.Instance.LoadString("EnterTheVerificationCode") + submit;
            MaskedMobileorEmailAddress = " " + (Model.IsMobile ? Model.MobileNoMasked : Model.EmailAddressMasked);
        }

        public override void RegisterEvents(bool isRegister)
        {
            base.RegisterEvents(isRegister);

            if (isRegister)
            {
                ResendCommand = new DelegateCommand(x => { OnResendClicked(x); });
                // Only the countdown starts here; the resend timer is created on the first resend.
                initializeTimer(true);
            }
            else
            {
                ResendCommand = null;
                initializeTimer(false);
                // Unregistering stops both timers.
                initializeResendTimer(false);
            }
        }

        /// <summary>
        /// Executes when Resend button is clicked in Login view.
        /// </summary>
        private async void OnResendClicked(object param)
        {
            UserShouldEditValueNow = false;

            // Choosing "email" switches delivery for the rest of this view's life: isResendEmail
            // stays true and the title is rebuilt for the email address.
            if (param.ToString() == "email")
            {
                isResendEmail = true;
                Model.IsMobile = false;
                setInitialData();
            }

            IsResending = true;
            // resetDetails runs whatever the resend response is.
            await OnResending();

            resetDetails();
        }

        private void resetDetails()
        {
            // Clears the old passcode, re-enables editing, restarts the five-minute countdown and
            // starts the five-second resend lock.
            Model.PassCode = string.Empty;
            UserShouldEditValueNow = true;
            resetTimer();
            initializeResendTimer(true);
        }

        public virtual async Task<BaseResponse> OnResending()
        {
            // Default hooks return an empty BaseResponse; derived classes send the real requests.
            return await Task.FromResult(new BaseResponse());
        }

        public virtual async Task<BaseResponse> OnLogin(bool isResendEmail)
        {
            return await Task.FromResult(new BaseResponse());
        }

        private void initializeTimer(bool isInitialize)
        {
            // The body runs later on the UI dispatcher, so timer may still be null right after
            // this call returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isInitialize)
                {
                    timer = new DispatcherTimer();
                    timer.Tick += new EventHandler(dispatcherTimer_Tick);
                    timer.Interval = TimeSpan.FromSeconds(1);
                }
                // Enabling starts ticking; disabling runs before the teardown below.
                timer.IsEnabled = isInitialize;

                if (!isInitialize)
                {
                    timer.Stop();
                    timer.Tick -= new EventHandler(dispatcherTimer_Tick);
                    timer = null;
                }
            }));
        }

        private void initializeResendTimer(bool isInitialize)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isInitialize)
                {
                    // The resend timer is reused across resends; it is only created when none
                    // exists.
                    if (timerResend == null)
                    {
                        timerResend = new DispatcherTimer();
                        timerResend.Tick += new EventHandler(dispatcherResendTimer_Tick);
                        timerResend.Interval = TimeSpan.FromSeconds(5);
                    }
                    timerResend.IsEnabled = isInitialize;
                }

                if (!isInitialize && timerResend != null)
                {
                    timerResend.IsEnabled = isInitialize;
                    timerResend.Stop();
                    timerResend.Tick -= new EventHandler(dispatcherResendTimer_Tick);
                    timerResend = null;
                }
            }));
        }

        private void dispatcherResendTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the first tick, five seconds after start, ends the resend lock and
            // disables the timer.
            IsResending = false;
            timerResend.IsEnabled = false;
        }

        private void resetTimer()
        {
            // Disabling and re-enabling restarts the one-second interval and the 00:05:00 total.
            timer.IsEnabled = false;
            timeTotal = new DateTime(1, 1, 1, 0, 5, 0);
            timer.IsEnabled = true;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Trace: the first tick moves 00:05:00 to 00:04:59 and shows " 04:59 ". The minute is
            // always a single digit here, hence the fixed " 0" prefix. After 300 ticks it reaches
            // 0:00, sets IsTimeExpired and stops.
            timeTotal = timeTotal.AddSeconds(-1);
            VerificationCodeExpireTime = " 0" + timeTotal.Minute.ToString() + ":" + timeTotal.Second.ToString("00") + " ";
            IsTimeExpired = timeTotal.Minute == 0 && timeTotal.Second == 0;
            if (IsTimeExpired)
            {
                // No further ticks, so the display stays at 00:00 until resetTimer.
                timer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Executes when Login button is clicked in Login view.
        /// </summary>
        /// <param name="param"></param>
        public override void OnLoginClicked(object param)
        {
            // Runs DoLogin on a worker thread.
            Task.Run(DoLogin);
        }

        /// <summary>
        /// Executes when Login button is clicked in Login view.
        /// </summary>
        private async Task DoLogin()
        {
            ErrorMessage = string.Empty;

            // A blank passcode makes no call and shows the EnterValidVerificationCode message.
            if (!(string.IsNullOrWhiteSpace(Model.PassCode)))
            {
                ShowWaitStatus = true;
                var response = await OnLogin(isResendEmail);

                if (response != null && response.IsSuccess())
                {
                    SuccessResponse res = response as SuccessResponse;
                    OnSuccessLogin(res);
                }
                else
                {
                    // Any failure, including a null response, shows the same message; the server's
                    // own error text is not shown.
                    ErrorMessage = ResourceLoader.Instance.LoadString("EnterValidVerificationCode");
                }
                // Cleared on both the success and failure paths.
                ShowWaitStatus = false;
            }
            else
            {
                ErrorMessage = ResourceLoader.Instance.LoadString("EnterValidVerificationCode");
            }
        }

        /// <summary>
        /// Mobile takes priority over Google: IsMobile true gives "sms" even when IsGoogle is set.
        /// </summary>
        public string GetTypes()
        {
            if (Model.IsMobile)
                return "sms";
            else
                return Model.IsGoogle ? "google" : "email";
        }
        #endregion

        #region Properties

        public string TwoStepVerificationTitle
        {
            get
            {
                return twoStepVerificationTitle;
            }
            set
            {
                twoStepVerificationTitle = value;
                OnPropertyChanged("TwoStepVerificationTitle");
            }
        }

        public string VerificationCodeExpireTime
        {
            get
            {
                return verificationCodeExpireTime;
            }
            set
            {
                verificationCodeExpireTime = value;
                OnPropertyChanged("VerificationCodeExpireTime");
            }
        }

        public bool IsTimeExpired
        {
            get
            {
                return isTimeExpired;
            }
            set
            {
                isTimeExpired = value;
                OnPropertyChanged("IsTimeExpired");
            }
        }

        public bool IsResending
        {
            get
            {
                return isResending;
            }
            set
            {
                isResending = value;
                OnPropertyChanged("IsResending");
            }
        }

        public string MaskedMobileorEmailAddress
        {
            get
            {
                return maskedMobileorEmailAddress;
            }
            set
            {
                maskedMobileorEmailAddress = value;
                OnPropertyChanged("MaskedMobileorEmailAddress");
            }
        }

        /// <summary>
        /// False while a resend is in progress and true again after it finishes.
        /// </summary>
        public bool UserShouldEditValueNow
        {
            get
            {
                return userShouldEditValueNow;
            }
            set
            {
                userShouldEditValueNow = value;
                OnPropertyChanged("UserShouldEditValueNow");
            }
        }
        #endregion
    }
}
