/*
 * Tracks helper tool processes by reference id so a derived class can check, list and close them
 * per machine. Processes enter activeProcessList either by being started here or by adopting an
 * already running process id; either way Process.Exited leads to OnProcessExited, which records
 * the exit, raises OnProcessExit and removes the item. Derived classes override ServerName, which
 * names the tool in logs and is the process name CloseAllApps kills after closing tracked items.
 * Every access to the list takes its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CalvaBex.Common
{
    public class RpcAppToolsConnectBase
    {
        private const string RPCAppToolsFolderName = "Tools";

        public event Action<ProcessItem> OnProcessExit;

        List<ProcessItem> activeProcessList = new List<ProcessItem>();
        /// <summary>
        /// Set by SetCurrentSessionId and null until then.
        /// </summary>
        private int? lastActiveSessionId;

        /// <summary>
        /// Starts a process from the given start info and tracks it under referenceID. The Exited
        /// handler is attached before Start, and the item is built after Start because Id is only
        /// available once the process runs; a Start failure throws to the caller with nothing
        /// tracked.
        /// </summary>
        public void AddtoActiveProcessList(string referenceID, ProcessStartInfo procStartInfo)
        {
            Process proc = new Process();
            proc.StartInfo = procStartInfo;
            proc.EnableRaisingEvents = true;
            proc.Exited += Process_Exited;
            proc.Start();

            ProcessItem item = new ProcessItem();
            item.Instance = proc;
            item.Id = proc.Id;

            item.StartParam = new RpcAppStartParam();
            item.StartParam.ReferenceID = referenceID;
            lock (activeProcessList)
            {
                activeProcessList.Add(item);
            }

        }

        /// <summary>
        /// Adopts an existing process by id; GetProcessById throws ArgumentException when no such
        /// process is running, and nothing is tracked then.
        /// </summary>
        public void AddtoActiveProcessList(string referenceID, int processId)
        {
            var proc = Process.GetProcessById(processId);
            proc.EnableRaisingEvents = true;
            proc.Exited += Process_Exited;

            ProcessItem item = new ProcessItem();
            item.Instance = proc;
            item.Id = proc.Id;

            item.StartParam = new RpcAppStartParam();
            item.StartParam.ReferenceID = referenceID;
            lock (activeProcessList)
            {
                activeProcessList.Add(item);
            }
        }

        public void Process_Exited(object sender, EventArgs e)
        {
            Process process = sender as Process;
            OnProcessExited(process);
        }

        public void OnProcessExited(Process process)
        {
            try
            {
                LogWriter.Debug("Rpc " + this.ServerName + " app process exited: Id : " + process.Id + ", Exit Code : " + process.ExitCode);

                ProcessItem existingItem;
                lock (activeProcessList)
                {
                    // Items already taken out by CloseAllApps or CloseApp are not found, so their
                    // exits raise nothing.
                    existingItem = activeProcessList.Find(x => x.Id == process.Id);
                }
                if (existingItem != null)
                {
                    existingItem.ExitCode = process.ExitCode;
                    existingItem.EndTime = DateTime.Now;
                    // There is no exit-file override here: the OS exit code alone decides
                    // IsNormalExit, true only for 7.
                    existingItem.IsNormalExit = existingItem.ExitCode == 7;
                    LogWriter.Debug("Rpc " + this.ServerName + " app is Normal Exit:" + existingItem.IsNormalExit);

                    if (OnProcessExit != null)
                    {
                        // Handlers run before the item is removed, so IsAppRunning still finds it
                        // during the callback.
                        OnProcessExit.Invoke(existingItem);
                    }

                    lock (activeProcessList)
                    {
                        activeProcessList.Remove(existingItem);
                        LogWriter.Debug("Rpc " + this.ServerName + " app process removed from list. Current list count is :" + activeProcessList.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in OnProcessExited: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the tools directory inside the Rpc app directory.
        /// </summary>
        public string GetRpcAppToolsDir()
        {
            return Path.Combine(SystemUtils.GetRpcAppDir(), RPCAppToolsFolderName);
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
                processListCopy = new List<ProcessItem>(activeProcessList);
                // Clearing first means OnProcessExited finds none of these items, so closing them
                // raises no OnProcessExit.
                activeProcessList.Clear();
            }

            foreach (ProcessItem item in processListCopy)
            {
                try
                {
                    if (item == null || item.Instance == null || item.Instance.HasExited)
                    {
                        continue;
                    }

                    TerminateProcess(item.Instance);
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Exception while closing process: " + ex.Message);
                }
            }

            // After the tracked items, any process named ServerName is also closed, tracked or
            // not.
            TerminateProcessByName(ServerName);
            LogWriter.Debug("Closing All RpcApp instances - end");
            return true;
        }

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
        /// Compares machineId against each item's ReferenceID, the key given when the process was
        /// added.
        /// </summary>
        public virtual bool IsAppRunning(string machineId)
        {
           LogWriter.Debug(this.ServerName + " Proces exists checking with machineId : "+ machineId);
            lock (activeProcessList)
            {
                return activeProcessList.Exists(x => x.StartParam.ReferenceID == machineId);
            }
        }

        /// <summary>
        /// Each process is asked to close its main window and killed only if that request cannot be
        /// sent; one try wraps the whole loop, so the first failure stops it.
        /// </summary>
        public void TerminateProcessByName(string processName)
        {
            try
            {
                foreach(Process proc in Process.GetProcessesByName(processName))
                {
                    LogWriter.Debug("TerminateProcess: " + proc.Id + " " + proc.ProcessName);
                    if (!proc.CloseMainWindow())
                    {
                        proc.Kill();
                    }
                    proc.Close();
                }                
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while terminating process: " + ex.Message);
            }
        }

        /// <summary>
        /// Name used in log lines and by CloseAllApps to find processes by name; derived classes
        /// override it.
        /// </summary>
        public virtual string ServerName
        {
            get { return string.Empty; }
        }

        public bool IsActiveSession()
        {
            lock (activeProcessList)
            {
                return activeProcessList.Any();
            }
        }

        public List<string> GetConnectedMachineIds()
        {
            List<string> ids = new List<string>();
            lock (activeProcessList)
            {
                // Returns a new list, so callers can use it without the lock; a reference id added
                // twice appears twice.
                activeProcessList.ForEach(p => ids.Add(p.StartParam.ReferenceID));
            }
            return ids;
        }

        public void SetCurrentSessionId(int id)
        {
            lastActiveSessionId = id;
        }

        public int GetCurrentSessionId()
        {
            // Throws InvalidOperationException if SetCurrentSessionId was never called, since the
            // value is null until then.
            return lastActiveSessionId.Value;
        }

        public ProcessItem GetActiveProcess(string machineId)
        {
            lock (activeProcessList)
            {
                // Returns the first match, or null when none matches.
                return activeProcessList.Find(x => x.StartParam.ReferenceID == machineId);
            }
        }
        public void CloseApp(string referenceId)
        {
            LogWriter.Info("Close App - " + referenceId);
            try
            {
                List<ProcessItem> processListCopy;
                lock (activeProcessList)
                {
                    // Iterates a snapshot so items can be removed from the real list inside the
                    // loop.
                    processListCopy = new List<ProcessItem>(activeProcessList);
                }
                foreach (ProcessItem item in processListCopy)
                {
                    if (item != null && item.Instance != null)
                    {
                        if (item.StartParam.ReferenceID == referenceId)
                        {
                            lock (activeProcessList)
                            {
                                // Removed before terminating, so OnProcessExited finds nothing and
                                // no OnProcessExit is raised for this close.
                                activeProcessList.Remove(item);
                            }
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
    }
}
