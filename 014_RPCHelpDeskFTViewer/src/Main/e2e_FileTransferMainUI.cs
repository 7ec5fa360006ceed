/*
 * Runs the viewer's remote-print mode and the type-ahead search over the left and right folder
 * lists. StartRemotePrint turns the window into a small strip at the bottom-right of the screen
 * and starts an STA worker thread. InitializeRPCPrintFlow opens the print WebSocket through
 * InitializeRPCPrintClientSocketForWebSocket, which PrintTimer_Tick cuts off after 30 seconds. It
 * then sends command byte 54, reads a length-prefixed header and passes control to
 * StartPrintEngine, which streams the file to disk and prints it. The flow then sends byte 55,
 * closes the socket and closes the window. WSFailed and IsWSConnSuccess let the connection wait
 * loop and the timer coordinate.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Windows.Resources;
using Ninja.WebSockets;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Markup;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window,
        IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        #region Global Variables
        /// <summary>
        /// Broker connection used only by WebsockBrokerForRemotePrinting, which closes and replaces
        /// it on every call.
        /// </summary>
        WebSocketClient.RPCWebSocketClient newWebSockBroker;
        /// <summary>
        /// Ends the wait loop in InitializeRPCPrintClientSocketForWebSocket; set by the 30-second
        /// timeout in PrintTimer_Tick, or set at once when App.proxy is empty.
        /// </summary>
        public bool WSFailed = false;
        /// <summary>
        /// The print data channel; it is reused while still connected and handed to
        /// SocketCommunication, so every Send and Receive in the print flow goes through it.
        /// </summary>
        public WebSocketClient.RPCWebSocketClient PrinterwebSock;
        /// <summary>
        /// Set only after the print socket reports connected; PrintTimer_Tick reads it to decide
        /// whether the wait timed out.
        /// </summary>
        public bool IsWSConnSuccess = false;
        /// <summary>
        /// Mirrors the result of the last print-socket attempt: true on success, false when the
        /// wait failed.
        /// </summary>
        public bool Connectionestablished = false;
        #endregion

        #region Function

        #region Search ListItem
        /// <summary>
        /// Type-ahead search: selects the first folder in the chosen list whose name starts with
        /// strsearch, then scrolls it into view; leftorright must be exactly "left" or "right", or
        /// nothing happens.
        /// </summary>
        void FolderListingSearchInThread(string strsearch, string leftorright)
        {
            try
            {
                // All list and control access happens on the UI dispatcher, so this method may be
                // called from a worker thread; exceptions thrown inside the delegate surface at
                // the catch below.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // Checks the searchtext field, not the strsearch argument; when that field is
                    // empty the call does nothing.
                    if (!string.IsNullOrEmpty(searchtext))
                    {
                        List<FolderItem> itemlist = null;
                        FolderItem LrRSelectedItem = null;
                        if (leftorright == "left")
                        {
                            // A snapshot copy is searched, but the match is later read back from
                            // the live collection by index, so the two must keep the same order.
                            itemlist = LeftFolderList.ToList();
                            LrRSelectedItem = (FolderItem)LeftFolderListing.SelectedItem;
                        }
                        if (leftorright == "right")
                        {
                            itemlist = RightFolderList.ToList();
                            LrRSelectedItem = (FolderItem)RightFolderListing.SelectedItem;
                        }

                        //First searches for the item from the item which was selected last if its not found searchs from start.
                        if (itemlist != null)
                        {
                            int searchindex = -1;

                            if (LrRSelectedItem != null)
                            {
                                // If the selected item is no longer in the list, searchindex stays
                                // -1 and the selection is left unchanged.
                                int contextitemindex = itemlist.FindIndex(x => x == LrRSelectedItem);

                                if (contextitemindex >= 0)
                                {
                                    int startsearchindex = 0;
                                    int searchcount = 0;

                                    // A single character starts just after the current item, so
                                    // repeated presses of one letter cycle through the matches; a
                                    // longer prefix starts at the current item, so typing more
                                    // letters keeps a match that still fits. Example: [apple,
                                    // banana, berry, cherry] with banana selected and "b" searches
                                    // [berry, cherry] and selects berry; pressing "b" again finds
                                    // nothing after berry and wraps to banana.
                                    if (strsearch.Length == 1)
                                    {
                                        startsearchindex = contextitemindex + 1;
                                        searchcount = itemlist.Count - startsearchindex;
                                    }
                                    else
                                    {
                                        startsearchindex = contextitemindex;
                                        searchcount = itemlist.Count - startsearchindex;
                                    }

                                    // Guards GetRange when the selected item is the last one and
                                    // the search starts past the end.
                                    if (startsearchindex < itemlist.Count)
                                    {
                                        List<FolderItem> searchitem
                                            = itemlist.GetRange(startsearchindex, searchcount);
                                        int index
                                             = GetItemIndexForMatchCase(searchitem, strsearch);

                                        if (index >= 0)
                                        {
                                            searchindex = startsearchindex + index;
                                        }
                                    }

                                    // Wrap-around pass over the items before the selected one;
                                    // searchcount = contextitemindex excludes the selected item
                                    // itself.
                                    if (searchindex < 0)
                                    {
                                        startsearchindex = 0;
                                        searchcount = contextitemindex;

                                        List<FolderItem> searchitem
                                            = itemlist.GetRange(startsearchindex, searchcount);
                                        // Indices in this pass start at 0, so no offset is added,
                                        // unlike the first pass.
                                        int index = GetItemIndexForMatchCase(searchitem, strsearch);

                                        if (index >= 0)
                                        {
                                            searchindex = index;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // With no selection the whole list is searched from the top.
                                int index = GetItemIndexForMatchCase(itemlist, strsearch);
                                if (index >= 0)
                                {
                                    searchindex = index;
                                }
                            }

                            if (searchindex >= 0)
                            {
                                if (leftorright == "left")
                                {
                                    // Also updates the current context item so later context-menu
                                    // actions act on the found folder.
                                    LeftFolderListing.SelectedItem = LeftCurrentContextItem = LeftFolderList[searchindex];
                                    // Layout is refreshed first so ScrollIntoView can locate the
                                    // newly selected item's container.
                                    LeftFolderListing.UpdateLayout();
                                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                                }
                                if (leftorright == "right")
                                {
                                    RightFolderListing.SelectedItem = RightCurrentContextItem = RightFolderList[searchindex];
                                    RightFolderListing.UpdateLayout();
                                    RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                                }
                            }
                        }
                    }
                }));
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ LeftFolderListingSearchInThread : " + e.ToString());
                // Clears the accumulated search text after a failure so the next keystroke starts
                // a fresh search.
                searchtext = string.Empty;
            }
        }

        /// <summary>
        /// Returns the index within SubItemsList of the first folder whose lowercased name starts
        /// with strsearch, or -1. Only the folder name is lowercased, so strsearch must already be
        /// lowercase to match names that contain capitals.
        /// </summary>
        private int GetItemIndexForMatchCase(List<FolderItem> SubItemsList, string strsearch)
        {
            var trimmedList = SubItemsList.ToList();
            int index = trimmedList.FindIndex(x => x.Folder.ToLower().StartsWith(strsearch));

            return index;

        }
        #endregion

        #region Printer

        /// <summary>
        /// Switches the window to the compact print strip and starts the print worker thread; the
        /// window changes happen here, so this must run on the UI thread.
        /// </summary>
        private void StartRemotePrint()
        {
            try
            {
                // The minimum size is set together with the size so the 300x70 strip is not
                // enlarged by existing MinWidth or MinHeight values.
                MinHeight = 70;
                Height = 70;
                Width = 300;
                MinWidth = 300;
                NormalFT.Visibility = Visibility.Collapsed;
                CmdConnectingGrid.Visibility = Visibility.Collapsed;
                ConnectingGrid.Visibility = Visibility.Collapsed;
                FTPrint.Visibility = Visibility.Visible;
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.CanMinimize;
                Rect workArea = System.Windows.SystemParameters.WorkArea;
                // Pins the strip to the bottom of the work area, 60 pixels in from its right edge,
                // so it clears the taskbar.
                this.Left = workArea.Right - this.Width - 60;
                this.Top = workArea.Bottom - this.Height;

                System.Threading.Thread t_RemotePrinting = new System.Threading.Thread(RemotePrinting);
                // The worker is made single-threaded apartment, which WPF and COM objects created
                // on that thread require.
                t_RemotePrinting.SetApartmentState(System.Threading.ApartmentState.STA);
                t_RemotePrinting.Start();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ StartRemotePrint : " + e.ToString());
            }
        }

        private void RemotePrinting()
        {
            try
            {
                // The connection is started only when the app was launched with at least four
                // arguments; otherwise the thread ends at once.
                if (App.NoOfArguements >= 4)
                {

                    RPCFTLog.WriteLogFile("StartConnection RemotePrinting");
                    StartConnection(false);
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RemotePrinting : " + e.ToString());
            }
        }

        /// <summary>
        /// Same compact layout as StartRemotePrint, marshalled through the dispatcher so it can be
        /// called from a worker thread; it leaves the window style and resize mode unchanged.
        /// </summary>
        private void RemotePrintUIUpdateBeforeConnection()
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate                 
                {
                    NormalFT.Visibility = Visibility.Collapsed;
                    CmdConnectingGrid.Visibility = Visibility.Collapsed;
                    ConnectingGrid.Visibility = Visibility.Collapsed;
                    MinHeight = 70;
                    Height = 70;
                    Width = 300;
                    MinWidth = 300;
                    FTPrint.Visibility = Visibility.Visible;
                    Rect workArea = System.Windows.SystemParameters.WorkArea;
                    this.Left = workArea.Right - this.Width - 60;
                    this.Top = workArea.Bottom - this.Height;
                }));

            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ RemotePrintUIUpdateBeforeConnection : " + e.ToString());
            }
        }

        //Method to initialize the remote printing flow            
        public void InitializeRPCPrintFlow()
        {
            // retry counts failed broker attempts. The first pass skips the broker; on later
            // passes a false return from the broker retries every 100 ms until the eleventh
            // failure, then the flow is aborted.
            int retry = 0;
            while (true)
            {
                try
                {
                    bool blnret = true;
                    // When retry is above zero, each pass registers with the broker again before
                    // the print socket is opened.
                    if (retry > 0)
                        blnret = WebsockBrokerForRemotePrinting();

                    if (blnret == false)
                    {
                        retry++;
                        if (retry < 11)
                        {
                            Thread.Sleep(100);
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                Progress.Text = string.Format(Properties.strings.Text_RetryingRemotePCprinting, ProductInfo.Name);
                            }));

                            continue;
                        }
                        else
                        {                            
                            // Dispatcher.Invoke waits for the delegate, so this thread stays
                            // blocked until the user dismisses the message box.
                            RPCFTLog.WriteLogFile("Aborted Retry as connection didn't succeed for continuous 10 tries.");
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                System.Windows.MessageBox.Show(Properties.strings.Message_AbortedRemoteprintingpleasetryagain);
                            }));
                            break;
                        }
                    }
                    // Must finish before any SocketCommunication call below, because it registers
                    // PrinterwebSock as the socket those calls use.
                    InitializeRPCPrintClientSocketForWebSocket();

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        Progress.Text = Properties.strings.Text_ProcessingRemotePrint;
                    }));
                    //Send RPC_HFT_CMD_PRINT (54)
                    byte[] sendingbytes2 = new byte[1];
                    // Opens the exchange; the host answers with a header of name length (4 bytes),
                    // name (UTF-8), file length (8 bytes), modified-date length (4 bytes) and date
                    // (UTF-8).
                    sendingbytes2[0] = 54;
                    SocketCommunication.GetInstance.Send(sendingbytes2, 1, 0);

                    RPCFTLog.WriteLogFile("Sent RPC_HFT_CMD_PRINT from FT Viewer to FT Host");

                    //Receive the File
                    byte[] fileNameLengthBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref fileNameLengthBytes, 4, 0);
                    // BitConverter reads in the machine's byte order, little-endian on x86 and
                    // x64, so the host must write lengths in that order.
                    int fileNameLength = BitConverter.ToInt32(fileNameLengthBytes, 0);
                    RPCFTLog.WriteLogFile("FileNameArrLen " + fileNameLength.ToString());

                    byte[] fileNameArr = new byte[fileNameLength];
                    SocketCommunication.GetInstance.Receive(ref fileNameArr, fileNameLength, 0);

                    string RemoteFileName = Encoding.UTF8.GetString(fileNameArr, 0, fileNameLength);
                    RPCFTLog.WriteLogFile("FileName " + RemoteFileName);

                    // Takes the text after the last '.', or the whole name when there is no '.',
                    // because LastIndexOf returns -1. Example: "C:/Docs/report.pdf" gives "pdf".
                    string fileExtension = RemoteFileName.Substring(RemoteFileName.LastIndexOf('.') + 1);
                    // Slashes are normalised to backslashes only to find the last separator, so
                    // "C:/Docs/report.pdf" yields "report.pdf".
                    string fileName = RemoteFileName.Substring(RemoteFileName.Replace('/', '\\').TrimEnd('\\').LastIndexOf('\\') + 1);

                    byte[] fileLengthBytes = new byte[8];
                    SocketCommunication.GetInstance.Receive(ref fileLengthBytes, 8, 0);
                    // The announced size is only logged; StartPrintEngine reads chunks until a
                    // terminator rather than counting toward this value.
                    Int64 fileLen = BitConverter.ToInt64(fileLengthBytes, 0);
                    RPCFTLog.WriteLogFile("fileLen " + fileLen.ToString());

                    byte[] lastModifiedDateLengthBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lastModifiedDateLengthBytes, 4, 0);
                    int lastModifiedDateLength = BitConverter.ToInt32(lastModifiedDateLengthBytes, 0);
                    RPCFTLog.WriteLogFile("lmdFileArrLen " + lastModifiedDateLength.ToString());

                    byte[] lastModifiedDateArr = new byte[lastModifiedDateLength];
                    SocketCommunication.GetInstance.Receive(ref lastModifiedDateArr, lastModifiedDateLength, 0);

                    string lastModifiedOnDateTime = Encoding.UTF8.GetString(lastModifiedDateArr, 0, lastModifiedDateLength);
                    RPCFTLog.WriteLogFile("lmdFile " + lastModifiedOnDateTime);

                    RPCFTLog.WriteLogFile("Recived File from remote printer driver [" + fileName + "]Extension of file[" + fileExtension + "]");
                    // An empty name means nothing can be saved, so the user is told and no data
                    // chunks are read.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        StartPrintEngine(fileExtension, fileName);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Recived File from remote printer driver is empty - print failed closing FT window");
                        AnalyticsData.GetInstance.CaptureOperationAnalytics("0", "remote_print_click");
                        //Throw the error msg saying recived invalid file name 
                        System.Windows.MessageBox.Show(Properties.strings.Message_UnabletoprintdocumentTryagain);
                    }
                    //Responding back to host to go for the next file 
                    byte[] sendingbytes3 = new byte[1];
                    // Tells the host this file is done, as the comment above says; it is sent
                    // after a successful print and after an empty file name alike.
                    sendingbytes3[0] = 55;

                    SocketCommunication.GetInstance.Send(sendingbytes3, 1, 0);
                    RPCFTLog.WriteLogFile("Sent message to close ");

                    // Pauses a second before closing the print socket so the host can receive byte
                    // 55.
                    System.Threading.Thread.Sleep(1000);
                    if (PrinterwebSock != null)
                    {
                        if (PrinterwebSock.isConnected == true)
                        {
                            PrinterwebSock.CloseConnection();
                        }
                    }
                }
                catch (System.Net.Sockets.SocketException S_e)
                {
                    // Any socket failure, including one rethrown from StartPrintEngine, ends the
                    // flow: the socket is closed, the failure is shown, and the break below exits
                    // the loop.
                    retry++;
                    if (PrinterwebSock != null)
                    {
                        if (PrinterwebSock.isConnected == true)
                        {
                            PrinterwebSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket exception during printing : " + S_e.ToString());
                    RPCFTLog.WriteLogFile("Aborted Retry as connection didn't succeed");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        Progress.Text = Properties.strings.Text_RemotePrintingFailedTryagain;
                    }));
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("exception during printing: " + e.ToString());
                }
                // Every pass that reaches this point ends the loop; only the continue on a failed
                // broker attempt repeats it.
                break;
            }
            // Leaves the final status text on screen for two seconds before the window closes,
            // which happens on every exit path of the loop.
            System.Threading.Thread.Sleep(2000);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
            {
                Close();
            }));
        }

        /// <summary>
        /// Registers this viewer with the WebSocket broker and asks the host to connect; returns
        /// true only when the broker sends a non-empty first message and the connect request is
        /// sent. Any exception is logged and yields false.
        /// </summary>
        private bool WebsockBrokerForRemotePrinting()
        {
            bool bRet = false;
            try
            {
                string targetUri = string.Empty;
                IniFile AT = new IniFile("RPCSettings.ini");
                // The value read here becomes the username query parameter of the broker URL.
                string strtChk = AT.Read(App.username, "AT");
                string proxyIP = string.Empty;
                string proxyPort = string.Empty;
                string proxyuname = string.Empty ;
                string proxypwd = string.Empty;
                string proxyURI = string.Empty;
                    string proxyType = AT.Read("proxytype", "Proxy Settings");
                    if ((proxyType == "1") || (proxyType == "2"))
                    {
                        proxyIP = AT.Read("proxyip", "Proxy Settings");
                        proxyPort = AT.Read("proxyport", "Proxy Settings");
                        proxyuname = AT.Read("username", "Proxy Settings");
                        proxypwd = AT.Read("password", "Proxy Settings");

                        if (!string.IsNullOrEmpty(proxyIP))
                        {
                            proxyURI = "http://" + proxyIP + ":" + proxyPort;
                        }
                    }

                // Helpdesk builds add helpdesk=yes. In both branches token_owner is added only
                // when proxyTopic differs from hostdesc and OwnerTopicID is non-empty and differs
                // from proxyTopic.
                if (App.strProductname == "Helpdesk")
                {
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        targetUri = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + strtChk + "&machine_id=" + App.MACID + "_FT&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        targetUri = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + strtChk + "&machine_id=" + App.MACID + "_FT&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                    else
                    {
                        targetUri = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + strtChk + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "_FT&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                }
                else
                {
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        targetUri = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + strtChk + "&machine_id=" + App.MACID + "_FT&action=connect&token=" + App.token + "&ping=yes";
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        targetUri = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + strtChk + "&machine_id=" + App.MACID + "_FT&action=connect&token=" + App.token + "&ping=yes";
                    }
                    else
                    {
                        targetUri = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + strtChk + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "_FT&action=connect&token=" + App.token + "&ping=yes";
                    }
                }
                // The token is masked before logging so it is not written to the log file.
                RPCFTLog.WriteLogFile(string.IsNullOrEmpty(App.token) ? targetUri : targetUri.Replace(App.token, "***")); 
                
                 // Any earlier broker connection is closed and dropped so only one broker session
                 // is open at a time.
                 if (newWebSockBroker != null)
                {
                   
                        if (newWebSockBroker.isConnected == true)
                        {
                            newWebSockBroker.CloseConnection();
                        }
                        newWebSockBroker = null;                    
                }                
                newWebSockBroker = new WebSocketClient.RPCWebSocketClient(targetUri, proxyURI, proxyuname, proxypwd, true);
                // The flag is forced to true right after construction rather than waiting for a
                // connect event.
                newWebSockBroker.isConnected = true;
                string StrData = newWebSockBroker.ReceiveDataForBroker();
                if (!(StrData == null || StrData == string.Empty))
                {
                    string connType1 = "4";
                    // conntype "4" is the connection type sent to the host with the connect
                    // request; the host is addressed by its machine id and topic.
                    string JSONdata = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + App.hostMacID + "\",\"to_username\":\"" + App.proxyTopic + "\",message_details:{\"type\":\"connect\",\"hostdesc\":\"" + App.hostdesc + "\",\"conntype\":\"" + connType1 + "\"}}";
                    if (!newWebSockBroker.SendData(JSONdata))
                    {
                        return false;
                    }
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Unable to connect to new broker: " + ex.ToString());
            }
            return bRet;
        }


        /// <summary>
        /// Opens, or reuses, the print WebSocket and waits for it to connect. Success is signalled
        /// through IsWSConnSuccess and Connectionestablished, failure through WSFailed; the method
        /// itself returns nothing.
        /// </summary>
        public void InitializeRPCPrintClientSocketForWebSocket(bool Suitelaunch = false)
        {
            IsWSConnSuccess = false;
            WSFailed = false;
            string targetUri = string.Empty;
            if (!Suitelaunch)
                App.suiteLaunch = false;
            // With no proxy host configured there is nowhere to connect, so the attempt fails at
            // once via WSFailed.
            if (App.proxy != string.Empty)
            {
                if (App.strProductname == "Helpdesk")
                {
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        // The print channel is identified by the connecting machine's id or
                        // description plus "_print", escaped for the query string; token_owner
                        // follows the same rule as in the broker URL.
                        targetUri = string.Format("wss://"+App.proxy+"/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&helpdesk=yes&auth=true&token={2}", App.proxyTopic,Uri.EscapeDataString(App.connFromMacIdOrHostdesc),App.token);
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        targetUri = string.Format("wss://"+App.proxy+"/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&helpdesk=yes&auth=true&token={2}", App.proxyTopic,Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else
                    {
                        targetUri = string.Format("wss://"+App.proxy+"/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_print&ping=yes&helpdesk=yes&auth=true&token={3}", App.proxyTopic,OwnerTopicID,Uri.EscapeDataString(App.connFromMacIdOrHostdesc),App.token);
                    }
                }
                else
                {
                    if (String.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        targetUri = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&auth=true&token={2}", App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else if (String.Compare(OwnerTopicID, App.proxyTopic) == 0|| string.IsNullOrEmpty(OwnerTopicID))
                    {
                        targetUri = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&auth=true&token={2}", App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else
                    {
                    targetUri = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_print&ping=yes&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                }
 
                
                RPCFTLog.WriteLogFile(string.IsNullOrEmpty(App.token) ? targetUri : targetUri.Replace(App.token, "***")); 
                IniFile AT = new IniFile("RPCSettings.ini");
                string proxyIP = string.Empty;
                string proxyPort = string.Empty;
                string proxyuname = string.Empty ;
                string proxypwd = string.Empty;
                string proxyURI = string.Empty;
                    string proxyType = AT.Read("proxytype", "Proxy Settings");
                    if ((proxyType == "1") || (proxyType == "2"))
                    {
                        proxyIP = AT.Read("proxyip", "Proxy Settings");
                        proxyPort = AT.Read("proxyport", "Proxy Settings");
                        proxyuname = AT.Read("username", "Proxy Settings");
                        proxypwd = AT.Read("password", "Proxy Settings");

                        if (!string.IsNullOrEmpty(proxyIP))
                        {
                            proxyURI = "http://" + proxyIP + ":" + proxyPort;
                        }
                    }
                // A connected socket from an earlier call is reused; a missing or disconnected one
                // is replaced.
                if (PrinterwebSock == null)
                {
                    PrinterwebSock = new WebSocketClient.RPCWebSocketClient(targetUri,proxyURI,proxyuname,proxypwd, false);
                    RPCFTLog.WriteLogFile("new websocket for print.");
                }
                else if (PrinterwebSock.isConnected == false)
                {
                    PrinterwebSock = new WebSocketClient.RPCWebSocketClient(targetUri, proxyURI, proxyuname, proxypwd, false);
                    RPCFTLog.WriteLogFile("print websocket reconnection.");
                }
                else
                    RPCFTLog.WriteLogFile("print old websocket connection.");

                RPCFTLog.WriteLogFile("Waiting for print websocket connection.");
                if (printTimer != null)
                {
                    RPCFTLog.WriteLogFile("printTimer Initialised");
                    // Sets the 30-second connection timeout; each call adds another handler to the
                    // Tick event.
                    printTimer.Interval = TimeSpan.FromMilliseconds(30000);
                    printTimer.IsEnabled = true;
                    printTimer.Tick += PrintTimer_Tick;
                }
                printTimer.Start();
                // Polls every 150 ms on the calling thread. The loop ends when the socket connects
                // or when PrintTimer_Tick sets WSFailed after the timeout.
                while (!PrinterwebSock.isConnected)
                {
                    if (WSFailed)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(150);
                }
                if (WSFailed == false)
                {
                    if (printTimer != null)
                    {
                        printTimer.Stop();
                    }                    
                    IsWSConnSuccess = true;
                    RPCFTLog.WriteLogFile("Print Websocket connection established.");
                    // From here on, SocketCommunication Send and Receive use this socket; the
                    // print flow depends on this having run.
                    SocketCommunication.GetInstance.SetPrinterSocketObject(PrinterwebSock);
                    Connectionestablished = true;
                    UpdateConnectionStatus("");
                    // The disconnect handler is attached only after a successful connection.
                    PrinterwebSock.onDisconnected += PrinterwebSock_onDisconnected;
                    AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "remote_print_click");
                }
                else
                {
                    RPCFTLog.WriteLogFile("SuiteReconnect: false - WS Failed for Print");
                    // A failed print connection also turns off suite reconnection.
                    App.SuiteReconnect = false;
                    Connectionestablished = false;
                    AnalyticsData.GetInstance.CaptureOperationAnalytics("0", "remote_print_click");
                }
            }
            else
            {
                WSFailed = true;
            }
        }

        /// <summary>
        /// Timeout handler: it disables the timer so it acts once. If the socket has not connected
        /// by then, it marks the attempt failed, which ends the wait loop, and closes the socket;
        /// errors in this cleanup are ignored.
        /// </summary>
        private void PrintTimer_Tick(object sender, EventArgs e)
        {
            printTimer.IsEnabled = false;
            RPCFTLog.WriteLogFile("TimeOutForWSPrint Start");
            if (!IsWSConnSuccess)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    if (PrinterwebSock != null)
                    {
                        PrinterwebSock.CloseConnection();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }

        #region Printing Engine

        /// <summary>
        /// Start printing engine and print the file.
        /// </summary>
        /// <param name="ext">Extension of file.</param>
        /// <param name="name">Name of file.</param>
        private void StartPrintEngine(string ext, string name)
        {
            // Receives the announced file as a chunked stream, saves it under App.dataPath in a
            // folder named after the product, then prints it. Receive errors are rethrown to the
            // caller after the file is closed.
            ext = ext.Trim();
            string filePath = string.Empty;
            RPCFTLog.WriteLogFile("datapath " + App.dataPath);
            var path = App.dataPath.TrimEnd('\\');
            if (!Directory.Exists(path + "\\" + ProductInfo.Name))
            {
                Directory.CreateDirectory(path + "\\" + ProductInfo.Name);
            }

            // Naming: a non-empty name is used as it is; otherwise "rpc" plus the extension, or
            // "rpc.tif" when there is no extension. Example: dataPath "C:\Data\", empty name and
            // ext "pdf" give "C:\Data\<product>\rpc.pdf".
            if (string.IsNullOrEmpty(ext))
            {
                if (string.IsNullOrEmpty(name))
                {
                    filePath = path + "\\" + ProductInfo.Name + "\\rpc.tif";
                }
                else
                {
                    filePath = path + "\\" + ProductInfo.Name + "\\" + name;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(name))
                {
                    filePath = path + "\\" + ProductInfo.Name + "\\rpc." + ext;
                }
                else
                {
                    filePath = path + "\\" + ProductInfo.Name + "\\" + name;
                }
            }
            RPCFTLog.WriteLogFile("FilePath: " + filePath);

            //File Handling
            FileStream fs;

            try
            {
                // A leftover file of the same name is removed so the Append open below starts
                // empty.
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while deleting the file " + filePath + ex.ToString());
                // If the old file cannot be deleted, for instance while it is open elsewhere, the
                // data goes to a new random ten-character name with a .pdf extension.
                filePath = path + "\\" + ProductInfo.Name + "\\"+ GenerateRandomName()+".pdf";
                RPCFTLog.WriteLogFile("FilePath: " + filePath);
            }
            fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
            try
            {
                // Each chunk is a 4-byte length followed by that many bytes. A length below 1 is
                // the end marker; the header's file size does not bound this loop.
                while (true)
                {
                    //get data
                    //Receive FIRST 4 BYTES for data chunk length
                    byte[] NormalfileLenBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref NormalfileLenBytes, 4, 0);
                    int normalFileLen = BitConverter.ToInt32(NormalfileLenBytes, 0);

                    if (normalFileLen < 1)
                    {
                        RPCFTLog.WriteLogFile("initialLen < 1 :" + normalFileLen.ToString());
                        break;
                    }

                    byte[] NormalData = new byte[normalFileLen];
                    SocketCommunication.GetInstance.Receive(ref NormalData, normalFileLen, 0);

                    if (NormalData == null)
                    {
                        RPCFTLog.WriteLogFile("NormalData is null");
                    }

                    //Write data to file 
                    if (NormalData.Length != 0)
                    {
                        try
                        {
                            // A failed write is logged and skipped, and the loop goes on reading,
                            // so the stream stays in step with the host even if the file ends up
                            // incomplete.
                            fs.Write(NormalData, 0, NormalData.Length);
                        }
                        catch (Exception w_e)
                        {
                            RPCFTLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + w_e.Message.ToString());
                        }
                    }
                }
            }
            catch (Exception exAll)
            {
                // The file is flushed and closed before the exception is passed up, so the handle
                // is not left open.
                if (fs != null)
                {
                    fs.Flush(true);
                    fs.Close();
                    fs = null;
                    RPCFTLog.WriteLogFile("Exception StartPrintEngine" + exAll.ToString());
                }
                throw exAll;
            }    
            if (fs != null)
            {
                fs.Flush(true);
                fs.Close();
                fs = null;
            }

            RPCFTLog.WriteLogFile("Yet to print ");
            try
            {
                // Print the file         
                if (!string.IsNullOrEmpty(filePath))
                {
                    if (File.Exists(filePath))
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            Progress.Text = Properties.strings.Text_Printing;
                        }));
                        PrintImage(filePath);

                        // App.bCancel, checked after PrintImage returns, chooses between the
                        // cancelled and completed status texts.
                        if (App.bCancel)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                Progress.Text = string.Format(Properties.strings.Text_RemotePCprintingcancelled, ProductInfo.Name);
                            }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                Progress.Text = string.Format(Properties.strings.Text_RemotePCprintingcompleted, ProductInfo.Name);
                            }));
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(filePath + " - file not found");
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("RemoteFile not transffered, no printing.");
                }
            }
            catch (Exception pe)
            {
                // If printing throws, the saved file is opened in its default viewer instead.
                RPCFTLog.WriteLogFile("Could not load file or assembly 'Spire.Pdf, Opening pdf file with default viewer [" + pe.ToString() + "]");
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = filePath.Trim();
                // Only document types passing IsPrintedDocument are started this way; any other
                // saved file is left unopened.
                if (IsPrintedDocument(proc.StartInfo.FileName))
                    proc.Start();
            }
        }
        // The print formats that PrintImage handles (.tif/.tiff, .pdf, else XPS); only these are opened through the shell.
        private static bool IsPrintedDocument(string filePath)
        {
            // GetExtension includes the dot and is lowercased, so "Report.PDF " becomes ".pdf" and
            // matches, while "setup.exe" does not.
            string ext = Path.GetExtension(filePath.Trim()).ToLower();
            return ext == ".pdf" || ext == ".tif" || ext == ".tiff" || ext == ".xps";
        }
        public string GenerateRandomName()
        {
            // A GUID without hyphens is 32 hex characters; only the first 10 are kept, giving a
            // short name that is unlikely to clash with an existing file.
            return Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 10);
        }
        #endregion
        #endregion

        #endregion
    }
}
