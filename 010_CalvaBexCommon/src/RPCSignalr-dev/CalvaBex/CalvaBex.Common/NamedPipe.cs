/*
 * Runs one named-pipe server per remote machine and keeps a Pipe record with that session's
 * details. StartPipeServer fills a Pipe from the launch parameters and starts a background thread.
 * That thread waits on pipe "RPC<machineId>", reads newline-terminated messages of the form
 * "<status>|<machineId>|<content>", stores each status on the matching record and raises
 * PipeNotify. Outside code sends commands back through WriteToPipe, stamps the server session id
 * with SetLogSessionId, and ends a session with ClosePipeServer, which removes the record and
 * closes the stream so its thread exits. Pipe records are persisted elsewhere through the
 * PipeMinimal subset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace CalvaBex.Common
{
    public class NamedPipe
    {
        /// <summary>
        /// Active sessions; lookups by exact Name return the first match.
        /// </summary>
        public List<Pipe> Pipes = new List<Pipe>();
        /// <summary>
        /// Raised from the reader thread after every parsed message, with the updated record; its
        /// CodecConnectionStatus tells which message arrived.
        /// </summary>
        public Action<Pipe> PipeNotify;
        /// <summary>
        /// Each call creates a fresh record with a new GUID UniqueId, so repeated sessions for one
        /// machine get distinct log files; ConnectionType starts as "TCP", the baseline that
        /// IsConnectionTypeChanged compares against. If anything throws before StartPipeThread,
        /// such as a null AppFeatures, no thread starts and nothing is added.
        /// </summary>
        public void StartPipeServer(RpcAppStartParam param)
        {
            try
            {
                Pipe pipe = new Pipe();
                pipe.Name = param.MachineId;
                pipe.ConnectionType = "TCP";
                pipe.UniqueId = Guid.NewGuid().ToString();
                pipe.HostName = param.HostName;
                pipe.ViewerName = param.ViewerName;
                pipe.ViewerIP = param.ViewerIP;
                pipe.HostIP = param.HostIP;
                pipe.Latency = param.ProxyServerLatency;
                pipe.FromMachineId = param.FromMachineId;
                pipe.ToUserName = param.ToUserName;
                pipe.ProxyServer = param.ProxyServerDomain;
                pipe.RemoteVersion = param.RemoteVersion;
                pipe.RemoteOS = param.RemoteOS;
                pipe.IsWebLauncher = param.IsWebLauncher;
                pipe.BrowserId = param.BrowserId;
                pipe.EnableRemotePrint = param.AppFeatures.EnableRemotePrint;
                pipe.ViewerEmailId = param.ViewerEmailId;
                // The thread starts before the record joins Pipes; messages are matched through
                // Pipes by machine id, so one is handled only once the record is listed.
                StartPipeThread(pipe);
                Pipes.Add(pipe);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in starting pipe server" + e.Message);
            }
        }
        /// <summary>
        /// Any existing stream is closed first because the server allows one instance per name;
        /// closing it also unblocks the old thread's wait or read so that thread ends.
        /// </summary>
        public void StartPipeThread(Pipe pipe)
        {
            try
            {
                if (pipe.PipeServerStream != null)
                {
                    pipe.IsPipeThreadExit = true;
                    pipe.PipeServerStream.Close();
                    pipe.PipeServerStream = null;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in Pipe Connection Close for the machine: " + pipe.Name + " " + e.Message);
            }

            Thread newThread = new Thread(() => pipeConnectionThread(pipe));
            // Background threads do not keep the process alive at shutdown.
            newThread.IsBackground = true;
            newThread.Start();
        }
        /// <summary>
        /// Waits for one client, then reads lines until IsPipeThreadExit is set or the stream
        /// fails; any exception, including one from Close or from an unknown status, ends the
        /// thread with a warning.
        /// </summary>
        private void pipeConnectionThread(Pipe pipe)
        {
            LogWriter.Info("pipeConnectionThread - " + pipe.Name + " - starts");
            try
            {
                pipe.IsPipeThreadExit = false;
                LogWriter.Info("Starting pipe server: " + pipe.Name);
                // maxNumberOfServerInstances is 1 and the name is "RPC" plus the machine id, e.g.
                // "RPCM1"; message mode and asynchronous options are fixed here.
                NamedPipeServerStream pipeServerStream = new NamedPipeServerStream("RPC" + pipe.Name, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                pipe.PipeServerStream = pipeServerStream;
                pipeServerStream.WaitForConnection();
                LogWriter.Info("Got pipe connection: " + pipe.Name);

                using (StreamReader reader = new StreamReader(pipeServerStream))
                {
                    while (!pipe.IsPipeThreadExit)
                    {
                        // ReadLine returns null once the client has disconnected, so the loop then
                        // polls every 10 ms until the exit flag is set or closing the stream makes
                        // the read throw.
                        string message = reader.ReadLine();
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            ProcessConnectionStatus(message);
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Warning("Exception in pipe connection: " + pipe.Name + " - " + e.Message);
            }

            LogWriter.Info("pipeConnectionThread - " + pipe.Name + " - ends");
        }
        /// <summary>
        /// Only messages with exactly three fields are handled: "1|M1|x" gives status "1", machine
        /// "M1" and content "x", while "1|M1|a|b" (content containing '|') or "1|M1" is ignored.
        /// The machine id inside the message, not the pipe it came on, picks the record, and
        /// unknown ids are dropped.
        /// </summary>
        private void ProcessConnectionStatus(string message)
        {
            LogWriter.Info("Got pipe message: " + message.Split('|')[0]);
            string[] fields = message.Split('|');
            if (fields.Length > 2 && fields.Length < 4)
            {
                string machineId = fields[1];
                string messageNo = fields[0];
                string messageContent = fields[2];
                Pipe pipeItem = GetPipeItem(machineId);
                if (pipeItem != null)
                {
                    ProcessConnectionStatus(messageNo, messageContent, pipeItem);
                }
            }
        }
        /// <summary>
        /// Enum.Parse accepts a member name or a number; a number with no defined member still
        /// parses and takes the default branch, while other text throws out to the reader thread
        /// and ends it. Every branch stores the status and raises PipeNotify.
        /// </summary>
        private void ProcessConnectionStatus(string messageNo, string msg, Pipe filter)
        {
            CodecConnectionStatus codecConnectionStatus = (CodecConnectionStatus)Enum.Parse(typeof(CodecConnectionStatus), messageNo);
            LogWriter.Info("CodecConnectionStatus received: " + codecConnectionStatus.ToString());
            filter.CodecConnectionStatus = codecConnectionStatus;
            switch (codecConnectionStatus)
            {
                case CodecConnectionStatus.SetStartTime:
                    // Only the first SetStartTime message sets the start time; later ones just
                    // notify again.
                    if (string.IsNullOrWhiteSpace(filter.StartTime))
                    {
                        filter.StartTime = dateToUtc();
                    }
                    PipeNotify?.Invoke(filter);
                    break;
                case CodecConnectionStatus.ConnectionType:
                    filter.ConnectionType = msg;
                    // The session log's IsConnectionTypeChanged requires this flag before it
                    // reports a connection-type change.
                    filter.CanProceedWithConnectionTypeApi = true;
                    PipeNotify?.Invoke(filter);
                    break;
                case CodecConnectionStatus.RDPSwitchSession:
                    filter.RDPSessionId = msg;
                    PipeNotify?.Invoke(filter);
                    break;
                case CodecConnectionStatus.AdminCredential:
                    filter.AdminCredentials = msg;
                    PipeNotify?.Invoke(filter);
                    break;
                case CodecConnectionStatus.SessionQualityStatistic:
                    filter.SessionQualityStatistics = msg;
                    PipeNotify?.Invoke(filter);
                    break;
                default:
                    PipeNotify?.Invoke(filter);
                    break;
            }
        }
        /// <summary>
        /// Exact match; returns null when no record has that name.
        /// </summary>
        public Pipe GetPipeItem(string machineId)
        {
            return Pipes.FirstOrDefault(i => i.Name == machineId);
        }
        public bool Any(string machineId)
        {
            return Pipes.Any(i => i.Name == machineId);
        }
        public bool Any()
        {
            return Pipes.Any();
        }
        public bool AnyPrinterEnabled()
        {
            return Pipes.Any(p => p.EnableRemotePrint);
        }
        public void SetRemotePrintStatus(bool isEnabled, string machineId)
        {
            // Unlike GetPipeItem, this matches by substring and takes the first record whose name
            // contains machineId: "12" would match "A123", and an empty id matches the first
            // record.
            Pipe item = Pipes.Find(p => p.Name.Contains(machineId));
            if (item != null)
            {
                item.EnableRemotePrint = isEnabled;
            }
        }
        public void SetViewerPingResult(string value,string machineId)
        {
            // Uses the same substring match as SetRemotePrintStatus.
            Pipe item = Pipes.Find(p => p.Name.Contains(machineId));
            if (item != null)
            {
                item.ViewerPingResult = value;
            }
        }
        public int GetPipeCount()
        {
            return Pipes.Count;
        }
        /// <summary>
        /// Returns the current time in UTC as "yyyy-MM-dd HH:mm:ss" with no zone suffix, the text
        /// form in which StartTime is compared and persisted.
        /// </summary>
        private string dateToUtc()
        {
            DateTime time = DateTime.Now;
            time = time.ToUniversalTime();
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// Does nothing unless a stream exists, so a record whose thread has not yet created its
        /// stream stays listed; otherwise the record is removed by name, the flag is set, and Close
        /// unblocks the reader.
        /// </summary>
        public void ClosePipeServer(Pipe pipe)
        {
            try
            {
                if (pipe.PipeServerStream != null)
                {
                    RemovePipe(pipe);
                    pipe.IsPipeThreadExit = true;
                    pipe.PipeServerStream.Close();
                    pipe.PipeServerStream = null;
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in Pipe Connection Close for the machine: " + pipe.Name + " " + e.Message);
            }
        }

        /// <summary>
        /// Removes the first record with the same name; if none matches, Find returns null and
        /// Remove returns false without throwing.
        /// </summary>
        private void RemovePipe(Pipe pipe)
        {
            Pipe item = Pipes.Find(x => x.Name == pipe.Name);
            Pipes.Remove(item);
        }

        /// <summary>
        /// Sends "&lt;command number&gt;|&lt;msg&gt;" as ASCII with no line ending, e.g. command 3
        /// and "on" give "3|on", and characters outside ASCII become '?'. The write is started
        /// without waiting, so the log line may run before it completes; a record without a stream
        /// throws, and the error is logged.
        /// </summary>
        public void WriteToPipe(string pipeName, RemotePCPerformanceGeneralCommands command, string msg)
        {
            try
            {
                Pipe item = Pipes.Find(x => x.Name == pipeName);
                if (item != null)
                {
                    // Casting the enum to double makes ToString print its numeric value rather
                    // than its name.
                    string content = ((double)command).ToString() + "|" + msg;
                    byte[] bytes = Encoding.ASCII.GetBytes(content);
                    item.PipeServerStream.WriteAsync(bytes, 0, bytes.Length);
                    Common.LogWriter.Info("Message send to " + item.Name + " pipe: " + content);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in writing to pipe: " + e.Message);
            }
        }

        /// <summary>
        /// Looks the record up by Name, so the listed record is updated even when given a separate
        /// copy, such as one rebuilt from a saved file; if no record matches, nothing changes.
        /// </summary>
        public void SetLogSessionId(Pipe pipeItem, string sessionId)
        {
            Pipe item = GetPipeItem(pipeItem.Name);
            if (item != null)
            {
                item.LogSessionId = sessionId;
            }
        }

    }
    /// <summary>
    /// Holds both live state (stream, exit flag, last status) and the session data that PipeMinimal
    /// persists.
    /// </summary>
    public class Pipe
    {
        public NamedPipeServerStream PipeServerStream { get; set; }
        public bool IsPipeThreadExit { get; set; }
        public string Name { get; set; }
        public string HostName { get; set; }
        public string ViewerName { get; set; }
        public string ViewerIP { get; set; }
        public string HostIP { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string ConnectionType { get; set; }
        public string Latency { get; set; }
        public string ProxyServer { get; set; }
        public string LogSessionId { get; set; }
        public string UniqueId { get; set; }
        public bool ApiCallInProgress { get; set; }
        public bool CanProceedWithStartApi { get; set; }
        public string RDPSessionId { get; set; }
        public string AdminCredentials { get; set; }
        public string FromMachineId { get; set; }
        public string ToUserName { get; set; }
        public string RemoteVersion { get; set; }
        public string RemoteOS { get; set; }
        public string BrowserId { get; set; }
        public bool IsWebLauncher { get; set; }
        public bool EnableRemotePrint { get; set; }
        public bool CanProceedWithConnectionTypeApi { get; set; }
        public CodecConnectionStatus CodecConnectionStatus { get; set; }
        public int RetryCount { get; set; }
        public string ViewerPingResult { get; set; }
        public string SessionQualityStatistics { get; set; }
        public string ViewerEmailId { get; set; }
        public SessionReconnectionLog RPCSessionReconnectionLog { get; set; }
        public Pipe()
        {
            ConnectionType = "TCP";
        }
        /// <summary>
        /// Any value other than "TCP", including null, counts as changed.
        /// </summary>
        public bool IsConnectionTypeChanged()
        {
            return ConnectionType != "TCP";
        }
    }
    /// <summary>
    /// JSON form of a session record. It omits the stream, flags such as EnableRemotePrint and
    /// IsWebLauncher, the RDP session id, credentials, viewer name, and remote version and OS, so a
    /// reloaded Pipe has those at their defaults. Json.NET rebuilds it through the parameterless
    /// constructor.
    /// </summary>
    [Serializable]
    public class PipeMinimal
    {
        public PipeMinimal()
        {
        }
        /// <summary>
        /// Assigns references, so RPCSessionReconnectionLog is the same object as on the source
        /// pipe until it is serialized.
        /// </summary>
        public PipeMinimal(Pipe pipe)
        {
           Name = pipe.Name;
           HostName = pipe.HostName;
           ViewerIP = pipe.ViewerIP;
           HostIP = pipe.HostIP;
            StartTime = pipe.StartTime;
            ConnectionType = pipe.ConnectionType;
            Latency = pipe.Latency;
            ProxyServer = pipe.ProxyServer;
            LogSesionId = pipe.LogSessionId;
            EndTime = pipe.EndTime;
            UniqueId = pipe.UniqueId;
            ApiCallInProgress = pipe.ApiCallInProgress;
            FromMachineId = pipe.FromMachineId;
            ToUserName = pipe.ToUserName;
            BrowserId = pipe.BrowserId;
            CanProceedWithConnectionTypeApi = pipe.CanProceedWithConnectionTypeApi;
            RetryCount = pipe.RetryCount;
            ViewerPingResult = pipe.ViewerPingResult;
            RPCSessionReconnectionLog = pipe.RPCSessionReconnectionLog;
        }
        public string Name { get; set; }
        public string HostName { get; set; }
        public string ViewerIP { get; set; }
        public string HostIP { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string ConnectionType { get; set; }
        public string Latency { get; set; }
        public string ProxyServer { get; set; }
        /// <summary>
        /// This spelling is the JSON key in saved files; renaming the property would make existing
        /// records load with no session id.
        /// </summary>
        public string LogSesionId { get; set; }
        public string UniqueId { get; set; }
        public bool ApiCallInProgress { get; set; }
        public string FromMachineId { get; set; }
        public string ToUserName { get; set; }
        public string BrowserId { get; set; }
        public bool CanProceedWithConnectionTypeApi { get; set; }
        public int RetryCount { get; set; }
        public string ViewerPingResult { get; set; }
        public SessionReconnectionLog RPCSessionReconnectionLog { get; set; }
        /// <summary>
        /// Copies the stored fields back; the initializer runs after the Pipe constructor, so a
        /// stored ConnectionType, even null, replaces the "TCP" default, and null then counts as
        /// changed.
        /// </summary>
        public Pipe ToPipe()
        {
            return new Pipe
            {
                Name = Name,
                HostName = HostName,
                ViewerIP = ViewerIP,
                HostIP = HostIP,
                StartTime = StartTime,
                ConnectionType = ConnectionType,
                Latency = Latency,
                ProxyServer = ProxyServer,
                LogSessionId = LogSesionId,
                EndTime = EndTime,
                UniqueId = UniqueId,
                ApiCallInProgress = ApiCallInProgress,
                FromMachineId = FromMachineId,
                ToUserName = ToUserName,
                BrowserId = BrowserId,
                CanProceedWithConnectionTypeApi = CanProceedWithConnectionTypeApi,
                RetryCount = RetryCount,
                ViewerPingResult = ViewerPingResult,
                RPCSessionReconnectionLog = RPCSessionReconnectionLog
            };
        }
    }
}
