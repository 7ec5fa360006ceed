/*
 * Backs the preferences screen. It loads the inactivity timeout and recording folder from the
 * default viewer storage, and writes both back whenever the timeout changes, Save is pressed or a
 * folder is browsed. A display string is kept in step with the timeout, and IsGeneral switches
 * between the general and advanced tabs. Go back tells the title bar to reload its settings, then
 * redirects to Machines, where the main window disposes this view and reuses the cached machine
 * display.
 */
using Microsoft.Win32;
using CalvaBex.Common;
using IxvaVan.Common;
using System;
using System.Windows;

namespace IxvaVan.ViewModel
{
    public class PreferencesViewModel : BaseViewModel
    {
        public DelegateCommand GoBackCommand { get; set; }

        public DelegateCommand GeneralAdvancedCommand { get; set; }

        public DelegateCommand BrowseCommand { get; set; }

        public DelegateCommand SaveCommand { get; set; }

        public DelegateCommand InactivityTimeoutChangedCommand { get; set; }

        public System.Action TitleBarNotifier { get; set; }

        /// <summary>
        /// RegisterEvents runs before LoadAppSettings so the commands exist when the bound values
        /// are filled in.
        /// </summary>
        public PreferencesViewModel(Common.Delegates.RedirectUIDelegate redirectUICallback, System.Action titleBarNotifier)
        {
            RegisterEvents(true);
            RedirectUIDelegate = redirectUICallback;
            TitleBarNotifier = titleBarNotifier;
            LoadAppSettings();
        }

        private void LoadAppSettings()
        {
            // Each visit opens on the general tab.
            IsGeneral = true;
            // Assigning through the property also rebuilds InactivityTimeoutDisplay.
            InactivityTimeout = ViewerStorageFactory.DefaultStorage.InactivityTimeout();
            RecordingFilePath = ViewerStorageFactory.DefaultStorage.RecordingFilePath();
            // With no stored folder, a folder named HelpDesk Performance under the user's Videos
            // folder is used and created. Failures are swallowed, so the path can be set even when
            // the directory could not be made. This default is not written to storage until a
            // save.
            if (String.IsNullOrWhiteSpace(RecordingFilePath))
            {
                try
                {
                    RecordingFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
                    RecordingFilePath = System.IO.Path.Combine(RecordingFilePath, "HelpDesk Performance");
                    System.IO.Directory.CreateDirectory(RecordingFilePath);
                }
                catch (Exception) { }
                
            }
        }

        public override void RegisterEvents(bool isRegister)
        {
            if (isRegister)
            {
                GoBackCommand = new DelegateCommand(x => OnGoBackClicked(x));
                GeneralAdvancedCommand = new DelegateCommand(x => OnGeneralAdvancedClicked(x));
                BrowseCommand = new DelegateCommand(x => OnBrowseClicked(x));
                SaveCommand = new DelegateCommand(x => OnSave(x));
                InactivityTimeoutChangedCommand = new DelegateCommand(x => OnInactivityTimeoutChanged(x));
            }
            else
            {
                this.GoBackCommand = null;
                this.GeneralAdvancedCommand = null;
                this.BrowseCommand = null;
                this.SaveCommand = null;
                this.InactivityTimeoutChangedCommand = null;
            }
        }

        private void OnInactivityTimeoutChanged(object x)
        {
            // A timeout change saves both settings, not only the timeout.
            SaveAppSettings();
        }

        private void OnSave(object x)
        {
            SaveAppSettings();
        }

        private void SaveAppSettings()
        {
            try
            {
                // The timeout is cast to int, so a fractional value such as 30.7 is stored as 30.
                // A storage failure is only logged, and the on-screen values stay as they are.
                ViewerStorageFactory.DefaultStorage.SetInactivityTimeout((int)this.InactivityTimeout);
                ViewerStorageFactory.DefaultStorage.SetRecordingFilePath(RecordingFilePath);
            }
            catch (Exception er)
            {
                LogWriter.Error("Error saving app settings data:" + er.Message);
            }
        }

        private void OnGoBackClicked(object param)
        {
            // The title bar is notified first so it picks up the saved settings; the null check
            // allows a missing notifier.
            TitleBarNotifier?.Invoke();
            CallRedirectUI(ViewType.Machines, null);
        }

        private void OnBrowseClicked(object param)
        {
            // The using block disposes the WinForms dialog. Only an OK result with a non-blank
            // path replaces the folder, and the new folder is saved straight away.
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                var result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    RecordingFilePath = fbd.SelectedPath;
                    SaveAppSettings();
                }
            }
        }

        private void OnGeneralAdvancedClicked(object param)
        {
            // The parameter is matched against the exact lowercase strings general and advanced;
            // choosing the current tab again, or passing any other value, changes nothing.
            if (param.ToString() == "general" && !IsGeneral)
            {
                IsGeneral = true;
                return;
            }
            if (param.ToString() == "advanced" && IsGeneral)
            {
                IsGeneral = false;
                return;
            }
        }

        private bool isGeneral;
        public bool IsGeneral
        {
            get
            {
                return isGeneral;
            }
            set
            {
                isGeneral = value;
                OnPropertyChanged("IsGeneral");
            }
        }

        private double inactivityTimeout;
        public double InactivityTimeout
        {
            get { return inactivityTimeout; }
            set
            {
                inactivityTimeout = value;
                OnPropertyChanged("InactivityTimeout");
                // The display is rebuilt after the field is set, because
                // setInactivityTimeoutDisplay reads the field rather than the incoming value.
                InactivityTimeoutDisplay = setInactivityTimeoutDisplay();
            }
        }

        private string setInactivityTimeoutDisplay()
        {
            // Examples: 0 gives the Off text, 60 gives "1 " plus the hr text, and 15 gives "15 "
            // plus the min text.
            string returnValue = ResourceLoader.Instance.LoadString("Off");
            if (inactivityTimeout != 0)
            {
                if (inactivityTimeout == 60)
                {
                    returnValue = "1 " + ResourceLoader.Instance.LoadString("hr");
                }
                else
                {
                    returnValue = inactivityTimeout.ToString() + " " + ResourceLoader.Instance.LoadString("min");
                }
            }
            return returnValue;
        }

        private double inactivityTimeoutActual;
 
        private string inactivityTimeoutDisplay;
        public string InactivityTimeoutDisplay
        {
            get { return inactivityTimeoutDisplay; }
            set
            {
                inactivityTimeoutDisplay = value;
                OnPropertyChanged("InactivityTimeoutDisplay");
            }
        }

        private bool isRemoveWallpaper;
        public bool IsRemoveWallpaper
        {
            get { return isRemoveWallpaper; }
            set
            {
                isRemoveWallpaper = value;
                OnPropertyChanged("IsRemoveWallpaper");
            }
        }

        private bool isUDP;
        public bool IsUDP
        {
            get { return isUDP; }
            set
            {
                isUDP = value;
                OnPropertyChanged("IsUDP");
            }
        }

        private bool isWindowsLogin;
        public bool IsWindowsLogin
        {
            get { return isWindowsLogin; }
            set
            {
                isWindowsLogin = value;
                OnPropertyChanged("IsWindowsLogin");
            }
        }

        private string recordingfilePath;
        public string RecordingFilePath
        {
            get { return recordingfilePath; }
            set
            {
                recordingfilePath = value;
                OnPropertyChanged("RecordingFilePath");
            }
        }
    }

}
