using System;
using System.IO;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    // The viewer's settings.json (same layout as ViewerHostKeyPopup's PerformanceSettingsJsonData).
    public class ViewerSettings
    {
        [JsonProperty("registration")]
        public RegistrationData Registration { get; set; }

        [JsonProperty("isRegistrationValid")]
        public bool IsRegistrationValid { get; set; }
    }

    public partial class ViewerFileStorage
    {
        private static string settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex Performance Viewer", "settings.json");
        private ViewerSettings settings = new ViewerSettings();
        private readonly object fileLock = new object();

        public ViewerFileStorage()
        {
            LoadSettings();
        }

        public void LoadSettings()
        {
            lock (fileLock)
            {
                try
                {
                    if (File.Exists(settingsPath))
                    {
                        settings = JsonConvert.DeserializeObject<ViewerSettings>(File.ReadAllText(settingsPath));
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Error loading viewer settings.json: " + ex.Message);
                }
                if (settings == null)
                {
                    settings = new ViewerSettings();
                }
            }
        }

        private bool SaveSettings()
        {
            lock (fileLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
                    File.WriteAllText(settingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
                    return true;
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Error saving viewer settings.json: " + ex.Message);
                }
                return false;
            }
        }

        public bool GetRegistrationData(ref RegistrationData data)
        {
            if (settings.Registration != null)
            {
                data = settings.Registration;
            }
            return settings.Registration != null;
        }

        public bool Register(RegistrationData data)
        {
            settings.Registration = data;
            return SaveSettings();
        }

        public bool IsRegistrationValid()
        {
            return settings.IsRegistrationValid;
        }

        public bool SetRegistrationValid(bool valid)
        {
            settings.IsRegistrationValid = valid;
            return SaveSettings();
        }
    }

    public class ViewerStorageFactory
    {
        private static ViewerFileStorage storage = new ViewerFileStorage();

        public static ViewerFileStorage DefaultStorage
        {
            get { return storage; }
        }
    }
}
