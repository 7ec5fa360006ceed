using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ViewerHostKeyPopup;
using Xunit;

namespace RPCHelpDeskViewerHostKeyPopup.Tests
{
    public class PerformanceCodecJsonTests : DataFolderTest
    {
        private static SessionSettings Credentials(string machineId, bool remember)
        {
            return new SessionSettings
            {
                machineID = machineId,
                authentication = new authentication { remember = remember, personalKey = "pk-1", userName = "bob", password = "pw" }
            };
        }

        private PerformanceSettingsJsonData Saved()
        {
            return JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(File.ReadAllText(App.Settings_PVCodecpath));
        }

        private static string DecryptV1(string text)
        {
            CryptLib.CryptLib crypt = new CryptLib.CryptLib();
            return crypt.decrypt(text, CryptLib.CryptLib.getHashSha256(SeaKey, 32), string.Empty);
        }

        [Fact]
        public void Remembered_credentials_replace_the_hosts_entry_encrypted_v1_and_v2()
        {
            File.WriteAllText(App.Settings_PVCodecpath,
                "{\"registration\":{\"userName\":\"u\"},\"sessionSettings\":[{\"machineID\":\"HOST\",\"authentication\":{\"remember\":true,\"personalKey\":\"old\"}},{\"machineID\":\"OTHER\",\"authentication\":{\"remember\":false}}]}");

            PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(Credentials("HOST", true));

            PerformanceSettingsJsonData saved = Saved();
            Assert.Equal("u", saved.registration.userName);
            Assert.Equal(new[] { "OTHER", "HOST" }, saved.sessionSettings.Select(s => s.machineID));
            authentication auth = saved.sessionSettings.Single(s => s.machineID == "HOST").authentication;
            Assert.Equal("pk-1", DecryptV1(auth.personalKey));
            Assert.Equal("pk-1", PerformanceV2.Instance.decryptV2(auth.personalKeyV2));
            Assert.Equal("bob", DecryptV1(auth.userName));
            Assert.Equal("pw", DecryptV1(auth.password));
        }

        [Fact]
        public void Not_remembering_keeps_the_entry_without_credentials()
        {
            File.WriteAllText(App.Settings_PVCodecpath, "{\"sessionSettings\":[]}");

            PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(Credentials("HOST", false));

            authentication auth = Saved().sessionSettings.Single().authentication;
            Assert.False(auth.remember);
            Assert.Null(auth.personalKey);
            Assert.Null(auth.personalKeyV2);
            Assert.Null(auth.userName);
            Assert.Null(auth.password);
        }

        [Fact]
        public void Credentials_are_saved_when_the_file_has_no_session_settings()
        {
            File.WriteAllText(App.Settings_PVCodecpath, "{\"isRegistrationValid\":true}");

            PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(Credentials("HOST", true));

            Assert.Equal("HOST", Saved().sessionSettings.Single().machineID);
        }

        [Fact]
        public void Removing_and_clearing_drop_the_remembered_entries()
        {
            File.WriteAllText(App.Settings_PVCodecpath,
                "{\"sessionSettings\":[{\"machineID\":\"HOST\"},{\"machineID\":\"OTHER\"}]}");

            PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication("HOST");
            Assert.Equal("OTHER", Saved().sessionSettings.Single().machineID);

            PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(null);
            Assert.Empty(Saved().sessionSettings);
        }
    }
}
