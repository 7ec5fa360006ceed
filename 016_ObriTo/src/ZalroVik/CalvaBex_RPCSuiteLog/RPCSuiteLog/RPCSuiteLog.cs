using System;
using System.IO;

namespace ObriTo
{
    // The helpdesk viewer's log, RPCSuiteLog.txt in the data folder (AlmeVio.App.dataPath, set by App at start-up).
    // JALVERASuiteLog in some callers is this same logger.
    public static class RPCSuiteLog
    {
        private static readonly object lockLog = new object();

        public static void WriteLogFile(string sExceptionName)
        {
            try
            {
                lock (lockLog)
                {
                    string logFile = Path.Combine(AlmeVio.App.dataPath, "RPCSuiteLog.txt");
                    FileInfo info = new FileInfo(logFile);
                    if (info.Exists && info.Length > 1048576)
                    {
                        // keep the last 512 KB once the log passes 1 MB
                        byte[] all = File.ReadAllBytes(logFile);
                        byte[] tail = new byte[524288];
                        Array.Copy(all, all.Length - tail.Length, tail, 0, tail.Length);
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
}
