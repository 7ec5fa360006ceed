using ObbeZa;
using Xunit;

namespace RPCFTViewer.Tests
{
    // The host-key encryption that RPCRegitryAPIs and Browser.3 keep in the INI store (the store itself is 014's IniFile, tested there)
    public class SettingsStoreTests
    {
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
