using ViewerHostKeyPopup;
using Xunit;

namespace RPCHelpDeskViewerHostKeyPopup.Tests
{
    public class PerformanceV2Tests : DataFolderTest
    {
        [Fact]
        public void Personal_key_v2_round_trips_with_the_ini_key()
        {
            string encrypted = PerformanceV2.Instance.encryptV2("clé|ключ");

            Assert.NotEqual("clé|ключ", encrypted);
            Assert.Equal("clé|ключ", PerformanceV2.Instance.decryptV2(encrypted));
            Assert.Equal(string.Empty, PerformanceV2.Instance.encryptV2(string.Empty));
        }

        [Fact]
        public void Encode_and_decode_are_inverse_unicode_base64()
        {
            Assert.Equal("host ü", PerformanceV2.Instance.decode(PerformanceV2.Instance.encode("host ü")));
        }
    }
}
