using CalvaBex.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Timers;

namespace IxvaVan.Common
{
    /// <summary>
    /// Settings mode: watches the viewer's settings file (written by the host program or the web launcher), reloads
    /// the store one second after a change and tells the main window (SettingsFileChanged, and UserTypeInfoChanged
    /// when the user's plan changed).
    /// </summary>
    public class ViewerSettingsFileMonitor
    {
        private static readonly ViewerSettingsFileMonitor instance = new ViewerSettingsFileMonitor();
        private readonly Timer scheduleTimer = new Timer(1000);
        private readonly object scheduleLock = new object();
        private FileSystemWatcher watcher;
        private string currentUserTypeInfo;
        private string webSettingsPath;

        public event Action SettingsFileChanged;
        public event Action UserTypeInfoChanged;

        public static ViewerSettingsFileMonitor Instance
        {
            get { return instance; }
        }

        private ViewerSettingsFileMonitor()
        {
            scheduleTimer.AutoReset = false;
            scheduleTimer.Elapsed += ScheduleTimer_Elapsed;
        }

        /// <summary>
        /// Reads the current settings once, then watches the file.
        /// </summary>
        public void Start()
        {
            currentUserTypeInfo = getUserTypeInfo();
            watch(ViewerFileStorage.SettingsPath);
            SettingsFileChanged?.Invoke();
        }

        /// <summary>
        /// Attended access: the web settings file becomes the one of this connection ("name_&lt;hostMachineId&gt;.ext" beside
        /// the file given at start), copied from the given file, and the store reads and watches it from now on.
        /// </summary>
        public void AppendConnectionIdWithSettingsWeb(string hostMachineId, string settingsPath)
        {
            if (string.IsNullOrWhiteSpace(settingsPath) || string.IsNullOrWhiteSpace(hostMachineId))
                return;
            try
            {
                if (webSettingsPath == null)
                    webSettingsPath = settingsPath;
                string basePath = webSettingsPath;
                string connectionPath = Path.Combine(Path.GetDirectoryName(basePath),
                    Path.GetFileNameWithoutExtension(basePath) + "_" + hostMachineId + Path.GetExtension(basePath));
                if (File.Exists(settingsPath) && !File.Exists(connectionPath))
                {
                    File.Copy(settingsPath, connectionPath);
                }
                Global.SettingsPath = connectionPath;
                ViewerFileStorage.SettingsPath = connectionPath;
                ViewerStorageFactory.DefaultStorage.LoadSettings();
                if (watcher != null)
                {
                    watch(connectionPath);
                }
                LogWriter.Info("Settings file of the connection: " + connectionPath);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in appending connection id to the settings file: " + e.Message);
            }
        }

        private void watch(string path)
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            watcher.Changed += (s, e) => onFileModified();
            watcher.Created += (s, e) => onFileModified();
            watcher.Deleted += (s, e) => onFileModified();
            watcher.Renamed += (s, e) => onFileModified();
            watcher.EnableRaisingEvents = true;
        }

        private void onFileModified()
        {
            lock (scheduleLock)
            {
                scheduleTimer.Stop();
                scheduleTimer.Start();
            }
        }

        private void ScheduleTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                LogWriter.Info("Viewer settings file changed");
                ViewerStorageFactory.DefaultStorage.LoadSettings();
                SettingsFileChanged?.Invoke();

                string userTypeInfo = getUserTypeInfo();
                if (userTypeInfo != currentUserTypeInfo)
                {
                    currentUserTypeInfo = userTypeInfo;
                    UserTypeInfoChanged?.Invoke();
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in reading the changed settings file: " + ex.Message);
            }
        }

        private static string getUserTypeInfo()
        {
            UserTypeInfo userTypeInfo;
            ViewerStorageFactory.DefaultStorage.GetUserTypeInfoSetting(out userTypeInfo);
            return JsonConvert.SerializeObject(userTypeInfo);
        }
    }
}
