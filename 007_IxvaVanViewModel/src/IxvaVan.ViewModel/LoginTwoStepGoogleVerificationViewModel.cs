using IxvaVan.Common;
using ObriTo.Model;
using ObriTo.Service;
using IxvaVan.Wrapper;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Handle all logic in Sign In view for the application.
    /// </summary>
    public class LoginTwoStepGoogleVerificationViewModel : LoginTwoStepVerificationViewModel
    {
        #region ctor

        /// <summary>
        /// Adds no behavior. GetTypes gives "google" only when the wrapper's IsGoogle flag is set.
        /// </summary>
        public LoginTwoStepGoogleVerificationViewModel(LoginTwoStepWrapper wrapper, Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate loginCallback) : base(wrapper, redirectUICallback, loginCallback)
        {
        }
        #endregion
    }
}
