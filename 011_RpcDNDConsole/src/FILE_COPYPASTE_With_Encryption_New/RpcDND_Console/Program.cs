/*
 * Works out from the executable's own path which of three product variants it is running as, then
 * takes a named mutex for that variant so that only one copy of it runs; a second copy logs and
 * exits at once. The first copy starts a background STA thread which, for some variants, polls
 * every five seconds for a companion desktop process and ends the whole process once neither its
 * standard nor its elevated executable is found. Main then runs Form1 on the main thread until the
 * form closes. Main sets productName and FileName before the thread starts, and the thread reads
 * them.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace RpcDND_Console
{
    static class Program
    {
        /// <summary>
        /// Assigned once in Main from substring tests on the path. IsDesktopAlive reads it, so it
        /// must be set before the background thread starts.
        /// </summary>
        private static string productName = string.Empty;
        private static string FileName = string.Empty;
        
        // <summary>
        // The main entry point for the application.
        // </summary>
        [STAThread]
        static void Main()
        {
            bool isOneInstance = false;
            string exeVariant = string.Empty;
            // Every variant decision below is a case-sensitive substring test on this full path.
            // Renaming the executable or any folder in the path can therefore change the variant.
            FileName = Process.GetCurrentProcess().MainModule.FileName;
            Mutex mtx = null;
            Logger logger = new Logger();
            logger.Write("FILE_COPYPASTE : MAIN : " + System.IO.Path.GetDirectoryName(FileName) + " " + System.IO.Path.GetFileName(FileName));
            
            // The tests run in order, so a path that contains both markers takes the first branch.
            if (FileName.Contains("HelpDesk"))
            {
                productName = "HelpDesk";
            }
            else if (FileName.Contains("OTA"))
            {
                productName = "RPCOTA";
            }
            else
            {
                productName = "RemotePC";
            }
            
            if (productName == "RemotePC")
            {
                // Because initiallyOwned is true, isOneInstance is true only if this call created
                // the mutex. If another process already holds the name, it is false and this copy
                // exits below.
                mtx = new Mutex(true, "RPCDNDMUTEX", out isOneInstance);
            }
            
            if (productName == "HelpDesk")
            {
                // Viewer and host builds use different mutex names, so one of each can run at the
                // same time.
                if (FileName.Contains("HelpDesk Viewer"))
                {
                    exeVariant = "HDViewer";
                    mtx = new Mutex(true, "HELPDESK_RPCDNDMUTEX_VIEWER", out isOneInstance);
                }
                else
                {
                    exeVariant = "HDHost";
                    mtx = new Mutex(true, "HELPDESK_RPCDNDMUTEX_HOST", out isOneInstance);
                }
            }
            
            if (productName == "RPCOTA")
            {
                exeVariant = "OTAHost";
                mtx = new Mutex(true, "OTA_RPCDNDMUTEX_HOST", out isOneInstance);
            }
            
            // If no branch above matched, isOneInstance stays false and the process exits. The
            // three branches cover every product name the chain above can produce.
            if (isOneInstance)
            {
                Logger logInstance = new Logger();
                
                if (productName == "RemotePC")
                {
                    logInstance.Write("FILE_COPYPASTE : MAIN : Started...First Time");
                }
                
                if (productName == "RPCOTA")
                {
                    logInstance.Write("FILE_COPYPASTE : MAIN : Started...First Time");
                }
                
                if (productName == "HelpDesk")
                {
                    if (FileName.Contains("HelpDesk Viewer"))
                    {
                        logInstance.Write("FILE_COPYPASTE : MAIN : Started...First Time");
                    }
                    else
                    {
                        logInstance.Write("FILE_COPYPASTE : MAIN : Started...First Time");
                    }
                }
                
                // Starting the parallel thread for IsDesktopAlive
                Thread backgroundThread = new Thread(new ThreadStart(IsDesktopAlive));
                
                // The apartment state must be set before Start, because it cannot be changed once
                // the thread is running.
                backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);                
                //running the thread till process runs
                backgroundThread.Start(); 
            }
            else
            {
                // Any logging failure is swallowed so that Environment.Exit below is still
                // reached.
                try
                {
                    Logger logInstance = new Logger();

                    if (productName == "RemotePC")
                    {
                         logInstance.Write("FILE_COPYPASTE : MAIN : Already running.........");
                    }

                    if (productName == "RPCOTA")
                    {
                        logInstance.Write("FILE_COPYPASTE : MAIN : Already running.........");
                    }

                    if (productName == "HelpDesk")
                    {
                        if (FileName.Contains("HelpDesk Viewer"))
                        {
                            logInstance.Write("FILE_COPYPASTE : MAIN : Already running.........");
                        }
                        else
                        {
                            logInstance.Write("FILE_COPYPASTE : MAIN : Already running.........");
                        }
                    }
                }
                catch (Exception)
                {
                }

                //process should shut down
                Environment.Exit(0);
            }

            Logger clipBoardThreadInstance = new Logger();
            
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until Form1 closes. The background thread can end the process earlier
            // through Environment.Exit.
            System.Windows.Forms.Application.Run(new Form1());
            GC.KeepAlive(mtx); // the single-instance mutex stays held while the window runs
        }

        // Thread that exits the process once the desktop process is no longer running
        private static void IsDesktopAlive()
        {
            Logger logInstance = new Logger();
            
            try
            {
                // run stays true only for the OTA variant and the non-viewer host variant. The
                // viewer variant and the default variant skip polling and leave the process to the
                // form.
                bool run = true;
                string standerdexe = string.Empty;
                string adminexe = string.Empty;
                
                if (productName == "RPCOTA")
                {
                    standerdexe = "RPCOTADesktop";
                    adminexe = "RPCOTADesktopUAC";
                }
                else if (productName == "HelpDesk")
                {
                    if (FileName.Contains("HelpDesk Viewer"))
                    {
                        run = false;
                    }
                    else
                    {
                        standerdexe = "RPCHelpDeskDesktop";
                        adminexe = "RPCHelpDeskDesktopUAC";
                    }
                }
                else
                {
                    run = false;
                }
                
                if (run)
                {
                    logInstance.Write("FILE_COPYPASTE : MAIN : IsDesktopAlive : Started checking");
                    // The first check waits five seconds, which gives the companion process time
                    // to appear if both start together. Without the wait, this process could exit
                    // as soon as it starts.
                    Thread.Sleep(5000);
                    
                    // Polling continues while either companion name has a running process. Exit
                    // therefore comes up to about five seconds after the last one ends.
                    while (checkforDesktopExe(standerdexe, adminexe))
                    {
                        Thread.Sleep(5000);
                    }
                    
                    // Environment.Exit ends the whole process, including the form's thread, not
                    // just this thread.
                    Environment.Exit(0);
                }
                else
                {
                    logInstance.Write("FILE_COPYPASTE : MAIN : IsDesktopAlive : wont run for unattended or HD viewer");
                }
            }
            catch (Exception ex)
            {
                // An exception ends polling without exiting, so the form keeps running with no
                // watchdog.
                logInstance.Write("FILE_COPYPASTE : MAIN : Exception during IsDesktopAlive : error : " + ex.Message);
            }
        }

        //checking for exe is present or not
        private static bool checkforDesktopExe(string standerdexe, string adminexe)
        {
            bool isFound = false;
            Process[] RPCDesktopProcs, RPCDesktopProcsUAC;
            
            // GetProcessesByName matches names given without the file extension and returns an
            // empty array when nothing matches. These calls sit outside the try, so their
            // exceptions reach the catch in IsDesktopAlive.
            RPCDesktopProcs = Process.GetProcessesByName(standerdexe);
            RPCDesktopProcsUAC = Process.GetProcessesByName(adminexe);
            
            try
            {
                // The elevated name is checked first. A non-empty array for either name returns
                // true immediately, and false is returned only when both are empty.
                if ((RPCDesktopProcsUAC == null || RPCDesktopProcsUAC.Length != 0) && !isFound)
                {
                    isFound = true;
                    return isFound;
                }
                
                if ((RPCDesktopProcs == null || RPCDesktopProcs.Length != 0) && !isFound)
                {
                    isFound = true;
                    return isFound;
                }
            }
            catch (Exception)
            {
            }
            
            return isFound;
        }
    }
}
