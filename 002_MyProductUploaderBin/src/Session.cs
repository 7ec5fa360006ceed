/*
 * Appends timestamped error lines to text log files and swallows every failure, so logging never
 * throws to its caller. The exception overload appends the exception's source and message to a
 * file under App.dataPath. The string overload writes to App.sLogFilePath: it creates the file if
 * absent, or cuts it down to its newest half megabyte once it passes one megabyte, then appends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace LordeFen
{
    public static class Log
    {
        /// <summary>
        /// This function writes the ExceptionLists to the log file.
        /// </summary>
        public static void WriteErrorLog(Exception ex)
        {
            StreamWriter s1 = null;

            try
            {
                // Append mode keeps earlier entries, and the writer creates the file if it is
                // absent.
                s1 = new StreamWriter(App.dataPath + "\\LordeFen.txt", true);
                s1.WriteLine(DateTime.Now.ToString() + ": " + ex.Source.ToString().Trim() + "; " + ex.Message.ToString().Trim());
                s1.Flush();
                s1.Close();
            }
            catch
            { }
        }



        /// <summary>
        /// This function writes the ExceptionLists to the log file.
        /// </summary>
        public static void WriteErrorLog(String sExceptionName)
        {
            try
            {
                StreamWriter objStreamWriter = null;

                try
                {
                    // A new file needs no size check, so it is created directly; otherwise the
                    // file is trimmed before an append writer is opened.
                    if (!File.Exists(App.sLogFilePath))
                    {
                        objStreamWriter = new StreamWriter(App.sLogFilePath);
                    }
                    else
                    {

                        try
                        {
                            // Keep the log file not exceed 1M
                            using (FileStream fs = new FileStream(App.sLogFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // Example: a 1,500,000-byte file exceeds 1,048,576, so its last
                                // 524,288 bytes are copied into memory. The file is then cut to
                                // 524,288 bytes and those bytes overwrite it from the start,
                                // keeping the newest entries.
                                if (fs != null && fs.Length > 1024 * 1024)
                                {
                                    int len = 1024 * 1024 / 2;

                                    using (MemoryStream ms = new MemoryStream(len))
                                    {
                                        fs.Seek(-len, SeekOrigin.End);
                                        byte[] bs = new byte[len];
                                        fs.Read(bs, 0, len);
                                        ms.Write(bs, 0, len);
                                        ms.Position = 0;
                                        fs.SetLength(len);
                                        fs.Position = 0;
                                        ms.CopyTo(fs);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // This runs even if trimming failed, so the entry is still appended.
                        objStreamWriter = File.AppendText(App.sLogFilePath);
                    }

                    objStreamWriter.WriteLine("Data Time: " + DateTime.Now.ToString() + " --> " + sExceptionName);
                }
                catch (Exception)
                {
                }

                // Closing here flushes the line; the writer stays null when opening failed.
                if (objStreamWriter != null)
                {
                    objStreamWriter.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
