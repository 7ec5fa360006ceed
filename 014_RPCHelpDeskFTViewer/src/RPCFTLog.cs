// RPCFTLog: the viewer's log file, modelled on 019's JALVERAViewerDnDLog.
// Writes "<dataPath><App.FtViewerLogFileName>.txt" (one file per host, or per run when CreateMultipleLogEnable),
// keeps the last 512 KB once the file passes 1 MB.
using System;
using System.IO;

namespace ObbeZa
{
    public static class RPCFTLog
    {
        private static readonly object _lock = new object();
        private static string _runSuffix = DateTime.Now.ToString("yyyyMMdd_HHmmss");

        // Where the log goes; tests and early start-up (before App has the names) fall back to the temp folder.
        public static string LogFilePath { get; set; }

        private static string GetLogFilePath()
        {
            if (!string.IsNullOrEmpty(LogFilePath))
                return LogFilePath;
            return GetAppLogFilePath();
        }

        private static string GetAppLogFilePath()
        {
            string folder = App.dataPath;
            if (string.IsNullOrEmpty(folder))
                folder = Path.GetTempPath();
            string name = string.IsNullOrEmpty(App.FtViewerLogFileName) ? ProductInfo.PrefixForGlobalEvents + "FTlogfile" : App.FtViewerLogFileName;
            if (App.CreateMultipleLogEnable)
                name = name + "_" + _runSuffix;
            return Path.Combine(folder, name + ".txt");
        }

        public static void WriteLogFile(string sExceptionName)
        {
            try
            {
                string path;
                try
                {
                    path = GetLogFilePath();
                }
                catch (Exception)
                {
                    path = Path.Combine(Path.GetTempPath(), "RPCFTlogfile.txt");
                }
                lock (_lock)
                {
                    TrimLog(path);
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        sw.WriteLine("Data Time : " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + sExceptionName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Websocket string traffic: written only when the debug FT log is switched on (INI debugftlog=1).
        public static void WriteLogFileWSstring(string sMessage)
        {
            bool enabled = false;
            try
            {
                enabled = IsTestingLogEnabled();
            }
            catch (Exception)
            {
            }
            if (enabled)
                WriteLogFile("[WS] " + sMessage);
        }

        private static bool IsTestingLogEnabled()
        {
            return App.TestingLogEnable;
        }

        private static void TrimLog(string path)
        {
            if (!File.Exists(path))
                return;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if (stream.Length <= 1048576)
                    return;
                int keep = 524288;
                byte[] buffer = new byte[keep];
                stream.Seek(-keep, SeekOrigin.End);
                int read = stream.Read(buffer, 0, keep);
                stream.SetLength(0);
                stream.Write(buffer, 0, read);
            }
        }
    }
}
