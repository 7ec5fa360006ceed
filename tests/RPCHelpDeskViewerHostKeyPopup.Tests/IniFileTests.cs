using System.IO;
using ViewerHostKeyPopup;
using Xunit;

namespace RPCHelpDeskViewerHostKeyPopup.Tests
{
    public class IniFileTests : DataFolderTest
    {
        [Fact]
        public void Written_values_are_read_back_per_section_ignoring_case()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            ini.Write("AuthenticateHost", "1", "UserAccess");
            ini.Write("AuthenticateHost", "0", "userACCESS");
            ini.Write("HostKey", "a=b", "My Host");

            Assert.Equal("0", ini.Read("authenticatehost", "UserAccess"));
            Assert.Equal("a=b", ini.Read("HostKey", "My Host"));
            Assert.Equal(string.Empty, ini.Read("HostKey", "UserAccess"));
            Assert.NotEqual(string.Empty, ini.Read("SeaPerformance", "General Settings"));
            Assert.Equal(1, System.Array.FindAll(File.ReadAllLines(Path.Combine(Folder, "RPCSettings.ini")), l => l.StartsWith("AuthenticateHost")).Length);
        }

        [Fact]
        public void A_missing_file_reads_as_empty()
        {
            Assert.Equal(string.Empty, new IniFile("PerformanceViewer.INI").Read("perfpath", "Path"));
        }
    }
}
