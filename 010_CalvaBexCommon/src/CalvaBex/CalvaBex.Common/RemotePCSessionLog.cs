/*
 * Persists one JSON record per remote session in a shared application-data folder and replays
 * pending records on a timer. SaveAccessLogData writes a trimmed copy of a Pipe to
 * "<name>_<UniqueId>.txt" and makes sure the 2-second timer is running. On each tick, unless the
 * network is flagged down, GetAccessLogDataOnSessionLogon reads every record and passes those that
 * still need a start or end call to StartEndApiCallNotify. It stops the timer once the folder
 * holds no records. Callers remove a record through DeleteAccessLogData or ProcessDeleteLog, while
 * DeleteOldAccessLog clears unreadable, incomplete or in-progress records.
 * ProcessSessionQualityStatistics separately parses a statistics string into a
 * SessionReconnectionLog on the pipe.
 */
using System;
using System.IO;
using System.Text;
using System.Timers;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    /// <summary>
    /// Owns the timer, the network flag and the scan flag; Dispose stops and releases the timer and
    /// clears the callback.
    /// </summary>
    public class RemotePCSessionLog : IDisposable
    {
        /// <summary>
        /// Records live in "&lt;CommonApplicationData&gt;\&lt;product name&gt;\AccessLogs", one
        /// ".txt" file per session, and every method here builds its paths from this folder.
        /// </summary>
        string accessLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), RpcAppDef.GetProductName(),"AccessLogs");
        /// <summary>
        /// Set through NetworkAvailabilityChanged; while false, timer ticks still fire but skip the
        /// scan.
        /// </summary>
        private bool isNetworkAvailable = true;
        /// <summary>
        /// 0 when idle and 1 while a tick is scanning; it is changed only through Interlocked so
        /// overlapping ticks can test and set it atomically.
        /// </summary>
        private int accessLogScanRunning = 0;

        /// <summary>
        /// Called for each record that still needs a server call, with the loaded Pipe and the file
        /// name without extension, "&lt;machine&gt;_&lt;UniqueId&gt;", which callers can pass to
        /// DeleteAccessLogData or ProcessDeleteLog.
        /// </summary>
        public Action<Pipe, string> StartEndApiCallNotify { get; set; }
        /// <summary>
        /// System.Timers.Timer repeats by default and raises Elapsed on pool threads, so ticks can
        /// overlap.
        /// </summary>
        Timer accessLogTimer = new Timer();

        #region Initialization & Required Stuffs

        /// <summary>
        /// Passing false stops and unhooks the timer, drops its reference and clears the callback;
        /// passing true does nothing here.
        /// </summary>
        public void RegisterEvents(bool register)
        {
            if (!register)
            {
                if (accessLogTimer != null)
                {
                    accessLogTimer.Stop();
                    accessLogTimer.Elapsed -= AccessLogTimer_Elapsed;
                    accessLogTimer = null;
                }
                StartEndApiCallNotify = null;
            }
        }

        /// <summary>
        /// Sets the 2000 ms period, attaches the handler and starts ticking; each call attaches
        /// another Elapsed handler, so one call per instance gives one scan per tick.
        /// </summary>
        public void StartAccessLogChecking()
        {
            accessLogTimer.Interval = 2000;
            accessLogTimer.Elapsed += AccessLogTimer_Elapsed;
            accessLogTimer.Start();
        }

        /// <summary>
        /// Despite the parameter name, true stops the timer, and false starts it only if it is not
        /// already running.
        /// </summary>
        private void StartStopAccessLogTimer(bool isStop)
        {
            if (isStop)
            {
                accessLogTimer.Stop();
            }
            else
            {
                if (!accessLogTimer.Enabled)
                {
                    accessLogTimer.Start();
                }
            }
        }

        private void AccessLogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // CompareExchange swaps 0 for 1 and returns the old value; a non-zero result means
            // another tick is still scanning (a scan can sleep 2 s per retried record), so this
            // tick returns at once.
            if (System.Threading.Interlocked.CompareExchange(ref accessLogScanRunning, 1, 0) != 0)
            {
                return;
            }
            try
            {
                if (isNetworkAvailable)
                {
                    GetAccessLogDataOnSessionLogon();
                }
            }
            finally
            {
                // Reset in finally so an exception during the scan cannot leave the flag at 1 and
                // block every later tick.
                System.Threading.Interlocked.Exchange(ref accessLogScanRunning, 0);
            }
        }

        #endregion

        #region Access Log Data

        /// <summary>
        /// Writes the pipe as JSON to "&lt;machineId&gt;_&lt;UniqueId&gt;.txt", replacing any older
        /// record for that session, then makes sure the timer runs so the record is picked up; any
        /// failure is logged and swallowed.
        /// </summary>
        public void SaveAccessLogData(Pipe data, string machineId)
        {
            try
            {
                if (!Directory.Exists(accessLogPath))
                {
                    Directory.CreateDirectory(accessLogPath);
                }

                // With machineId "M1" and UniqueId "abc" the file is "M1_abc.txt";
                // GetAccessLogData and MarkApiCallProgress find it again only because they pass
                // pipe.Name as the machine id.
                var filePath = Path.Combine(accessLogPath, machineId + "_" + data.UniqueId + ".txt");
                
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // PipeMinimal drops the stream and the other runtime-only fields, so only that
                // subset survives a reload.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(new PipeMinimal(data)));

                //Start Access Log Checking
                StartStopAccessLogTimer(false);
                LogWriter.Info("Saving access log file with machine: " + data.Name + " sTime: " + data.StartTime + " eTime: " + data.EndTime + " uniqueId: " + data.UniqueId + " logSesionId: " + data.LogSessionId);
            }
            catch (Exception e)
            {
                LogWriter.Error("Failed to Save Access Log: Machine Id - " + machineId + ", Error - " + e.Message);
            }
        }

        /// <summary>
        /// Reads back the record saved under this pipe's Name and UniqueId; returns null when the
        /// file is missing or unreadable, or when the path cannot be built.
        /// </summary>
        public Pipe GetAccessLogData(Pipe pipe)
        {
            Pipe pipeItem = null;
            try
            {
                var filePath = Path.Combine(accessLogPath, pipe.Name + "_" + pipe.UniqueId + ".txt");
                pipeItem = LoadAccessLogParams(filePath);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in GetAccessLogData: Machine Id - " + pipe.Name + ", Error - " + e.Message);
            }
            return pipeItem;
        }

        /// <summary>
        /// Scans every record in the folder and notifies for each one that CanProceedWithApiCall
        /// accepts; nothing here deletes or changes a record, so the same record is notified again
        /// on every tick until a caller does.
        /// </summary>
        public void GetAccessLogDataOnSessionLogon()
        {
            try
            {
                bool triggerStartTimer = true;

                if (Directory.Exists(accessLogPath))
                {
                    DirectoryInfo dInfo = new DirectoryInfo(accessLogPath);
                    FileInfo[] logFileInfo = dInfo.GetFiles("*.txt");

                    if (logFileInfo != null)
                    {
                        // The timer is stopped only when the folder is missing or empty; any file,
                        // even one that is skipped, keeps it running.
                        triggerStartTimer = logFileInfo.Length == 0;
                        foreach (FileInfo file in logFileInfo)
                        {
                            Pipe pipeItem = LoadAccessLogParams(file.FullName);
                            if (pipeItem != null && CanProceedWithApiCall(pipeItem))
                            {
                                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.FullName);
                                if (pipeItem.RetryCount > 0)
                                {
                                    /* -Temporary Workaround- there were cases identified where both start and end api getting executed at the same time.
                                       This is working fine when service restarting, but when we have two network drops at the same time
                                       both apis getting executed at the same time. So adding a wait time of 2 second is necessary 
                                       on retry count > 0.*/
                                    System.Threading.Thread.Sleep(2000);
                                }
                                // The callback runs synchronously on the timer thread, so a slow
                                // handler delays the rest of the scan, and later ticks return
                                // early through the scan flag.
                                StartEndApiCallNotify?.Invoke(pipeItem, fileNameWithoutExtension);
                            }
                        }
                    }
                }

                if (triggerStartTimer)
                {
                    // Passing true here stops the timer; SaveAccessLogData restarts it when a new
                    // record is written.
                    StartStopAccessLogTimer(triggerStartTimer);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in LaunchRpcAppsOnRestart: " + e.Message);
            }
        }

        /// <summary>
        /// Accepts a record that has started but has no log session id yet, one that has a session
        /// id and a changed connection type, or one that has an end time; in every case the start
        /// and end strings must differ.
        /// </summary>
        private bool CanProceedWithApiCall(Pipe pipe)
        {
            // && binds tighter than ||, so this reads ((start set && no session) || (type changed
            // && session set) || end set) && start != end. With start "S", no session id and no
            // end it returns true. With session id "7", TCP and no end it returns false. With
            // start and end both null the last test fails and it returns false.
            return (!string.IsNullOrWhiteSpace(pipe.StartTime) && string.IsNullOrWhiteSpace(pipe.LogSessionId) ||
                   (pipe.IsConnectionTypeChanged() && !string.IsNullOrWhiteSpace(pipe.LogSessionId) || !string.IsNullOrWhiteSpace(pipe.EndTime)))
                   && pipe.StartTime != pipe.EndTime;
        }

        /// <summary>
        /// True only when a ConnectionType message has set the flag, the type is no longer "TCP", a
        /// session id exists and the session has not ended.
        /// </summary>
        public bool IsConnectionTypeChanged(Pipe pipe)
        {
            return pipe.CanProceedWithConnectionTypeApi && pipe.IsConnectionTypeChanged() && !string.IsNullOrWhiteSpace(pipe.LogSessionId) && string.IsNullOrWhiteSpace(pipe.EndTime);
        }

        /// <summary>
        /// Returns null for a missing file, empty or null JSON, or any read or parse error, which
        /// is caught and dropped; callers treat null as an unusable record.
        /// </summary>
        private Pipe LoadAccessLogParams(string filePath)
        {
            Pipe pipeItem = null;
            try
            {
                if (File.Exists(filePath))
                {
                    PipeMinimal pipeMinimal = JsonConvert.DeserializeObject<PipeMinimal>(File.ReadAllText(filePath));
                    if (pipeMinimal != null)
                    {
                        pipeItem = pipeMinimal.ToPipe();
                    }
                }
            }
            catch
            { }
            return pipeItem;
        }

        /// <summary>
        /// Removes every record that cannot be read and every one that CanDeleteOldAccessLog flags,
        /// keeping only complete records that are not mid-call.
        /// </summary>
        public void DeleteOldAccessLog()
        {
            try
            {
                if (Directory.Exists(accessLogPath))
                {
                    DirectoryInfo dInfo = new DirectoryInfo(accessLogPath);
                    FileInfo[] logFileInfo = dInfo.GetFiles("*.txt");

                    if (logFileInfo != null)
                    {
                        foreach (FileInfo file in logFileInfo)
                        {
                            Pipe pipeItem = LoadAccessLogParams(file.FullName);
                            if (pipeItem == null || CanDeleteOldAccessLog(pipeItem))
                            {
                                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.FullName);
                                DeleteAccessLogData(fileNameWithoutExtension);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in LaunchRpcAppsOnRestart: " + e.Message);
            }
        }

        /// <summary>
        /// A record is discarded when its start, end or host name is blank, when a call is marked
        /// in progress, or when start and end are equal. For example, a record saved by
        /// MarkApiCallProgress(pipe, true) is discarded even if it is otherwise complete.
        /// </summary>
        private bool CanDeleteOldAccessLog(Pipe pipe)
        {
            return string.IsNullOrWhiteSpace(pipe.StartTime) || string.IsNullOrWhiteSpace(pipe.EndTime) || string.IsNullOrWhiteSpace(pipe.HostName) ||
                    pipe.ApiCallInProgress || pipe.StartTime == pipe.EndTime;
        }

        /// <summary>
        /// Takes the file name without ".txt", normally "&lt;machine&gt;_&lt;UniqueId&gt;" as
        /// passed to StartEndApiCallNotify, not a bare machine id; File.Delete does not fail on a
        /// missing file, and other failures are logged.
        /// </summary>
        public void DeleteAccessLogData(string machineId)
        {
            try
            {
                LogWriter.Debug("Deleting access log file for the machine: " + machineId);
                File.Delete(Path.Combine(accessLogPath, machineId + ".txt"));
            }
            catch (Exception e)
            {
                LogWriter.Error("Failed to delete Access log data : Machine Id - " + machineId + ", Error - " + e.Message);
            }
        }

        public bool IsLogfileExists(string machineId)
        {
           // Matches "<machineId>_*.txt", so any session record for that machine counts; returns
           // false when the folder does not exist.
           return Directory.Exists(accessLogPath) && Directory.GetFiles(accessLogPath, machineId + "_*.txt").Length > 0;
        }

        /// <summary>
        /// Deletes the record and returns true in two cases: in mode 1 once retryCount reaches 3 (2
        /// keeps it, 3 deletes it), and in mode 2 when the response code is 401. A null code, any
        /// other mode or any other value returns false and keeps the file.
        /// </summary>
        public bool ProcessDeleteLog(int? responseCode, int retryCount,string fileNameToDelete,int mode)
        {
            if(mode == 1)
            {
                if(retryCount >= 3)
                {
                    LogWriter.Info("Deleting session log file on maximum retry count for machine: " + fileNameToDelete);
                    DeleteAccessLogData(fileNameToDelete);
                    return true;
                }
            }
            else if(mode == 2)
            {
                if (responseCode == 401)
                {
                    LogWriter.Info("Deleting session log file on 401 error for machine: " + fileNameToDelete);
                    DeleteAccessLogData(fileNameToDelete);
                    return true;
                }
            }
           
            return false;
        }

        #endregion

        /// <summary>
        /// Only stores the flag; the timer keeps ticking, and scans resume on the first tick after
        /// the flag turns true.
        /// </summary>
        public void NetworkAvailabilityChanged(bool isNetworkAvailable)
        {
            this.isNetworkAvailable = isNetworkAvailable;
        }

        /// <summary>
        /// Persists the in-progress flag at once so it survives a restart, and DeleteOldAccessLog
        /// later discards records still marked true; saving under pipe.Name keeps the file name
        /// that GetAccessLogData expects.
        /// </summary>
        public void MarkApiCallProgress(Pipe pipe, bool isInProgress)
        {
             pipe.ApiCallInProgress = isInProgress;
             SaveAccessLogData(pipe, pipe.Name);
        }

        /// <summary>
        /// Expects the keys "rtt:", "encodetime:", "capturetime:" and "encodetype:" in that order,
        /// with each value running up to the next key. For
        /// "rtt:40encodetime:5capturetime:0encodetype:h264" it stores rtt 40, encode 5, capture 1
        /// and type "H264". Blank input returns without touching the pipe; a non-numeric value
        /// throws, is logged, and leaves the earlier log in place.
        /// </summary>
        public void ProcessSessionQualityStatistics(Pipe pipe, string statistics)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(statistics))
                {
                    return;
                }

                var rttContent = getValueInBetween(statistics, "rtt:", "encodetime:");
                var encodeTimeContent = getValueInBetween(statistics, "encodetime:", "capturetime:");
                var captureTimeContent = getValueInBetween(statistics, "capturetime:", "encodetype:");
                var encodeTypeContent = getValueInBetween(statistics, "encodetype:", string.Empty);

                // Capture time is raised to at least 1 when present (0 or a negative value becomes
                // 1) but stays 0 when missing; viewer and host ping come from fields set elsewhere
                // on the pipe, not from the statistics string.
                pipe.RPCSessionReconnectionLog = new SessionReconnectionLog
                {
                    encode_time = !string.IsNullOrWhiteSpace(encodeTimeContent) ? Convert.ToInt32(encodeTimeContent) : 0,
                    capture_time = !string.IsNullOrWhiteSpace(captureTimeContent) ? Convert.ToInt32(captureTimeContent) < 1 ? 
                                   1 : Convert.ToInt32(captureTimeContent) : 0,
                    roundtrip_transfer_value = !string.IsNullOrWhiteSpace(rttContent) ? Convert.ToInt32(rttContent) : 0,
                    encode_type = encodeTypeContent.ToUpper(),
                    connection_type = pipe.ConnectionType,
                    proxy_name = pipe.ProxyServer,
                    viewer_ping = !string.IsNullOrWhiteSpace(pipe.ViewerPingResult)? Convert.ToInt32(pipe.ViewerPingResult) : 0,
                    host_ping = !string.IsNullOrWhiteSpace(pipe.Latency) ? Convert.ToInt32(pipe.Latency) : 0,
                };
            }
            catch (Exception e)
            {
                LogWriter.Info("Exception in processing session quality statistic: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the text between the first occurrence of each key, or an empty string if either
        /// key is missing; a blank end key means up to the end of the string. For
        /// "rtt:40encodetime:5" with keys "rtt:" and "encodetime:", start 0 and end 6 give
        /// Substring(4, 2) = "40". If the end key comes before the start key, the length goes
        /// negative and Substring throws, which the caller's catch logs.
        /// </summary>
        private string getValueInBetween(string inputString, string startSubstring, string endSubstring)
        {
            var startIndex = inputString.IndexOf(startSubstring);
            var endIndex = !string.IsNullOrWhiteSpace(endSubstring) ? inputString.IndexOf(endSubstring) : inputString.Length;
            return startIndex != -1 && endIndex != -1 ? inputString.Substring(startIndex + startSubstring.Length, endIndex - (startIndex + startSubstring.Length)) : string.Empty;
            
        }

        #region IDisposable Support

        /// <summary>
        /// Delegates to RegisterEvents(false), which stops the timer and clears the callback.
        /// </summary>
        public void Dispose()
        {
            RegisterEvents(false);
        }

        #endregion
    }

    /// <summary>
    /// Plain data carried inside PipeMinimal; its lower-case property names become the JSON keys in
    /// saved records, so renaming them changes the file format.
    /// </summary>
    [Serializable]
    public class SessionReconnectionLog
    {
        public int encode_time { get; set; }
        public int capture_time { get; set; }
        public int roundtrip_transfer_value { get; set; }
        public string encode_type { get; set; }
        public string connection_type { get; set; }
        public string proxy_name { get; set; }
        public int host_ping { get; set; }
        public int viewer_ping { get; set; }

        /// <summary>
        /// Builds a single-line "name: value" list of all eight fields, in a fixed order, for log
        /// output.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("encode_time: " + encode_time.ToString());
            sb.Append(", capture_time: " + capture_time.ToString());
            sb.Append(", roundtrip_transfer_value: " + roundtrip_transfer_value.ToString());
            sb.Append(", encode_type: " + encode_type);
            sb.Append(", connection_type: " + connection_type);
            sb.Append(", proxy_name: " + proxy_name);
            sb.Append(", host_ping: " + host_ping.ToString());
            sb.Append(", viewer_ping: " + viewer_ping.ToString());
            return sb.ToString();
        }
    }
}
