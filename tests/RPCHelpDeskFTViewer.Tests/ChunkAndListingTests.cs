using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ObbeZa;
using Xunit;

namespace RPCHelpDeskFTViewer.Tests
{
    // File chunks go to the host zlib-compressed (CompressionHelper); listings come back as gzip JSON (CommonEnum).
    public class ChunkAndListingTests
    {
        [Fact]
        public void Chunk_compressed_for_the_host_comes_back_unchanged()
        {
            byte[] chunk = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("0123456789abcdef", 4096)));
            CompressionHelper helper = new CompressionHelper();

            byte[] compressed = helper.CompressData(chunk);

            Assert.True(compressed.Length < chunk.Length);
            Assert.Equal(chunk, helper.UncompressData(compressed));
        }

        [Fact]
        public void Chunk_uses_zlib_framing_that_a_plain_zlib_peer_reads_and_writes()
        {
            CompressionHelper helper = new CompressionHelper();
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("RemotePC chunk data ", 3)));

            // what a standard zlib (the host's) makes of the same bytes
            byte[] fromZlib = { 120, 156, 11, 74, 205, 205, 47, 73, 13, 112, 86, 72, 206, 40, 205, 203, 86, 72, 73, 44, 73, 84, 8, 34, 82, 12, 0, 142, 123, 21, 55 };
            Assert.Equal(data, helper.UncompressData(fromZlib));

            // and ours: 2-byte header, raw deflate, Adler-32 of the data big-endian at the end
            byte[] ours = helper.CompressData(data);
            Assert.Equal(0x78, ours[0]);
            Assert.Equal(0, ((ours[0] << 8) | ours[1]) % 31);
            Assert.Equal(new byte[] { 0x8E, 0x7B, 0x15, 0x37 }, ours.Skip(ours.Length - 4).ToArray());
            using (var inflater = new DeflateStream(new MemoryStream(ours, 2, ours.Length - 6), CompressionMode.Decompress))
            using (var result = new MemoryStream())
            {
                inflater.CopyTo(result);
                Assert.Equal(data, result.ToArray());
            }
        }

        [Fact]
        public void Uncompress_of_no_data_gives_null_and_of_a_broken_chunk_throws()
        {
            CompressionHelper helper = new CompressionHelper();
            Assert.Null(helper.UncompressData(null));
            Assert.ThrowsAny<Exception>(() => helper.UncompressData(new byte[] { 1, 2, 3, 4, 5 }));
        }

        [Fact]
        public void Gzip_json_listing_is_read_back()
        {
            string listing = "[{\"nType\":1,\"m_name\":\"Docs\",\"lsize\":\"0\",\"m_lmd\":\"01/02/2024 10:00:00\",\"m_FullPath\":\"C:\\\\Docs\"}," +
                             "{\"nType\":0,\"m_name\":\"résumé.txt\",\"lsize\":\"12\",\"m_lmd\":\"01/02/2024 10:00:00\",\"m_FullPath\":\"C:\\\\résumé.txt\"}]";

            byte[] zipped = CommonEnum.GetInstance.ZipStringToByteArray(listing);

            Assert.Equal(0x1f, zipped[0]);
            Assert.Equal(0x8b, zipped[1]);
            Assert.Equal(listing, CommonEnum.GetInstance.UnZipByteArrayToString(zipped));
        }

        [Fact]
        public void Parent_of_a_long_unc_path_keeps_one_separator_after_the_prefix()
        {
            string error;
            Assert.Equal(@"\\?\UNC\server\share\dir", LongFilePathHandler.GetLongPathDirectoryName(@"\\?\UNC\server\share\dir\file.txt", out error));
        }

        [Fact]
        public void Listing_that_is_not_gzip_reads_as_empty()
        {
            Assert.Equal(string.Empty, CommonEnum.GetInstance.UnZipByteArrayToString(Encoding.UTF8.GetBytes("[]")));
            Assert.Equal(string.Empty, CommonEnum.GetInstance.UnZipByteArrayToString(new byte[0]));
        }
    }
}
