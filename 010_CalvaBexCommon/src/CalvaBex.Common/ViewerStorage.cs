using System;
using System.Collections.Generic;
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

        [JsonProperty("rememberMe")]
        public bool RememberMe { get; set; }

        [JsonProperty("inactivityTimeout")]
        public int InactivityTimeout { get; set; }

        [JsonProperty("recordingFilePath")]
        public string RecordingFilePath { get; set; }

        [JsonProperty("ipAddress")]
        public string IPAddress { get; set; }

        [JsonProperty("accounts")]
        public List<string> Accounts { get; set; } = new List<string>();

        [JsonProperty("groups")]
        public List<Group> Groups { get; set; } = new List<Group>();

        [JsonProperty("sessionSettings")]
        public List<SessionSetting> SessionSettings { get; set; } = new List<SessionSetting>();

        [JsonProperty("userTypeInfo")]
        public UserTypeInfo UserTypeInfo { get; set; }

        [JsonProperty("userComputerSettings")]
        public UserComputerSetting UserComputerSettings { get; set; }

        [JsonProperty("preferenceSettings")]
        public PreferenceSettings PreferenceSettings { get; set; }
    }

    public class PreferenceSettings
    {
        [JsonProperty("enable_recording")]
        public bool EnableRecording { get; set; }
    }

    public class Group
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isExpanded")]
        public bool IsExpanded { get; set; }
    }

    public class SessionSetting
    {
        [JsonProperty("machineID")]
        public string MachineName { get; set; }

        [JsonProperty("authentication")]
        public SessionSettingAuthentication Authentication { get; set; }
    }

    public class SessionSettingAuthentication
    {
        [JsonProperty("remember")]
        public bool Remember { get; set; }

        [JsonProperty("personalKey")]
        public string PersonalKey { get; set; }

        [JsonProperty("personalKeyV2")]
        public string PersonalKeyV2 { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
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

        public bool IsRememberMe()
        {
            return settings.RememberMe;
        }

        public bool SetRememberMe(bool remember)
        {
            settings.RememberMe = remember;
            return SaveSettings();
        }

        public List<string> GetAccounts()
        {
            return new List<string>(settings.Accounts ?? new List<string>());
        }

        public bool AddAccount(string emailAddress)
        {
            if (settings.Accounts == null)
            {
                settings.Accounts = new List<string>();
            }
            settings.Accounts.Remove(emailAddress);
            settings.Accounts.Insert(0, emailAddress);
            return SaveSettings();
        }

        public int InactivityTimeout()
        {
            return settings.InactivityTimeout;
        }

        public bool SetInactivityTimeout(int minutes)
        {
            settings.InactivityTimeout = minutes;
            return SaveSettings();
        }

        public string RecordingFilePath()
        {
            return settings.RecordingFilePath;
        }

        public bool SetRecordingFilePath(string path)
        {
            settings.RecordingFilePath = path;
            return SaveSettings();
        }

        public bool EnableRecording()
        {
            return settings.PreferenceSettings != null && settings.PreferenceSettings.EnableRecording;
        }

        public string GetIPAddress()
        {
            return settings.IPAddress;
        }

        public bool SetIPAddress(string ipAddress)
        {
            settings.IPAddress = ipAddress;
            return SaveSettings();
        }

        public List<Group> GetGroups()
        {
            return new List<Group>(settings.Groups ?? new List<Group>());
        }

        public bool AddGroup(string id, bool isExpanded)
        {
            if (settings.Groups == null)
            {
                settings.Groups = new List<Group>();
            }
            Group group = settings.Groups.Find(g => g.Id == id);
            if (group == null)
            {
                settings.Groups.Add(new Group { Id = id, IsExpanded = isExpanded });
            }
            else
            {
                group.IsExpanded = isExpanded;
            }
            return SaveSettings();
        }

        public bool GetSessionSetting(string machineId, ref SessionSetting sessionSetting)
        {
            SessionSetting found = settings.SessionSettings == null ? null : settings.SessionSettings.Find(s => s.MachineName == machineId);
            sessionSetting = found;
            return found != null;
        }

        public bool SetSessionSetting(string machineId, SessionSetting sessionSetting)
        {
            if (settings.SessionSettings == null)
            {
                settings.SessionSettings = new List<SessionSetting>();
            }
            settings.SessionSettings.RemoveAll(s => s.MachineName == machineId);
            settings.SessionSettings.Add(sessionSetting);
            return SaveSettings();
        }

        public bool GetUserTypeInfoSetting(out UserTypeInfo userTypeInfo)
        {
            userTypeInfo = settings.UserTypeInfo;
            return userTypeInfo != null;
        }

        public bool SetUserTypeInfoSetting(UserTypeInfo userTypeInfo)
        {
            settings.UserTypeInfo = userTypeInfo;
            return SaveSettings();
        }

        public bool GetUserComputerSetting(out UserComputerSetting userComputerSetting)
        {
            userComputerSetting = settings.UserComputerSettings;
            return userComputerSetting != null;
        }

        public bool SetUserComputerSetting(UserComputerSetting userComputerSetting)
        {
            settings.UserComputerSettings = userComputerSetting;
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
