/*
 * Two-step verification for accounts that signed in through SSO. Both the resend and the verify
 * requests authenticate with the AppPassword from the SSO response instead of a user password. The
 * base class runs the timers and commands and calls these overrides. Cancelling returns to the SSO
 * login view rather than the plain one.
 */
using IxvaVan.Common;
using ObriTo.Model;
using ObriTo.Service;
using IxvaVan.Wrapper;
using System;
using System.Threading.Tasks;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Handle all logic in Sign In view for the application.
    /// </summary>
    public class LoginSSOTwoStepVerificationViewModel : LoginTwoStepVerificationBaseViewModel
    {
        #region ctor

        public LoginSSOTwoStepVerificationViewModel(LoginTwoStepWrapper wrapper, Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate loginCallback) : base(wrapper, redirectUICallback, loginCallback)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Executes when Cancel button is clicked in Login view.
        /// </summary>
        /// <param name="x"></param>
        public override void OnCancelClicked(object x)
        {
            // Goes back to LoginSSO so the user restarts the SSO flow rather than the password
            // login.
            CallRedirectUI(Common.ViewType.LoginSSO, null);
        }

        public override async Task<BaseResponse> OnResending()
        {
            SsoResend2FAPasscodeInput serverResend2FAPasscodeInput = new SsoResend2FAPasscodeInput();
            var _loginCancellationToken = GetCancellationToken();
            serverResend2FAPasscodeInput.UserName = Model.EmailAddress;
            // AppPassword comes from the SSO 2FA response through setLoginTwoStepWrapper.
            serverResend2FAPasscodeInput.AppPassword = Model.AppPassword;
            // GetTypes picks sms, google or email from the wrapper flags.
            serverResend2FAPasscodeInput.ResendType = GetTypes();
            return await CommunicationManager.Instance.SsoResend2FAPasscodeAsync(serverResend2FAPasscodeInput, _loginCancellationToken);
        }

        public override async Task<BaseResponse> OnLogin(bool isResendEmail)
        {
            SsoVerify2FAPasscodeInput serverVerify2FAPasscodeInput = new SsoVerify2FAPasscodeInput();
            serverVerify2FAPasscodeInput.UserName = Model.EmailAddress;
            serverVerify2FAPasscodeInput.TwoFALoginType = GetTypes();
            serverVerify2FAPasscodeInput.Passcode = Model.PassCode;
            serverVerify2FAPasscodeInput.AppPassword = Model.AppPassword;

            // After an email resend, the base passes true here and the login type sent becomes
            // "sms", whatever GetTypes returned above.
            if (isResendEmail)
            {
                serverVerify2FAPasscodeInput.TwoFALoginType = "sms";
            }


            var _loginCancellationToken = GetCancellationToken();
            return await CommunicationManager.Instance.SsoVerify2FAPasscodeAsync(serverVerify2FAPasscodeInput, _loginCancellationToken);
        }
        #endregion
    }
}
