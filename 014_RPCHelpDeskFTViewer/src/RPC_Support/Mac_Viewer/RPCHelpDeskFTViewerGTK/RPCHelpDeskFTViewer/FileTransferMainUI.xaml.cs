/*
 * Handles printing or opening of a file and queues and starts host-to-viewer transfers. PrintImage
 * reads per-host keys from RPCSettings.ini, using a printer dialog or the stored default printer,
 * and then either prints the file or opens it with its default program. TIFFs print through a GDI
 * PrintDocument whose PrintPage handler walks the image frames using the shared fields
 * objPrintImage and intPage. Other files are printed through a System.Printing queue, with a
 * ticket built from the fields filled by Read_from_INI. HostToViewer_Click wraps the selected
 * items in a MultipleSelectedJson and enqueues it on MultipleTransferQue, where the endless
 * ReadTransferMessages and ReadTransferWaitMessages loops pick up messages, claim a free channel
 * and start the transfer. CheckForSocketConnection makes sure the channel's connection exists
 * first, sending a handshake over the shared socket under a lock.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ObbeZa.Properties;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, System.ComponentModel.INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Print image
        /// </summary>
        /// <param name="strFilePath"></param>
        public void PrintImage(string strFilePath)
        {
            RPCFTLog.WriteLogFile("PrintImage = [" + strFilePath + "]");
            RPCFTLog.WriteLogFile("Printed File extension  [" + Path.GetExtension(strFilePath) + "]");
            try
            {
                //Printer DontShowPrintDailoge_
                IniFile p = new IniFile("RPCSettings.ini");
                // The key carries App.hostMacID, so the "don't show the printer dialog" choice is
                // kept separately for each host. An empty value or "0" means the dialog is shown;
                // any other value skips it and uses the stored default printer.
                string strValue = p.Read("DontShowPrintDailoge_" + App.hostMacID, "RPCPrinter");
                RPCFTLog.WriteLogFile("PrinterDailogValue : " + strValue);
                if (string.IsNullOrEmpty(strValue) || strValue == "0")
                {
                    PrinterDailog objDailog = new PrinterDailog();
                    objDailog.ShowDialog();
                    // This branch does not set App.bContinue itself, so whatever value it holds
                    // after the dialog closes decides whether printing goes on below.
                    RPCFTLog.WriteLogFile("Selected printer : With Dailog [" + App.SelectedPrinter + "]");
                }
                else
                {
                    try
                    {
                        // Loads orientation, color, collation, paper size, duplex, copy count and
                        // pages per sheet into fields that the ticketed XPS branch below uses.
                        // bContinue is forced true because no dialog was shown that could cancel.
                        Read_from_INI();
                        App.bContinue = true;
                        StringBuilder profile = new StringBuilder(256);
                        int capacity = profile.Capacity;
                        // This reads "DefaultPrinter" from the RPCPrinter section, which is a
                        // different key from the "Default_Printer_Name" under Printer Preference
                        // that Read_from_INI copies into App.DefaultPrinter.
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
                    // PrintDocument_ is checked before OpenDocument_, so when both are "1"
                    // printing wins. When neither is "1", App.P2LP and App.P2D keep whatever
                    // values they already had.
                    string strPrint = p.Read("PrintDocument_" + App.hostMacID, "RPCPrinter");
                    string strOpen = p.Read("OpenDocument_" + App.hostMacID, "RPCPrinter");
                    if (strPrint == "1")
                    {
                        App.P2LP = true;
                        App.P2D = false;
                    }
                    else if (strOpen == "1")
                    {
                        App.P2D = true;
                        App.P2LP = false;
                    }
                    if (App.P2LP)
                    {
                        if (!string.IsNullOrEmpty(App.SelectedPrinter))
                        {
                            // The extension is lowercased before the compare, so "SCAN.TIFF" gives
                            // ".tiff" and takes the GDI path just like "scan.tif".
                            if (Path.GetExtension(strFilePath).ToLower() == ".tif" || Path.GetExtension(strFilePath).ToLower() == ".tiff")
                            {
                                try
                                {
                                    // The image is stored in a field rather than a local because
                                    // objPrintDoc_PrintPage reads it on every page callback that
                                    // Print raises.
                                    objPrintImage = System.Drawing.Image.FromFile(strFilePath);
                                    objDimension = new FrameDimension(Guid.Empty);
                                    //Gdi
                                    System.Drawing.Printing.PrintDocument objPrintDoc = new System.Drawing.Printing.PrintDocument();
                                    objPrintDoc.PrinterSettings.PrinterName = App.SelectedPrinter;
                                    // The handler must be attached before Print is called. Print
                                    // raises PrintPage again and again until the handler sets
                                    // HasMorePages to false.
                                    objPrintDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(objPrintDoc_PrintPage);
                                    if (objPrintDoc.PrinterSettings.IsValid)
                                    {
                                        // The progress text is set through the window's
                                        // dispatcher, so the control is updated on the UI thread.
                                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            Progress.Text = strings.Text_Startedthedocumentsprintingprocess;
                                        }));
                                        // The frame counter is reset so each print job starts from
                                        // the TIFF's first frame rather than where an earlier job
                                        // stopped.
                                        intPage = 0;
                                        objPrintDoc.Print();
                                        RPCFTLog.WriteLogFile("[Rpc-Printing] Actual print started.");
                                    }
                                }
                                catch (Exception excpt)
                                {
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print TIF: " + excpt.ToString());
                                    // When the TIFF cannot be printed, the file is handed to the
                                    // shell and opens in the program associated with its
                                    // extension.
                                    System.Diagnostics.Process.Start(strFilePath);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // On Windows 8 and later the file goes straight to the printer
                                    // queue. On older systems the else branch only opens the file
                                    // in its default program.
                                    if (App.IsWindows8andAbove())
                                    {
                                        byte[] b = null;
                                        if (Path.GetExtension(strFilePath).ToLower() == ".pdf")
                                        {
                                            // A PDF is converted by Spire.Pdf into a fixed file
                                            // named rpc.xps, which is overwritten on each print.
                                            // For example, a dataPath of "C:\Data\" is trimmed,
                                            // giving "C:\Data\<ProductInfo.Name>\rpc.xps".
                                            Spire.Pdf.PdfDocument _PdfDocument = new Spire.Pdf.PdfDocument();
                                            _PdfDocument.LoadFromFile(strFilePath.Trim());
                                            _PdfDocument.SaveToFile(App.dataPath.TrimEnd('\\') + "\\" + ProductInfo.Name + "\\rpc.xps", Spire.Pdf.FileFormat.XPS);
                                            _PdfDocument.Close();
                                            b = File.ReadAllBytes(App.dataPath.TrimEnd('\\') + "\\" + ProductInfo.Name + "\\rpc.xps");
                                            // temppath is a field, so the converted path is also
                                            // visible to PrintPageHandler. It becomes the
                                            // xpsFilePath used by the ticketed branch below.
                                            temppath = App.dataPath.TrimEnd('\\') + "\\" + ProductInfo.Name + "\\rpc.xps";
                                        }
                                        else
                                        {
                                            // Any other extension is passed through unchanged: its
                                            // bytes are read directly and its own path becomes the
                                            // path later opened as an XpsDocument.
                                            b = File.ReadAllBytes(strFilePath.Trim());
                                            temppath = strFilePath.Trim();
                                        }
                                        RPCFTLog.WriteLogFile("rpc xps path [" + strFilePath.Trim() + "]");
                                        string printerName = App.SelectedPrinter;
                                        string xpsFilePath = temppath;
                                        IniFile f = new IniFile("RPCSettings.ini");
                                        // With no Orientation stored under Printer Preference, the
                                        // raw bytes go to a new job without a custom ticket. With
                                        // any stored value, the file is opened as XPS and written
                                        // with a ticket built from the INI fields.
                                        if (string.IsNullOrEmpty(f.Read("Orientation", "Printer Preference")))
                                        {
                                            System.Printing.PrintServer server = new System.Printing.PrintServer();
                                            System.Printing.PrintQueue queue = new System.Printing.PrintQueue(server, App.SelectedPrinter);
                                            // AddJob creates the spooler job. Writing to JobStream
                                            // and disposing both the stream and the job submits
                                            // the bytes as they are.
                                            using (var job = queue.AddJob())
                                            {
                                                using (var s = job.JobStream)
                                                {
                                                    s.Write(b, 0, b.Length);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            System.Drawing.Printing.PrintDocument objPrintDoc = new System.Drawing.Printing.PrintDocument();

                                            System.Printing.PrintServer server = new System.Printing.PrintServer();
                                            System.Printing.PrintQueue queue = new System.Printing.PrintQueue(server, printerName);
                                            // The queue's UserPrintTicket is the base, so any
                                            // setting not assigned below keeps the printer's
                                            // per-user default.
                                            System.Printing.PrintTicket printTicket = queue.UserPrintTicket;

                                            using (var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(xpsFilePath, FileAccess.Read))
                                            {
                                                var fixedDocumentSequence = xpsDocument.GetFixedDocumentSequence();

                                                if (fixedDocumentSequence != null)
                                                {
                                                    RPCFTLog.WriteLogFile("Paper size name: " + paper_size_name);
                                                    // Orientation comes from Enum.TryParse in
                                                    // Read_from_INI, which is case-sensitive here. A
                                                    // stored "landscape" fails to parse and leaves the
                                                    // enum's default value, even though this branch runs
                                                    // because the key is non-empty.
                                                    printTicket.PageOrientation = Orientation;
                                                    printTicket.OutputColor = color
                                                            ? System.Printing.OutputColor.Color : System.Printing.OutputColor.Monochrome;
                                                    printTicket.Collation = isCollate ?
                                                        System.Printing.Collation.Collated : System.Printing.Collation.Uncollated;
                                                    System.Printing.PageMediaSizeName pageMediaSizeName = System.Printing.PageMediaSizeName.Unknown;
                                                    // The names must match exactly, including case. "a4"
                                                    // or "A3" falls to the default case, is logged as
                                                    // unsupported and leaves the ticket's paper size
                                                    // untouched.
                                                    switch (paper_size_name)
                                                    {
                                                        case "Letter":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.NorthAmericaLetter;
                                                            break;

                                                        case "A4":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.ISOA4;
                                                            break;

                                                        case "A5":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.ISOA5;
                                                            break;

                                                        case "Legal":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.NorthAmericaLegal;
                                                            break;

                                                        case "Statement":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.NorthAmericaStatement;
                                                            break;

                                                        case "Executive":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.NorthAmericaExecutive;
                                                            break;

                                                        case "Tabloid":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.NorthAmericaTabloid;
                                                            break;

                                                        case "A6":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.ISOA6;
                                                            break;

                                                        case "B4":
                                                            pageMediaSizeName = System.Printing.PageMediaSizeName.ISOB4;
                                                            break;

                                                        default:
                                                            RPCFTLog.WriteLogFile("Unsupported paper size selected.");
                                                            break;
                                                    }
                                                    // Unknown is kept only when no case matched, so the
                                                    // size from the user ticket stays in force.
                                                    if (pageMediaSizeName != System.Printing.PageMediaSizeName.Unknown)
                                                    {
                                                        printTicket.PageMediaSize = new System.Printing.PageMediaSize(pageMediaSizeName);
                                                        RPCFTLog.WriteLogFile("Paper size modified successfully to: " + pageMediaSizeName.ToString());
                                                    }
                                                    // Duplex printing always flips on the long edge;
                                                    // false gives one-sided printing.
                                                    printTicket.Duplexing = duplex
                                                        ? System.Printing.Duplexing.TwoSidedLongEdge
                                                        : System.Printing.Duplexing.OneSided;
                                                    // paper_count and pages_PerSheet come from
                                                    // int.TryParse, so a missing or non-numeric INI
                                                    // value arrives here as 0.
                                                    printTicket.CopyCount = paper_count;
                                                    printTicket.PagesPerSheet = pages_PerSheet;

                                                    RPCFTLog.WriteLogFile("printTicket.PageOrientation: " + printTicket.PageOrientation);
                                                    RPCFTLog.WriteLogFile("printTicket.OutputColor: " + printTicket.OutputColor);
                                                    RPCFTLog.WriteLogFile("printTicket.Duplexing: " + printTicket.Duplexing);
                                                    RPCFTLog.WriteLogFile("printTicket.CopyCount: " + printTicket.CopyCount);
                                                    RPCFTLog.WriteLogFile("printTicket.Collation: " + printTicket.Collation);
                                                    // The writer sends the whole fixed document sequence
                                                    // to the chosen queue, together with the ticket just
                                                    // built.
                                                    var writer = System.Printing.PrintQueue.CreateXpsDocumentWriter(queue);
                                                    writer.Write(fixedDocumentSequence, printTicket);
                                                }
                                            }
                                        }
                                        RPCFTLog.WriteLogFile("Before open the printed pdf file with default viewer" + strFilePath.Trim());
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile("Opening the printed file since current OS is Windows 7 and below [" + strFilePath.Trim() + "]");
                                        // The file is opened in its associated program, and only
                                        // when IsPrintedDocument returns true for this path.
                                        System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
                                        objProcess.StartInfo.FileName = strFilePath.Trim();
                                        if (IsPrintedDocument(strFilePath))
                                            objProcess.Start();
                                    }
                                }
                                catch (Exception excpt)
                                {
                                    // Any failure while converting, spooling or writing falls back
                                    // to opening the file in its default program, under the same
                                    // IsPrintedDocument check.
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print: " + excpt.ToString() + Environment.NewLine + "Opening file to be printed...");
                                    System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
                                    objProcess.StartInfo.FileName = strFilePath.Trim();
                                    if (IsPrintedDocument(strFilePath))
                                        objProcess.Start();
                                }
                            }
                        }
                        else
                        {
                            // The user chose printing, but no printer name was set by the dialog
                            // or the INI, so nothing is printed or opened.
                            RPCFTLog.WriteLogFile("No Printer Selected");
                        }
                    }
                    else if (App.P2D)
                    {
                        // The "open document" choice never prints. It only launches the file,
                        // again gated by IsPrintedDocument.
                        RPCFTLog.WriteLogFile("User selected Open Document Option, printed file opened with default viewer");
                        System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
                        objProcess.StartInfo.FileName = strFilePath.Trim();
                        if (IsPrintedDocument(strFilePath))
                            objProcess.Start();
                    }
                }
                else
                {
                    // App.bContinue was false, so neither printing nor opening happens.
                    RPCFTLog.WriteLogFile("User closed printerDailog without selecting any option");
                }
            }
            catch (Exception e)
            {
                // The outermost fallback: an exception anywhere above, including in reading the
                // INI or showing the dialog, still tries to open the file.
                RPCFTLog.WriteLogFile("Exception in PrintImage: " + e.ToString());
                System.Diagnostics.Process objProcess = new System.Diagnostics.Process();
                objProcess.StartInfo.FileName = strFilePath.Trim();
                if (IsPrintedDocument(strFilePath))
                    objProcess.Start();
            }
        }

        /// <summary>
        /// Fills the print-preference fields from the "Printer Preference" section of
        /// RPCSettings.ini. Boolean keys count as true only for exactly "true", "TRUE" or "True",
        /// so values such as "yes", "1" or " true" with a leading space give false.
        /// </summary>
        public void Read_from_INI()
        {
            string sPrompt;
            IniFile ini = new IniFile("RPCSettings.ini");
            RPCFTLog.WriteLogFile("Inside read ini func()");
            App.DefaultPrinter = ini.Read("Default_Printer_Name", "Printer Preference");
            sPrompt = ini.Read("Landscape", "Printer Preference");
            if (sPrompt == "true" || sPrompt == "TRUE" || sPrompt == "True")
            {
                Landscape = true;
            }
            else
            {
                Landscape = false;
            }
            // Enum.TryParse sets the out field to the enum's default when the text does not match
            // a member name or number, so a bad value never throws here.
            Enum.TryParse(ini.Read("Orientation", "Printer Preference"), out Orientation);
            string monochrome = ini.Read("Color", "Printer Preference");
            if (monochrome == "true" || monochrome == "TRUE" || monochrome == "True")
            {
                color = true; //Main Page
            }
            else
            {
                color = false; //Main Page
            }
            string collate = ini.Read("Collate", "Printer Preference");
            if (collate == "true" || collate == "TRUE" || collate == "True")
            {
                isCollate = true;
            }
            else
            {
                isCollate = false;
            }
            // Stored as raw text; PrintImage maps it through its switch, and unknown names leave
            // the paper size unchanged.
            paper_size_name = ini.Read("Paper Size Name", "Printer Preference");
 

            string duplex_copy = ini.Read("Duplex", "Printer Preference");
            if (duplex_copy == "true" || duplex_copy == "TRUE" || duplex_copy == "True")
            {
                duplex = true; //Page Setup
            }
            else
            {
                duplex = false; //Page Setup
            }
            // int.TryParse writes 0 on failure, so a key such as "Paper Count=two" gives a copy
            // count of 0.
            int.TryParse(ini.Read("Paper Count", "Printer Preference"), out paper_count);
            int.TryParse(ini.Read("Pages Per Sheet", "Printer Preference"), out pages_PerSheet);
            RPCFTLog.WriteLogFile("All values read from ini");
        }

        /// <summary>
        /// Resets the page counter at the start of a job. Because the method is static, currentPage
        /// must be a static field shared by every window instance.
        /// </summary>
        static void BeginPrintHandler(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            currentPage = 0;
        }

        /// <summary>
        /// Prints the XPS file at temppath as images, one page per callback. The current page is
        /// rendered to a 96 DPI bitmap and stretched to the paper's PageBounds. For a three-page
        /// document, calls with currentPage 0, 1 and 2 set HasMorePages to true, true, then false.
        /// The XPS file is reopened on every callback, so temppath must still point to the same
        /// file for the whole job.
        /// </summary>
        void PrintPageHandler(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(temppath, System.IO.FileAccess.Read);
            var fixedDocumentSequence = xpsDocument.GetFixedDocumentSequence();
            if (currentPage < fixedDocumentSequence.DocumentPaginator.PageCount)
            {
                var page = fixedDocumentSequence.DocumentPaginator.GetPage(currentPage);
                // At 96 DPI, one device-independent unit is one pixel, so a Letter page of 816 by
                // 1056 units becomes an 816 by 1056 pixel bitmap.
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)page.Size.Width, (int)page.Size.Height, 96, 96, PixelFormats.Default);
                bmp.Render(page.Visual);
                using (var bitmap = BitmapFromSource(bmp))
                {
                    using (var graphics = e.Graphics)
                        graphics.DrawImage(bitmap, e.PageBounds);
                }
                currentPage++;
                e.HasMorePages = currentPage < fixedDocumentSequence.DocumentPaginator.PageCount;
            }
        }
        /// <summary>
        /// Converts a WPF BitmapSource into a GDI+ Bitmap by encoding it as BMP into a memory
        /// stream and building the Bitmap from that stream.
        /// </summary>
        static System.Drawing.Bitmap BitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (var memoryStream = new System.IO.MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(memoryStream);
                bitmap = new System.Drawing.Bitmap(memoryStream);
            }
            return bitmap;
        }
     
        //Gdi whil print TIFF file 
        private void objPrintDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
        {
            // Selects the TIFF frame numbered intPage, then advances the counter before the page
            // count is checked. For a three-frame TIFF, the calls draw frames 0, 1 and 2, and only
            // the third reports no more pages.
            objPrintImage.SelectActiveFrame(FrameDimension.Page, intPage); //Select the image source page
            intPage += 1;
            // The frame is drawn at the page origin with no scaling to the printable area.
            ev.Graphics.DrawImage(objPrintImage, 0, 0);
            if (intPage < objPrintImage.GetFrameCount(FrameDimension.Page))
            {
                ev.HasMorePages = true; //Check if all pages are printed
            }
            else
            {
                ev.HasMorePages = false;
                RPCFTLog.WriteLogFile("[Rpc-Printing] Tiff Image last page executed.");
            }
        }

        #region Normal Host->Viewer

        /// <summary>
        /// Host -> Viewer File transfer
        /// </summary>
        private void HostToViewer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The right pane is the host-side source for this direction. An empty path, a "\"
                // root or the "Computer" pseudo-root is rejected; "Computer\" is also caught
                // because it is trimmed before the compare.
                if (RPCConstants.RightSourcePath != "" && RPCConstants.RightSourcePath.TrimEnd('\\') != "Computer" && RPCConstants.RightSourcePath != "\\")
                {
                    // The counter goes up on every click that passes the source check, even if a
                    // later check stops the click before anything is queued.
                    TransferIndex++;
                    RPCFTLog.WriteLogFile("HostToViewer_Click : " + TransferIndex.ToString());

                    int itansferindex = 0;
                    // Only multi-transfer mode passes the real index on with the message. Single
                    // mode always sends 0.
                    if (App.bSupportMultipleFT)
                    {
                        itansferindex = TransferIndex;
                    }
                    if (RPCConstants.LeftSourcePath != "\\" && RPCConstants.LeftSourcePath.TrimEnd('\\') != "Computer" && RPCConstants.LeftSourcePath != "")
                    {
                        // The write-permission probe on the destination runs only in
                        // single-transfer mode. In multi-transfer mode, an unwritable destination
                        // is not caught at this point.
                        if (!App.bSupportMultipleFT)
                        {
                            //Destination write permission check
                            var serror = String.Empty;
                            if (!LongFilePathHandler.IsPathWritable(RPCConstants.LeftSourcePath.TrimEnd('\\') + "\\", out serror))
                            {
                                UpdateProgress(strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission
                                                                             + " : " + RPCConstants.LeftSourcePath, 0);
                                return;
                            }
                        }

                        if (RightFolderListing.SelectedItems.Count != 0)
                        {
                            List<FolderItem> items = new List<FolderItem>();

                            // After a single-item drag, the item at the dragged row index is used
                            // instead of the selection. If that index is out of range, the
                            // exception is logged and the list stays empty.
                            if (m_bIsDragSingle && m_iRightListIndex >= 0 && RightFolderListing.SelectedItems.Count == 1)
                            {
                                try
                                {
                                    FolderItem selectedItem = RightFolderListing.Items[m_iRightListIndex] as FolderItem;
                                    items.Add(selectedItem);
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("Exception : HostToViewer_Click : " + ex?.ToString());
                                }
                            }
                            else
                            {
                                items = RightFolderListing.SelectedItems.Cast<FolderItem>().ToList();
                            }
                            // The drag state is cleared, so the next click goes back to using the
                            // list selection.
                            m_bIsDragSingle = false;
                            m_iRightListIndex = -1;
                            MultipleSelectedJson MultipleSelectedJson = new MultipleSelectedJson();
                            MultipleSelectedJson.TransferType = "h2v";
                            MultipleSelectedJson.tansferindex = itansferindex;
                            MultipleSelectedJson.SelectedInputList = items;
                            MultipleSelectedJson.LeftPath = RPCConstants.LeftSourcePath;
                            MultipleSelectedJson.RightPath = RPCConstants.RightSourcePath;
                            // A null sender marks the request as coming from drag and drop rather
                            // than from the button.
                            if (sender == null)
                            {
                                MultipleSelectedJson.DragnDrop = true;
                            }
                            // Producer side: ReadTransferMessages waits on the queue's semaphore,
                            // dequeues this message and starts it on a free channel.
                            MultipleTransferQue.GetInstance.EnqueMessage(MultipleSelectedJson);

                            if (App.bSupportMultipleFT)
                            {
                                // In multi-transfer mode the job is counted and the multi-transfer
                                // job display is refreshed as soon as the job is queued.
                                AddtoTotalNumberOfJobs(itansferindex);
                                UpdateMultipleTransferJobs();
                            }
                            RPCFTLog.WriteLogFile("HostToViewer_Click EnqueMessage : " + itansferindex.ToString());
                        }
                        else
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                            {
                                ReconnectionMessage.Text = strings.Message_Selectfiles_folderstotransfer;
                                // With nothing selected, a notice is shown and backupTimer is set
                                // to a 3000 ms interval, enabled, and has backupTimer_Tick
                                // attached on each such click.
                                if (backupTimer != null)
                                {
                                    backupTimer.Interval = TimeSpan.FromMilliseconds(3000);
                                    backupTimer.IsEnabled = true;
                                    backupTimer.Tick += backupTimer_Tick;
                                }
                            }));
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_Selectvaliddestinationpath, 1, "");
                        }));
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_Selectvalidsourcepaths, 1, "");
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ HostToViewer_Click : " + ex.ToString());
            }
        }
        #endregion Normal Host->Viewer

        #region Custom Functions
        /// <summary>
        /// Check write permission of a directory
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="serror"></param>
        /// <returns></returns>
        public Boolean IsDirectoryWritable(string dirPath, ref String serror)
        {
            try
            {
                // Slashes are normalized and a random file name is appended, so "C:/Temp/" becomes
                // "C:\Temp\" plus something like "k3j2x1a0.q9z".
                var tempPath = dirPath.Replace("/", "\\").TrimEnd('\\') + "\\" + System.IO.Path.GetRandomFileName();
                if (CommonEnum.GetInstance.IsFilePathMoreThan248(tempPath))
                {
                    // A probe path over the length limit is not tried. serror is set to "longpath"
                    // and execution falls through to the final return false.
                    serror = "longpath";
                }
                else
                {
                    // DeleteOnClose makes the OS remove the probe file when the stream is
                    // disposed, so a successful check leaves nothing behind.
                    using (FileStream fs = File.Create(tempPath, 1, FileOptions.DeleteOnClose))
                    {
                        RPCFTLog.WriteLogFile("Dir: " + dirPath + " is writable");
                    }
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                RPCFTLog.WriteLogFile("Dir: " + dirPath + " doesn't have write permissions");
                serror = "accessdeneid";
                return false;
            }
            catch (Exception exception)
            {
                RPCFTLog.WriteLogFile("Dir: " + dirPath + " unknown exception : " + exception.ToString());
                serror = "unknown";
                return false;
            }
            return false;
        }

        #region  MultipleTransferQue
        /// <summary>
        /// Consumer loop for the main transfer queue; it never returns, so it must run on its own
        /// thread. Each semaphore release lets it handle at most one message: it claims a free
        /// channel and either starts the transfer or hands the message to
        /// PopulateNewProgressBarViewModel as not started.
        /// </summary>
        private void ReadTransferMessages()
        {
            RPCFTLog.WriteLogFile("ReadTransferMessages Started");
            while (true)
            {
                try
                {
                    try
                    {
                        MultipleTransferQue.GetInstance.multipletransfermsgssemaphore.WaitOne();
                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("E @ ReadTransferMessages WaitOne : " + e.ToString());
                        // If WaitOne throws, the loop sleeps 1.5 s and then still checks the
                        // queue, instead of spinning on the error.
                        Thread.Sleep(1500);
                    }

                    int channelnumber = 0;
                    // The default connection pair 0 and 1 belongs to channel 0. Any other channel
                    // n uses n and n+1, so channel 3 uses 3 and 4.
                    int con1 = 0, con2 = 1;
                    if (MultipleTransferQue.GetInstance.IsQueContainsMsgs())
                    {
                        RPCFTLog.WriteLogFile("IsQueContainsMsgs : true");
                        MultipleSelectedJson sTransferMsg = MultipleTransferQue.GetInstance.DequeMessage();
                        if (sTransferMsg != null)
                        {
                            int itansferindex = sTransferMsg.tansferindex;
                            RPCFTLog.WriteLogFile("itansferindex : " + itansferindex.ToString());
                            // IsAnyChannelFree reports through the ref parameter which channel was
                            // claimed. Its return value decides between starting now and only
                            // creating a waiting progress entry.
                            if (IsAnyChannelFree(ref channelnumber))
                            {
                                RPCFTLog.WriteLogFile("IsAnyChannelFree true itansferindex : " + itansferindex.ToString() + ", channelnumber : " + channelnumber.ToString());
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    // Channel 0 locks both file panes, the refresh buttons and
                                    // both transfer buttons on the UI thread for as long as that
                                    // transfer runs.
                                    if (channelnumber == 0)
                                    {
                                        LeftTopPanel.IsHitTestVisible = false;
                                        RightTopPanel.IsHitTestVisible = false;
                                        LocalRefresh.IsHitTestVisible = false;
                                        RemoteRefresh.IsHitTestVisible = false;
                                        RightFolderListing.IsHitTestVisible = false;
                                        LeftFolderListing.IsHitTestVisible = false;
                                        viewerToHost.IsEnabled = false;
                                        hostToViewer.IsEnabled = false;
                                    }

                                }));
                                bool bUDPtransfer = false;
                                // Non-zero channels are flagged as UDP transfers, get a progress
                                // row first, and then connect and transfer on a new thread.
                                // Channel 0 calls StartV2HOrH2VTransfer directly on this loop's
                                // thread.
                                if (channelnumber != 0)
                                {
                                    con1 = channelnumber;
                                    con2 = channelnumber + 1;
                                    bUDPtransfer = true;

                                    PopulateNewProgressBarViewModel(channelnumber, sTransferMsg, itansferindex, true);

                                    Thread transfer_Start_Thread = new Thread(() =>
                                    {
                                        CheckForSocketConnectionAndStartTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, bUDPtransfer);
                                    });
                                    // The worker thread is set to the single-threaded apartment
                                    // before it is started, because the apartment state cannot be
                                    // changed once a thread is running.
                                    transfer_Start_Thread.SetApartmentState(ApartmentState.STA);
                                    transfer_Start_Thread.Start();
                                }
                                else
                                {
                                    StartV2HOrH2VTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, bUDPtransfer);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("IsAnyChannelFree false : " + itansferindex.ToString());
                                // With no free channel, the message is not started here. It is
                                // passed to PopulateNewProgressBarViewModel with false instead of
                                // true.
                                PopulateNewProgressBarViewModel(channelnumber, sTransferMsg, itansferindex, false);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("ReadTransferMessages sTransferMsg is NULL");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("IsQueContainsMsgs : false");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ ReadTransferMessages : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Consumer loop for the wait queue, driven by its own semaphore in the same way as
        /// ReadTransferMessages. It resumes a transfer whose progress row already exists, found by
        /// TransferIndex. It skips the socket check, and it starts the transfer on this loop's
        /// thread for every channel.
        /// </summary>
        private void ReadTransferWaitMessages()
        {
            RPCFTLog.WriteLogFile("ReadTransferWaitMessages Started");
            while (true)
            {
                try
                {
                    try
                    {
                        MultipleTransferQue.GetInstance.multipletransfermsgswaitsemaphore.WaitOne();
                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("E @ ReadTransferWaitMessages WaitOne : " + e.ToString());
                        Thread.Sleep(1500);
                    }

                    int channelnumber = 0;
                    int con1 = 0, con2 = 1;
                    if (MultipleTransferQue.GetInstance.IsWaitQueContainsMsgs())
                    {
                        RPCFTLog.WriteLogFile("IsWaitQueContainsMsgs : true");
                        MultipleSelectedJson sTransferMsg = MultipleTransferQue.GetInstance.DequeWaitMessage();
                        if (sTransferMsg != null)
                        {
                            int itansferindex = sTransferMsg.tansferindex;
                            RPCFTLog.WriteLogFile("itansferindex : " + itansferindex.ToString());
                            if (IsAnyChannelFree(ref channelnumber))
                            {
                                RPCFTLog.WriteLogFile("ReadTransferWaitMessages IsAnyChannelFree true itansferindex : " + itansferindex.ToString() + ", channelnumber : " + channelnumber.ToString());
                                if (channelnumber != 0)
                                {
                                    con1 = channelnumber;
                                    // Same connection-pair rule as the main loop: channel n uses n
                                    // and n+1; channel 0 keeps 0 and 1.
                                    con2 = channelnumber + 1;
                                }
                                {
                                    // The existing progress entry is looked up by transfer index.
                                    // Only the first match is used.
                                    var SelectedProgressBarViewModelQuery = from x in this.MultipleFTList
                                                                            where x.TransferIndex == itansferindex
                                                                            select x;

                                    var SelectedProgressBarViewModel = SelectedProgressBarViewModelQuery.FirstOrDefault();
                                    if (SelectedProgressBarViewModel != null)
                                    {
                                        // The entry is marked running and bound to the claimed
                                        // channel before the transfer starts, so its cancel action
                                        // refers to the right channel.
                                        SelectedProgressBarViewModel.IsTransferGoingOn = true;
                                        SelectedProgressBarViewModel.ProgressBarCancelToolTip = "Cancel";
                                        SelectedProgressBarViewModel.ChannelNumber = channelnumber;
                                        RPCFTLog.WriteLogFile("ReadTransferWaitMessages SelectedProgressBarViewModel path : " + SelectedProgressBarViewModel.ProgressBarDisplayFilePath);

                                        // The UDP flag is derived from the channel: true for any
                                        // channel other than 0.
                                        StartV2HOrH2VTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, channelnumber != 0);
                                    }
                                    else
                                    {
                                        // With no progress entry to resume, the claimed channel is
                                        // passed to UpdateMultipleTransferChannel and the message
                                        // is not started.
                                        UpdateMultipleTransferChannel(channelnumber);

                                        RPCFTLog.WriteLogFile("ReadTransferWaitMessages SelectedProgressBarViewModel is null");
                                    }
                                }
                            }
                            else
                            {
                                // When no channel is free, the dequeued message is only logged;
                                // this loop does not put it back on any queue.
                                RPCFTLog.WriteLogFile("ReadTransferWaitMessages IsAnyChannelFree false : " + itansferindex.ToString());
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("ReadTransferWaitMessages sTransferMsg is NULL");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("IsWaitQueContainsMsgs : false");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ ReadTransferWaitMessages : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Thread body for non-zero channels: it makes sure the channel's connection is set up,
        /// then runs the transfer. Any exception is logged so it does not escape the worker thread.
        /// </summary>
        public void CheckForSocketConnectionAndStartTransfer(int channelnumber, int con1, int con2, MultipleSelectedJson sTransferMsg, int itansferindex, bool bUDPtransfer)
        {
            try
            {
                CheckForSocketConnection(channelnumber);
                StartV2HOrH2VTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, bUDPtransfer);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckForSocketConnectionAndStartTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Makes sure the given channel has a ViewerMainClass with a live connection, creating or
        /// restarting one when needed. It returns true when nothing needed doing or the connection
        /// started. It returns false when the handshake send or StartConnection failed, in which
        /// case reconnection was already triggered for connType 1 to 4.
        /// </summary>
        public bool CheckForSocketConnection(int channelnumber, bool breconnection = false)
        {
            bool bStartCon = false;
            int FreePort = 0;
            // A channel seen for the first time gets a new ViewerMainClass in ViewerMainClassDic
            // and always goes through the handshake.
            if (!ViewerMainClassDic.ContainsKey(channelnumber))
            {
                ViewerMainClassDic[channelnumber] = new ViewerMainClass(this, channelnumber);
                bStartCon = true;
                RPCFTLog.WriteLogFile(channelnumber + " -> CheckForSocketConnection - new obj");
            }
            else
            {
                if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    // For connType 2, 4 or 6, an existing channel reconnects only when it has no
                    // web socket client and its UDP connection has not succeeded. For other types,
                    // only a missing LanSocket triggers a reconnect.
                    if (ViewerMainClassDic[channelnumber].webSockClient == null && !ViewerMainClassDic[channelnumber].IsUDPConnSuccess)
                    {
                        bStartCon = true;
                        RPCFTLog.WriteLogFile(channelnumber + " -> CheckForSocketConnection old obj tcp");
                    }
                }
                else
                {
                    if (ViewerMainClassDic[channelnumber].LanSocket == null)
                    {
                        bStartCon = true;
                        RPCFTLog.WriteLogFile(channelnumber + " -> CheckForSocketConnection old obj lan");
                    }
                }
            }
            RPCFTLog.WriteLogFile(channelnumber + " -> bStartCon : " + bStartCon);
            if (bStartCon)
            {
                // BestViewerAndHostProxy, when set, takes over from App.proxy, both in the
                // handshake and in StartConnection.
                string vproxy = App.proxy;
                if (!string.IsNullOrEmpty(App.BestViewerAndHostProxy))
                {
                    vproxy = App.BestViewerAndHostProxy;
                }

                try
                {
                    // The lock keeps handshakes from several channel threads from mixing their
                    // bytes on the single shared SocketCommunication. Each handshake is a 1-byte
                    // value of 75 followed by the 4-byte channel number, which BitConverter
                    // encodes in machine byte order (channel 2 gives 02 00 00 00 on
                    // little-endian).
                    lock (_lockSend75Object)
                    {
                        byte[] bArray = { 75 };
                        SocketCommunication.GetInstance.Send(bArray, 1, 0, false);
                        byte[] bcnArray = BitConverter.GetBytes(channelnumber);
                        SocketCommunication.GetInstance.Send(bcnArray, 4, 0, false);
                        // For connType 1 or 3, a port may follow. Server and dynamic-server roles
                        // pick a local free port and send it; the dynamic-client role reads the
                        // peer's 4-byte port instead. Older peers with multi-port support also get
                        // a locally chosen port, and with neither version check FreePort stays 0.
                        if (App.connType == 1 || App.connType == 3)
                        {
                            if (VersionCheckForDynamicClientServerSupport())
                            {
                                if (lanConnectionType == LanConnectionType.server || lanConnectionType == LanConnectionType.dynamicserver)
                                {
                                    FreePort = GetOpenPort();
                                    RPCFTLog.WriteLogFile(channelnumber + " -> FreePort : " + FreePort);
                                    byte[] bportnoArray = BitConverter.GetBytes(FreePort);
                                    SocketCommunication.GetInstance.Send(bportnoArray, 4, 0, false);
                                }
                                else if (lanConnectionType == LanConnectionType.dynamicclient)
                                {
                                    byte[] bportnoArray = new byte[4];
                                    SocketCommunication.GetInstance.Receive(ref bportnoArray, 4, 0, 0, false);
                                    FreePort = BitConverter.ToInt32(bportnoArray, 0);
                                    RPCFTLog.WriteLogFile(channelnumber + " -> Get FreePort : " + FreePort);
                                }
                            }
                            else if (VersionCheckForPortNumberMultipleLanConnection())
                            {
                                FreePort = GetOpenPort();
                                RPCFTLog.WriteLogFile(channelnumber + " -> FreePort : " + FreePort);
                                byte[] bportnoArray = BitConverter.GetBytes(FreePort);
                                SocketCommunication.GetInstance.Send(bportnoArray, 4, 0, false);
                            }
                        }
                        else if (App.connType == 2 || App.connType == 4)
                        {
                            if (VersionCheckForDynamicBestProxySupport())
                            {
                                // The proxy is sent length-prefixed: a 4-byte length and then the
                                // UTF-8 bytes, so a 10-character ASCII proxy sends length 10 and
                                // then 10 bytes. A null proxy makes GetBytes throw, which lands in
                                // the catch below.
                                byte[] strarray = Encoding.UTF8.GetBytes(vproxy);
                                int intLength = strarray.Length;
                                byte[] strLength = BitConverter.GetBytes(intLength);
                                SocketCommunication.GetInstance.Send(strLength, 4, 0, false);
                                SocketCommunication.GetInstance.Send(strarray, intLength, 0, false);
                                RPCFTLog.WriteLogFile(channelnumber + " -> vproxy : " + vproxy);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any send or receive failure in the handshake starts reconnection and returns
                    // false before StartConnection is tried.
                    InitiateReconnection("CheckForSocketConnection send 75 protocol", 0, ex.ToString());
                    return false;
                }

                // A reconnection waits 3 s after the handshake before connecting.
                if(breconnection)
                    Thread.Sleep(3000);

                // StartConnection gets the negotiated port (0 when none was exchanged) and the
                // chosen proxy.
                bool bStart = ViewerMainClassDic[channelnumber].StartConnection(FreePort, vproxy);
                if (bStart)
                {
                    if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                    {
                        // UDP pairing is restarted only on a reconnection, when the peer version
                        // supports UDP and the connection is not long-range.
                        if (breconnection && VersionCheckForUdpSupport() && !bLongRangeConnection)
                        {
                            ViewerMainClassDic[channelnumber].bIsReconnection = true;
                            ViewerMainClassDic[channelnumber].StartSendUDPLocalPairInfoThread();
                        }
                    }
                }
                else
                {
                    // A failed start triggers reconnection only for connType 1 to 4. connType 6
                    // just returns false.
                    if (App.connType == 1 || App.connType == 3)
                    {
                        InitiateReconnection("CheckForSocketConnection send 75 protocol lan", 0, "");
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        InitiateReconnection("CheckForSocketConnection send 75 protocol tcp", 0, "");
                    }

                    return false;
                }
            }
            return true;
        }

        #endregion
        #endregion

    }
}
