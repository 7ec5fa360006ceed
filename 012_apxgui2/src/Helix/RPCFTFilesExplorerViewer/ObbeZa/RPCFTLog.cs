using System;
using System.IO;

namespace ObbeZa
{
    //Logfile of the FT viewer, kept in App.dataPath and cut back to its last 512 KB once it passes 1 MB
    public class RPCFTLog
    {
        private static readonly object _lockLog = new object();
        public static string LogFileName = "RPCFTViewerlogfile.txt";

        public static void WriteLogFile(string sExceptionName)
        {
            Write(sExceptionName);
        }

        public static void WriteLogFileWSstring(string sExceptionName)
        {
            Write("[WS] " + sExceptionName);
        }

        private static void Write(string sExceptionName)
        {
            try
            {
                string logFile = Path.Combine(App.dataPath ?? string.Empty, LogFileName);
                lock (_lockLog)
                {
                    if (File.Exists(logFile))
                    {
                        using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            if (stream.Length > 1048576)
                            {
                                int keepsinebytes = 524288;
                                byte[] buffer = new byte[keepsinebytes];
                                stream.Seek(-1 * keepsinebytes, SeekOrigin.End);
                                stream.Read(buffer, 0, keepsinebytes);
                                stream.SetLength(0);
                                stream.Write(buffer, 0, keepsinebytes);
                            }
                        }
                    }
                    using (StreamWriter sw = File.AppendText(logFile))
                    {
                        sw.WriteLine("Data Time : " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + sExceptionName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
