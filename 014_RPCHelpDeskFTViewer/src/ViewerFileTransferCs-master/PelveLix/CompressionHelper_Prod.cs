/*
 * Does the same zlib round trip as the non-Prod helper, but both directions share CopyStream.
 * CopyStream moves a whole input stream into the zlib stream in reads of up to 1 MB. CompressData
 * deflates at the default level. UncompressData inflates zlib data, and on null input it logs and
 * returns null.
 */
namespace ObbeZa
{
    using System.IO;
    using System.Linq;
    using zlib;

    public class CompressionHelper_Prod
    {
        // Copies data in chunks of 1 MB
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[1024 * 1024];
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
            // Flush runs once, after the last chunk; callers still call finish afterwards to
            // complete the zlib stream.
            output.Flush();
        }

        public byte[] CompressData(byte[] inData)
        {
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream, zlibConst.Z_DEFAULT_COMPRESSION))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        public byte[] UncompressData(byte[] inData)
        {
            if (inData == null)
            {
                RPCFTLog.WriteLogFile("uncompressFileAndWriteToFile: inData is null");
                return null;
            }
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                // The input has to be a complete zlib stream; bytes are inflated as they pass
                // through, and finish then writes out what remains.
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }
    }
}
