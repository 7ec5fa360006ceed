/*
 * Tracks a window's file transfers as progress rows and manages the UDP sockets that run beside
 * the web socket. A transfer request (MultipleSelectedJson) becomes a ProgressBarViewModel in
 * MultipleFTList. The row is either started at once with a channel number or queued in
 * MultipleTransferQue to wait. IsAnyChannelFree hands out channels 3, 5 and 7 by clearing shared
 * flags, UpdateMultipleTransferChannel sets them again, and GetIndexWithChannel maps a channel
 * back to its running row. For UDP, SendUDPLocalPairInfo makes a socket and sends its pair info as
 * protocol 137, StartUDPConnection takes the remote pair info and starts WaitForUdpConnection, and
 * that method polls until connected, hands the socket to SocketCommunication, sets per-connection
 * flags in App dictionaries and starts a keep-alive thread. The cancel and host-stop helpers
 * remove rows from the list and the queue and write a log line for each removal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Windows.Controls.Primitives;
using ObbeZa.Common;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO;
using zlib;
using System.Xml.XPath;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Linq;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Runtime.InteropServices;
using System.Web.Hosting;

namespace ObbeZa
{
    public partial class FileTransferMainUI : System.Windows.Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Builds one progress row from a transfer request. When bstarttransfer is true the row
        /// gets the channel, is marked running and is added to MultipleFTList. Otherwise the row is
        /// added and the request is also queued to wait for a channel. Both adds run through the
        /// application dispatcher's Invoke, so they happen on the UI thread even when this is
        /// called from a worker thread. Any exception is only logged, and if it is thrown before
        /// the add, no row appears.
        /// </summary>
        private void PopulateNewProgressBarViewModel(int channelnumber, MultipleSelectedJson sTransferMsg, int itansferindex,bool bstarttransfer)
        {
            ProgressBarViewModel SelectedProgressBarViewModel;

            try
            {
                SelectedProgressBarViewModel = new ProgressBarViewModel();
                SelectedProgressBarViewModel.TransferIndex = itansferindex;
                string DisplayName = string.Empty;

                // With one selected item the row shows that item's own name and folder flag. With
                // several, it shows a count summary, for example 2 folders and 3 files give "2
                // Folders, 3 Files". An empty list also takes the else branch with counts 0 and 0,
                // which gives an empty display name.
                if (sTransferMsg.SelectedInputList.Count == 1)
                {
                    DisplayName = sTransferMsg.SelectedInputList[0].DisplayName;
                    SelectedProgressBarViewModel.IsSingleSelectedItemFolder = sTransferMsg.SelectedInputList[0].isFolder;
                }
                else
                {
                    long nfolders = sTransferMsg.SelectedInputList.Where(x => x.isFolder == true).Count();
                    long nfiles = sTransferMsg.SelectedInputList.Where(x => x.isFolder == false).Count();
                    DisplayName = GetTransferInfoNameWithFolderAndFileCount(nfolders, nfiles);
                }

                SelectedProgressBarViewModel.ProgressBarDisplayFilePath = DisplayName;
                SelectedProgressBarViewModel.DisplayName = DisplayName;
                // Every new row starts in the awaiting status, including rows that are started at
                // once; the transfer itself changes the status later.
                SelectedProgressBarViewModel.ProgressBarDisplayStatus = ObbeZa.Properties.strings.String_Awaiting;
                SelectedProgressBarViewModel.NumberOfSelectedItems = sTransferMsg.SelectedInputList.Count;
                SelectedProgressBarViewModel.TransferType = sTransferMsg.TransferType;
                SelectedProgressBarViewModel.LocalPath = sTransferMsg.LeftPath;
                SelectedProgressBarViewModel.RemotePath = sTransferMsg.RightPath;

                // A dropped transfer logs a "Dropped" line and then the awaiting line below, so it
                // writes two log lines. A transfer type other than "v2h" or "h2v" logs neither
                // line.
                if (sTransferMsg.DragnDrop)
                {
                    if (sTransferMsg.TransferType == "v2h")
                    {
                        UpdateMultipleTransferLogsUI(DisplayName + " Dropped to remote computer");
                    }
                    else if (sTransferMsg.TransferType == "h2v")
                    {
                        UpdateMultipleTransferLogsUI(DisplayName + " Dropped from remote to local");
                    }
                }

                if (sTransferMsg.TransferType == "v2h")
                {
                    UpdateMultipleTransferLogsUI(DisplayName + " transfer of selected items from local to remote is in awaiting");
                }
                else if (sTransferMsg.TransferType == "h2v")
                {
                    UpdateMultipleTransferLogsUI(DisplayName + " transfer of selected items from remote to local is in awaiting");
                }

                if (bstarttransfer)
                {
                    // Only started rows get a channel here. Queued rows keep IsTransferGoingOn
                    // unset, and the cancel handler removes such rows directly without signalling
                    // any channel.
                    SelectedProgressBarViewModel.ChannelNumber = channelnumber;
                    SelectedProgressBarViewModel.IsTransferGoingOn = true;
                    SelectedProgressBarViewModel.ProgressBarCancelToolTip = "Cancel";

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        MultipleFTList.Add(SelectedProgressBarViewModel);
                        RPCFTLog.WriteLogFile("MultipleFTList : " + itansferindex.ToString());
                    });
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The row and the queued message are added inside the same dispatcher
                        // call, so a queued row never appears without its message.
                        MultipleFTList.Add(SelectedProgressBarViewModel);
                        MultipleTransferQue.GetInstance.AddMessage(sTransferMsg);
                        RPCFTLog.WriteLogFile("AddMessage : " + itansferindex.ToString());
                    });
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PopulateNewProgressBarViewModel : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a short summary of the counts and uses the singular form when a count is exactly
        /// 1. For example (1, 0) gives "1 Folder", (0, 1) gives "1 File" and (3, 1) gives "3
        /// Folders, 1 File". If both counts are zero or negative, the result is the empty string.
        /// </summary>
        private string GetTransferInfoNameWithFolderAndFileCount(long nfolders, long nfiles)
        {
            string strinfo = string.Empty;

            try
            {
                string strfolder = "Folders";
                string strfile = "Files";

                if (nfolders == 1)
                {
                    strfolder = "Folder";
                }
                if (nfiles == 1)
                {
                    strfile = "File";
                }

                if (nfolders > 0)
                {
                    if (nfiles > 0)
                    {
                        strinfo = nfolders.ToString() + " " + strfolder + ", " + nfiles.ToString() + " " + strfile;
                    }
                    else
                    {
                        strinfo = nfolders.ToString() + " " + strfolder;
                    }
                }
                else if(nfiles > 0)
                {
                    strinfo = nfiles.ToString() + " " + strfile;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetTransferInfoNameWithFolderAndFileCount : " + ex.ToString());
            }

            return strinfo;
        }

        /// <summary>
        /// Starts the worker thread for one transfer and stores it by transfer index in the
        /// dictionary for its direction. An existing entry with the same index is overwritten, not
        /// stopped. With multi-transfer support the row is first moved to the front of the list.
        /// Any transfer type other than "v2h" or "h2v" starts nothing.
        /// </summary>
        private void StartV2HOrH2VTransfer(int channelnumber, int con1, int con2, MultipleSelectedJson sTransferMsg, int itansferindex,bool bUDPtransfer)
        {
            try
            {
                if (App.bSupportMultipleFT)
                {
                    BringProgressBarToFirst(itansferindex);
                }

                if (sTransferMsg.TransferType == "v2h")
                {
                    // The lambda captures the parameters, so the thread uses the request's lists
                    // and paths as they are when it runs. The STA apartment is set before Start,
                    // because it cannot be changed after the thread starts.
                    ViewerTohostThreadDic[itansferindex] = new Thread(() => StartFTV2H(sTransferMsg.SelectedInputList, sTransferMsg.LeftPath, sTransferMsg.RightPath, itansferindex, channelnumber, con1, con2, bUDPtransfer));
                    ViewerTohostThreadDic[itansferindex].SetApartmentState(ApartmentState.STA);
                    ViewerTohostThreadDic[itansferindex].Start();
                }
                else if (sTransferMsg.TransferType == "h2v")
                {
                    HostToViewerThreadDic[itansferindex] = new Thread(() => StartFTH2V(sTransferMsg.SelectedInputList, sTransferMsg.LeftPath, sTransferMsg.RightPath, itansferindex, channelnumber, con1, con2, bUDPtransfer));
                    HostToViewerThreadDic[itansferindex].SetApartmentState(ApartmentState.STA);
                    HostToViewerThreadDic[itansferindex].Start();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartV2HOrH2VTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Picks the channel for a new transfer. Without multi-transfer support it always succeeds
        /// with channel 0 and changes no flag. Otherwise it claims the first free channel in the
        /// order 3, 5, 7 and marks it busy. For example, with channel 3 taken it returns 5. When
        /// all three are busy it returns false and leaves ichannelnumber unchanged. Each channel it
        /// claims stays busy until UpdateMultipleTransferChannel releases it.
        /// </summary>
        private bool IsAnyChannelFree(ref int ichannelnumber)
        {
            if (!App.bSupportMultipleFT)
            {
                ichannelnumber = 0;
                return true;
            }

            if (bIsChannel1Free)
            {
                ichannelnumber = 3;
                bIsChannel1Free = false;
                return true;
            }
            else if (bIsChannel2Free)
            {
                ichannelnumber = 5;
                bIsChannel2Free = false;
                return true;
            }
            else if (bIsChannel3Free)
            {
                ichannelnumber = 7;
                bIsChannel3Free = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the channel of the row with this transfer index. If no row has that index, it
        /// returns 0.
        /// </summary>
        public int GetChannelWithIndex(int index)
        {
            var pmodel = MultipleFTList.Where(x => x.TransferIndex == index)?.FirstOrDefault();
            if (pmodel != null)
            {
                return pmodel.ChannelNumber;
            }
            
            return 0;
        }

        /// <summary>
        /// Folds the even channels 4, 6 and 8 onto 3, 5 and 7, so either number of a pair resolves
        /// to the same transfer. Only rows that are still running are matched. If none match, it
        /// returns 0.
        /// </summary>
        public int GetIndexWithChannel(int channelnumber)
        {
            if(channelnumber == 4)
            {
                channelnumber = 3;
            }
            else if (channelnumber == 6)
            {
                channelnumber = 5;
            }
            else if (channelnumber == 8)
            {
                channelnumber = 7;
            }

            var pmodel = MultipleFTList.Where(x => x.ChannelNumber == channelnumber && x.IsTransferGoingOn).FirstOrDefault();
            if (pmodel != null)
            {
                return pmodel.TransferIndex;
            }

            return 0;
        }
        /// <summary>
        /// Releases a channel claimed by IsAnyChannelFree. Only 3, 5 and 7 change a flag; any other
        /// number, such as 0 in single-transfer mode, is only logged.
        /// </summary>
        private void UpdateMultipleTransferChannel(int channelnumber)
        {
            if (channelnumber == 3)
            {
                bIsChannel1Free = true;
            }
            else if (channelnumber == 5)
            {
                bIsChannel2Free = true;
            }
            else if (channelnumber == 7)
            {
                bIsChannel3Free = true;
            }

            RPCFTLog.WriteLogFile("UpdateMultipleTransferChannel channelnumber : " + channelnumber.ToString());
        }

        /// <summary>
        /// Handles the cancel button on a row, which it finds through the clicked element's
        /// DataContext. A running row is stopped only after the user confirms. A row that is not
        /// running is removed at once, with no prompt. In every case with a non-null row, the job
        /// count and time-left display are refreshed afterwards, even when the user answers No.
        /// </summary>
        private void ProgressBarCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgressBarViewModel pmodel = (ProgressBarViewModel)((sender as System.Windows.FrameworkElement)).DataContext;

                if (pmodel != null)
                {
                    RPCFTLog.WriteLogFile("Clicked on cancel index -> " + pmodel.TransferIndex.ToString() + ", channel : " + pmodel.ChannelNumber.ToString() + ", transfer : " + pmodel.IsTransferGoingOn.ToString());

                    if (pmodel.IsTransferGoingOn)
                    {
                        if (CommonUtilityFunctions.ShowMsgBox(this, ObbeZa.Properties.strings.Text_Doyouwanttocancelthefiletransfer, System.Windows.MessageBoxButton.YesNo, string.Format(ObbeZa.Properties.strings.CalvaBexHeader, ProductInfo.Name)))
                        {
                            RPCFTLog.WriteLogFile("Clicked on YES cancel index -> " + pmodel.TransferIndex.ToString() + ", channel : " + pmodel.ChannelNumber.ToString() + ", transfer : " + pmodel.IsTransferGoingOn.ToString());
                            // IsTransferGoingOn is checked again because the transfer may have
                            // finished while the dialog was open. In that case the row is removed
                            // directly instead of being signalled.
                            if (pmodel.IsTransferGoingOn)
                            {
                                // The event name joins the stop prefix, App.uniqueid and the row's
                                // channel. A row on channel 5 therefore sets an event whose name
                                // ends in "_5", and rows on other channels are not affected.
                                // Because the event is manual-reset, it stays set after Set. This
                                // path does not remove the row itself.
                                EventWaitHandle FileTransferStopWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + pmodel.ChannelNumber.ToString());
                                FileTransferStopWaitHandle.Set();
                            }
                            else
                            {
                                UpdateItemOnCanceled(pmodel);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Clicked on NO cancel index -> " + pmodel.TransferIndex.ToString() + ", channel : " + pmodel.ChannelNumber.ToString() + ", transfer : " + pmodel.IsTransferGoingOn.ToString());
                        }
                    }
                    else
                    {
                        UpdateItemOnCanceled(pmodel);
                    }

                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ProgressBarCancel_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes a row and its queued request. The job total is decreased and the log line is
        /// written while the row is still in MultipleFTList, so a lookup of the display name by
        /// index still finds it. The IsTransferCompleted flag chooses between "closed" and
        /// "cancelled" in that log line.
        /// </summary>
        private void UpdateItemOnCanceled(ProgressBarViewModel canceleditem)
        {
            RemovefromTotalNumberOfJobs(canceleditem.TransferIndex);
            UpdateMultipleTransferCancelLogsUI(canceleditem.TransferType, canceleditem.TransferIndex, canceleditem.IsTransferCompleted);
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                MultipleFTList.Remove(canceleditem);
            });
            
            MultipleTransferQue.GetInstance.RemoveMessage(canceleditem.TransferIndex);
        }

        /// <summary>
        /// Clicking a row makes it focusable, scrolls it into view and gives it keyboard focus.
        /// </summary>
        private void ProgressListStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var senderElement = sender as System.Windows.FrameworkElement;
                if (senderElement != null)
                {
                    senderElement.Focusable = true;
                    senderElement.BringIntoView();
                    senderElement.Focus();
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ProgressListStackPanel_MouseLeftButtonDown : " + ex.ToString());
            }
        }
        /// <summary>
        /// Scrolls the log box to the end each time its text changes, so the newest line stays
        /// visible.
        /// </summary>
        private void LogBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                LogBlock.ScrollToEnd();
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ LogBlock_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the hand cursor over a cancel image. Mouse.OverrideCursor applies to the whole
        /// application, so it is skipped while the window shows the wait cursor, to keep that
        /// cursor visible. Any exceptions are ignored.
        /// </summary>
        private void ProgressBarCancelImage_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Sets the override cursor back to the arrow when the pointer leaves, unless the window's
        /// wait cursor is showing.
        /// </summary>
        private void ProgressBarCancelImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            catch(Exception ex) 
            {
            
            }  
        }

        /// <summary>
        /// Switches between the queue and time-left grids, shown with multi-transfer support, and
        /// the comment panel, shown without it. BeginInvoke queues the change on the window's
        /// dispatcher, so the method returns before the visibility changes and can be called from
        /// any thread.
        /// </summary>
        private void CheckForMultipleFTGrid()
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(() =>
                {
                    if (App.bSupportMultipleFT)
                    {
                        MultipleFTQueGrid.Visibility = Visibility.Visible;
                        MultipleFTTimeLeftGrid.Visibility = Visibility.Visible;
                        CommentStack.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        MultipleFTQueGrid.Visibility = Visibility.Collapsed;
                        MultipleFTTimeLeftGrid.Visibility = Visibility.Collapsed;
                        CommentStack.Visibility= Visibility.Visible;
                    }
                }));
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckForMultipleFTGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs when the host stops transfers. It empties both the main queue and the wait queue
        /// and removes the row for each dequeued request. Null results are skipped. Rows whose
        /// requests are no longer in either queue are not touched here. In single-transfer mode it
        /// does nothing.
        /// </summary>
        private void HostStopTransferClearTransfers()
        {
            try
            {
                if (App.bSupportMultipleFT)
                {
                    while (MultipleTransferQue.GetInstance.IsQueContainsMsgs())
                    {
                        MultipleSelectedJson stransfermsg = MultipleTransferQue.GetInstance.DequeMessage();

                        if (stransfermsg != null)
                        {
                            RemoveHostStopItem(stransfermsg.tansferindex);
                        }
                    }

                    while (MultipleTransferQue.GetInstance.IsWaitQueContainsMsgs())
                    {
                        MultipleSelectedJson stransfermsg = MultipleTransferQue.GetInstance.DequeWaitMessage();

                        if (stransfermsg != null)
                        {
                            RemoveHostStopItem(stransfermsg.tansferindex);
                        }
                    }

                    UpdateMultipleTransferJobs();
                    UpdateMultipleTransferTimeLeft();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ HostStopTransferClearTransfers : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes the row with this index, if there is one, and adjusts the job total. It leaves
        /// the queue alone because the caller has already dequeued the message. Unlike
        /// UpdateItemOnCanceled, it logs after the row leaves the list, and the log always says
        /// "cancelled".
        /// </summary>
        private void RemoveHostStopItem(int itansferindex)
        {
            try
            {
                var StopProgressBarViewModel = MultipleFTList.Where(x => x.TransferIndex == itansferindex).FirstOrDefault();

                if (StopProgressBarViewModel != null)
                {
                    RemovefromTotalNumberOfJobs(StopProgressBarViewModel.TransferIndex);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        MultipleFTList.Remove(StopProgressBarViewModel);
                    });

                    UpdateMultipleTransferCancelLogsUI(StopProgressBarViewModel.TransferType, StopProgressBarViewModel.TransferIndex);
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RemoveHostStopItem : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the closing log line for a transfer. For example, "v2h" with IsTransferCompleted
        /// true gives "&lt;name&gt; set local to remote transfer closed". An unknown type gives
        /// only "cancelled" or "closed".
        /// </summary>
        private void UpdateMultipleTransferCancelLogsUI(string TransferType, int TransferIndex, bool IsTransferCompleted = false)
        {
            try
            {
                string sCancelLog = string.Empty;
                if (TransferType == "v2h")
                {
                    sCancelLog = GetMultipleTransferProgressItemDisplayName(TransferIndex) + " set local to remote transfer ";
                }
                else if (TransferType == "h2v")
                {
                    sCancelLog = GetMultipleTransferProgressItemDisplayName(TransferIndex) + " set remote to local transfer ";
                }
                if (IsTransferCompleted)
                {
                    sCancelLog += "closed";
                }
                else
                {
                    sCancelLog += "cancelled";
                }
                UpdateMultipleTransferLogsUI(sCancelLog);
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateMultipleTransferCancelLogsUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Begins the UDP setup. With multi-transfer support, the work goes to the ViewerMainClass
        /// at key 3, which is created once and reused. Without it, a fresh SendUDPLocalPairInfo
        /// thread replaces any running one. In both modes a new CheckUDPHostResponse watchdog
        /// thread replaces the previous one.
        /// </summary>
        private void StartSendUDPLocalPairInfoThread()
        {
            try
            {
                if (App.bSupportMultipleFT)
                {
                    int i3Key = 3;

                    if (!ViewerMainClassDic.ContainsKey(i3Key))
                    {
                        ViewerMainClassDic[i3Key] = new ViewerMainClass(this, i3Key);
                    }

                    ViewerMainClassDic[i3Key].StartSendUDPLocalPairInfoThread();
                }
                else
                {
                    if (SendUDPLocalPairInfoThread != null && SendUDPLocalPairInfoThread.IsAlive)
                    {
                        SendUDPLocalPairInfoThread.Abort();
                    }

                    SendUDPLocalPairInfoThread = new Thread(() => SendUDPLocalPairInfo());
                    SendUDPLocalPairInfoThread.SetApartmentState(ApartmentState.STA);
                    SendUDPLocalPairInfoThread.Start();
                }

                if (CheckUDPHostResponseThread != null && CheckUDPHostResponseThread.IsAlive)
                {
                    CheckUDPHostResponseThread.Abort();
                }

                CheckUDPHostResponseThread = new Thread(() => CheckUDPHostResponse());
                CheckUDPHostResponseThread.SetApartmentState(ApartmentState.STA);
                CheckUDPHostResponseThread.Start();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartSendUDPLocalPairInfoThread : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only connection types 2 and 4 send UDP pair info. For con 0 or con 1, the old socket in
        /// that slot is disposed and a new RPCUDPSocket is created, so each call produces fresh
        /// local pair info. That socket must stay in the field, because StartUDPConnection and
        /// WaitForUdpConnection later use it.
        /// </summary>
        private void SendUDPLocalPairInfo(int con = 0)
        {
            try
            {
                if (App.connType == 2 || App.connType == 4)
                {
                    string udppairinfo = string.Empty;

                    // udpsocket - con =0
                    // udpsocket2 - con =1
                    if (con == 0)
                    {
                        try
                        {
                            if (udpsocket != null)
                            {
                                udpsocket.Dispose();
                            }
                        }
                        catch (Exception ex) { }
                        udpsocket = new RPCUDPSocket();
                        udppairinfo = udpsocket.GetUDPPairInfo(false);
                    }
                    else if (con == 1)
                    {
                        try
                        {
                            if (udpsocket2 != null)
                            {
                                udpsocket2.Dispose();
                            }
                        }
                        catch (Exception ex) { }
                        udpsocket2 = new RPCUDPSocket(1);
                        udppairinfo = udpsocket2.GetUDPPairInfo(false);
                    }

                    RPCFTLog.WriteLogFileWSstring("local pair info " + con.ToString() + " : " + udppairinfo);

                    if (webSock != null)
                    {
                        WebSockDataString webdata = new WebSockDataString();
                        // Protocol 137 carries this side's pair info and the con it belongs to,
                        // serialized as JSON over the web socket. If webSock is null the send is
                        // only logged, and the new socket is never paired.
                        webdata.protocol = 137;
                        webdata.con = con;
                        webdata.information = udppairinfo;

                        string strwebdata = JsonConvert.SerializeObject(webdata);
                        webSock.SendData(strwebdata);

                        RPCFTLog.WriteLogFileWSstring("sent local pairinfo at SendUDPLocalPairInfo con : " + con.ToString());
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("websock is null at SendUDPLocalPairInfo");
                    }
                }
            }
            catch(Exception ex) 
            {
                RPCFTLog.WriteLogFile("E @ SendUDPLocalPairInfo ex : " + ex.ToString());
            }
        }

        /// <summary>
        /// Receives the remote pair info for a connection. For con 0 or 3, a non-empty value
        /// records that the host answered, and CheckUDPHostResponse reads that flag. For con 0 or 1
        /// the value is stored on the matching socket, which SendUDPLocalPairInfo must already have
        /// created. Any running waiter is aborted, and a new one starts only for non-empty info.
        /// Other con values are passed to an existing ViewerMainClass and are ignored otherwise.
        /// </summary>
        private void StartUDPConnection(string remotepairinfo, int con = 0)
        {
            try
            {
                RPCFTLog.WriteLogFileWSstring("Main remote pair info " + con.ToString() + " : " + remotepairinfo);

                if(con == 0 || con == 3)
                {
                    if (!string.IsNullOrEmpty(remotepairinfo))
                    {
                        bRecievedUDPResposnseFromHost = true;
                    }
                }

                if (con == 0)
                {
                    udpsocket.remotepairinfo = remotepairinfo;

                    try
                    {
                        if (ConnectUDPThread != null && ConnectUDPThread.IsAlive)
                        {
                            ConnectUDPThread.Abort();
                        }

                        if (!string.IsNullOrEmpty(remotepairinfo))
                        {
                            ConnectUDPThread = new Thread(() => WaitForUdpConnection());
                            ConnectUDPThread.SetApartmentState(ApartmentState.STA);
                            ConnectUDPThread.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ WaitForUdpConnection Start : " + ex.ToString());
                    }
                }
                else if(con == 1)
                {
                    udpsocket2.remotepairinfo = remotepairinfo;

                    try
                    {
                        if (ConnectUDPThread2 != null && ConnectUDPThread2.IsAlive)
                        {
                            ConnectUDPThread2.Abort();
                        }

                        if (!string.IsNullOrEmpty(remotepairinfo))
                        {
                            ConnectUDPThread2 = new Thread(() => WaitForUdpConnection(1));
                            ConnectUDPThread2.SetApartmentState(ApartmentState.STA);
                            ConnectUDPThread2.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ WaitForUdpConnection 2 Start : " + ex.ToString());
                    }
                }
                else
                {
                    if (ViewerMainClassDic.ContainsKey(con))
                    {
                        ViewerMainClassDic[con].StartUDPConnection(remotepairinfo);
                    }
                }
            }
            catch(Exception ex) 
            {
                RPCFTLog.WriteLogFile("E @ StartUDPConnection ex : " + ex.ToString());
            }
        }

        /// <summary>
        /// Connects one UDP socket and decides how live traffic moves onto it. The transfer index
        /// is always looked up for channel 0, whatever con is, so only a single-mode transfer is
        /// found. Each try increments the retry counter, starts the connect and sends protocol 139
        /// for this con. It then polls every 100 ms until the socket connects, reports failure, or
        /// reaches 650 polls, about 65 seconds.
        /// </summary>
        private void WaitForUdpConnection(int con = 0)
        {
            try
            {
                int iconkey = 0;
                int iTransferIndex = GetIndexWithChannel(iconkey);

                if (con == 0)
                {
                    updconnectionretry++;
                    udpsocket.ConnectToHostUDP();

                    WebSockDataString webdata3 = new WebSockDataString();
                    webdata3.protocol = 139;
                    webdata3.con = 0;

                    string strwebdata3 = JsonConvert.SerializeObject(webdata3);
                    webSock.SendData(strwebdata3);
                    RPCFTLog.WriteLogFile("sent 139 at WaitForUdpConnection : " + con.ToString());

                    int cnt = 0;

                    while (!udpsocket.IsConnected)
                    {
                        if (udpsocket.IsConnectionFailed)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect Failed at try : " + updconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }

                        Thread.Sleep(100);
                        cnt++;
                        if (cnt == 650)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect TimeOut at try : " + updconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }
                    }

                    // On success the retry counter is reset and the socket is handed to
                    // SocketCommunication. The session is marked as switched to UDP, and the
                    // session start time event is raised.
                    if (udpsocket.IsConnected)
                    {
                        RPCFTLog.WriteLogFile("UDP Connection Success");
                        updconnectionretry = 0;

                        //to send file
                        SocketCommunication.GetInstance.SetSocketObject(udpsocket);
                        bSessionSwitchedToUDP = true;
                        TriggerUpdateSessionStartTimeEvent();

                        App.IsEnableUdpConnectionDic[0] = true;

                        // When the host supports UDP reconnection and a transfer is running, the
                        // flag for that direction is set instead of IsUdpConnection, and
                        // SwichToUdpCheck consumes it once. Without that support, the UDP flag is
                        // set only when no transfer is running, so a running transfer is left on
                        // its current path.
                        if (VersionCheckForUDPReconnectionSupport())
                        {
                            if (GetViewerToHost(iTransferIndex))
                            {
                                App.V2HSwitchToUdpDic[0] = true;
                                RPCFTLog.WriteLogFile("0 -> V2HSwitchToUdp");
                            }
                            else if (GetHostToViewer(iTransferIndex))
                            {
                                App.H2VSwitchToUdpDic[0] = true;
                                RPCFTLog.WriteLogFile("0 -> H2VSwitchToUdp");
                            }
                            else
                            {
                                App.IsUdpConnectionDic[0] = true;
                                RPCFTLog.WriteLogFile("0 -> IsUdpConnection");
                            }
                        }
                        else
                        {
                            if (!GetViewerToHost(iTransferIndex) && !GetHostToViewer(iTransferIndex))
                            {
                                App.IsUdpConnectionDic[0] = true;
                            }
                        }

                        //UDP Socket free release donig dummy
                        App.IsUdpSocketFreeDic[0] = true;
                        if (UDPDummyThread != null && UDPDummyThread.IsAlive)
                        {
                            UDPDummyThread.Abort();
                        }

                        UDPDummyThread = new Thread(() => DummyThreadForUdpsocket());
                        UDPDummyThread.SetApartmentState(ApartmentState.STA);
                        UDPDummyThread.Start();
                        //UDP Socket free release donig dummy

                        #region dual udp socket
                        if (VersionCheckForUdpDualEngine())
                        {
                            // When the host supports a second socket, its pair info is sent only
                            // after the first socket connects. The reply comes back through
                            // StartUDPConnection with con 1.
                            RPCFTLog.WriteLogFile("Start Parallel UDP Socket");
                            SendUDPLocalPairInfo(1);
                        }
                        #endregion
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("UDP Connection Failed : " + updconnectionretry.ToString());

                        // The retry counter goes up on each try and is reset only on success. For
                        // example, a first failure leaves it at 1, which is below 5. The socket is
                        // then closed, this worker thread sleeps 60 seconds, and a new socket and
                        // pair exchange begin. After the fifth failure nothing more is tried.
                        if (updconnectionretry < 5)
                        {
                            udpsocket.CloseConnection();
                            Thread.Sleep(60000);
                            SendUDPLocalPairInfo();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("UDP Connection Failed after All Retries");
                        }
                    }
                }
                else if (con == 1)
                {
                    // Mirrors the con 0 path for the second socket, using udpsocket2, its own
                    // retry counter and index 1 of each App dictionary. It does not mark the
                    // session as switched, raise the start time event or open another socket.
                    updsecondconnectionretry++;
                    udpsocket2.ConnectToHostUDP();

                    WebSockDataString webdata3 = new WebSockDataString();
                    webdata3.protocol = 139;
                    webdata3.con = 1;

                    string strwebdata3 = JsonConvert.SerializeObject(webdata3);
                    webSock.SendData(strwebdata3);
                    RPCFTLog.WriteLogFile("sent 139 at WaitForUdpConnection : " + con.ToString());

                    int cnt = 0;

                    while (!udpsocket2.IsConnected)
                    {
                        if (udpsocket2.IsConnectionFailed)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect Failed at try : " + updsecondconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }

                        Thread.Sleep(100);
                        cnt++;
                        if (cnt == 650)
                        {
                            RPCFTLog.WriteLogFile("Udp Connect TimeOut at try : " + updsecondconnectionretry.ToString() + ", con : " + con.ToString());
                            break;
                        }
                    }

                    if (udpsocket2.IsConnected)
                    {
                        RPCFTLog.WriteLogFile("UDP Connection 2 Success");
                        updsecondconnectionretry = 0;

                        //to send file
                        SocketCommunication.GetInstance.SetSocketSecondObject(udpsocket2);

                        // The Dual direction checks decide, for the second socket, whether a
                        // running transfer gets a switch flag or the plain UDP flag is set.
                        App.IsEnableUdpConnectionDic[1] = true;

                        if (VersionCheckForUDPReconnectionSupport())
                        {
                            if (GetViewerToHostDual(iTransferIndex))
                            {
                                App.V2HSwitchToUdpDic[1] = true;
                                RPCFTLog.WriteLogFile("1 -> V2HSwitchToUdp");
                            }
                            else if (GetHostToViewerDual(iTransferIndex))
                            {
                                App.H2VSwitchToUdpDic[1] = true;
                                RPCFTLog.WriteLogFile("1 -> H2VSwitchToUdp");
                            }
                            else
                            {
                                App.IsUdpConnectionDic[1] = true;
                                RPCFTLog.WriteLogFile("1 -> IsUdpConnection");
                            }
                        }
                        else
                        {
                            if(!GetViewerToHostDual(iTransferIndex) && !GetHostToViewerDual(iTransferIndex))
                            {
                                App.IsUdpConnectionDic[1] = true;
                            }
                        }

                        //UDP Socket free release doing dummy
                        App.IsUdpSocketFreeDic[1] = true;

                        if (UDPDummyThread2 != null && UDPDummyThread2.IsAlive)
                        {
                            UDPDummyThread2.Abort();
                        }

                        // The keep-alive thread receives con so that it checks and sends on the
                        // second socket, not the first.
                        UDPDummyThread2 = new Thread(() => DummyThreadForUdpsocket(con));
                        UDPDummyThread2.SetApartmentState(ApartmentState.STA);
                        UDPDummyThread2.Start();
                        //UDP Socket free release donig dummy
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("UDP Connection 2 Failed : " + updsecondconnectionretry.ToString());

                        // Retry rule for the second socket: up to 5 tries, each after closing the
                        // socket and waiting 60 seconds.
                        if (updsecondconnectionretry < 5)
                        {
                            udpsocket2.CloseConnection();
                            Thread.Sleep(60000);
                            SendUDPLocalPairInfo(1);
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("UDP Connection 2 Failed after All Retries");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ WaitForUdpConnection : " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Closes the UDP socket for con 0 or 1. Other values are passed to an existing
        /// ViewerMainClass and do nothing if there is none.
        /// </summary>
        private void StopUdpConnection(int con)
        {
            try
            {
                if (con == 0)
                {
                    udpsocket.CloseConnection();
                }
                else if (con == 1)
                {
                    udpsocket2.CloseConnection();
                }
                else
                {
                    if (ViewerMainClassDic.ContainsKey(con))
                    {
                        ViewerMainClassDic[con].StopUdpConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StopUdpConnection : " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Consumes one pending switch-to-UDP flag for the connection, checking V2H before H2V.
        /// Each flag makes this return true once and is then cleared. If both flags are set, two
        /// calls are needed to clear them.
        /// </summary>
        public bool SwichToUdpCheck(int con)
        {
            // v2h or h2v switching
            if (App.GetV2HSwitchToUdp(con))
            {
                App.V2HSwitchToUdpDic[con] = false;
                return true;
            }
            else if (App.GetH2VSwitchToUdp(con))
            {
                App.H2VSwitchToUdpDic[con] = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keep-alive loop for one UDP connection. It waits 20 seconds, then every 20 seconds while
        /// the transfer window is open sends a single byte if the socket is marked free and still
        /// connected. While the socket is busy it only waits. The loop ends when the socket
        /// disconnects, an exception occurs or the window closes, and a new thread must then be
        /// started.
        /// </summary>
        public void DummyThreadForUdpsocket(int con = 0)
        {
            try
            {
                Thread.Sleep(20000);
                while (App.IsFTUIOpen)
                {
                    try
                    {
                        if (App.GetIsUdpSocketFree(con))
                        {
                            if (SocketCommunication.GetInstance.CheckIfUdpSockConnected(con))
                            {
                                byte[] id = new byte[1];
                                id[0] = 171;
                                SocketCommunication.GetInstance.Send(id, 1, con, true);
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile(con.ToString() + " -> UdpSocket is disconnected so break");
                                break;
                            }
                        }

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFileWSstring(con.ToString() + " -> IsUdpSocketFree : " + App.GetIsUdpSocketFree(con).ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ DummyThreadForUdpsocket : " + ex.ToString());
                        break;
                    }

                    Thread.Sleep(20000);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Ten-second watchdog. If no non-empty pair info from the host has arrived by then, it
        /// raises the session start time event anyway. A successful con 0 connection raises the
        /// same event.
        /// </summary>
        private void CheckUDPHostResponse()
        {
            try
            {
                Thread.Sleep(10000);

                if (!bRecievedUDPResposnseFromHost)
                {
                    TriggerUpdateSessionStartTimeEvent();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckUDPHostResponse : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns a random nine-digit number from the shared rand9 generator. Random.Next excludes
        /// its upper bound, so the range is 100000000 to 999999998. It returns 1 only if the call
        /// throws.
        /// </summary>
        public static long GetCurrentHandle()
        {
            try
            {
                return rand9.Next(100000000, 999999999);
            }
            catch (Exception ex){}

            return 1;
        }

        /// <summary>
        /// Returns 1 for Mac hosts and for host OS types "2" and "6" without any version
        /// comparison. For other hosts it returns Version.CompareTo against 7.6.37: negative for an
        /// older host, 0 for equal, positive for a newer one such as "7.6.40". App.hostVersion is
        /// parsed before the OS check, so it must be a valid version string in every case.
        /// </summary>
        public static int VersionCheckForlogOut()
        {
            Version currentAgentVersion = new Version("7.6.37");
            Version hostcompairversion = new Version(App.hostVersion);

            if (App.ISHostMAC || App.hostOsType == "2" || App.hostOsType == "6")
            {
                return 1;
            }
            else
            {
                return hostcompairversion.CompareTo(currentAgentVersion);
            }
        }
    }
}
