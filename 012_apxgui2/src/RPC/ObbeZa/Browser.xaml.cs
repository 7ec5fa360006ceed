/*
 * Receives files and file lists from the remote side over the shared SocketCommunication
 * singleton, writes them under the viewer's root folder, and closes the file transfer window.
 * InitiateBackupFromHost sends command byte 21, then the path list (HostBackupList), then reads
 * back the enumerated items (ReceiveEnumeratedItemListFromHost) and an 8-byte total size. Files
 * are then received chunk by chunk by StartRestoreEngine into a temporary file, which is moved
 * into place and given the received timestamp. The methods share the Browser fields
 * RemoteItemsParentPathList, FileSizeArray, ExistingItemDictionary, skipFileListH2V and
 * TotalSizeToSkipH2V, plus static App flags such as stopFT, H2VStop and connType. The close
 * methods each send a single command byte, tear down connections and threads, and end the process.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using GongSolutions.Wpf.DragDrop;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using System.Drawing.Drawing2D;
using Odyssey;
// using EditableTextBlock;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows.Shapes;
using ObbeZa.Properties;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.IO.Compression;
using System.Net.WebSockets;
using WebSocketClient;
using Newtonsoft.Json;
using WebSocketClient_Con2;
using System.Windows.Input;
// using RPCFTViewer.SelfUpdate;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ObbeZa
{
	/// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
	public partial class Browser : Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Reads one file's chunks from connection con and appends them to TempFilepath until a
        /// length header below 1 arrives, then moves the temp file to filePath and sets its write
        /// time from lmdFile. Only stopwatch.Elapsed is read, for progress. Each call adds a
        /// FileDetails JSON record to App.JsonArray unless an identical record is already there.
        /// Exceptions from the receive loop are logged, recorded as aborted and rethrown to the
        /// caller, so the move and timestamp steps after the finally block are skipped on that
        /// path.
        /// </summary>
        private void StartRestoreEngine(string filePath, long originalSize, string lmdFile, string TempFilepath, ref Stopwatch stopwatch, int con = 0)
        {
            // Only a copy of filePath, passed to UpdateComment and used in a log message.
            string parentPath = filePath;
            bool isCompressionUsed = false;
            long transferredSize = 0;
            // Append mode keeps any bytes already in TempFilepath and creates the file if it is
            // absent. transferredSize counts only the bytes written during this call, and the
            // finally block compares it with originalSize.
            FileStream fileStream = new FileStream(TempFilepath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
            try
            {
                // Evaluated once, before the loop, and decides whether acknowledgment bytes (value
                // 68) are sent for the data chunks.
                int isTransferAlreadyDone = VersionCheckForAckFix();
                int chunkCount = 0;
                while (true)
                {
                    byte[] tempArray = new byte[4];
                    // Every chunk starts with a 4-byte header read with BitConverter, so it uses
                    // the machine's byte order.
                    int k = SocketCommunication.GetInstance.Receive(ref tempArray, 4, 0, con);

                    int initialLen = BitConverter.ToInt32(tempArray, 0);
                    // Any header of 0 or below ends the loop. A value of -5 stops the transfer,
                    // and every other such value ends it normally after the empty-file handling
                    // below.
                    if (initialLen < 1)
                    {
                        if (App.TestingLogEnable)
                        { RPCFTLog.WriteLogFile("initialLen < 1 :" + initialLen); }
                        if (initialLen == -5)
                        {
                            // With App.stopFT set, the code after the loop deletes the temp file
                            // instead of moving it to filePath.
                            App.stopFT = true;
                            if (App.TestingLogEnable)
                            { RPCFTLog.WriteLogFile("stopFT"); }
                            break;
                        }
                        try
                        {
                            // An empty destination file is created only when the version check
                            // passes, the host is not a MAC, RPC_FT_V_OSTYPE is not 6, and
                            // filePath does not exist yet.
                            if (VersionCheckForAckFix()>=0 && !App.ISHostMAC && RPC_FT_V_OSTYPE != 6 && !System.IO.File.Exists(filePath))
                            {
                                // For a zero-size file this adds a record with status FT_ABORTED,
                                // and transferred_size holds the raw "0" rather than a
                                // SizeConvertor result.
                                if (originalSize == 0)
                                {
                                    FileDetails fileDetails = new FileDetails();
                                    // The name is the text after the last backslash. With no
                                    // backslash, LastIndexOf gives -1, so Substring(0) keeps the
                                    // whole path.
                                    fileDetails.file_name = filePath.Substring(filePath.LastIndexOf('\\') + 1);
                                    fileDetails.file_size = SizeConvertor(originalSize.ToString());
                                    fileDetails.transferred_size = originalSize.ToString();
                                    fileDetails.transfer_type = RPCConstants.FT_DOWNLOAD;
                                    fileDetails.viewer_type = "1";
                                    fileDetails.host_name = App.decodedhostdesc;
                                    fileDetails.machine_id = App.MACID;
                                    fileDetails.transfer_status = RPCConstants.FT_ABORTED;
                                    IniFile ini = new IniFile("RPCSettings.ini");
                                    string RegHostDesc = ini.Read("Host Description", "RegSettings");
                                    string serType = ini.Read("ServiceType", "General Settings");
                                    // For connType 1 or 3 the viewer IP comes from
                                    // App.ViewerLocalIP. For every other connType it is read from
                                    // the IP key under "General Settings".
                                    if (App.connType == 1 || App.connType == 3)
                                    {
                                        fileDetails.viewer_ip = App.ViewerLocalIP;
                                    }
                                    else
                                    {
                                        fileDetails.viewer_ip = ini.Read("IP", "General Settings");
                                    }

                                    // The host IP is read from an ini section named by
                                    // App.hostMacID, not from a fixed section.
                                    fileDetails.host_ip = ini.Read("hostpublicIP", App.hostMacID);

                                    // The registered host description is used as viewer_name only
                                    // when both it and ServiceType are non-empty. Otherwise
                                    // ProfileName is used.
                                    if (!string.IsNullOrEmpty(RegHostDesc) && !string.IsNullOrEmpty(serType))
                                    {
                                        fileDetails.viewer_name = RegHostDesc;
                                    }
                                    else
                                    {
                                        fileDetails.viewer_name = ini.Read("ProfileName", "General Settings");
                                    }

                                    string serialize_fileDetails = JsonConvert.SerializeObject(fileDetails);

                                    // Duplicates are detected by comparing the exact serialized
                                    // string, so a record is added only if no identical JSON is
                                    // already present.
                                    if (!App.JsonArray.Contains(serialize_fileDetails))
                                    {
                                        App.JsonArray.Add(serialize_fileDetails);
                                    }

                                }
                                // Creating the file and disposing it at once leaves a zero-length
                                // file at filePath.
                                using (var stream = System.IO.File.Create(filePath))
                                {
                                    if (App.TestingLogEnable)
                                    { RPCFTLog.WriteLogFile("empty file created for path: " + parentPath); }
                                }
                                // The lmdFile string is parsed with Convert.ToDateTime, so the
                                // current culture decides how it is read, and the result is
                                // applied as a UTC write time.
                                System.IO.File.SetLastWriteTimeUtc(filePath, Convert.ToDateTime(lmdFile));
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure here is only logged; the break below still ends the loop.
                            RPCFTLog.WriteLogFile(" Exception while creating 0 kb file : " + e.Message);
                        }
                        // Reached for every non-positive header other than -5, whether or not an
                        // empty file was created.
                        break;
                    }
                    // Counts only data chunks, because terminating headers break out of the loop
                    // before this point.
                    chunkCount++;
                    if (isTransferAlreadyDone >= 0)
                    {
                        // This log line is written for every data chunk on this path, even when
                        // the 25-chunk rule below sends nothing.
                        RPCFTLog.WriteLogFile("Send 68");
                        // When the second version check passes and RPC_FT_H_OSTYPE is 1, byte 68
                        // goes out only on chunks 25, 50, 75 and so on; otherwise it goes out
                        // after every chunk. For 60 chunks that is 2 bytes instead of 60.
                        if (VersionCheckForAckAfter25Chunk() >= 0 && RPC_FT_H_OSTYPE == 1)
                        { 
                            if (chunkCount % 25 == 0)
                            {
                                byte[] acknowledgment = new byte[1];
                                acknowledgment[0] = Convert.ToByte(68);
                                SocketCommunication.GetInstance.Send(acknowledgment, 1, con);
                            }
                        }
                        else
                        {
                            byte[] acknowledgment = new byte[1];
                            acknowledgment[0] = Convert.ToByte(68);
                            SocketCommunication.GetInstance.Send(acknowledgment, 1, con);
                        }
                    }
                    byte[] isComp = new byte[4];
                    // This second 4-byte field is both a flag and a length. A value of 0 selects
                    // the branches that read uncompressed data. Any other value is the byte count
                    // of the compressed payload.
                    k = SocketCommunication.GetInstance.Receive(ref isComp, 4, 0, con); //COMP/NONCOMP


                    int IsCompressed = BitConverter.ToInt32(isComp, 0);
                    // isCompressionUsed ends up true only when the field is 0, and that value
                    // leads to the uncompressed branches below, because they test
                    // !isCompressionUsed for the compressed case.
                    if (IsCompressed == 0)
                    {
                        isCompressionUsed = true;
                    }
                    else
                    {
                        isCompressionUsed = false;
                    }
                    // For connType 2 or 4, or a MAC host passing the encryption-removal version
                    // check, chunks arrive without encryption and with no extra length field.
                    // Every other connection reads an extra length field and decrypts.
                    if (App.connType == 2 || App.connType == 4 || (App.ISHostMAC && VersionCheckForRemoveEncryption() >= 0))
                    {
                        if (!isCompressionUsed)
                        {
                            //receives compressed data
                            byte[] CompressedData = new byte[IsCompressed];
                            // The buffer is sized from the field read above, not from initialLen.
                            k = SocketCommunication.GetInstance.Receive(ref CompressedData, IsCompressed, 0, con);
                            if (CompressedData == null)
                            {
                                RPCFTLog.WriteLogFile("CompressedData is null");
                            }

                            // The uncompressed output is what gets written and counted, so
                            // transferredSize tracks bytes on disk, not bytes on the wire.
                            byte[] uncompressedBytes = compressTool.UncompressData(CompressedData);
                            if (uncompressedBytes == null)
                            {
                                RPCFTLog.WriteLogFile("uncompressedBytes is null");
                            }

                            // An empty result writes nothing and adds nothing to transferredSize.
                            if (uncompressedBytes.Length != 0)
                            {
                                try
                                {
                                    fileStream.Write(uncompressedBytes, 0, uncompressedBytes.Length);
                                    transferredSize += uncompressedBytes.Length;
                                }
                                catch (Exception e)
                                {
                                    // A failed write marks the transfer as partly failed and the
                                    // loop carries on with the next chunk. The lost bytes are not
                                    // counted, so the finally block records the file as aborted.
                                    App.H2VPartialTransferFailure = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            //receive non compressed data
                            byte[] NormalData = new byte[initialLen];
                            // In this branch initialLen is both the chunk header and the exact
                            // payload size.
                            k = SocketCommunication.GetInstance.Receive(ref NormalData, initialLen, 0, con);
                            if (NormalData == null)
                            {
                                RPCFTLog.WriteLogFile("NormalData is null");
                            }
                            if (NormalData.Length != 0)
                            {
                                try
                                {
                                    fileStream.Write(NormalData, 0, NormalData.Length);
                                    transferredSize += NormalData.Length;
                                }
                                catch (Exception e)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                }
                            }
                        }

                    }
                    else
                    {
                        // The encrypted payload has its own length field, separate from
                        // initialLen, because the encrypted size differs from the plain size.
                        byte[] chunkLenArr = new byte[4];
                        k = SocketCommunication.GetInstance.Receive(ref chunkLenArr, 4, 0, con);
                        int encryptedchunkLen = BitConverter.ToInt32(chunkLenArr, 0);
                        if (!isCompressionUsed)
                        {
                            //receives encrypted and compressed data
                            byte[] encryptedCompressedData = new byte[encryptedchunkLen];
                            k = SocketCommunication.GetInstance.Receive(ref encryptedCompressedData, encryptedchunkLen, 0, con);

                             // The steps are undone in reverse order: decrypt first, then
                             // uncompress the decrypted bytes.
                             byte[] compressedData = encryptTool.DecryptData(encryptedCompressedData);

                            //decompress
                            byte[] uncompressedBytes = compressTool.UncompressData(compressedData);

                            if (uncompressedBytes.Length != 0)
                            {
                                try
                                {
                                    fileStream.Write(uncompressedBytes, 0, uncompressedBytes.Length);
                                    transferredSize += uncompressedBytes.Length;
                                }
                                catch (Exception e)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                }
                            }
                        }
                        else
                        {
                            //receive encrypted not compress
                            byte[] dataBuffer = new byte[encryptedchunkLen];
                            k = SocketCommunication.GetInstance.Receive(ref dataBuffer, encryptedchunkLen, 0, con);
                            // This branch only decrypts; the decrypted bytes are written as they
                            // are.
                            byte[] plaintext = encryptTool.DecryptData(dataBuffer);

                            if (plaintext.Length != 0)
                            {
                                try
                                {
                                    fileStream.Write(plaintext, 0, plaintext.Length);
                                    transferredSize += plaintext.Length;
                                }
                                catch (Exception e)
                                {
                                    App.H2VPartialTransferFailure = true;
                                    RPCFTLog.WriteLogFile("Couldnot write the file at " + filePath + "\n e: " + e.Message.ToString());
                                }
                            }
                        }

                    }

                    // Progress is reported with the header value initialLen, not with the number
                    // of bytes actually written for this chunk.
                    UpdateComment(parentPath, initialLen, originalSize, stopwatch.Elapsed, con);
                }
            }
            catch (Exception e)
            {
                // Sets fileStream to null after closing, so the finally block skips its own
                // record. Each exception therefore produces one aborted record, not two.
                if (fileStream != null)
                {
                    fileStream.Flush(true);
                    fileStream.Close();
                    fileStream = null;

                    FileDetails fileDetails = new FileDetails();
                    fileDetails.file_name = filePath.Substring(filePath.LastIndexOf('\\') + 1);
                    fileDetails.file_size = SizeConvertor(originalSize.ToString());
                    // Unlike the empty-file record, transferred_size here goes through
                    // SizeConvertor.
                    fileDetails.transferred_size = SizeConvertor(transferredSize.ToString());
                    fileDetails.transfer_type = RPCConstants.FT_DOWNLOAD;
                    fileDetails.viewer_type = "1";
                    fileDetails.host_name = App.decodedhostdesc;
                    fileDetails.machine_id = App.MACID;
                    fileDetails.transfer_status = RPCConstants.FT_ABORTED;
                    IniFile ini = new IniFile("RPCSettings.ini");
                    string RegHostDesc = ini.Read("Host Description", "RegSettings");
                    string serType = ini.Read("ServiceType", "General Settings");
                    if (App.connType == 1 || App.connType == 3)
                    {
                        fileDetails.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        fileDetails.viewer_ip = ini.Read("IP", "General Settings");
                    }

                    fileDetails.host_ip = ini.Read("hostpublicIP", App.hostMacID);

                    if (!string.IsNullOrEmpty(RegHostDesc) && !string.IsNullOrEmpty(serType))
                    {
                        fileDetails.viewer_name = RegHostDesc;
                    }
                    else
                    {
                        fileDetails.viewer_name = ini.Read("ProfileName", "General Settings");
                    }

                    string serialize_fileDetails = JsonConvert.SerializeObject(fileDetails);

                    if (!App.JsonArray.Contains(serialize_fileDetails))
                    {
                        App.JsonArray.Add(serialize_fileDetails);
                    }

                }
                RPCFTLog.WriteLogFile("Exception in RestoreitemForDragAndDrop [" + filePath+ "][ " + e.ToString() + "]");
                // Rethrows so the caller sees the failure. The move and timestamp code after the
                // finally block does not run.
                throw e; //Make sure u throw the exception so we can catch it in the caller function
            }
            finally
            {
                // Runs after a normal break, because fileStream is still set on that path. The
                // status is FT_SUCCESS only on an exact byte match: originalSize 1000 with chunks
                // of 600 and 400 written gives success, while 600 written gives aborted.
                if (fileStream != null)
                {
                    fileStream.Flush(true);
                    fileStream.Close();
                    fileStream = null;

                    FileDetails fileDetails = new FileDetails();
                    fileDetails.file_name = filePath.Substring(filePath.LastIndexOf('\\') + 1);
                    fileDetails.file_size = SizeConvertor(originalSize.ToString());
                    fileDetails.transferred_size = SizeConvertor(transferredSize.ToString());
                    fileDetails.transfer_type = RPCConstants.FT_DOWNLOAD;
                    fileDetails.viewer_type = "1";
                    fileDetails.host_name = App.decodedhostdesc;
                    fileDetails.machine_id = App.MACID;
                    // Only bytes written in this call are compared, so any data that was already
                    // in the appended temp file does not count toward the match.
                    if (originalSize == transferredSize)
                    {
                        fileDetails.transfer_status = RPCConstants.FT_SUCCESS;
                    }
                    else
                    {
                        fileDetails.transfer_status = RPCConstants.FT_ABORTED;
                    }
                    IniFile ini = new IniFile("RPCSettings.ini");
                    string RegHostDesc = ini.Read("Host Description", "RegSettings");
                    string serType = ini.Read("ServiceType", "General Settings");
                    if (App.connType == 1 || App.connType == 3)
                    {
                        fileDetails.viewer_ip = App.ViewerLocalIP;
                    }
                    else
                    {
                        fileDetails.viewer_ip = ini.Read("IP", "General Settings");
                    }

                    fileDetails.host_ip = ini.Read("hostpublicIP", App.hostMacID);

                    if (!string.IsNullOrEmpty(RegHostDesc) && !string.IsNullOrEmpty(serType))
                    {
                        fileDetails.viewer_name = RegHostDesc;
                    }
                    else
                    {
                        fileDetails.viewer_name = ini.Read("ProfileName", "General Settings");
                    }

                    string serialize_fileDetails = JsonConvert.SerializeObject(fileDetails);

                    if (!App.JsonArray.Contains(serialize_fileDetails))
                    {
                        App.JsonArray.Add(serialize_fileDetails);
                    }
                }
            }
            // Only a transfer that was not stopped replaces the destination. A stopped one
            // discards the temp file in the else branch.
            if (!App.stopFT)
            {
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        RPCFTLog.WriteLogFile("Overwriting Existing file at " + filePath);
                        // Attributes are reset to Normal first, so a read-only destination can
                        // still be deleted before the temp file is renamed into its place with
                        // Directory.Move.
                        File.SetAttributes(filePath, FileAttributes.Normal);
                        File.Delete(filePath);
                        Directory.Move(TempFilepath, filePath);
                    }
                    catch (Exception e) //exception if file is open
                    {
                        // If the delete or move fails, for example because the destination is
                        // open, the temp file is moved beside it with "RPC" prefixed to the name:
                        // C:\d\a.txt becomes C:\d\RPCa.txt.
                        RPCFTLog.WriteLogFile("File deletion failed [" + filePath + "]" + e.ToString());
                        int lastoffset = filePath.LastIndexOf("\\");
                        string fileName = filePath.Substring(lastoffset + 1);
                        string newFilePath = filePath.Substring(0, lastoffset) + "\\RPC" + fileName;
                        RPCFTLog.WriteLogFile("NewFilePath [" + newFilePath + "]");
                        Directory.Move(TempFilepath, newFilePath);
                    }
                }
                else
                {
                    // With no existing destination this is a straight rename. An exception here is
                    // not caught in this method.
                    Directory.Move(TempFilepath, filePath);
                }

                try
                {
                    try
                    {
                        // Parses lmdFile by hand as month/day/year followed by a space and an
                        // H:m:s time. Split('/') gives month, day and "year time", and Split(null)
                        // splits that last part on whitespace. This avoids depending on the
                        // current culture.
                        String[] dateString = lmdFile.Split('/');
                        String year = dateString[2].Split(null)[0];
                        String time = dateString[2].Split(null)[1];
                        String[] timeelements = time.Split(':');
                        DateTime dt = new DateTime(Convert.ToInt32(year), Convert.ToInt32(dateString[0]), Convert.ToInt32(dateString[1]), Convert.ToInt32(timeelements[0]), Convert.ToInt32(timeelements[1]), Convert.ToInt32(timeelements[2]));
                        // Applied as local time, unlike the UTC setter used for empty files above.
                        System.IO.File.SetLastWriteTime(filePath, dt);
                    }
                    catch (Exception e)
                    {
                        // Fallback when the manual parse fails, using culture-dependent parsing.
                        // If this also throws, the outer catch only logs it.
                        System.IO.File.SetLastWriteTime(filePath, Convert.ToDateTime(lmdFile));
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("last write for " + filePath + " couldnot be updated updated. Exception: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    // On a stop, only the temp file is removed; filePath is left untouched.
                    if (System.IO.File.Exists(TempFilepath))
                    {
                        File.SetAttributes(TempFilepath, FileAttributes.Normal);
                        File.Delete(TempFilepath);
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Couldn't delete " + TempFilepath + ". Exception: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Runs synchronously on the UI thread through the Dispatcher, so it can be called from
        /// worker threads. It disables the grid and dims it to 0.3 opacity, and any exception is
        /// discarded.
        /// </summary>
        public void FTGridDisable()
        {
            try{
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate()
            {
                FTGrid.IsEnabled = false;
                FTGrid.Opacity = 0.3;
            });
            }
            catch (Exception e)
            {
            
            }
        }
        /// <summary>
        /// Call with true before false. true saves the current WindowState, restores a minimized
        /// window and activates it; false puts back the state saved by the last true call.
        /// </summary>
        public void FTGridActivate(bool activate)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate()
            {
                if (activate)
                {
                    PreviousWindowstate = WindowState;
                    if (this.WindowState == System.Windows.WindowState.Minimized)
                        this.WindowState = System.Windows.WindowState.Normal;
                    Activate();

                }
                else
                {
                    WindowState = PreviousWindowstate;
                }
            });
        }
        /// <summary>
        /// Passes all four arguments unchanged to OnProgressBarStatusChanged.
        /// </summary>
        private void ProgressBarStatusChangedcallback(string currentpath, long rate, string displaymessage, int con)
        {
            OnProgressBarStatusChanged(currentpath, rate, displaymessage, con);
        }


        /// <summary>
        /// Decrypts, then uncompresses, then appends one chunk to finalDestination. The file is
        /// opened and closed on each call, so successive calls append in call order.
        /// </summary>
        public void SendChunkForReverseProcessing(byte[] finalSourceData)
        {
            byte[] plaintext = encryptTool.DecryptData(finalSourceData);
            byte[] decompressFile = compressTool.UncompressData(plaintext);

            using (FileStream fileStream = new FileStream(finalDestination, System.IO.FileMode.Append, System.IO.FileAccess.Write))
            {
                fileStream.Write(decompressFile, 0, decompressFile.Length);
            }
        }

        /// <summary>
        /// Same as SendChunkForReverseProcessing but without the uncompress step, for chunks that
        /// were only encrypted.
        /// </summary>
        public void SendChunkForReverseProcessingWithoutCompress(byte[] finalSourceData)
        {

            byte[] plaintext = encryptTool.DecryptData(finalSourceData);

            using (FileStream fileStream = new FileStream(finalDestination, System.IO.FileMode.Append, System.IO.FileAccess.Write))
            {
                fileStream.Write(plaintext, 0, plaintext.Length);
            }
        }

        /// <summary>
        /// Sends each path on connection 0 as a 4-byte length followed by its UTF-8 bytes, and ends
        /// the list with a 4-byte terminator. Returns false only when App.H2VStop is set, in which
        /// case the terminator is -5 instead of 0. In drag-and-drop mode it also collects each
        /// item's parent folder in RemoteItemsParentPathList, which
        /// ReceiveEnumeratedItemListFromHost later uses to make relative paths.
        /// </summary>
        private bool HostBackupList(CArchiveList list)
        {
            RemoteItemsParentPathList.Clear();
            bool bFlag = true;
            int len = 0;
            int count = 0;
            foreach (var item in list.m_strList)
            {
                if (App.H2VdragAndDrop)
                {
                    // Strips trailing backslashes and keeps the text up to and including the last
                    // remaining backslash. "C:\a\b\" and "C:\a\f.txt" both give "C:\a\".
                    var folderPath = item.Substring(0, item.TrimEnd(new char[] { '\\' }).LastIndexOf("\\") + 1);
                    if (!RemoteItemsParentPathList.Contains(folderPath))
                        RemoteItemsParentPathList.Add(folderPath);
                }
                // Once H2VStop is set, the remaining items are not sent, but the loop still runs
                // over them and still collects their parent folders.
                if (!App.H2VStop)
                {
                    // For connType 2 or 4, sending pauses 50 ms before items 101, 201 and so on,
                    // because count reaches 100 after every hundred items.
                    if (count >= 100)
                    {
                        count = 0;
                        if (App.connType == 2 || App.connType == 4)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    // The length prefix is the UTF-8 byte count, not the character count. A path
                    // with "é" counts that letter as 2 bytes.
                    byte[] msg = System.Text.Encoding.UTF8.GetBytes(item);
                    len = msg.Length;
                    byte[] lenArr = BitConverter.GetBytes(len);
                    SocketCommunication.GetInstance.Send(lenArr, 4, 0);
                    SocketCommunication.GetInstance.Send(msg, len, 0);
                }
                count++;
            }
            if (!App.H2VStop)
            {
                len = 0;
            }
            else
            {
                len = -5;
                bFlag = false;
            }
            // Sent even when stopping, so the receiver always gets an end marker.
            byte[] lenArray = BitConverter.GetBytes(len);
            SocketCommunication.GetInstance.Send(lenArray, 4, 0);
            return bFlag;
        }

        /// <summary>
        /// Runs the list exchange in a fixed order: command byte 21, the path list, the enumerated
        /// reply, then the 8-byte total size. Failures are retried while ExecuteWithDelay leaves
        /// isConnectFlag set. Returns false when the list send or the enumeration reports a stop.
        /// </summary>
        private  bool InitiateBackupFromHost(CArchiveList list)
        {
            bool status = true;
            bool isConnectFlag = false;
            int conCounter = 0;
            do
            {
                try
                {
                    // Cleared at the start of every attempt, so a retry does not keep items from a
                    // failed one.
                    ExistingItemList.Clear();
                    byte[] arrayH2V = new byte[1];
                    arrayH2V[0] = Convert.ToByte(21);
                    SocketCommunication.GetInstance.Send(arrayH2V, 1, 0);
                    if (HostBackupList(list))
                    {
                        if (ReceiveEnumeratedItemListFromHost())
                        { 
                            byte[] tempArr = new byte[8];
                            // The total arrives as an 8-byte Int64 and is read only after a
                            // successful enumeration. The skipped size is then subtracted: a host
                            // total of 10,000 with 2,500 skipped gives 7,500.
                            int k = SocketCommunication.GetInstance.Receive(ref tempArr, 8, 0);
                            if (tempArr != null)
                            {
                                TotalBackupSetSize = BitConverter.ToInt64(tempArr, 0);
                                TotalBackupSetSize = TotalBackupSetSize - TotalSizeToSkipH2V;
                                if (App.TestingLogEnable)
                                { RPCFTLog.WriteLogFile("Total size recieved from host: " + TotalBackupSetSize + "Skipped: " + TotalSizeToSkipH2V.ToString()); }
                            }
                        }
                        else
                        {
                            status = false;
                        }
                    }
                    else
                    {
                        status = false;
                    }
                    // Success, or a reported stop, clears the retry state so the do-while ends.
                    isConnectFlag = false;
                    conCounter = 0;
                }
                catch (Exception e)
                {
                    // conCounter is 0 only on the first failure of a retry sequence, so the status
                    // message is shown once.
                    if (conCounter == 0)
                    {
                        UpdateConnectionStatus(strings.ReconnectionMessage_Connectionfailed);
                    }
                    bool isSocketConnected = SocketCommunication.GetInstance.CheckIfConnected();

                    RPCFTLog.WriteLogFile("exception: " + e.ToString());
                    if (App.TestingLogEnable)
                    { RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + isSocketConnected); }
                    // A suite reconnection starts only for a suite launch that is not already
                    // reconnecting, when the main socket is down, or when a second socket is
                    // needed and that one is down.
                    if (App.suiteLaunch && !App.SuiteReconnect && (!isSocketConnected || (Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2())))
                    {
                        if (webSock2 != null)
                        { webSock2.CloseConnection(); }
                        // A new reconnection thread is created only if none exists or the previous
                        // one has finished, so two never run at the same time.
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Alive");
                        }
                    }
                    // The pipe message is sent only in standalone mode (no drag-and-drop,
                    // copy-and-paste or suite launch) and only on the first failure.
                    if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste && !App.suiteLaunch)
                    {
                        if (conCounter == 0)
                        {
                            ClientPipe.WriteMessage("105|network break down");
                            RPCFTLog.WriteLogFile("network break down.....");
                        }
                    }

                    // A true result from ExecuteWithDelay leaves the loop at once. Otherwise the
                    // loop repeats as long as the isConnectFlag value it set by ref is true.
                    if (ExecuteWithDelay(ref isConnectFlag, ref conCounter)) { break; }
                    Connectionestablished = false;
                }
            }
            while (isConnectFlag);

            return status;
        }

        //This function works fine if enumerated item list is empty
        private void SendAcknowledgmentListToHost()
        {
            // The list opens with the value 23 sent as a 4-byte integer, unlike the single-byte
            // commands elsewhere. Each ExistingItemList entry then follows as a 4-byte UTF-8
            // length plus its bytes, and a 0 length ends the list.
            byte[] toSendSignal = BitConverter.GetBytes(23);
            SocketCommunication.GetInstance.Send(toSendSignal, 4, 0);
            foreach (var item in ExistingItemList)
            {
                byte[] msg = System.Text.Encoding.UTF8.GetBytes(item);
                int len = msg.Length;
                byte[] lenArr = BitConverter.GetBytes(len);
                SocketCommunication.GetInstance.Send(lenArr, 4, 0);
                SocketCommunication.GetInstance.Send(msg, len, 0);
            }
            int sLen = 0;
            byte[] endList = BitConverter.GetBytes(sLen);
            SocketCommunication.GetInstance.Send(endList, 4, 0);
        }

        /// <summary>
        /// Reads records on connection 0 in this layout: path length, path bytes, 8-byte size,
        /// 4-byte timestamp length, timestamp bytes. It stops at a length of 0 or below. Each item
        /// is sorted into skip (skipFileListH2V), changed (ExistingItemDictionary) or new, and
        /// zero-size files are created locally. Returns false only when -5 is received.
        /// </summary>
        private bool ReceiveEnumeratedItemListFromHost()
        {
            // All per-list state is reset here, so the results describe only this list.
            FileSizeArray.Clear();
            bool status = true;
            ExistingItemDictionary.Clear();
            skipFileListH2V.Clear();
            TotalSizeToSkipH2V = 0;
            // The first length is read before the loop so an empty list can return early. This
            // flag makes the first pass reuse that value.
            bool lengthAlreadyRead = true;
            byte[] tempArray = new byte[4];
            int k = SocketCommunication.GetInstance.Receive(ref tempArray, 4, -1, 0);
            int len = BitConverter.ToInt32(tempArray, 0);
            // An immediate 0 or other non-positive value means an empty list and returns true.
            // Only -5 returns false.
            if (len <= 0)
            {
                if (len == -5)
                {
                    if (App.TestingLogEnable)
                    { RPCFTLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped , recieved -5"); }
                    return false;
                }
                return true;
            }

            while (true)
            {
                if(!lengthAlreadyRead)
                {
                    tempArray = new byte[4];
                    k = SocketCommunication.GetInstance.Receive(ref tempArray, 4, 0,0);
                    len = BitConverter.ToInt32(tempArray, 0);
                    if (len <= 0)
                    {
                        if (len == -5)
                        {
                            if (App.TestingLogEnable)
                            { RPCFTLog.WriteLogFile("ReceiveEnumeratedItemListFromHost stopped 1 , recieved -5"); }
                            status = false;
                            break;
                        }
                        // Returns directly on normal end; status is still true at this point.
                        return true;
                    }
                }
                lengthAlreadyRead = false;
                byte[] TempitemPath = new byte[len];
                k = SocketCommunication.GetInstance.Receive(ref TempitemPath, len);
                string itemPath = System.Text.Encoding.UTF8.GetString(TempitemPath, 0, len);

                // The path is converted by WindowsPath before any of the prefix comparisons below.
                itemPath = WindowsPath(itemPath);

                long sizeOfFile = 0;
                string LastmodifiedDate = "";

                byte[] sizeOfFileArr = new byte[8];
                k = SocketCommunication.GetInstance.Receive(ref sizeOfFileArr, 8, 0,0);
                if (sizeOfFileArr == null)
                {
                    RPCFTLog.WriteLogFile("size of file is null");
                }
                sizeOfFile = BitConverter.ToInt64(sizeOfFileArr, 0);

                byte[] lmdFileArrLenArr = new byte[4];
                k = SocketCommunication.GetInstance.Receive(ref lmdFileArrLenArr, 4, 0, 0);
                if (lmdFileArrLenArr == null)
                {
                    RPCFTLog.WriteLogFile("lmdFileArrLenArr is null");
                }
                int lmdFileArrLen = BitConverter.ToInt32(lmdFileArrLenArr, 0);
                byte[] lmdFileArr = new byte[lmdFileArrLen];
                k = SocketCommunication.GetInstance.Receive(ref lmdFileArr, lmdFileArrLen, 0, 0);
                if (lmdFileArr == null)
                {
                    RPCFTLog.WriteLogFile("lmdFileArr is null");
                }
                LastmodifiedDate = System.Text.Encoding.UTF8.GetString(lmdFileArr, 0, lmdFileArrLen);

                // Every received item is recorded here with its size, including items that are
                // later skipped.
                H2VBackupList.Add(itemPath, sizeOfFile);
                
                string remotePath;
                remotePath = string.Empty;
                // In drag-and-drop mode, the first collected parent folder contained in the path
                // is cut off: parent "C:\a\" and item "C:\a\b\f.txt" give "b\f.txt". If no parent
                // matches, remotePath stays empty. In other modes, the length of RightSourcePath
                // is cut off instead.
                if (App.H2VdragAndDrop)
                {
                    if(RemoteItemsParentPathList.Count > 0)
                    {
                        foreach (string item in RemoteItemsParentPathList)
                        {
                            if (itemPath.Contains(item))
                            {
                                remotePath = itemPath.Substring(item.Length);
                                RPCFTLog.WriteLogFile("H2V: Enumerated List RestoreFromHost : Item Parent Path  " + item);
                                break;
                            }
                        }
                    }else {
                        remotePath = itemPath.Substring(RPCConstants.RightSourcePath.Length);
                    }
                }
                else {
                    remotePath = itemPath.Substring(RPCConstants.RightSourcePath.Length);
                }

                string viewerPath;
                viewerPath = string.Empty;
                // Leading backslashes are removed so the join below does not produce a double
                // separator.
                if (remotePath.StartsWith("\\"))
                {
                    remotePath = remotePath.TrimStart(new char[] { '\\' });
                }
                // The relative path is joined to LeftSourcePath, adding a backslash only if one is
                // missing: "D:\in" and "b\f.txt" give "D:\in\b\f.txt".
                if (RPCConstants.LeftSourcePath.EndsWith("\\"))
                {
                    viewerPath = RPCConstants.LeftSourcePath + remotePath;
                }
                else
                {
                    viewerPath = Convert.ToString(RPCConstants.LeftSourcePath + "\\") + remotePath;
                }

                var viewerPathForSpecialChars = viewerPath;
                bool isforwardSlash = false;

                // When IsSpecialCharacter reports special characters, the length limit is checked
                // on the URL-encoded form. Encoding expands characters to %XX sequences, so such
                // paths reach the limit sooner.
                if (IsSpecialCharacter(viewerPath, ref isforwardSlash))
                {

                    viewerPathForSpecialChars = System.Web.HttpUtility.UrlEncode(viewerPath);
                }

                // Paths of 256 characters or more in that form, or paths outside the viewer root,
                // are skipped with the value true. They get no FileSizeArray entry and do not add
                // to TotalSizeToSkipH2V.
                if (viewerPathForSpecialChars.Length >= 256 || !IsUnderViewerRoot(viewerPath))
                {
                    skipFileListH2V.Add(itemPath, true);
                    UpdateProgress("Skip the particular File " + remotePath);
                    RPCFTLog.WriteLogFile("Alex : " + viewerPath);
                }
                else
                {
                    // An existing local file is skipped only if both its size and its write time
                    // match. The time is formatted as MM/dd/yyyy HH:mm:ss with the invariant
                    // culture and compared with the trimmed received string. Any mismatch marks
                    // the item in ExistingItemDictionary instead.
                    if (File.Exists(viewerPath))
                    {
                        FileInfo fileInViewer = new FileInfo(viewerPath);
                        long viewerfileSize = fileInViewer.Length;
                        string viewerLMD = fileInViewer.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        if (viewerfileSize == sizeOfFile && LastmodifiedDate.Trim() == viewerLMD.Trim())
                        {
                            // Skipped bytes are added up here; InitiateBackupFromHost subtracts
                            // this sum from the host's total.
                            TotalSizeToSkipH2V += viewerfileSize;
                            if (!skipFileListH2V.Keys.Contains(itemPath))
                            {
                                skipFileListH2V.Add(itemPath, false);
                            }
                            RPCFTLog.WriteLogFile("Skipped file Path : [" + viewerPath	+ "]");
                        }
                        else
                        {
                            ExistingItemDictionary.Add(itemPath, true);
                            if (!FileSizeArray.ContainsKey(itemPath))
                            {
                                FileSizeArray.Add(itemPath, sizeOfFile);
                            }
                        }

                    }
                    else
                    {
                        // New items only get a size entry; they are not added to
                        // ExistingItemDictionary.
                        if (!FileSizeArray.ContainsKey(itemPath))
                        {
                            FileSizeArray.Add(itemPath, sizeOfFile);
                        }
                    }

                    // Zero-size entries whose path does not end in a backslash are treated as
                    // files and created here, because no data chunks would follow for them.
                    if (sizeOfFile == 0)
                    {

                        if (!itemPath.EndsWith("\\"))
                        {
                            try
                            {

                                if (App.TestingLogEnable)
                                { RPCFTLog.WriteLogFile("empty file path: " + viewerPath); }
                                if (!System.IO.File.Exists(viewerPath))
                                {
                                    FileInfo fileDirPath = new FileInfo(viewerPath);
                                    if (!fileDirPath.Exists)
                                    {
                                        // Parent folders are created first. CreateDirectory does
                                        // nothing for folders that already exist.
                                        Directory.CreateDirectory(fileDirPath.Directory.FullName);
                                    }
                                    using (var stream = System.IO.File.Create(viewerPath))
                                    {
                                        if (App.TestingLogEnable)
                                        { RPCFTLog.WriteLogFile("empty file created for path: " + viewerPath); }
                                    }
                                    try
                                    {
                                        // Uses the same manual month/day/year parse, with
                                        // culture-based fallback, as StartRestoreEngine.
                                        String[] dateString = LastmodifiedDate.Split('/');
                                        String year = dateString[2].Split(null)[0];
                                        String time = dateString[2].Split(null)[1];
                                        String[] timeelements = time.Split(':');
                                        DateTime dt = new DateTime(Convert.ToInt32(year), Convert.ToInt32(dateString[0]), Convert.ToInt32(dateString[1]), Convert.ToInt32(timeelements[0]), Convert.ToInt32(timeelements[1]), Convert.ToInt32(timeelements[2]));
                                        System.IO.File.SetLastWriteTime(viewerPath, dt);
                                    }
                                    catch (Exception e)
                                    {
                                        System.IO.File.SetLastWriteTime(viewerPath, Convert.ToDateTime(LastmodifiedDate));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                RPCFTLog.WriteLogFile("failed to create empty file for path: " + viewerPath + ", exception: " + e.ToString());
                                // In drag-and-drop or copy-and-paste modes, failing to create an
                                // empty file ends the whole process with exit code 0.
                                if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                                {
                                    Environment.Exit(0);
                                }
                            }

                        }

                    }
                }
            }
            // Reached only by the -5 break inside the loop, so status is false here.
            return status;
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath and compared ordinally, ignoring case. A
        /// backslash is added to the root so that "D:\in" does not match "D:\inbox\x". "D:\in\..\x"
        /// resolves to "D:\x" and is rejected. If resolving throws, the method returns true.
        /// </summary>
        private static bool IsUnderViewerRoot(string path)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(RPCConstants.LeftSourcePath);
                if (!root.EndsWith("\\"))
                    root += "\\";
                return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return true;
            }
        }

        private void CloseFT_Click(object sender, RoutedEventArgs e)
        {
            // A wait cursor is shown while the directory is saved and the prompt is up. It is
            // reset to the arrow at the end if the method returns.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            SaveDirectory();
            
            // A confirmation is asked only while a transfer in either direction is active and not
            // stopped. Otherwise the window closes straight away.
            if (!App.stopFT && !App.H2VStop && (ViewerToHost || HostToViewer))//If filetransfer is active then only ask user for confirmation
            {
                System.Windows.Window owner = null;
                //for drag and drop do not show in front of filetransfer window since host will close FT for viewer explorer
                if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                {
                    // In drag-and-drop and copy-and-paste modes the owner stays null, so the
                    // message box is not tied to this window.
                    owner = this;
                }
                // If the user declines, the window stays open and only the cursor is reset below.
                if (CommonUtilityFunctions.ShowMsgBox(owner, strings.Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer, 3))
                {
                    UserClose();
                }
            }
            else
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                UserClose();
            }
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Clears both direction flags before sending the one-byte value 38 on connection 0.
        /// </summary>
        private void StopBackupOperation()
        {
            HostToViewer = false;
            ViewerToHost = false;
            byte[] isStopRequestSent = new byte[1];
            isStopRequestSent[0] = Convert.ToByte(38);
            SocketCommunication.GetInstance.Send(isStopRequestSent, 1, 0);
        }

        /// <summary>
        /// Sends byte 47 and notifies the pipe outside suite mode, ignoring failures in both. It
        /// then sets bCloseFT, closes handler and webSock, aborts any worker thread still alive,
        /// and finally shuts down the application and kills the process on the UI thread.
        /// </summary>
        public void UserClose()
        {
            byte[] msg = new byte[1];
            msg[0] = Convert.ToByte(47);
            try
            {
                SocketCommunication.GetInstance.Send(msg, 1, 0);
            }
            catch (Exception) { }
            try
            {
                if (!App.suiteLaunch && ClientPipe != null)
                { ClientPipe.WriteMessage("106|FT Closed"); }
            }
            catch (Exception) { }
            bCloseFT = true;
            if (handler != null)
                handler.Close();
            if(webSock != null){
                webSock.CloseConnection();
            }
            if (m_threadHandle != null && m_threadHandle.IsAlive)
                m_threadHandle.Abort();
            if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                ViewerTohostThread.Abort();
            if (HostToViewerThread != null && HostToViewerThread.IsAlive)
                HostToViewerThread.Abort();
            RPCFTLog.WriteLogFile("End Closing");
            // Invoke waits for the UI thread, where Kill follows Shutdown so the process ends even
            // if other threads are still running.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate()
            {
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            });
        }

        /// <summary>
        /// Sends byte 52 and then shuts down. If the send throws, the shutdown and kill already
        /// happen inside the catch.
        /// </summary>
        public void CloseCopyAndPaste()
        {
            byte[] msg = new byte[1];
            msg[0] = Convert.ToByte(52);
            try
            {
                SocketCommunication.GetInstance.Send(msg, 1, 0);
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate()
                {
                    System.Windows.Application.Current.Shutdown();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                });
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate()
            {
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            });
        }

        /// <summary>
        /// Same teardown as UserClose but sends byte 41. The cleanup steps are wrapped in a try so
        /// that any failure there still reaches the shutdown.
        /// </summary>
        public void UserCloseForDragAndDrop()
        {
            byte[] msg = new byte[1];
            msg[0] = Convert.ToByte(41);            
            try
            {
                SocketCommunication.GetInstance.Send(msg, 1, 0);
            }
            catch (Exception) { }
            try
            {
                if (!App.suiteLaunch && ClientPipe != null)
                {
                    ClientPipe.WriteMessage("106|FT Closed");
                }
            }
            catch (Exception) { }
            try
            {
                bCloseFT = true;
                if (handler != null)
                    handler.Close();
                if (webSock != null)
                {
                    webSock.CloseConnection();
                }
                if (m_threadHandle != null && m_threadHandle.IsAlive)
                    m_threadHandle.Abort();
                if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    ViewerTohostThread.Abort();
                if (HostToViewerThread != null && HostToViewerThread.IsAlive)
                    HostToViewerThread.Abort();
            }
            catch (Exception) { }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate()
            {
                System.Windows.Application.Current.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            });
        }

        /// <summary>
        /// Sends byte 37 only when bH2VClose is false; OnClose runs in both cases, even if the send
        /// fails.
        /// </summary>
        public void CloseFTWindow(bool bH2VClose = false)
        {
            if (!bH2VClose)
            {
                byte[] msgBytes = new byte[1];
                msgBytes[0] = Convert.ToByte(37);
                try
                {
                    SocketCommunication.GetInstance.Send(msgBytes, 1, 0);
                }
                catch (Exception) { }
            }
            OnClose();
        }

    }
}
