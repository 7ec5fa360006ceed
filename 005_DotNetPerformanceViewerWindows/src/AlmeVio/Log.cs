using System;
using System.IO;

namespace AlmeVio
{
    public static class Log
    {
        private static readonly object lockLog = new object();

        public static void WriteErrorLog(string sExceptionName)
        {
            WriteLogFile(sExceptionName);
        }

        /// <summary>
        /// Appends a line to AlmeVioLog.txt in the data folder; keeps the last 512 KB once the file passes 1 MB.
        /// </summary>
        public static void WriteLogFile(string sExceptionName)
        {
            try
            {
                lock (lockLog)
                {
                    string logFile = Path.Combine(App.dataPath, "AlmeVioLog.txt");
                    FileInfo info = new FileInfo(logFile);
                    if (info.Exists && info.Length > 1024 * 1024)
                    {
                        byte[] all = File.ReadAllBytes(logFile);
                        int keep = 512 * 1024;
                        byte[] tail = new byte[keep];
                        Array.Copy(all, all.Length - keep, tail, 0, keep);
                        File.WriteAllBytes(logFile, tail);
                    }
                    File.AppendAllText(logFile, "Data Time : " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + sExceptionName + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class ExtensionClass
    {
        /// <summary>Text of an exception for the log: type, message and stack trace, inner exceptions included.</summary>
        public static string ProcessException(Exception ex)
        {
            return ex == null ? string.Empty : ex.ToString();
        }
    }
}
