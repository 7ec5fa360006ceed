using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using WebSocketClient;

namespace ObbeZa
{
    // One set (up to 100 items) of a viewer-to-host upload: announces the set, learns which files already exist on the host,
    // creates the folders and sends every file in chunks. CFileTransfer runs one CFTSubSet per set, then sends the end marker (41).
    // The codes are the literals of the 014 and 019 engines (015 FTSubSet names them): 16 upload, 60 export (019's drag-drop and
    // copy-paste upload), 17 file, 18/19 existing-file list, 1 (62 on older hosts, export only) folder, 11 folder made, 53 set done.
    internal class CFTSubSet : CFTBase
    {
        // Command channel codes of the upload
        public const byte RPC_FT_CMD_UPLOAD_STARTED = 16;
        public const byte RPC_FT_CMD_EXPORT_STARTED = 60;
        public const byte RPC_FT_CMD_UPLOADING = 17;
        public const int RPC_FT_CMD_UPLOAD_ACK = 18;
        public const int RPC_FT_CMD_UPLOAD_ACK_END = 19;
        public const byte RPC_UPLOAD_COMPLETED = 53;
        public const byte RPC_FT_CMD_CREATE_FOLDER = 1;
        public const byte RPC_FT_CMD_CREATE_FOLDER_OLD_HOST = 62;
        public const int RPC_FT_FOLDER_CREATED = 11;
        public const int ERR_FT_STOPPED = -5;

        private const int _bufferSize = 51200;

        private readonly Browser BInstance;
        private Stopwatch m_stopwatch;
        private List<string> m_ftList;
        private Socket m_sock;
        private RPCWebSocketClient m_WebSock;
        private readonly Dictionary<string, bool> excludedFileList = new Dictionary<string, bool>();
        private readonly Dictionary<string, bool> skipFileListV2H = new Dictionary<string, bool>();
        private readonly AESEncryptionTool encryptTool = new AESEncryptionTool();
        private bool isRemAllChkdForOvrride_VTH = false;
        private bool remDlgResultForOvrride_VTH = true;

        public CFTSubSet(Browser BrowserInstance, ref Stopwatch stopwatch, string strSource_parent_path, string strDest_parent_path, ft_type nCommandType,
            ref List<string> ftList, Socket sock, RPCWebSocketClient WebSock, WebSocketClient_Con2.RPCWebSocketClient_Con2 WebSock2)
        {
            BInstance = BrowserInstance;
            m_stopwatch = stopwatch;
            m_strSource_parent_path = strSource_parent_path;
            m_strDest_parent_path = strDest_parent_path;
            m_nCommandType = nCommandType;
            m_ftList = new List<string>(ftList);
            m_sock = sock;
            m_WebSock = WebSock;
        }

        public void UpdateSocketAfterReconnection(Socket sock, RPCWebSocketClient WebSock, WebSocketClient_Con2.RPCWebSocketClient_Con2 WebSock2)
        {
            m_sock = sock;
            m_WebSock = WebSock;
        }

        // Explorer mode: items are sent under the right pane's folder, keeping their path below the left pane's folder
        public void DoUpload()
        {
            Upload(true);
        }

        // Copy-paste and drag-drop (export): the host gets the common parent folder and each item's own full path, and places them itself
        public void DoUploadForCopyAndPaste()
        {
            Upload(false);
        }

        public void DoUploadForDragAndDrop()
        {
            Upload(false);
        }

        private void Upload(bool bMapToDestination)
        {
            Browser.ViewerToHost = true;
            Retrying("upload list", () =>
            {
                excludedFileList.Clear();
                SocketCommunication.GetInstance.Send(new byte[] { bMapToDestination ? RPC_FT_CMD_UPLOAD_STARTED : RPC_FT_CMD_EXPORT_STARTED }, 1);
                if (send_upload_list_info_to_host(bMapToDestination) != 1)
                {
                    return;
                }
                get_upload_list_ack(bMapToDestination);
                if (!bMapToDestination)
                {
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(BInstance.TotalBackupSetSize), 8);
                }
            });

            if (!App.abortFT && !App.H2VStop && !App.stopFT && !App.abortInsufficientSpace && !App.V2HDestPerIssue)
            {
                upload_data(bMapToDestination);
            }
        }

        private string ToHostPath(string item)
        {
            string strDirectyory = item.Substring(Math.Min(m_strSource_parent_path.Length, item.Length)).TrimStart('\\');
            return m_strDest_parent_path.EndsWith("\\") ? m_strDest_parent_path + strDirectyory : m_strDest_parent_path + "\\" + strDirectyory;
        }

        private static void SendString(string value)
        {
            byte[] data = Encoding.UTF8.GetBytes(value);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(data.Length), 4);
            SocketCommunication.GetInstance.Send(data, data.Length);
        }

        private static int ReceiveInt()
        {
            byte[] buffer = new byte[4];
            SocketCommunication.GetInstance.Receive(ref buffer, 4, 0);
            return BitConverter.ToInt32(buffer, 0);
        }

        private static byte[] ReceiveBytes(int length)
        {
            byte[] buffer = new byte[length];
            SocketCommunication.GetInstance.Receive(ref buffer, length, 0);
            return buffer;
        }

        private static string LastWriteTime(string path)
        {
            return new FileInfo(path).LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        // Source and destination folders and the host's permission reply (export: the source folder only, without its last backslash for a Linux host),
        // then every item with its size and time; 0 ends the list (-5 when stopped)
        public int send_upload_list_info_to_host(bool bMapToDestination)
        {
            if (!bMapToDestination && App.hostOsType == "6")
            {
                m_strSource_parent_path = m_strSource_parent_path.TrimEnd('\\');
            }
            SendString(m_strSource_parent_path);
            if (bMapToDestination)
            {
                SendString(m_strDest_parent_path);
            }
            if (bMapToDestination && (RPCConstants.IsHostVersionAbove(App.hostVersion, "7.3.1") || Browser.RPC_FT_H_OSTYPE == 7))
            {
                if (ReceiveInt() != 0)
                {
                    App.V2HDestPerIssue = true;
                    RPCFTLog.WriteLogFile("Received permission issue for V2H transfer");
                    return -1;
                }
            }
            foreach (string item in m_ftList)
            {
                if (App.stopFT)
                {
                    break;
                }
                string TempItem = bMapToDestination ? ToHostPath(item) : item;
                if (bMapToDestination && TempItem.EndsWith("\\") && !App.ISHostMAC)
                {
                    continue;
                }
                SendString(TempItem);
                if (App.CheckForInsufficientSpace)
                {
                    bool isFile = !Directory.Exists(item);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(isFile ? new FileInfo(item).Length : 0L), 8);
                    SendString(isFile ? LastWriteTime(item) : "0");
                }
            }
            int ret = App.stopFT ? 0 : 1;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(App.stopFT ? ERR_FT_STOPPED : 0), 4);
            return ret;
        }

        // The host lists the files it already has (18 ... 19): the same size and time are skipped, others ask before overwriting
        public int get_upload_list_ack(bool bMapToDestination)
        {
            int nFlag;
            do
            {
                nFlag = ReceiveInt();
                if (nFlag == RPC_FT_CMD_UPLOAD_ACK)
                {
                    excludedFileList.Clear();
                    skipFileListV2H.Clear();
                    int NameLen;
                    do
                    {
                        NameLen = ReceiveInt();
                        if (NameLen == ERR_FT_STOPPED)
                        {
                            App.H2VStop = true;
                            return 0;
                        }
                        if (NameLen > 0)
                        {
                            string hostName = Encoding.UTF8.GetString(ReceiveBytes(NameLen), 0, NameLen);
                            long remoteSize = BitConverter.ToInt64(ReceiveBytes(8), 0);
                            int lmdLen = ReceiveInt();
                            string remoteLmd = Encoding.UTF8.GetString(ReceiveBytes(lmdLen), 0, lmdLen);
                            string localName = m_ftList.Find(x => string.Equals(bMapToDestination ? ToHostPath(x) : x, hostName, StringComparison.OrdinalIgnoreCase)) ?? hostName;
                            if (File.Exists(localName) && new FileInfo(localName).Length == remoteSize && LastWriteTime(localName) == remoteLmd.Trim())
                                skipFileListV2H[localName] = true;
                            else
                                excludedFileList[localName] = true;
                        }
                    } while (NameLen > 0);
                }
            } while (nFlag != RPC_FT_CMD_UPLOAD_ACK_END);

            if (App.CheckForInsufficientSpace && !App.V2HDestPerIssue)
            {
                if (ReceiveBytes(1)[0] == 0)
                {
                    App.abortInsufficientSpace = true;
                }
            }
            return 1;
        }

        public void upload_data(bool bMapToDestination)
        {
            foreach (string item in m_ftList)
            {
                if (App.stopFT || App.abortFT)
                {
                    break;
                }
                if (Directory.Exists(item))
                {
                    // macOS hosts before the acknowledgement fix make no folders
                    if (App.ISHostMAC && Browser.VersionCheckForAckFix() < 0)
                    {
                        continue;
                    }
                    if (bMapToDestination && !RemoteNewFolder(RPC_FT_CMD_CREATE_FOLDER, ToHostPath(item)))
                    {
                        RPCFTLog.WriteLogFile("Could not create the folder on the host: " + item);
                        App.V2HDestPerIssue = true;
                        break;
                    }
                    // Export: the host makes the folder below its own drop folder from the path under the common parent
                    if (!bMapToDestination && !RemoteNewFolder(Browser.VersionCheckForAckFix() >= 0 ? RPC_FT_CMD_CREATE_FOLDER : RPC_FT_CMD_CREATE_FOLDER_OLD_HOST,
                        item.Substring(Math.Min(m_strSource_parent_path.Length, item.Length)).TrimStart('\\')))
                    {
                        RPCFTLog.WriteLogFile("Could not create the folder on the host: " + item);
                    }
                }
                else if (File.Exists(item))
                {
                    upload_file(item, bMapToDestination);
                }
            }
            if (!App.abortFT)
            {
                SocketCommunication.GetInstance.Send(new byte[] { RPC_UPLOAD_COMPLETED }, 1);
            }
        }

        private bool RemoteNewFolder(byte command, string folderName)
        {
            SocketCommunication.GetInstance.Send(new byte[] { command }, 1);
            SendString(folderName);
            return ReceiveInt() == RPC_FT_FOLDER_CREATED;
        }

        private bool AskOverwrite(string strPath)
        {
            if (isRemAllChkdForOvrride_VTH)
            {
                return remDlgResultForOvrride_VTH;
            }
            bool bOverride = true;
            BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                bOverride = CommonUtilityFunctions.ShowMsgBoxWithRemAll(BInstance, strPath + " " + Properties.strings.Message_existsinRemoteComputerDoyouwanttooverwritetheexistingfile,
                    ref isRemAllChkdForOvrride_VTH, (int)RPCConstants.MessageBoxType.YESNOBOX, "");
            }));
            remDlgResultForOvrride_VTH = bOverride;
            return bOverride;
        }

        public void upload_file(string strPath, bool bMapToDestination)
        {
            if (skipFileListV2H.ContainsKey(strPath))
            {
                RPCFTLog.WriteLogFile("Skipped, the host has the same file: " + strPath);
                return;
            }
            if (excludedFileList.ContainsKey(strPath) && !AskOverwrite(strPath))
            {
                BInstance.bOverrideCancelled = true;
                BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + strPath);
                return;
            }
            Retrying("upload_file", () =>
            {
                SocketCommunication.GetInstance.Send(new byte[] { RPC_FT_CMD_UPLOADING }, 1);
                StartFileTransfer(strPath, bMapToDestination ? ToHostPath(strPath) : strPath);
            });
        }

        // File header (path, size, for a Linux host the time), then chunks of [length][0 = not compressed][data]; the LAN sends each chunk AES-encrypted with its length.
        // Hosts from 7.6.24 acknowledge each chunk with one byte (from 7.6.45 every 25th chunk). A length of 0 ends the file, -5 when stopped.
        private void StartFileTransfer(string strSourceFilePath, string hostPath)
        {
            int ackEvery = Browser.VersionCheckForAckFix() < 0 ? 0 : (Browser.VersionCheckForAckAfter25Chunk() >= 0 ? 25 : 1);
            bool bEncrypt = !(App.connType == 2 || App.connType == 4 || (App.ISHostMAC && Browser.VersionCheckForRemoveEncryption() >= 0));
            try
            {
                using (FileStream sourceData = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    long FileSize = sourceData.Length;
                    SendString(hostPath);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(FileSize), 8);
                    if (App.hostOsType == "6")
                    {
                        // A Linux host (HostOS 6 in RPCSettings.ini, as 019 reads it) also takes the file's time, as 015 and 019 send it
                        SendString(LastWriteTime(strSourceFilePath));
                    }
                    if (!m_stopwatch.IsRunning)
                    {
                        m_stopwatch.Start();
                    }
                    byte[] buffer = new byte[_bufferSize];
                    long sent = 0;
                    int nIndex = 0;
                    int nReadLength;
                    while (!App.stopFT && (nReadLength = sourceData.Read(buffer, 0, _bufferSize)) > 0)
                    {
                        byte[] chunk = new byte[nReadLength];
                        Buffer.BlockCopy(buffer, 0, chunk, 0, nReadLength);
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nReadLength), 4);
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
                        if (bEncrypt)
                        {
                            byte[] encrypted = encryptTool.EncryptData(chunk);
                            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(encrypted.Length), 4);
                            SocketCommunication.GetInstance.Send(encrypted, encrypted.Length);
                        }
                        else
                        {
                            SocketCommunication.GetInstance.Send(chunk, chunk.Length);
                        }
                        nIndex++;
                        sent += nReadLength;
                        if (ackEvery > 0 && nIndex % ackEvery == 0)
                        {
                            ReceiveBytes(1);
                        }
                        long seconds = Math.Max(1, (long)m_stopwatch.Elapsed.TotalSeconds);
                        BInstance.OnProgressBarStatusChanged(strSourceFilePath, sent / seconds, (FileSize == 0 ? 100 : sent * 100 / FileSize) + "%", 0);
                    }
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(App.stopFT ? ERR_FT_STOPPED : 0), 4);
                }
            }
            catch (Exception Ex) when (Ex is UnauthorizedAccessException || Ex is IOException)
            {
                // A file the viewer cannot read ends at once; CFileTransfer reports the read failure at the end
                App.V2HReadFailure = true;
                RPCFTLog.WriteLogFile("Could not read " + strSourceFilePath + ": " + Ex.Message);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
            }
        }

        // Runs one exchange with the host again after a broken connection
        private void Retrying(string step, Action exchange)
        {
            bool Retry = false;
            int nRetryCount = 0;
            do
            {
                try
                {
                    exchange();
                    Retry = false;
                }
                catch (Exception Ex) when (Ex is SocketException || Ex is ObjectDisposedException)
                {
                    RPCFTLog.WriteLogFile("CFTSubSet " + step + " exception: " + Ex.ToString());
                    BInstance.Connectionestablished = false;
                    if (ExecuteWithDelay(ref Retry, ref nRetryCount))
                    {
                        break;
                    }
                }
            } while (Retry);
        }

        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {
            // The broken connection is closed, so that the viewer reconnects and hands the new one on (UpdateSocketAfterReconnection)
            m_sock?.Close();
            m_WebSock?.CloseConnection();
            if (nRetryCount < 20 && !App.stopFT)
            {
                nRetryCount++;
                Retry = true;
                Thread.Sleep(5000);
                return false;
            }
            Retry = false;
            App.abortFT = true;
            RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
            return true;
        }
    }
}
