using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RPCDownloader
{
    // Starts a program as the user who owns the desktop (the shell's token), so that an elevated
    // downloader opens the suite's windows unelevated. Returns 1 when the program was started.
    public static class DesktopUser
    {
        private const int PROCESS_QUERY_INFORMATION = 0x0400;
        private const int TOKEN_DUPLICATE = 0x0002;
        private const int TOKEN_DESKTOP_ACCESS = 0x0001 | 0x0002 | 0x0008 | 0x0080 | 0x0100; // assign primary, duplicate, query, adjust default, adjust session id

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, out IntPtr TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessWithTokenW(IntPtr hToken, int dwLogonFlags, string lpApplicationName, string lpCommandLine,
            int dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref ProcessUtility.STARTUPINFO lpStartupInfo,
            out ProcessUtility.PROCESS_INFORMATION lpProcessInformation);

        public static int RunAsDesktopUser(string strExeName, string strArguments, string strDirectory)
        {
            IntPtr hShellProcess = IntPtr.Zero, hShellToken = IntPtr.Zero, hPrimaryToken = IntPtr.Zero;
            ProcessUtility.PROCESS_INFORMATION pi = new ProcessUtility.PROCESS_INFORMATION();
            try
            {
                string strApplication = Path.Combine(strDirectory, strExeName);
                IntPtr hShellWnd = GetShellWindow();
                if (hShellWnd == IntPtr.Zero)
                {
                    Log.WriteErrorLog("RunAsDesktopUser: no desktop shell");
                    return 0;
                }
                GetWindowThreadProcessId(hShellWnd, out int shellPid);
                hShellProcess = OpenProcess(PROCESS_QUERY_INFORMATION, false, shellPid);
                if (hShellProcess == IntPtr.Zero || !OpenProcessToken(hShellProcess, TOKEN_DUPLICATE, out hShellToken))
                {
                    Log.WriteErrorLog("RunAsDesktopUser: shell token not available [" + Marshal.GetLastWin32Error() + "]");
                    return 0;
                }
                ProcessUtility.SECURITY_ATTRIBUTES sa = new ProcessUtility.SECURITY_ATTRIBUTES();
                sa.Length = Marshal.SizeOf(sa);
                if (!ProcessUtility.DuplicateTokenEx(hShellToken, TOKEN_DESKTOP_ACCESS, ref sa,
                    (int)ProcessUtility.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, (int)ProcessUtility.TOKEN_TYPE.TokenPrimary, ref hPrimaryToken))
                {
                    Log.WriteErrorLog("RunAsDesktopUser: DuplicateTokenEx failed [" + Marshal.GetLastWin32Error() + "]");
                    return 0;
                }
                ProcessUtility.STARTUPINFO si = new ProcessUtility.STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                string strCommandLine = "\"" + strApplication + "\"" + (string.IsNullOrEmpty(strArguments) ? string.Empty : " " + strArguments);
                if (!CreateProcessWithTokenW(hPrimaryToken, 0, strApplication, strCommandLine, 0, IntPtr.Zero, strDirectory, ref si, out pi))
                {
                    Log.WriteErrorLog("RunAsDesktopUser: CreateProcessWithTokenW failed [" + Marshal.GetLastWin32Error() + "] " + strApplication);
                    return 0;
                }
                Log.WriteErrorLog("RunAsDesktopUser: started " + strApplication);
                return 1;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ RunAsDesktopUser [" + ex.ToString() + "]");
                return 0;
            }
            finally
            {
                if (pi.hProcess != IntPtr.Zero) ProcessUtility.CloseHandle(pi.hProcess);
                if (pi.hThread != IntPtr.Zero) ProcessUtility.CloseHandle(pi.hThread);
                if (hPrimaryToken != IntPtr.Zero) ProcessUtility.CloseHandle(hPrimaryToken);
                if (hShellToken != IntPtr.Zero) ProcessUtility.CloseHandle(hShellToken);
                if (hShellProcess != IntPtr.Zero) ProcessUtility.CloseHandle(hShellProcess);
            }
        }
    }
}
