using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;

namespace PluginInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Both fields persist across the recursive downloadFile calls. A first failure sets
        /// retryCount to 1 and retries once; a second failure sets it to 2 and stops.
        /// isDownloadSuccess only becomes true after DownloadFile returns without throwing.
        /// </summary>
        int retryCount = 0;
        bool isDownloadSuccess = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            LogWriter.Info("***Starting App***");

            //command line arguments
            string[] args = e.Args;
            if(args.Length > 0)
            {
                string mode = args[0];
                LogWriter.Info("Received Commandline Argument: " + mode);

                string url = getUrl(mode);
                //if url is empty, exit
                if (string.IsNullOrWhiteSpace(url))
                {
                    LogWriter.Info("Received Commandline Argument is empty.");
                    // Environment.Exit ends the process here, so the download below is never
                    // reached with an empty URL.
                    exit();
                }

                //start downloading
                DownloadFilefromUrl(url);

            }
            //command line arguments are not received. i.e, app was started directly (not from earlier msi/installer method). so exit
            else
            {
                LogWriter.Info("No Commandline Argument received.");
                //exit
                exit();
            }


            
        }

        /// <summary>
        /// Only the exact strings "1" and "2" map to a URL. Any other value returns empty, which
        /// makes OnStartup exit.
        /// </summary>
        private string getUrl(string mode)
        {
            //mode=1; for helpdesk performance plugin installer
            if (mode == "1")
            {
                return "https://downloads.vendor.example/downloads/helpdesk_perf/HelpDeskPerformancePlugins.exe";
            }
            //mode=2; for printers installer
            else if(mode == "2")
            {
                return "https://downloads.vendor.example/downloads/CalvaBexPerformancePrinter.exe";
            }
            return string.Empty;
        }


        /// <summary>
        /// The file is saved beside this assembly under the URL's file name, then launched and
        /// deleted. Every path, success or failure, ends in exit().
        /// </summary>
        private void DownloadFilefromUrl(string downloadPath)
        {
            try
            {
                //set TLS protocol as CalvaBex could be using TLS1.2
                setSecurityProtocol();

                // Downloads from the specified string Url to the specified path
                string saveFilePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), Path.GetFileName(downloadPath));
                LogWriter.Info("File download started in to the path: " + saveFilePath);

                //call download file method
                downloadFile(downloadPath, saveFilePath);

                //check if download is success
                if (isDownloadSuccess)
                {
                    LogWriter.Info("File download completed in to the path: " + saveFilePath);
                    //calling exe file
                    StartProcess(saveFilePath);

                    //delete the downloaded setup file
                    try
                    {
                        // This runs after StartProcess returns, which waits for the setup to exit.
                        // It also runs if the launch itself failed, because StartProcess catches
                        // that error.
                        File.Delete(saveFilePath);
                        LogWriter.Info("Deleted the downloaded file.");
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Error("Exception in file delete: " + ex.ToString());
                    }
                }
                //exit
                exit();
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception on file download: " + ex.ToString());
                //exit
                exit();
            }
        }


        private void downloadFile(string downloadPath, string savePath)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(downloadPath , savePath);
                }
                isDownloadSuccess = true;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception on file download: " + ex.ToString());
                retryCount++;
                //retry for once only
                if (retryCount <= 1)
                {
                    // This recursion is bounded by retryCount, so at most two attempts are made in
                    // total.
                    downloadFile(downloadPath, savePath);
                }
            }

        }
        private void StartProcess(string path)
        {
            LogWriter.Info("Setup file launching started.");
            ProcessStartInfo processStartInfo = new ProcessStartInfo();

            //Silent Install
            processStartInfo.Arguments = "/S /D=" + Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            processStartInfo.CreateNoWindow = true;
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            processStartInfo.FileName = path;

            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = false;
            // Must be false for RedirectStandardInput to be allowed; otherwise Process.Start
            // throws.
            processStartInfo.UseShellExecute = false;

            try
            {
                // This blocks until setup finishes. Its exit code is not read, so the success
                // message is logged whatever the setup returned.
                Process.Start(processStartInfo).WaitForExit();
                LogWriter.Info("Setup file completed successfully.");
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in starting the setup file : " + ex.ToString());
            }
        }

        /// <summary>
        /// The process always exits with code 0, so a caller cannot tell failure from success by
        /// exit code.
        /// </summary>
        private void exit()
        {
            LogWriter.Info("***Exiting App***");
            //as this app.xaml is copied into mutiple projects, in some cases because of execution taking long time, a clean exit was not happening. i.e, a process remains in the task manager.
            //so added a below Environment.Exit fuction to make sure once the code is completed, the process should be exited clean.
            Environment.Exit(0);
        }

        private void setSecurityProtocol()
        {
            try
            {
                //to specify TLS 1.2 as CalvaBex could be using TLS1.2
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in setting ServicePointManager SecurityProtocol: " + ex.ToString());
            }
        }

    }
}
