/*
 * Acts as the shell of the main window: it owns the title bar view model, swaps CurrentView among
 * the login variants, the machine display and preferences, and disposes the view it leaves.
 * Start-up either restores a remembered registration or shows login. In integration mode it may
 * instead wait for the settings file monitor, whose events rerun LoadUnloadPerfViewer with a short
 * retry loop. Logout and close go through the title bar and, with active remote sessions, a
 * confirmation window. fromDirectClose decides whether a Closing event is cancelled and rerouted.
 * ViewType.Close unhooks everything.
 */
using CalvaBex.Common;
using IxvaVan.Common;
using IxvaVan.Wrapper;
using ObriTo.Model;
using ObriTo.Service;
using System;
using System.ComponentModel;
using System.Windows;

namespace IxvaVan.ViewModel
{
    public class MainWindowViewModel : BaseViewModel
    {
        #region Common Properties

        /// <summary>
        /// Holds the machine display while Preferences is on screen, so that returning to Machines
        /// reuses it instead of building a new one.
        /// </summary>
        private BaseViewModel cachedView { get; set; }
        private BaseViewModel currentView { get; set; }

        private MenuDropAlignment menudropAlignment;

        public TitleBarViewModel TitleBarViewModel { get; set; }

        #endregion

        #region Common Methods

        #region Initialize

        /// <summary>
        /// Order matters: RegisterEvents creates TitleBarViewModel, which SetInitialCall can reach
        /// through OnLoginSuccess, and SetWindowHeight sets the size before any view is shown.
        /// </summary>
        public MainWindowViewModel()
        {
            RegisterEvents(true);
            SetWindowHeight();
            SetInitialCall();
        }

        public override void RegisterEvents(bool isRegister)
        {
            base.RegisterEvents(isRegister);
            if (isRegister)
            {
                // The title bar receives callbacks into this class for redirects, window close,
                // logout, the transparent overlay and logout-or-close, so its buttons drive the
                // navigation here.
                this.TitleBarViewModel = new TitleBarViewModel(new Common.Delegates.RedirectUIDelegate(OnRedirectUI),
                                                                new Common.Delegates.NotifyDelegate(OnWindowClose),
                                                                new Action(OnLogOut),
                                                                new Action<bool>(ShowTransparentScreen),
                                                                new Action<bool>(OnLogOutClose));
                this.menudropAlignment = new MenuDropAlignment();
                // These are subscriptions to a singleton, so they are removed again in the
                // unregister branch; otherwise the singleton's events would still reach this
                // shell.
                ViewerSettingsFileMonitor.Instance.SettingsFileChanged += OnSettingsFileChanged;
                ViewerSettingsFileMonitor.Instance.UserTypeInfoChanged += UserTypeInfoChanged;
                WindowClosing = new DelegateCommand(x => OnWindowClosing(x));
            }
            else
            {
                if (this.TitleBarViewModel != null)
                {
                    this.TitleBarViewModel.Dispose();
                    this.TitleBarViewModel = null;
                }
                if (this.menudropAlignment != null)
                {
                    this.menudropAlignment.Dispose();
                }
                ViewerSettingsFileMonitor.Instance.SettingsFileChanged -= OnSettingsFileChanged;
                ViewerSettingsFileMonitor.Instance.UserTypeInfoChanged -= UserTypeInfoChanged;
                // Once this command is cleared, the window no longer intercepts Closing events
                // through this view model.
                WindowClosing = null;
            }
        }

        #endregion

        private void ShowTransparentScreen(bool isShow)
        {
            TransparentVisibility = isShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnNetworkChanged(bool isOnline)
        {
            IsOnline = isOnline;
        }

        #region Set Next View 

        /// <summary>
        /// Based on the ViewType, sets the appropriate view model to CurrentView, naivigate the UI.
        /// </summary>
        /// <param name="viewType">Redirect view type</param>
        /// <param name="wrapper">Data passed to the next view</param>
        private void setCurrentView(ViewType viewType, object wrapper = null)
        {
            // The outgoing view is disposed before the switch assigns its replacement. For
            // Preferences the outgoing view is kept alive because it is stored in cachedView
            // below.
            disposeLastView(viewType);
            switch (viewType)
            {
                case ViewType.Login:
                    CurrentView = new LoginViewModel(new Common.Delegates.RedirectUIDelegate(OnRedirectUI),
                                                        new Common.Delegates.NotifyDelegate(OnLoginSuccess));
                    break;
                case ViewType.LoginSSO:
                    CurrentView = new LoginSSOViewModel(new Common.Delegates.RedirectUIDelegate(OnRedirectUI),
                                                        new Common.Delegates.NotifyDelegate(OnLoginSuccess));
                    break;
                case ViewType.Login2Step:
                    // The wrapper argument is cast without a check, so these four two-step cases
                    // need a LoginTwoStepWrapper, or null, from the redirecting view.
                    CurrentView = new LoginTwoStepVerificationViewModel((LoginTwoStepWrapper)wrapper, new Common.Delegates.RedirectUIDelegate(OnRedirectUI), new Common.Delegates.NotifyDelegate(OnLoginSuccess));
                    break;
                case ViewType.LoginSSO2Step:
                    CurrentView = new LoginSSOTwoStepVerificationViewModel((LoginTwoStepWrapper)wrapper, new Common.Delegates.RedirectUIDelegate(OnRedirectUI), new Common.Delegates.NotifyDelegate(OnLoginSuccess));
                    break;
                case ViewType.Login2StepGoogle:
                    CurrentView = new LoginTwoStepGoogleVerificationViewModel((LoginTwoStepWrapper)wrapper, new Common.Delegates.RedirectUIDelegate(OnRedirectUI), new Common.Delegates.NotifyDelegate(OnLoginSuccess));
                    break;
                case ViewType.LoginSSO2StepGoogle:
                    CurrentView = new LoginSSOTwoStepGoogleVerificationViewModel((LoginTwoStepWrapper)wrapper, new Common.Delegates.RedirectUIDelegate(OnRedirectUI), new Common.Delegates.NotifyDelegate(OnLoginSuccess));
                    break;
                case ViewType.Machines:
                    // When coming back from Preferences, the cached machine display is reused with
                    // its state. Only when nothing is cached is a new one built, with callbacks
                    // for forced logout, the overlay, network status and a logout confirmed inside
                    // it. cachedView is not cleared here, so it stays the same object as
                    // CurrentView.
                    CurrentView = cachedView == null ?
                        new MachineDisplayViewModel(new System.Action(OnForceLogOut),
                                                        new Action<bool>(ShowTransparentScreen),
                                                        new Action<bool>(OnNetworkChanged),
                                                        new System.Action(OnLogoutConfirmedfromMachineVM)
                                                        )
                                                        : cachedView;
                    break;
                case ViewType.Preferences:
                    // Saves whatever is current, normally the machine display, before the
                    // preferences view replaces it; disposeLastView skipped disposing it for this
                    // view type.
                    cachedView = this.CurrentView;
                    CurrentView = new PreferencesViewModel(new Common.Delegates.RedirectUIDelegate(OnRedirectUI), new System.Action(NotifyTitleBar));
                    break;
            }
        }

        /// <summary>
        /// Runs the same path as the title bar's logout button, passing no parameter.
        /// </summary>
        private void OnForceLogOut()
        {
            if (this.TitleBarViewModel != null)
            {
                this.TitleBarViewModel.OnLogoutClicked(null);
            }
        }

        /// <summary>
        /// CallBack method for the Redirect UI
        /// </summary>
        /// <param name="param"></param>
        private void OnRedirectUI(object[] param)
        {
            // The redirect payload is read by position: element 0 is the ViewType and element 1
            // the optional wrapper, so callers must send at least two elements.
            setCurrentView((ViewType)param[0], param[1]);
        }


        /// <summary>
        /// Call back method when user closes the window
        /// </summary>
        /// <param name="param"></param>
        private void OnWindowClose(object param)
        {
            // The title bar passes the target view type; with Close this also unregisters the
            // shell through disposeLastView.
            disposeLastView((ViewType)param);
        }

        /// <summary>
        /// Call when user Logout.
        /// </summary>
        private void OnLogOut()
        {
            // Acts only when the machine display is the current view; while Preferences is shown,
            // the cached one is not told.
            if (CurrentView is MachineDisplayViewModel)
            {
                ((MachineDisplayViewModel)CurrentView).OnLogOut();
            }
        }

        private void OnLoginSuccess(object param)
        {
            if (this.TitleBarViewModel != null)
            {
                // The login result is handed to the title bar. The start-up paths build a
                // LoginDirectResponse that holds just the stored email as UserName.
                this.TitleBarViewModel.SetLoginDetails(param);
            }
        }

        private void NotifyTitleBar()
        {
            if (this.TitleBarViewModel != null)
            {
                this.TitleBarViewModel.ReSetSettings();
            }
        }
        private void disposeLastView(ViewType viewType)
        {
            // Example: going from Machines to Preferences keeps the machine display alive; going
            // from Preferences back to Machines disposes the preferences view, and the cached
            // machine display is reused.
            if (this.CurrentView != null && viewType != ViewType.Preferences)
            {
                this.CurrentView.Dispose();
                this.CurrentView = null;
            }
            // Login and Close end the signed-in session, so the cached machine display is disposed
            // as well; Close also unhooks this shell.
            if (viewType == ViewType.Login || viewType == ViewType.Close)
            {
                if (this.cachedView != null)
                {
                    this.cachedView.Dispose();
                    this.cachedView = null;
                }
                if (viewType == ViewType.Close)
                {
                    RegisterEvents(false);
                }
            }
        }

        #endregion

        public BaseViewModel CurrentView
        {
            get { return currentView; }
            set
            {
                currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        #endregion

        #region HelpDesk Performance

        public void SetInitialScreen()
        {
            try
            {
                //Check Local Database RegistrationData
                if (ViewerStorageFactory.DefaultStorage.IsRegistrationValid() && ViewerStorageFactory.DefaultStorage.IsRememberMe())
                {
                    RegistrationData regData = new RegistrationData();
                    ViewerStorageFactory.DefaultStorage.GetRegistrationData(ref regData);
                    if (!string.IsNullOrWhiteSpace(regData.Token))
                    {
                        // The token is set on the communication manager before Machines is built,
                        // so the new view's calls carry it.
                        CommunicationManager.Instance.SetAccessToken(regData.Token);
                        OnLoginSuccess(new LoginDirectResponse
                        {
                            UserName = regData.EmailAddress
                        });
                        setCurrentView(ViewType.Machines);
                        return;
                    }
                }
                setCurrentView(ViewType.Login);
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exeption in initial screen loading: " + ex.Message);
            }
        }

        public void SetInitialCall()
        {
            try
            {
                // In integration mode with attended access, the machine display opens at once.
                // Otherwise nothing is shown yet and the settings file monitor is started; its
                // change events call LoadUnloadPerfViewer. Outside integration mode, the
                // remembered-login check runs instead.
                if (Global.IntegrationMode)
                {
                    if (Global.AttendedAccessflow)
                    {
                        setCurrentView(ViewType.Machines);
                    }
                    else
                    {
                        ViewerSettingsFileMonitor.Instance.Start();
                    }
                }
                else
                {
                    SetInitialScreen();
                }
            }
            catch (Exception er)
            {
                LogWriter.Error("Exeption in setting initial screen: " + er.Message);
            }
        }

        /// <summary>
        /// isWindowShown makes the main window appear only once. isVMLoaded makes the machine
        /// display be built only once; later valid runs restart its connection instead.
        /// </summary>
        bool isWindowShown = false;
        bool isVMLoaded = false;

        public void LoadUnloadPerfViewer()
        {
            try
            {
                // With an integration level above zero, the machine display is opened once even
                // before registration is valid.
                if ((Global.IntegrationLevel > 0 && !ViewerStorageFactory.DefaultStorage.IsRegistrationValid()) && !isVMLoaded)
                {
                    setCurrentView(ViewType.Machines);
                    isVMLoaded = true;
                }
                else if (ViewerStorageFactory.DefaultStorage.IsRegistrationValid())
                {
                    // A valid registration resets the retry counter, so a later run with an
                    // invalid registration gets its full set of retries again.
                    invalidRegistrationRetryCount = 0;
                    RegistrationData regData = new RegistrationData();
                    ViewerStorageFactory.DefaultStorage.GetRegistrationData(ref regData);
                    if (!string.IsNullOrWhiteSpace(regData.Token))
                    {
                        // Showing the window is queued on the UI thread, because this method can
                        // run from a file-monitor event or from a delayed retry.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (Global.IntegrationLevel == 0 && !isWindowShown)
                            {
                                Application.Current.MainWindow.Show();
                                isWindowShown = true;
                            }
                        }));

                        CommunicationManager.Instance.SetAccessToken(regData.Token);
                        OnLoginSuccess(new LoginDirectResponse
                        {
                            UserName = regData.EmailAddress
                        });
                        if (!isVMLoaded)
                        {
                            setCurrentView(ViewType.Machines);
                            isVMLoaded = true;
                        }
                        else
                        {
                            // Second and later valid runs keep the existing machine display and
                            // only restart its connection.
                            MachineDisplayViewModel machineViewModel = GetMachineViewModel();
                            if (machineViewModel != null)
                            {
                                machineViewModel.QuitnRestartConnection();
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // Registration is not valid yet: InvalidRegistrationRetry is called after one
                    // second on a continuation, without blocking the caller.
                    System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => InvalidRegistrationRetry());
                }
            }
            catch (Exception er)
            {
                LogWriter.Error("Exeption in load or unload Perf. viewer: " + er.Message);
            }
        }

        private void InvalidRegistrationRetry()
        {
            // Counter values 0 and 1 allow a retry, so an invalid registration gets three attempts
            // about a second apart. After the third failure the counter is 2, so the error is
            // logged and the window is closed.
            if (invalidRegistrationRetryCount <= 1)
            {
                invalidRegistrationRetryCount++;
                LoadUnloadPerfViewer();
            }
            else
            {
                LogWriter.Error("Invalid Registration RetryCount exceeded");
                CloseMainWindowOnSettingsMode();
            }
        }

        public static void CloseMainWindowOnSettingsMode()
        {
            // The main window is closed only at integration level 0; at higher levels it stays
            // open. The close is queued on the dispatcher because callers may be off the UI
            // thread.
            if (Global.IntegrationLevel == 0)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Application.Current.MainWindow.Close();
                }));
            }
        }

        private void OnSettingsFileChanged()
        {
            LoadUnloadPerfViewer();
        }

        private void UserTypeInfoChanged()
        {
            // Forwards user-type changes to the machine display, whether it is on screen or cached
            // behind Preferences.
            var machineViewModel = GetMachineViewModel();
            if (machineViewModel != null)
            {
                machineViewModel.OnUserTypeInfoChanged();
            }
        }

        #endregion

        #region Size Property

        private double width;
        public double Width
        {
            get { return this.width; }
            set
            {
                this.width = value;
                OnPropertyChanged("Width");
            }
        }

        private double height;
        public double Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                this.OnPropertyChanged("Height");
            }
        }

        private double minheight;
        public double MinHeight
        {
            get { return this.minheight; }
            set
            {
                this.minheight = value;
                this.OnPropertyChanged("MinHeight");
            }
        }

        private double left;
        public double Left
        {
           get { return this.left; }
            set
            {
                this.left = value;
                this.OnPropertyChanged("Left");
            }
        }

        private double top;
        public double Top
        {
            get { return this.top; }
            set
            {
                this.top = value;
                this.OnPropertyChanged("Top");
            }
        }

        /// <summary>
        /// Centres the window in the work area. Example: a 1920 by 1040 work area with no login
        /// gives Width 412 and Height 660, so Left is 960 - 206 = 754 and Top is 520 - 330 = 190.
        /// </summary>
        private void setWindowSize(bool isLoginSuccess)
        {
            var width = SystemParameters.WorkArea.Width;
            var height = SystemParameters.WorkArea.Height;

            this.Height = 660;
            if (isLoginSuccess)
            {
                this.Width = 750;
            }
            else
            {
                this.Width = 412;
            }

            this.Left = (width / 2) - (this.Width / 2);
            this.Top = (height / 2) - (this.Height / 2);
        }

        private void SetWindowHeight()
        {
            if(Global.IntegrationMode)
            {
                // Integration mode uses the shorter height of 570. MinHeight is then pinned to the
                // same value, so the window cannot be resized below its starting height.
                this.Height = 570;
            }
            else
            {
                this.Height = 660;
            }
            this.MinHeight = Height;
        }
        #endregion

        #region Transparent Window

        /// <summary>
        /// Starts collapsed; ShowTransparentScreen toggles it, and it is also passed to the
        /// confirmation window.
        /// </summary>
        private Visibility transparentVisibility = Visibility.Collapsed;
        public Visibility TransparentVisibility
        {
            get
            {
                return transparentVisibility;
            }
            set
            {
                transparentVisibility = value;
                OnPropertyChanged("TransparentVisibility");
            }
        }

        #endregion

        #region Online check
        /// <summary>
        /// Starts true and is updated only through the machine display's network callback.
        /// </summary>
        private bool isOnline = true;
        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }
        #endregion

        #region MinorReset Changes

        private void OnLogOutClose(bool isLogOut)
        {
            try
            {
                // Set so that a window close triggered while this runs is not cancelled by
                // OnWindowClosing; it is reset at the end of the try block.
                fromDirectClose = true;
                MachineDisplayViewModel machineVM = GetMachineViewModel();
                if (machineVM != null)
                {
                    // With no active remote session the logout goes ahead at once; otherwise the
                    // window is restored from minimized so that the confirmation can be seen.
                    if (!machineVM.IsActiveSessionExists())
                    {
                        //If no Active session available, Do Logout
                        this.TitleBarViewModel.OnLogOutClosed();
                    }
                    else
                    {
                        if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }

                        // isLogOut picks between the logout text and the plain close text; a Yes
                        // answer runs OnLogoutCloseConfirmed.
                        string strMessage = isLogOut ? "ActiveSessionLogout" : "ActiveSession";
                        new WindowNavigator().ShowConfirmationWindow(
                                                       ResourceLoader.Instance.LoadString("RemotePCConfirmation"),
                                                     ResourceLoader.Instance.LoadString(strMessage),
                                                     OnLogoutCloseConfirmed,
                                                     new Action<bool>(ShowTransparentScreen),
                                                     Global.DeepClientAppHandle, true, true, "");
                    }
                }
                else
                {
                    this.TitleBarViewModel.OnLogOutClosed();
                }
                fromDirectClose = false;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exeption in log out: " + ex.Message);
            }

        }

        /// <summary>
        /// Method to call when user confirmed log out - 
        /// </summary>
        private void OnLogoutCloseConfirmed()
        {
            // In integration mode the window is hidden rather than closed before the machine
            // display processes its connected items. With no machine display, the title bar logout
            // runs directly.
            MachineDisplayViewModel machineVM = GetMachineViewModel();
            if (machineVM != null)
            {
                if (Global.IntegrationMode)
                {
                    //Hide main Window - In integration mode, Perfviewer should not get closed when logout
                    Application.Current.MainWindow.Hide();
                }
                machineVM.ProcessLoggingforConnectedItems();
            }
            else
            {
                //If no machine page, Do Logout
                this.TitleBarViewModel.OnLogOutClosed();
            }
        }

        /// <summary>
        /// The cached view is cast directly, so it is expected to hold the machine display saved
        /// when Preferences opened. With neither view present, null is returned and callers skip
        /// their work.
        /// </summary>
        private MachineDisplayViewModel GetMachineViewModel()
        {
            if (CurrentView is MachineDisplayViewModel)
            {
                return ((MachineDisplayViewModel)CurrentView);
            }
            else if (cachedView != null)
            {
                return ((MachineDisplayViewModel)cachedView);
            }
            else
            {
                return null;
            }
        }

        #endregion
        /// <summary>
        /// Custom Close call
        /// </summary>
        private bool fromDirectClose = false;
        /// <summary>
        /// To Control Window Closing
        /// </summary>
        public DelegateCommand WindowClosing { get; set; }

        int invalidRegistrationRetryCount = 0;

        /// <summary>
        /// x is the window's CancelEventArgs. Unless a direct close is under way, the close is
        /// cancelled and handed to the title bar's close flow.
        /// </summary>
        private void OnWindowClosing(object x)
        {
            if (!this.fromDirectClose)
            {
                ((CancelEventArgs)x).Cancel = true;
                this.TitleBarViewModel.OnClosed(null);
            }
        }

        /// <summary>
        /// fromDirectClose is set here and never reset, so any Closing event that follows passes
        /// through uncancelled.
        /// </summary>
        private void OnLogoutConfirmedfromMachineVM()
        {
            try
            {
                fromDirectClose = true;
                this.TitleBarViewModel.OnLogOutClosed();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in OnLogoutConfirmedfromMachineVM: " + ex.Message);
            }
        }
    }
}
