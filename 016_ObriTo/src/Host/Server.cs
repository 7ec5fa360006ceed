using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Named pipe \\.\pipe\RPCHD&lt;Pipe&gt; of the viewer. The core, performance and file-transfer viewers send it
    /// "status|connectionId" lines, which go to IxvaVan.PerformanceMessageReceived.
    /// </summary>
    public class Server
    {
        private readonly IxvaVan objIxvaVan;
        public string PipeName;

        public Server(IxvaVan obj)
        {
            objIxvaVan = obj;
        }

        public void Start()
        {
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        private void Listen()
        {
            string name = PipeName.StartsWith(@"\\.\pipe\") ? PipeName.Substring(9) : PipeName;
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances))
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe, Encoding.UTF8))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                string message = line.Trim('\0', ' ');
                                if (message.Length > 0)
                                    objIxvaVan.Dispatcher.BeginInvoke(new Action(() => objIxvaVan.PerformanceMessageReceived(message)));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Pipe server " + name + " : " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
