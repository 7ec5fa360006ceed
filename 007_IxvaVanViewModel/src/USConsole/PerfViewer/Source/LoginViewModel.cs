/*
 * Drives the email-and-password sign-in screen. RegisterEvents builds the commands and a fresh
 * LoginWrapper, then any credentials kept in Global.LoginDetails are copied in. A login click
 * validates the wrapper, runs the login call on a worker task and branches on the type of success
 * response. A direct success goes to the base success handler, the two-step variants redirect to a
 * verification view with a LoginTwoStepWrapper, and a trusted-device reply only raises a flag.
 * Failures and validation errors end up in ErrorMessage, and ShowWaitStatus is set around the
 * server call.
 */
using CalvaBex.Common;
using IxvaVan.Common;
using IxvaVan.Wrapper;
using ObriTo.Model;
using ObriTo.Service;
using System;
using System.Threading.Tasks;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Handles Login UI View model
    /// 
    /// </summary>
    public class LoginViewModel : LoginBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Main model for the View
        /// Holds Login Details
        /// Provides methods for UI validations
        /// </summary>
        public LoginWrapper Model { get; set; }

        /// <summary>
        /// Hide or show passord in the password text box.
        /// </summary>
        public DelegateCommand PasswordShowHideCommand { get; set; }

        public DelegateCommand SSOLoginRedirectCommand { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// The two delegates go to the base class. RegisterEvents must run before
        /// setLoginFromCache, because setLoginFromCache writes into Model, which only exists once
        /// RegisterEvents(true) has created it.
        /// </summary>
        public LoginViewModel(Common.Delegates.RedirectUIDelegate redirectUICallback,
                                           Common.Delegates.NotifyDelegate loginCallback)
            : base(redirectUICallback, loginCallback)
        {
            RegisterEvents(true);
            setLoginFromCache();
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Register UI events
        /// </summary>
        /// <param name="isRegister"></param>
        public override void RegisterEvents(bool isRegister)
        {
            // Base registration runs first in both directions, so the base commands exist before
            // the local ones are added and are released along with them on unregister.
            base.RegisterEvents(isRegister);
            if (isRegister)
            {

                PasswordShowHideCommand = new DelegateCommand(x => OnPasswordShowHideClicked(x));

                SSOLoginRedirectCommand = new DelegateCommand(x => OnSSOLoginRedirectClicked(x));
                // A new wrapper is created on every registration, so the screen starts empty until
                // setLoginFromCache fills it.
                Model = new LoginWrapper();
            }
            else
            {
                Model = null;
                PasswordShowHideCommand = null;
                SSOLoginRedirectCommand = null;
            }
        }

        private void setLoginFromCache()
        {
            // Global.LoginDetails is set after a successful login in DoLogin, so a login screen
            // rebuilt later in the session comes up with the last used email and password.
            if (Global.LoginDetails != null)
            {
                this.Model.EmailAddress = Global.LoginDetails.EmailAddress;
                this.Model.Password = Global.LoginDetails.Password; 
            }
        }

        private void OnSSOLoginRedirectClicked(object x)
        {
            CallRedirectUI(ViewType.LoginSSO);
        }

        /// <summary>
        /// Validate the Model and call API to do Login
        /// </summary>
        /// <param name="param"></param>
        public override void OnLoginClicked(object param)
        {
           // The login runs on a thread-pool task so the UI thread is not held during the network
           // call; the returned task is not awaited.
           Task.Run(() => DoLogin());
        }
        private async Task DoLogin()
        {
            // Cleared first so that an error from an earlier attempt does not stay on screen
            // during a new try.
            ErrorMessage = string.Empty;
            if (this.Model.IsValid())
            {
                ShowWaitStatus = true;
                LoginInput loginInput = this.Model.GetModel();
                var cancToken = GetCancellationToken();
                try
                {
                    var response = await CommunicationManager.Instance.LoginAsync(loginInput, cancToken);
                    // Only this branch treats the response as a SuccessResponse; any other
                    // outcome, including a null response, goes to the error branch.
                    if (response != null && response.IsSuccess())
                    {
                        // Stores the wrapper object itself, which setLoginFromCache reads back the
                        // next time a LoginViewModel is built.
                        Global.LoginDetails = Model;
                        var successResponse = response as SuccessResponse;
                        if (successResponse.GetResponseType() == ResponseType.Login)
                        {
                            var userIpLocData = successResponse.GetResponse<LoginDirectResponse>();
                            OnSuccessLogin(successResponse);
                        }
                        else if (successResponse.GetResponseType() == ResponseType.Login2FASecurityCode || successResponse.GetResponseType() == ResponseType.Login2FAEmailCode)
                        {
                            var userIpLocData = successResponse.GetResponse<Login2FAResponse>();
                            // The security-code reply gives IsMobile true and the email-code reply
                            // gives false, so the verification view can tell which masked target
                            // applies.
                            var wrapper = setLoginTwoStepWrapper((successResponse.GetResponseType() == ResponseType.Login2FASecurityCode),userIpLocData);

                            CallRedirectUI(ViewType.Login2Step, wrapper);
                        }
                        else if (successResponse.GetResponseType() == ResponseType.Login2FAGoogleCode)
                        {
                            var userIpLocData = successResponse.GetResponse<Login2FAResponse>();
                            // The Google path always passes IsMobile false, marks the wrapper with
                            // IsGoogle and opens its own view type.
                            var wrapper = setLoginTwoStepWrapper(false, userIpLocData);
                            wrapper.IsGoogle = true;
                            CallRedirectUI(ViewType.Login2StepGoogle, wrapper);
                        }
                        else if (successResponse.GetResponseType() == ResponseType.LoginTrustedDevice)
                        {
                            // A trusted-device reply redirects nowhere here; it only sets this
                            // flag.
                            IsTrustedLogin = true;
                        }
                    }
                    else
                    {
                        var errorData = response as ErrorResponse;
                        var description = errorData.GetErrorDescription();
                        ErrorMessage = SetErrorMessage(description);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Exception in validateLogin api call: " + ex.Message);
                }
                // Runs both after a completed call and after a logged exception, so the wait
                // indicator is cleared either way.
                ShowWaitStatus = false;
            }
            else
            {
                // Validation failed, so no server call is made and the wrapper's own message is
                // shown.
                ErrorMessage = this.Model.ErrorMessage;
            }
        }

        private LoginTwoStepWrapper setLoginTwoStepWrapper(bool isMobile, Login2FAResponse twoFAResponse)
        {
            // The plain email and password are carried forward so the verification step can send
            // them again; only the masked email and phone come from the server reply.
            return new LoginTwoStepWrapper
            {
                EmailAddress = Model.EmailAddress,
                EmailAddressMasked = twoFAResponse.MaskEmail,
                Password = Model.Password,
                IsMobile = isMobile,
                MobileNoMasked = twoFAResponse.MaskPhone
            };
        }

        /// <summary>
        /// Show or Hide Password in the Text box on click of eye button
        /// </summary>
        /// <param name="param"></param>
        private void OnPasswordShowHideClicked(object param)
        {
            this.IsShowPassword = !this.IsShowPassword;
        }

        private bool isShowPassword;
        /// <summary>
        /// Property to inidicated whether to show or hide password
        /// </summary>
        public bool IsShowPassword
        {
            get { return isShowPassword; }
            set
            {
                isShowPassword = value;
                OnPropertyChanged("IsShowPassword");
            }
        }

        /// <summary>
        /// Fills in the email chosen from the cached-users popup, closes the popup and moves focus
        /// to the password box so the user can type straight away.
        /// </summary>
        public override void SetCachedUser(string emailAdrress)
        {
            this.Model.EmailAddress = emailAdrress;
            ShowEmailAddressPopup = false;
            IsPasswordBoxFocus = true;
        }

        #endregion
    }
}
