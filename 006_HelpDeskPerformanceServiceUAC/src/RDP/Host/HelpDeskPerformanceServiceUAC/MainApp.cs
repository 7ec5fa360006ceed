using System;
using System.Threading;
using System.Windows;
using CalvaBex.Host;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CalvaBex.HostUAC
{
    public class MainApp
    {
        static MainService PerformanceService;
        [STAThread]
        public static void Main(string[] args)
        {
            PerformanceService = new MainService();
            PerformanceService.Start(args);
            waitforExit();
        }

        static void waitforExit()
        {
            bool createdNew;
            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\HelpDeskPerformanceServiceUAC-Exit", out createdNew, setSecurity());
            WaitHandle[] waits = new WaitHandle[] { waitHandle };
            while (true)
            {
                var signalled = WaitHandle.WaitAny(waits, 1000);
                if (signalled == 0)
                {
                    if (PerformanceService != null) PerformanceService.StopService();
                    System.Environment.Exit(0);
                }
            }
        }

        static EventWaitHandleSecurity setSecurity()
        {
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                   EventWaitHandleRights.FullControl, AccessControlType.Allow);
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            security.AddAccessRule(rule);
            return security;
        }
    }
}
