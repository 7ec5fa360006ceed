/*
 * Google variant of the SSO two-step view model; it adds no behaviour and takes everything from
 * LoginSSOTwoStepVerificationViewModel.
 */
using IxvaVan.Common;
using IxvaVan.Wrapper;

namespace IxvaVan.ViewModel
{
    public class LoginSSOTwoStepGoogleVerificationViewModel : LoginSSOTwoStepVerificationViewModel
    {
        #region Ctor

        public LoginSSOTwoStepGoogleVerificationViewModel(LoginTwoStepWrapper wrapper, Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate loginCallback) : base(wrapper, redirectUICallback, loginCallback)
        {
        }

        #endregion
    }
}
