/*
 * Runs an elevation hand-off at startup: the WPF entry point hands control to Launcher.StartApp
 * and then ends the process with exit code 0, which also fires the ProcessExit handler that
 * LogWriter uses to flush queued lines. A non-administrator instance re-runs its own executable
 * through the "runas" verb and waits for it to finish. An elevated instance starts
 * HelpDeskPerformanceLauncher.exe. It then reports the outcome to other processes through named
 * global events: Cancel on failure, and Ok then Exit on success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using CalvaBex.Common;

namespace HelpDeskServicePreLauncher
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Everything runs on the startup thread, so StartApp blocks here until the elevated
            // copy or the launch attempt finishes.
            LogWriter.Info("***** Started PreLauncher application v" + ApplicationUtils.GetProductVersion() + " *****");
            Launcher launcher = new Launcher();
            launcher.StartApp();
            
            LogWriter.Info("***** Stopping the PreLauncher application *****");
            Environment.Exit(0);
        }
    }

    public class Launcher
    {
        public void StartApp()
        {
            // Only SystemUtils' answer is used here; the private IsAdministrator below is not
            // called.
            if (!SystemUtils.IsAdministrator())
            {
                // The elevated copy re-enters StartApp and takes the admin branch, so this
                // instance only waits for it and then returns.
                relaunchApp();
                LogWriter.Info("Exiting from the non admin prelauncher session");
                return;
            }
            try
            {
                LogWriter.Info("Current user is Administrator, proceeding with starting the PerformanceLauncher");
                startHelpDeskPerformanceLauncher();
            }
            catch (Exception ex)
            {
                LogWriter.Info("Exception in starting the HelpDeskPerformanceLauncher: " + ex.Message);
            }
        }

        private void relaunchApp()
        {
            try
            {
                LogWriter.Info("Current user is not an Administrator, launching the prelauncher again");
                // The "runas" verb asks Windows for elevation; if the elevation prompt is
                // declined, Process.Start throws, which lands in the catch and signals Cancel.
                var psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName) { Verb = "runas" };
                var client = Process.Start(psi);
                client.WaitForExit();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in non admin prelauncher session: " + ex.Message);
                OnCancel();
            }
        }

        private void OnCancel()
        {
            setWaitEvent("Global\\HelpDeskPerformanceServiceUAC-SendAdmin-Cancel");
            LogWriter.Info("Global\\HelpDeskPerformanceServiceUAC-SendAdmin-Cancel event set");
        }
        
        private void startHelpDeskPerformanceLauncher()
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpDeskPerformanceLauncher.exe");
                // The arguments are passed as one fixed string.
                var args = "appMode=host launchMode=start systemMode=admin";
                LogWriter.Info("Launching the launcher app from: " + path + " with args: " + args);

                var startInfo = new ProcessStartInfo();
                startInfo.FileName = path;
                startInfo.Arguments = args;
                startInfo.Verb = "runas";
                startInfo.UseShellExecute = true;

                var process = new Process { StartInfo = startInfo };
                // Start does not wait for the launcher, so this instance can finish while it keeps
                // running.
                process.Start();
                LogWriter.Info("Launcher app started successfully");

                // The Ok and Exit events are only signalled when a process named
                // HelpDeskPerformanceServiceUAC is found.
                var processes = Process.GetProcessesByName("HelpDeskPerformanceServiceUAC");
                if (processes.Any())
                {
                    setExitEvent();
                }
            }
            catch (Exception ex)
            {
                OnCancel();
                LogWriter.Error("Exception in start start HelpDesk Performance Launcher: " + ex.Message);
            }
        }

        private void setExitEvent()
        {
            // Ok is set before Exit.
            setWaitEvent("Global\\HelpDeskPerformanceServiceUAC-SendAdmin-Ok");
            LogWriter.Info("Global\\HelpDeskPerformanceServiceUAC-SendAdmin-Ok event set");
            setWaitEvent("Global\\HelpDeskPerformanceServiceUAC-Exit");
            LogWriter.Info("Global\\HelpDeskPerformanceServiceUAC-Exit event set");
        }

        private void setWaitEvent(string eventName)
        {
            try
            {
                // The named constructor opens the event if another process already created it,
                // otherwise creates it. AutoReset releases one waiter per Set. If no other handle
                // exists, Close discards the object and the signal is lost. Failures such as
                // missing rights for the Global namespace are only logged.
                var evt = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                evt.Set();
                evt.Close();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in setting the event " + eventName + ": " + ex.Message);
            }
        }

        private bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
