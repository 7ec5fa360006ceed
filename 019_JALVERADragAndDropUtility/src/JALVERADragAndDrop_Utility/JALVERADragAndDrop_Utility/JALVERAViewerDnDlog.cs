/*
 * Appends one timestamped line, prefixed with App.multipleCount, to a log file in App.AppDataPath.
 * Before appending to an existing file, it trims the file. All exceptions are swallowed, so
 * logging never throws to its caller. RPCViewerDnDLog only inherits the static method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZalleRix;


namespace ZalleRix
{
    //Logfile
    public class JALVERAViewerDnDLog
    {
        public static void WriteLogFile(string sExceptionName)
        {
            try
            {

                StreamWriter sw = null;
                try
                {
                    // The file name is joined to AppDataPath with no separator, so the path must
                    // already end with one. A first write just creates the file, since there is
                    // nothing to trim.
                    if (!File.Exists(App.AppDataPath + "JALVERAViewerDnDlogfile.txt"))
                    {
                            sw = new StreamWriter(App.AppDataPath + "JALVERAViewerDnDlogfile.txt");
                    }
                    else
                    {
                        try
                        {
                            // FileShare.ReadWrite lets the trim open the log even while another
                            // handle has it open.
                            using (var stream = new FileStream(App.AppDataPath + "JALVERAViewerDnDlogfile.txt", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                //*********************#31448*********************
                                if ((stream != null) && (stream.Length > 1048576))
                                {
                                    int keepsinebytes = (524288);// keep the last 512 KB once the log passes 1 MB
                                    using (MemoryStream ms = new MemoryStream(keepsinebytes))
                                    {
                                        // Seeks 524288 bytes back from the end. For example, a
                                        // 1,200,000-byte log keeps bytes 675,712 onward.
                                        stream.Seek(-1 * keepsinebytes, SeekOrigin.End);
                                        byte[] buffer = new byte[keepsinebytes];
                                        stream.Read(buffer, 0, keepsinebytes);
                                        ms.Write(buffer, 0, keepsinebytes);
                                        // The tail is buffered in memory because the copy back
                                        // overwrites the file region it came from. Rewinding lets
                                        // CopyTo read the buffer from its start.
                                        ms.Position = 0;

                                        // Truncating first and then rewriting from position 0
                                        // leaves exactly the retained tail.
                                        stream.SetLength(keepsinebytes);
                                        //now move stream pointer to the start of the file
                                        stream.Position = 0;
                                        //and re-write retained bytes
                                        ms.CopyTo(stream);
                                    }
                                }
                                //*********************#31448*********************
                            }
                        }
                        catch (Exception LimitLogex)
                        {
                        }
                        // The trim stream is already disposed here, and a failed trim still falls
                        // through to appending.
                        sw = File.AppendText(App.AppDataPath + "JALVERAViewerDnDlogfile.txt");
                    }
                    // The timestamp uses a 12-hour clock with milliseconds and an AM/PM marker.
                    sw.WriteLine(App.multipleCount + " - Data Time : " + System.DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + sExceptionName);
                }
                catch (Exception exp)
                {
                }

                // sw stays null if the file could not be opened, so the null check skips closing.
                if (sw != null)
                    sw.Close();
            }
            catch (Exception ex)
            {
            }
        }

    }
}

namespace ZalleRix
{
    // The name most files of 015/019 use for the same log.
    public class RPCViewerDnDLog : JALVERAViewerDnDLog
    {
    }
}
