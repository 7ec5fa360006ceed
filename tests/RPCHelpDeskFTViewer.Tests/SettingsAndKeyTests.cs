using System;
using System.IO;
using ObbeZa;
using Xunit;

namespace RPCHelpDeskFTViewer.Tests
{
    // The viewer's INI stores (JALVERASettings.ini, RPCSettings.ini, HostDesc.ini) and the stored host key.
    public class SettingsAndKeyTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ftviewer-ini-" + Guid.NewGuid().ToString("N"));

        public SettingsAndKeyTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Start_up_keys_are_read_per_section_and_deleted_after_use()
        {
            string path = Path.Combine(folder, "JALVERASettings.ini");
            File.WriteAllText(path, "[General Settings]\r\ndebugftlog=1\r\nLanDataIV=abc=def\r\n[HOSTMAC1]\r\nFTHostIPAddress=127.0.0.1\r\nHostOS=2\r\n");
            IniFile ini = new IniFile(path);

            Assert.Equal("1", ini.Read("debugftlog", "General Settings"));
            Assert.Equal("abc=def", ini.Read("LanDataIV", "General Settings"));
            Assert.Equal("127.0.0.1", ini.Read("FTHostIPAddress", "HOSTMAC1"));
            Assert.Equal(string.Empty, ini.Read("FTHostIPAddress", "General Settings"));

            // App.OnStartup reads FTHostIPAddress, then deletes it; the rest of the section stays
            ini.DeleteKey("FTHostIPAddress", "HOSTMAC1");
            Assert.Equal(string.Empty, new IniFile(path).Read("FTHostIPAddress", "HOSTMAC1"));
            Assert.Equal("2", new IniFile(path).Read("HostOS", "HOSTMAC1"));
        }

        [Fact]
        public void Written_keys_replace_old_values_and_open_new_sections()
        {
            string path = Path.Combine(folder, "RPCSettings.ini");
            IniFile ini = new IniFile(path);
            ini.Write("Orientation", "Landscape", "Printer Preference");
            ini.Write("Paper Count", "2", "Printer Preference");
            ini.Write("Orientation", "Portrait", "Printer Preference");
            ini.Write("ConnectedHost", "HOSTMAC1", "General Settings");

            IniFile again = new IniFile(path);
            Assert.Equal("Portrait", again.Read("Orientation", "Printer Preference"));
            Assert.Equal("2", again.Read("Paper Count", "Printer Preference"));
            Assert.Equal("HOSTMAC1", again.Read("ConnectedHost", "General Settings"));
        }

        [Fact]
        public void Host_descriptions_keep_any_script()
        {
            string path = Path.Combine(folder, "HostDesc.ini");
            IniFileForUnicode ini = new IniFileForUnicode(path);
            ini.WriteUnicode("FTRemotePath", @"D:\Документы\資料", "HOSTMAC1", null);

            Assert.Equal(@"D:\Документы\資料", new IniFileForUnicode(path).ReadUnicodeData("FTRemotePath", "HOSTMAC1"));
        }

        [Fact]
        public void Stored_host_key_decrypts_to_the_key_and_garbage_to_nothing()
        {
            string stored = RPCRegitryAPIs.AesHostKeyEncrypt("my-Personal_key 42");

            Assert.NotEqual("my-Personal_key 42", stored);
            Assert.Equal("my-Personal_key 42", RPCRegitryAPIs.AesHostKeyDecrypt(stored));
            Assert.Equal(string.Empty, RPCRegitryAPIs.AesHostKeyDecrypt("not base64!"));
        }
    }
}
