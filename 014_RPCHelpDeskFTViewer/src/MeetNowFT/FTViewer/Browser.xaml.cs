/*
 * Handles remote printing and the connection from viewer to host for the Browser window.
 * InitializeRPCPrintFlow sends a print command over the SocketCommunication singleton and reads a
 * length-prefixed header naming the spooled file, then hands the name to StartPrintEngine.
 * PrintImage uses RPCSettings.ini keys suffixed with App.hostMacID to pick a printer and to choose
 * between printing and opening. It prints TIFF pages through a PrintDocument and
 * objPrintDoc_PrintPage, other files through a print queue job, and falls back to opening the file
 * through the shell. initializeGeneralFlow tries UDP LAN discovery through LanConnection unless
 * App.connType is 4, then falls back to websocket broker attempts. Progress is shared through App
 * static fields and flags on this window such as LANFailed, IsLanConnSuccess and IsWSConnSuccess,
 * with UI updates sent through Dispatcher.
 */
using CbtHook;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Odyssey;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using ObbeZa.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Printing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebSocketClient;
using WindowsHook;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Forms.Clipboard;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Timer = System.Threading.Timer;
using Window = System.Windows.Window;
using System.Collections.Concurrent;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        #region Remote printing
        /// <summary>
        /// Runs one remote-print exchange and then always closes the window, whether it succeeded,
        /// failed or gave up. The while loop only repeats through the continue in the
        /// broker-failure branch; both catch blocks fall through to the break after them.
        /// </summary>
        public void InitializeRPCPrintFlow()
        {
            // retry counts failed attempts. A nonzero value makes the next pass ask the
            // remote-printing broker for a websocket before the client socket is set up; on the
            // first pass that call is skipped.
            int retry = 0;
            while (true)
            {
                try
                {
                    bool websockresult = true;
                    if (retry > 0)
                    {
                        websockresult = WebsockBrokerForRemotePrinting();
                    }
                    if (!websockresult)
                    {
                        retry++;
                        // Allows up to 10 broker retries, 100 ms apart, each showing the retrying
                        // text. The 11th failure logs, shows the abort message and leaves the
                        // loop, and the window still closes after the two-second pause at the end.
                        if (retry < 11)
                        {
                            Thread.Sleep(100);
                            Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                Progress.Text = strings.Text_RetryingRemotePCprinting;
                            }));
                            continue;
                        }
                        RPCFTLog.WriteLogFile("Aborted Retry as connection didn't succeed for continuous 10 tries.");
                        Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            MessageBox.Show(strings.Message_AbortedRemoteprintingpleasetryagain);
                        }));
                        break;
                    }
                    // The client socket must exist before the Send and Receive calls below, which
                    // all go through SocketCommunication.GetInstance.
                    InitializeRPCPrintClientSocketForWebSocket();
                    Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        Progress.Text = strings.Text_ProcessingRemotePrint;
                    }));
                    // The one-byte print command opens the exchange. The host answers with the
                    // header read next, and the fields must be read in exactly this order or every
                    // later length would be misframed.
                    byte[] sendByteArr = new byte[1];
                    sendByteArr[0] = (int)SocketCommand.RPC_HFT_CMD_PRINT;
                    SocketCommunication.GetInstance.Send(sendByteArr, 1, 0);
                    RPCFTLog.WriteLogFile("Sent RPC_HFT_CMD_PRINT from FT Viewer to FT Host");

                    // receive Filename length
                    byte[] FileNameLen = new byte[4];
                    // Field order is a 4-byte name length, the UTF-8 name, an 8-byte file length,
                    // a 4-byte length for the second name, then that name. BitConverter decodes
                    // the lengths in the machine's byte order.
                    SocketCommunication.GetInstance.Receive(ref FileNameLen, 4, 0, 0);
                    int FileNameArrLen = BitConverter.ToInt32(FileNameLen,0);
                    RPCFTLog.WriteLogFile("FileNameArrLen " + FileNameArrLen);

                    // receive Filename
                    byte[] FileNameArr = new byte[FileNameArrLen];
                    SocketCommunication.GetInstance.Receive(ref FileNameArr, FileNameArrLen, 0, 0);
                    string FileName = Encoding.UTF8.GetString(FileNameArr, 0, FileNameArrLen);
                    RPCFTLog.WriteLogFile("FileName " + FileName);
                    // Takes the text after the last dot, so "job.final.pdf" gives "pdf". A name
                    // with no dot gives LastIndexOf -1, then Substring(0), so the whole name is
                    // returned.
                    string ext = FileName.Substring(FileName.LastIndexOf('.') + 1);
                    // Replace keeps the string length, so the index of the last backslash in the
                    // normalised copy also fits the original. For "C:/Spool/job1.pdf" the last
                    // separator is at index 8 and the result is "job1.pdf".
                    string shortfilename = FileName.Substring(FileName.Replace('/', '\\').TrimEnd('\\').LastIndexOf('\\') + 1);

                    // receive Filelen
                    byte[] FileLenArr = new byte[8];
                    SocketCommunication.GetInstance.Receive(ref FileLenArr, 8, 0, 0);
                    long fileLen = BitConverter.ToInt64(FileLenArr, 0);
                    RPCFTLog.WriteLogFile("fileLen " + fileLen);

                    // receive lmdFile length
                    byte[] lmdFileLen = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lmdFileLen, 4, 0, 0);
                    int lmdFileArrLen = BitConverter.ToInt32(lmdFileLen, 0);
                    RPCFTLog.WriteLogFile("lmdFileArrLen " + lmdFileArrLen);

                    // receive LMDFile
                    byte[] lmdFileArr = new byte[lmdFileArrLen];
                    SocketCommunication.GetInstance.Receive(ref lmdFileArr, lmdFileArrLen, 0, 0);
                    string lmdFile = Encoding.UTF8.GetString(lmdFileArr, 0, lmdFileArrLen);
                    RPCFTLog.WriteLogFile("lmdFile " + lmdFile);

                    RPCFTLog.WriteLogFile("Recived File from remote printer driver [" + shortfilename + "]" + "Extension of file[" + ext + "]");
                    // Only a non-empty name reaches StartPrintEngine. A zero-length name field,
                    // for example, shows the failure message instead.
                    if (!string.IsNullOrEmpty(shortfilename))
                    {
                        StartPrintEngine(ext, shortfilename);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Recived File from remote printer driver is empty - print failed closing FT window");
                        MessageBox.Show(strings.Message_UnabletoprintdocumentTryagain);
                    }

                    // The done command is sent on both branches, so the host is told the exchange
                    // is over even when nothing was printed.
                    byte[] sendByteArr1 = new byte[1];
                    sendByteArr1[0] = (int)SocketCommand.RPC_HFT_CMD_PRINT_DONE;
                    SocketCommunication.GetInstance.Send(sendByteArr1, 1, 0);
                    RPCFTLog.WriteLogFile("Sent message to close ");

                    Thread.Sleep(1000);

                    // Closes the websocket only if it was opened and is still connected. The
                    // SocketException handler below does the same.
                    if (webSock != null && webSock.isConnected)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (SocketException ex)
                {
                    retry++;
                    if (webSock != null && webSock.isConnected)
                    {
                        webSock.CloseConnection();
                    }
                    RPCFTLog.WriteLogFile("Socket exception during printing: " + ex.ToString());
                    RPCFTLog.WriteLogFile("Retrying");
                    RPCFTLog.WriteLogFile("Aborted Retry as connection didn't succeed for continuous 10 tries.");
                    Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        Progress.Text = strings.Text_RemotePrintingFailedTryagain;
                    }));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("exception during printing: " + ex.ToString());
                }
                break;
            }
            // Leaves the last status text on screen for two seconds before closing the window on
            // the UI thread.
            Thread.Sleep(2000);
            Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
            {
                Close();
            }));
        }

        /// <summary>
        /// Reads a whole file into memory, whatever its type. Read may return fewer bytes than
        /// asked, so the loop keeps advancing iStartAt until Read returns 0 at end of file. The
        /// length is cast to int, so the file must be under 2 GB. The finally block closes the
        /// stream even if a read throws.
        /// </summary>
        public byte[] ReadPDF(String filePath)
        {
            FileStream fileSource = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            byte[] ByteImage;
            try
            {
                int fileLength = (int)fileSource.Length;
                ByteImage = new byte[fileLength];

                int iBytesRead;
                int iStartAt = 0;

                while ((iBytesRead = fileSource.Read(ByteImage, iStartAt, fileLength - iStartAt)) > 0)
                {
                    iStartAt += iBytesRead;
                }
            }
            finally
            {
                fileSource.Close();
            }
            return ByteImage;
        }
        /// <summary>
        /// Decides between printing and opening the received file and runs that path. Every failure
        /// ends by opening the file with its associated application, but only for the extensions
        /// IsPrintedDocument accepts.
        /// </summary>
        public void PrintImage(string strFilePath)
        {
            RPCFTLog.WriteLogFile("PrintImage = [" + strFilePath +"]");
            RPCFTLog.WriteLogFile("Printed File extension  [" + Path.GetExtension(strFilePath) + "]");

            try
            {
                // An empty or "0" value means the printer dialog is shown. After the dialog,
                // App.SelectedPrinter is logged and App.bContinue decides below whether to go on;
                // this branch sets neither of them itself.
                string value = new IniFile("RPCSettings.ini").Read("DontShowPrintDailoge_" + App.hostMacID, "RPCPrinter");

                if (string.IsNullOrEmpty(value) || value == "0")
                {
                    PrinterDailog PrinterD = new PrinterDailog();
                    PrinterD.ShowDialog();
                    RPCFTLog.WriteLogFile("Selected printer : With Dailog [" + App.SelectedPrinter + "]");
                }
                else
                {
                    try
                    {
                        // Without the dialog, continuing is forced and the printer comes from the
                        // DefaultPrinter key, which may be empty. An empty printer is handled
                        // further down by the "No Printer Selected" log.
                        App.bContinue = true;
                        StringBuilder dp = new StringBuilder(256);
                        int size = dp.Capacity;
                        App.SelectedPrinter = new IniFile("RPCSettings.ini").Read("DefaultPrinter", "RPCPrinter");
                        RPCFTLog.WriteLogFile("Default printer : Without Dailog [" + App.SelectedPrinter + "]");
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception in GetDefaultPrinter  [" + ex.ToString() + "]");
                    }
                }
                if (App.bContinue)
                {
                    // If both keys are "1", PrintDocument wins. If neither is "1", App.P2LP and
                    // App.P2D keep whatever values they already had.
                    string value1 = new IniFile("RPCSettings.ini").Read("PrintDocument_" + App.hostMacID, "RPCPrinter");
                    string value2 = new IniFile("RPCSettings.ini").Read("OpenDocument_" + App.hostMacID, "RPCPrinter");
                    if (value1 == "1")
                    {
                        App.P2LP = true;
                        App.P2D = false;
                    }
                    else if (value2 == "1")
                    {
                        App.P2D = true;
                        App.P2LP = false;
                    }

                    if (App.P2LP)
                    {
                        if (!string.IsNullOrEmpty(App.SelectedPrinter))
                        {
                            // TIFF files are printed one frame per page: PrintDocument raises
                            // objPrintDoc_PrintPage once for each page until HasMorePages is
                            // false.
                            if (Path.GetExtension(strFilePath).ToLower() == ".tif" || Path.GetExtension(strFilePath).ToLower() == ".tiff")
                            {

                                try
                                {
                                    this.objPrintImage = System.Drawing.Image.FromFile(strFilePath);
                                    this.objDimension = new FrameDimension(Guid.Empty);
                                    System.Drawing.Printing.PrintDocument objPrintDoc = new System.Drawing.Printing.PrintDocument();
                                    objPrintDoc.PrinterSettings.PrinterName = App.SelectedPrinter;

                                    objPrintDoc.PrintPage += new PrintPageEventHandler(objPrintDoc_PrintPage);

                                    // If the selected name is not a valid printer, nothing is
                                    // printed and no fallback runs.
                                    if (objPrintDoc.PrinterSettings.IsValid)
                                    {
                                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                                        {
                                            Progress.Text = strings.Text_Startedthedocumentsprintingprocess;
                                        }));
                                        objPrintDoc.Print();
                                        RPCFTLog.WriteLogFile("[Rpc-Printing] Actual print started.");
                                    }
                                }
                                catch (Exception res)
                                {
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print TIF: " + res.ToString());
                                    if (IsPrintedDocument(strFilePath))
                                        System.Diagnostics.Process.Start(strFilePath);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // On Windows 8 and later the bytes go straight into a new job
                                    // on the selected print queue. PDFs are first converted to XPS
                                    // with Spire.Pdf; any other extension is sent as its raw
                                    // bytes.
                                    if (App.IsWindows8andAbove())
                                    {
                                        byte[] pdfBytes = null;
                                        if (Path.GetExtension(strFilePath).ToLower() == ".pdf")
                                        {

                                            PdfDocument doc = new PdfDocument();
                                            doc.LoadFromFile(strFilePath.Trim());
                                            // The conversion always writes to the same
                                            // RemotePC\rpc.xps under App.dataPath, so each PDF
                                            // print overwrites the previous one.
                                            doc.SaveToFile(App.dataPath.TrimEnd('\\') + @"\RemotePC\rpc.xps", FileFormat.XPS);
                                            doc.Close();
                                            pdfBytes = File.ReadAllBytes(App.dataPath.TrimEnd('\\') + @"\RemotePC\rpc.xps");
                                        }
                                        else
                                        {
                                            pdfBytes = File.ReadAllBytes(strFilePath.Trim());
                                        }
                                        
                                        RPCFTLog.WriteLogFile("rpc xps path [" + strFilePath.Trim() + "]");
                                        var printQueue = new PrintQueue(new PrintServer(), App.SelectedPrinter);
                                        using (var job = printQueue.AddJob())
                                        {
                                            using (var stream = job.JobStream)
                                            {
                                                stream.Write(pdfBytes, 0, pdfBytes.Length);
                                            }
                                        }
                                        RPCFTLog.WriteLogFile("Before open the printed pdf file with default viewer" + strFilePath.Trim());
                                    }
                                    else
                                    {
                                        // On older Windows versions the file is not spooled; it is
                                        // opened with its associated application instead.
                                        RPCFTLog.WriteLogFile("Opening the printed file since current OS is Windows 7 and below [" + strFilePath.Trim() + "]");
                                        Process p = new Process();
                                        p.StartInfo.FileName = @strFilePath.Trim();
                                        if (IsPrintedDocument(strFilePath))
                                            p.Start();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print: " + ex.ToString() + Environment.NewLine + "Opening file to be printed...");
                                    Process p = new Process();
                                    p.StartInfo.FileName = @strFilePath.Trim();
                                    if (IsPrintedDocument(strFilePath))
                                        p.Start();
                                }
                            }
                        }
                        else
                            RPCFTLog.WriteLogFile("No Printer Selected");
                    }
                    else if (App.P2D)
                    {
                        RPCFTLog.WriteLogFile("User selected Open Document Option, printed file opened with default viewer");
                        Process p = new Process();
                        p.StartInfo.FileName = @strFilePath.Trim();
                        if (IsPrintedDocument(strFilePath))
                            p.Start();
                    }
                }
                else
                {
                    // Reached when App.bContinue is false, so nothing is printed or opened.
                    RPCFTLog.WriteLogFile("User closed printerDailog without selecting any option");
                }


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in PrintImage: "+ex.ToString());
                Process p = new Process();
                p.StartInfo.FileName = @strFilePath.Trim();
                if (IsPrintedDocument(strFilePath))
                    p.Start();
            }
        }
        // The print formats that PrintImage handles (.tif/.tiff, .pdf, else XPS); only these are opened through the shell.
        private static bool IsPrintedDocument(string filePath)
        {
            // The path is trimmed first so trailing spaces do not hide the extension, and
            // lower-casing makes ".PDF" match too.
            string ext = Path.GetExtension(filePath.Trim()).ToLower();
            return ext == ".pdf" || ext == ".tif" || ext == ".tiff" || ext == ".xps";
        }
        /// <summary>
        /// Returns true only when an "Acrobat Reader" subkey exists under HKLM\Software\Adobe. If
        /// that Adobe key is missing, HKLM\Software\Policies\Adobe is checked instead. Any missing
        /// key along the way simply yields false.
        /// </summary>
        public Boolean IsAdobeInstalled()
        {
            Boolean isAdobeInstalled = false;
            RegistryKey software_key = Registry.LocalMachine.OpenSubKey("Software");
            RegistryKey adobe_key = null;

            if (software_key != null)
                adobe_key = software_key.OpenSubKey(@"Adobe");

            if (adobe_key == null)
            {
                RegistryKey hw = Registry.LocalMachine.OpenSubKey("Software");
                RegistryKey temp_adobe_key = null;
                if (hw != null)
                    temp_adobe_key = hw.OpenSubKey(@"Policies");
                if (temp_adobe_key != null)
                    adobe_key = temp_adobe_key.OpenSubKey(@"Adobe");

            }

            if (adobe_key != null && adobe_key.OpenSubKey(@"Acrobat Reader") != null)
            {
                isAdobeInstalled = true;
            }


            return isAdobeInstalled;



        }
        /// <summary>
        /// Starts the file with the shell "print" verb, waits until the started process is idle
        /// plus 3 seconds, then asks its main window to close. If CloseMainWindow returns false,
        /// the process is killed. Any exception falls back to Openpdf, and "Completed printing" is
        /// logged either way.
        /// </summary>
        public void SendToLocalPrinter(string Filename)
        {

            RPCFTLog.WriteLogFile("Initiated SendToLocalPrinter for printing [" + Filename + "]");
            try
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.Verb = "print";
                info.FileName = "\"" + Filename + "\"";
                info.Arguments = "/c start \"" + Filename + "\"";

                info.CreateNoWindow = true;
                info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = info;
                p.Start();

                p.WaitForInputIdle();
                System.Threading.Thread.Sleep(3000);
                if (false == p.CloseMainWindow())
                    p.Kill();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in SendToLocalPrinter [" + ex.ToString() + "]");
                Openpdf(Filename.Trim());

            }
            RPCFTLog.WriteLogFile("Completed printing [" + Filename + "]");
        }
        /// <summary>
        /// Opens any file with its associated application through the shell. It has no catch of its
        /// own, so a failure here propagates to the caller.
        /// </summary>
        public static void Openpdf(string Filename)
        {
            Process p = new Process();

            p.StartInfo.FileName = @Filename;
            p.Start();

        }
        /// <summary>
        /// Each call draws one TIFF frame at the page origin and advances intPage. It relies on
        /// intPage being 0 when a print starts. For a 3-frame file, calls draw frames 0, 1 and 2;
        /// after the third call intPage is 3, which is not less than 3, so HasMorePages is false
        /// and printing stops.
        /// </summary>
        private void objPrintDoc_PrintPage(object sender, PrintPageEventArgs ev)
        {
            this.objPrintImage.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, this.intPage);

            this.intPage += 1;

            ev.Graphics.DrawImage(this.objPrintImage, 0, 0);

            if (this.intPage < this.objPrintImage.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page))
            {
                ev.HasMorePages = true;
            }
            else
            {
                ev.HasMorePages = false;
                RPCFTLog.WriteLogFile("[Rpc-Printing] Tiff Image last page executed.");
            }
        }
        #endregion

        #region Multiple FT Host connection

        /// <summary>
        /// Checks for internet connection.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Any stream that opens counts as online. Every exception, whether DNS,
                    // timeout or HTTP error, returns false.
                    using (var stream = client.OpenRead("http://google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// To Initialize general flow for getting connectio between FT viewer and FT host either through LAN or through webSocket / Script.
        /// </summary>
        public void initializeGeneralFlow(bool reconection = false)
        {
            // proxyretrycount grows on every call and seeds the websocket retry counter below. On
            // a third call, for example, retryct starts at 3, which leaves only attempts 3, 4 and
            // 5 for a non-"2" host.
            proxyretrycount++;
            bool isInternet = true;
            App.suiteLaunch = true;

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Suite Launch:");
            }

            IsLanConnSuccess = false;
            RPCFTLog.WriteLogFile("App.connType :" + App.connType.ToString());

            #region LAN connection

            // connType 4 skips LAN discovery. It is set when LAN fails, so later calls go straight
            // to the websocket path; a LAN success sets 3.
            if (App.connType != 4)
            {
                LANFailed = false;
                // Disables the transfer controls while connecting. They are enabled again only on
                // success paths.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    RightControlStackPan.IsEnabled = false;
                    viewerToHost.IsEnabled = false;
                    hostToViewer.IsEnabled = false;
                }));

                try
                {
                    LanConnection();
                }
                catch (Exception e)
                {
                    {
                        LANFailed = true;
                        IsLanConnSuccess = false;
                        RPCFTLog.WriteLogFile("LAN Connection : Exception : " + e?.Message);
                    }
                }

                // Polls every 100 ms until IsLanConnSuccess or LANFailed changes; the loop has no
                // timeout of its own. LanConnection sets LANFailed on its own early exits, and
                // otherwise the loop waits on the listener thread and the 4-second timer that
                // LanConnection starts.
                while (!LANFailed)
                {
                    if (IsLanConnSuccess)
                    {
                        App.connType = 3;
                        RPCFTLog.WriteLogFile("SuiteReconnect: false");
                        App.SuiteReconnect = false;
                        UpdateConnectionStatus("");
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }

                if (LANFailed)
                    App.connType = 4;
                else
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        bool IsHomeButtonEnabled = LocalHome.IsEnabled;
                        RightControlStackPan.IsEnabled = true;
                        ReconnectionMessage.Text = "";
                    }));
                }
            }

            #endregion LAN connection
            #region Websocket connection
            // On reconnection, internet access is checked every 10 seconds for up to 12 checks,
            // which is 120 seconds in total. IsLanConnSuccess is then forced false, so the
            // websocket path runs even after a LAN success.
            if (reconection)
            {
                isInternet = false;
                int count = 0;
                IsWSConnSuccess = false;
                while (!isInternet && count < 120000)
                {
                    count += 10000;
                    Thread.Sleep(10000);
                    isInternet = CheckForInternetConnection();
                }
                IsLanConnSuccess = false;
            }

            if (!IsLanConnSuccess)
            {
                int retryct = proxyretrycount;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    RightControlStackPan.IsEnabled = false;
                }));
                // A host whose hostos is "2" gets only the attempt with retryct 1, and none at all
                // once proxyretrycount exceeds 1. Other hosts get attempts up to retryct 5. The
                // loop also stops when IsWSConnSuccess becomes true or the host is in the logoff
                // state.
                while ((retryct <= 5 && !IsWSConnSuccess && hostos != "2" || retryct <= 1 && !IsWSConnSuccess && hostos == "2") && !IsHostLogOffState)
                {
                    // Each round tries the broker twice before treating the round as failed.
                    // IsWSConnSuccess is not set in this method, so the loop continues until code
                    // elsewhere sets it.
                    if (WebsockBroker(retryct))
                    {
                        initializeClientSocketForWebSocket(true);
                    }
                    else if (WebsockBroker(retryct))
                    {
                        initializeClientSocketForWebSocket(true);
                    }
                    else
                    {
                        // After two broker failures in one round, the user is told, the session
                        // end time is updated if a session started, and the application shuts down
                        // and kills its own process. This means the first failing round ends the
                        // program.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                                {
                                    Comments.Text = strings.Comments_NoNetworkConnection;
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }));
                        RPCFTLog.WriteLogFile("Communication Failed.");
                        App.SuiteReconnect = false;
                        WSFailed = true;
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            Window owner = null;
                            if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                            {
                                owner = this;
                            }
                            if (IsStartSession && App.suiteLaunch)
                            {
                                UpdateSessionEndTime(false);
                            }
                            // German culture gets a Yes/No box and every other culture an OK box.
                            // Both are followed by the same shutdown.
                            if (System.Globalization.CultureInfo.CurrentCulture.Name == "de-DE")
                                CommonUtilityFunctions.ShowMsgBox(owner, strings.Text_Connectionfailedtryagain, MsgBoxOption.YesNo, "RemotePC");
                            else
                                CommonUtilityFunctions.ShowMsgBox(owner, strings.Text_Connectionfailedtryagain, MsgBoxOption.OK, "RemotePC");
                            Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        }));
                    }
                    retryct++;
                }
                // Without a websocket the failure text is shown and the method returns. The
                // controls disabled above stay disabled.
                if (!IsWSConnSuccess)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        ReconnectionMessage.Text = strings.ReconnectionMessage_Connectionfailed;
                    }));
                    return;
                }
                // The viewer name is sent only on reconnection, and only when no drag-and-drop or
                // copy-and-paste transfer mode is active.
                if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.H2VdragAndDrop)
                {
                    if (reconection)

                    {
                        if (App.hostVersion != "")
                        {
                            try
                            {
                                string viewername = string.Empty;
                                // The Helpdesk product reads the name from the Assignme key in the
                                // App.hostdesc section; other products read the Host Description
                                // key. The machine name is used when the value is empty and the
                                // host version is 1 or higher.
                                if (App.strProductname == "Helpdesk")
                                {
                                    viewername = iniPath.Read("Assignme", App.hostdesc);
                                }
                                else
                                {
                                    viewername = iniPath.Read("Host Description", "RegSettings");
                                }
                                if (App.m_iFTHostVersion >= 1)
                                {
                                    if (string.IsNullOrEmpty(viewername))
                                    {
                                        viewername = Environment.MachineName;
                                    }

                                    byte[] sendByteArr3 = new byte[1];
                                    // Sent as command byte 90, then a 4-byte length passed through
                                    // SwapInt32, then the UTF-8 name bytes. All three must go out
                                    // in this order.
                                    sendByteArr3[0] = 90;
                                    string flag5 = iniPath.Read("flag5", "RegSettings");
                                    string base64encoding = viewername;
                                    // When flag5 is "1", the stored name is Base64. A decoding
                                    // error is ignored and the raw stored value is sent instead.
                                    if (flag5 == "1")
                                    {
                                        // Decoding base64 alone
                                        try
                                        {
                                            byte[] data = System.Convert.FromBase64String(base64encoding);
                                            viewername = System.Text.Encoding.UTF8.GetString(data);
                                        }
                                        catch
                                        {
                                            // empty catch for ignoring any base64decoding exceptions
                                        }

                                    }
                                    var viewerIDarr = System.Text.Encoding.UTF8.GetBytes(viewername);
                                    var sendViewerIDLen = BitConverter.GetBytes(SwapInt32(viewerIDarr.Length));
                                    SocketCommunication.GetInstance.Send(sendByteArr3, 1, 0);
                                    SocketCommunication.GetInstance.Send(sendViewerIDLen, 4, 0);
                                    SocketCommunication.GetInstance.Send(viewerIDarr, viewerIDarr.Length, 0);

                                    RPCFTLog.WriteLogFile("FT-Initiator : Sending Viewer Name : " + viewername);

                                    if (VersionCheckForDualEngine() >= 0)
                                    {
                                        // A second connection is requested with byte 0xE7 only
                                        // when Flag_NeedWebSock2 is set and that connection is not
                                        // already up, and then the parallel TCP connection is
                                        // started.
                                        if (Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2())
                                        {
                                            byte[] con2flag = new byte[1];
                                            con2flag[0] = 0xE7;
                                            SocketCommunication.GetInstance.Send(con2flag, 1, 0);

                                            StartParallel_SecTCPConnection();
                                        }
                                    }
                                    // Set once the name has been sent, whether or not the
                                    // dual-engine check passed.
                                    startresumefunctionality = true;
                                }
                            }
                            catch (ArgumentOutOfRangeException ex)
                            {
                                RPCFTLog.WriteLogFile("FT-Initiator : ArgumentOutOfRangeException SendViewerName : " + ex);
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerName : " + ex);
                            }
                        }
                    }


                    else
                    {
                        RPCFTLog.WriteLogFile("FT-Initiator : App.hostVersion is Empty ");
                    }
                }
                // Re-enables the right-hand controls and clears the reconnection text after a
                // websocket success.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    bool IsHomeButtonEnabled = LocalHome.IsEnabled;
                    RightControlStackPan.IsEnabled = true;
                    ReconnectionMessage.Text = "";
 
                }));
            }
            #endregion Websocket connection
        }
        /// <summary>
        /// Makes two form POSTs to the broker, each with a 12-second timeout. It returns true only
        /// if both answer OK and the second body contains strings.String_Yes. Any exception returns
        /// false.
        /// </summary>
        private bool ScriptCall()
        {
            try
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Broker Communication Failed. Trying Through Script...");
                }
                string Json_string = String.Empty;
                // The ping_structure proxy values are "3" on reconnection and "2" otherwise.
                if (App.SuiteReconnect)
                    Json_string = "{\"proxy1\":\"3\",\"proxy2\":\"3\"}";
                else
                    Json_string = "{\"proxy1\":\"2\",\"proxy2\":\"2\"}";

                string postdata = "";
                postdata = HttpUtility.UrlEncode("token") + "=" +
                                HttpUtility.UrlEncode(App.token) + "&" +
                                HttpUtility.UrlEncode("host_description") + "=" +
                                HttpUtility.UrlEncode(App.scriptHostDesc) + "&" +
                                HttpUtility.UrlEncode("ping_structure") + "=" +
                                HttpUtility.UrlEncode(Json_string);

                HttpWebRequest tcpRequest = (HttpWebRequest)WebRequest.Create("https://www1.broker.example/cgi-bin/rpc/v1/json_register_viewer_request.cgi");
                tcpRequest.Timeout = 12000;
                tcpRequest.Method = "POST";

                byte[] postdatainbyte = System.Text.Encoding.ASCII.GetBytes(postdata);
                tcpRequest.ContentType = "application/x-www-form-urlencoded";
                tcpRequest.ContentLength = postdatainbyte.Length;
                Stream stream = tcpRequest.GetRequestStream();
                stream.Write(postdatainbyte, 0, postdatainbyte.Length);
                stream.Close();

                // HttpWebRequest usually throws WebException for non-success status codes, so most
                // failures land in the catch rather than in this check.
                HttpWebResponse tcpResponse = (HttpWebResponse)tcpRequest.GetResponse();
                if (tcpResponse == null || tcpResponse.StatusCode != HttpStatusCode.OK)
                    return false;

                postdata = "";
                // The second request sends the same token and host description, with a fixed
                // viewer_ip value.
                postdata = HttpUtility.UrlEncode("token") + "=" +
                            HttpUtility.UrlEncode(App.token) + "&" +
                            HttpUtility.UrlEncode("host_description") + "=" +
                            HttpUtility.UrlEncode(App.scriptHostDesc) + "&" +
                            HttpUtility.UrlEncode("viewer_ip") + "=" +
                            HttpUtility.UrlEncode("1.1.1.1");
               
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://www1.broker.example/cgi-bin/rpc/v1/register_viewer_request.cgi");
                request.Timeout = 12000;
                request.Method = "POST";

                byte[] postdatainbyte1 = System.Text.Encoding.ASCII.GetBytes(postdata);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postdatainbyte1.Length;
                Stream stream1 = request.GetRequestStream();
                stream1.Write(postdatainbyte1, 0, postdatainbyte1.Length);
                stream1.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                    return false;

                StreamReader _serverHTMLReader = new StreamReader(response.GetResponseStream());
                string _serverResponse = _serverHTMLReader.ReadToEnd();

                if (!_serverResponse.Contains(strings.String_Yes))
                {
                    RPCFTLog.WriteLogFile("Script Communication : No");
                    return false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Script Communication Failed");
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("exception : " + ex.ToString());
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Copies the unmanaged marshaled layout of obj into a new byte array sized by
        /// Marshal.SizeOf. obj must be a type with a marshalable layout, or Marshal.SizeOf throws.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            var type = obj.GetType();
            int objectSize = Marshal.SizeOf(obj);
            byte[] byteArray = new byte[objectSize];
            IntPtr pObj = Marshal.AllocHGlobal(objectSize);
            Marshal.StructureToPtr(obj, pObj, false);
            Marshal.Copy(pObj, byteArray, 0, objectSize);
            Marshal.FreeHGlobal(pObj);
            return byteArray;
        }
        /// <summary>
        /// Marshals the whole HtoVStruct first, then rebuilds three string fields from fixed byte
        /// offsets: the name at 4, the size at 260 and the full path at 536. Each is decoded as
        /// UTF-8 with trailing NULs trimmed. Each copy length is the length of the string just
        /// marshaled. buffer must hold at least Marshal.SizeOf(HtoVStruct) bytes. Any failure is
        /// logged, and obj keeps whatever was assigned before it.
        /// </summary>
        public static void DeSerialize(Byte[] buffer, ref HtoVStruct obj)
        {
            try
            {
                int rawsize = Marshal.SizeOf(typeof(HtoVStruct));
                IntPtr buffptr = Marshal.AllocHGlobal(rawsize);
                Marshal.Copy(buffer, 0, buffptr, rawsize);// pass the buffer to the IntPtr;
                obj = (HtoVStruct)Marshal.PtrToStructure(buffptr, obj.GetType());
                byte[] nameBytes = new byte[0x100];
                byte[] fullPathBytes = new byte[0x100];
                byte[] sizeBytes = new byte[0x100];
                Buffer.BlockCopy(buffer, 4, nameBytes, 0, obj.m_name.Length);
                obj.m_name = Encoding.UTF8.GetString(nameBytes).Trim('\x0');
                Buffer.BlockCopy(buffer, 536, fullPathBytes, 0, obj.m_FullPath.Length);
                obj.m_FullPath = Encoding.UTF8.GetString(fullPathBytes).Trim('\x0');
                Buffer.BlockCopy(buffer, 260, sizeBytes, 0, obj.lsize.Length);
                obj.lsize = Encoding.UTF8.GetString(sizeBytes).Trim('\x0');
                Marshal.FreeHGlobal(buffptr);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : exception  " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the first port in [25100, 27100) that has no active TCP listener, or 0 if all
        /// are taken. With listeners on 25100 and 25101, for example, it returns 25102. UDP use is
        /// not checked.
        /// </summary>
        private int GetOpenPort()
        {
            int LANMINPORT = 25100;
            int LANMAXPORT = 27100;

            // Evaluate current system tcp connections. This is the same information provided
            // by the netstat command line application, just in .Net strongly-typed object
            // form.
            List<int> PortArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(p => p.Port).ToList<int>();

            var OpenPort = 0;
            for (int i = LANMINPORT; i < LANMAXPORT; i++)
            {
                if (!PortArray.Contains(i))
                {
                    OpenPort = i;
                    break;
                }

            }
            return OpenPort;
        }

        /// <summary>
        /// Sends a UDP discovery packet describing this viewer to App.IP on port 5960, then starts
        /// the listener thread and a 4-second timer. Early exits set LANFailed so the wait loop in
        /// initializeGeneralFlow can end.
        /// </summary>
        public void LanConnection()
        {
            string Localip = string.Empty;

            IPAddress[] addrList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            // The loop keeps the last IPv4 address found, so on a machine with several adapters
            // the last one listed is used.
            foreach (IPAddress address in addrList)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    Localip = address.ToString();
                }
            }

            if (Localip == string.Empty)
            {
                RPCFTLog.WriteLogFile("IP not found");
                LANFailed = true;
                return;
            }
            if (Localip == "127.0.0.1")
            {
                RPCFTLog.WriteLogFile("No Internet. Retrying using websocket.");
                LANFailed = true;
                return;
            }

            HostDiscovery hostDiscovery = new HostDiscovery();
            LANServerSocket = null;
            // Port 0 lets the OS choose the sending socket's port. The port sent to the host is
            // the one from GetOpenPort, also kept in LanPort and App.port.
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 0);

            var port = GetOpenPort();
            LanPort = port;

            Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
            if (serverSocket != null)
            {
                // Bind runs outside the try, so a bind failure propagates to
                // initializeGeneralFlow, whose catch sets LANFailed.
                serverSocket.Bind(localEP);
                try
                {
                    string ipadd = GetLocalIPAddress();
                    IniFile iniPath = new IniFile("RPCSettings.ini");
                    if(App.bunicode)
                        hostDiscovery.m_hostDesc = App.hostMacID;
                    else
                        hostDiscovery.m_hostDesc = App.hostdesc;
                    hostDiscovery.m_hostIP = string.Empty;
                    hostDiscovery.m_msgType = 1;
                    hostDiscovery.m_userName = App.username;
                    hostDiscovery.m_port = htonl(port);
                    hostDiscovery.m_ViewerType = 2;
                    // Adding session management
                    string firstName = iniPath.Read("FirstName", "General Settings");
                    string emailID = iniPath.Read("UserName", "DesktopIconClick");
                    hostDiscovery.m_firstName = firstName;

                    hostDiscovery.m_hostOsname = App.hostOSUser;
                    hostDiscovery.m_hostOspass = App.hostOSPass;
                    // Each optional field is filled only when the matching host version check
                    // returns 0 or more. Otherwise it keeps the default value of HostDiscovery.
                    if (VersionCheckForAllowDeny() >= 0)
                    {
                        hostDiscovery.m_allowDenySupport = 1;
                    }
                    else
                    {
                        hostDiscovery.m_allowDenySupport = 0;
                    }

                    if (App.SuiteReconnect)
                    {
                        hostDiscovery.m_reconnect = 1;
                    }
                    else
                    {
                        hostDiscovery.m_reconnect = 0;
                    }

                    hostDiscovery.m_WinAutoLogin = 0;

                    if (VersionCheckForSessionId() >= 0)
                    {
                        hostDiscovery.m_LocalIP = ipadd;
                        hostDiscovery.m_EmailID = emailID;
                    }
                    if (VersionCheckForLanValidation() >= 0)
                    {
                        hostDiscovery.m_proxyTopic = App.proxyTopic; //Proxy Topic
                        hostDiscovery.m_viewerToken = App.token;
                    }
                    if (VersionCheckForManyToOne() >= 0)
                    {
                        hostDiscovery.m_viewer_u_desc = App.viewermacid;
                    }
                    RPCFTLog.WriteLogFile("hostDiscovery.m_hostOsname: " + hostDiscovery.m_allowDenySupport);
                    RPCFTLog.WriteLogFile("hostDiscovery.m_hostOspass: " + hostDiscovery.m_reconnect);

                    // App.IP must parse as an IP address. Otherwise the FormatException is caught
                    // below and LANFailed is set.
                    var ipEndPoint = new IPEndPoint(IPAddress.Parse(App.IP), 5960);
                    var arrayTosend = Serialize(hostDiscovery);
                    serverSocket.SendTo(arrayTosend, ipEndPoint);

                    App.port = port;

                    // The listener thread starts before the timer. The timer fires once, after
                    // 4000 ms, because its period is Timeout.Infinite.
                    m_threadHandle = new Thread(LanConnectionListenerThread);
                    if (m_threadHandle != null)
                        m_threadHandle.Start();

                    timelan = new Timer(TimeOut, null, 4000, Timeout.Infinite);
                }
                catch (Exception ex)
                {
                    // Sets LANFailed so the waiting loop in initializeGeneralFlow ends.
                    RPCFTLog.WriteLogFile("Exception in LanConnection.... " + ex.ToString());
                    LANFailed = true;
                }
            }
        }

        #endregion Multiple FT Host connection
    }
}
