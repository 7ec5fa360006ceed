using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZalleRix.CommonClasses;

namespace BelneLor.Tests
{
    // The plain logic under the transfer engines (run under Mono: nothing here loads App or a window).
    public class TransferDataTests
    {
        static byte[] Sample()
        {
            var text = new StringBuilder();
            for (int i = 0; i < 2000; i++) text.Append("line " + i + " of a file copied by drag and drop\r\n");
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        [Fact]
        public void ArchiveListHandsBackItemsInOrderRewindsAndClears()
        {
            var list = new CArchiveList();
            list.add(@"C:\Data\a.txt");
            list.add(@"C:\Data\Sub\");
            string item = null;

            Assert.Equal(1, list.get(ref item));
            Assert.Equal(@"C:\Data\a.txt", item);
            Assert.Equal(1, list.get(ref item));
            Assert.Equal(@"C:\Data\Sub\", item);
            Assert.Equal(0, list.get(ref item));

            list.goto_beginning();
            Assert.Equal(1, list.get(ref item));
            Assert.Equal(@"C:\Data\a.txt", item);

            list.clear_list();
            Assert.Equal(0, list.get(ref item));
        }

        [Fact]
        public void ChunkSurvivesCompressionAndEncryptionRoundTrip()
        {
            byte[] chunk = Sample();
            var compress = new CompressionHelper();
            var aes = new AESEncryptionTool();

            byte[] packed = compress.compressFileAndWriteToFile(chunk);
            byte[] sealedChunk = aes.EncryptData(packed);
            Assert.True(packed.Length < chunk.Length);
            Assert.False(sealedChunk.SequenceEqual(packed));

            Assert.Equal(chunk, compress.uncompressFileAndWriteToFile(aes.DecryptData(sealedChunk)));
        }

        [Fact]
        public void UncompressFileWritesTheDataItself()
        {
            byte[] data = Sample();
            string packedFile = Path.GetTempFileName(), outFile = Path.GetTempFileName();
            try
            {
                var compress = new CompressionHelper();
                File.WriteAllBytes(packedFile, compress.compressFileAndWriteToFile(data));

                Assert.Equal(data, compress.uncompressFile(packedFile, outFile));
                Assert.Equal(data, File.ReadAllBytes(outFile));
            }
            finally
            {
                File.Delete(packedFile);
                File.Delete(outFile);
            }
        }

        // CommonEnum (internal) zips the JSON enumeration into the chunks sent to the host, and maps paths.
        static readonly Type CommonEnum = typeof(CArchiveList).Assembly.GetType("ZalleRix.CommonEnum");
        static object Enum() => CommonEnum.GetProperty("GetInstance").GetValue(null);
        static object Call(string name, params object[] args) => CommonEnum.GetMethod(name).Invoke(Enum(), args);

        [Fact]
        public void JsonEnumerationSurvivesZipRoundTrip()
        {
            string json = "[{\"filepath\":\"C:\\\\Données\\\\报告.docx\",\"size\":1048576,\"lmd\":\"01/02/2024 10:00:00\",\"type\":0}]";

            var zipped = (byte[])Call("ZipStringToByteArray", json);

            Assert.Equal(json, (string)Call("UnZipByteArrayToString", zipped));
        }

        [Fact]
        public void PathHelpersMapViewerPathsOntoTheHostAndStripBadCharacters()
        {
            Assert.Equal(@"D:\Drop\Sub\a.txt", (string)Call("LocalToRemotePath", @"C:\Data\Sub\a.txt", @"D:\Drop\", @"C:\Data"));
            Assert.Equal(@"C:\Data\ab.txt", (string)Call("ValidateFilePath", "C:\\Data\\a<b>\t.txt"));
            Assert.Equal(@"C:\Data\plain.txt", (string)Call("ValidateFilePath", @"C:\Data\plain.txt"));
        }

        [Fact]
        public async Task UdpReaderWithoutTimeLimitIsReleasedWhenTheReceiveLoopEnds()
        {
            using (var host = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var viewer = new RPCUDPSocket { remotepairinfo = "127.0.0.1:" + ((IPEndPoint)host.Client.LocalEndPoint).Port };
                Task connect = Task.Run(() => viewer.ConnectToHostUDP());
                IPEndPoint from = null;
                host.Receive(ref from);
                host.Send(new byte[] { 0xFF }, 1, from);
                Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(10000)));
                Assert.True(viewer.IsConnected);

                Task read = Task.Run(() => { byte[] data = new byte[1]; viewer.RecieveDataAsBinary(ref data, 1, -1); });
                viewer.CloseConnection();

                Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
                await Assert.ThrowsAsync<SocketException>(() => read);
            }
        }
    }
}
