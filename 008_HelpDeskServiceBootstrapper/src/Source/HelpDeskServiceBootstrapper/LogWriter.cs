/*
 * Writes timestamped, level-tagged lines to Logs\HelpDeskServiceBootstrapper.log beside the entry
 * executable through one background thread. Info, Debug, Warning and Error drop messages below the
 * current level, make sure the folder exists and trim an oversized file. They then push a
 * timestamp/message pair onto a shared, locked queue and signal an AutoResetEvent. The thread
 * drains the queue on each signal, and a ProcessExit handler stops it and drains what is left on
 * the exiting thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace HelpDeskServiceBootstrapper
{
    public class LogWriter
    {
        private static string appDataPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
        private static string logFile = "HelpDeskServiceBootstrapper.log";
        /// <summary>
        /// Size cap in bytes, 2 MiB (2 × 1024 × 1024) by default; the static constructor raises it
        /// to 10 MiB in debug mode.
        /// </summary>
        private static int maxFileSize = 2097152;

        public enum LOG_LEVEL
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR
        }

        /// <summary>
        /// Messages below this level are dropped; the enum order DEBUG &lt; INFO &lt; WARNING &lt;
        /// ERROR drives the comparison in WriteLog.
        /// </summary>
        private static LOG_LEVEL LogLevel = LOG_LEVEL.INFO;

        private static bool IsThreadExit = false;
        private static Thread logThread;
        private static Queue LogQueue = new Queue();
        /// <summary>
        /// Set once per queued message and on exit; several quick Sets may wake the thread only
        /// once, which is enough because each wake drains the whole queue.
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by LogWrite before its message is queued, so the writer thread has a path whenever
        /// it finds an entry.
        /// </summary>
        private static string filePath;

        static LogWriter()
        {
            // Debug mode is switched on by a file, not a folder, named Debug in the base
            // directory.
            if(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Debug"))
            {
                SetLogLevel(LOG_LEVEL.DEBUG);
                maxFileSize = 10485760;
            }

            StartLogThread();
            // On exit: stop the loop, wake the thread, give it up to 2 seconds, then drain the
            // rest here; the lock in Logwriting keeps the two drains from interleaving.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { IsThreadExit = true; resetEvent.Set(); logThread.Join(2000); Logwriting(); };
        }

        public static void SetLogLevel(LOG_LEVEL level) { LogLevel = level; }

        public static void Info(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.INFO);
        }

        public static void Debug(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.DEBUG);
        }

        public static void Warning(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.WARNING);
        }

        public static void Error(string logMessage)
        {
            WriteLog(logMessage, LOG_LEVEL.ERROR);
        }

        private static void WriteLog(string logMessage, LOG_LEVEL level)
        {
            // Example: with LogLevel INFO (1), a DEBUG (0) message gives 1 > 0 and is dropped,
            // while WARNING (2) passes.
            if (LogLevel > level) return;
            logMessage = levelToString(level) + ": " + logMessage;
            LogWrite(logMessage);
        }

        private static void LogWrite(string logMessage)
        {
            // Any I/O error here is swallowed and that message is lost.
            try
            {
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
                string logFolderPath = appDataPath + @"\Logs";
                if (!Directory.Exists(logFolderPath))
                {
                    Directory.CreateDirectory(logFolderPath);
                }                
                filePath = logFolderPath + @"\" + logFile;

                //Delete the log file if it exceeds the max file size
                FileInfo logFileInfo = new FileInfo(filePath);

                // The size is checked when a message is queued, and the whole file is deleted so
                // the next write starts a new one; no older copy is kept.
                if (logFileInfo.Exists && logFileInfo.Length >= maxFileSize)
                {
                    logFileInfo.Delete();
                }

                //Logs are written to queue and the thread will dequeue and log it
                QueueLog(logMessage);
            }
            catch { }
        }

        private static string levelToString(LOG_LEVEL level)
        {
            // Each tag is five characters, so message text lines up after the colon.
            switch (level)
            {
                case LOG_LEVEL.DEBUG: return "DEBUG";
                case LOG_LEVEL.INFO: return "INFOR";
                case LOG_LEVEL.WARNING: return "WARNG";
                case LOG_LEVEL.ERROR: return "ERROR";
                default: return "";
            }
        }

        public static string GetLogFolderPath()
        {
            return (appDataPath + @"\Logs");
        }

        public static void StartLogThread()
        {
            logThread = new Thread(() => Log()) { IsBackground = true };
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
                    // Draining comes before waiting, so entries queued before the thread starts
                    // are written on its first pass.
                    resetEvent.WaitOne();
                }
            }
            catch { }
        }

        private static void Logwriting()
        {
            // The lock is held while writing, so QueueLog callers wait for a drain in progress;
            // each entry reopens the file in append mode.
            lock (LogQueue)
            {
            while (LogQueue.Count > 0)
            {
                var log = (Tuple<string, string>)LogQueue.Dequeue();
                if (log != null)
                {
                    using (StreamWriter w = File.AppendText(filePath))
                    {
                        w.WriteLine("{0} -> {1}", log.Item1, log.Item2);
                    }
                }
            }
            }
        }

        private static void QueueLog(string msg)
        {
            // Invariant culture fixes the separators regardless of machine settings; each line
            // ends up as "timestamp -> LEVEL: message".
            string timeStamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            lock (LogQueue) LogQueue.Enqueue(new Tuple<string, string>(timeStamp, msg));
            resetEvent.Set();
        }
    }
}
