// Stand-in for the zlib.net library (ComponentAce, namespace zlib; not served): ZOutputStream / ZInputStream / zlibConst,
// handing on to the served DotNetZip package, whose ZlibStream reads and writes the same zlib (RFC 1950) format.
using System.IO;
using Ionic.Zlib;

namespace zlib
{
    public static class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    // Writing into a ZOutputStream built with a level compresses into the wrapped stream;
    // built without a level it decompresses what is written into the wrapped stream.
    public class ZOutputStream : ZlibStream
    {
        public ZOutputStream(Stream output) : base(output, CompressionMode.Decompress, true) { }

        public ZOutputStream(Stream output, int level)
            : base(output, CompressionMode.Compress, level < 0 ? CompressionLevel.Default : (CompressionLevel)level, true) { }

        // Completes the stream into the wrapped one, which stays open.
        public void finish()
        {
            Close();
        }
    }

    // Reading from a ZInputStream inflates the zlib data of the wrapped stream.
    public class ZInputStream : ZlibStream
    {
        public ZInputStream(Stream input) : base(input, CompressionMode.Decompress) { }

        // Returns the next inflated byte, or -1 at the end.
        public int Read()
        {
            return ReadByte();
        }
    }
}
