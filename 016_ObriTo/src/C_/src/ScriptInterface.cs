/*
 * Exposes to COM clients an object that signals other processes by name and reports an OS code.
 * Each open method builds a Global\ event name from the host description plus a fixed suffix. It
 * then opens or creates that named manual-reset event and sets it, releasing any process waiting
 * on the same name. getAppInfo returns the OS code as a one-field JSON string.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Threading;

namespace ObriTo
{
    /// <summary>
    /// ComVisible lets a COM client call the public methods; callers must hold full trust.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptInterface
    {
        char OStypeIN;
        String HostDiscription = string.Empty;
        String TaskUtilityEvent = string.Empty;
        String SecurityUtilityEvent = string.Empty;
        String NetworkUtilityEvent = string.Empty;
        String DiskUtilityEvent = string.Empty;
        public ScriptInterface(String HostDis, char OStype)
        {
            HostDiscription = HostDis;
            OStypeIN = OStype;
        }

        public void openTaskUtility()
        {
            // The Global\ prefix puts the name in the machine-wide namespace, so the waiter may
            // run in another session. The host description keeps different hosts' events apart.
            TaskUtilityEvent = @"Global\" + HostDiscription + "_RPCHDHDTaskUtilityEvent";
            // If the event already exists this opens it, and the false initial state is ignored.
            // Being manual-reset, it stays signalled after Set until something resets it.
            EventWaitHandle receieveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, TaskUtilityEvent);
            receieveEvent.Set();
        }
        public void openSecurityUtility()
        {
            SecurityUtilityEvent = @"Global\" + HostDiscription + "_RPCHDHDSecurityUtilityEvent";
            EventWaitHandle receieveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, SecurityUtilityEvent);
            receieveEvent.Set();
        }
        public void openNetworkUtility()
        {
            NetworkUtilityEvent = @"Global\" + HostDiscription + "_RPCHDHDNetworkUtilityEvent";
            EventWaitHandle receieveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, NetworkUtilityEvent);
            receieveEvent.Set();
        }
        public void openDiskUtility()
        {
            DiskUtilityEvent = @"Global\" + HostDiscription + "_RPCHDHDDiskUtilityEvent";
            EventWaitHandle receieveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, DiskUtilityEvent);
            receieveEvent.Set();
        }

        public string getAppInfo()
        {
            String txtToSend = string.Empty;
            // For OStype 'x' this yields {"os":"x"}.
            txtToSend = "{\"os\":\"" + OStypeIN.ToString() + "\"}";
            return txtToSend;
        }
    }
}
