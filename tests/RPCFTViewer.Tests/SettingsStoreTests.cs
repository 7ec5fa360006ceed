using System;
using System.IO;
using ObbeZa;
using Xunit;

namespace RPCFTViewer.Tests
{
    // The INI store (RPCSettings.ini, HostDesc.ini) and the host-key encryption that RPCRegitryAPIs and Browser.3 keep in it
    public class SettingsStoreTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rpcft-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void IniValuesAreKeptPerSectionAndCanBeDeleted()
        {
            var ini = new IniFile(Path.Combine(folder, "RPCSettings.ini"));
            ini.Write("HostOS", "1", "MAC-A");
            ini.Write("HostOS", "2", "MAC-B");
            ini.Write("ID", "00AA", "General Settings");
            ini.Write("HostOS", "6", "MAC-A");

            var again = new IniFile(Path.Combine(folder, "RPCSettings.ini"));
            Assert.Equal("6", again.Read("HostOS", "MAC-A"));
            Assert.Equal("2", again.Read("hostos", "mac-b"));
            Assert.Equal("00AA", again.Read("ID", "General Settings"));

            again.DeleteKey("HostOS", "MAC-A");
            Assert.Equal(string.Empty, again.Read("HostOS", "MAC-A"));
            Assert.Equal("2", again.Read("HostOS", "MAC-B"));
            Assert.Equal(string.Empty, again.Read("Missing", "Nowhere"));
        }

        [Fact]
        public void RemotePathWithAnyScriptSurvivesTheUnicodeIni()
        {
            var hostDesc = new IniFileForUnicode(Path.Combine(folder, "HostDesc.ini"));
            hostDesc.WriteUnicode("FTRemotePath", "C:\\Users\\Zoë\\Документы\\資料", "MAC-A");
            Assert.Equal("C:\\Users\\Zoë\\Документы\\資料", new IniFileForUnicode(Path.Combine(folder, "HostDesc.ini")).ReadUnicodeData("FTRemotePath", "MAC-A"));
        }

        [Fact]
        public void HostKeyAesRoundTripKeepsNonAsciiText()
        {
            string hostKey = "clé-Пароль-ключ-0123456789-0123456789-0123456789";
            string encrypted = RPCRegitryAPIs.AesHostKeyEncrypt(hostKey);
            Assert.NotEqual(hostKey, encrypted);
            Assert.Equal(hostKey, RPCRegitryAPIs.AesHostKeyDecrypt(encrypted));
        }
    }
}
