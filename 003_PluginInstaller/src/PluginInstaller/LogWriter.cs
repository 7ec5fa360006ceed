using System;
using System.IO;
using System.Reflection;

namespace PluginInstaller
{
    public class LogWriter
    {
        /// <summary>
        /// Logs go under CommonApplicationData, so they are shared by all users on the machine.
        /// </summary>
        private static string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\CalvaBex Performance Host";

        /// <summary>
        /// Named after the entry assembly, so each program using this class writes its own log
        /// file.
        /// </summary>
        private static string logFile = Assembly.GetEntryAssembly().GetName().Name + ".log";
        /// <summary>
        /// 2 * 1024 * 1024 bytes.
        /// </summary>
        private static int maxFileSize = 2097152; //2 MB
        public enum LOG_LEVEL
        {
            DEBUG = 0,
            INFO = 1,
            WARNING = 2,
            ERROR = 3,
        };

        private static LOG_LEVEL LogLevel = LOG_LEVEL.INFO;   //default set to INFO

        static LogWriter()
        {
            // A file named "Debug" with no extension next to the executable enables DEBUG logging
            // and raises the size limit.
            string filename = AppDomain.CurrentDomain.BaseDirectory + "\\Debug";
            if (File.Exists(filename))
            {
                // if the debug file is present, set the LogLevel to DEBUG and MAxSize to 10MB for our debugging purpose
                SetLogLevel(LOG_LEVEL.DEBUG);
                // 10 * 1024 * 1024 bytes.
                maxFileSize = 10485760; //10 MB
            }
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
            // if the LogLevel passed is greater than the current log level, then exit without writing log
            if (LogLevel > level)
            {
                return;
            }
            logMessage = levelToString(level) + ": " + logMessage;
            LogWrite(logMessage);
        }

        private static void LogWrite(string logMessage)
        {
            try
            {
                //creating ProgramData if directory doesnt exist
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }

                //creating sub folder Logs inside ProgramData if directory doesnt exist
                string parentDirPath = appDataPath + "\\Logs";
                if (!Directory.Exists(parentDirPath))
                {
                    Directory.CreateDirectory(parentDirPath);
                }

                // get the logfile path 
                string logFilePath = parentDirPath + "\\" + logFile;

                // get the FileInfo of the logfile
                FileInfo fi = new FileInfo(logFilePath);

                //if logfile exist and the size is the max size or more, delete the file and create a new blank file
                if (fi.Exists && fi.Length >= maxFileSize)
                {
                    fi.Delete();
                }

                //writing into logfile
                using (StreamWriter w = File.AppendText(logFilePath))
                {
                    Log(logMessage, w);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Labels are five characters wide so the message columns line up.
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

        // log message and time when called
        private static void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                // InvariantInfo keeps the timestamp layout independent of the machine's culture.
                txtWriter.WriteLine("{0} -> {1}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff", System.Globalization.DateTimeFormatInfo.InvariantInfo), logMessage);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Must match the folder built in LogWrite.
        /// </summary>
        public static string GetLogFolderPath()
        {
            return appDataPath + "\\Logs";
        }
    }
}
