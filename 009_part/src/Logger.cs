/*
 * Writes timestamped, level-tagged log lines to Logs\HelpDeskServicePreLauncher.log beside the
 * entry assembly. Callers format and enqueue messages under a lock and signal an AutoResetEvent. A
 * background thread then drains the queue into the file. On process exit the thread is woken,
 * given up to two seconds, and the queue is drained once more. A file named Debug in the base
 * directory lowers the threshold to DEBUG and raises the size cap.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace HelpDeskServicePreLauncher
{
    public class LogWriter
    {
        public enum LOG_LEVEL { DEBUG, INFO, WARNING, ERROR };

        /// <summary>
        /// Path.Combine with one argument returns it unchanged, so this is the entry assembly's
        /// folder.
        /// </summary>
        private static string appDataPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

        private static string logFile = "HelpDeskServicePreLauncher.log";

        private static int maxFileSize = 2097152; // 2 MB

        /// <summary>
        /// With the default INFO threshold, Debug messages are dropped.
        /// </summary>
        private static LOG_LEVEL LogLevel = LOG_LEVEL.INFO;

        private static bool IsThreadExit = false;
        private static Thread logThread;

        /// <summary>
        /// Holds Tuple&lt;string, string&gt; items of (timestamp, prefixed message); every access
        /// is under lock(LogQueue).
        /// </summary>
        private static Queue LogQueue = new Queue();

        static LogWriter()
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Debug"))
            {
                SetLogLevel(LOG_LEVEL.DEBUG);
                maxFileSize = 10485760; // 10 MB 
            }
            StartLogThread();
            // After Join, any entries queued too late for the thread are written here on the
            // exiting thread.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { IsThreadExit = true; resetEvent.Set(); logThread.Join(2000); Logwriting(); };
        }

        public static void SetLogLevel(LOG_LEVEL level)
        {
            LogLevel = level;
        }

        public static void Info(String logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.INFO);
        }

        public static void Debug(String logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.DEBUG);
        }

        public static void Warning(String logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.WARNING);
        }

        public static void Error(String logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.ERROR);
        }

        private static void WriteLog(String logMessage, LOG_LEVEL level)
        {
            // Enum order DEBUG < INFO < WARNING < ERROR. With INFO, Warning passes (2 >= 1) and
            // Debug fails (0 < 1).
            if (LogLevel <= level)
            {
                logMessage = levelToString(level) + ": " + logMessage;
                LogWrite(logMessage);
            }
        }

        private static AutoResetEvent resetEvent = new AutoResetEvent(false);

        private static string filePath;

        private static void LogWrite(String logMessage)
        {
            try
            {
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                var logFolder = appDataPath + "\\Logs";

                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // filePath is assigned before the first enqueue, so the writer thread always has a
                // path.
                filePath = logFolder + "\\" + logFile;

                FileInfo logfileinfo = new FileInfo(filePath);

                // The cap is checked against what is already written. Once the file reaches
                // 2097152 bytes, it is deleted and the next write starts a new file.
                if (logfileinfo.Exists && logfileinfo.Length >= maxFileSize)
                {
                    logfileinfo.Delete();
                }

                QueueLog(logMessage);

            }
            catch { }
        }

        private static String levelToString(LOG_LEVEL level)
        {
            switch (level)
            {
                case LOG_LEVEL.DEBUG:
                    return "DEBUG";
                case LOG_LEVEL.INFO:
                    // Every tag is five characters, which keeps the message column aligned.
                    return "INFOR";
                case LOG_LEVEL.WARNING:
                    return "WARNG";
                case LOG_LEVEL.ERROR:
                    return "ERROR";
                default:
                    return "";
            }
        }

        public static String GetLogFolderPath()
        {
            return appDataPath + "\\Logs";
        }

        public static void StartLogThread()
        {
            // As a background thread, it does not keep the process alive.
            logThread = new Thread(() => { Log(); }) { IsBackground = true };
            logThread.Start();
        }

        private static void Log()
        {
            try
            {
                while (!IsThreadExit)
                {
                    try { Logwriting(); }
                    catch { }
                    // A Set that arrives while the queue is being drained leaves the event
                    // signalled, so the loop makes another pass rather than stranding entries.
                    resetEvent.WaitOne();
                }
            }
            catch { }
        }

        private static void Logwriting()
        {
            // The lock is held while writing, so QueueLog callers wait until the drain ends. The
            // file is opened and closed for each entry.
            lock (LogQueue)
            {
            while (LogQueue.Count > 0)
            {
                Tuple<string, string> log = (Tuple<string, string>)LogQueue.Dequeue();
                if (log != null)
                {
                    using ( StreamWriter sw = File.AppendText(filePath) ) 
                    {                      
                        sw.WriteLine("{0} -> {1}", log.Item1, log.Item2);
                    }
                }
            }
            }
        }

        private static void QueueLog(string msg)
        {
            // The timestamp is taken when the message is queued, not when it is written, in
            // invariant culture with a colon before the milliseconds.
            var time = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff", DateTimeFormatInfo.InvariantInfo);
            lock (LogQueue) LogQueue.Enqueue(new Tuple<string, string>(time, msg));
            resetEvent.Set();
        }
    }
}
