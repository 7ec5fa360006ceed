using CalvaBex.Common;
using IxvaVan.Common;
using IxvaVan.Wrapper;
using System;
using System.Threading;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Dialog asking the host's personal key or Windows credentials before a session starts.
    /// </summary>
    public class AuthenticationViewModel : BaseViewModel
    {
        private Action<LoginCredentialWrapper> connectAction;
        private Action windowCloseAction;
        private bool isAuthenticationfail;
        private bool isPersonalKeyFocus;
        private bool isUserNameFocus;
        private bool isLocked;
        private Timer waitTimer;
        private int waitSeconds;
        private string waitMessage;

        public DelegateCommand ConnectCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand SwitchAuthenticationCommand { get; set; }

        /// <summary>Raised when the window showing this view model must close.</summary>
        public event Action CloseRequested;

        public ConnectionItemModel Connection { get; private set; }
        public LoginCredentialWrapper Model { get; private set; }
        public string Title { get; private set; }

        public AuthenticationViewModel()
        {
        }

        public AuthenticationViewModel(ConnectionItemModel connection, LoginCredentialWrapper wrapper, string title,
            Action<LoginCredentialWrapper> connectAction, Action windowCloseAction, bool isAuthenticationfail, string errormsg)
        {
            Connection = connection;
            Model = wrapper;
            Title = title;
            this.connectAction = connectAction;
            this.windowCloseAction = windowCloseAction;
            this.isAuthenticationfail = isAuthenticationfail;
            RegisterEvents(true);
            if (!string.IsNullOrWhiteSpace(errormsg))
            {
                SetErrorMessage(errormsg);
            }
            setFocus();
        }

        public override void RegisterEvents(bool isRegister)
        {
            if (isRegister)
            {
                ConnectCommand = new DelegateCommand(x => OnConnectClicked(x));
                CloseCommand = new DelegateCommand(x => OnCloseClicked(x));
                SwitchAuthenticationCommand = new DelegateCommand(x => OnSwitchAuthentication(x));
            }
            else
            {
                ConnectCommand = null;
                CloseCommand = null;
                SwitchAuthenticationCommand = null;
                stopWaitTimer();
            }
        }

        public bool IsPersonalKeyFocus
        {
            get { return isPersonalKeyFocus; }
            set { isPersonalKeyFocus = value; OnPropertyChanged("IsPersonalKeyFocus"); }
        }

        public bool IsUserNameFocus
        {
            get { return isUserNameFocus; }
            set { isUserNameFocus = value; OnPropertyChanged("IsUserNameFocus"); }
        }

        /// <summary>True while the host has locked authentication for a wait time.</summary>
        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; OnPropertyChanged("IsLocked"); }
        }

        private bool isWindowsAuth()
        {
            return Model.IsWindowsAuthRequired && (Model.WindowsAuthExpanded || !Model.IsPersonalKeyAuthRequired);
        }

        private void setFocus()
        {
            bool windows = isWindowsAuth();
            IsUserNameFocus = windows;
            IsPersonalKeyFocus = !windows;
        }

        private void OnSwitchAuthentication(object param)
        {
            Model.WindowsAuthExpanded = !Model.WindowsAuthExpanded;
            ErrorMessage = string.Empty;
            setFocus();
        }

        /// <summary>
        /// Checks the input, encrypts it and hands it to the connect action.
        /// </summary>
        private void OnConnectClicked(object param)
        {
            if (IsLocked || ShowWaitStatus)
                return;
            ErrorMessage = string.Empty;
            if (isWindowsAuth())
            {
                if (string.IsNullOrWhiteSpace(Model.UserName) || string.IsNullOrEmpty(Model.Password))
                {
                    SetErrorMessage(ResourceLoader.Instance.LoadString("EnterValidWindowsCredentials"));
                    return;
                }
                Model.PersonalKey = string.Empty;
                Model.PersonalKeyEncrypted = string.Empty;
                Model.UserNameEncrypted = CredentialManager.Instance.encrypt(Model.UserName);
                Model.PasswordEncrypted = CredentialManager.Instance.encrypt(Model.Password);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Model.PersonalKey))
                {
                    SetErrorMessage(ResourceLoader.Instance.LoadString("EnterValidPersonalKey"));
                    return;
                }
                Model.PersonalKeyEncrypted = CredentialManager.Instance.encrypt(Model.PersonalKey);
                Model.UserNameEncrypted = string.Empty;
                Model.PasswordEncrypted = string.Empty;
            }
            ShowWaitStatus = true;
            connectAction?.Invoke(Model);
        }

        private void OnCloseClicked(object param)
        {
            windowCloseAction?.Invoke();
            CloseRequested?.Invoke();
        }

        /// <summary>
        /// Closes the dialog without cancelling the connection (authenticated, timed out or cancelled elsewhere).
        /// </summary>
        public void CloseOnAuthenticated()
        {
            CloseRequested?.Invoke();
        }

        public void SetErrorMessage(string message)
        {
            ShowWaitStatus = false;
            ErrorMessage = message;
            setFocus();
        }

        public void SetTimeOutMessage(string message)
        {
            SetErrorMessage(message);
        }

        /// <summary>
        /// Shows the message with the remaining seconds and blocks Connect until they have passed.
        /// </summary>
        public void SetErrorWithWaitTime(string message, int waitTime)
        {
            stopWaitTimer();
            ShowWaitStatus = false;
            waitMessage = message;
            waitSeconds = waitTime;
            IsLocked = true;
            ErrorMessage = waitMessage + waitSeconds + " sec";
            waitTimer = new Timer(x => onWaitTick(), null, 1000, 1000);
        }

        private void onWaitTick()
        {
            waitSeconds--;
            if (waitSeconds <= 0)
            {
                stopWaitTimer();
                IsLocked = false;
                ErrorMessage = string.Empty;
                setFocus();
                return;
            }
            ErrorMessage = waitMessage + waitSeconds + " sec";
        }

        private void stopWaitTimer()
        {
            if (waitTimer != null)
            {
                waitTimer.Dispose();
                waitTimer = null;
            }
        }

        public void SetAuthenticationfailStatus(bool isFailed)
        {
            isAuthenticationfail = isFailed;
        }

        public bool IsAuthenticationfailed()
        {
            return isAuthenticationfail;
        }
    }
}
