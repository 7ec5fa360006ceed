/*
 * Shared base for the login screens. It keeps the stored account emails, filters them as the user
 * types, shows or hides the suggestion popup, wires the common commands and completes a login.
 * Derived views call RegisterEvents(true) to create the commands and subscribe to the global
 * popup-hide action, and call RegisterEvents(false) to release them. Once a server accepts the
 * credentials, a derived view calls OnSuccessLogin. That stores the access token, saves
 * registration data, records the account, switches to the Machines view and then notifies the
 * view. OnLoginClicked and SetCachedUser are empty hooks that derived classes fill in.
 */
using CalvaBex.Common;
using ObriTo.Model;
using ObriTo.Service;
using IxvaVan.Wrapper;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Base class for Login view model
    /// </summary>
    public class LoginBaseViewModel : Common.BaseViewModel
    {
        #region Properties

        public Common.DelegateCommand LoginCommand { get; set; }

        public Common.DelegateCommand SignUpForgotCommand { get; set; }

        public Common.Delegates.NotifyDelegate LoginNotifyDelegate { get; set; }

        /// <summary>
        /// Set by the SSO flow when the server answers with a trusted-device request; exposed
        /// through IsTrustedLogin.
        /// </summary>
        private bool isTrustedLogin;

        public Common.DelegateCommand TrustedDevicesCommand { get; set; }

        public Common.DelegateCommand CancelCommand { get; set; }

        public Common.DelegateCommand CachedUserSelectionCommand { get; set; }

        public Common.DelegateCommand EmailAddressChangeCommand { get; set; }

        private bool showEmailAddressPopup;

        /// <summary>
        /// Unfiltered snapshot of the stored accounts, read once by LoadCachedUsers; setCachedUsers
        /// filters it into CachedUsers. Accounts added later through SetUserCache do not appear
        /// here until it is loaded again.
        /// </summary>
        List<string> CachedUsersTemp;

        private List<string> cachedUsers;

        private bool isPasswordBoxFocus;

        #endregion

        #region Ctor

        /// <summary>
        /// Creates the view for Login.
        /// </summary>
        public LoginBaseViewModel()
            : base()
        { }

        /// <summary>
        /// Creates the view model for Login.
        /// </summary>
        /// <param name="redirectUICallback">
        /// Ui redirection callback function.
        /// </param>
        /// <param name="notifyDelegate">
        /// Notifies the view about a successful login.
        /// </param>
        public LoginBaseViewModel(Common.Delegates.RedirectUIDelegate redirectUICallback,
                              Common.Delegates.NotifyDelegate notifyDelegate)
        {
            RedirectUIDelegate = redirectUICallback;
            LoginNotifyDelegate = notifyDelegate;
            // Loading runs last and fills CachedUsers, then sets ShowEmailAddressPopup, so the
            // popup starts visible whenever any account is stored. The parameterless constructor
            // skips this and leaves CachedUsersTemp null.
            LoadCachedUsers();
        }

        #endregion

        #region Methods

        /// <summary>
        /// True creates every command and false sets them to null. The PopupHideAction subscription
        /// is paired the same way because a static event keeps its subscriber alive until the
        /// handler is removed. Neither constructor calls this, so each derived view has to.
        /// </summary>
        public override void RegisterEvents(bool isRegister)
        {
            base.RegisterEvents(isRegister);

            if (isRegister)
            {
                LoginCommand = new Common.DelegateCommand(x => { OnLoginClicked(x); });
                SignUpForgotCommand = new Common.DelegateCommand(x => { OnSignUpNowForgotClicked(x); });
                TrustedDevicesCommand = new Common.DelegateCommand(x => { OnTrustedDevicesClicked(x); });
                CancelCommand = new Common.DelegateCommand(x => { OnCancelClicked(x); });
                CachedUserSelectionCommand = new Common.DelegateCommand(x => { OnCachedUserSelected(x); });
                EmailAddressChangeCommand = new Common.DelegateCommand(x => { EmailAddressChanged(x); });
                Common.Global.PopupHideAction += OnApplicationDeactivated;
            }
            else
            {
                LoginCommand = null;
                SignUpForgotCommand = null;
                CancelCommand = null;
                TrustedDevicesCommand = null;
                CachedUserSelectionCommand = null;
                EmailAddressChangeCommand = null;
                Common.Global.PopupHideAction -= OnApplicationDeactivated;
            }
        }

        /// <summary>
        /// Handler for Common.Global.PopupHideAction; it closes the email suggestion popup only if
        /// it is open.
        /// </summary>
        private void OnApplicationDeactivated()
        {
            if (ShowEmailAddressPopup)
            {
                ShowEmailAddressPopup = false;
            }
        }

        /// <summary>
        /// Sets the ListBoxItem as textbox value after selection from popup.
        /// </summary>
        /// <param name="param">Lisbox Item object</param>
        private void OnCachedUserSelected(object param)
        {
            // Passes the picked item's text to the SetCachedUser hook, which does nothing in this
            // class. A null item throws on ToString.
            SetCachedUser(param.ToString());
        }

        /// <summary>
        /// Redirects the Trusted Devices details  to www (website)
        /// on clicking the Trusted Devices link.
        /// </summary>
        private void OnTrustedDevicesClicked(object x)
        {
            // Opens the security FAQ page through the shell; the command argument is ignored.
            System.Diagnostics.Process.Start("www.vendor.example/faq_security#sec8");
        }

        /// <summary>
        /// Cancel the login and redirects it to Login Email address
        /// </summary>
        /// <param name="x">object</param>
        public virtual void OnCancelClicked(object x)
        {
            // Returns to the Login view with no payload; the SSO two-step view overrides this to
            // go back to LoginSSO instead.
            CallRedirectUI(Common.ViewType.Login, null);
        }

        /// <summary>
        ///Redirects to the Net website for Sign up / forgot password
        /// </summary>
        /// <param name="param">SignUp/Forgot Command Param</param>
        public void OnSignUpNowForgotClicked(object param)
        {
            // Only the exact lowercase "signup" opens the sign-up page. Every other value,
            // including "SignUp", opens the forgot-password page.
            if (param.ToString() == "signup")
            {
                System.Diagnostics.Process.Start("www.vendor.example/rpcnew/signup");
            }
            else
            {
                System.Diagnostics.Process.Start("www.vendor.example/rpcnew/forgotPassword");
            }
        }

        /// <summary>
        /// Login successfully response to view
        /// </summary>
        /// <param name="loginResponse"></param>
        public void LoginSuccesNotify(object loginResponse)
        {
            // Does nothing when no notify delegate was supplied.
            LoginNotifyDelegate?.Invoke(loginResponse);
        }

        /// <summary>
        /// Finishes a login in a fixed order: token, registration, account cache, view switch, then
        /// the notify callback. The view therefore changes before the caller's delegate runs. The
        /// response must carry a LoginDirectResponse.
        /// </summary>
        public void OnSuccessLogin(SuccessResponse sucResponse)
        {
            LoginDirectResponse loginResponse = sucResponse.GetResponse<LoginDirectResponse>();
            CommunicationManager.Instance.SetAccessToken(loginResponse.AccessToken);
            SaveRegistrationData(setRegistrationData(loginResponse));
            // Reads the account from Common.Global.LoginDetails rather than from the response, so
            // that global has to hold the current login first; the SSO flow sets it in DoLogin.
            SetUserCache(Common.Global.LoginDetails);
            CallRedirectUI(Common.ViewType.Machines, null);
            LoginSuccesNotify(loginResponse);
        }

        /// <summary>
        /// When storage rejects the registration, this shows an error box, returns false and leaves
        /// the valid and remember-me flags untouched.
        /// </summary>
        private bool SaveRegistrationData(RegistrationData registrationData)
        {
            if (!ViewerStorageFactory.DefaultStorage.Register(registrationData))
            {
                MessageBox.Show(ResourceLoader.Instance.LoadString("ErrorSavingRegistrationDetails"),
                    "HelpDesk Performance", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            ViewerStorageFactory.DefaultStorage.SetRegistrationValid(registrationData.isValid());
            // Remember-me also comes from Common.Global.LoginDetails, not from the server
            // response.
            ViewerStorageFactory.DefaultStorage.SetRememberMe(Common.Global.LoginDetails.IsRememberMe);
            return true;
        }

        private RegistrationData setRegistrationData(LoginDirectResponse loginResponse)
        {
            RegistrationData registrationData = new RegistrationData()
            {
                EmailAddress = loginResponse.UserName,
                UserName = loginResponse.ProxyTopic,
                BrokerServer = (System.Environment.GetEnvironmentVariable("HELPDESK_BROKER_SCHEME") == "http" ? "ws" : "wss") + "://" + loginResponse.BrokerServer,
                Token = loginResponse.AccessToken,
                MachineID = SystemUtils.GetMacAddress()
            };
            return registrationData;
        }

        /// <summary>
        /// convert login response to view model error message 
        /// </summary>
        public string SetErrorMessage(string message)
        {
            string errorMessage = string.Empty;
            // Matching is case-insensitive through ToUpper, so "invalid username" maps to the
            // EmailAddressBlank resource. Unknown codes come back unchanged, and a null message
            // throws.
            switch (message.ToUpper())
            {
                case "SSO_USER":
                    errorMessage = ResourceLoader.Instance.LoadString("SSOUserError");
                    break;
                case "NON_SSO_USER":
                    errorMessage = ResourceLoader.Instance.LoadString("SSOUserWarning");
                    break;
                case "INVALID USERNAME":
                    errorMessage = ResourceLoader.Instance.LoadString("EmailAddressBlank");
                    break;
                default:
                    errorMessage = message;
                    break;
            }
            return errorMessage;
        }

        #endregion

        #region Properties
        public bool IsTrustedLogin
        {
            get
            {
                return isTrustedLogin;
            }
            set
            {
                isTrustedLogin = value;
                OnPropertyChanged("IsTrustedLogin");
            }
        }

        private void LoadCachedUsers()
        {
            // Snapshot taken once; later filtering never reads storage again.
            CachedUsersTemp = ViewerStorageFactory.DefaultStorage.GetAccounts();
            setCachedUsers(string.Empty);
        }

        private void setCachedUsers(string emailAddress)
        {
            List<string> cachedUsers = new List<string>();
            // Builds a new list on each call so the binding receives a new reference. A blank
            // filter keeps every account; otherwise a case-insensitive prefix match applies. With
            // alpha1 and beta2 stored, typing "A" leaves only alpha1.
            CachedUsersTemp.ForEach(x =>
            {
                if (string.IsNullOrWhiteSpace(emailAddress) || x.ToLower().StartsWith(emailAddress.ToLower()))
                    cachedUsers.Add(x);
            });
            CachedUsers = cachedUsers;
            // Visibility is recomputed after every filter change.
            setEmailAddressPopupVisibility();
        }

        public void SetUserCache(LoginWrapper user)
        {
            // Writes straight to storage; CachedUsersTemp and CachedUsers are not refreshed.
            ViewerStorageFactory.DefaultStorage.AddAccount(user.EmailAddress);
        }

        private void EmailAddressChanged(object param)
        {
            // Typing in the email box clears password focus. A null argument counts as empty,
            // which lists every stored account.
            IsPasswordBoxFocus = false;
            setCachedUsers(param == null ? string.Empty : param.ToString());
        }

        private void setEmailAddressPopupVisibility()
        {
            // The popup shows whenever at least one account matches, so emptying the box reopens
            // it if any account is stored.
            ShowEmailAddressPopup = CachedUsers.Count > 0;
        }

        public bool ShowEmailAddressPopup
        {
            get
            {
                return showEmailAddressPopup;
            }
            set
            {
                showEmailAddressPopup = value;
                OnPropertyChanged("ShowEmailAddressPopup");
            }
        }

        public List<string> CachedUsers
        {
            get
            {
                return cachedUsers;
            }
            set
            {
                cachedUsers = value;
                OnPropertyChanged("CachedUsers");
            }
        }

        public bool IsPasswordBoxFocus
        {
            get
            {
                return isPasswordBoxFocus;
            }
            set
            {
                isPasswordBoxFocus = value;
                OnPropertyChanged("IsPasswordBoxFocus");
            }
        }

        #endregion

        #region Virtual


        /// <summary>
        /// Log In action
        /// </summary>
        /// <param name="param">Login command parameter</param>
        public virtual void OnLoginClicked(object param)
        {
        }

        /// <summary>
        /// Hook run when a suggestion is picked. It is empty here; LoginSSOViewModel fills the
        /// email and closes the popup.
        /// </summary>
        public virtual void SetCachedUser(string emailAdrress)
        {
        }

        #endregion
    }
}
