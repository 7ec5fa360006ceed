/*
 * Compresses and decompresses byte arrays and files with a zlib port. CopyStream pumps one stream
 * into another. The two array methods run an input MemoryStream through a zlib output stream into
 * a second MemoryStream and return its bytes. uncompressFile instead reads a compressed file
 * through a zlib input stream and writes the inflated bytes to a second file.
 */
using System;
using System.IO;


namespace ZalleRix.CommonClasses
{
    public class CompressionHelper
    {
        public static void CopyStream(Stream input, Stream output)
        {
            // The buffer is 15 << 12 = 61440 bytes. The loop stops when Read returns 0, and then
            // the output is flushed.
            byte[] buffer = new byte[15 << 12];
            int len;
            while ((len = input.Read(buffer, 0, 15 << 12)) > 0)
            {
                output.Write(buffer, 0, len);
            }
            output.Flush();
        }

        public byte[] compressFileAndWriteToFile(byte[] inData)
        {
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outMemoryStream, zlib.zlibConst.Z_DEFAULT_COMPRESSION))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                // finish() writes the remaining compressed data and the trailer, so calling
                // ToArray before it would return incomplete output.
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        private static byte[] GetBytes(String str)
        {
            // Copies the raw UTF-16 code units at two bytes per char, so "ab" gives 4 bytes with
            // no encoding step.
            byte[] bytes = new byte[str.Length * sizeof(System.Char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public byte[] uncompressFileAndWriteToFile(byte[] inData)
        {
            if (inData == null)
            {
                JALVERAViewerDnDLog.WriteLogFile("uncompressFileAndWriteToFile: inData is null");
                return null;
            }

            // This ZOutputStream is built without a compression level, which in this zlib port
            // makes it inflate the data written to it rather than deflate it.
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }  
        }
        
        public byte[] uncompressFile(String inFile, String outFile)
        {
            int len = 0;
            int end = -1;
            byte[] outData = null;
            Stream outStream = new MemoryStream();
            using (zlib.ZInputStream inZStream = new zlib.ZInputStream(File.Open(inFile, FileMode.Open, FileAccess.Read)))
            {
                while (end != (len = inZStream.Read()))
                {
                    outStream.WriteByte((byte)len);
                } 
            }
            // Convert.ToInt32 throws OverflowException if the inflated data is longer than
            // int.MaxValue bytes.
            int count = Convert.ToInt32(outStream.Length);
            outData = new byte[count];
            outStream.Position = 0;
            outStream.Read(outData, 0, count);
            outStream.Close();

            using (StreamWriter sw = new StreamWriter(outFile))
            {
                sw.BaseStream.Write(outData, 0, outData.Length);
            }
            return outData;
        }
    }
}
