using System.IO;
using Ionic.Zlib;

namespace ObbeZa
{
    // zlib inflate of the compressed chunks the host sends (H2V download and the JSON listing), through DotNetZip's ZlibStream
    public class CompressionHelper
    {
        public byte[] uncompressFileAndWriteToFile(byte[] inData)
        {
            if (inData == null)
            {
                RPCFTLog.WriteLogFile("uncompressFileAndWriteToFile: inData is null");
                return null;
            }
            return ZlibStream.UncompressBuffer(inData);
        }
    }
}
