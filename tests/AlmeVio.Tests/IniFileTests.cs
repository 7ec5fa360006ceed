using System.IO;
using Xunit;

namespace AlmeVio.Tests
{
    public class IniFileTests
    {
        // Names are found without regard to case, keys stay in their section, a null value removes the key, a null key
        // the section, and values keep any '=' they hold.
        [Fact]
        public void ReadsAndWritesKeysBySection()
        {
            string folder = DataFolder.Use();
            var ini = new IniFile("RPCSettings.ini");
            ini.Write("Username", "a@b.com", "DesktopIconClick");
            ini.Write("ViewerAT", "x=y==", "AT");
            ini.Write("Username", "other", "AT");

            Assert.True(File.Exists(Path.Combine(folder, "RPCSettings.ini")));
            Assert.Equal("a@b.com", new IniFile("RPCSettings.ini").Read("username", "desktopiconclick"));
            Assert.Equal("x=y==", ini.Read("ViewerAT", "AT"));
            Assert.Equal("", ini.Read("Missing", "AT"));

            ini.Write("Username", "c@d.com", "DesktopIconClick");
            Assert.Equal("c@d.com", ini.Read("Username", "DesktopIconClick"));
            Assert.Equal("other", ini.Read("Username", "AT"));

            ini.DeleteKey("ViewerAT", "AT");
            Assert.Equal("", ini.Read("ViewerAT", "AT"));
            Assert.Equal("other", ini.Read("Username", "AT"));

            ini.DeleteSection("AT");
            Assert.Equal("", ini.Read("Username", "AT"));
            Assert.Equal("c@d.com", ini.Read("Username", "DesktopIconClick"));
        }
    }
}
