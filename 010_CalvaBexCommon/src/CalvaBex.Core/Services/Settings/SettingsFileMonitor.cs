/*
 * Keeps one process-wide view of registration validity and feature settings by watching
 * settings.json under the common application data folder. Start loads the current values and then
 * begins watching. Any change, delete or rename of the file only starts a one-second timer, so a
 * burst of file events collapses into one reload. When the timer fires, it stops itself, reloads
 * storage, and calls the notifier only when validity flips or the loaded data differs from the
 * cached copy. scheduleLock serializes the file event handlers with the timer callback, so the
 * cached fields are always updated under that one lock.
 */
using System;
using System.IO;
using System.Timers;

namespace CalvaBex.Common
{
    public class SettingsFileMonitor
    {

        /// <summary>
        /// These cached results are read by other code and written by Start and by the timer
        /// callback.
        /// </summary>
        public bool IsRegistrationValid;
        public bool IsShowAccessDetails;

        /// <summary>
        /// Being static, this is the single watcher. Stop detaches its handlers and drops the
        /// reference.
        /// </summary>
        private static FileSystemWatcher watcher;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why both the
        /// callback and OnFileModified take scheduleLock.
        /// </summary>
        private Timer scheduleTimer = new Timer();
        private readonly object scheduleLock = new object();

        private RegistrationData currentRegData;
        private RpcAppFeatures currentFeatureData;

        /// <summary>
        /// The instance is created eagerly, and the private constructor keeps it the only one.
        /// </summary>
        public static SettingsFileMonitor Instance = new SettingsFileMonitor();
        private static string settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), RpcAppDef.GetProductName(), "settings.json");

        private SettingsFileMonitor()
        {
            // This is the debounce window. It is measured from the first event, because later
            // events don't restart a timer that is already running.
            scheduleTimer.Interval = 1000; // 1 second as interval 
            scheduleTimer.Elapsed += ScheduleTimer_Elapsed;
        }

        private void ScheduleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (scheduleLock)
            {
                try
                {
                    // Stopping first means that a file event arriving during this reload starts a
                    // fresh timer once the lock is released, instead of being dropped.
                    scheduleTimer.Stop();
                    LogWriter.Info("File change read schedule triggered.");
                    
                    RegistrationData changedRegData;
                    var changedRegValid = getRegistrationValid(out changedRegData);
                    // A null result from a failed read counts as no change, so the cached data is
                    // kept.
                    var changedRegDataValid = changedRegData != null && !changedRegData.Equals(currentRegData);
                    
                    LogWriter.Info("Registration valid: " + changedRegValid + ", Registration data changed: " + changedRegDataValid);
                    // Notifies when validity flips, for example valid to invalid, or when it stays
                    // valid but the registration details differ. A data change while invalid is
                    // neither reported nor cached.
                    if (IsRegistrationValid != changedRegValid || (IsRegistrationValid && changedRegDataValid))
                    {
                        LogWriter.Info("Settings changed. registration data is " + (changedRegValid ? "valid" : "invalid")); 
                        IsRegistrationValid = changedRegValid;
                        currentRegData = changedRegData;
                        NotifyRegistrationUpdate();
                    }
                    
                    // Feature changes are checked on every tick, independently of the registration
                    // result.
                    checkForFeatureSettingsChange();
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Exception while settings file read scheduler: " + ex.Message);
                }
            }
        }

        private void checkForFeatureSettingsChange()
        {
            var changedFeatureData = getFeatureData();
            // RpcAppFeatures.Equals decides what counts as a change. A null read leaves the
            // previous features and IsShowAccessDetails in place.
            if (changedFeatureData != null && !changedFeatureData.Equals(currentFeatureData))
            {
                this.IsShowAccessDetails = changedFeatureData.ShowAccessDetails;
                LogWriter.Info("Feature settings changed.");
                currentFeatureData = changedFeatureData;
                NotifyFeaturesUpdate();
            }
        }

        /// <summary>
        /// Seeds the cached values before watching begins, so the first reload compares against
        /// real data rather than null. IsShowAccessDetails is taken from storage directly here, not
        /// from the loaded feature object.
        /// </summary>
        public void Start()
        {
            RegistrationData regData;
            IsRegistrationValid = getRegistrationValid(out regData);
            currentRegData = regData;
            currentFeatureData = getFeatureData();

            IsShowAccessDetails = StorageFactory.DefaultStorage.GetShowAccessDetailsFeature();

            watcher = new FileSystemWatcher();
            watcher.Path = Path.GetDirectoryName(settingsPath);
            watcher.Filter = Path.GetFileName(settingsPath);
            // Only the settings file name inside its directory is watched. Writes, deletes and
            // renames all funnel into the same debounced reload.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            watcher.Renamed += new RenamedEventHandler(Renamed);
            watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Changed)
            { 
                LogWriter.Info("Settings.json file changed...");
                OnFileModified();
            }
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            LogWriter.Info("Settings.json file deleted...");
            OnFileModified();
        }

        private void Renamed(object sender, RenamedEventArgs e)
        {
            LogWriter.Info("Settings.json file renamed...");
            OnFileModified();
        }

        /// <summary>
        /// Starts the timer only when no reload is already pending, so repeated events inside the
        /// window add nothing.
        /// </summary>
        private void OnFileModified()
        {
            lock (scheduleLock)
            {
                if (!scheduleTimer.Enabled)
                {
                    scheduleTimer.Start();
                }
            }
        }

        private static void NotifyRegistrationUpdate()
        {
            LogWriter.Debug("NotifyRegistrationUpdate");
            CalvaBexNotifier.Instance.NotifyRegistrationStatusUpdate();
        }

        /// <summary>
        /// Reloads settings, then returns true only if every check passes in order: valid host,
        /// registered as host, data read, and data self-valid. regData can be filled even when
        /// false is returned. Exceptions are logged and yield false.
        /// </summary>
        private bool getRegistrationValid(out RegistrationData regData)
        {
            regData = null;
            try
            {
                StorageFactory.DefaultStorage.LoadSettings();
                return StorageFactory.DefaultStorage.IsRegistrationValidHost() && StorageFactory.DefaultStorage.IsRegisteredAsHost() 
                    && StorageFactory.DefaultStorage.GetRegistrationDataHost(out regData) && regData.isValid();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while checking registration data: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns null on any exception, which callers treat as no change.
        /// </summary>
        private RpcAppFeatures getFeatureData()
        {
            try
            {
                return StorageFactory.DefaultStorage.GetFeatures();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while checking feature data: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Detaches the three handlers so that later file events no longer schedule reloads.
        /// Calling Start again creates a new watcher.
        /// </summary>
        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Changed -= new FileSystemEventHandler(OnChanged);
                watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
                watcher.Renamed -= new RenamedEventHandler(Renamed);
                watcher = null;
            }
        }

        private static void NotifyFeaturesUpdate()
        {
            LogWriter.Debug("NotifyFeaturesUpdate");
            CalvaBexNotifier.Instance.NotifyFeatureStatusUpdate();
        }
    }
}
