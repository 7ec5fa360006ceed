using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using AlmeVio;
using Newtonsoft.Json;

namespace ObriTo
{
    /// <summary>
    /// Hands a host connection to the HelpDesk Performance Viewer (another program, in the install folder): the viewer and
    /// host details go base64-encoded JSON on its command line; its progress comes back over the viewer's pipe (Server).
    /// When that program is not installed the caller falls back to the classic core viewer.
    /// </summary>
    public class DeepIntegration
    {
        private static readonly DeepIntegration instance = new DeepIntegration();
        private IxvaVan mainWindow;
        private readonly Dictionary<string, Process> viewers = new Dictionary<string, Process>();
        private const string PerformanceViewerExe = "HelpDeskPerformanceViewer.exe";

        public static DeepIntegration Instance
        {
            get { return instance; }
        }

        public void UpdateMainWindow(IxvaVan window)
        {
            mainWindow = window;
        }

        /// <summary>Asks the window for the viewer details it sends with the next connection.</summary>
        public void RequestPerformanceViewerInfo()
        {
            if (mainWindow != null)
                mainWindow.GetViewerInfoDetails();
        }

        public bool ConnectToPerformanceHost(HostInfo hostInfo)
        {
            if (hostInfo == null || mainWindow == null)
                return false;
            string exePath = Path.Combine(App.InstallPath, PerformanceViewerExe);
            if (!File.Exists(exePath))
            {
                RPCSuiteLog.WriteLogFile("Performance viewer not installed [" + exePath + "]");
                return false;
            }
            try
            {
                string json = JsonConvert.SerializeObject(new { viewer = mainWindow.GetViewerInfoDetails(), host = hostInfo, pipe = App.PipePartialName });
                Process process = Process.Start(new ProcessStartInfo(exePath, Convert.ToBase64String(Encoding.UTF8.GetBytes(json))) { UseShellExecute = false });
                viewers[hostInfo.HelpDeskID ?? string.Empty] = process;
                return true;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ConnectToPerformanceHost " + ex.Message);
                return false;
            }
        }

        public void CancelConnectionToPerformanceHost(string connectionID)
        {
            Process process;
            if (connectionID != null && viewers.TryGetValue(connectionID, out process))
            {
                viewers.Remove(connectionID);
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ CancelConnectionToPerformanceHost " + ex.Message);
                }
            }
        }
    }
}
