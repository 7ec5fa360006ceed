/*
 * Raises DriveAction on the constructing thread's dispatcher when a volume appears or disappears,
 * or when a mapped network drive changes reachability. WMI volume-change events are reported as
 * Inserted or Removed. A DispatcherTimer starts a background poll of network drives every 5
 * seconds; it compares each drive's accessibility with the last known state and reports Online or
 * Offline. Each source starts in its own try block, so a WMI failure still leaves network polling
 * running. Construct the service on a thread whose dispatcher is running, and call Dispose to stop
 * both sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace ObbeZa.FolderWatcher
{
    public class DriveMonitorService : IDisposable
    {
        /// <summary>
        /// The arguments are drive name, action text (Inserted, Removed, Online or Offline), drive
        /// type, and a source label that is always "Local".
        /// </summary>
        public event Action<string, string, DriveType, string> DriveAction;

        private ManagementEventWatcher watcher;
        private Dispatcher dispatcher;
        private DispatcherTimer networkTimer;
        /// <summary>
        /// Last seen accessibility per network drive root, e.g. "Z:\" to true. It is touched only
        /// inside a poll, and the pollInProgress guard keeps polls to one at a time.
        /// </summary>
        private Dictionary<string, bool> previousNetworkStates;
        /// <summary>
        /// 0 when idle, 1 while a poll runs. It is switched with Interlocked because ticks arrive
        /// on the dispatcher thread while the reset happens on a pool thread.
        /// </summary>
        private int pollInProgress;

        public DriveMonitorService()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            previousNetworkStates = new Dictionary<string, bool>();

            try
            {
                WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent");
                watcher = new ManagementEventWatcher(query);

                // The lambda reads DriveAction each time an event fires, so handlers subscribed
                // after construction are still called.
                watcher.EventArrived += (s, e) => OnDriveChanged(e, DriveAction);

                watcher.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("DriveMonitor WMI start failed: " + ex.Message);
            }

            try
            {
                networkTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(5)
                };

                networkTimer.Tick += CheckNetworkDrives;
                networkTimer.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("DriveMonitor network timer failed: " + ex.Message);
            }
        }

        // 🔥 Drive Detection
        private void OnDriveChanged(EventArrivedEventArgs e, Action<string, string, DriveType, string> handler)
        {
            string driveName;
            string eventType;
            DriveInfo driveInfo;

            try
            {
                driveName = e.NewEvent.Properties["DriveName"]?.Value?.ToString();
                // Win32_VolumeChangeEvent uses EventType 2 for arrival; every other value,
                // including configuration changes, is reported as Removed.
                eventType = Convert.ToInt32(e.NewEvent["EventType"]) == 2
                            ? "Inserted" : "Removed";

                if (!string.IsNullOrEmpty(driveName))
                {
                    driveInfo = new DriveInfo(driveName);

                    // WMI raises events on a background thread, so the handler is marshalled to
                    // the dispatcher, and Invoke blocks until it returns. A bad drive name makes
                    // DriveInfo throw, and the event is dropped without notice.
                    dispatcher.Invoke(() =>
                    {
                        handler?.Invoke(driveName, eventType, driveInfo.DriveType, "Local");
                    });
                }
            }
            catch (Exception ex)
            {
                // Ignore drive detection error intentionally
            }
        }

        // 🔥 Network Drive Polling (ONLY NETWORK DRIVES)
        private void CheckNetworkDrives(object sender, EventArgs e)
        {
            // Skips this tick while the previous poll is still running. For example, a scan that
            // takes 12 seconds makes the ticks at 5 and 10 seconds return at once.
            if (Interlocked.CompareExchange(ref pollInProgress, 1, 0) != 0)
                return;

            // The scan runs on the thread pool because probing an unreachable share can block.
            // ContinueWith clears the flag whether the task finishes or throws.
            Task.Run(() =>
            {
                // ✅ ONLY NETWORK DRIVES
                var networkDrives = DriveInfo.GetDrives()
                    .Where(d => d.DriveType == DriveType.Network)
                    .ToList();

                foreach (var drive in networkDrives)
                {
                    bool isReady = IsDriveAccessible(drive.Name);

                    // A drive seen for the first time always raises an event, so on the first poll
                    // each mapped drive reports Online or Offline once. After that, only a change
                    // in accessibility raises one.
                    if (!previousNetworkStates.ContainsKey(drive.Name) ||
                        previousNetworkStates[drive.Name] != isReady)
                    {
                        previousNetworkStates[drive.Name] = isReady;

                        dispatcher.Invoke(() =>
                        {
                            DriveAction?.Invoke(drive.Name,
                                                isReady ? "Online" : "Offline",
                                                drive.DriveType, "Local");
                        });
                    }
                }

                // Detect removed network drives
                var currentNetworkDrives = networkDrives.Select(d => d.Name).ToList();
                // Drives missing from this scan are dropped from the state and reported Offline.
                // Unmapping Z: yields one Offline for "Z:\" and nothing on later polls.
                var removedDrives = previousNetworkStates.Keys
                    .Except(currentNetworkDrives)
                    .ToList();

                foreach (var missingDrive in removedDrives)
                {
                    previousNetworkStates.Remove(missingDrive);

                    dispatcher.Invoke(() =>
                    {
                        DriveAction?.Invoke(missingDrive, "Offline", DriveType.Network, "Local");
                    });
                }
            }).ContinueWith(t => Interlocked.Exchange(ref pollInProgress, 0));
        }

        /// <summary>
        /// Directory.Exists on the drive root serves as the reachability probe. It returns false
        /// rather than throwing for most failures, and the catch covers the rest.
        /// </summary>
        private bool IsDriveAccessible(string drive)
        {
            try
            {
                return Directory.Exists(drive);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the WMI watcher and the timer. A poll already running on the pool can still raise
        /// DriveAction after this returns.
        /// </summary>
        public void Dispose()
        {
            watcher?.Stop();
            watcher?.Dispose();

            networkTimer?.Stop();
            networkTimer = null;
        }
    }
}
