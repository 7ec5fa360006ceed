/*
 * Uploads files and folders from the viewer to a remote host over the shared SocketCommunication
 * connection, in three flavours: plain backup, copy-and-paste and drag-and-drop. Each DoUpload*
 * entry point sends a one-byte start command and streams the item list with a
 * send_upload_list_info_to_host* method. It then reads the host's per-file verdicts in
 * get_upload_list_ack into excludedFileList and skipFileListV2H. Finally it hands over to
 * upload_data or upload_dataForDragAndDrop, which create remote folders and call upload_file for
 * each file; StartFileTransfer or InitiateResumeBackupV2H then stream the bytes through the
 * SendChunk* framers. Network failures are retried through ExecuteWithDelay, and the rest of the
 * program is kept in step through static App flags such as stopFT, abortFT and H2VStop.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace ZalleRix.CommonClasses
{
    /// <summary>
    /// Holds the state of one viewer-to-host transfer: the item list, the host's verdict lists,
    /// resume bookkeeping and the remembered answers of the overwrite prompt. The intended order is
    /// a DoUpload* method first, which runs the list exchange and then the data phase itself. The
    /// resume fields only carry meaning between a failed send and its retry inside upload_file.
    /// </summary>
    public class FTSubSet : FTBase
    {
        /// <summary>
        /// Raw socket handle that ExecuteWithDelay closes on a network failure. It is replaced by
        /// UpdateSocketAfterReconnection and by SendCallbackAsync.
        /// </summary>
        private Socket m_sock;
        /// <summary>
        /// Web socket handle, closed by ExecuteWithDelay in the same way as m_sock. The full
        /// constructor stores it only when no raw socket is passed.
        /// </summary>
        private RPCWebSocketClient m_WebSock;

        /// <summary>
        /// The SendChunk* framers use these to compress and encrypt each chunk, and
        /// SendChunkForReverseProcessing uses them to undo that.
        /// </summary>
        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        public CompressionHelper compressTool = new CompressionHelper();

        /// <summary>
        /// Size of the file whose transfer began last, recorded by StartFileTransfer before any
        /// byte is sent. On a retry, upload_file compares it with the file's current size to choose
        /// between resuming and restarting.
        /// </summary>
        public long m_Size;
        /// <summary>
        /// Chunk size in bytes for file reads and sends. A file smaller than this gets a buffer of
        /// exactly its own length, and ReceiveBytes uses this value as its largest receive step.
        /// </summary>
        private int _bufferSize = 51200;
        /// <summary>
        /// Window used for progress, error text, UI-thread dispatch and the connection flag. The
        /// first constructor leaves it null.
        /// </summary>
        private MainWindow BInstance;
        /// <summary>
        /// Caller's stopwatch, passed by reference. StartFileTransfer runs it only while chunks are
        /// being sent, so progress shows time spent transferring.
        /// </summary>
        private Stopwatch m_stopwatch;
        /// <summary>
        /// Items to upload. Both constructors replace this with the caller's list itself, so
        /// Reverse and RemoveAt in the upload loops change the caller's list too.
        /// </summary>
        List<string> m_ftList = new List<string>();
        /// <summary>
        /// Files that the host reported as present but with a different size or write time.
        /// upload_file asks before overwriting these.
        /// </summary>
        Dictionary<string, bool> excludedFileList = new Dictionary<string, bool>();
        /// <summary>
        /// Files that the host reported with the same size and write time as the local copy.
        /// upload_file does not send these.
        /// </summary>
        Dictionary<string, bool> skipFileListV2H = new Dictionary<string, bool>();
        /// <summary>
        /// Maps each item path to its index in the reversed m_ftList and is filled as the upload
        /// loops visit items. InitiateResumeBackupV2H uses it to move the loop to a file that the
        /// host names.
        /// </summary>
        Dictionary<string, int> V2HFileDict = new Dictionary<string, int>();


        /// <summary>
        /// Remembered answers of the overwrite prompt. Once ShowMsgBoxWithRemAll sets them, they
        /// apply to every later excluded file for the life of this instance.
        /// </summary>
        public bool isRemAllChkdForOvrride_VTH = false;
        public bool isRemAllChkdForSkip_VTH = false;
        /// <summary>
        /// Path of the file whose send threw. When it is non-empty on a retry, upload_file tries to
        /// resume this file instead of starting it again.
        /// </summary>
        public string strResumeFilePath = String.Empty;
        /// <summary>
        /// Write time of the file whose transfer began last, in the same MM/dd/yyyy HH:mm:ss
        /// invariant format used on the wire. It is compared together with m_Size on resume.
        /// </summary>
        public string m_strLMD = String.Empty;


        /// <summary>
        /// Sets the paths, command type and list only. BInstance, m_stopwatch and both sockets stay
        /// null, while methods such as DoUpload and ExecuteWithDelay dereference BInstance.
        /// </summary>
        public FTSubSet(string strSource_parent_path,
            string strDest_parent_path,
            ft_type nCommandType,
            ref List<string> ftList)
        {
            m_strSource_parent_path = strSource_parent_path;
            m_strDest_parent_path = strDest_parent_path;
            m_nCommandType = nCommandType;
            // Clears the field's initializer list just before the caller's list replaces it. The
            // caller's list is stored as is, not copied.
            m_ftList.Clear();
            V2HFileDict = new Dictionary<string, int>();
            m_ftList = ftList;
        }


        /// <summary>
        /// Full constructor used for real transfers. When both sockets are passed, only sock is
        /// kept; WebSock is stored only when sock is null.
        /// </summary>
        public FTSubSet(MainWindow BrowserInstance,
            ref Stopwatch stopwatch,
            string strSource_parent_path,
            string strDest_parent_path,
            ft_type nCommandType,
            ref List<string> ftList,
            Socket sock = null,
            RPCWebSocketClient WebSock = null)
        {

            BInstance = BrowserInstance;
            m_strSource_parent_path = strSource_parent_path;
            m_strDest_parent_path = strDest_parent_path;
            m_nCommandType = nCommandType;
            // At this point the field still holds its initializer list, so this clears that empty
            // list and not the caller's.
            if (m_ftList != null)
            {
            m_ftList.Clear();
            }
            V2HFileDict = new Dictionary<string, int>();
            m_ftList = ftList;
            if (sock != null)
            {
                m_sock = sock;
            }
            else if (WebSock != null)
            {
                m_WebSock = WebSock;
            }
            m_stopwatch = stopwatch;

        }

        /// <summary>
        /// Called after a reconnect so that the next ExecuteWithDelay closes the new handles rather
        /// than the old ones. Both fields are overwritten, so passing null for one of them clears
        /// it.
        /// </summary>
        public void UpdateSocketAfterReconnection(Socket sock, RPCWebSocketClient WebSock)
        {
            m_sock = sock;
            m_WebSock = WebSock;
        }

        /// <summary>
        /// Plain backup entry point. Each attempt repeats the whole handshake: start command, then
        /// list, then acknowledgements. Socket and disposed-socket errors go through
        /// ExecuteWithDelay, which waits and asks for another pass until its budget runs out; any
        /// other exception sets abortFT. The data phase runs only if no abort, stop, space or
        /// destination-permission flag came up during the handshake.
        /// </summary>
        public void DoUpload()
        {
          
            // Marks the session as viewer-to-host. upload_data clears this again if the host
            // refuses a remote folder.
            MainWindow.ViewerToHost = true;
            bool Retry = false;
            int nRetryCount = 0;
            do
            {
                try
                {
                    // The verdict list is emptied on every attempt so that a retry does not keep
                    // answers from a broken exchange.
                    excludedFileList.Clear();
                    byte[] buffer = new byte[1];
                    buffer[0] = (byte)(SocketOperations.RPC_FT_CMD_UPLOAD_STARTED);
                    SocketCommunication.GetInstance.Send(buffer, 1);
                    // Any result other than 1 means the list exchange ended early, through a user
                    // stop or a refused destination. The loop then ends without reading
                    // acknowledgements.
                    if (send_upload_list_info_to_host() == 1)
                    {
                        get_upload_list_ack();
                    }
                   else
                    {
                        break;
                    }
                    // Reached only after a complete exchange, and it ends the do-while.
                    Retry = false;
                    nRetryCount = 0;
                }
                catch (SocketException Ex)
                {
                    BInstance.Connectionestablished = false;
                    bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                    // ExecuteWithDelay returns true once the retry budget is spent, and it has
                    // already set abortFT. The loop is left and the data phase below is skipped.
                    if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (ObjectDisposedException Ex)
                {
                    BInstance.Connectionestablished = false;
                    bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                    if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch(Exception Ex)
                {
                    RPCViewerDnDLog.WriteLogFile("exception at doupload: " + Ex.ToString());
                    // Errors other than socket errors are not retried. abortFT also keeps
                    // upload_data from being entered below.
                    App.abortFT = true;
                    break;
                }
            } while (Retry == true);
            // Example: if the host refused the destination in send_upload_list_info_to_host,
            // V2HDestPerIssue is set here and no file data is sent.
            if (!App.abortFT && !(App.H2VStop) && !(App.stopFT) && !(App.abortInsufficientSpace) && (!App.V2HDestPerIssue))
            {
                upload_data(ref m_stopwatch);
            }
        }


        /// <summary>
        /// Copy-and-paste variant with the same retry pattern as DoUpload, but with its own start
        /// command and list format. Its data phase goes through upload_dataForDragAndDrop.
        /// V2HDestPerIssue is not part of the final check because this list exchange reads no
        /// permission answer.
        /// </summary>
        public void DoUploadForCopyAndPaste()
        {
            RPCViewerDnDLog.WriteLogFile(" Enter DoUploadForCopyAndPaste.....");
            MainWindow.ViewerToHost = true;
            bool Retry = false;
            int nRetryCount = 0;
            do
            {
                try
                {
                    RPCViewerDnDLog.WriteLogFile(" Acquiring file details...");
                    excludedFileList.Clear();
                    byte[] buffer = new byte[1];
                    buffer[0] = (byte)(SocketOperations.RPC_FT_CMD_UPLOAD_STARTED_FOR_COPYPASTE);
                    SocketCommunication.GetInstance.Send(buffer, 1);
                    RPCViewerDnDLog.WriteLogFile(" send_upload_list_info_to_hostForCopyAndPaste..");
                    int ret = send_upload_list_info_to_hostForCopyAndPaste();                                        
                    if (ret == 1)
                    {
                        RPCViewerDnDLog.WriteLogFile(" get_upload_list_ack...");
                        // The result, which is 0 when the host reported a stop, is only logged.
                        // The H2VStop flag set inside get_upload_list_ack is what holds back the
                        // data phase.
                        ret=get_upload_list_ack();
                        RPCViewerDnDLog.WriteLogFile(" get_upload_list_ack...result [" + ret + "]");
                    }
                    else
                    {
                        break;
                    }
                    Retry = false;
                    nRetryCount = 0;
                }
                catch (SocketException Ex)
                {
                    BInstance.Connectionestablished = false;
                    bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                    if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in copy paste operation");

                        break;
                    }
                }
                catch (ObjectDisposedException Ex)
                {
                    BInstance.Connectionestablished = false;
                    bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                    if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload -copy paste operation");
                        break;
                    }
                }
                catch (Exception Ex)
                {
                    App.abortFT = true;
                    RPCViewerDnDLog.WriteLogFile("[exception in DoUploadForCopyAndPaste ]" + Ex.ToString());
                    break;
                }
            } while (Retry == true);


            if (!App.abortFT && !(App.H2VStop) && !(App.stopFT) && !(App.abortInsufficientSpace))
            {
                upload_dataForDragAndDrop(ref m_stopwatch);
            }            
        }

        /// <summary>
        /// Drag-and-drop variant. After the acknowledgements it sends the total size of the set as
        /// 8 bytes, which the host reads before any file data. The data phase at the end is entered
        /// without checking the abort flags. upload_dataForDragAndDrop and upload_file check stopFT
        /// and abortFT for each item, and the completion byte is held back when abortFT is set.
        /// </summary>
        public void DoUploadForDragAndDrop()
        {
            MainWindow.ViewerToHost = true;
            bool Retry = false;
            int nRetryCount = 0;
            do
            {
                try
                {
                    excludedFileList.Clear();
                    byte[] buffer = new byte[1];
                    buffer[0] = (byte)(SocketOperations.RPC_FT_CMD_UPLOAD_STARTED_FOR_DRAGNDROP);
                    SocketCommunication.GetInstance.Send(buffer, 1);
                    if (send_upload_list_info_to_hostForDragAndDrop() == 1)
                    {
                        get_upload_list_ack();
                        byte[] SizeIntBuffer = BitConverter.GetBytes(BInstance.TotalBackupSetSize);
                        // Exactly 8 bytes of BitConverter's output are sent, in this machine's
                        // byte order.
                        SocketCommunication.GetInstance.Send(SizeIntBuffer, 8);
                        RPCViewerDnDLog.WriteLogFile("Total Transffered set Size : [" + BInstance.TotalBackupSetSize.ToString() + "]");
                    }
                    else
                    {
                        break;
                    }
                    Retry = false;
                    nRetryCount = 0;
                }
                catch (SocketException Ex)
                {
                    BInstance.Connectionestablished = false;
                    bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                    if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (ObjectDisposedException Ex)
                {
                    BInstance.Connectionestablished = false;
                    bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                    if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                    {
                        RPCViewerDnDLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (Exception)
                {
                    App.abortFT = true;
                    break;
                }
            } while (Retry == true);

            upload_dataForDragAndDrop(ref m_stopwatch);
        }

        /// <summary>
        /// Shared retry policy. For the first 20 failures in a run, it raises the counter, sets
        /// Retry, closes both connection handles, blocks for 5000 ms and returns false so the
        /// caller loops again. The 21st failure sets abortFT, closes the handles, shows an error on
        /// the window and returns true. Worked number: 20 waits of 5 s give about 100 s of
        /// retrying. Callers reset the counter to 0 after a success, so the budget applies to each
        /// run of consecutive failures.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {
            if (nRetryCount < 20)
            {
                nRetryCount = nRetryCount + 1;
                Retry = true;
                if (this.m_sock != null)
                {
                    this.m_sock.Close();
                }
                if (this.m_WebSock != null)
                {
                    this.m_WebSock.CloseConnection();
                }
                Thread.Sleep(5000);
                return false;
            }
            else
            {
                App.abortFT = true;
                if (this.m_sock != null)
                {
                    this.m_sock.Close();
                }
                if (this.m_WebSock != null)
                {
                    this.m_WebSock.CloseConnection();
                }
                RPCViewerDnDLog.WriteLogFile("File transfer aborted due to network disconnection");
                BInstance.UpdateDnDnCnPErrorMessage("Unable to copy file.Try again.");
                return true;
            }
        }

        //remove file from list of  failed for backup 
        public void RemoveBackedUpFileFromInputList(string filePath)
        {
            // Removes only the first matching entry. List.Remove changes nothing and returns false
            // when the path is absent, and because m_ftList is the caller's list, the caller sees
            // the removal.
            m_ftList.Remove(filePath);
        }

        /// <summary>
        /// Sends the backup list. Wire order: the 4-byte length and UTF-8 source parent path, then
        /// the 4-byte length and UTF-8 destination parent path, then an optional 4-byte permission
        /// answer read back, then one record per item, then a 4-byte terminator. Lengths count
        /// UTF-8 bytes, not characters. Returns 1 when the list completed, 0 when stopFT cut it
        /// short and -1 when the host refused the destination.
        /// </summary>
        public int send_upload_list_info_to_host()
        {
            int ret = 1;//success
            int nSize = 0;
            //Send source path
            byte[] SourceBuffer = Encoding.UTF8.GetBytes(m_strSource_parent_path);
            int nSourceLength = SourceBuffer.Length;
            byte[] SourcelengthBuffer = BitConverter.GetBytes(nSourceLength);
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source len: " + nSourceLength.ToString());
            }
            // The length goes first so the host knows how many path bytes follow. Example: a path
            // containing one é is one byte longer than its character count.
            SocketCommunication.GetInstance.Send(SourcelengthBuffer, 4);
            SocketCommunication.GetInstance.Send(SourceBuffer, nSourceLength);

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source path: " + m_strSource_parent_path);
            }

            //Send destination path
            byte[] DestBuffer = Encoding.UTF8.GetBytes(m_strDest_parent_path);
            int nDestLength = DestBuffer.Length;
            byte[] DestlengthBuffer = BitConverter.GetBytes(nDestLength);
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("destination len: " + nDestLength.ToString());
            }
            SocketCommunication.GetInstance.Send(DestlengthBuffer, 4);
            SocketCommunication.GetInstance.Send(DestBuffer, nDestLength);

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("destination path: " + m_strDest_parent_path);
            }
            int permissionResult;
            // Only some hosts send a permission result, and this read has to match the host or the
            // stream falls out of step. The version string is compared with its dots removed:
            // "7.4.0" becomes 740, which is above 731, so the answer is read. A non-numeric
            // version makes Convert.ToInt32 throw, and DoUpload's general catch turns that into
            // abortFT.
            if ((Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731) || (MainWindow.RPC_FT_H_OSTYPE == 7))
            {
                byte[] permissionbuffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref permissionbuffer, sizeof(int), 0);
                permissionResult = BitConverter.ToInt32(permissionbuffer, 0);
                // A non-zero answer ends the exchange at once, before any item or terminator is
                // sent. DoUpload then skips both the acknowledgements and the data phase because
                // V2HDestPerIssue is set.
                if (permissionResult != 0)
                {
                    App.V2HDestPerIssue = true;
                    RPCViewerDnDLog.WriteLogFile("Received permission issue for V2H transfer");
                    return -1;
                }
            }
            foreach (var item in m_ftList)
            {
                // Maps a local item to its destination path. Example: with source parent C:\Data,
                // item C:\Data\Sub\a.txt gives \Sub\a.txt, which is trimmed to Sub\a.txt; with
                // destination D:\Backup the record becomes D:\Backup\Sub\a.txt. Items have to
                // start with the source parent path, because an item shorter than it makes
                // Substring throw.
                string strDirectyory = item.Substring(m_strSource_parent_path.Length);
                string TempItem = string.Empty;
                if (strDirectyory.StartsWith("\\")) //Trasfter Folder and FileName exist
                {
                    strDirectyory = strDirectyory.TrimStart(new char[] { '\\' });
                }

                if (m_strDest_parent_path.EndsWith("\\"))
                {
                    TempItem = m_strDest_parent_path + strDirectyory;
                }
                else
                {
                    TempItem = m_strDest_parent_path + @"\" + strDirectyory;
                }
                // A mapped path ending in a backslash is not sent to a non-MAC host. Such an entry
                // produces no record at all, not even size fields.
                if (!TempItem.EndsWith("\\") || (App.ISHostMAC))
                {
                    // Stopping mid-list leaves the loop, and the terminator below then carries -5
                    // instead of 0.
                    if (App.stopFT)
                    {
                        break;
                    }
                    byte[] DataBuffer = Encoding.UTF8.GetBytes(TempItem);
                    nSize = DataBuffer.Length;
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSize), 4);
                    SocketCommunication.GetInstance.Send(DataBuffer, nSize);

                    // With space checking on, each record carries an 8-byte size and a
                    // length-prefixed write time so the host can compare its own copy. The
                    // invariant pattern MM/dd/yyyy HH:mm:ss always yields 19 ASCII bytes, so the
                    // time length sent for a file is 19.
                    if (App.CheckForInsufficientSpace)
                    {
                        if (!(System.IO.Directory.Exists(item)))
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(item);
                            long Size = fileInfo.Length;
                            string lastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                            byte[] FileSize = BitConverter.GetBytes(Size);
                            byte[] FileTime = Encoding.UTF8.GetBytes(lastWriteTime);
                            int FileTimeLength = FileTime.Length;
                            byte[] FileTimeSize = BitConverter.GetBytes(FileTimeLength);

                            SocketCommunication.GetInstance.Send(FileSize, 8);
                            SocketCommunication.GetInstance.Send(FileTimeSize, 4);
                            SocketCommunication.GetInstance.Send(FileTime, FileTimeLength);
                        }
                        else
                        {
                            // Folders have no size or time, so they send size 0 and the one-byte
                            // text "0" with length 1.
                            long Size = 0;
                            string strFileTime = "0";

                            byte[] FileSize = BitConverter.GetBytes(Size);
                            byte[] FileTime = Encoding.UTF8.GetBytes(strFileTime);
                            int FileTimeLength = FileTime.Length;
                            byte[] FileTimeSize = BitConverter.GetBytes(FileTimeLength);

                            SocketCommunication.GetInstance.Send(FileSize, 8);
                            SocketCommunication.GetInstance.Send(FileTimeSize, 4);
                            SocketCommunication.GetInstance.Send(FileTime, FileTimeLength);
                        }
                    }
                }
            }
            // The terminator is a 4-byte 0 after a full list or -5 after a stop. Returning 0 in
            // the stop case keeps the caller from waiting for acknowledgements.
            if (App.stopFT)
            {
                nSize = -5;
                ret = 0;
            }
            else
            {
                nSize = 0;
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSize), 4);
            return ret;
        }

        /// <summary>
        /// Copy-and-paste list. It uses the same framing as send_upload_list_info_to_host, but
        /// sends no destination path and reads no permission answer. Each record carries the full
        /// local path as it stands in m_ftList, with no destination mapping and no filtering of
        /// folder paths.
        /// </summary>
        public int send_upload_list_info_to_hostForCopyAndPaste()
        {
            int ret = 1;//success
            int nSize = 0;
            //Send source path
            byte[] SourceBuffer = Encoding.UTF8.GetBytes(m_strSource_parent_path);
            int nSourceLength = SourceBuffer.Length;
            byte[] SourcelengthBuffer = BitConverter.GetBytes(nSourceLength);
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source len: " + nSourceLength.ToString());
            }
            SocketCommunication.GetInstance.Send(SourcelengthBuffer, 4);
            SocketCommunication.GetInstance.Send(SourceBuffer, nSourceLength);

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("Source_parent_path path: ["+ m_strSource_parent_path+ "] and sourcePathLen ["+nSourceLength+ "]");
                
            }

            foreach (var item in m_ftList)
            {
                string TempItem = string.Empty;               
                TempItem = item; 
                if (App.stopFT)
                {
                    break;
                }
                byte[] DataBuffer = Encoding.UTF8.GetBytes(TempItem);
                nSize = DataBuffer.Length;
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSize), 4);
                SocketCommunication.GetInstance.Send(DataBuffer, nSize);

                if (App.CheckForInsufficientSpace)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("CheckForInsufficientSpace enter");
                    }
                    // The same size and write-time fields as in the backup list; folders again
                    // send 0 and "0".
                    if (!(System.IO.Directory.Exists(item)))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(item);
                        long Size = fileInfo.Length;
                        string lastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        byte[] FileSize = BitConverter.GetBytes(Size);
                        byte[] FileTime = Encoding.UTF8.GetBytes(lastWriteTime);
                        int FileTimeLength = FileTime.Length;
                        byte[] FileTimeSize = BitConverter.GetBytes(FileTimeLength);

                        SocketCommunication.GetInstance.Send(FileSize, 8);
                        SocketCommunication.GetInstance.Send(FileTimeSize, 4);
                        SocketCommunication.GetInstance.Send(FileTime, FileTimeLength);
                    }
                    else
                    {
                        long Size = 0;
                        string strFileTime = "0";

                        byte[] FileSize = BitConverter.GetBytes(Size);
                        byte[] FileTime = Encoding.UTF8.GetBytes(strFileTime);
                        int FileTimeLength = FileTime.Length;
                        byte[] FileTimeSize = BitConverter.GetBytes(FileTimeLength);

                        SocketCommunication.GetInstance.Send(FileSize, 8);
                        SocketCommunication.GetInstance.Send(FileTimeSize, 4);
                        SocketCommunication.GetInstance.Send(FileTime, FileTimeLength);
                    }
                }
            }

            if (App.stopFT)
            {
                nSize = -5;
                ret = 0;
            }
            else
            {
                nSize = 0;
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSize), 4);
            return ret;
        }

        /// <summary>
        /// Drag-and-drop list. It sends the source path, then full local paths with optional size
        /// and time fields, then the 0 or -5 terminator, just like the copy-and-paste list.
        /// </summary>
        public int send_upload_list_info_to_hostForDragAndDrop()
        {
            int ret = 1;//success
            int nSize = 0;
            // For a Linux host, trailing backslashes are trimmed from the field itself, so later
            // Substring calls in upload_dataForDragAndDrop use the trimmed path too. Example:
            // C:\Data\ becomes C:\Data, and C:\Data\Sub then yields \Sub, whose leading backslash
            // the TrimStart there removes.
            if (App.IsHostLinux)
            {
                m_strSource_parent_path = m_strSource_parent_path.TrimEnd(new char[] { '\\' });
            }
                //Send source path
                byte[] SourceBuffer = Encoding.UTF8.GetBytes(m_strSource_parent_path);
            int nSourceLength = SourceBuffer.Length;
            byte[] SourcelengthBuffer = BitConverter.GetBytes(nSourceLength);
            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source len: " + nSourceLength.ToString());
            }
            SocketCommunication.GetInstance.Send(SourcelengthBuffer, 4);
            SocketCommunication.GetInstance.Send(SourceBuffer, nSourceLength);
           

            if (App.TestingLogEnable)
            {
                RPCViewerDnDLog.WriteLogFile("source path: " + m_strSource_parent_path);
            }

            foreach (var item in m_ftList)
            {
                string TempItem = string.Empty;
                TempItem = item;

                if (App.stopFT)
                {
                    break;
                }
                byte[] DataBuffer = Encoding.UTF8.GetBytes(TempItem);
                nSize = DataBuffer.Length;
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSize), 4);
                SocketCommunication.GetInstance.Send(DataBuffer, nSize);
                
                if (App.CheckForInsufficientSpace)
                {
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("CheckForInsufficientSpace enter");
                    }
                    if (!(System.IO.Directory.Exists(item)))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(item);
                        long Size = fileInfo.Length;
                        string lastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        byte[] FileSize = BitConverter.GetBytes(Size);
                        byte[] FileTime = Encoding.UTF8.GetBytes(lastWriteTime);
                        int FileTimeLength = FileTime.Length;
                        byte[] FileTimeSize = BitConverter.GetBytes(FileTimeLength);

                        SocketCommunication.GetInstance.Send(FileSize, 8);
                        SocketCommunication.GetInstance.Send(FileTimeSize, 4);
                        SocketCommunication.GetInstance.Send(FileTime, FileTimeLength);
                    }
                    else
                    {
                        long Size = 0;
                        string strFileTime = "0";

                        byte[] FileSize = BitConverter.GetBytes(Size);
                        byte[] FileTime = Encoding.UTF8.GetBytes(strFileTime);
                        int FileTimeLength = FileTime.Length;
                        byte[] FileTimeSize = BitConverter.GetBytes(FileTimeLength);

                        SocketCommunication.GetInstance.Send(FileSize, 8);
                        SocketCommunication.GetInstance.Send(FileTimeSize, 4);
                        SocketCommunication.GetInstance.Send(FileTime, FileTimeLength);
                    }
                }
            }

            if (App.stopFT)
            {
                nSize = -5;
                ret = 0;
            }
            else
            {
                nSize = 0;
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSize), 4);
            return ret;
        }

        /// <summary>
        /// Reads the host's reply to the list. It loops on 4-byte message types until
        /// RPC_FT_CMD_UPLOAD_ACK_END arrives; RPC_FT_CMD_SKIPITEM and unknown types carry no
        /// payload here and are passed over. An RPC_FT_CMD_UPLOAD_ACK message is followed by
        /// records of files the host already has, ended by a length of zero or less. Returns 1
        /// normally and 0 when the host reports a stop.
        /// </summary>
        public int get_upload_list_ack()
        {
            RPCViewerDnDLog.WriteLogFile("get_upload_list_ack - start");
            int ret = 1;
            int nFlag = -1;
            do
            {
                nFlag = -1;
                byte[] Buffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref Buffer, sizeof(int), 0);
                nFlag = BitConverter.ToInt32(Buffer, 0);
                RPCViewerDnDLog.WriteLogFile("Ack type : [" + nFlag + "]");
                switch (nFlag)
                {
                    case SocketOperations.RPC_FT_CMD_UPLOAD_ACK:
                        {
                            // Both verdict lists are rebuilt from this message, so a second ACK
                            // message replaces the results of the first.
                            excludedFileList.Clear();
                            skipFileListV2H.Clear();
                            int NameLen = 0;
                            byte[] NameLenBuf = new byte[4];
                            do
                            {
                                SocketCommunication.GetInstance.Receive(ref NameLenBuf, sizeof(int), 0);
                                NameLen = BitConverter.ToInt32(NameLenBuf, 0);
                                // The stop code arrives in place of a name length. The method
                                // returns at once without reading the space byte, and H2VStop
                                // keeps DoUpload and DoUploadForCopyAndPaste from entering their
                                // data phase.
                                if (NameLen == SockErrors.ERR_FT_STOPPED)
                                {
                                    App.H2VStop = true;
                                    ret = 0;
                                    return ret;
                                }
                                // Each record holds the name length and UTF-8 name, the 8-byte
                                // size of the host's copy, and a 4-byte time length followed by
                                // the time text. WindowsPath converts the name so it can match the
                                // local paths that upload_file uses as keys.
                                if (NameLen > 0)
                                {
                                    byte[] NameBuf = ReceiveBytes(NameLen);
                                    string FileName = Encoding.UTF8.GetString(NameBuf, 0, NameLen);

                                    FileName = BInstance.WindowsPath(FileName);

                                    byte[] partialsizebytes = new byte[8];
                                    SocketCommunication.GetInstance.Receive(ref partialsizebytes, 8, 0);
                                    long currentFilesize = BitConverter.ToInt64(partialsizebytes, 0);

                                    byte[] partialsizebyteLength = new byte[4];
                                    SocketCommunication.GetInstance.Receive(ref partialsizebyteLength, 4, 0);
                                    int LastWriteTimeLength = BitConverter.ToInt32(partialsizebyteLength, 0);

                                    byte[] RemotelastWriteTimeBytes = ReceiveBytes(LastWriteTimeLength);
                                    string strRemotelastWriteTimeBytes = Encoding.UTF8.GetString(RemotelastWriteTimeBytes, 0, LastWriteTimeLength);
                                    // Folders are not compared. An equal size and equal trimmed
                                    // time text put a file in skipFileListV2H. Any difference, or
                                    // a failure reading the local file, puts it in
                                    // excludedFileList, which leads to the overwrite prompt.
                                    // Example: the same size but a time one second apart counts as
                                    // different.
                                    if (!System.IO.Directory.Exists(FileName))
                                    {
                                        try
                                        {
                                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(FileName);
                                            long Size = fileInfo.Length;
                                            string lastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                                            if ((currentFilesize == Size) && (lastWriteTime.Trim() == strRemotelastWriteTimeBytes.Trim()))
                                            {
                                                // ContainsKey stops a file that the host names twice
                                                // from making Add throw.
                                                if (skipFileListV2H.ContainsKey(FileName) == false)
                                                {
                                                    skipFileListV2H.Add(FileName, true);
                                                }
                                            }
                                            else
                                            {
                                                if (excludedFileList.ContainsKey(FileName) == false)
                                                {
                                                    excludedFileList.Add(FileName, true);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (excludedFileList.ContainsKey(FileName) == false)
                                            {
                                                excludedFileList.Add(FileName, true);
                                            }
                                            RPCViewerDnDLog.WriteLogFile("exception comparing files: " + ex.ToString());
                                        }
                                    }
                                }
                            } while (NameLen > 0);
                        }
                        break;
                    case SocketOperations.RPC_FT_CMD_SKIPITEM:
                        {
                            if (App.TestingLogEnable)
                            {
                                RPCViewerDnDLog.WriteLogFile("Received RPC_FT_CMD_SKIPITEM!!");
                            }
                            break;
                        }
                    case SocketOperations.RPC_FT_CMD_UPLOAD_ACK_END:
                        {
                            RPCViewerDnDLog.WriteLogFile("Received RPC_FT_CMD_UPLOAD_ACK_END!!");
                            break;
                        }
                }
            } while (nFlag != SocketOperations.RPC_FT_CMD_UPLOAD_ACK_END);
            
            // After the end marker, one more byte follows when space checking is on, unless the
            // destination was refused, and this read must match what the host sends. A zero byte
            // sets abortInsufficientSpace, which keeps DoUpload and DoUploadForCopyAndPaste out of
            // the data phase.
            if (App.CheckForInsufficientSpace && !App.V2HDestPerIssue)
            {
                byte[] SpaceCheckBuffer = new byte[1];
                SocketCommunication.GetInstance.Receive(ref SpaceCheckBuffer, 1, 0);
                if (SpaceCheckBuffer[0] == 0)
                {                    
                    App.abortInsufficientSpace = true;
                }
            }

            return ret;

        }

        /// <summary>
        /// Data phase of the plain backup. Folders are created on the host through
        /// RemoteNewFolderForAsync and files go to upload_file. The completion byte
        /// RPC_UPLOAD_COMPLETED is sent at the end unless abortFT is set, and a failure sending it
        /// is only logged.
        /// </summary>
        public void upload_data(ref Stopwatch stopwatch)
        {
            // Reversing and then walking from the last index down visits items in their original
            // order: [a, b, c] becomes [c, b, a], and indices 2, 1, 0 give a, b, c. Walking
            // downward also lets RemoveAt(index) drop a finished folder without shifting the
            // indices still to come.
            m_ftList.Reverse();
            for (int index = m_ftList.Count - 1; index >= 0; index--) { 
            {
                // For a duplicate path only the first occurrence is recorded, at its index in the
                // reversed list.
                if (!V2HFileDict.ContainsKey(m_ftList[index]))
                {
                    V2HFileDict.Add(m_ftList[index], index);
                }
                if (System.IO.Directory.Exists(m_ftList[index]))
                {
                    // The condition reduces to this: the host is MAC, VersionCheckForAckFix is
                    // below zero and RPC_FT_H_OSTYPE is not 7. Such folders are neither created
                    // nor removed from the list.
                    if (App.ISHostMAC && (((!(App.ISHostMAC)) || ((App.ISHostMAC) && (MainWindow.VersionCheckForAckFix() < 0))) && (MainWindow.RPC_FT_H_OSTYPE != 7)))
                    {
                        continue;
                    }
                    {
                        bool Retry = false;
                        int nRetryCount = 0;
                        do
                        {
                            try
                            {
                                // Builds the same destination path that the list sent for this
                                // folder.
                                string strDirectyory = m_ftList[index].Substring(m_strSource_parent_path.Length);
                                string TempItem = string.Empty;
                                if (strDirectyory.StartsWith("\\")) //Trasfter Folder and FileName exist
                                {
                                    strDirectyory = strDirectyory.TrimStart(new char[] { '\\' });
                                }

                                if (m_strDest_parent_path.EndsWith("\\"))
                                {
                                    TempItem = m_strDest_parent_path + strDirectyory;
                                }
                                else
                                {
                                    TempItem = m_strDest_parent_path + @"\" + strDirectyory;
                                }
                                RPCViewerDnDLog.WriteLogFile("upload_data. Dest FilePath" + TempItem);
                                // A refused folder ends the whole backup. abortFT is set, the user
                                // is told, and the method returns before the completion byte is
                                // sent.
                                if (this.RemoteNewFolderForAsync(TempItem) == false)
                                {
                                    MainWindow.ViewerToHost = false;
                                    App.abortFT = true;
                                    CommonUtilityFunctions.ShowMsgBox(null, "Backup Failed due to permission problem. Try for different destination.", 0x1, "");
                                    RPCViewerDnDLog.WriteLogFile("Backup Failed due to permission problem. Try for different destination.");
                                    return;
                                }
                                // The folder is removed only after the host confirmed creation, so
                                // a retry after an exception asks for the same folder again.
                                m_ftList.RemoveAt(index);
                                Retry = false;
                                nRetryCount = 0;
                            }
                            catch (Exception Ex)
                            {
                                // Every exception here, not just socket errors, is treated as a
                                // lost connection and retried through ExecuteWithDelay.
                                BInstance.Connectionestablished = false;
                                bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                                RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                                RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bisConnected.ToString());
                                if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                                {
                                    break;
                                }
                            }
                        } while (Retry == true);
                        if (App.stopFT)
                        {
                            break;
                        }
                        if (App.abortFT)
                        {
                            break;
                        }
                    }

                }
                else
                {
                    // index is passed by reference because a resumed transfer can move the loop to
                    // another item.
                    upload_file(m_ftList[index], ref stopwatch, ref index);
                    if (App.stopFT || App.abortFT)
                    {
                        break;
                    }
                }
            }
            }
            try
            {
                if (!App.abortFT)
                {
                    byte[] buffer = new byte[1];
                    buffer[0] = (byte)SocketOperations.RPC_UPLOAD_COMPLETED;
                    SocketCommunication.GetInstance.Send(buffer, 1);
                }
            }
            catch (Exception)
            {
                RPCViewerDnDLog.WriteLogFile("Could not send Loop Complete to host");
            }
        }

        /// <summary>
        /// Data phase for drag-and-drop and copy-and-paste. It uses the same reversed, downward
        /// walk as upload_data, with three differences: folders are sent as paths relative to the
        /// source parent, a failed folder creation is only logged, and folders stay in m_ftList.
        /// </summary>
        public void upload_dataForDragAndDrop(ref Stopwatch stopwatch)
        {
            RPCViewerDnDLog.WriteLogFile("Starting fT for DnD");
            RPCViewerDnDLog.WriteLogFile("Count = " + m_ftList.Count.ToString());
            m_ftList.Reverse();
            for (int index = m_ftList.Count - 1; index >= 0; index--)
            {
                if (!V2HFileDict.ContainsKey(m_ftList[index]))
                {
                    V2HFileDict.Add(m_ftList[index], index);
                }
                if (System.IO.Directory.Exists(m_ftList[index]))
                {
                    // Folders are created for non-MAC hosts, for MAC hosts whose
                    // VersionCheckForAckFix is zero or more, and whenever RPC_FT_H_OSTYPE is 7.
                    // Otherwise they are only logged.
                    if ((!App.ISHostMAC) || ((App.ISHostMAC) && (MainWindow.VersionCheckForAckFix() >= 0) || (MainWindow.RPC_FT_H_OSTYPE == 7)))
                    {
                        bool Retry = false;
                        int nRetryCount = 0;
                        do
                        {
                            try
                            {
                                string strDirectyory = m_ftList[index].Substring(m_strSource_parent_path.Length);
                                string TempItem = string.Empty;
                                RPCViewerDnDLog.WriteLogFile("strPartialName = " + strDirectyory);
                                if (strDirectyory.StartsWith("\\")) //Trasfter Folder and FileName exist
                                {
                                    strDirectyory = strDirectyory.TrimStart(new char[] { '\\' });
                                }

                                // Only the relative part is sent, with no destination prefix.
                                // Example: source C:\Data and folder C:\Data\Sub\Deep give
                                // Sub\Deep.
                                TempItem = strDirectyory;
                                RPCViewerDnDLog.WriteLogFile("TempITem = " + TempItem);

                                if (this.RemoteNewFolderForAsyncForDragAndDrop(TempItem) == false)
                                {
                                    RPCViewerDnDLog.WriteLogFile("Creating folder at " + TempItem + " failed");
                                }
                                Retry = false;
                                nRetryCount = 0;
                            }
                            catch (Exception Ex)
                            {
                                // As in upload_data, any exception counts as a lost connection and
                                // the folder request is repeated after ExecuteWithDelay's wait.
                                BInstance.Connectionestablished = false;
                                bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                                RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                                RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bisConnected.ToString());
                                if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                                {
                                    break;
                                }
                            }
                        } while (Retry == true);
                        if (App.stopFT)
                        {
                            break;
                        }
                        if (App.abortFT)
                        {
                            break;
                        }
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("Connected MAC host machine : Ignoring Empty / Access denied folder creation");
                    }
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("File: " + m_ftList[index]);
                    upload_file(m_ftList[index], ref stopwatch, ref index);
                    if (App.stopFT || App.abortFT)
                    {
                        break;
                    }
                }
            }
            try
            {
                if (!App.abortFT)
                {
                    byte[] buffer = new byte[1];
                    buffer[0] = (byte)SocketOperations.RPC_UPLOAD_COMPLETED;
                    SocketCommunication.GetInstance.Send(buffer, 1);
                }
            }
            catch (Exception)
            {
                RPCViewerDnDLog.WriteLogFile("Could not send Loop Complete to host");
            }
        }

        /// <summary>
        /// Decides whether one file is sent, then sends it with retries. Paths that are not
        /// existing files are skipped silently. A file in excludedFileList is sent only after the
        /// user agrees, or when override-all is remembered and skip-all is not; a file in
        /// skipFileListV2H is not sent; any other file is sent. A fresh send starts with
        /// RPC_FT_CMD_UPLOADING and StartFileTransfer. After a failure, the retry either resumes
        /// with RPC_FT_CMD_UPLOADING_RESUME or starts over.
        /// </summary>
        public void upload_file(string strPath, ref Stopwatch stopwatch, ref int item)
        {
            if (File.Exists(strPath))
            {
                bool bskip = false;
                bool bOverride = true;
                // TryGetValue leaves bskip false for paths not in the list, so only files that the
                // host reported as different reach the prompt.
                excludedFileList.TryGetValue(strPath, out bskip);
                if ((bskip == true) && (isRemAllChkdForSkip_VTH == false) && (isRemAllChkdForOvrride_VTH == false))
                {
                    // The prompt runs on the window's UI thread through a synchronous
                    // Dispatcher.Invoke, so this thread waits for the answer. The dialog writes
                    // the remember-all flags back by reference.
                    BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(
                        delegate
                        {
                            if (CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, strPath + " exists in Remote Computer. Do you want to overwrite the existing file?", ref isRemAllChkdForOvrride_VTH, ref isRemAllChkdForSkip_VTH, 3, "RemotePC") == false)
                            {
                                bOverride = false;
                            }
                        }
                      ));
                }
                // When skip-all is remembered, the prompt above is not shown and the file is not
                // sent. If both remember flags are set, skip wins.
                if ((bskip == true) && (isRemAllChkdForSkip_VTH == true))
                {
                    bOverride = false;
                }

                bskip = false;


                // A file whose size and time match the host copy is not sent at all.
                skipFileListV2H.TryGetValue(strPath, out bskip);
                if (bskip)
                {
                    bOverride = false;
                    try
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(strPath);
                        long Size = fileInfo.Length;
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile("Exception updating status for skipped file: " + ex.ToString());
                    }
                }
                if (bOverride && !(App.stopFT))
                {
                    bool Retry = false;
                    int nRetryCount = 0;
                    // abortFT is checked once before the loop; after that, ExecuteWithDelay alone
                    // ends the retrying.
                    if (!App.abortFT)
                    {
                        do
                        {
                            try
                            {
                                // On a retry the resume path is non-empty, because the catch below
                                // sets it before asking for another attempt.
                                if (Retry)
                                {
                                    if (strResumeFilePath != String.Empty)
                                    {
                                        System.IO.FileInfo resumeFile = new System.IO.FileInfo(strResumeFilePath);
                                        long Size = resumeFile.Length;
                                        string lastWriteTime;
                                        lastWriteTime = resumeFile.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                                        // The file is resumed only if it still has the size and
                                        // write time captured when its transfer began. Otherwise
                                        // the host is told to expect a fresh upload and the whole
                                        // file is sent again.
                                        if (m_strLMD == lastWriteTime && m_Size == Size)
                                        {
                                            byte[] buffer = new byte[1];
                                            buffer[0] = (byte)SocketOperations.RPC_FT_CMD_UPLOADING_RESUME;
                                            SocketCommunication.GetInstance.Send(buffer, 1);
                                            if (!stopwatch.IsRunning)
                                            {
                                                stopwatch.Start();
                                            }
                                            InitiateResumeBackupV2H(ref stopwatch, ref item);
                                        }
                                        else
                                        {
                                            RPCViewerDnDLog.WriteLogFile(((strResumeFilePath) + (" was changed at the Viewer.")));
                                            byte[] buffer = new byte[1];
                                            buffer[0] = (byte)SocketOperations.RPC_FT_CMD_UPLOADING;
                                            SocketCommunication.GetInstance.Send(buffer, 1);
                                            strResumeFilePath = String.Empty; // set the resume path to empty
                                            this.ReadFile(strPath, ref stopwatch);
                                        }
                                    }
                                }
                                else
                                {
                                    byte[] buffer = new byte[1];
                                    buffer[0] = (byte)SocketOperations.RPC_FT_CMD_UPLOADING;
                                    SocketCommunication.GetInstance.Send(buffer, 1);
                                    strResumeFilePath = String.Empty; // set the resume path to empty
                                    this.ReadFile(strPath, ref stopwatch);
                                }
                                Retry = false;
                                nRetryCount = 0;
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (Exception Ex)
                            {
                                // Any failure marks this file for resume and pauses the stopwatch,
                                // so the wait in ExecuteWithDelay is not counted as transfer time.
                                strResumeFilePath = strPath;
                                if (stopwatch.IsRunning)
                                {
                                    stopwatch.Stop();
                                }
                                BInstance.Connectionestablished = false;

                                // ExecuteWithDelay runs before the logging, so the log lines below
                                // appear after the 5 s wait, and not at all once the retry budget
                                // is spent.
                                if (this.ExecuteWithDelay(ref Retry, ref nRetryCount) == true)
                                {                                   
                                    break;
                                }
                                RPCViewerDnDLog.WriteLogFile(" ResumeFile backup filepath  " + strResumeFilePath);
                                bool bisConnected = SocketCommunication.GetInstance.CheckIfConnected();
                                RPCViewerDnDLog.WriteLogFile("exception: " + Ex.ToString());
                                if (App.TestingLogEnable)
                                {
                                    RPCViewerDnDLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bisConnected.ToString());
                                }
                            }
                        } while (Retry == true);
                    }
                }               
            }
        }



        /// <summary>
        /// Continues a file upload after the host accepted a resume command. It reads from the host
        /// the path it holds and how many bytes it already has, seeks the local file to that
        /// offset, sends the rest in the usual chunk framing and ends with a 4-byte end flag.
        /// indexNum is the caller's loop index, which this method may rewrite when the host names a
        /// different file.
        /// </summary>
        private void InitiateResumeBackupV2H(ref Stopwatch stopwatch, ref int indexNum)
        {
            long FileSize = 0;
            int nIndex = 0;
            System.IO.FileInfo sourceFile = new System.IO.FileInfo(strResumeFilePath);
            FileSize = sourceFile.Length;
            string fileExtension = Path.GetExtension(strResumeFilePath);
            bool isCompressionNotRequired = false;

            // Extensions found in EXCLUDE_EXTN are sent without compression. The lookup appends a
            // bar, so an extension ".zip" is searched as ".zip|".
            isCompressionNotRequired = RPCConstants.EXCLUDE_EXTN.Contains(fileExtension + "|");
            // The +1 skips the separator after the source parent. TempItem is then the destination
            // path the host is expected to report, built the same way as the list records.
            string strDirectyory = strResumeFilePath.Substring(m_strSource_parent_path.Length + 1);
            string TempItem = string.Empty;
            if (strDirectyory.StartsWith("\\")) //Trasfter Folder and FileName exist
            {
                strDirectyory = strDirectyory.TrimStart(new char[] { '\\' });
            }

            if (m_strDest_parent_path.EndsWith("\\"))
            {
                TempItem = m_strDest_parent_path + strDirectyory;
            }
            else
            {
                TempItem = m_strDest_parent_path + @"\" + strDirectyory;
            }

            byte[] FilenameLenBuffer = new byte[4];
            SocketCommunication.GetInstance.Receive(ref FilenameLenBuffer, sizeof(int), 0);
            int FilenameLen = BitConverter.ToInt32(FilenameLenBuffer, 0);
            // A length below 1 ends the resume here, without sending any data or an end flag.
            if (FilenameLen < 1)
            {
                RPCViewerDnDLog.WriteLogFile("Resume Length < 1 received from host");
                return;
            }
            byte[] FilenameBuffer = ReceiveBytes(FilenameLen);
            string strFilename = System.Text.Encoding.UTF8.GetString(FilenameBuffer);
            strFilename = BInstance.WindowsPath(strFilename);
            // If the host names another file, the caller's index is set to that file's recorded
            // index minus one, and the caller's for loop decrements it again after upload_file
            // returns. Example: a recorded index of 5 makes indexNum 4, and the next item visited
            // is at index 3. The bytes sent below still come from strResumeFilePath.
            if (strFilename.Trim() != TempItem.Trim())
            {
                RPCViewerDnDLog.WriteLogFile(@"newPath: " + strFilename + @" TempItem: " + TempItem);                
                int currentIndex = -1;
                if (V2HFileDict.TryGetValue(strFilename.Trim(), out currentIndex))
                {
                    if (currentIndex >= 1)
                    {
                        indexNum = currentIndex - 1;
                    }
                    else if (currentIndex == 0)
                    {
                        RPCViewerDnDLog.WriteLogFile(@"temp = 0");
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("V2H RESUME ERROR DUE TO INVALID OUT VALUE " + currentIndex);
                    }
                }
                else
                {
                    RPCViewerDnDLog.WriteLogFile("V2H RESUME ERROR DUE TO MISMATCH IN FILPATH RECEIVED FROM HOST");
                }
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("MATCH: newPath: " + strFilename + " TempItem: " + TempItem);
            }
            //Receive Partial Size
            byte[] partialsizebytes = new byte[8];
            SocketCommunication.GetInstance.Receive(ref partialsizebytes, 8, 0);
            // partialSize is the byte offset that the host already holds, and reading starts
            // there.
            long partialSize = BitConverter.ToInt64(partialsizebytes, 0);
            try
            {
                var hostOSAck = MainWindow.VersionCheckForAckFix();
                FileStream sourceData = new FileStream(strResumeFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Example: a 120000-byte file resumed at 51200 uses a 51200-byte buffer. The first
                // read returns 51200 bytes and the next returns 17600, which is sent as a trimmed
                // tail and ends the loop, so 68800 bytes go out in total.
                long bfSize = Math.Min(_bufferSize, sourceData.Length);
                byte[] buffer = new byte[bfSize];
                sourceData.Seek(partialSize, SeekOrigin.Begin);
                int nReadLength = 0;
                try
                {
                    nReadLength = sourceData.Read(buffer, 0, Convert.ToInt32(bfSize));
                }
                catch (System.Exception)
                {
                    nReadLength = 0;
                }
                // A short first read trims the buffer to the real bytes, so the first chunk
                // carries no padding; later reads then use this smaller size.
                if (nReadLength < buffer.Length)
                {
                    Array.Resize(ref buffer, nReadLength);
                }
                if (nReadLength != 0)
                {
                    do
                    {
                        // On group and ICE connections the sender pauses 50 ms after each run of
                        // 100 chunks.
                        if (nIndex >= 100)
                        {
                            nIndex = 0;
                            if ((App.connType == groupConnection) || (App.connType == iceConnection))
                            {
                                Thread.Sleep(50);
                            }
                        }
                        
                        if (!isCompressionNotRequired)
                        {
                            SendChunkForProcessingWithoutEncryption(buffer, buffer.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutEncryptionCompression(buffer, buffer.Length);
                        }
                        nIndex = nIndex + 1;
                        if (App.stopFT)
                        {
                            break;
                        }
                        if (BInstance != null)
                        {
                            BInstance.UpdateProgress(strResumeFilePath, buffer.Length, FileSize, stopwatch.Elapsed, false);
                        }
                        // A read of 0 at the end of the file ends the loop. A full-buffer read is
                        // sent at the top of the next pass.
                        nReadLength = sourceData.Read(buffer, 0, buffer.Length);
                        
                        if (nReadLength < _bufferSize && nReadLength > 0)
                        {
                            byte[] buffer1 = new byte[nReadLength];
                            for (int index = 0; index < nReadLength; index++)
                            {
                                buffer1[index] = buffer[index];
                            }
                            if (!isCompressionNotRequired)
                            {
                                SendChunkForProcessingWithoutEncryption(buffer1, buffer1.Length);
                            }
                            else
                            {
                                SendChunkForProcessingWithoutEncryptionCompression(buffer1, buffer1.Length);
                            }
                            nIndex = nIndex + 1;
                            if (App.stopFT)
                            {
                                break;
                            }
                            if (BInstance != null)
                            {
                                BInstance.UpdateProgress(strResumeFilePath, buffer1.Length, partialSize, stopwatch.Elapsed, false);
                            }
                            break;
                        }
                    }
                    while (nReadLength > 0);
                }
                else
                {
                    // Nothing remains past the offset, so the 0 end flag is sent at once.
                    sourceData.Dispose();
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
                    return;
                }

                sourceData.Dispose();
                if ((App.connType == groupConnection) || (App.connType == iceConnection))
                {
                    if (nIndex > 100)
                    {
                        Thread.Sleep(10);
                    }
                }

                // The end flag is 0 after a complete send and -5 when stopFT interrupted it.
                int EOFFlag = 0;
                if (App.stopFT)
                {
                    EOFFlag = -5;
                }
                byte[] flagbuffer = BitConverter.GetBytes(EOFFlag);
                SocketCommunication.GetInstance.Send(flagbuffer, 4);

            }
            catch (UnauthorizedAccessException)
            {
                // Access and I/O errors are reported to the host as a normal 0 end flag and
                // recorded in V2HReadFailure. Other exceptions propagate to upload_file's retry
                // loop.
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file");
                int EOFFlag = 0;
                byte[] flagbuffer = BitConverter.GetBytes(EOFFlag);
                SocketCommunication.GetInstance.Send(flagbuffer, 4);
            }
            catch (System.IO.IOException)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("System.IO.IOException - when trying to fetch file");
                int EOFFlag = 0;
                byte[] flagbuffer = BitConverter.GetBytes(EOFFlag);
                SocketCommunication.GetInstance.Send(flagbuffer, 4);
            }
        }

        /// <summary>
        /// Reads exactly length bytes from the shared connection in steps of at most _bufferSize
        /// and joins them. Example: a length of 120000 takes steps of 51200, 51200 and 17600. A
        /// length of 0 returns an empty array without reading. A negative length throws
        /// InvalidDataException, which reaches the caller's exception handling.
        /// </summary>
        private byte[] ReceiveBytes(int length)
        {
            if (length < 0)
            {
                throw new InvalidDataException("Invalid length received from host: " + length);
            }
            using (MemoryStream received = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(length, _bufferSize)];
                int remaining = length;
                while (remaining > 0)
                {
                    int count = Math.Min(remaining, chunk.Length);
                    SocketCommunication.GetInstance.Receive(ref chunk, count, 0);
                    received.Write(chunk, 0, count);
                    remaining -= count;
                }
                return received.ToArray();
            }
        }

        /// <summary>
        /// Asks the host to create one folder. It sends a one-byte CreateRemoteFolderV2H command, a
        /// 4-byte length and the UTF-8 name, then reads back a 4-byte status. Returns true only for
        /// ERR_SUCCESS; any other status is logged and gives false.
        /// </summary>
        private bool RemoteNewFolderForBackup(string folderName)
        {
            byte[] operationbuffer = new byte[1];
            operationbuffer[0] = (byte)SocketOperations.CreateRemoteFolderV2H;
            byte[] foldernamebytearray = Encoding.UTF8.GetBytes(folderName);
            int foldernameLen = foldernamebytearray.Length;
            SocketCommunication.GetInstance.Send(operationbuffer, 1);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(foldernameLen), 4);
            SocketCommunication.GetInstance.Send(foldernamebytearray, foldernameLen);
            var receievedData = new
            {
                Buffer = new byte[4],
                Socket = this.m_sock,
                Size = 4,
            };
            byte[] bufferforACK = new byte[4];
            SocketCommunication.GetInstance.Receive(ref bufferforACK, sizeof(int), 0);
            if (BitConverter.ToInt32(bufferforACK, 0) == SockErrors.ERR_SUCCESS)
            {
                return true;
            }
            RPCViewerDnDLog.WriteLogFile("Folder creation faile...." + folderName);
            return false;
        }

        /// <summary>
        /// Makes the same request as RemoteNewFolderForBackup, but the command byte depends on the
        /// host. It is CreateRemoteFolderV2H when VersionCheckForAckFix is zero or more and
        /// CreateRemoteFolderV2HForDnD otherwise.
        /// </summary>
        private bool RemoteNewFolderForAsyncForDragAndDrop(string folderName)
        {
            byte[] operationbuffer = new byte[1];
            
            if(MainWindow.VersionCheckForAckFix() >= 0)
            {
                operationbuffer[0] = (byte)SocketOperations.CreateRemoteFolderV2H;
            }
            else
            {
                operationbuffer[0] = (byte)SocketOperations.CreateRemoteFolderV2HForDnD;
            }
            byte[] foldernamebytearray = Encoding.UTF8.GetBytes(folderName);
            int foldernameLen = foldernamebytearray.Length;
            SocketCommunication.GetInstance.Send(operationbuffer, 1);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(foldernameLen), 4);
            SocketCommunication.GetInstance.Send(foldernamebytearray, foldernameLen);
            var receievedData = new
            {
                Buffer = new byte[4],
                Socket = this.m_sock,
                Size = 4,
            };
            byte[] bufferforACK = new byte[4];
            SocketCommunication.GetInstance.Receive(ref bufferforACK, sizeof(int), 0);
            if (BitConverter.ToInt32(bufferforACK, 0) == SockErrors.ERR_SUCCESS)
            {
                return true;
            }
            RPCViewerDnDLog.WriteLogFile("Folder creation faile...." + folderName);
            return false;
        }

        /// <summary>
        /// Folder request used by upload_data, with the same framing and result as
        /// RemoteNewFolderForBackup.
        /// </summary>
        private bool RemoteNewFolderForAsync(string folderName)
        {
            byte[] operationbuffer = new byte[1];
            operationbuffer[0] = (byte)SocketOperations.CreateRemoteFolderV2H;
            byte[] foldernamebytearray = Encoding.UTF8.GetBytes(folderName);
            int foldernameLen = foldernamebytearray.Length;
            SocketCommunication.GetInstance.Send(operationbuffer, 1);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(foldernameLen), 4);
            SocketCommunication.GetInstance.Send(foldernamebytearray, foldernameLen);
            var receievedData = new
            {
                Buffer = new byte[4],
                Socket = this.m_sock,
                Size = 4,
            };
            byte[] bufferforACK = new byte[4];
            SocketCommunication.GetInstance.Receive(ref bufferforACK, sizeof(int), 0);
            if (BitConverter.ToInt32(bufferforACK, 0) == SockErrors.ERR_SUCCESS)
            {
                return true;
            }
            RPCViewerDnDLog.WriteLogFile("Folder creation faile...." + folderName);
            return false;
        }

        /// <summary>
        /// Completion callback for an asynchronous socket send. It takes the socket from the call's
        /// AsyncState, stores it in m_sock and ends the send. Errors, including a failed send that
        /// EndSend reports, are only logged.
        /// </summary>
        public void SendCallbackAsync(IAsyncResult ar)
        {
            try
            {
                m_sock = (Socket)ar.AsyncState;
                m_sock.EndSend(ar);
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile(" Exception in SendCallbackAsync  " + ex.ToString());
            }
        }

        /// <summary>
        /// Used by upload_file for a fresh send; the byte transfer itself happens in
        /// StartFileTransfer.
        /// </summary>
        public void ReadFile(string strSourceFilePath, ref Stopwatch stopwatch)
        {
            RPCViewerDnDLog.WriteLogFile(" before StartFileTransfer - ReadFile  ");
            StartFileTransfer(strSourceFilePath, ref stopwatch);
        }

        /// <summary>
        /// Sends one whole file after the RPC_FT_CMD_UPLOADING byte. The header is a 4-byte length
        /// and path, the 8-byte file size and, for a Linux host, a length-prefixed write time.
        /// Chunks in SendChunk* framing follow, then a 4-byte end flag. Depending on the host,
        /// one-byte acknowledgements are read between chunks.
        /// </summary>
        private void StartFileTransfer(string strSourceFilePath, ref Stopwatch stopwatch)
        {
            bool isCompressionNotRequired = false;
            int nIndex = 0;
            string path = string.Empty;
            // Plain backups send the mapped destination path. Drag-and-drop and both
            // copy-and-paste modes send the local path unchanged.
            if ((!App.dragAndDrop) && (!App.CopyAndPaste) && (!App.H2VCopyAndPaste))
            {
                string strDirectyory = strSourceFilePath.Substring(m_strSource_parent_path.Length);
                if (strDirectyory.StartsWith("\\")) //Trasfter Folder and FileName exist
                {
                    strDirectyory = strDirectyory.TrimStart(new char[] { '\\' });
                }

                if (m_strDest_parent_path.EndsWith("\\"))
                {
                    path = m_strDest_parent_path + strDirectyory;
                }
                else
                {
                    path = m_strDest_parent_path + @"\" + strDirectyory;
                }
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("DnD path: " + strSourceFilePath);
                path = strSourceFilePath;
            }
            RPCViewerDnDLog.WriteLogFile("path: " + path);

            string fileExtension = Path.GetExtension(strSourceFilePath);
            isCompressionNotRequired = RPCConstants.EXCLUDE_EXTN.Contains(fileExtension + "|");

            RPCViewerDnDLog.WriteLogFile(" strSourceFilePath for FileInfo :  " + strSourceFilePath);
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(strSourceFilePath);
            // Recorded before any byte is sent, so a failure at any later point still leaves the
            // values that the resume check in upload_file needs.
            long FileSize = m_Size = fileInfo.Length;
            string lastWriteTime = m_strLMD = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            byte[] DestinationDir = Encoding.UTF8.GetBytes(path);
            int nDestinationDir = DestinationDir.Length;
            byte[] DestinationDirSize = BitConverter.GetBytes(nDestinationDir);
            RPCViewerDnDLog.WriteLogFile(" FilePath  [" + path + "]");
            byte[] SourceData = BitConverter.GetBytes(FileSize);
            byte[] lastWriteTimeBytes = Encoding.UTF8.GetBytes(lastWriteTime);
            int lastWriteTimeLength = lastWriteTimeBytes.Length;
            byte[] LastWriteTimeSize = BitConverter.GetBytes(lastWriteTimeLength);
            try
            {
                // A macAck of zero or more turns on acknowledgement reads. macAckAfter25Chunk then
                // limits them to every 25th chunk; otherwise one byte is read after each chunk.
                var macAck = MainWindow.VersionCheckForAckFix();
                var macAckAfter25Chunk = BInstance.VersionCheckForAckAfter25Chunk();
                FileStream sourceData = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Example: a 1000-byte file gets a 1000-byte buffer, while larger files use 51200.
                long bfSize = Math.Min(_bufferSize, sourceData.Length);
                byte[] buffer = new byte[bfSize];
                int nReadLength = 0;
                int bufferSize = (int)(bfSize);
                try
                {
                    // The first chunk is read before the header goes out. An open failure reaches
                    // the catch below before any header is sent, while an empty or failed first
                    // read sends the header followed by a 0 end flag.
                    nReadLength = sourceData.Read(buffer, 0, bufferSize);
                }
                catch (System.Exception)
                {
                    nReadLength = 0;
                }

                SocketCommunication.GetInstance.Send(DestinationDirSize, 4);
                SocketCommunication.GetInstance.Send(DestinationDir, nDestinationDir);

                SocketCommunication.GetInstance.Send(SourceData, 8);
                if (App.IsHostLinux)
                {
                    SocketCommunication.GetInstance.Send(LastWriteTimeSize, 4);
                    SocketCommunication.GetInstance.Send(lastWriteTimeBytes, lastWriteTimeLength);
                }
                if (nReadLength == 0)
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
                    sourceData.Dispose();
                    return;
                }
                // The shared stopwatch runs only while chunks are sent, and it is stopped after
                // the loop.
                stopwatch.Start();
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("Conntype: " + App.connType.ToString() + ", compression: " + (!isCompressionNotRequired).ToString());
                }

                do
                {
                    if (!isCompressionNotRequired)
                    {
                        SendChunkForProcessingWithoutEncryption(buffer, buffer.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutEncryptionCompression(buffer, buffer.Length);
                    }
                    nIndex = nIndex + 1;
                    if (App.stopFT)
                    {
                        break;
                    }
                    if (BInstance != null)
                    {
                        BInstance.UpdateProgress(strSourceFilePath, buffer.Length, FileSize, stopwatch.Elapsed, false);
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("BInstance - NULL");
                    }

                    // A short first read means the whole file fit into one chunk, so the ack is
                    // taken if required and the loop ends.
                    if (nReadLength < _bufferSize)
                    {
                        if (App.TestingLogEnable)
                        {
                            RPCViewerDnDLog.WriteLogFile("File less than 30KB");
                        }
                        if (macAck > -1)
                        {
                            if (macAckAfter25Chunk)
                            {
                                if ((nIndex % 25) == 0)
                                {
                                    byte[] mackBuffer = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0); ;
                                }
                            }
                            else
                            {
                                byte[] mackBuffer = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                            }
                        }
                        break;//for small files SendCallbackAsync works after host receives entire file.So when file size is less than _bufferSize you should not make it go into a loop
                    }
                    try
                    {
                        nReadLength = sourceData.Read(buffer, 0, _bufferSize);
                    }
                    catch (System.Exception)
                    {
                        nReadLength = 0;
                    }
                    // A short later read is the tail. The ack for the previous full chunk is read
                    // first, then the trimmed tail is sent and acknowledged, and the loop ends.
                    // Worked number in per-chunk mode: a 130000-byte file goes out as 51200, 51200
                    // and 27600 bytes with one ack after each, three in all. A 102400-byte file
                    // ends when the third read returns 0, after two chunks and two acks.
                    if (nReadLength < _bufferSize && nReadLength > 0)
                    {
                        byte[] buffer1 = new byte[nReadLength];
                        //for chunk size less than BuffeSize     
                        int count = 0;
                        for (count = 0; count < nReadLength; count++)
                        {
                            buffer1[count] = buffer[count];
                        }
                        if (macAck > -1)
                        {
                            if (macAckAfter25Chunk)
                            {
                                if ((nIndex % 25) == 0)
                                {
                                    byte[] mackBuffer = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                                }
                            }
                            else
                            {
                                byte[] mackBuffer = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                            }
                        }
                        if (!isCompressionNotRequired)
                        {
                            SendChunkForProcessingWithoutEncryption(buffer1, buffer1.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutEncryptionCompression(buffer1, buffer1.Length);
                        }
                        nIndex = nIndex + 1;
                        if (App.stopFT)
                        {
                            break;
                        }
                        if (BInstance != null)
                        {
                            BInstance.UpdateProgress(strSourceFilePath, buffer1.Length, FileSize, stopwatch.Elapsed, false);
                        }
                        // Without acknowledgements the tail needs no further read.
                        if (macAck < 0)
                        {
                            break;
                        }
                        if (macAckAfter25Chunk)
                        {
                            if ((nIndex % 25) == 0)
                            {
                                byte[] mackBuffer = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                            }
                        }
                        else
                        {
                            byte[] mackBuffer = new byte[1];
                            SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                        }
                        break;
                    }
                    else
                    {
                        // A full chunk, or a read of 0 at the end, is followed by the ack for the
                        // chunk just sent. In 25-chunk mode this happens only when the chunk count
                        // reaches 25, 50 and so on.
                        if (macAck > -1)
                        {
                            if (macAckAfter25Chunk)
                            {
                                if ((nIndex % 25) == 0)
                                {
                                    byte[] mackBuffer = new byte[1];
                                    SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                                }
                            }
                            else
                            {
                                byte[] mackBuffer = new byte[1];
                                SocketCommunication.GetInstance.Receive(ref mackBuffer, 1, 0);
                            }
                        }
                    }
                }
                while (nReadLength > 0);
                stopwatch.Stop();
                sourceData.Dispose();

                // The end flag is 0 after a complete send and -5 when stopFT interrupted it; the
                // host reads it in place of a chunk length.
                int EOFFlag = 0;
                if (App.stopFT)
                {
                    EOFFlag = -5;
                }
                byte[] flagbuffer = BitConverter.GetBytes(EOFFlag);
                SocketCommunication.GetInstance.Send(flagbuffer, 4);
                RPCViewerDnDLog.WriteLogFile("Upload Finished");

            }
            catch (System.UnauthorizedAccessException Ex)
            {
                // Open and stream errors end the file with a 0 end flag and set V2HReadFailure.
                // The flag is sent whether or not the header already went out.
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file, error: " + Ex.ToString());
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
            }
            catch (System.IO.IOException Ex)
            {
                App.V2HReadFailure = true;
                RPCViewerDnDLog.WriteLogFile("System.IO.IOException - when trying to fetch file, error: " + Ex.ToString());
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
            }
        }

        /// <summary>
        /// Compares a MAC host's version with 7.7.16 using System.Version, which compares component
        /// by component. "7.7.2" gives a negative result because 2 is below 16, and "7.8" gives a
        /// positive one. Non-MAC hosts get -1, so for them only the connection type can select the
        /// plain framing. A version string that Version cannot parse throws.
        /// </summary>
        public static int VersionCheckForRemoveEncryption()
        {
            if (App.ISHostMAC)
            {
                var currentVersion = new Version(App.hostVersion);
                var minimumVersion = new Version("7.7.16");
                return currentVersion.CompareTo(minimumVersion);
            }
            return -1;
        }

        /// <summary>
        /// Frames a chunk without compression. On group or ICE connections, or for a MAC host at
        /// 7.7.16 or later, it sends the raw length, a 0 in the second field, then the raw bytes.
        /// Otherwise it sends the raw length, the 0, the encrypted length and the encrypted bytes.
        /// The 0 sits where compressed chunks carry their compressed length. Nothing is sent once
        /// stopFT is set, and callers check that flag right after.
        /// </summary>
        public void SendChunkForProcessingWithoutEncryptionCompression(byte[] fileContents, long dataLength)
        {
            if (!App.stopFT)
            {
                if ((App.connType == groupConnection) || (App.connType == iceConnection) || (App.ISHostMAC && (VersionCheckForRemoveEncryption() >= 0)))
                {
                    int encryptedLength = fileContents.Length;
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WEC: encryption: " + encryptedLength.ToString());
                    }
                    byte[] encryptedLengthBuffer = BitConverter.GetBytes(encryptedLength);
                    SocketCommunication.GetInstance.Send(encryptedLengthBuffer, 4);


                    int uncompressedLength = 0;
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WEC: compress: " + uncompressedLength.ToString());
                    }
                    byte[] uncompressBuffer = BitConverter.GetBytes(uncompressedLength);
                    SocketCommunication.GetInstance.Send(uncompressBuffer, 4);
                    SocketCommunication.GetInstance.Send(fileContents, fileContents.Length);
                }
                else
                {
                    int uncompressedLength = fileContents.Length;
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WEC: ini: " + fileContents.Length.ToString());
                    }
                    byte[] uncompressedLengthBuffer = BitConverter.GetBytes(uncompressedLength);
                    SocketCommunication.GetInstance.Send(uncompressedLengthBuffer, 4);


                    int compressedLength = 0;

                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WEC: com: " + compressedLength.ToString());
                    }
                    byte[] compressedLengthBuffer = BitConverter.GetBytes(compressedLength);
                    SocketCommunication.GetInstance.Send(compressedLengthBuffer, 4);
                    byte[] EncryptedData = encryptTool.EncryptData(fileContents);
                    int EncryptedDataLength = EncryptedData.Length;
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WEC: enc: " + EncryptedDataLength.ToString());
                    }
                    byte[] EncryptedDataLengthBuffer = BitConverter.GetBytes(EncryptedDataLength);
                    SocketCommunication.GetInstance.Send(EncryptedDataLengthBuffer, 4);
                    SocketCommunication.GetInstance.Send(EncryptedData, EncryptedData.Length);
                }
            }
        }

        /// <summary>
        /// Compressed framing chosen only by connection type. It sends the raw length and
        /// compressed length, then either the encrypted length and the encrypted compressed bytes
        /// or, on group and ICE connections, the compressed bytes alone.
        /// </summary>
        public void SendChunkForProcessing(byte[] fileContents, long dataLength)
        {
            if (!App.stopFT)
            {
                byte[] DecompressedLengthBuffer = BitConverter.GetBytes(fileContents.Length);//sending uncompressed length
                SocketCommunication.GetInstance.Send(DecompressedLengthBuffer, 4);
                byte[] CompressedData = compressTool.compressFileAndWriteToFile(fileContents);
                int CompressedDataLength = CompressedData.Length;
                byte[] CompressedDataLengthBuffer = BitConverter.GetBytes(CompressedDataLength);//sending compressed length
                SocketCommunication.GetInstance.Send(CompressedDataLengthBuffer, 4);
                if ((App.connType != groupConnection) && (App.connType != iceConnection))
                {
                    byte[] EncryptedData = encryptTool.EncryptData(CompressedData);
                    int EncryptedDataLength = EncryptedData.Length;
                    byte[] EncryptedDataLengthBuffer = BitConverter.GetBytes(EncryptedDataLength);//sending Encrypted length
                    SocketCommunication.GetInstance.Send(EncryptedDataLengthBuffer, 4);
                    SocketCommunication.GetInstance.Send(EncryptedData, EncryptedDataLength);
                }
                else
                {
                    SocketCommunication.GetInstance.Send(CompressedData, CompressedDataLength);
                }
            }
        }

        /// <summary>
        /// Compressed framing used for ordinary file chunks. The plain branch sends the raw length,
        /// compressed length and compressed bytes. The other branch adds an encrypted length and
        /// sends the compressed bytes encrypted. No field in the frame itself marks which branch
        /// was used.
        /// </summary>
        public void SendChunkForProcessingWithoutEncryption(byte[] fileContents, long dataLength)
        {
            if (!App.stopFT)
            {
                if ((App.connType == groupConnection) || (App.connType == iceConnection) || (App.ISHostMAC && (VersionCheckForRemoveEncryption() >= 0)))
                {
                    byte[] DecompressedLengthBuffer = BitConverter.GetBytes(fileContents.Length);//sending uncompressed length
                    SocketCommunication.GetInstance.Send(DecompressedLengthBuffer, 4);
                    byte[] CompressedData = compressTool.compressFileAndWriteToFile(fileContents);
                    int CompressedDataLength = CompressedData.Length;
                    byte[] CompressedDataLengthBuffer = BitConverter.GetBytes(CompressedDataLength);//sending compressed length
                    SocketCommunication.GetInstance.Send(CompressedDataLengthBuffer, 4);
                    SocketCommunication.GetInstance.Send(CompressedData, CompressedDataLength);
                }
                else
                {
                    byte[] DecompressedLengthBuffer = BitConverter.GetBytes(fileContents.Length);//sending uncompressed length
                    SocketCommunication.GetInstance.Send(DecompressedLengthBuffer, 4);
                    byte[] CompressedData = compressTool.compressFileAndWriteToFile(fileContents);
                    byte[] CompressedDataLengthBuffer = BitConverter.GetBytes(CompressedData.Length);//sending compressed length
                    SocketCommunication.GetInstance.Send(CompressedDataLengthBuffer, 4);
                    byte[] EncryptedData = encryptTool.EncryptData(CompressedData);
                    int EncryptedDataLength = EncryptedData.Length;
                    byte[] EncryptedDataLengthBuffer = BitConverter.GetBytes(EncryptedDataLength);//sending Encrypted length
                    SocketCommunication.GetInstance.Send(EncryptedDataLengthBuffer, 4);
                    SocketCommunication.GetInstance.Send(EncryptedData, EncryptedDataLength);
                }
            }
        }

        /// <summary>
        /// Framing with a zero compressed length. It sends the raw length and 0, then the encrypted
        /// length and encrypted bytes, or the raw bytes alone on group and ICE connections.
        /// </summary>
        public void SendChunkForProcessingWithoutCompress(byte[] fileContents, long dataLength)
        {
            if (!App.stopFT)
            {
                int uncompressedLength = fileContents.Length;
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("WC: initial: " + uncompressedLength.ToString());
                }
                byte[] uncompressedLengthBuffer = BitConverter.GetBytes(uncompressedLength);
                SocketCommunication.GetInstance.Send(uncompressedLengthBuffer, 4);
                int compressedLength = 0;
                if (App.TestingLogEnable)
                {
                    RPCViewerDnDLog.WriteLogFile("WC: Compression: " + compressedLength.ToString());
                }
                byte[] compressedLengthBuffer = BitConverter.GetBytes(compressedLength);
                SocketCommunication.GetInstance.Send(compressedLengthBuffer, 4);
                if ((App.connType != groupConnection) && (App.connType != iceConnection))
                {
                    byte[] EncryptedData = encryptTool.EncryptData(fileContents);
                    int EncryptedDataLength = EncryptedData.Length;
                    if (App.TestingLogEnable)
                    {
                        RPCViewerDnDLog.WriteLogFile("WC: encryption: " + EncryptedDataLength.ToString());
                    }
                    byte[] EncryptedDataLengthBuffer = BitConverter.GetBytes(EncryptedDataLength);
                    SocketCommunication.GetInstance.Send(EncryptedDataLengthBuffer, 4);
                    SocketCommunication.GetInstance.Send(EncryptedData, EncryptedDataLength);
                }
                else
                {
                    SocketCommunication.GetInstance.Send(fileContents, uncompressedLength);
                }
            }
        }

        /// <summary>
        /// Receive-side inverse of the encrypted, compressed framing. It decrypts the data and
        /// hands the result to compressTool for decompression, without touching any socket.
        /// </summary>
        public void SendChunkForReverseProcessing(byte[] finalSourceData, long dataLength)
        {
            byte[] DecompressedData = encryptTool.DecryptData(finalSourceData);
            compressTool.uncompressFileAndWriteToFile(DecompressedData);
        }
    }
}
