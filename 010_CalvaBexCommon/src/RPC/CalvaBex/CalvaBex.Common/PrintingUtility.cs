/*
 * Keeps a fixed-name printer installed for remote sessions by launching a helper utility inside a
 * chosen Windows session. The timer is created disabled. CheckforPrinterInstalled enables it, and
 * each 5-second tick reinstalls the printer if it is missing, stopping after three ticks. Install
 * and uninstall share one lock, and the last session used is remembered for the timer's
 * reinstalls.
 */
using System;
using System.Drawing.Printing;
using System.Timers;

namespace CalvaBex.Common
{
    public class PrintingUtility : IDisposable
    {
        /// <summary>
        /// Counts ticks since the last CheckforPrinterInstalled; reaching 3 stops the timer and
        /// resets the count to 0.
        /// </summary>
        private int checkCount = 0;
        /// <summary>
        /// Updated on every install or uninstall attempt, so timer-driven reinstalls target the
        /// session used most recently.
        /// </summary>
        private int lastActiveSessionId = 0;
        /// <summary>
        /// Serializes install and uninstall between the timer thread and outside callers.
        /// </summary>
        private readonly object installLock = new object();
        private Timer printerTimer = new Timer();

        public PrintingUtility()
        {
            Register(true);
        }

        private void Register(bool isRegister)
        {
            if (isRegister)
            {
                // Starting and then disabling the timer leaves the handler attached but the timer
                // idle until CheckforPrinterInstalled turns it on.
                printerTimer.Interval = 5000;
                printerTimer.Elapsed += PrinterTimer_Elapsed;
                printerTimer.Start();
                startStopPrinterTimer(false);
            }
            else
            {
                startStopPrinterTimer(false);
                printerTimer.Elapsed -= PrinterTimer_Elapsed;
                printerTimer = null;
            }
        }


        /// <summary>
        /// Runs on a pool thread; with 5000 ms and a limit of 3, checking covers about 15 seconds
        /// after each call to CheckforPrinterInstalled.
        /// </summary>
        private void PrinterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsPrinterInstalled())
            {
                LogWriter.Info("PrinterTimer_Elapsed triggered");
                InstallUninstallPrinter(true, lastActiveSessionId);
            }
            checkCount++;
            if (checkCount == 3)
            {
                stopPrinterTimer();
            }
        }


        private void stopPrinterTimer()
        {
            startStopPrinterTimer(false);
            checkCount = 0;
        }

        private void startStopPrinterTimer(bool start)
        {
            printerTimer.Enabled = start;
        }

        private bool installuninstall(string installMode, int sessionToUse)
        {
            string message = installMode == "1" ? "adding" : "removing";
            try
            {
                lastActiveSessionId = sessionToUse;
                // Mode "1" adds the printer and "0" removes it; the utility path is quoted so a
                // path with spaces stays one argument.
                string arguments = "B21B0B43-DAAC-4B2D-9099-CFB12290DB63 " + installMode.ToString();
                arguments = "\"" + SystemUtils.GetRpcUtilityAppPath() + "\" " + arguments;
                LogWriter.Info("RemotePC printer " + message);
                int processId = 0;
                // Success reflects only the launch result reported by LaunchInSession; the printer
                // list is not checked again here.
                bool success = ProcessAsUser.LaunchInSession(arguments, sessionToUse, out processId, 5, true);
                if (success)
                {
                    LogWriter.Info("RemotePC printer " + message + " successfull!!");
                }
                else
                {
                    LogWriter.Error("Error occured while doing RemotePC printer " + message);
                }
                return success;
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in RemotePC printer " + message + ": " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Install is skipped when the printer is already present; uninstall first stops the timer
        /// so later ticks do not add the printer back right after removal.
        /// </summary>
        public void InstallUninstallPrinter(bool isInstall, int sessionToUse)
        {
            lock (installLock)
            {
                if (isInstall)
                {
                    if (!IsPrinterInstalled())
                    {
                        installuninstall("1", sessionToUse);
                    }
                }
                else
                {
                    stopPrinterTimer();
                    installuninstall("0", sessionToUse);
                }
            }
        }

        /// <summary>
        /// Compares names exactly, case included; if the print spooler is not running, the
        /// enumeration throws and the method reports false.
        /// </summary>
        public bool IsPrinterInstalled()
        {
            bool result = false;
            try
            {
                foreach (var printerName in PrinterSettings.InstalledPrinters)
                {
                    if ((string)printerName == "RemotePC Printer")
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch
            {
                //print subsystem spooler service isn't running
            }
            return result;
        }

        /// <summary>
        /// Resets the counter before enabling, so every call gets three full checks.
        /// </summary>
        public void CheckforPrinterInstalled()
        {
            checkCount = 0;
            startStopPrinterTimer(true);
        }

        public void Dispose()
        {
            Register(false);
        }
    }
}
