/*
 * Sends local or remote file selections to the host in batches of up to 100 paths, and reports the
 * outcome to the Browser window. A caller picks one of three entry points: a plain two-pane
 * upload, a copy-and-paste upload or a drag-and-drop upload. Each one sets the source and
 * destination parent paths, counts the totals for progress, and then builds a CFTSubSet for each
 * batch. It checks the shared App abort flags between batches and finally sends a one-byte end
 * marker, which newer hosts answer with a 4-byte result. mainSet and mainThrd hold the batch that
 * is running, so that ResumeV2h and AbortThread can act on it from another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
// using RPCFTViewer.ClientFileTransfer;
// using RPCFTViewer.Logger;
using System.Runtime;
// using RPCFTViewer.Struct;
// using RPCFTViewer.Classes;
using ObbeZa;
using CProgressInfo = ZalleRix.CommonClasses.ProgressInfo;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using WebSocketClient;
// using WDS.SuiteDevices.TCP;
using System.Management;
using System.Printing;
using System.Printing.Interop;
using System.Windows.Controls;
using Spire.Pdf;

namespace ObbeZa {
/// <summary>
/// Batch uploader built on CFTBase; the m_strSource_parent_path, m_strDest_parent_path and
/// m_nCommandType it sets are inherited from that base.
/// </summary>
internal class CFileTransfer : CFTBase
{
    /// <summary>
    /// Selection to transfer; each upload method replaces it with the caller's list before
    /// enumerating it.
    /// </summary>
    private CArchiveList m_InputList;
    /// <summary>
    /// Enumerator that hands out the selection in sets of 100 paths to the upload loops.
    /// </summary>
    private CFileListEnumerator m_file_lst_enum;
    /// <summary>
    /// Running totals of file count and size, filled by calculate_total_progress_info.
    /// </summary>
    private CProgressInfo m_progress_info;
    private CFTEventLog m_event_log;
    /// <summary>
    /// Raw socket passed to each CFTSubSet; set only when a caller supplies one, otherwise the
    /// value from an earlier call stays.
    /// </summary>
    private Socket rpcSock;
    /// <summary>
    /// WebSocket alternative to rpcSock; it is used only when no raw socket is given, and it is
    /// also closed by ExecuteWithDelay.
    /// </summary>
    private RPCWebSocketClient rpcWebSock;
    /// <summary>
    /// Batch currently being sent, kept so ResumeV2h can give it new connections after a reconnect.
    /// </summary>
    private CFTSubSet mainSet;

   private Browser BInstance;
   /// <summary>
   /// Worker thread of the current copy-and-paste or drag-and-drop batch; the plain upload path
   /// never sets it.
   /// </summary>
   private Thread mainThrd;
   /// <summary>
   /// All UI feedback goes through the Browser instance passed in here, so it must not be null for
   /// any of the upload methods.
   /// </summary>
   public CFileTransfer(Browser BrowserInstance)
    {
        RPCFTLog.WriteLogFile("File transfer started...");
        BInstance = BrowserInstance;
        m_InputList = (new CArchiveList());
        m_file_lst_enum = (new CFileListEnumerator());
        m_progress_info = (new CProgressInfo());
        m_event_log = (new CFTEventLog());
    }
  

   /// <summary>
   /// Forwards reconnected sockets to the batch in progress; it does nothing when no batch has been
   /// created yet.
   /// </summary>
   public void ResumeV2h(Socket NewSock, RPCWebSocketClient WebSock, WebSocketClient_Con2.RPCWebSocketClient_Con2 webshock2)
    {
        if (mainSet != null)
        {
            mainSet.UpdateSocketAfterReconnection(NewSock, WebSock, webshock2);
        }
    }

   /// <summary>
   /// Stops only the worker thread used by the copy-and-paste and drag-and-drop paths, and only
   /// when it is still running.
   /// </summary>
   public void AbortThread()
    {
        if(mainThrd != null && mainThrd.IsAlive)
        {
            mainThrd.Abort();
        }
    }
    #region Ft Upload Section
    /// <summary>
    /// Two-pane upload that runs every batch on the calling thread. It returns the last result of
    /// GetNextSet: a positive value means the loop was left early through an abort flag, and zero
    /// or less means every batch was sent.
    /// </summary>
    public int DoUpload(CArchiveList m_SendInputList, Socket sock = null, RPCWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
    {
        m_InputList = m_SendInputList;
        // A raw socket wins over a WebSocket when both are passed; when neither is passed, the
        // connections from a previous call are reused.
        if (sock != null)
        {
            rpcSock = sock;
        }
        else if (m_WebSock !=null)
        {
            {
                rpcWebSock = m_WebSock;
            }
        }
        int ret = 1;
        // The direction flag swaps which pane is the source: true sends from the left pane root to
        // the right one, and false sends from right to left.
        if (bIsViewerToHostBackup)
        {
            m_strSource_parent_path = RPCConstants.LeftSourcePath;
            m_strDest_parent_path = RPCConstants.RightSourcePath;
        }
        else
        {
            m_strSource_parent_path = RPCConstants.RightSourcePath;
            m_strDest_parent_path = RPCConstants.LeftSourcePath;
        }
        RPCFTLog.WriteLogFile("File transfer SourcePath :  " + m_strSource_parent_path);
        RPCFTLog.WriteLogFile("File transfer DestinationPath :  " + m_strDest_parent_path);
        m_nCommandType = ft_type.ft_upload;

        // The enumerator must be initialised with the list before both the totals pass and the
        // first GetNextSet call.
        m_file_lst_enum.Init_input_list(ref m_InputList);
        // Totals come from their own enumerator, so counting here does not move the batch
        // enumerator.
        calculate_total_progress_info();

        List<string> all_file_list_100 = new List<string>();
        long total_backup_file_count = 0;
        // Fetches the first batch; when the selection is empty this returns zero or less and the
        // loop body never runs.
        ret = m_file_lst_enum.GetNextSet(ref all_file_list_100, 100);
        // One stopwatch is shared by reference across all batches, so timing covers the whole
        // transfer and not each set.
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start(); 
        BInstance.FTGridDisable();
        BInstance.OnProgressBarStatusChanged("Start", 0, "0", 0);
        BInstance.FTP_Show();
        // Clears the previous-file markers so that progress from an earlier transfer does not
        // carry into this one.
        App.previousFile1 = string.Empty;
        App.previousFile2 = string.Empty;

        while (ret > 0)
        {
            // A new subset is built for each batch, and the list is passed by reference, so the
            // subset works on the same list that is counted and cleared below.
            mainSet = new CFTSubSet(BInstance, ref stopWatch, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref all_file_list_100, rpcSock, rpcWebSock, null);
            mainSet.DoUpload();
            // Counts paths after the batch returns, so a batch cut short by an abort is still
            // counted in full.
            total_backup_file_count += all_file_list_100.Count();
            all_file_list_100.Clear();

            // A destination permission problem ends the loop without a progress message; the final
            // status block below is skipped for it as well.
            if (App.V2HDestPerIssue)
            {
                break;
            }

            // Abort flags are checked in a fixed order, and only the first one that is set writes
            // its message before the loop ends.
            if (App.abortInsufficientSpace)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Low disk space in destination");
                BInstance.UpdateProgress(Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);
                break;
            }
            if(App.stopFT)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation");
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
                break;
            }
            if (App.abortFT)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
                BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Error_UnabletocopyfileTryagain);
                break;
            }
            else if (App.H2VStop)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
                BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Message_Filecopyaborted);
                break;
            }
            // Next batch is fetched only after all flags are clear; a break leaves ret at the
            // previous positive count.
            ret = m_file_lst_enum.GetNextSet(ref all_file_list_100, 100);
        }
        if (stopWatch.IsRunning)
        {
            stopWatch.Stop();
        }


        // The end marker and the host acknowledgement are exchanged only when the loop finished
        // without any abort flag.
        if (App.abortFT == false && App.stopFT == false && App.H2VStop == false && App.abortInsufficientSpace == false && !App.V2HDestPerIssue)
        {
            // Single-byte end-of-transfer marker sent through the shared SocketCommunication
            // instance, not through rpcSock.
            byte[] fin = new byte[1];
            fin[0] = 41;

            // On a failure retryCase stays true and the whole send-and-ack exchange is repeated
            // from the start.
            bool retryCase = false;
            int nRetryCount = 0;
            do
            {

                try
                {

                    SocketCommunication.GetInstance.Send(fin, fin.Length, 0);
                    // Only hosts newer than 7.3.1, or hosts reporting OS type 7, send back a
                    // result; with older hosts the marker is sent and nothing is awaited.
                    if (RPCConstants.IsHostVersionAbove(App.hostVersion, "7.3.1") || Browser.RPC_FT_H_OSTYPE == 7)
                    {
                        byte[] temp = new byte[4];
                        RPCFTLog.WriteLogFile("Waiting for ack from host (V2H)");
                        // Reads exactly 4 bytes; BitConverter turns them into an int in machine
                        // byte order, so bytes 00 00 00 00 give 0 and any other pattern counts as
                        // a failure.
                        SocketCommunication.GetInstance.Receive(ref temp, 4, -1, 0);
                        int RetValue = BitConverter.ToInt32(temp, 0);
                        RPCFTLog.WriteLogFile("got ack from host (V2H)" + RetValue);
                        // Zero means the host wrote everything, but a read failure on this side is
                        // still reported; any non-zero value marks a partial failure on the host
                        // side.
                        if (RetValue == 0)
                        {
                            if (App.V2HReadFailure == true)
                            {
                                BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                                RPCFTLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                            }
                            App.V2HPartialTransferFailure = false;
                        }
                        else
                        {
                            App.V2HPartialTransferFailure = true;
                            BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                            RPCFTLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully" + RetValue);
                        }
                        BInstance.FTP_Close();
                    }
                    // A successful exchange clears both retry values, so the do-while loop runs
                    // only once.
                    nRetryCount = 0;
                    retryCase = false;
                }
                catch (Exception e)
                {
                    // Any exception from send or receive is treated as a lost connection and leads
                    // to a retry.
                    RPCFTLog.WriteLogFile("Doupload..... + Exception [" + e.ToString() + "]");
                    retryCase = true;

                    // The network-break message goes to the client pipe only for plain transfers,
                    // and only on the first failure, so retries do not send it again.
                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                    {
                        if (nRetryCount == 0)
                        {
                            BInstance.ClientPipe.WriteMessage("105|network break down");
                            RPCFTLog.WriteLogFile("network break down.....");
                        }
                    }

                    // Connection status text is shown only on the first failure, although the
                    // connected flag is cleared on every failure.
                    BInstance.Connectionestablished = false;
                    if (nRetryCount == 0)
                    {
                        BInstance.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
                    }

                    // Suite reconnection is started only when launched from the suite, when no
                    // reconnect is already in progress and when the socket reports as
                    // disconnected.
                    bool isConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + isConnected);
                    if (App.suiteLaunch && !App.SuiteReconnect && !isConnected)
                    {                        
                        // A new reconnection thread is created when none exists or the previous
                        // one has ended, so at most one reconnection thread created here runs at a
                        // time.
                        if (BInstance.SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(BInstance.StartSuiteReconnection);
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!BInstance.SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(BInstance.StartSuiteReconnection);
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                    }


                    // Each retry closes the sockets and waits 5 seconds; after 20 retries (about
                    // 100 seconds) ExecuteWithDelay sets abortFT and the loop is left.
                    if (ExecuteWithDelay(ref retryCase, ref nRetryCount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
            } while (retryCase);
            RPCFTLog.WriteLogFile("Total item count : " + total_backup_file_count);
        }   

        // UI clean-up runs on every path, including aborts and failed acknowledgements.
        Browser.ViewerToHost = false;
        BInstance.UpdateButtonVisibilityv();
        BInstance.UpdateRemoteList(true);
        BInstance.UpdateArrow();    

        // Re-enables the panels through the WPF dispatcher, because this method may run off the UI
        // thread; Invoke blocks until the UI thread has applied the change.
        BInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(delegate
        {

            BInstance.LeftTopPanel.IsHitTestVisible = true;
            BInstance.RightTopPanel.IsHitTestVisible = true;
            BInstance.LocalRefresh.IsHitTestVisible = true;
            BInstance.RemoteRefresh.IsHitTestVisible = true;
            BInstance.RightFolderListing.IsHitTestVisible = true;
            BInstance.LeftFolderListing.IsHitTestVisible = true;
        }));

		// A final message is shown only when no space, partial-write, permission or read failure
		// was reported; those cases keep the message written earlier.
		if (!App.abortInsufficientSpace && !App.V2HPartialTransferFailure && !App.V2HDestPerIssue && !App.V2HReadFailure)
		{
			if (App.abortFT == false && App.stopFT == false && App.H2VStop == false)
			{
                // Override-cancelled transfers get the skipped text instead of the complete text.
                if (BInstance.bOverrideCancelled)
                {
                    BInstance.UpdateProgress(Properties.strings.Text_SkippedtheFiletransfer);
                }
                else
                {
                    BInstance.UpdateProgress(Properties.strings.Text_Filetransfercomplete);
                }

                // Progress dialog is closed only here, inside the success-or-abort branch, so the
                // failure cases above leave it to other code.
                BInstance.pd.CloseDialog();
            }
			else
			{
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
                BInstance.pd.CloseDialog();
            }
		}

        return ret;
    }
    /// <summary>
    /// Finds the deepest folder shared by all '|'-separated paths. Example: "C:\A\B\f.txt|C:\A\C\"
    /// starts from "C:\A\B\", which the second path does not contain, so it is cut back to "C:\A\"
    /// and that is returned. Any exception, for example a null input, is swallowed and gives the
    /// value reached so far, often empty.
    /// </summary>
    string getParentPath(string paths)
    {
        RPCFTLog.WriteLogFile("total path: " + paths);
        string parentpath = string.Empty;
        try
        {
            string[] CopiedItemList = paths.Split('|');
            if (CopiedItemList.Length > 0)
            {
                // Takes the folder part of the first item, keeping the trailing backslash; the
                // TrimEnd also makes a folder path ending in '\' give its parent.
                parentpath = CopiedItemList[0].Substring(0, CopiedItemList[0].TrimEnd('\\').LastIndexOf("\\") + 1);

                // The first comparison is against the first item itself, which always contains its
                // own parent, so the real narrowing starts with the second item.
                foreach (string itempath in CopiedItemList)
                {
                    parentpath = returnCommonString(parentpath, itempath);
                    // Once nothing is common no later path can add anything back, so the scan
                    // stops early.
                    if (string.IsNullOrEmpty(parentpath.Trim()))
                        break;
                }

            }
           
        }
        catch (Exception)
        {
        }
        RPCFTLog.WriteLogFile("Parent path: " + parentpath);
        return parentpath;
    }

    /// <summary>
    /// Cuts string1 back one folder at a time until string2 contains it. The test uses Contains, so
    /// a match anywhere in string2 counts, not only at its start.
    /// </summary>
    string returnCommonString(string string1,string string2)
    {
        string returnString = string.Empty;
        // Returns empty when either argument is blank after trimming, which also ends the
        // recursion.
        if(!string.IsNullOrEmpty(string1.Trim()) && !string.IsNullOrEmpty(string2.Trim()))
        {
            if (string2.Contains(string1.Trim()) == false)
            {
                // When string1 has no backslash, LastIndexOf gives -1, the substring length
                // becomes 0, and the next call returns empty.
                string1 = string1.Substring(0, string1.TrimEnd('\\').LastIndexOf("\\") + 1);
                returnString =returnCommonString(string1, string2);
            }
            else
            {
                returnString = string1.Trim();
            }

        } 
        return returnString;
    }

    /// <summary>
    /// Copy-and-paste variant: the parent path comes from the copied items rather than from the
    /// pane roots, and each batch runs on its own STA worker thread. Unlike DoUpload, it always
    /// sends the end marker, even after an abort.
    /// </summary>
    public int DoUploadForCopyAndPaste(CArchiveList m_SendInputList, Socket sock = null, RPCWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
    {
        m_InputList = m_SendInputList;
        if (sock != null)
        {
            rpcSock = sock;
        }
        else if (m_WebSock != null)
        {
            {
                rpcWebSock = m_WebSock;
            }
        }
        int ret = 1;
        // Only one side gets a computed parent path; the other side is left empty for CFTSubSet to
        // handle.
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
        RPCFTLog.WriteLogFile("File transfer Copied SourcePath :  " + m_strSource_parent_path);
        RPCFTLog.WriteLogFile("File transfer Paste DestinationPath :  " + m_strDest_parent_path);
        m_nCommandType = ft_type.ft_upload;

        m_file_lst_enum.Init_input_list(ref m_InputList);
        calculate_total_progress_info();

        List<string> all_file_list_100 = new List<string>();
        long total_backup_file_count = 0;
        ret = m_file_lst_enum.GetNextSet(ref all_file_list_100, 100);
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start(); 

        while (ret > 0)
        {
            mainSet = new CFTSubSet(BInstance, ref stopWatch, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref all_file_list_100, rpcSock, rpcWebSock, null);
            // Batches run on mainThrd so AbortThread can stop the current one; Join makes the loop
            // wait, so batches never overlap.
            mainThrd = new Thread(mainSet.DoUploadForCopyAndPaste);
            // The apartment must be set before Start; it cannot be changed once the thread is
            // running.
            mainThrd.SetApartmentState(ApartmentState.STA);
            mainThrd.Start();
            Thread.Sleep(1);
            mainThrd.Join();
            total_backup_file_count += all_file_list_100.Count();
            all_file_list_100.Clear();

            if (App.abortInsufficientSpace)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Low disk space in destination");
                BInstance.UpdateProgress(Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);
                break;
            }
            if(App.stopFT)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation");
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
                break;
            }
            if (App.abortFT)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
                BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Error_UnabletocopyfileTryagain);
                break;
            }
            if(App.H2VStop)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
                BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Message_Filecopyaborted);
                break;
            }
            ret = m_file_lst_enum.GetNextSet(ref all_file_list_100, 100);
        }
        if (stopWatch.IsRunning)
        {
            stopWatch.Stop();
        }

        // Flag is cleared before the end marker is sent, whereas DoUpload clears it afterwards.
        Browser.ViewerToHost = false;

        // End marker is sent without retry; if the send or the acknowledgement read throws, the
        // process is ended.
        byte[] fin = new byte[1];
        fin[0] = 41;

        try
        {

            SocketCommunication.GetInstance.Send(fin, fin.Length, 0);
            // The acknowledgement is awaited only for hosts newer than 7.3.1; unlike DoUpload,
            // there is no OS type check here.
            if (RPCConstants.IsHostVersionAbove(App.hostVersion, "7.3.1"))
            {
                byte[] temp = new byte[4];
                RPCFTLog.WriteLogFile("Waiting for ack from host (V2H)");
                SocketCommunication.GetInstance.Receive(ref temp, 4, -1, 0);
                RPCFTLog.WriteLogFile("got ack from host (V2H)");
                int RetValue = BitConverter.ToInt32(temp, 0);
                if (RetValue == 0)
                {
                    if (App.V2HReadFailure == true)
                    {
                        BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                        RPCFTLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                    }
                    App.V2HPartialTransferFailure = false;
                }
                else
                {
                    App.V2HPartialTransferFailure = true;
                    BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                    RPCFTLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully");
                }
            }
        }
        catch (System.Exception)
        {
            try
            {
                System.Environment.Exit(1);
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (System.Exception)
            {
            }
        }

        RPCFTLog.WriteLogFile("Total item count : " + total_backup_file_count);
        BInstance.UpdateButtonVisibilityv();
        BInstance.UpdateArrow(); 

        BInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(delegate
        {

            BInstance.LeftTopPanel.IsHitTestVisible = true;
            BInstance.RightTopPanel.IsHitTestVisible = true;
            BInstance.LocalRefresh.IsHitTestVisible = true;
            BInstance.RemoteRefresh.IsHitTestVisible = true;
            BInstance.RightFolderListing.IsHitTestVisible = true;
            BInstance.LeftFolderListing.IsHitTestVisible = true;
        }));
        // The completion message is skipped after a space abort or a partial host failure, whose
        // messages were already shown.
        if (!App.abortInsufficientSpace && !App.V2HPartialTransferFailure)
        {
            if (App.abortFT == false && App.stopFT == false && App.H2VStop == false)
            {
                BInstance.UpdateProgress(Properties.strings.Text_Filetransfercomplete);
            }
            else
            {
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
            }
        }

        // Drag-and-drop clean-up is started on its own thread only when the transfer came from a
        // copy-and-paste.
        if (App.CopyAndPaste)
        {
            try
            {
                new Thread(BInstance.EndOfDragAndDrop).Start();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception closing After copy paste: " + e.Message);
            }

        }
        return ret;
    }

    /// <summary>
    /// Drag-and-drop variant with the same flow as DoUploadForCopyAndPaste, except that the parent
    /// path comes from the dropped paths, and the space-abort and stop messages are literal English
    /// text rather than resource strings.
    /// </summary>
    public int DoUploadForDragAndDrop(CArchiveList m_SendInputList, Socket sock = null, RPCWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
    {
        m_InputList = m_SendInputList;
        if (sock != null)
        {
            rpcSock = sock;
        }
        else if (m_WebSock != null)
        {
            {
                rpcWebSock = m_WebSock;
            }
        }
        int ret = 1;

        if (bIsViewerToHostBackup)
        {
            m_strSource_parent_path = getParentPath(App.dragDropPath);
            m_strDest_parent_path = "";
        }
        else
        {
            m_strSource_parent_path = "";
            m_strDest_parent_path = getParentPath(App.dragDropPath);
        }
        RPCFTLog.WriteLogFile("File transfer Drag SourcePath :  " + m_strSource_parent_path);
        RPCFTLog.WriteLogFile("File transfer Drop DestinationPath :  " + m_strDest_parent_path);
        m_nCommandType = ft_type.ft_upload;

        m_file_lst_enum.Init_input_list(ref m_InputList);
        calculate_total_progress_info();

        List<string> all_file_list_100 = new List<string>();
        long total_backup_file_count = 0;
        ret = m_file_lst_enum.GetNextSet(ref all_file_list_100, 100);
        Stopwatch stopWatch = new Stopwatch();
        stopWatch.Start(); 

        while (ret > 0)
        {
            mainSet = new CFTSubSet(BInstance, ref stopWatch, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref all_file_list_100, rpcSock, rpcWebSock, null);
            // Uses the drag-and-drop batch routine, again on a joined STA thread so that only one
            // batch runs at a time.
            mainThrd = new Thread(mainSet.DoUploadForDragAndDrop);
            mainThrd.SetApartmentState(ApartmentState.STA);
            mainThrd.Start();
            Thread.Sleep(1);
            mainThrd.Join();
            total_backup_file_count += all_file_list_100.Count();
            all_file_list_100.Clear();

            if (App.abortInsufficientSpace)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Low disk space in destination");
                BInstance.UpdateProgress("File transfer aborted due to Low disk space in destination");
                break;
            }
            if(App.stopFT)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation");
                BInstance.UpdateProgress("File transfer aborted");
                break;
            }
            if (App.abortFT)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
                BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Error_UnabletocopyfileTryagain);
                break;
            }
            if (App.H2VStop)
            {
                RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
                BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Message_Filecopyaborted);
                break;
            }
            ret = m_file_lst_enum.GetNextSet(ref all_file_list_100, 100);
        }
        if (stopWatch.IsRunning)
        {
            stopWatch.Stop();
        }

        // Same single-byte end marker as the other paths; it is sent whether or not the loop ended
        // early.
        byte[] fin = new byte[1];
        fin[0] = 41;

        try
        {

            SocketCommunication.GetInstance.Send(fin, fin.Length, 0);
            if (RPCConstants.IsHostVersionAbove(App.hostVersion, "7.3.1"))
            {
                byte[] temp = new byte[4];
                RPCFTLog.WriteLogFile("Waiting for ack from host (V2H)");
                SocketCommunication.GetInstance.Receive(ref temp, 4, -1, 0);
                RPCFTLog.WriteLogFile("got ack from host (V2H)");
                int RetValue = BitConverter.ToInt32(temp, 0);
                if (RetValue == 0)
                {
                    if (App.V2HReadFailure == true)
                    {
                        BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                        RPCFTLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                    }
                    App.V2HPartialTransferFailure = false;
                }
                else
                {
                    App.V2HPartialTransferFailure = true;
                    BInstance.UpdateProgress(Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                    RPCFTLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully");
                }
            }
        }
        catch (System.Exception)
        {
            try
            {
                System.Environment.Exit(1);
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (System.Exception)
            {
            }

        }

        RPCFTLog.WriteLogFile("Total item count : " + total_backup_file_count);

        // This variant clears the direction flag only after the end marker and acknowledgement
        // exchange.
        Browser.ViewerToHost = false;
        BInstance.UpdateButtonVisibilityv();
        BInstance.UpdateArrow();

        BInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(delegate
        {

            BInstance.LeftTopPanel.IsHitTestVisible = true;
            BInstance.RightTopPanel.IsHitTestVisible = true;
            BInstance.LocalRefresh.IsHitTestVisible = true;
            BInstance.RemoteRefresh.IsHitTestVisible = true;
            BInstance.RightFolderListing.IsHitTestVisible = true;
            BInstance.LeftFolderListing.IsHitTestVisible = true;
        }));
        if (!App.abortInsufficientSpace && !App.V2HPartialTransferFailure)
        {
            if (App.abortFT == false && App.stopFT == false && App.H2VStop == false)
            {
                BInstance.UpdateProgress(Properties.strings.Text_Filetransfercomplete);
            }
            else
            {
                BInstance.UpdateProgress(Properties.strings.Text_Filetransferaborted);
            }
        }

        // Clean-up runs only when the drag-and-drop flag is still set; exceptions from starting
        // the thread are logged and not rethrown.
        if (App.dragAndDrop)
        {
            try
            {
                new Thread(BInstance.EndOfDragAndDrop).Start();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception closing After drag drop: " + e.Message);
            }
        }
        return ret;
    }

    /// <summary>
    /// Retry helper for the end-marker exchange. Below 20 attempts it counts one more, closes both
    /// connections, sleeps 5 seconds and returns false so the caller tries again. At the limit it
    /// sets abortFT, closes the connections, reports the failure and returns true so the caller
    /// stops.
    /// </summary>
    private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
    {
        if (nRetryCount < 20)
        {
            ++nRetryCount;
            Retry = true;

            // Closing the sockets before each retry drops the broken connection, so the next send
            // goes through a fresh connection.
            if (rpcSock != null)
            {
                rpcSock.Close();
            }
            if (rpcWebSock != null)
            {
                rpcWebSock.CloseConnection();
            }

            Thread.Sleep(5000);
            return false;
        }

        // abortFT set here is read by the caller's final status checks, which then report the
        // transfer as aborted.
        App.abortFT = true;
        if (rpcSock != null)
        {
            rpcSock.Close();
        }
        if (rpcWebSock != null)
        {
            rpcWebSock.CloseConnection();
        }

        RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
        BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);        
        BInstance.UpdateDnDnCnPErrorMessage(Properties.strings.Error_UnabletocopyfileTryagain);        
        return true;
    }

    /// <summary>
    /// Walks the whole selection in sets of 1000 to add up the file count and total size, and
    /// publishes both to the Browser for the progress display. It must run after Init_input_list
    /// and before the first batch, because the batches report progress against these totals.
    /// </summary>
    public void calculate_total_progress_info()
    {
        
        // A separate enumerator over the same list, so the batch enumerator's position is not
        // changed.
        CFileListEnumerator file_lst_num = new CFileListEnumerator(ref m_InputList);
        long file_size = 0;
        
        long file_num = 0;
        // Each call fills file_num and file_size for one set; a value of zero or less ends the
        // walk.
        int ret = file_lst_num.GetNextSetInfo(ref file_num, ref file_size, 1000);
        while (ret > 0)
        {
            m_progress_info.inc_total_files(file_num);
            m_progress_info.add_to_total_size(file_size);
            ret = file_lst_num.GetNextSetInfo(ref file_num, ref file_size, 1000);
            // Short pause between sets, so a large selection does not keep this thread busy
            // without a break.
            Thread.Sleep(10);
        }

        BInstance.TotalBackupSetSize = (m_progress_info.get_total_size());
        BInstance.TotalBackupFileCount = m_progress_info.get_total_files();
        RPCFTLog.WriteLogFile("Total item(s) count = " + BInstance.TotalBackupFileCount);
        RPCFTLog.WriteLogFile("Total Backup set size = " + BInstance.TotalBackupSetSize);
    }

    #endregion
}
}
