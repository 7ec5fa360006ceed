// Stand-in for the zlib.net library (ComponentAce, namespace zlib; not served): ZOutputStream / ZInputStream / zlibConst.
// The zlib (RFC 1950) format is the framework's DeflateStream (RFC 1951) inside a 2-byte header and an Adler-32 trailer.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public static class zlibConst
    {
        public const int Z_NO_COMPRESSION = 0;
        public const int Z_BEST_SPEED = 1;
        public const int Z_BEST_COMPRESSION = 9;
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    internal static class Adler32
    {
        public static uint Update(uint adler, byte[] buffer, int offset, int count)
        {
            uint a = adler & 0xFFFF, b = adler >> 16;
            for (int i = offset; i < offset + count; i++)
            {
                a = (a + buffer[i]) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }

    // Writing into a ZOutputStream built with a level compresses into the wrapped stream;
    // built without a level it decompresses what is written into the wrapped stream.
    public class ZOutputStream : Stream
    {
        private readonly Stream output;
        private readonly bool compress;
        private readonly CompressionLevel level;
        private DeflateStream deflater;
        private uint adler = 1;
        private MemoryStream pending = new MemoryStream();
        private bool finished;

        public ZOutputStream(Stream output)
        {
            this.output = output;
            compress = false;
        }

        public ZOutputStream(Stream output, int level)
        {
            this.output = output;
            compress = true;
            this.level = level == 0 ? CompressionLevel.NoCompression : (level == 1 ? CompressionLevel.Fastest : CompressionLevel.Optimal);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (finished) throw new InvalidOperationException("Stream already finished");
            if (compress)
            {
                if (deflater == null)
                {
                    output.WriteByte(0x78);
                    output.WriteByte(0x9C);
                    deflater = new DeflateStream(output, level, true);
                }
                adler = Adler32.Update(adler, buffer, offset, count);
                deflater.Write(buffer, offset, count);
            }
            else
            {
                pending.Write(buffer, offset, count);
            }
        }

        // Completes the stream: the compressor writes the trailer, the decompressor inflates everything written.
        public void finish()
        {
            if (finished) return;
            finished = true;
            if (compress)
            {
                if (deflater == null)
                {
                    output.WriteByte(0x78);
                    output.WriteByte(0x9C);
                    deflater = new DeflateStream(output, level, true);
                }
                deflater.Dispose();
                output.WriteByte((byte)(adler >> 24));
                output.WriteByte((byte)(adler >> 16));
                output.WriteByte((byte)(adler >> 8));
                output.WriteByte((byte)adler);
            }
            else
            {
                byte[] data = pending.ToArray();
                if (data.Length < 2) throw new IOException("zlib data too short");
                if ((data[0] & 0x0F) != 8 || ((data[0] << 8) | data[1]) % 31 != 0) throw new IOException("Bad zlib header");
                using (DeflateStream inflater = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                {
                    inflater.CopyTo(output);
                }
            }
            output.Flush();
        }

        public override void Flush() { output.Flush(); }
        protected override void Dispose(bool disposing)
        {
            if (disposing && !finished)
                finish();
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    // Reading from a ZInputStream inflates the zlib data of the wrapped stream.
    public class ZInputStream : Stream
    {
        private readonly Stream input;
        private DeflateStream inflater;

        public ZInputStream(Stream input)
        {
            this.input = input;
        }

        private DeflateStream Inflater
        {
            get
            {
                if (inflater == null)
                {
                    int cmf = input.ReadByte(), flg = input.ReadByte();
                    if (cmf < 0 || flg < 0 || (cmf & 0x0F) != 8 || ((cmf << 8) | flg) % 31 != 0) throw new IOException("Bad zlib header");
                    inflater = new DeflateStream(input, CompressionMode.Decompress, true);
                }
                return inflater;
            }
        }

        // Returns the next inflated byte, or -1 at the end.
        public int Read()
        {
            return Inflater.ReadByte();
        }

        public override int Read(byte[] buffer, int offset, int count) { return Inflater.Read(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inflater?.Dispose();
                input.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
