/*
 * Tracks file-transfer progress and shows it in the main window, in a drag-and-drop or copy-paste
 * status panel, or in a native progress dialog that polls an INI file once a second. It also
 * formats byte counts and durations, runs the start of the initiator's handshake with the host,
 * and reads the host's allow/deny reply. UpdateComment adds each reported chunk to
 * CurrentBackedUpSize and measures it against TotalBackupSetSize; the UpdateButtonVisibility
 * variants set both back to zero. Work from background threads reaches WPF controls through
 * Dispatcher.Invoke. Several completion paths end the process with Environment.Exit.
 */
using CbtHookClient;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Odyssey;
// using RPCFTUtility;
using ObbeZa.Properties;
// using RPCUtilities;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using DataObject = System.Windows.DataObject;
using Message = System.Windows.Forms.Message;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

using System.Globalization;

namespace ObbeZa
{
    using NativeProgressDialog = ZalleRix.NativeProgressDialog;
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Adds currentSize to the running total, then builds the status text for whichever UI mode
        /// the App flags select and pushes it to the controls on the dispatcher. time is the
        /// elapsed time for the whole transfer, not for this chunk. con chooses which of the two
        /// file slots (App.previousFile1 or App.previousFile2) path fills, so two parallel streams
        /// can both be listed. originalSize is never read. callback is invoked only on the
        /// drag-and-drop completion path.
        /// </summary>
        public void UpdateComment(string path, long currentSize, long originalSize, TimeSpan time, int con, Action<string, long, string, int> callback = null)
        {
            long rate = 0;
            App.CurrentPath = path;
            string strPercentage = string.Empty;

            // Normal window mode: all four drag-and-drop and copy-paste flags are false. Any of
            // them being set sends control to the compact status panel in the else branch.
            if (App.dragAndDrop == false && App.CopyAndPaste == false && App.H2VCopyAndPaste == false && App.H2VdragAndDrop == false)
            {
                try
                {
                    // The total is updated under _lockObject_size because several transfer threads
                    // can report chunks at once. The compact-mode branch below adds to the total
                    // without this lock.
                    lock (_lockObject_size)
                    {
                        CurrentBackedUpSize = CurrentBackedUpSize + currentSize;
                    }
                    string DisplayString = string.Empty;
                    double seconds = time.TotalSeconds;

                    // Still in progress and time has passed. Once the total reaches or passes
                    // TotalBackupSetSize, or the elapsed time is exactly zero, the else branch
                    // handles it.
                    if (CurrentBackedUpSize < TotalBackupSetSize && seconds != 0)
                    {

                        // Average bytes per second over the whole transfer, computed in double
                        // precision. Example: 500 of 2000 bytes after 10 s gives 50.
                        double avgRate = CurrentBackedUpSize / seconds;
                        
                        if (prevbackupPath == string.Empty || prevbackupPath.Trim() != path.Trim())
                        {
                            prevbackupPath = path.Trim();

                        }
                        long remainingTime = 0;
                        try
                        {
                            // Example: (2000 - 500) / 50 = 30 seconds. If avgRate is below 1, the
                            // cast to long gives 0 and the division throws DivideByZeroException.
                            // That is logged, remainingTime stays 0, and no progress update is
                            // sent for this chunk.
                            remainingTime = (TotalBackupSetSize - CurrentBackedUpSize) / (long)avgRate;
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception during calculating remainingTime: "
                                + ex.Message);
                        }

                        if (remainingTime > 0)
                        {
                            // Integer percentage, truncated. 500 of 2000 gives 25. The product
                            // CurrentBackedUpSize * 100 is computed in long.
                            rate = CurrentBackedUpSize * 100 / TotalBackupSetSize;

                            string strTimeRemaining = ConvertTime(remainingTime);
                            string strCurrentSize = ConvertSize(CurrentBackedUpSize, TotalBackupSetSize);

                            DisplayString = ObbeZa.Properties.strings.String_Transferring + "….." + rate+"%     "+ ObbeZa.Properties.strings.Text_Size + ":" + strCurrentSize + Environment.NewLine;
                            // Both branches list slot 1 before slot 2. They differ only in which
                            // slot path overwrites and where the fresh path appears. An empty slot
                            // is left out.
                            if (con == 0)
                            {
                                App.previousFile1 = path;
                                DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                                if (App.previousFile2 != string.Empty)
                                {
                                    DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + App.previousFile2 + Environment.NewLine;
                                }
                            }
                            else
                            {
                                App.previousFile2 = path;
                                if (App.previousFile1 != string.Empty)
                                {
                                    DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + App.previousFile1 + Environment.NewLine;
                                }
                                DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                            }
                            DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Timeremaining + ": " + strTimeRemaining;
                            strPercentage = strCurrentSize + "  " + strTimeRemaining + " " + ObbeZa.Properties.strings.Text_remaining;
                            try
                            {
                                // Invoke blocks the calling thread until the UI thread runs the
                                // progress-bar handler at ApplicationIdle priority. A slow or busy
                                // UI therefore slows the transfer thread.
                                this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new MethodInvoker(delegate ()
                                {
                                    OnProgressBarStatusChanged(path, rate, strPercentage, con);
                                }));
                            }
                            catch (Exception processOnProgressBarStatusChangeExp)
                            {
                                RPCFTLog.WriteLogFile("Call to progressbar status change" + processOnProgressBarStatusChangeExp.ToString());
                            }
                        }
                    }
                    else
                    {
                        // A zero elapsed time shows only a generic "transferring" text. This also
                        // avoids the rate division.
                        if (seconds == 0)
                        {
                            DisplayString = ObbeZa.Properties.strings.Text_Transferringfile_s;
                        }
                        else
                        {
                            // remainingTime is fixed at 1, so the block below always runs. The
                            // display shows 100% and a one-second remainder, and the size text
                            // reads as the full total out of itself.
                            long remainingTime = 1;
                            if (remainingTime > 0)
                            {
                                rate = 100;

                                string strTimeRemaining = ConvertTime(remainingTime);
                                string strCurrentSize = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);

                                DisplayString = ObbeZa.Properties.strings.String_Transferring + "….." + rate + "%     " + ObbeZa.Properties.strings.Text_Size + ":" + strCurrentSize + Environment.NewLine;
                                if (con == 0)
                                {
                                    App.previousFile1 = path;
                                    DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                                    if (App.previousFile2 != string.Empty)
                                    {
                                        DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + App.previousFile2 + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    App.previousFile2 = path;
                                    if (App.previousFile1 != string.Empty)
                                    {
                                        DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + App.previousFile1 + Environment.NewLine;
                                    }
                                    DisplayString = DisplayString + ObbeZa.Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
                                }
                                strPercentage = strCurrentSize + "  " + strTimeRemaining + " " + ObbeZa.Properties.strings.Text_remaining;
                                try
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new MethodInvoker(delegate ()
                                    {
                                        OnProgressBarStatusChanged(path, rate, strPercentage, con);
                                    }));
                                }
                                catch (Exception processOnProgressBarStatusChangeExp)
                                {
                                    RPCFTLog.WriteLogFile("Call to progressbar status change" + processOnProgressBarStatusChangeExp.ToString());
                                }
                            }
                            RPCFTLog.WriteLogFile("File(s) Transferred");

                            if (App.CopyAndPaste || App.H2VCopyAndPaste ||  App.H2VdragAndDrop)
                            {
                                try
                                {
                                    // Environment.Exit ends the process with exit code 1. Shutdown
                                    // and Kill run only if Exit throws, and any exception from the
                                    // three calls is swallowed.
                                    Environment.Exit(1);
                                    System.Windows.Application.Current.Shutdown();
                                    Process.GetCurrentProcess().Kill();
                                }
                                catch (Exception)
                                {
                                }
                            }


                        }
                    }

                    try
                    {
                        // An empty string means none of the branches above produced text, so the
                        // Comments box keeps its last value.
                        if (!string.IsNullOrEmpty(DisplayString))
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new MethodInvoker(delegate ()
                            {
                                this.Comments.Text = DisplayString;
                            }));
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(" exception while updating comments : " + ex.Message);
                }
            }
            else
            {
                try
                {
                    string displaypath = string.Empty;
                    // In compact mode, reached when any drag-and-drop or copy-paste flag is set,
                    // the total is updated without taking _lockObject_size.
                    CurrentBackedUpSize = CurrentBackedUpSize + currentSize;
                    string DisplayString1 = string.Empty;
                    string DisplayString2 = string.Empty;
                    // Whole seconds from the TimeSpan components. Fractions of a second are
                    // dropped, so any elapsed time under one second counts as zero and takes the
                    // "starting" branch.
                    long seconds = time.Seconds + time.Minutes * 60 + time.Hours * 3600 + time.Days * 24 * 3600;

                    // While in progress, the central drop-status element is collapsed and the
                    // smaller status labels carry the percentage.
                    if (CurrentBackedUpSize < TotalBackupSetSize && seconds != 0)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                        new MethodInvoker(delegate ()
                        {
                            CenterDropStatus.Visibility = Visibility.Collapsed;
                        }));

                        double avgRate = CurrentBackedUpSize / seconds;

                        if (prevbackupPath == string.Empty || prevbackupPath.Trim() != path.Trim())
                        {
                            prevbackupPath = path.Trim();

                        }
                        // Only the file name after the last backslash is shown. A path with no
                        // backslash gives LastIndexOf -1, so the whole string is kept.
                        displaypath = path.Substring(path.LastIndexOf('\\') + 1);
                        rate = CurrentBackedUpSize * 100 / TotalBackupSetSize;

                        string strCurrentSize = ConvertSize(CurrentBackedUpSize, TotalBackupSetSize);
                        // The two checks are independent. If both a drag-and-drop flag and a
                        // copy-paste flag are set, the copy-paste text wins because it is assigned
                        // second.
                        if (App.dragAndDrop == true || App.H2VdragAndDrop == true)
                        {
                            DisplayString1 = ObbeZa.Properties.strings.Text_Transferringfile_s + "  - " + rate + "%";
                        }
                        if (App.CopyAndPaste == true || App.H2VCopyAndPaste == true)
                        {
                            DisplayString1 = ObbeZa.Properties.strings.Text_Copying + " - " + rate + "%";
                        }
                        DisplayString2 = displaypath;
                    }
                    else
                    {
                        // Zero whole seconds: the drop-status element is shown with a starting
                        // message. displaypath is still empty here, so the file label is cleared.
                        if (seconds == 0)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                            new MethodInvoker(delegate ()
                            {
                                CenterDropStatus.Visibility = Visibility.Visible;
                            }));
                            if (App.dragAndDrop == true || App.H2VdragAndDrop == true)
                            {
                                DisplayString1 = ObbeZa.Properties.strings.Text_Transferringfile_s + "...";
                            }
                            else if (App.CopyAndPaste == true || App.H2VCopyAndPaste == true)
                            {
                                DisplayString1 = ObbeZa.Properties.strings.String_Transferringfiles + "......";
                            }
                        }
                        else
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                            new MethodInvoker(delegate ()
                            {
                                CenterDropStatus.Visibility = Visibility.Visible;
                            }));

                            string strCurrentSize = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);

                            // Completion for drag-and-drop. This is reached when the total meets
                            // TotalBackupSetSize.
                            if (App.dragAndDrop == true || App.H2VdragAndDrop == true)
                            {
                                long remainingTime = 1;
                                if (remainingTime > 0)
                                {
                                    rate = 100;

                                    string strTimeRemaining = ConvertTime(remainingTime);
                                    string strcurrentsize = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);

                                    DisplayString1 = ObbeZa.Properties.strings.String_Transferring + "….." + rate + "%     " + ObbeZa.Properties.strings.Text_Size + ":" + strCurrentSize + Environment.NewLine + ObbeZa.Properties.strings.Text_Filepath + " : " + path + Environment.NewLine + ObbeZa.Properties.strings.Text_Timeremaining + ": " + strTimeRemaining + " " + ObbeZa.Properties.strings.Text_remaining;
                                    // The callback receives rate 100, the total size text joined
                                    // directly to the one-second remainder with no separator, and
                                    // slot 0.
                                    if (callback != null)
                                    {
                                        callback(path, rate, strcurrentsize  + strTimeRemaining, 0);
                                    }
                                }
                                // This replaces the longer text assembled above, so the panel
                                // shows only this short label. displaypath is still empty on this
                                // path, so the file label is cleared.
                                DisplayString1 = ObbeZa.Properties.strings.String_Transferring + "...";
                                DisplayString2 = displaypath;
                                RPCFTLog.WriteLogFile("Drag and Drop Transfer Finished");
                            }
                            else if (App.CopyAndPaste == true || App.H2VCopyAndPaste == true)
                            {
                                // Completion for copy-paste. It follows the same pattern as
                                // drag-and-drop but makes no callback and writes no log line.
                                long remainingTime = 1;
                                if (remainingTime > 0)
                                {
                                    rate = 100;

                                    string strTimeRemaining = ConvertTime(remainingTime);
                                    ConvertSize(TotalBackupSetSize, TotalBackupSetSize);

                                    DisplayString1 = ObbeZa.Properties.strings.Text_Copying + " - " + rate + "%     " + ObbeZa.Properties.strings.Text_Size + ":" + strCurrentSize + Environment.NewLine + ObbeZa.Properties.strings.Text_Filepath + " : " + path + Environment.NewLine + ObbeZa.Properties.strings.Text_Timeremaining + ": " + strTimeRemaining;
                                }
                                // As on the drag-and-drop path, this overwrites the detailed text
                                // built just above.
                                DisplayString1 = ObbeZa.Properties.strings.Text_Copying + "...";
                                DisplayString2 = displaypath;
                            }
                        }

                    }
                    try
                    {
                        // The same text goes into both the central and the smaller progress label.
                        // The file label gets DisplayString2, which is empty unless the
                        // in-progress branch set it.
                        if (!string.IsNullOrEmpty(DisplayString1))
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                            new MethodInvoker(delegate ()
                            {

                                this.DnDCenterProgress.Text = DisplayString1;
                                this.DnDProgress.Text = DisplayString1;
                                this.DnDFile.Text = DisplayString2;
                            }));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception Exp)
                {
                    RPCFTLog.WriteLogFile("Exception updating comments: error " + Exp.ToString());
                }
            }
        }


        /// <summary>
        /// Runs a modal native progress dialog and refreshes it once a second from values in
        /// RPCSettings.ini. Another part of the program must keep writing those values. The loop
        /// ends when the CurrentFileTransferRate value parses above 100, or when the user cancels
        /// and confirms. The path argument is replaced at once by the INI's ProgressFilePath.
        /// </summary>
        private void ShowFileCopyRate(string path)
        {
            try
            {
                // The INI file is read again on every pass of the loop. The ProgressFilePath,
                // FTProgress and CurrentFileTransferRate keys are all under the "General Settings"
                // section.
                IniFile myIni = new IniFile("RPCSettings.ini");
                path = myIni.Read("ProgressFilePath", "General Settings");
                pd = new NativeProgressDialog();

                pd.Title = ObbeZa.Properties.strings.Text_Filetransferinprogress;
                pd.CancelMessage = ObbeZa.Properties.strings.String_Pleasewaitwhiletheoperationiscancelled;
                pd.Maximum = 100;
                string percentage = string.Empty;
                // Line1 shows only the last path segment. A trailing backslash is trimmed first,
                // so a folder path still yields the folder name.
                string strPath = path.ToString().TrimEnd('\\');
                int positionBackSlash = strPath.LastIndexOf('\\');
                string strTrimmedPath = strPath.Substring(positionBackSlash + 1);
                pd.Line1 = ObbeZa.Properties.strings.String_copyfile + "  " + strTrimmedPath;
                string pdLine2Text = string.Empty;
                string copyfrompath = RPCConstants.RightSourcePath;

                // Source paths longer than 100 characters are cut to their first 90 characters
                // plus "...". Inside the loop, App.CurrentPath is cut to 95 characters with no
                // ellipsis.
                if (copyfrompath.ToString().Length > 100)
                {
                    pdLine2Text = copyfrompath.Substring(0, 90) + "...";
                }
                else
                {
                    pdLine2Text = copyfrompath;
                }

                pd.Line2 = pdLine2Text;
                pd.Line3 = myIni.Read("FTProgress", "General Settings");
                int value = 0;

                // This overload takes the dialog flags Modal, NoTime and Normal. The polling loop
                // below runs on the same thread after this call.
                pd.ShowDialog(NativeProgressDialog.PROGDLG.Modal, NativeProgressDialog.PROGDLG.NoTime, NativeProgressDialog.PROGDLG.Normal);
                // The loop runs while value <= 100, so a reported 100 keeps polling. value stays
                // at its last reading whenever the INI entry is empty.
                while (value <= 100)
                {
                    System.Threading.Thread.Sleep(1000);

                    string strrate = myIni.Read("CurrentFileTransferRate",
                        "General Settings");
                    path = myIni.Read("ProgressFilePath", "General Settings");
                    string rate = myIni.Read("FTProgress", "General Settings");

                    RPCFTLog.WriteLogFile("strrate" + strrate.ToString() + "CurrentPath [" + App.CurrentPath.ToString() + "]");
                    if (!string.IsNullOrEmpty(strrate))
                    {
                        // Convert.ToInt32 throws on non-numeric text. That exception escapes the
                        // loop and is logged by the outer catch, which ends the polling.
                        value = Convert.ToInt32(strrate);
                    }
                    strPath = path.ToString().TrimEnd('\\');
                    positionBackSlash = strPath.LastIndexOf('\\');
                    strTrimmedPath = strPath.Substring(positionBackSlash + 1);
                    pd.Line1 = ObbeZa.Properties.strings.String_copyfile + "  " + strTrimmedPath;
                    string locpath = string.Empty;
                    if (App.CurrentPath.ToString().Length > 100)
                    {
                        locpath = App.CurrentPath.Substring(0, 95);
                    }
                    else
                    {
                        locpath = App.CurrentPath;
                    }
                    pd.Line2 = locpath;
                    pd.Line3 = rate;
                    pd.Value = Convert.ToUInt32(value);

                    // A cancel request is not final. The user must confirm in a message box before
                    // anything is sent to the remote side.
                    if (pd.HasUserCancelled)
                    {
                        RPCFTLog.WriteLogFile("User cancelled Operation");
                        bool bCancel = false;
                        
                        // Invoke is synchronous, so bCancel, set on the UI thread, is visible when
                        // it is checked after this call returns.
                        this.Dispatcher.Invoke((Action)(() => 
                        {
                            System.Windows.Window owner=null;
                            // The message box is given no owner window when the drag-and-drop or
                            // copy-paste flags are set. Note that App.H2VdragAndDrop is not part
                            // of this check.
                            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                            {
                                owner = this;
                            }
                            if (CommonUtilityFunctions.ShowMsgBox(owner, ObbeZa.Properties.strings.Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer, 3, "RemotePC"))
                            {

                                bCancel = true;

                                // Confirming the cancel makes the folder panels and refresh
                                // controls clickable again.
                                this.LeftTopPanel.IsHitTestVisible = true;
                                this.RightTopPanel.IsHitTestVisible = true;
                                this.LocalRefresh.IsHitTestVisible = true;
                                this.RemoteRefresh.IsHitTestVisible = true;
                                this.RightFolderListing.IsHitTestVisible = true;
                                this.LeftFolderListing.IsHitTestVisible = true;

                                RPCFTLog.WriteLogFile("FileTransfer aborted by user");
                                // Host-to-viewer cancel: an abort byte of value 45 goes out over
                                // every channel that applies.
                                if (HostToViewer == true)
                                {
                                    // The first send, through the SocketCommunication singleton,
                                    // happens only when VersionCheckForAckFix returns a
                                    // non-negative value.
                                    if (VersionCheckForAckFix() >= 0)
                                    {
                                        byte[] arrbyte = new byte[1];
                                        arrbyte[0] = Convert.ToByte(45);
                                        SocketCommunication.GetInstance.Send(arrbyte, 1, 0);
                                    }
                                    // Connection types 1 and 3 use the LAN second socket, and
                                    // types 2 and 4 use the web socket. If the channel is no
                                    // longer connected, the host-to-viewer thread is aborted
                                    // instead, and the transfer state is reset.
                                    if (App.connType == 1 || App.connType == 3)
                                    {
                                        if (this.LANSecondSocket != null)
                                        {
                                            //construct send request message
                                            if (this.LANSecondSocket.Connected)
                                            {
                                                App.H2VStop = true;
                                                byte[] bufMessage = new byte[1];
                                                bufMessage[0] = 45;

                                                this.LANSecondSocket.Send(bufMessage, bufMessage.Length, SocketFlags.None);
                                                RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                                            }
                                            else if (this.HostToViewerThread != null && this.HostToViewerThread.IsAlive)
                                            {
                                                // Thread.Abort stops the receiving thread in place.
                                                // UpdateButtonVisibility then clears the direction
                                                // flags and byte totals so a new transfer starts
                                                // from zero.
                                                this.HostToViewerThread.Abort();
                                                UpdateButtonVisibility();
                                            }
                                        }
                                    }
                                    else if (App.connType == 2 || App.connType == 4)
                                    {
                                        // Over the web socket, the abort value is sent as the
                                        // decimal text "45" rather than as a raw byte.
                                        if (this.webSock != null)
                                        {
                                            if (this.webSock.isConnected)
                                            {
                                                App.H2VStop = true;
                                                webSock.SendData(Convert.ToString(45));
                                                RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                                            }
                                            else if (HostToViewerThread != null && HostToViewerThread.IsAlive)
                                            {
                                                HostToViewerThread.Abort();
                                                UpdateButtonVisibility();
                                            }
                                        }
                                        RPCFTLog.WriteLogFile("websock connection");
                                    }

                                }
                                else if (ViewerToHost == true)
                                {
                                    // Viewer-to-host cancel sets App.stopFT before sending the
                                    // abort value, so the sending side can see the flag.
                                    RPCFTLog.WriteLogFile("V2H FileTransfer aborted by user");
                                    App.stopFT = true;
                                    if (App.connType == 1 || App.connType == 3)
                                    {
                                        if (this.LANSecondSocket != null && this.LANSecondSocket.Connected)
                                        {
                                            byte[] bufMessage = new byte[1];
                                            bufMessage[0] = 45;
                                            this.LANSecondSocket.Send(bufMessage, bufMessage.Length, SocketFlags.None);
                                            RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                                        }
                                    }
                                    else if (App.connType == 2 || App.connType == 4)
                                    {
                                        if (this.webSock != null && webSock.isConnected)
                                        {
                                            webSock.SendData(Convert.ToString(45));
                                            RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                                        }
                                    }
                                    // The transfer worker is aborted only if the main
                                    // SocketCommunication link reports it is disconnected.
                                    // Otherwise the remote side is expected to act on the abort
                                    // value.
                                    if (!SocketCommunication.GetInstance.CheckIfConnected())
                                    {
                                        if (ft != null)
                                        {
                                            ft.AbortThread();
                                            UpdateButtonVisibility();
                                        }
                                    }
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("UNKNOWN Stop.");
                                }
                            }
                        }));

                        // bProgressDailog is cleared, and the dialog closed, only on a confirmed
                        // cancel.
                        if (bCancel == true)
                        {

                            bProgressDailog = false;
                            pd.CloseDialog();
                            break;
                        }
                    }


                }
            }
            catch (Exception FTException)
            {
                RPCFTLog.WriteLogFile("Exception @ ShowFileCopyRate" + FTException.ToString());
            }
        }


        /// <summary>
        /// Added to send Error Message while copy
        /// </summary>
        /// <param name="strErrorMsg"></param>
        public void UpdateDnDnCnPErrorMessage(string strErrorMsg)
        {
            // Shows a copy or drag-and-drop error in the central label and clears the other two
            // labels. It hides the drop-status element first, in a separate blocking dispatcher
            // call.
            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
            new MethodInvoker(delegate ()
            {
                CenterDropStatus.Visibility = Visibility.Collapsed;

            }));
            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
            new MethodInvoker(delegate ()
            {
                this.DnDCenterProgress.Text = strErrorMsg;
                this.DnDProgress.Text = string.Empty;
                this.DnDFile.Text = string.Empty;
            }));
        }

        /// <summary>
        /// Shows the finished message for drag-and-drop or copy-paste and then ends the process.
        /// The H2V flags select no message, so in that case the labels are left unchanged.
        /// </summary>
        public void EndOfDragAndDrop()
        {
            this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                        new MethodInvoker(delegate ()
                        {
                            CenterDropStatus.Visibility = Visibility.Visible;
                        }));

            string strCurrentSize = ConvertSize(TotalBackupSetSize, TotalBackupSetSize);
            string DisplayString1 = String.Empty;

            if (App.dragAndDrop == true)
            {
                DisplayString1 = ObbeZa.Properties.strings.Text_DragandDropTransferFinished;
            }
            else if (App.CopyAndPaste == true)
            {
                DisplayString1 = ObbeZa.Properties.strings.Text_CopyTransferFinished;
            }
            string DisplayString2 = "";
            RPCFTLog.WriteLogFile("Drag N Drop File(s) Transferred");

            // A one-shot timer that calls TimerCloseAfterDragAndDrop after 5000 ms.
            // Timeout.Infinite means it does not repeat.
            System.Threading.Timer timer = new System.Threading.Timer(TimerCloseAfterDragAndDrop, null, 5000, Timeout.Infinite);

            try
            {
                if (!string.IsNullOrEmpty(DisplayString1))
                {
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind,
                    new MethodInvoker(delegate ()
                    {

                        this.DnDCenterProgress.Text = DisplayString1;
                        this.DnDProgress.Text = DisplayString1;
                        this.DnDFile.Text = DisplayString2;
                    }));
                }
            }
            catch (Exception)
            {
            }
            // Environment.Exit runs right after the labels are set and ends the process with exit
            // code 1. Any exception from these calls is ignored.
            try
            {
                Environment.Exit(1);
                System.Windows.Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the direction flags and the size and count totals after a transfer, on the UI
        /// thread. It re-enables the viewer-to-host control, where UpdateButtonVisibility
        /// re-enables the host-to-viewer one.
        /// </summary>
        public void UpdateButtonVisibilityv()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate ()
                    {
                        this.viewerToHost.IsEnabled = true;
                        HostToViewer = false;
                        ViewerToHost = false;
                        TotalBackupSetSize = 0;
                        TotalBackupFileCount = 0;
                        CurrentBackedUpSize = 0;
                        this.RemoteFolderUp.IsHitTestVisible = true;
                    }));
        }


        /// <summary>
        /// Called after a host-to-viewer abort. Zeroing the totals keeps UpdateComment's percentage
        /// and remaining-time figures from carrying over into the next transfer.
        /// </summary>
        public void UpdateButtonVisibility()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate ()
                    {
                        this.hostToViewer.IsEnabled = true;
                        HostToViewer = false;
                        ViewerToHost = false;
                        TotalBackupSetSize = 0;
                        TotalBackupFileCount = 0;
                        CurrentBackedUpSize = 0;
                        this.RemoteFolderUp.IsHitTestVisible = true;
                    }));
        }

        /// <summary>
        /// Re-enables only the host-to-viewer control. It leaves the flags and totals alone.
        /// </summary>
        public void UpdateButtonVisibilityForV2H()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate ()
                    {
                        this.hostToViewer.IsEnabled = true;
                    }));
        }

        /// <summary>
        /// Formats a number of seconds with the localized unit words. Under one hour the result
        /// shows minutes and seconds. From one hour up, it shows hours and minutes, and the seconds
        /// are dropped.
        /// </summary>
        public string ConvertTime(long timeValue)
        {
            string result = String.Empty;
            if (timeValue < 60)
            {
                result = timeValue.ToString() + " "+ ObbeZa.Properties.strings.String_Seconds;
            }
            else
            {
                // Example: 125 gives 5 seconds over, and 2 minutes. 3725 gives 5 seconds, then 62
                // minutes, then 2 minutes and 1 hour, so the result shows 1 hour 2 minutes.
                long seconds = timeValue % 60;
                timeValue = timeValue / 60;
                if (timeValue < 60)
                {
                    result = timeValue.ToString() + " " + ObbeZa.Properties.strings.String_Minutes + " "
                                        + seconds.ToString() + " " + ObbeZa.Properties.strings.String_Seconds;
                }
                else
                {
                    long minutes = timeValue % 60;
                    timeValue = timeValue / 60;

                    result = timeValue.ToString() + " " + ObbeZa.Properties.strings.String_Hours + " "
                        + minutes.ToString() + " " + ObbeZa.Properties.strings.String_Minutes;
                }
            }
            return result;
        }

        //Convert Size
        public string ConvertSize(long currentSize, long originalSize)
        {
            // Builds an "X unit out of Y unit." string. It returns an empty string when either
            // size is 0 or when currentSize exceeds originalSize.
            string result = String.Empty;

            StringBuilder customValue = new StringBuilder();
            CultureInfo sizeCulture = CultureInfo.CurrentCulture;

            // Each step divides by 1024 and rounds to two places, and the next unit is computed
            // from that rounded value. decimal.ToString uses the current culture, so the decimal
            // separator can be a comma.
            if (currentSize != 0 && originalSize != 0 && currentSize <= originalSize)
            {
                //Compute Current Size
                long curSize = currentSize;
                if (curSize < 1024)
                {
                    customValue.Append(curSize.ToString() + " "+ ObbeZa.Properties.strings.String_Boutof+" ");
                }
                else
                {
                    decimal processingSize = System.Convert.ToDecimal(curSize);
                    // Example: 1536 bytes becomes 1.5, which is below 1024, so it is shown with
                    // the localized KB-out-of text.
                    processingSize = Math.Round((processingSize / 1024), 2);

                    if (processingSize < 1024)
                    {
                        customValue.Append(processingSize.ToString() + " " + ObbeZa.Properties.strings.String_KBoutof + " ");
                    }
                    else
                    {
                        processingSize = Math.Round(((processingSize / 1024)), 2);

                        if (processingSize < 1024)
                        {
                            customValue.Append(processingSize.ToString() + " " + ObbeZa.Properties.strings.String_MBoutof + " ");
                        }
                        else
                        {
                            processingSize = Math.Round(((processingSize / 1024)), 2);
                            customValue.Append(processingSize.ToString() + " " + ObbeZa.Properties.strings.String_GBoutof + " ");
                        }
                    }
                }

                //Compute Original Size
                long ogSize = originalSize;
                // The total uses fixed "B.", "KB.", "MB." and "GB." suffixes rather than the
                // localized strings used for the current part. Example: 2097152 becomes 2048 KB
                // and then 2 MB, giving "2 MB.".
                if (ogSize < 1024)
                {
                    customValue.Append(ogSize.ToString() + " B.");
                }
                else
                {
                    decimal processingSize = System.Convert.ToDecimal(ogSize);
                    processingSize = Math.Round((processingSize / 1024), 2);

                    if (processingSize < 1024)
                    {
                        customValue.Append(processingSize.ToString() + " KB.");
                    }
                    else
                    {
                        processingSize = Math.Round(((processingSize / 1024)), 2);

                        if (processingSize < 1024)
                        {
                            customValue.Append(processingSize.ToString() + " MB.");
                        }
                        else
                        {
                            processingSize = Math.Round(((processingSize / 1024)), 2);
                            customValue.Append(processingSize.ToString() + " GB.");
                        }
                    }
                }
            }

            return customValue.ToString();
        }

        /// <summary>
        /// Turns a byte count given as text into a size string with two-decimal rounding. Each unit
        /// step is a division by VER_SUITE_BLADE. A null or empty input returns an empty string.
        /// </summary>
        public static string SizeConvertor(string value)
        {
            string result = string.Empty;
            if (value != null && !string.IsNullOrEmpty(value))
            {
                // Convert.ToDecimal throws on non-numeric text, and there is no catch here.
                decimal numberOfBytes = Convert.ToDecimal(value);
                if (numberOfBytes == 0)
                {
                    // Zero is reported as "0 KB", not in bytes.
                    result = "0 KB";
                }
                else if (numberOfBytes < VER_SUITE_BLADE)
                {
                    result = Math.Round(numberOfBytes, 2) + " bytes";
                }
                else if (numberOfBytes / VER_SUITE_BLADE < (VER_SUITE_BLADE - 1))
                {
                    // The move to a larger unit happens when the scaled value reaches
                    // VER_SUITE_BLADE - 1, not VER_SUITE_BLADE itself.
                    result = Math.Round(numberOfBytes / VER_SUITE_BLADE, 2) + " KB";
                }
                else if (numberOfBytes / (VER_SUITE_BLADE * VER_SUITE_BLADE) < (VER_SUITE_BLADE - 1))
                {
                    result = Math.Round(numberOfBytes / VER_SUITE_BLADE / VER_SUITE_BLADE, 2) + " MB";
                }
                else
                {
                    result = Math.Round(numberOfBytes / (VER_SUITE_BLADE * VER_SUITE_BLADE * VER_SUITE_BLADE), 2) + " GB";
                }
            }
            return result;
        }

        /// <summary>
        /// The initiator's handshake. It first runs the host-key exchange, then sends a one-byte
        /// marker and a 4-byte protocol value, and reads the host's 4-byte protocol reply. The
        /// order of sends and receives must match the host's.
        /// </summary>
        private bool Authentication()
        {
            bool status = true;

            // The handshake continues whatever HostKeyAuthentication returns. Its result is the
            // return value unless the host replies 0.
            status=HostKeyAuthentication(status);
            // The single marker byte 0xDF comes before the protocol value in the stream.
            byte[] arrbyte = new byte[1];
            arrbyte[0] = 0xDF;
            SocketCommunication.GetInstance.Send(arrbyte, 1, 0);
            int viewerProtocolVal = 1;

            //Send the protocol value
            SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(viewerProtocolVal), 4, 0);
            RPCFTLog.WriteLogFile("FT-Initiator : Authentication : Viewer Protocol Value [" + viewerProtocolVal + "]");

            byte[] hostProtocol = new byte[4];
            // This call waits for exactly 4 bytes, which BitConverter decodes in the machine's
            // byte order, the same order used for the value sent above.
            SocketCommunication.GetInstance.Receive(ref hostProtocol, 4, 0, 0);
            int remoteVal = BitConverter.ToInt32(hostProtocol, 0);
            RPCFTLog.WriteLogFile("FT-Initiator : Authentication : Host Protocol Value : " + remoteVal);

            //If Host != Viewer Protocol
            if (remoteVal == 0)
            {
                // A reply of 0 marks the handshake as failed. The error is shown on the UI thread,
                // and the process is shut down and killed there.
                App.AuthFailed = true;

                RPCFTLog.WriteLogFile("Protocol Mismatch");

                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate ()
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, ObbeZa.Properties.strings.Message_AnerroroccurredTryagain, 1, "RemotePC");
                        Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    }));
                status = false;
            }
            else if (remoteVal == 2 || remoteVal == 4)
            {
                // Replies 2 and 4 both set App.ISHostMAC. Only reply 2 also turns off
                // App.CheckForInsufficientSpace. Any other non-zero reply counts as a plain match.
                if (remoteVal == 2)
                {
                    App.CheckForInsufficientSpace = false;
                }
                App.ISHostMAC = true;
                RPCFTLog.WriteLogFile("MAC Host");
                RPCFTLog.WriteLogFile("FT-Initiator : Protocol Matched");
            }
            else
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Protocol Matched");
            }

            return status;
        }

        /// <summary>
        /// Waits for the host's 4-byte answer to an access request. An answer of 0 grants access
        /// and reveals the transfer UI. Any other value denies it. IsWaiting is set to true in both
        /// cases.
        /// </summary>
        public void commandforallowdeny()
        {
            byte[] RespForAnyCommand = new byte[4];

            SocketCommunication.GetInstance.Receive(ref RespForAnyCommand, 4, 0, 0);
            int resp = System.BitConverter.ToInt32(RespForAnyCommand, 0);
            // When access is granted, the flags are set inside the UI-thread call together with
            // the visual changes. When it is denied, they are set directly on the calling thread.
            if (resp == 0)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate ()
                    {
                        this.ConnectingGrid.Visibility = Visibility.Collapsed;
                        this.NormalFT.Opacity = 1.0;
                        this.FTGrid.Opacity = 1.0;
                        this.IsAllowedUser = true;
                        this.IsWaiting = true;
                    }));
            }
            else
            {
                RPCFTLog.WriteLogFile("Deny");
                this.IsAllowedUser = false;
                this.IsWaiting = true;
            }
        }

        #region Misc tasks

        /// <summary>
        /// Returns the description Base64-encoded as UTF-8 when IsSpecialCharacter flags it, and
        /// otherwise unchanged. "Office PC" passes through as it is, while "Büro" is encoded.
        /// </summary>
        public static string ConvertToBase64(string HostDes)
        {
            if (IsSpecialCharacter(HostDes))
            {
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(HostDes));
            }
            else
                return HostDes;
        }
        /// <summary>
        /// The same idea as ConvertToBase64, but the test is IsSpecialCharacterForPK, which allows
        /// a much wider set of characters.
        /// </summary>
        public static string ConvertToBase64ForPK(string HostKey)
        {
            if (IsSpecialCharacterForPK(HostKey))
            {
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(HostKey));
            }
            else
                return HostKey;

        }
        /// <summary>
        /// Returns true when the key has a character outside the regex's allowed set, any
        /// OtherLetter or decomposable accented letter, or a "|" anywhere. An empty key returns
        /// false, because the loop never runs. A null key makes IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        public static bool IsSpecialCharacterForPK(string PK)
        {
            bool isSpecialandLetter = false;
            bool hasSpecialCharacter = false;

            // Inside the character class, "/" and most punctuation are allowed literally, and
            // "\\[\\]" admits square brackets. A single character outside the class makes IsMatch
            // fail.
            Regex regexItem = new Regex("^[a-zA-Z0-9-/!/@/#/$/%/^/&/*\"/(/)/{/}/;/'\\/:/'/<\\[\\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!regexItem.IsMatch(PK))
            {
                isSpecialandLetter = true;
            }
            // The conditions that cover the whole string (regex failure and "|") are checked on
            // every pass. The first pass therefore decides those cases, while the per-character
            // checks can trigger on any later character.
            foreach (char c in PK.ToCharArray())
            {
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter
                    || isSpecialandLetter || (IsLetterWithDiacritics(c))
                    || (PK.Contains("|")))
                {
                    hasSpecialCharacter = true;
                    break;
                }
                else
                {
                    hasSpecialCharacter = false;
                }
            }
            return hasSpecialCharacter;
        }

        /// <summary>
        /// Decomposes the character to Unicode Form D. The result is true when it splits into a
        /// letter followed only by non-spacing marks. For example, 'é' becomes 'e' plus a combining
        /// accent and gives true, while plain 'e' stays one character and gives false.
        /// </summary>
        static bool IsLetterWithDiacritics(char c)
        {
            const int COMBINING_DIACRITICAL_MARKS_RANGE_START = 768; // 0x0300
            const int COMBINING_DIACRITICAL_MARKS_RANGE_END = 879;   // 0x036F
            string bytes = c.ToString().Normalize(NormalizationForm.FormD);
            if (bytes.Length > 1 && char.IsLetter(bytes[0]) &&
                bytes.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark))
            { return true; }
            else { return false; };
        }

        /// <summary>
        /// Decides whether a host description needs Base64. Outside letters, digits, underscore,
        /// space, apostrophe and hyphen, it flags any OtherLetter or accented letter. It also flags
        /// any description that is exactly 8 characters long after trimming.
        /// </summary>
        static bool IsSpecialCharacter(string hostDes)
        {
            bool isSpecialandLetter = false;
            bool hasSpecialCharacter = false;

            // The + makes an empty string fail this match. An empty description still returns
            // false, because the loop below has no characters to examine.
            Regex regexItem = new Regex("^[a-zA-Z0-9_ '-]+$"); //character set for Host Description
            if (!regexItem.IsMatch(hostDes))
            {
                isSpecialandLetter = true;
            }
            foreach (char c in hostDes.ToCharArray())
            {
                // The length test is separate from the character tests. An all-ASCII 8-character
                // name such as "Laptop01" is flagged on its first character and then encoded.
                if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter
                    || isSpecialandLetter || (IsLetterWithDiacritics(c))
                    || (hostDes.Trim().Length == 8))
                {
                    hasSpecialCharacter = true;
                    break;
                }
                else
                {
                    hasSpecialCharacter = false;
                }
            }
            return hasSpecialCharacter;
        }

        #endregion
    }
}
