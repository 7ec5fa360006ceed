using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CalvaBex.Common
{
    // Starts a command line in a user's Windows session from the host service (which runs as SYSTEM).
    public static class ProcessAsUser
    {
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NO_WINDOW = 0x08000000;
        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const short SW_HIDE = 0;
        private const uint MAXIMUM_ALLOWED = 0x02000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool Launch(string cmdLine, out int processId, int waitTimeInSeconds = 0)
        {
            return LaunchInSession(cmdLine, (int)WTSGetActiveConsoleSessionId(), out processId, waitTimeInSeconds);
        }

        public static bool LaunchInUserSession(string cmdLine, int sessionId, out int processId, int waitTimeInSeconds = 0, bool isHidden = false)
        {
            return LaunchInSession(cmdLine, sessionId, out processId, waitTimeInSeconds, isHidden);
        }

        public static bool LaunchInSession(string cmdLine, int sessionId, out int processId, int waitTimeInSeconds = 0, bool isHidden = false)
        {
            processId = 0;
            IntPtr userToken = IntPtr.Zero, primaryToken = IntPtr.Zero, environment = IntPtr.Zero;
            try
            {
                if (!WTSQueryUserToken((uint)sessionId, out userToken))
                {
                    LogWriter.Error("WTSQueryUserToken failed for session " + sessionId + ": " + Marshal.GetLastWin32Error());
                    return false;
                }
                // SecurityImpersonation = 2, TokenPrimary = 1
                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, 2, 1, out primaryToken))
                {
                    LogWriter.Error("DuplicateTokenEx failed: " + Marshal.GetLastWin32Error());
                    return false;
                }
                CreateEnvironmentBlock(out environment, primaryToken, false);

                STARTUPINFO si = new STARTUPINFO();
                si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                si.lpDesktop = @"winsta0\default";
                uint flags = CREATE_UNICODE_ENVIRONMENT;
                if (isHidden)
                {
                    si.dwFlags = STARTF_USESHOWWINDOW;
                    si.wShowWindow = SW_HIDE;
                    flags |= CREATE_NO_WINDOW;
                }

                PROCESS_INFORMATION pi;
                if (!CreateProcessAsUser(primaryToken, null, cmdLine, IntPtr.Zero, IntPtr.Zero, false, flags, environment, null, ref si, out pi))
                {
                    LogWriter.Error("CreateProcessAsUser failed: " + Marshal.GetLastWin32Error());
                    return false;
                }
                processId = pi.dwProcessId;
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);

                if (waitTimeInSeconds > 0)
                {
                    try
                    {
                        Process.GetProcessById(processId).WaitForInputIdle(waitTimeInSeconds * 1000);
                    }
                    catch
                    {
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in LaunchInSession: " + ex.Message);
                return false;
            }
            finally
            {
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
        }
    }

    // Lists the Windows sessions that have a logged-on active user.
    public static class WindowsSessionHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public int SessionId;
            public IntPtr pWinStationName;
            public int State;
        }

        private const int WTSActive = 0;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr server, int reserved, int version, out IntPtr sessionInfo, out int count);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        public static List<int> GetActiveSessionIds()
        {
            List<int> sessions = new List<int>();
            IntPtr info;
            int count;
            if (WTSEnumerateSessions(IntPtr.Zero, 0, 1, out info, out count))
            {
                int size = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                for (int i = 0; i < count; i++)
                {
                    WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(info.ToInt64() + i * size), typeof(WTS_SESSION_INFO));
                    if (si.State == WTSActive)
                    {
                        sessions.Add(si.SessionId);
                    }
                }
                WTSFreeMemory(info);
            }
            return sessions;
        }
    }
}
