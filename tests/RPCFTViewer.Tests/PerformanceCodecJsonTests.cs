using System;
using System.IO;
using System.Linq;
using ObbeZa;
using PerformanceCodec;
using Xunit;

namespace RPCFTViewer.Tests
{
    // The performance viewer's settings.json, where the FT viewer stores a changed host key for a remembered machine
    // (Browser.UpdateHostKeyAtCodecJson reads the sessions and calls UpdateJsonSettingPersonalKey)
    public class PerformanceCodecJsonTests : IDisposable
    {
        private readonly PerformanceCodecJson codec = PerformanceCodecJson.Instance;

        public void Dispose()
        {
            if (File.Exists(codec.Settings_PVCodecpath))
                File.Delete(codec.Settings_PVCodecpath);
            if (Directory.Exists(PerformanceCodecJson.pathForPVCodecJson))
                Directory.Delete(PerformanceCodecJson.pathForPVCodecJson, true);
            if (Directory.Exists(PerformanceCodecJson.pathForCodec) && PerformanceCodecJson.pathForCodec.StartsWith(Path.GetTempPath()))
                Directory.Delete(PerformanceCodecJson.pathForCodec, true);
        }

        [Fact]
        public void ChangedHostKeyIsSavedEncryptedForThatMachineOnly()
        {
            Directory.CreateDirectory(PerformanceCodecJson.pathForPVCodecJson);
            File.WriteAllText(codec.Settings_PVCodecpath,
                "{\"registration\":{\"userName\":\"u\"},\"sessionSettings\":[{\"machineID\":\"HOST\",\"authentication\":{\"remember\":true,\"personalKey\":\"old\"}},"
                + "{\"machineID\":\"OTHER\",\"authentication\":{\"personalKey\":\"kept\"}}]}");

            codec.UpdateJsonSettingPersonalKey("HOST", "new-key");

            bool read;
            PerformanceSettingsJsonData saved = codec.ReadJsonSettingsFile(out read);
            Assert.True(read);
            Assert.Equal("u", saved.registration.userName);
            authentication host = saved.sessionSettings.Single(s => s.machineID == "HOST").authentication;
            Assert.True(host.remember);
            Assert.NotEqual("new-key", host.personalKey);
            Assert.Equal(codec.AESEncrypted("new-key"), host.personalKey);
            Assert.Equal("kept", saved.sessionSettings.Single(s => s.machineID == "OTHER").authentication.personalKey);

            codec.UpdateJsonSettingPersonalKey("HOST", string.Empty);
            Assert.Null(codec.ReadJsonSettingsFile(out read).sessionSettings.Single(s => s.machineID == "HOST").authentication.personalKey);
        }

        [Fact]
        public void WithoutASettingsFileTheKeyStartsOne()
        {
            bool read;
            Assert.Null(codec.ReadJsonSettingsFile(out read));
            Assert.True(read);

            codec.UpdateJsonSettingPersonalKey("HOST", "new-key");

            PerformanceSettingsJsonData saved = codec.ReadJsonSettingsFile(out read);
            Assert.NotNull(saved.registration);
            Assert.Equal(codec.AESEncrypted("new-key"), saved.sessionSettings.Single(s => s.machineID == "HOST").authentication.personalKey);
        }
    }
}
