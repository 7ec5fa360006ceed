/*
 * Compresses and decompresses whole byte arrays in memory with the zlib library. Both methods push
 * data through a ZOutputStream into a MemoryStream. Built with a compression level, the stream
 * deflates; built without one, it inflates. So UncompressData expects zlib-compressed input, and
 * on null input it logs and returns null.
 */
namespace ObbeZa
{
    using System.IO;
    using System.Linq;
    using zlib;

    public class CompressionHelper
    {
        public byte[] CompressData(byte[] inData)
        {
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream, zlibConst.Z_DEFAULT_COMPRESSION))
            {
                outZStream.Write(inData, 0, inData.Length);
                // finish writes out the data zlib still holds, so it must come before ToArray or
                // the returned bytes are cut short.
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        public byte[] UncompressData(byte[] inData)
        {
            if (inData == null)
            {
                RPCFTLog.WriteLogFile("UncompressData: inData is null");
                return null;
            }

            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                // Input is fed to the inflater in chunks of up to 1 MB; the last read returns 0
                // and ends the loop.
                byte[] localbuff = new byte[1024 * 1024];
                int bytesRead;
                while ((bytesRead = inMemoryStream.Read(localbuff, 0, localbuff.Length)) > 0)
                {
                    outZStream.Write(localbuff, 0, bytesRead);
                }
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }
    }
}
