/*
 * Starts HelpDeskServicePreLauncher.exe from this executable's folder under another account, using
 * userName, password and an optional domain passed as key=value arguments. OnStartup parses the
 * arguments and checks that a user name and password exist. It then calls CreateProcessWithLogonW
 * with the given domain or, if none, the machine name. On a false result or an exception it tries
 * once more with "." as domain. Every step is logged through LogWriter, and the process exits with
 * code 0 whatever the outcome.
 */
using CalvaBex.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace HelpDeskServiceBootstrapper
{
    public partial class App : Application
    {
        private string userName { get; set; }
        private string password { get; set; }
        private string domain { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            LogWriter.Info($"***** Started Bootstrapper application v{ApplicationUtils.GetProductVersion()} *****");
            LoadFromArgs(e.Args);

            startApp();

            LogWriter.Info($"***** Stopping the Bootstrapper application *****");
            // Exit code is 0 even when nothing was started; Environment.Exit raises ProcessExit,
            // which lets LogWriter write its remaining queue.
            Environment.Exit(0);
        }

        private void startApp()
        {
            if(!canProceed())
            {
                LogWriter.Info($"Exiting the app as expected command line arguments are missing");
                return;
            }

            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            STARTUPINFO si = new STARTUPINFO();
            // The native call requires cb to hold the structure's size in bytes.
            si.cb = Marshal.SizeOf(si);
            si.lpTitle = null;
            si.dwYCountChars = 50;

            try
            {
                LogWriter.Info("Trying CreateProcessWithLogonW with machine name as domain");
                // A non-blank domain argument is used as given; otherwise the local machine name
                // serves as the domain.
                string user = string.IsNullOrWhiteSpace(this.domain) ? Environment.MachineName : this.domain;

                if(CreateProcessWithLogonW(userName, user, password, LogonFlags.WithProfile, getCommand(), null, CreationFlags.NewConsole, IntPtr.Zero, null, ref si, out pi))
                {
                    LogWriter.Info($"For the username: {userName} CreateProcessWithLogonW succeeded with {user} as domain");
                }
                else
                {
                    // si and pi are structs passed by value, so the retry works on its own copies
                    // and its result does not come back here.
                    CreateProcessWithLogonWDot(si, pi);
                }
            }
            catch(Exception ex)
            {
                LogWriter.Info($"Exception in CreateProcessWithLogonW with machine name as domain: {ex.Message}");
                CreateProcessWithLogonWDot(si, pi);
            }            
        }

        private void CreateProcessWithLogonWDot(STARTUPINFO startupInfo, PROCESS_INFORMATION processInfo)
        {            
            try
            {
                LogWriter.Info("Again trying CreateProcessWithLogonW with dot as domain");
                // "." names the local account database, the second form tried for a local account.
                if(CreateProcessWithLogonW(userName, ".", password, LogonFlags.WithProfile, getCommand(), null, CreationFlags.NewConsole, IntPtr.Zero, null, ref startupInfo, out processInfo))
                {
                    LogWriter.Info($"For the username: {userName} CreateProcessWithLogonW succeeded with dot(.) as domain");                    
                }
                else
                {
                    LogWriter.Info("CreateProcessWithLogonW failed with dot as domain");
                }
            }
            catch(Exception ex)
            {
                LogWriter.Info($"Exception in CreateProcessWithLogonW with dot as domain: {ex.Message}");
            }
        }

        private string getCommand()
        {
            // Passed as the application name with a null command line, so the launched program
            // receives no arguments.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpDeskServicePreLauncher.exe");            
        }

        private void LoadFromArgs(string[] args)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach(string arg in args)
            {
                // Split at the first '=' only, so values may contain '='; e.g. password=a=b gives
                // key password and value a=b. Arguments without '=' are skipped.
                string[] parts = arg.Split(new[] { '=' }, 2);
                if(parts.Length > 1)
                {
                    string key = parts[0];
                    string value = parts[1];
                    // A repeated key, such as two userName= arguments, makes Add throw; keys are
                    // case-sensitive, so UserName=x is never read.
                    dictionary.Add(key, value);
                }
            }

            if(dictionary.ContainsKey("userName"))
            {
                userName = dictionary["userName"];
                LogWriter.Info($"Received {userName} as username in command line argument");
            }
            if(dictionary.ContainsKey("password"))
            {
                password = dictionary["password"];
                // Only the arrival of a password is logged, never its value.
                LogWriter.Info("Received password as command line argument");
            }
            if(dictionary.ContainsKey("domain"))
            {
                domain = dictionary["domain"];
                LogWriter.Info($"Received {domain} as domain in command line argument");
            }                        
        }

        private bool canProceed()
        {
            // Domain is optional; blank or whitespace-only values count as missing.
            if(string.IsNullOrWhiteSpace(userName))
            {
                LogWriter.Info("Username not received as command line argument");
                return false;
            }
            if(string.IsNullOrWhiteSpace(password))
            {
                LogWriter.Info("Password not received as command line argument");
                return false;
            }

            return true;
        }

        /// <summary>
        /// CharSet.Unicode matches the wide-character entry point; SetLastError keeps the Win32
        /// error code readable through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessWithLogonW(
        String userName, String domain, String password, LogonFlags logonFlags,
        String applicationName, String commandLine, CreationFlags creationFlags,
        IntPtr environment, String currentDirectory, ref STARTUPINFO startupInfo,
        out PROCESS_INFORMATION processInformation);

        public enum LogonFlags
        {
            /// <summary>
            /// Mirrors the native logon flags: 1 loads the user's profile, and NetCredentialsOnly
            /// is implicitly 2.
            /// </summary>
            WithProfile = 1,
            NetCredentialsOnly,
        }

        public enum CreationFlags
        {
            DefaultErrorMode = 0x04000000,
            /// <summary>
            /// Native process-creation bit values; only NewConsole is used, giving the child its
            /// own console.
            /// </summary>
            NewConsole = 0x00000010,
            NewProcessGroup = 0x00000200,
            SeparateWOWVDM = 0x00000800,
            Suspended = 0x00000004,
            UnicodeEnvironment = 0x00000400,
            ExtendedStartupInfoPresent = 0x00080000
        }

        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        /// <summary>
        /// Field order and types follow the native layout and must keep it, since the structure is
        /// marshalled field by field in declaration order; the same holds for PROCESS_INFORMATION.
        /// </summary>
        public struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }
    }
}
