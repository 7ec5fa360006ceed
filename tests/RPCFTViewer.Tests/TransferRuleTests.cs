using ObbeZa;
using Xunit;

namespace RPCFTViewer.Tests
{
    // Rules the viewer-to-host upload rests on: which hosts acknowledge the end of a transfer,
    // and the cursor list CFileListEnumerator fills and CFileTransfer walks
    public class TransferRuleTests
    {
        [Theory]
        [InlineData("7.4", true)]
        [InlineData("8.0", true)]
        [InlineData("7.3.1", false)]
        [InlineData("", false)]
        public void HostsAfter731AcknowledgeTheUpload(string hostVersion, bool expected)
        {
            Assert.Equal(expected, RPCConstants.IsHostVersionAbove(hostVersion, "7.3.1"));
        }

        [Fact]
        public void ArchiveListIsReadInOrderAndRewound()
        {
            var list = new CArchiveList();
            list.add("C:\\a");
            list.add("C:\\b");
            string item = null;
            Assert.Equal(1, list.get(ref item));
            Assert.Equal("C:\\a", item);
            Assert.Equal(1, list.get(ref item));
            Assert.Equal("C:\\b", item);
            Assert.Equal(0, list.get(ref item));
            list.goto_beginning();
            Assert.Equal(1, list.get(ref item));
            Assert.Equal("C:\\a", item);
            list.clear_list();
            Assert.Equal(0, list.get(ref item));
        }
    }
}
