/*
 * Asynchronous file logger. The level methods drop messages below the minimum level, add a
 * five-letter tag, and queue timestamped entries that a background thread appends to a .log file
 * in a Logs folder, or in Logs\<connectionId> when a connection id is set. The static constructor
 * picks the level and size limit, starts the writer thread and hooks ProcessExit to stop the
 * thread and flush what remains. A log file that reaches the size limit is deleted and starts
 * over. A separate cleanup deletes dated log subfolders older than five days and schedules itself
 * again a day later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CalvaBex.Common
{
    public class LogWriter
    {
        private static string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + RpcAppDef.GetProductName();
        /// <summary>
        /// Named after the entry assembly unless SetLogFileName overrides it.
        /// </summary>
        private static string logFile = Assembly.GetEntryAssembly().GetName().Name + ".log";
        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes. This is checked in LogWrite before each message is
        /// queued.
        /// </summary>
        private static int maxFileSize = 2 * 1024 * 1024;   // 2Mb
        private static LOG_LEVEL LogLevel = LOG_LEVEL.INFO;
        /// <summary>
        /// Read by the writer loop and set only by the ProcessExit handler.
        /// </summary>
        private static bool IsThreadExit = false;
        private static Thread logThread;
        /// <summary>
        /// Holds Tuple&lt;string, string&gt; entries of (timestamp, message). Every enqueue and
        /// drain takes lock(LogQueue).
        /// </summary>
        private static Queue LogQueue = new Queue();
        /// <summary>
        /// Wakes the writer thread. Several Set calls before it wakes count as one, but each wake
        /// drains the whole queue.
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Overwritten by each LogWrite call. Entries are appended to whatever path is current when
        /// the queue is drained, not the path at the time they were queued.
        /// </summary>
        private static string filePath;
        private static string connectionId { get; set; }

        static LogWriter() {
            // A file named Debug in the application base directory switches the logger to DEBUG
            // level and raises the size limit to 10 MiB (10,485,760 bytes).
            if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Debug")) {
                SetLogLevel(LOG_LEVEL.DEBUG);
                maxFileSize = 10 * 1024 * 1024; // Increasing Log file size to 10 MB in debug mode
            }
            StartLogThread();
            // On exit the handler sets the flag, wakes the thread and waits up to 2000 ms for it
            // to end. It then drains once more on the exiting thread to write entries queued in
            // the meantime; the queue lock keeps the two drains from interleaving.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { IsThreadExit = true; resetEvent.Set(); logThread.Join(2000); Logwriting(); };
        }

        public static void SetLogLevel(LOG_LEVEL level)
        {
            LogLevel = level;
        }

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
            // Uses the numeric enum order. With the minimum at INFO (1), Debug (0) is dropped and
            // Warning (2) is written.
            if (LogLevel <= level)
            {
                logMessage = levelToString(level) + ": " + logMessage;
                LogWrite(logMessage);
            }
        }

        /// <summary>
        /// Makes sure the folders exist, settles the target path, removes an oversized file, then
        /// queues the message. Any exception is swallowed, so a logging call does not throw to its
        /// caller.
        /// </summary>
        private static void LogWrite(string logMessage)
        {
            try
            {
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                string logPath = appDataPath + "\\Logs";
                if (!string.IsNullOrWhiteSpace(connectionId))
                {
                    logPath = Path.Combine(appDataPath, "Logs", connectionId);
                }

                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }

                filePath = logPath + "\\" + logFile;

                FileInfo logFileInfo = new FileInfo(filePath);
                // At the default limit, a file of 2,097,152 bytes or more is deleted before the
                // next message is queued, so the next write starts a new file.
                if (logFileInfo.Exists && logFileInfo.Length >= maxFileSize)
                {
                    logFileInfo.Delete();
                }

                QueueLog(logMessage);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Gives each level a fixed five-character tag. A value outside the enum yields an empty
        /// tag.
        /// </summary>
        private static string levelToString(LOG_LEVEL level)
        {
            switch (level)
            {
                case LOG_LEVEL.DEBUG:
                    return "DEBUG";
                case LOG_LEVEL.INFO:
                    return "INFOR";
                case LOG_LEVEL.WARNING:
                    return "WARNG";
                case LOG_LEVEL.ERROR:
                    return "ERROR";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets Log folder path
        /// </summary>
        public static string GetLogFolderPath()
        {
            // Returns the base Logs folder and ignores any connection id subfolder.
            return appDataPath + "\\Logs";
        }
        public static void StartLogThread()
        {
            logThread = new Thread(() => {
                Log();
            });
            // As a background thread, it does not keep the process alive on its own.
            logThread.IsBackground = true;
            logThread.Start();
        }

        /// <summary>
        /// Drains the queue, then sleeps until signalled. Exceptions from a drain are swallowed so
        /// the loop keeps going. The loop ends when a wake finds IsThreadExit set.
        /// </summary>
        private static void Log()
        {
            try
            {
                while (!IsThreadExit)
                {
                    try
                    {
                        Logwriting();
                    }
                    catch
                    {
                    }
                    resetEvent.WaitOne();
                }
            }
            catch
            {
            }
        }

        private static void Logwriting()
        {
            // The lock is held for the whole drain, so threads queueing messages wait until the
            // writing is done.
            lock (LogQueue)
            {
            while (LogQueue.Count > 0)
            {
                Tuple<string, string> log = (Tuple<string, string>)LogQueue.Dequeue();

                if (log != null)
                {
                    // AppendText creates the file if it is missing and reopens it for each entry.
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
            // The timestamp is taken when the message is queued, not when it is written. The
            // invariant format keeps it the same under any culture.
            string date = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff", DateTimeFormatInfo.InvariantInfo);
            Tuple<string, string> log = new Tuple<string, string>(date, msg);
            lock (LogQueue) LogQueue.Enqueue(log);
            resetEvent.Set();
        }

        public static void SetConnectionId(string connId)
        {
            connectionId = connId;
        }

        /// <summary>
        /// When true, cleanup starts at once on a background thread. When false, it runs after a
        /// one-day Task.Delay. Because cleanupLogs ends by calling this with false, each chain
        /// repeats about every 24 hours, and each call with true starts a further chain.
        /// </summary>
        public static void CleanupCodecLogs(bool canDeleteNow = true)
        {
            if (canDeleteNow)
            {
                cleanupLogThread();
            }
            else
            {
                Task.Delay(DateTime.Now.AddDays(1) - DateTime.Now)
                .ContinueWith(task =>
                {
                    cleanupLogThread();
                }
                );
            }
        }
        private static void cleanupLogThread()
        {
            Thread logthread = new Thread(() => {
                cleanupLogs();
            });
            logthread.IsBackground = true;
            logthread.Start();
        }
        private static void cleanupLogs()
        {
            // A second fixed folder under the common application data path is cleaned in the same
            // way.
            string old_app_data_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\HelpDesk Performance";
            cleanupLogDirectory(appDataPath + "\\Logs");
            cleanupLogDirectory(old_app_data_path + "\\Logs");
            CleanupCodecLogs(false);
        }

        private static void cleanupLogDirectory(string logPath)
        {
            if (System.IO.Directory.Exists(logPath))
            {
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(logPath);
                    foreach (DirectoryInfo dir in dirInfo.GetDirectories())
                    {
                        try
                        {
                            // Only subfolders named in dd-MM-yyyy form are considered; any other
                            // name throws and is skipped. The parsed date is midnight, so a folder
                            // dated six days ago is deleted and one dated four days ago is kept.
                            // One dated exactly five days ago is also deleted unless the time is
                            // exactly midnight.
                            DateTime startDate = DateTime.ParseExact(dir.Name, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            if (startDate < DateTime.Now.AddDays(-5))
                            {
                                forceDeleteDirectory(dir.FullName);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Walks the tree with an explicit stack, clearing the ReadOnly, Hidden and Archive
        /// attributes on each folder and file. Files are deleted as they are found, since
        /// File.Delete fails on read-only files. The final recursive Delete then removes the
        /// emptied folders.
        /// </summary>
        private static void forceDeleteDirectory(string path)
        {
            DirectoryInfo directory;
            Stack<DirectoryInfo> stack = new Stack<DirectoryInfo>();
            directory = new DirectoryInfo(path);
            stack.Push(directory);

            while (stack.Count > 0)
            {
                DirectoryInfo temp = stack.Pop();
                temp.Attributes = temp.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);

                foreach (DirectoryInfo d in temp.GetDirectories())
                {
                    stack.Push(d);
                }
                foreach (FileInfo f in temp.GetFiles())
                {
                    f.Attributes = f.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                    f.Delete();
                }
            }
            directory.Delete(true);
        }

        /// <summary>
        /// The numeric values set the filtering order used in WriteLog.
        /// </summary>
        public enum LOG_LEVEL
        {
            DEBUG = 0,
            INFO = 1,
            WARNING = 2,
            ERROR = 3
        };

        public static void SetLogFileName(string name)
        {
            // Affects only paths computed by later LogWrite calls.
            logFile = name + ".log";
        }    
    }
}
