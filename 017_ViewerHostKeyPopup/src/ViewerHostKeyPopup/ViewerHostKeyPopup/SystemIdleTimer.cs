using System;
using System.Runtime.InteropServices;

namespace ViewerHostKeyPopup.Core
{
    /// <summary>
    /// Run by the scheduler in the user's session ("scheduler_idle_timer"): measures how long the user's input has been idle
    /// and records it in RPCSettings.ini [General Settings] SystemIdleTime (seconds) for the host to read.
    /// </summary>
    public class SystemIdleTimer
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public SystemIdleTimer()
        {
            try
            {
                LASTINPUTINFO lastInput = new LASTINPUTINFO();
                lastInput.cbSize = (uint)Marshal.SizeOf(lastInput);
                if (GetLastInputInfo(ref lastInput))
                {
                    uint idleSeconds = unchecked((uint)Environment.TickCount - lastInput.dwTime) / 1000;
                    new IniFile("RPCSettings.ini").Write("SystemIdleTime", idleSeconds.ToString(), "General Settings");
                    Log.WriteLogFile("SystemIdleTimer : idle seconds " + idleSeconds);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SystemIdleTimer : " + ex.Message);
            }
        }
    }
}
