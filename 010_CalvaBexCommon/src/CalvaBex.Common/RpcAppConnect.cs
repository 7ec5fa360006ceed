/*
 * Launches and tracks the Rpc codec engine as host or viewer, and runs helper tools for hardware
 * checks, machine restart and admin launch. Each host or viewer launch creates a ProcessItem that
 * goes into both activeProcessList, which holds processes still considered running, and
 * allProcessList, which keeps items after exit for history queries. Additions and removals take
 * lock(activeProcessList), while lock(this) serializes host and restart launches with exit-file
 * reads. When a tracked process ends, Process_Exited fills in its exit data, raises OnProcessExit
 * and drops it from the active list only. The session methods scan allProcessList for hosts in the
 * wrong session, terminate them and call startHostApp again in the target session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using CalvaBex.Common;

namespace CalvaBex.Common
{
    public class RpcAppConnect
    {
        /// <summary>
        /// File name of the codec engine, resolved against SystemUtils.GetRpcAppDir() for host and
        /// viewer launches and for the support-file check.
        /// </summary>
        private const string RPCAppName = "RPCHelpDeskCodecEngine.exe";

        /// <summary>
        /// Raised from Process_Exited with the finished item after its exit code, end time and
        /// IsNormalExit are set, while the item is still in activeProcessList.
        /// </summary>
        public event Action<ProcessItem> OnProcessExit;
        /// <summary>
        /// Raised by startHostApp with the start parameters once a launch reports success with a
        /// nonzero process id, before the process is looked up and registered.
        /// </summary>
        public event Action<RpcAppStartParam> CodecStartNotify;

        /// <summary>
        /// Processes considered running; entries leave when they exit, when all apps are closed,
        /// when removed by reference id, or when a session method replaces them.
        /// </summary>
        private List<ProcessItem> activeProcessList = new List<ProcessItem>();
        /// <summary>
        /// Every host and viewer item added, kept after exit so GetLastExitedHosts can report
        /// recent exits; entries leave only when a session restart or termination takes them out.
        /// </summary>
        private List<ProcessItem> allProcessList = new List<ProcessItem>();

        /// <summary>
        /// Bit flags for the Win32 SetErrorMode call, ORed together by
        /// CheckCodecSupportFilesExists.
        /// </summary>
        internal enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        /// <summary>
        ///  Starts the host app.
        /// </summary>
        /// <param name="param">The parameters to encode Rpc App cmd line.</param>
        /// <param name="sessionToUse">The windows session in which the process to be started.</param>
        public bool startHostApp(RpcAppStartParam param, int? sessionToUse = null)
        {
            // Stays false unless the launch reports success; any exception in the launch, lookup
            // or registration sets it back to false.
            bool success = false;

            try
            {
                string appPath = Path.Combine(SystemUtils.GetRpcAppDir(), RPCAppName);
                // One command-line string for the ProcessAsUser calls, made of the quoted
                // executable path followed by the host arguments; the UAC branch passes path and
                // arguments separately.
                string appArguments = "\"" + appPath + "\" " + param.GetAppCommand("host");

                LogWriter.Info("Starting Rpc App: " + appArguments + ", session use:" + (sessionToUse.HasValue ? sessionToUse.Value.ToString() : "null"));
                int procId = 0;
                // Serializes host launches with restartHost and with the exit-file read in
                // Process_Exited.
                lock (this)
                {
                    // Outside UAC mode the app goes through ProcessAsUser, into the default target
                    // when no session is given or into the requested one, with a 5-second wait
                    // value; in UAC mode it starts directly from this process.
                    if (!RpcAppDef.IsUAC_Mode)
                    {
                        if (!sessionToUse.HasValue)
                        {
                            success = ProcessAsUser.Launch(appArguments, out procId, waitTimeInSeconds: 5);
                        }
                        else
                        {
                            success = ProcessAsUser.LaunchInSession(appArguments, sessionToUse.Value, out procId, waitTimeInSeconds: 5);
                        }
                    }
                    else
                    {
                        // Process.Start can return null without throwing, in which case success
                        // stays false.
                        Process rpcProc = Process.Start("\"" + appPath + "\"", param.GetAppCommand("host"));
                        if (rpcProc != null)
                        {
                            success = true;
                            procId = rpcProc.Id;
                        }
                    }
                }

                // A procId of 0 leaves nothing to track, so a launch that reports success without
                // an id returns true without notifying or registering.
                if (success && procId != 0)
                {
                    if (CodecStartNotify != null)
                    {
                        CodecStartNotify.Invoke(param);
                    }
                    // GetProcessById throws when no process has that id, for example if the app
                    // already ended, and the catch below then returns false after CodecStartNotify
                    // has fired.
                    Process process = Process.GetProcessById(procId);
                    int sessionId = process.SessionId;
                    LogWriter.Info("Rpc App started successfully: " + procId + ", session:" + sessionId.ToString());

                    if (process != null)
                    {
                        LogWriter.Info("Process registered for exit event");
                        // Must be true for Process.Exited to be raised.
                        process.EnableRaisingEvents = true;

                        ProcessItem item = new ProcessItem();
                        item.Instance = process;
                        item.Id = process.Id;
                        item.StartParam = param;
                        item.StartTime = DateTime.Now;
                        item.IsHost = true;
                        item.SessionStarted = sessionId;

                        // Both lists share the activeProcessList lock; the item is listed before
                        // the Exited handler is attached so Process_Exited can find it by id.
                        lock (activeProcessList)
                        {
                            activeProcessList.Add(item);
                            allProcessList.Add(item);
                        }

                        process.Exited += Process_Exited;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while starting host app:" + ex.Message);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Launches the hard ware monitor utility.
        /// </summary>
        public uint LaunchHardWareMonitorUtility()
        {
            // Runs the hardware monitor tool hidden with a fixed argument and blocks until it
            // exits, with no timeout.
            string appName = "HardwareMonitorUtility.exe";
            string appPath = Path.Combine(SystemUtils.GetRpcAppDir(), appName);
            string arguments = "c79a4e0d-9f16-4a8a-9ef3-97d1168bda8c";

            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = appPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                process.StartInfo = startInfo;

                try
                {
                    if (process.Start())
                    {
                        process.WaitForExit();
                        // The exit code is cast to uint, so a negative code such as -1 becomes
                        // 4294967295.
                        return(uint)process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Info("Exception occurred on launching HardWareMonitorUtility: " + ex.Message);
                }
            }

            // Reached when Start returns false or throws, so callers cannot tell this from a tool
            // that exited with 0.
            return 0;
        }

        /// <summary>
        /// Starts the codec engine in viewer mode directly from this process and returns its
        /// process id, or 0 when the start returns null or throws. Viewer items have IsHost false,
        /// so the session restart, termination and GetLastExitedHosts paths skip them, and no
        /// CodecStartNotify is raised.
        /// </summary>
        public int startViewerApp(RpcAppStartParam param)
        {
            int procId = 0;

            try
            {
                // The quoted path is passed as the file name, with the viewer arguments given
                // separately.
                string appPath = "\"" + Path.Combine(SystemUtils.GetRpcAppDir(), RPCAppName) + "\"";
                string appArguments = param.GetAppCommand("viewer");

                LogWriter.Info("Starting Rpc App: " + appPath + " " + appArguments);

                Process process = Process.Start(appPath, appArguments);
                if (process != null)
                {
                    procId = process.Id;
                    process.EnableRaisingEvents = true;

                    LogWriter.Info("Rpc App started successfully!! ProcessId: " + process.Id);
                    ProcessItem item = new ProcessItem();
                    item.Instance = process;
                    item.Id = process.Id;
                    item.StartParam = param;
                    item.StartTime = DateTime.Now;
                    item.IsHost = false;

                    lock (activeProcessList)
                    {
                        activeProcessList.Add(item);
                        allProcessList.Add(item);
                    }

                    process.Exited += Process_Exited;
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while starting viewer app:" + ex.Message);
            }

            return procId;
        }

        /// <summary>
        /// Runs the restart utility hidden in the given session with a fixed id string and the
        /// restart mode as arguments, and returns whether the launch succeeded, not whether the
        /// machine restarted. A mode of "0" is logged as Normal and any other value as Safe mode; a
        /// null mode throws inside the try and returns false.
        /// </summary>
        public bool restartHost(string restartMode, int sessionToUse)
        {
            try
            {
                string restartIdCode = "8BC40BCA-F03F-4608-A6C2-D054C84E958B";
                string argument = restartIdCode + " " + restartMode.ToString();
                string appArgument = ("\"" + SystemUtils.GetRpcUtilityAppPath() + "\" " + argument);

                LogWriter.Info("Restarting Host machine in " + (restartMode == "0" ? "Normal" : "Safe mode"));
                int procId = 0;
                bool success = false;
                // Same lock as host launches, so a restart launch never overlaps startHostApp.
                lock (this)
                {
                    success = ProcessAsUser.LaunchInSession(appArgument, sessionToUse, out procId, waitTimeInSeconds: 5, isHidden: true);
                    if (success)
                    {
                        LogWriter.Info("Restart utility invoked successfully!!");
                    }
                    else
                    {
                        LogWriter.Error("Error occured while invoking Restart utility!!");
                    }
                }
                return success;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in restartHost: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Exited handler for every tracked host and viewer; Process.Exited is raised on a
        /// thread-pool thread, so list access takes the activeProcessList lock.
        /// </summary>
        void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                Process process = sender as Process;
                LogWriter.Info("RpcApp process exited: Id : " + process.Id + ", Exit Code : " + process.ExitCode);

                ProcessItem existingItem;
                lock (activeProcessList)
                {
                    // Items already removed by CloseAllApps, RemoveProcessItem or the session
                    // methods are not found here, so no OnProcessExit is raised for them.
                    existingItem = activeProcessList.Find(x => x.Id == process.Id);
                }
                if (existingItem != null)
                {
                    try
                    {
                        LogWriter.Info("Rpc App - " + process.Id + " exited with code:" + process.ExitCode);
                        existingItem.ExitCode = process.ExitCode;
                        existingItem.EndTime = DateTime.Now;

                        lock (this)
                        {
                            int exitCodeFromFile = 0;
                            // When the item reports an exit code from its exit file, that value
                            // replaces the OS exit code; otherwise the OS code stays.
                            if (existingItem.GetExitCodeFromRpcCodecAndDeleteExitFile(out exitCodeFromFile))
                            {
                                existingItem.ExitCode = exitCodeFromFile;
                            }
                        }

                        // Only exit code 7, taken after the exit-file override, counts as normal:
                        // OS code 7 with no file value gives true, and OS code 1 replaced by a
                        // file value of 7 also gives true.
                        existingItem.IsNormalExit = existingItem.ExitCode == 7;
                        LogWriter.Info("RpcApp is Normal Exit:" + existingItem.IsNormalExit);

                        if (OnProcessExit != null)
                        {
                            // Handlers run before the item leaves activeProcessList, so
                            // IsAppRunning and IsActiveSession still count it during the callback.
                            OnProcessExit.Invoke(existingItem);
                        }

                        lock (activeProcessList)
                        {
                            // Only the active list is trimmed; allProcessList keeps the item with
                            // its exit data.
                            activeProcessList.Remove(existingItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Error("Exception while remove the process item from list :" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in Process_Exited: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when any active item was started with this reference id; an exception
        /// during the scan is logged at Debug level and yields false.
        /// </summary>
        public bool IsAppRunning(string referenceId)
        {
            try
            {
                lock (activeProcessList)
                {
                    foreach(ProcessItem item in activeProcessList)
                    {
                        if (item != null && item.StartParam.ReferenceID == referenceId)
                        {
                            return true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogWriter.Debug("Exception in IsAppRunning: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Asks the process to close its main window and kills it only when that request cannot be
        /// sent, then releases the handle. A window that gets the close request but stays open is
        /// not killed. After Close the Process object no longer refers to the process, so later
        /// reads such as HasExited on the same item.Instance throw.
        /// </summary>
        private void TerminateProcess(Process process)
        {
            try
            {
                LogWriter.Debug("TerminateProcess: " + process.Id + " " + process.ProcessName);
                if (!process.CloseMainWindow())
                {
                    process.Kill();
                }
                process.Close();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while terminating process: " + ex.Message);
            }
        }

        /// <summary>
        /// Terminates every active process started with this reference id but leaves the items in
        /// activeProcessList.
        /// </summary>
        public void CloseApp(string referenceId)
        {
            LogWriter.Info("Close App - " + referenceId);
            try
            {
                foreach (ProcessItem item in activeProcessList)
                {
                    if (item != null && item.Instance != null)
                    {
                        if (item.StartParam.ReferenceID == referenceId)
                        {
                            TerminateProcess(item.Instance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while closing process: " + ex.Message);
            }
        }

        /// <summary>
        /// Closes all apps.
        /// </summary>
        public bool CloseAllApps()
        {
            LogWriter.Debug("Closing All RpcApp instances - start");

            List<ProcessItem> processListCopy;

            //First clear the list and then close all processes
            lock (activeProcessList)
            {
                // Copy and clear under the lock, so Process_Exited no longer finds these items and
                // raises no OnProcessExit for them; allProcessList is left as is.
                processListCopy = new List<ProcessItem>(activeProcessList);
                activeProcessList.Clear();
            }

            foreach (ProcessItem item in processListCopy)
            {
                try
                {
                    // Items that are missing or already exited are skipped; HasExited on a closed
                    // Process throws, which the per-item catch logs.
                    if(item==null || item.Instance==null || item.Instance.HasExited)
                    {
                        continue;
                    }

                    // Outside UAC mode processes are closed directly; in UAC mode each one is
                    // asked to end by signalling the named abort event for its machine id.
                    if (!RpcAppDef.IsUAC_Mode)
                    {
                        TerminateProcess(item.Instance);
                    }
                    else
                    {
                        setCodecAbortEvent(item.StartParam.MachineId);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Debug("Exception while closing process: " + ex.Message);
                }
            }

            LogWriter.Error("Closing All RpcApp instances - end");
            // Always returns true, whatever happened for each item.
            return true;
        }

        /// <summary>
        /// Opens or creates the auto-reset event named Global\ExitCodecAbort_host_ plus the machine
        /// id and sets it once. The Global prefix puts the name in the namespace shared by all
        /// sessions, so a process in another session using that name sees the same event; an
        /// auto-reset event releases one waiter and then resets.
        /// </summary>
        private void setCodecAbortEvent(string machineId)
        {
            string eventName = @"Global\ExitCodecAbort_host_" + machineId;

            try
            {
                EventWaitHandle exitWaitEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);

                exitWaitEvent.Set();
                // Only this handle is closed; the signal remains only while some other handle to
                // the same name is open.
                exitWaitEvent.Close();
                LogWriter.Info("Code exit event set with event name: " + eventName);
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in setting the event " + eventName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Moves host apps out of sessions that are no longer active: a host running in a session
        /// other than activeSession, whose session is missing from the active session ids, is
        /// terminated and started again in activeSession. For example with activeSession 2, a host
        /// in session 1 is restarted if the active ids are {2} and skipped if they are {1, 2};
        /// viewers and exited processes are left alone.
        /// </summary>
        public void CloseRpcAppsIfNotActiveSession(int activeSession)
        {
            List<ProcessItem> toBeRemoved = new List<ProcessItem>();
            LogWriter.Debug("CloseRpcAppsIfNotActiveSession:" + activeSession);

            // Active session ids are fetched once for the whole scan.
            var sessions = WindowsSessionHelper.GetActiveSessionIds();

            // Candidates are collected first because the second pass removes from allProcessList
            // and startHostApp adds to it, and List.ForEach throws if the list changes while it
            // runs.
            allProcessList.ForEach((ProcessItem processItem) =>
            {
                try
                {
                    // Exited hosts are skipped; a closed Process makes HasExited throw, which the
                    // per-item catch logs.
                    if (!processItem.Instance.HasExited)
                    {
                        LogWriter.Debug("--process item, IsHost-" + processItem.IsHost);
                        LogWriter.Debug("--process item, SessionId-" + processItem.Instance.SessionId);
                        if (processItem.IsHost && processItem.Instance.SessionId != activeSession && !processItem.Instance.HasExited)
                        {
                            if (!sessions.Contains(processItem.Instance.SessionId))
                            {
                                toBeRemoved.Add(processItem);
                            }
                            else
                            {
                                LogWriter.Info("Skipping restart process since the process session is still active: " + processItem.Instance.SessionId);
                            }
                        }
                            
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("error adding terminating process-" + ex.Message);
                }
            });

            toBeRemoved.ForEach((ProcessItem processItem) =>
            {
                try
                {
                    // Removing under the lock before terminating means Process_Exited will not
                    // find the item, so no OnProcessExit is raised for the replaced host.
                    lock (activeProcessList)
                    {
                        allProcessList.Remove(processItem);
                        activeProcessList.Remove(processItem);
                    }
                    LogWriter.Debug("Terminating process: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                    TerminateProcess(processItem.Instance);

                    LogWriter.Debug("starting the process again in session: " + activeSession);
                    // The restart reuses the old start parameters and registers a new item in both
                    // lists; its result is not checked.
                    startHostApp(processItem.StartParam, activeSession);

                }
                catch (Exception ex)
                {
                    LogWriter.Error("error terminating process-" + ex.Message);
                }
            });

            LogWriter.Debug("CloseRpcAppsIfNotActiveSession exits.");
        }

        /// <summary>
        /// Returns host items from allProcessList that have an exit code and ended less than
        /// timePeriodFromNow milliseconds ago. For example with 5000, a host that ended 3 s ago is
        /// included and one that ended 6 s ago is not; items without an exit code are skipped, and
        /// an empty list comes back on error.
        /// </summary>
        public List<ProcessItem> GetLastExitedHosts(int timePeriodFromNow)
        {
            List<ProcessItem> processList = new List<ProcessItem>();
            try
            {
                allProcessList.ForEach((ProcessItem processItem) =>
                {
                    if (processItem.IsHost)
                    {
                        if (processItem.ExitCode.HasValue)
                        {
                            if ((DateTime.Now - processItem.EndTime).TotalMilliseconds < timePeriodFromNow)
                            {
                                processList.Add(processItem);
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in GetLastExitedHosts: " + ex.Message);
            }

            return processList;
        }

        /// <summary>
        /// Drops the first active item with this reference id without terminating its process or
        /// touching allProcessList, so a later exit of that process raises no OnProcessExit.
        /// </summary>
        public void RemoveProcessItem(string referenceId)
        {
            try
            {
                lock (activeProcessList)
                {
                    ProcessItem item = activeProcessList.Find(p => p.StartParam.ReferenceID == referenceId);
                    if (item != null)
                    {
                        activeProcessList.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in RemoveProcessItem: " + ex.Message);
            }
        }

        /// <summary>
        ///  Determines whether any active session in the list.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if any active session; otherwise, <c>false</c>.
        /// </returns>
        public bool IsActiveSession()
        {
            lock (activeProcessList)
            {
                return activeProcessList.Any();
            }
        }

        /// <summary>
        /// True only when the codec executable exists and a bare run of it through
        /// CheckCodecSupportFilesExists returns exit code 50; the empty string from a failed run
        /// also fails, and any exception returns false.
        /// </summary>
        public bool IsCodecFileExists()
        {
            try
            {
                if (File.Exists(Path.Combine(SystemUtils.GetRpcAppDir(), RPCAppName)))
                {
                    if (!string.Equals(CheckCodecSupportFilesExists(), "50"))
                    {
                        LogWriter.Info("On checking supporting file the codec exit code obtained is not equal to 50");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception exp)
            {
                LogWriter.Info("Exception occurred at IsCodecFileExists" + exp.Message);
            }
            return false;
        }

        /// <summary>
        /// Restarts at most one host for the machine id: the first running host for that machine in
        /// a session other than activeSession is removed from both lists, given about two seconds
        /// to end, terminated if still running, and started again in activeSession with its old
        /// parameters.
        /// </summary>
        public void RestartRpcAppInSession(string machineId, int activeSession)
        {
            List<ProcessItem> toBeRemoved = new List<ProcessItem>();
            LogWriter.Debug("RestartRpcAppInSession:" + activeSession);

            foreach(ProcessItem processItem in allProcessList)
            {
                try
                {
                    // Matches a running host for this machine id that lives in a session other
                    // than activeSession.
                    if (!processItem.Instance.HasExited && processItem.IsHost && processItem.Instance.SessionId != activeSession && processItem.StartParam.MachineId == machineId)
                    {
                        LogWriter.Debug("--process item, IsHost-" + processItem.IsHost);
                        LogWriter.Debug("--process item, SessionId-" + processItem.Instance.SessionId);
                        toBeRemoved.Add(processItem);
                        // The break limits the restart to the first match and ends the foreach
                        // before the second pass changes the list.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("error adding to terminate process list- " + ex.Message);
                }
            }

            toBeRemoved.ForEach((ProcessItem processItem) =>
            {
                try
                {
                    // Removed before waiting so Process_Exited ignores this exit and raises no
                    // OnProcessExit.
                    lock (activeProcessList)
                    {
                        allProcessList.Remove(processItem);
                        activeProcessList.Remove(processItem);
                    }
                    LogWriter.Info("Waiting for the process to exit: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                    {
                        int count = 0;
                        // Polls up to 200 times at 10 ms, about 2 s in total, for the process to
                        // end on its own.
                        while (count++ < 200 && !processItem.Instance.HasExited)
                        {
                            Thread.Sleep(10);
                        }

                    }

                    // Checked again after the wait; only a process still running is terminated.
                    if (!processItem.Instance.HasExited)
                    {
                        LogWriter.Info("Process not exited gracefully. Terminating process: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                        TerminateProcess(processItem.Instance);
                    }
                    else
                    {
                        LogWriter.Info("Process gracefully exited: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                    }

                    LogWriter.Info("Starting the process again in new session: " + activeSession);
                    // Registers a fresh item in both lists; the return value is not checked.
                    startHostApp(processItem.StartParam, activeSession);

                }
                catch (Exception ex)
                {
                    LogWriter.Error("Error restarting process- " + ex.Message);
                }
            });

            LogWriter.Debug("RestartRpcAppInSession exits.");
        }

        /// <summary>
        /// Same selection and shutdown as RestartRpcAppInSession without the session filter or the
        /// restart: the first running host for the machine id leaves both lists, gets about 2 s to
        /// end, and is then terminated.
        /// </summary>
        public void TermintaeRpcAppProcess(string machineId)
        {
            List<ProcessItem> toBeRemoved = new List<ProcessItem>();
            LogWriter.Debug("TermintaeRpcAppProcess:" + machineId);

            foreach (ProcessItem processItem in allProcessList)
            {
                try
                {
                    if (!processItem.Instance.HasExited && processItem.IsHost && processItem.StartParam.MachineId == machineId)
                    {
                        LogWriter.Debug("--process item, IsHost-" + processItem.IsHost);
                        LogWriter.Debug("--process item, SessionId-" + processItem.Instance.SessionId);
                        toBeRemoved.Add(processItem);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("error adding to terminate process list- " + ex.Message);
                }
            }

            toBeRemoved.ForEach((ProcessItem processItem) =>
            {
                try
                {
                    lock (activeProcessList)
                    {
                        allProcessList.Remove(processItem);
                        activeProcessList.Remove(processItem);
                    }
                    LogWriter.Info("Waiting for the process to exit: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                    {
                        int count = 0;
                        while (count++ < 200 && !processItem.Instance.HasExited)
                        {
                            Thread.Sleep(10);
                        }

                    }

                    if (!processItem.Instance.HasExited)
                    {
                        LogWriter.Info("Process not exited gracefully. Terminating process: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                        TerminateProcess(processItem.Instance);
                    }
                    else
                    {
                        LogWriter.Info("Process gracefully exited: " + processItem.Instance.Id + ", session id: " + processItem.Instance.SessionId);
                    }

                }
                catch (Exception ex)
                {
                    LogWriter.Error("Error restarting process- " + ex.Message);
                }
            });

            LogWriter.Debug("TermintaeRpcAppProcess exits.");
        }

        public void ProcessAdminCredentialsReceived(string credentials)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(credentials))
                {
                    string usernameVariable = "uname:";
                    string pwdVariable = "pwd:";
                    int startName = credentials.IndexOf(usernameVariable) + usernameVariable.Length;
                    // If pwd: is missing, LastIndexOf returns -1 and the negative length makes
                    // Substring throw, which the catch logs.
                    int endName = credentials.LastIndexOf(pwdVariable);
                    string userName = credentials.Substring(startName, endName - startName);
                    string password = credentials.Substring(credentials.IndexOf(pwdVariable) + pwdVariable.Length);

                    // Credentials that parse to a blank user or password launch nothing, not even
                    // the no-credential launcher.
                    if(!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
                    {
                        RunAsAdmin(true, userName, password);
                    }
                }
                else
                {
                    RunAsAdmin(false);
                }


            }
            catch (Exception exp)
            {
                LogWriter.Info("Exception in processing admin credentials received: " + exp.Message);
            }
        }

        public void RunAsAdmin(bool isAdminCredential, string username = "", string password = "")
        {
            try
            {
                // Both helper executables and the directory whose access is widened come from the
                // base directory of the running app domain.
                string destinationDirectory = AppDomain.CurrentDomain.BaseDirectory;

                if (isAdminCredential)
                {
                    GrantFileAccessToAllUsers(destinationDirectory);
                    string userDomain = getDomain(username);
                    username = getUserName(username);
                    StringBuilder builder = new StringBuilder();
                    builder.Append("userName=" + RpcAppStartParam.QuoteArgument(username) + " password=" + RpcAppStartParam.QuoteArgument(password));
                    if (!string.IsNullOrWhiteSpace(userDomain))
                    {
                        builder.Append(" domain=" + RpcAppStartParam.QuoteArgument(userDomain));
                    }

                    Process.Start(Path.Combine(destinationDirectory, "HelpDeskServiceBootstrapper.exe"), builder.ToString());
                }
                else
                {
                    Process.Start(Path.Combine(destinationDirectory, "HelpDeskServicePreLauncher.exe"));
                }
            }
            catch (Exception exp)
            {
                LogWriter.Error("exception in start as admin: " + exp.Message);
            }
        }

        /// <summary>
        /// Adds an allow rule giving the World (Everyone) SID full control of the directory,
        /// inherited by its subfolders and files, to the existing ACL. NoPropagateInherit limits
        /// that inheritance to the immediate children, not deeper levels.
        /// </summary>
        private void GrantFileAccessToAllUsers(string destinationDirectory)
        {
            try
            {
                var directoryInfo = new System.IO.DirectoryInfo(destinationDirectory);
                var directorySecurity = directoryInfo.GetAccessControl();
                directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                                                        new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                                            System.Security.AccessControl.FileSystemRights.FullControl,
                                                                System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                                                                    System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                                                                        AccessControlType.Allow));
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception exp)
            {
                LogWriter.Error("Error granting file access to all users: " + destinationDirectory + " -> " + exp.Message);
            }
        }

        private string getDomain(string username)
        {
            if (username.Contains(@"\"))
            {
                int index = username.IndexOf(@"\", StringComparison.Ordinal);
                if (index > 0)
                {
                    return username.Substring(0, index);
                }
            }
            return string.Empty;
        }

        private string getUserName(string username)
        {
            if (username.Contains(@"\"))
            {
                int index = username.IndexOf(@"\", StringComparison.Ordinal);
                if (index > 0)
                {
                    return username.Substring(index + 1, username.Length - (index) - 1);
                }
            }
            return username;
        }

        /// <summary>
        /// Builds an event-handle ACL with one rule granting the World (Everyone) SID full control.
        /// </summary>
        public EventWaitHandleSecurity GetEventWaitHandleSecurity()
        {
            EventWaitHandleAccessRule everyoneRule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow);
            EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
            securitySettings.AddAccessRule(everyoneRule);
            return securitySettings;
        }
        /// <summary>
        /// Runs the codec engine with no arguments, waits without timeout, and returns its exit
        /// code as a decimal string, or an empty string if it could not be started.
        /// </summary>
        public string CheckCodecSupportFilesExists()
        {
            LogWriter.Info("CheckCodecSupportFilesExists");

            Process process = new Process();
            string codecStatus = string.Empty;
            try
            {
                string appPath = Path.Combine(SystemUtils.GetRpcAppDir(), RPCAppName);

                process.StartInfo.FileName = appPath;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                //Hide Critical Error Message
                NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT) | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);
                // The SetErrorMode call above first sets mode 0 to read the current mode, then
                // sets that mode ORed with the three no-dialog flags, so existing flags are kept.
                // It comes before Start because a child process inherits its parent's error mode,
                // and the mode stays set on this process afterwards.
                process.Start();
                process.WaitForExit();
                codecStatus = process.ExitCode.ToString();
            }

            catch (Exception ex)
            {
                LogWriter.Error("Exception occurred on RPCCodecEngine launching: " + ex.Message);
            }
            finally
            {
                // The Process object is disposed on every path, including a failed start.
                process.Dispose();
            }
            return codecStatus;
        }

        /// <summary>
        /// P/Invoke binding for kernel32 SetErrorMode, which sets the process error mode and
        /// returns the previous one.
        /// </summary>
        internal static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            internal static extern ErrorModes SetErrorMode(ErrorModes mode);
        }
    }
}
