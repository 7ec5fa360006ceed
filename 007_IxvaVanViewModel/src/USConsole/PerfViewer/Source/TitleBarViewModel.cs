using CalvaBex.Common;
using IxvaVan.Common;
using ObriTo.Model;
using System;
using System.Windows;

namespace IxvaVan.ViewModel
{
    /// <summary>
    /// Title bar of the main window: signed-in user, preferences, minimize, log out and close.
    /// Log out and close first ask the main window whether sessions are open (logOutCloseAction);
    /// it then calls OnLogOutClosed, which ends the login or the program.
    /// </summary>
    public class TitleBarViewModel : BaseViewModel
    {
        private readonly Delegates.NotifyDelegate windowCloseNotify;
        private readonly Action logOutAction;
        private readonly Action<bool> transparentScreenNotify;
        private readonly Action<bool> logOutCloseAction;
        private bool isLogOut;
        private bool isLoggedIn;
        private bool isPreferencesOpen;
        private string emailAddress;

        public DelegateCommand LogoutCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand MinimizeCommand { get; set; }
        public DelegateCommand PreferencesCommand { get; set; }

        public TitleBarViewModel(Delegates.RedirectUIDelegate redirectUICallback, Delegates.NotifyDelegate windowCloseNotify,
            Action logOutAction, Action<bool> transparentScreenNotify, Action<bool> logOutCloseAction)
        {
            RedirectUIDelegate = redirectUICallback;
            this.windowCloseNotify = windowCloseNotify;
            this.logOutAction = logOutAction;
            this.transparentScreenNotify = transparentScreenNotify;
            this.logOutCloseAction = logOutCloseAction;
            RegisterEvents(true);
        }

        public override void RegisterEvents(bool isRegister)
        {
            if (isRegister)
            {
                LogoutCommand = new DelegateCommand(x => OnLogoutClicked(x));
                CloseCommand = new DelegateCommand(x => OnClosed(x));
                MinimizeCommand = new DelegateCommand(x => OnMinimizeClicked(x));
                PreferencesCommand = new DelegateCommand(x => OnPreferencesClicked(x));
            }
            else
            {
                LogoutCommand = null;
                CloseCommand = null;
                MinimizeCommand = null;
                PreferencesCommand = null;
            }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; OnPropertyChanged("EmailAddress"); }
        }

        public bool IsLoggedIn
        {
            get { return isLoggedIn; }
            set { isLoggedIn = value; OnPropertyChanged("IsLoggedIn"); }
        }

        public bool IsPreferencesOpen
        {
            get { return isPreferencesOpen; }
            set { isPreferencesOpen = value; OnPropertyChanged("IsPreferencesOpen"); }
        }

        /// <summary>
        /// Called with the LoginDirectResponse of a successful login.
        /// </summary>
        public void SetLoginDetails(object param)
        {
            var response = param as LoginDirectResponse;
            EmailAddress = response != null ? response.UserName : string.Empty;
            IsLoggedIn = true;
        }

        /// <summary>
        /// Called when the preferences view is left.
        /// </summary>
        public void ReSetSettings()
        {
            IsPreferencesOpen = false;
        }

        public void OnLogoutClicked(object param)
        {
            isLogOut = true;
            logOutCloseAction?.Invoke(true);
        }

        public void OnClosed(object param)
        {
            isLogOut = false;
            logOutCloseAction?.Invoke(false);
        }

        /// <summary>
        /// Ends the login (back to the login view) or closes the program, as last asked.
        /// </summary>
        public void OnLogOutClosed()
        {
            if (isLogOut)
            {
                isLogOut = false;
                LogWriter.Info("User logged out");
                logOutAction?.Invoke();
                ViewerStorageFactory.DefaultStorage.SetRegistrationValid(false);
                ViewerStorageFactory.DefaultStorage.SetRememberMe(false);
                IsLoggedIn = false;
                IsPreferencesOpen = false;
                EmailAddress = string.Empty;
                CallRedirectUI(ViewType.Login, null);
            }
            else
            {
                LogWriter.Info("Viewer closed by the user");
                windowCloseNotify?.Invoke(ViewType.Close);
                Application.Current.Shutdown();
            }
        }

        private void OnMinimizeClicked(object param)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void OnPreferencesClicked(object param)
        {
            if (!IsPreferencesOpen)
            {
                IsPreferencesOpen = true;
                CallRedirectUI(ViewType.Preferences, null);
            }
        }
    }
}
