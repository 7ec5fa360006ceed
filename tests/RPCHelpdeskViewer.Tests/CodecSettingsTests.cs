using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ObriTo;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class CodecSettingsTests
    {
        // The settings files lie beside the data folder's parent, a path the classes fix once from App.dataPath ("...\\<product>\\").
        static readonly string CodecRoot = Path.Combine(Path.GetTempPath(), "codec-" + Guid.NewGuid().ToString("N"));

        static void Fresh()
        {
            DataFolder.Use();
            Directory.CreateDirectory(CodecRoot);
            App.dataPath = Path.Combine(CodecRoot, "ProgramData") + "\\HelpDesk Viewer\\";
            File.Delete(CodecJson.Instance.Settings_Codecpath);
            File.Delete(PerformanceCodecJson.Instance.Settings_PVCodecpath);
        }

        static SettingsJsonData HostSettings()
        {
            return JsonConvert.DeserializeObject<SettingsJsonData>(File.ReadAllText(CodecJson.Instance.Settings_Codecpath));
        }

        // With the host service started, the performance host's settings.json is filled from RPCSettings.ini.
        [Fact]
        public void HostSettingsAreFilledFromTheViewerSettings()
        {
            Fresh();
            var ini = new IniFile("RPCSettings.ini");
            ini.Write("ServiceStarted", "1", "General Settings");
            ini.Write("ID", "MAC-9", "General Settings");
            ini.Write("RemoveWallpaper", "1", "General Settings");
            ini.Write("Username", "tech@example.com", "DesktopIconClick");
            ini.Write("tech@example.com", "TOPIC-1", "AT");
            ini.Write("HostAT", "HOST-AT", "tech@example.com");
            ini.Write("AllowWinAuth", "1", "tech@example.com");
            ini.Write("WB", "broker.local", "Broker");
            ini.Write("EntepriseUser", "1", "RPCEnterprise");
            ini.Write("IsDefaultkey", "1", "RegSettings");

            CodecJson.Instance.JsonForCodecSettings();

            SettingsJsonData saved = HostSettings();
            Assert.True(saved.isRegistrationValid);
            Assert.True(saved.configuredAsHost);
            Assert.Equal("tech@example.com", saved.registration.emailAddress);
            Assert.Equal("TOPIC-1", saved.registration.userName);
            Assert.Equal("MAC-9", saved.registration.machineID);
            Assert.Equal("wss://broker.local", saved.registration.brokerServer);
            Assert.Equal("HOST-AT", saved.registration.token);
            Assert.True(saved.accessControlSettings.enableWindowsAuthentication);
            Assert.True(saved.features.enableHideWallPaper);
            Assert.False(saved.accessControlSettings.enablePersonalKeyAuthentication);
            Assert.Null(saved.accessControlSettings.personalKey);
        }

        // Service not started: an empty host settings file and an empty proxy file; an existing file is left as it is.
        [Fact]
        public void HostServiceNotStartedWritesEmptyFiles()
        {
            Fresh();
            File.Delete(CodecJson.Instance.ProxySettings_Codecpath);

            CodecJson.Instance.JsonForCodecSettings();
            CodecJson.Instance.JsonForCodecProxySettings();

            Assert.Null(HostSettings().registration.machineID);
            Assert.Equal("{}", File.ReadAllText(CodecJson.Instance.ProxySettings_Codecpath));
            new IniFile("RPCSettings.ini").Write("ServiceStarted", "1", "General Settings");
            CodecJson.Instance.JsonForCodecSettings();
            Assert.Null(HostSettings().registration.machineID);
        }

        // The performance viewer's settings.json keeps one entry per host, its personal key encrypted.
        [Fact]
        public void ViewerSettingsKeepAPersonalKeyPerHost()
        {
            Fresh();
            PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings();
            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(30);
            PerformanceCodecJson.Instance.UpdateJsonSettingPersonalKey("HOST-1", "pk-1");
            PerformanceCodecJson.Instance.UpdateJsonSettingPersonalKey("HOST-2", "pk-2");
            PerformanceCodecJson.Instance.UpdateJsonSettingPersonalKey("HOST-1", "");

            bool read;
            PerformanceSettingsJsonData saved = PerformanceCodecJson.Instance.ReadJsonSettingsFile(out read);
            Assert.Equal(30, saved.inactivityTimeout);
            Assert.Equal(new[] { "HOST-1", "HOST-2" }, saved.sessionSettings.Select(s => s.machineID));
            Assert.Null(saved.sessionSettings[0].authentication.personalKey);
            string key = saved.sessionSettings[1].authentication.personalKey;
            Assert.NotEqual("pk-2", key);
            Assert.Equal("pk-2", new CryptLib.CryptLib().decrypt(key, CryptLib.CryptLib.getHashSha256("YOUR_ENCRYPTION_KEY", 32), string.Empty));
        }
    }
}
