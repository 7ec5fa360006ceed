/*
 * Two-step verification for password logins: both the resend and the verify requests carry the
 * user name and password from the first step together with the delivery type. The base class
 * drives timers and commands and awaits these overrides. Cancel returns to the plain Login view.
 */
using IxvaVan.Common;
using ObriTo.Model;
using ObriTo.Service;
using IxvaVan.Wrapper;
using System;
using System.Threading.Tasks;

namespace IxvaVan.ViewModel
{
    public class LoginTwoStepVerificationViewModel : LoginTwoStepVerificationBaseViewModel
    {
        public LoginTwoStepVerificationViewModel(LoginTwoStepWrapper wrapper, Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate loginCallback) : base(wrapper, redirectUICallback, loginCallback)
        {
        }

        public override void OnCancelClicked(object x)
        {
            CallRedirectUI(Common.ViewType.Login, null);
        }

        public override async Task<BaseResponse> OnResending()
        {
            Resend2FAPasscodeInput serverResend2FAPasscodeInput = new Resend2FAPasscodeInput();
            var _loginCancellationToken = GetCancellationToken();
            serverResend2FAPasscodeInput.UserName = Model.EmailAddress;
            serverResend2FAPasscodeInput.Password = Model.Password;
            // Follows the wrapper flags, so after an email resend this asks for email delivery.
            serverResend2FAPasscodeInput.ResendType = GetTypes();
            return await CommunicationManager.Instance.Resend2FAPasscodeAsync(serverResend2FAPasscodeInput, _loginCancellationToken);
        }

        public override async Task<BaseResponse> OnLogin(bool isResendEmail)
        {
            Verify2FAPasscodeInput serverVerify2FAPasscodeInput = new Verify2FAPasscodeInput();
            serverVerify2FAPasscodeInput.UserName = Model.EmailAddress;
            serverVerify2FAPasscodeInput.Password = Model.Password;
            serverVerify2FAPasscodeInput.TwoFALoginType = GetTypes();
            serverVerify2FAPasscodeInput.Passcode = Model.PassCode;
            // After an email resend the verify type is replaced with "sms", overriding GetTypes
            // above.
            if (isResendEmail)
            {
                serverVerify2FAPasscodeInput.TwoFALoginType = "sms";
            }

            var _loginCancellationToken = GetCancellationToken();
            return await CommunicationManager.Instance.Verify2FAPasscodeAsync(serverVerify2FAPasscodeInput, _loginCancellationToken);
        }
    }
}
