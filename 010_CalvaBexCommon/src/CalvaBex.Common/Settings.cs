using System.Collections.Generic;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    // Host settings.json, proxySettings.json and connectionSettings.json models read and written by FileStorage.
    public class Settings
    {
        [JsonProperty("registration")]
        public RegistrationData Registration { get; set; }

        [JsonProperty("udpSwitchDelay")]
        public int UDPSwitchDelay { get; set; }

        [JsonProperty("configuredAsHost")]
        public bool ConfiguredAsHost { get; set; }

        [JsonProperty("enableHost")]
        public bool EnableHost { get; set; }

        [JsonProperty("features")]
        public RpcAppFeatures Features { get; set; }

        [JsonProperty("isRegistrationValid")]
        public bool IsRegistrationValid { get; set; }

        [JsonProperty("accessControlSettings")]
        public HostAccessControlSettings AccessControlSettings { get; set; }

        [JsonProperty("hostHelpDeskSettings")]
        public HostHelpDeskSettings HostHelpDeskSettings { get; set; }

        [JsonProperty("attendedSettings")]
        public HostHelpDeskSettings AttendedSettings { get; set; }

        public Settings()
        {
            Features = new RpcAppFeatures();
            AccessControlSettings = new HostAccessControlSettings();
        }
    }

    public class RegistrationData
    {
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("brokerServer")]
        public string BrokerServer { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("machineID")]
        public string MachineID { get; set; }

        [JsonProperty("browserID")]
        public string BrowserID { get; set; }

        public string GetTokenOwner()
        {
            return string.IsNullOrWhiteSpace(EmailAddress) ? UserName : EmailAddress;
        }

        public bool isValid()
        {
            return !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Token) && !string.IsNullOrWhiteSpace(BrokerServer);
        }

        public override bool Equals(object obj)
        {
            RegistrationData other = obj as RegistrationData;
            return other != null && EmailAddress == other.EmailAddress && UserName == other.UserName && BrokerServer == other.BrokerServer
                && Token == other.Token && MachineID == other.MachineID && BrowserID == other.BrowserID;
        }

        public override int GetHashCode()
        {
            return (Token ?? string.Empty).GetHashCode();
        }
    }

    public class HostHelpDeskSettings
    {
    }

    public class ProxyServers : List<ProxyServerModel>
    {
    }

    public class ProxySettings
    {
        [JsonProperty("nearestServers")]
        public ProxyServers NearestServers { get; set; }

        [JsonProperty("preferedRelayServer")]
        public string PreferedRelayServer { get; set; }
    }

    public class ConnectionSettings
    {
        [JsonProperty("connectionSetting")]
        public List<ConnectionSetting> ConnectionSetting { get; set; }
    }

    public class ConnectionSetting
    {
        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("connectionInfo")]
        public ConnectionInfo Info { get; set; }

        public ConnectionInfo GetConnectionInfo()
        {
            return Info;
        }
    }

    public class ConnectionInfo
    {
        public ConnectionSetting GetConnectionSetting(string machineId)
        {
            return new ConnectionSetting { MachineId = machineId, Info = this };
        }
    }

    public interface ISettingsStorage
    {
        void LoadSettings();
        bool GetRegistrationDataHost(out RegistrationData data);
        int GetUDPSwitchingDelay();
        bool IsRegisteredAsHost();
        bool IsHostEnabled();
        RpcAppFeatures GetFeatures();
        bool IsRegistrationValidHost();
        ProxyServers NearestServers();
        string PrefferedRelayServer();
        bool RegisterHost(RegistrationData data);
        bool RegisterAsHost(bool register);
        bool EnableHost(bool enable);
        bool SetNearestServers(ProxyServers nearestServers);
        bool SetUDPEnabled(bool enabled);
        bool SetUDPSwitchingDelay(int delay);
        bool SetRegistrationValidHost(bool valid);
        bool SetRemoveWallpaperEnabled(bool enabled = true);
        HostAccessControlSettings GetAccessControlSettings();
        bool SetPersonalKey(string personalKey);
        bool EnableWindowsAuthentication(bool enabled);
        bool GetConnectionSettings(string machineId, out ConnectionInfo data);
        bool SetConnectionSettings(string machineId, ConnectionInfo connectionInfo);
        bool GetShowAccessDetailsFeature();
        HostHelpDeskSettings GetHostHelpDeskSettings();
        HostHelpDeskSettings GetAttendedSettings();
    }
}
