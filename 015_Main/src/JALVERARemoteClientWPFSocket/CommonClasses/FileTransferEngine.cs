/*
 * Uploads a list of files to the remote host in batches of up to 100 paths, with three entry
 * points: a backup between fixed left and right roots, copy-and-paste, and drag-and-drop. Each
 * entry point loads the list into a FileListEnumerator and takes batches from it. Each batch goes
 * to a new FTSubSet that runs on its own STA thread, and the caller joins that thread before
 * taking the next batch, so batches run one after another. After the last batch, the code sends a
 * one-byte end packet and, on newer hosts, reads a four-byte result. Shared App flags stop the
 * loop early, and they also decide whether the end exchange runs in the backup path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.Net.Sockets;

namespace ZalleRix.CommonClasses
{
    /// <summary>
    /// The socket fields keep their values between calls, so a call that passes neither socket
    /// reuses the ones from an earlier call. mainSet and mainThrd always point at the batch
    /// currently running, which is what ResumeV2h and AbortThread act on.
    /// </summary>
    public class FileTransferEngine : FTBase
    {
        CArchiveList m_InputList;
        
        FileListEnumerator m_file_lst_enum;
        ProgressInfo m_progress_info;
        Socket jalveraSock;
        JALVERAWebSocketClient jalveraWebSock;
        FTSubSet mainSet = null;

        MainWindow MInstance;
        Thread mainThrd = null;
       
        /// <summary>
        /// Creates an empty input list, enumerator and progress counter. Every upload call replaces
        /// m_InputList with the caller's list.
        /// </summary>
        public FileTransferEngine(MainWindow BrowserInstance)
        {
            JALVERAViewerDnDLog.WriteLogFile("File transfer started...");
            MInstance = BrowserInstance;

            m_InputList = new CArchiveList();
            m_file_lst_enum = new FileListEnumerator();
            m_progress_info = new ProgressInfo();
        }

        /// <summary>
        /// Passes the reconnected sockets only to the batch in flight. The jalveraSock and
        /// jalveraWebSock fields, which later batches are built from, stay as they were. Does
        /// nothing if no batch has started yet.
        /// </summary>
        public void ResumeV2h(Socket NewSock, JALVERAWebSocketClient WebSock)
        {
            if (mainSet != null)
            {
                mainSet.UpdateSocketAfterReconnection(NewSock, WebSock);
            }
        }

        /// <summary>
        /// Aborts the running batch thread, so the Join in the upload loop returns. The loop then
        /// checks the App flags, and it takes the next batch if none of them is set.
        /// </summary>
        public void AbortThread()
        {
            if ((mainThrd != null) && (mainThrd.IsAlive))
            {
                mainThrd.Abort();
            }
        }

        /// <summary>
        /// Backup-style upload between the fixed LeftSourcePath and RightSourcePath roots.
        /// bIsViewerToHostBackup picks which root is the source and which is the destination.
        /// Returns the last value from GetNextSet, which is 0 or less when the list ran out, or
        /// still positive when a flag stopped the loop early.
        /// </summary>
        public int DoUpload(CArchiveList m_SendInputList, Socket sock = null, JALVERAWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
        {
            m_InputList = m_SendInputList;
            // A plain socket takes precedence: when both are passed, the web socket argument is
            // ignored.
            if (sock != null)
            {
                jalveraSock = sock;
            }
            else if (m_WebSock != null)
            {
                jalveraWebSock = m_WebSock;
            }

            int ret = 1;

            if (bIsViewerToHostBackup)
            {
                m_strSource_parent_path = JALVERAConstants.LeftSourcePath;
                m_strDest_parent_path = JALVERAConstants.RightSourcePath;
            }
            else
            {
                m_strSource_parent_path = JALVERAConstants.RightSourcePath;
                m_strDest_parent_path = JALVERAConstants.LeftSourcePath;
            }

            JALVERAViewerDnDLog.WriteLogFile("File transfer SourcePath :  " + m_strSource_parent_path);
            JALVERAViewerDnDLog.WriteLogFile("File transfer DestinationPath :  " + m_strDest_parent_path);

            m_nCommandType = ft_type.ft_upload;

            //Init input list with archive list
            m_file_lst_enum.Init_input_list( ref m_InputList);

            // Totals are computed before any batch runs, so MainWindow has the full file count and
            // size from the start.
            calculate_total_progress_info();

            List<String> sub100files = new List<string>();
            Int64 total_items = 0;

            //GetNextSet
            ret = m_file_lst_enum.GetNextSet(ref sub100files, 100);

            // The one stopwatch is passed by ref to every batch, so timing spans the whole
            // transfer rather than one batch.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            

            while (ret > 0)
            {
                // Each batch gets a new FTSubSet built from the current socket fields and the
                // current batch list, which is passed by ref.
                mainSet = new FTSubSet(MInstance, ref watch, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref sub100files, jalveraSock, jalveraWebSock);
                mainThrd = new Thread(mainSet.DoUpload);
                mainThrd.SetApartmentState(ApartmentState.STA);
                mainThrd.Start();
                Thread.Sleep(1);

                // Joining right away keeps batches strictly one after another; only one FTSubSet
                // is ever live.
                mainThrd.Join();

                // The count is taken before Clear, so total_items adds up the paths handed out
                // over all batches.
                total_items += sub100files.Count();
                sub100files.Clear();

                // A destination permission problem ends the loop without a user message at this
                // point, and it also skips the end exchange below.
                if (App.V2HDestPerIssue)
                {
                    break;
                }

                if (App.stopFT)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation");
                    MInstance.UpdateDnDnCnPErrorMessage("File transfer aborted");
                    break;
                }
                if (App.abortFT)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                    MInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
                    break;
                }
                if (App.H2VStop)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                    MInstance.UpdateDnDnCnPErrorMessage("File copy aborted.");
                    break;
                }
                ret = m_file_lst_enum.GetNextSet(ref sub100files, 100);
            }
            if (watch.IsRunning)
            {
                watch.Stop();
            }
      
            // The end packet is sent only when the transfer was not stopped, aborted, short of
            // space or blocked by permissions. In those cases the host gets no end marker from
            // this method.
            if (!App.abortFT && !App.stopFT && !App.H2VStop && !App.abortInsufficientSpace && !App.V2HDestPerIssue)
            {
                byte[] abend_pkt = new byte[1];
                abend_pkt[0] = 41;
                bool bretry;
                int nRetryCount = 0;
                do 
                {
                    try
                    {
                        SocketCommunication.GetInstance.Send(abend_pkt, 1);
                        // The dotted version has its dots removed and is read as an integer, so
                        // "7.4.0" becomes 740, which is above 731 and means an ack is awaited. A
                        // version string that is not numeric once the dots are gone throws, and
                        // the catch below handles that like a send failure.
                        if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || MainWindow.JALVERA_FT_H_OSTYPE == 7)
                        {
                            byte[] acknowledgement = new byte[4];
                            JALVERAViewerDnDLog.WriteLogFile("Waiting for ack from host (V2H)");
                            SocketCommunication.GetInstance.Receive(ref acknowledgement, 4, -1);
                            JALVERAViewerDnDLog.WriteLogFile("got ack from host (V2H)");
                            // A zero ack clears the partial-failure flag even when the viewer side
                            // reported a read failure; that case is only logged. Any non-zero
                            // value sets the flag.
                            if (BitConverter.ToInt32(acknowledgement, 0) == 0)
                            {
                                if (App.V2HReadFailure)
                                {
                                    JALVERAViewerDnDLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                                }

                                App.V2HPartialTransferFailure = false;
                            }
                            else
                            {
                                App.V2HPartialTransferFailure = true;
                                JALVERAViewerDnDLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully");
                            }
                        }
                        // A successful exchange resets the retry budget and leaves the loop.
                        nRetryCount = 0;
                        bretry = false;
                    }
                    catch (Exception ex)
                    {
                        JALVERAViewerDnDLog.WriteLogFile("Doupload..... + Exception [" + ex.ToString() + "]");

                        bretry = true;
                        MInstance.Connectionestablished = false;
                        // The connection state is read only for the optional testing log below.
                        bool bSocketConnected = SocketCommunication.GetInstance.CheckIfConnected();

                        if (App.TestingLogEnable)
                        {
                            JALVERAViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bSocketConnected.ToString());
                        }

                        // Each failed attempt closes both sockets and waits 5 seconds. After 20
                        // retries, about 100 seconds of waiting, ExecuteWithDelay returns true and
                        // the application is shut down.
                        if (ExecuteWithDelay(ref bretry,ref nRetryCount))
                        {
                            JALVERAViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                            try
                            {

                                Application.Current.Shutdown();
                                System.Environment.Exit(0);
                            }
                            catch (Exception exx)
                            {
                                JALVERAViewerDnDLog.WriteLogFile("Exception @ DoUpload [" + exx.ToString() + "]");
                            }
                            break;
                        }
                        
                    }
                } while (bretry == true);
                JALVERAViewerDnDLog.WriteLogFile("Total item count : " + total_items);
            }
            
            MainWindow.ViewerToHost = false;
            return ret;
        }

        /// <summary>
        /// Finds the deepest folder shared by a '|'-separated list of paths. The first path is cut
        /// back to its folder, then narrowed against each path in turn. For
        /// "C:\a\b\x.txt|C:\a\c\y.txt" it starts at "C:\a\b\", and the second path narrows it to
        /// "C:\a\". A null input throws inside the try and the method returns an empty string.
        /// </summary>
        private string getParentPath(string paths)
        {
            JALVERAViewerDnDLog.WriteLogFile("total path: " + paths);
            string parentPath = string.Empty;
            try
            {
                string[] paathss = paths.Split('|');

                if (paathss.Length != 0)
                {
                    // TrimEnd removes a trailing backslash first, so a folder path such as
                    // "C:\a\b\" gives its parent "C:\a\". A path with no backslash gives an empty
                    // string, and the loop stops there.
                    parentPath = paathss[0].Substring(0, (paathss[0].TrimEnd('\\').LastIndexOf("\\") + 1));

                    foreach (string path in paathss)
                    {
                        parentPath = returnCommonString(parentPath, path);

                        // Once nothing is shared, later paths cannot restore a prefix, so the loop
                        // stops early.
                        if (string.IsNullOrEmpty(parentPath.Trim()))
                            break;
                    }
                }
                
            }
            catch (Exception ex)
            {     
            }
            JALVERAViewerDnDLog.WriteLogFile("Parent path: " + parentPath);
            return parentPath;
        }

        /// <summary>
        /// Drops one trailing folder level from string1 per recursive call until string2 contains
        /// it. The recursion ends at the latest when string1 becomes empty, because the empty check
        /// at the top returns at once. The match uses Contains, so the prefix may occur anywhere in
        /// string2.
        /// </summary>
        private string returnCommonString(string string1, string string2)
        {
            string parents = string.Empty;

            if (string.IsNullOrEmpty(string1.Trim()) || string.IsNullOrEmpty(string2.Trim()))
                return parents;

            if (!string2.Contains(string1.Trim()))
            {
                string1 = string1.Substring(0, (string1.TrimEnd('\\').LastIndexOf("\\") + 1));

                parents = returnCommonString(string1, string2);
            }
            else
                parents = string1.Trim();

            return parents;
        }

        /// <summary>
        /// Copy-and-paste upload. One side's root is the common parent of App.CopiedItemsPath and
        /// the other side is empty, with bIsViewerToHostBackup choosing which. This path does not
        /// call calculate_total_progress_info.
        /// </summary>
        public int DoUploadForCopyAndPaste(CArchiveList m_SendInputList, Socket sock = null, JALVERAWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
        {
            m_InputList = m_SendInputList;
            if (sock != null)
            {
                jalveraSock = sock;
            }
            else if (m_WebSock != null)
            {
                jalveraWebSock = m_WebSock;
            }

            int ret = 1;

            if (bIsViewerToHostBackup)
            {
                m_strSource_parent_path = getParentPath(App.CopiedItemsPath);
                m_strDest_parent_path = "";
            }
            else
            {
                m_strSource_parent_path = "";
                m_strDest_parent_path = getParentPath(App.CopiedItemsPath);
            }

            JALVERAViewerDnDLog.WriteLogFile("File transfer Copied SourcePath :  " + m_strSource_parent_path);
            JALVERAViewerDnDLog.WriteLogFile("File transfer Paste DestinationPath :  " + m_strDest_parent_path);

            m_nCommandType = ft_type.ft_upload;

            //Init input list with archive list
            m_file_lst_enum.Init_input_list(ref m_InputList);

            List<String> sub100files = new List<string>();
            Int64 total_items = 0;

            //GetNextSet
            ret = m_file_lst_enum.GetNextSet(ref sub100files, 100);

            Stopwatch watch = new Stopwatch();
            watch.Start();


            while (ret > 0)
            {
                mainSet = new FTSubSet(MInstance, ref watch, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref sub100files, jalveraSock, jalveraWebSock);
                mainThrd = new Thread(mainSet.DoUploadForCopyAndPaste);
                mainThrd.SetApartmentState(ApartmentState.STA);
                mainThrd.Start();
                Thread.Sleep(1);

                mainThrd.Join();

                total_items += sub100files.Count();
                sub100files.Clear();

                if (App.stopFT)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation");
                    break;
                }
                if (App.abortFT)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                    MInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
                    break;
                }
                if (App.H2VStop)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                    MInstance.UpdateDnDnCnPErrorMessage("File copy aborted.");
                    break;
                }
                ret = m_file_lst_enum.GetNextSet(ref sub100files, 100);
            }
            if (watch.IsRunning)
            {
                watch.Stop();
            }
            // ViewerToHost is cleared before the end exchange here, whereas DoUpload clears it
            // only at the very end.
            MainWindow.ViewerToHost = false;

            // Unlike DoUpload, the end packet is sent here whatever flags the batch loop left set,
            // and it is tried only once.
            byte[] abend_pkt = new byte[1];
            abend_pkt[0] = 41;
            try
            {
                SocketCommunication.GetInstance.Send(abend_pkt, 1);
                if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || MainWindow.JALVERA_FT_H_OSTYPE == 7)
                {
                    byte[] acknowledgement = new byte[4];
                    JALVERAViewerDnDLog.WriteLogFile("Waiting for ack from host (V2H)");
                    SocketCommunication.GetInstance.Receive(ref acknowledgement, 4, -1);
                    JALVERAViewerDnDLog.WriteLogFile("got ack from host (V2H)");
                    if (BitConverter.ToInt32(acknowledgement, 0) == 0)
                    {
                        if (App.V2HReadFailure)
                        {
                            JALVERAViewerDnDLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                        }

                        App.V2HPartialTransferFailure = false;
                    }
                    else
                    {
                        App.V2HPartialTransferFailure = true;
                        JALVERAViewerDnDLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the end exchange logs the exception and ends the process with
                // exit code 1.
                JALVERAViewerDnDLog.WriteLogFile("DoUploadForCopyAndPaste..... + Exception [" + ex.ToString() + "]");
                try
                {
                    Environment.Exit(1);
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception exx)
                {

                }
            }
            JALVERAViewerDnDLog.WriteLogFile("Total item count : " + total_items);

            return ret;
        }

        /// <summary>
        /// Drag-and-drop upload. It mirrors the copy-and-paste path but takes its common parent
        /// from App.dragDropPath, computes totals first, and starts the drag-and-drop end handling
        /// when it finishes.
        /// </summary>
        public int DoUploadForDragAndDrop(CArchiveList m_SendInputList, System.Net.Sockets.Socket sock = null, JALVERAWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
        {
            m_InputList = m_SendInputList;
            if (sock != null)
            {
                jalveraSock = sock;
            }
            else if (m_WebSock != null)
            {
                jalveraWebSock = m_WebSock;
            }

            int ret = 1;

            if (bIsViewerToHostBackup)
            {
                m_strSource_parent_path = getParentPath(App.dragDropPath);
                m_strDest_parent_path = "";                
            }
            else
            {
                m_strSource_parent_path ="";                
                m_strDest_parent_path =  getParentPath(App.dragDropPath);
            }

            JALVERAViewerDnDLog.WriteLogFile("File transfer Drag SourcePath :  " + m_strSource_parent_path);
            JALVERAViewerDnDLog.WriteLogFile("File transfer Drop DestinationPath :  " + m_strDest_parent_path);

            m_nCommandType = ft_type.ft_upload;

            //Init input list with archive list
            m_file_lst_enum.Init_input_list(ref m_InputList);

            // Totals are computed here as in DoUpload, so MainWindow gets the file count and size
            // before the first batch.
            calculate_total_progress_info();

            List<String> sub100files = new List<string>();
            Int64 total_items = 0;

            //GetNextSet
            ret = m_file_lst_enum.GetNextSet(ref sub100files, 100);

            Stopwatch watch = new Stopwatch();
            watch.Start();


            while (ret > 0)
            {
                mainSet = new FTSubSet(MInstance, ref watch, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref sub100files, jalveraSock, jalveraWebSock);
                mainThrd = new Thread(mainSet.DoUploadForDragAndDrop);
                mainThrd.SetApartmentState(ApartmentState.STA);
                mainThrd.Start();
                Thread.Sleep(1);

                mainThrd.Join();

                total_items += sub100files.Count();
                sub100files.Clear();

                if (App.stopFT)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation");
                    break;
                }
                if (App.abortFT)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                    MInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
                    break;
                }
                if (App.H2VStop)
                {
                    JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                    MInstance.UpdateDnDnCnPErrorMessage("File copy aborted.");
                    break;
                }
                ret = m_file_lst_enum.GetNextSet(ref sub100files, 100);
            }
            if (watch.IsRunning)
            {
                watch.Stop();
            }

            // As in copy-and-paste, the end packet goes out once, whatever flags the loop left
            // set.
            byte[] abend_pkt = new byte[1];
            abend_pkt[0] = 41;
            try
            {
                SocketCommunication.GetInstance.Send(abend_pkt, 1);
                if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 || MainWindow.JALVERA_FT_H_OSTYPE == 7)
                {
                    byte[] acknowledgement = new byte[4];
                    JALVERAViewerDnDLog.WriteLogFile("Waiting for ack from host (V2H)");
                    SocketCommunication.GetInstance.Receive(ref acknowledgement, 4, -1);
                    JALVERAViewerDnDLog.WriteLogFile("got ack from host (V2H)");
                    if (BitConverter.ToInt32(acknowledgement, 0) == 0)
                    {
                        if (App.V2HReadFailure)
                        {
                            JALVERAViewerDnDLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                        }

                        App.V2HPartialTransferFailure = false;
                    }
                    else
                    {
                        App.V2HPartialTransferFailure = true;
                        JALVERAViewerDnDLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                JALVERAViewerDnDLog.WriteLogFile("DoUploadForDragAndDrop..... + Exception [" + ex.ToString() + "]");
                try
                {
                    Environment.Exit(1);
                    Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch (Exception exx)
                {

                }
            }
            JALVERAViewerDnDLog.WriteLogFile("Total item count : " + total_items);
            MainWindow.ViewerToHost = false;

            // The end-of-drag-and-drop step runs on a separate thread, so this method returns
            // without waiting for it.
            if (App.dragAndDrop || App.CopyAndPaste)
            {
                try
                {
                    new Thread(MInstance.EndOfDragAndDrop).Start();
                }
                catch (Exception exx)
                {
                    JALVERAViewerDnDLog.WriteLogFile("Exception closing After drag drop: " + exx.Message);
                }
               
            }
            return ret;
        }

        /// <summary>
        /// Retry helper for the end exchange in DoUpload. While nRetryCount is below 20 it
        /// increments the count, closes both sockets, sleeps 5 seconds and returns false. On the
        /// call where the count is already 20 it sets App.abortFT, closes the sockets, reports the
        /// failure and returns true.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry,ref int nRetryCount)
        {
            if (nRetryCount <20)
            {
                nRetryCount++;
                // Retry is set again here even though the caller already set it, which keeps the
                // do-while loop going.
                Retry = true;
                if (jalveraSock != null)
                {
                    jalveraSock.Close();
                }
                if (jalveraWebSock != null)
                {
                    jalveraWebSock.CloseConnection();
                }
                Thread.Sleep(5000);
                return false;
            }
            
            
            App.abortFT = true;
            if (jalveraSock != null)
            {
                jalveraSock.Close();
            }
            if (jalveraWebSock != null)
            {
                jalveraWebSock.CloseConnection();
            }
            
            JALVERAViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
            MInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
            return true;
        }

        /// <summary>
        /// Walks m_InputList with a second enumerator, in sets of up to 1000, and adds each set's
        /// counts into m_progress_info. It then publishes the totals to MainWindow. m_file_lst_enum
        /// is not used here.
        /// </summary>
        public void calculate_total_progress_info()
        {
            FileListEnumerator fileList = new FileListEnumerator(ref m_InputList);

            Int64 item_size = 0;
            Int64 file_size = 0;
            
            int ret = fileList.GetNextSetInfo(ref file_size, ref item_size, 1000);

            while (ret > 0)
            {
                m_progress_info.inc_total_files(file_size);
                m_progress_info.add_to_total_size(item_size);

                ret = fileList.GetNextSetInfo(ref file_size, ref item_size, 1000);
                // Sleeps 10 ms between sets, so a list of 10,000 entries adds about 100 ms of
                // waiting.
                Thread.Sleep(10);
            }

            MInstance.TotalBackupSetSize = m_progress_info.get_total_size();
            MInstance.TotalBackupFileCount = m_progress_info.get_total_files();
            JALVERAViewerDnDLog.WriteLogFile("Total item(s) count = " + MInstance.TotalBackupFileCount);
            JALVERAViewerDnDLog.WriteLogFile("Total Backup set size = " + MInstance.TotalBackupSetSize);
        }
    }
}
