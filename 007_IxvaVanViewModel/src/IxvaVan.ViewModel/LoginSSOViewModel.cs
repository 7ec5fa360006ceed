/*
 * Runs the SSO sign-in. It requests an SSO token for the entered email, records the account,
 * starts the login check and opens the token page in the browser. checkSsoLoginStatus awaits the
 * server's answer and routes by response type. LOGIN_NOW completes the login through
 * OnSuccessLogin. Email, phone and Google 2FA redirect to the two-step views with a filled
 * wrapper. A trusted-device request only raises IsTrustedLogin. Failures end up in ErrorMessage.
 */
using CalvaBex.Common;
using IxvaVan.Common;
using ObriTo.Model;
using ObriTo.Service;
using IxvaVan.Wrapper;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Handle all logic in Sign In view for the application.
/// </summary>
namespace IxvaVan.ViewModel
{
    public class LoginSSOViewModel : LoginBaseViewModel
    {
        #region Properties
        public LoginWrapper Model { get; set; }

        public DelegateCommand GoBackCommand { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Creates the view for Login.
        /// </summary>
        public LoginSSOViewModel(Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate loginCallback) : base(redirectUICallback, loginCallback)
        {
            // Creates the base commands, GoBackCommand and a fresh LoginWrapper; the base
            // constructor has already loaded the cached accounts.
            RegisterEvents(true);
        }
        #endregion
        #region Methods

        public override void RegisterEvents(bool isRegister)
        {
            base.RegisterEvents(isRegister);

            if (isRegister)
            {
                GoBackCommand = new DelegateCommand(x => { OnGoBackClicked(x); });
                Model = new LoginWrapper();
            }
            else
            {
                GoBackCommand = null;
                Model = null;
            }
        }

        /// <summary>
        /// Executes when Login button is clicked in Login view.
        /// </summary>
        /// <param name="param"></param>
        public override void OnLoginClicked(object param)
        {
            // Runs the token request on a worker thread, so the property setters in DoLogin are
            // called off the UI thread.
            Task.Run(DoLogin);
        }

        /// <summary>
        /// Executes when Login button is clicked in Login view.
        /// </summary>
        private async Task DoLogin()
        {

            // Clears any previous error before validating.
            ErrorMessage = string.Empty;

            // A blank or whitespace email makes no call and shows the EnterCredentials message.
            if (!(string.IsNullOrWhiteSpace(Model.EmailAddress)))
            {
                ShowWaitStatus = true;
                SsoTokenInput tokenInput = new SsoTokenInput();
                tokenInput.Email = Model.EmailAddress;
                CancellationToken _loginCancellationToken = GetCancellationToken();
                try
                {
                    BaseResponse response = await CommunicationManager.Instance.SsoGetTokenAsync(tokenInput, _loginCancellationToken);
                    if (response != null && response.IsSuccess())
                    {
                        // Stored globally so that OnSuccessLogin can later read remember-me and
                        // the email from Common.Global.LoginDetails.
                        Common.Global.LoginDetails = Model;
                        SetUserCache(Common.Global.LoginDetails);
                        SsoDirectResponse ssoTokenResponse = (response as SuccessResponse).GetResponse<SsoDirectResponse>();
                        // Not awaited: the async void method returns at its first await, so the
                        // browser page opens while the SSO login call is still pending.
                        checkSsoLoginStatus(ssoTokenResponse.SsoToken);
                        // ShowWaitStatus stays true on this path; activateWindow clears it once
                        // the login call returns.
                        System.Diagnostics.Process.Start("https://sso.vendor.example/rpcnew/sso/token/" + ssoTokenResponse.SsoToken);
                    }
                    else
                    {
                        string resultMessage = (response as ErrorResponse).GetErrorDescription();
                        ErrorMessage = SetErrorMessage(resultMessage);
                        ShowWaitStatus = false;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Exception in sso/token api call: " + ex.Message);
                    // The exception text goes through SetErrorMessage, so known codes become
                    // localized messages.
                    ErrorMessage = SetErrorMessage(ex.Message);
                    ShowWaitStatus = false;
                }
            }
            else
            {
                ErrorMessage = ResourceLoader.Instance.LoadString("EnterCredentials");
            }

        }

        private async void checkSsoLoginStatus(string token)
        {
            SsoLoginInput ssoLoginInput = new SsoLoginInput();
            ssoLoginInput.UserName = Model.EmailAddress;
            ssoLoginInput.SsoToken = token;

            CancellationToken _loginCancellationToken = GetCancellationToken();
            try
            {
                BaseResponse response = await CommunicationManager.Instance.SsoLoginsync(ssoLoginInput, _loginCancellationToken);
                // Runs whatever the outcome. It clears the wait indicator and restores and focuses
                // the main window on the UI thread.
                activateWindow();
                if (response != null && response.IsSuccess())
                {
                    SuccessResponse successResponse = response as SuccessResponse;
                    ResponseType type = successResponse.GetResponseType();
                    // Any success type not listed below leaves the view unchanged.
                    if (type == ResponseType.LOGIN_NOW)
                    {
                        OnSuccessLogin(successResponse);
                    }
                    else if (type == ResponseType.LOGIN_2FA_EMAIL || type == ResponseType.LOGIN_2FA_PHONE)
                    {
                        Sso2FAEnabledResponse twoFAEnabledResponse = successResponse.GetResponse<Sso2FAEnabledResponse>();
                        // The mobile flag is true only for LOGIN_2FA_PHONE, which makes the
                        // two-step view show the masked phone and send "sms".
                        LoginTwoStepWrapper wrapper = setLoginTwoStepWrapper(type == ResponseType.LOGIN_2FA_PHONE, twoFAEnabledResponse);
                        CallRedirectUI(Common.ViewType.LoginSSO2Step, wrapper);
                    }
                    else if (type == ResponseType.LOGIN_2FA_GOOGLE)
                    {
                        Sso2FAEnabledResponse twoFAEnabledResponse = successResponse.GetResponse<Sso2FAEnabledResponse>();
                        // Google uses isMobile false with IsGoogle true, so GetTypes in the
                        // two-step view returns "google".
                        LoginTwoStepWrapper wrapper = setLoginTwoStepWrapper(false, twoFAEnabledResponse);
                        wrapper.IsGoogle = true;
                        CallRedirectUI(Common.ViewType.LoginSSO2StepGoogle, wrapper);
                    }
                    else if (type == ResponseType.TRUSTEDDEVICE_REQUEST)
                    {
                        // No redirect here; only the bound flag changes.
                        IsTrustedLogin = true;
                    }
                }
                else
                {
                    ErrorResponse errorResponse = response as ErrorResponse;
                    if (errorResponse != null)
                    {
                        // Unlike DoLogin, the server description is shown as is, without
                        // SetErrorMessage.
                        ErrorMessage = errorResponse.GetErrorDescription();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in sso/token api call: " + ex.Message);
                activateWindow();
                ErrorMessage = SetErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Copies the entered email and password and takes the masked contacts and AppPassword from
        /// the response; the SSO two-step requests later send that AppPassword.
        /// </summary>
        private LoginTwoStepWrapper setLoginTwoStepWrapper(bool isMobile, Sso2FAEnabledResponse twoFAResponse)
        {
            LoginTwoStepWrapper wrapper = new LoginTwoStepWrapper()
            {
                EmailAddress = Model.EmailAddress,
                EmailAddressMasked = twoFAResponse.MaskEmail,
                Password = Model.Password,
                IsMobile = isMobile,
                MobileNoMasked = twoFAResponse.MaskPhone,
                AppPassword = twoFAResponse.AppPassword
            };
            return wrapper;
        }

        private void activateWindow()
        {
            // BeginInvoke is used because this runs on an await continuation that may not be the
            // UI thread, and WPF windows must be touched on their dispatcher.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                  {
                      ShowWaitStatus = false;
                      System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                      System.Windows.Application.Current.MainWindow.Activate();
                  }));
        }

        /// <summary>
        /// Go to login view
        /// </summary>
        /// <param name="param">object param</param>
        private void OnGoBackClicked(object param)
        {
            // Back to the plain Login view.
            CallRedirectUI(Common.ViewType.Login, null);
        }

        public override void SetCachedUser(string emailAddress)
        {
            // Filling the email from the suggestion and then hiding the popup; the base no-op hook
            // is replaced here.
            Model.EmailAddress = emailAddress;
            ShowEmailAddressPopup = false;
        } 
        #endregion
    }
}
