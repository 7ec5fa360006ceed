// NamedPipeClient: the pipe to the core viewer or the suite, as FileTransferMainUI
// creates it (PipeName \\.\pipe\..., Start). Built in RPCHelpDeskFTViewer and RPCFTViewer, which write to the same pipes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ObbeZa
{
    // Pipe client to the core viewer or the suite; WriteMessage sends one "code|..." line.
    public class NamedPipeClient
    {
        public string PipeName { get; set; }
        private NamedPipeClientStream client;
        private StreamWriter writer;
        private readonly object _lock = new object();

        internal static string ShortName(string pipeName)
        {
            const string prefix = @"\\.\pipe\";
            return pipeName != null && pipeName.StartsWith(prefix) ? pipeName.Substring(prefix.Length) : pipeName;
        }

        public void Start()
        {
            lock (_lock)
                Connect(2000);
        }

        private bool Connect(int timeout)
        {
            try
            {
                if (client != null && client.IsConnected)
                    return true;
                client?.Dispose();
                client = new NamedPipeClientStream(".", ShortName(PipeName), PipeDirection.Out);
                client.Connect(timeout);
                writer = new StreamWriter(client, new UTF8Encoding(false)) { AutoFlush = true };
                return true;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ NamedPipeClient.Connect " + PipeName + " : " + ex.Message);
                return false;
            }
        }

        public bool WriteMessage(string message)
        {
            lock (_lock)
            {
                try
                {
                    if (!Connect(2000))
                        return false;
                    writer.WriteLine(message);
                    return true;
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ NamedPipeClient.WriteMessage : " + ex.Message);
                    client?.Dispose();
                    client = null;
                    return false;
                }
            }
        }
    }
}
