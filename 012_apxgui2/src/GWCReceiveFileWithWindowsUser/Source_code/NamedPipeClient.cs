using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ObbeZa
{
    // Client end of the pipe to the core viewer: each WriteMessage sends one "code|text" message (e.g. "105|network break down")
    public class NamedPipeClient
    {
        private readonly string pipeName;
        private readonly object _lockPipe = new object();

        // pipeName as the core viewer names its server pipe, e.g. "RPCFTViewerClientPipe" (\\.\pipe\RPCFTViewerClientPipe)
        public NamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public bool WriteMessage(string message)
        {
            lock (_lockPipe)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                    {
                        pipe.Connect(2000);
                        byte[] data = Encoding.UTF8.GetBytes(message);
                        pipe.Write(data, 0, data.Length);
                        pipe.Flush();
                    }
                    RPCFTLog.WriteLogFile("Pipe message sent : " + message);
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is UnauthorizedAccessException)
                {
                    RPCFTLog.WriteLogFile("Pipe message not sent : " + message + " [" + ex.Message + "]");
                    return false;
                }
            }
        }
    }
}
