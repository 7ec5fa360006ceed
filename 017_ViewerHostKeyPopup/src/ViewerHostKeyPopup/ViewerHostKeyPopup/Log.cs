using System;
using System.IO;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// The popup's log: one time-stamped line per call in ViewerHostKeyPopupLog.txt in the data folder (App.dataPath).
    /// </summary>
    public class Log
    {
        private static readonly object logLock = new object();

        public static void WriteLogFile(string sMessage)
        {
            try
            {
                lock (logLock)
                {
                    string logFile = Path.Combine(App.dataPath, "ViewerHostKeyPopupLog.txt");
                    File.AppendAllText(logFile, DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " [" + System.Diagnostics.Process.GetCurrentProcess().Id + "] --> " + sMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
