using System;
using System.IO;

namespace RpcDND_Console
{
    // Appends time-stamped lines to RpcDND_Console_log.txt beside the exe; a failed write is dropped.
    class Logger
    {
        private static readonly object sync = new object();
        private static readonly string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RpcDND_Console_log.txt");

        public void Write(string message)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(logPath, DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
