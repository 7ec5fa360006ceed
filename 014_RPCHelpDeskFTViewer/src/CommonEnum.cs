/*
 * A singleton helper that converts paths between the remote host and the local viewer, cleans and
 * checks path and name strings, moves JSON over SocketCommunication as gzip-compressed 51200-byte
 * chunks, and keeps a short per-connection list of recently transferred files.
 * SendJsonDataChunkWise and ReadJsonDataChuckWise are the two ends of one exchange: the sender
 * streams length-prefixed chunks and ends with the integer 0 or -5, and the reader collects chunks
 * until it sees a non-positive length, treating -5 as a stop. Path conversion reads shared App
 * state (hostOsType, strProductname, ISHostMAC), and the stop checks read App's per-transfer stop
 * flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
//using RPCFTViewer.Tasks.Remote.ChangingDrives;
using System.IO.Compression;
using System.Globalization;
//using RPCFTViewer.Tasks.Remote.DeleteFileOrFolder;
using static ObbeZa.App;

namespace ObbeZa
{
    /// <summary>
    /// Created only through GetInstance; the private constructor prevents any other instantiation.
    /// </summary>
    class CommonEnum
    {
        private static object _lockMoveObject = new object();
        private static CommonEnum instance = null;
        public static CommonEnum GetInstance
        {
            get
            {
                // The outer null check skips the lock once the instance exists; the inner check
                // under the lock stops two threads that both saw null from each creating an
                // instance.
                if (instance == null)
                {
                    lock (_lockMoveObject)
                    {
                        if (instance == null)
                            instance = new CommonEnum();
                    }
                }
                return instance;
            }
        }


        private CommonEnum() { }

        public string RemoteToLocalPath(string filepath, string HostPath, string ViewerPath)
        {
            // Normalizes filepath with WindowsPath, drops its first HostPath.Length characters,
            // strips leading backslashes and appends the rest to ViewerPath. The converted path
            // must start with HostPath and be at least as long, or Substring throws. Example:
            // HostPath C:\Data\, converted path C:\Data\a\b.txt and ViewerPath D:\View\ give
            // D:\View\a\b.txt; ViewerPath is joined without a separator, so it needs its own
            // trailing backslash.
            string Localpath = string.Empty;


            filepath = WindowsPath(filepath);
            string targetfilefolderpath = filepath.Substring(HostPath.Length);
            if(targetfilefolderpath.StartsWith("\\"))
            {
                targetfilefolderpath = targetfilefolderpath.TrimStart('\\');
            }
            // Throws ArgumentException when any segment consists only of dots and spaces and
            // contains "..", so "..\x" or ".. " fails while "a..b" passes.
            if (HasParentDirectorySegment(targetfilefolderpath))
            {
                throw new ArgumentException("The path contains a parent directory segment.", nameof(filepath));
            }
            Localpath = ViewerPath + targetfilefolderpath;

            return Localpath;
        }

        private static bool HasParentDirectorySegment(string relativePath)
        {
            return relativePath.Split('\\', '/')
                .Any(segment => segment.Contains("..") && segment.Trim('.', ' ').Length == 0);
        }

        /// <summary>
        /// The reverse of RemoteToLocalPath, without WindowsPath conversion or the segment check;
        /// D:\View\a\b.txt with ViewertPath D:\View\ and HostPath C:\Data\ gives C:\Data\a\b.txt.
        /// </summary>
        public string LocalToRemotePath(string filepath, string HostPath, string ViewertPath)
        {
            string targetpath = filepath.Substring(ViewertPath.Length);
            if (targetpath.StartsWith("\\"))
            {
                targetpath = targetpath.TrimStart('\\');
            }
            return HostPath + targetpath;
        }

        /// <summary>
        /// Removes the control characters \a \b \f \n \r \t \v \0 and the characters / * ? " &lt;
        /// &gt; |, while keeping backslashes and colons, so "a*b?.txt" becomes "ab.txt". The
        /// Contains test only skips the Replace chain when nothing matches.
        /// </summary>
        public string ValidateFilePath(string tempPath)
        {
            #region Validate Dir/ Folder Names also for special characters

            if (tempPath.Contains('\a') || tempPath.Contains('\b') || tempPath.Contains('\f') || tempPath.Contains('\n') || tempPath.Contains('\r') || tempPath.Contains('\t') ||
                tempPath.Contains('\v') || tempPath.Contains('\0')
                || tempPath.Contains("/") || tempPath.Contains("*") || tempPath.Contains("?") || tempPath.Contains("\"") || tempPath.Contains("<") ||
                tempPath.Contains(">") || tempPath.Contains("|"))
            {
                tempPath = tempPath.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").
                Replace("\v", "").Replace("\0", "").
                Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
            }
            return tempPath;
            #endregion
        }

        /// <summary>
        /// Returns the path unchanged when hostOsType is "1". Otherwise it turns forward slashes
        /// into backslashes, trims leading backslashes, and for most host types adds a drive colon
        /// after the first segment. Example: "/C/Users/x" becomes "\C\Users\x", then "C\Users\x",
        /// then "C:\Users\x"; a lone "C" becomes "C:\", and a bare "\" is returned as it is.
        /// </summary>
        public string WindowsPath(string filepath)
        {
            #region WindowsPath

            if (hostOsType == "1")
            {
                return filepath;
            }
            else
            {
                if (filepath.Contains('/'))
                {
                    // Backslashes and colons are removed before the slashes are converted, so
                    // "/C:/x" passes through "/C/x" and ends as "C:\x".
                    filepath = filepath.Replace(@"\", "").Replace(":", "");
                }
                filepath = filepath.Replace('/', '\\');

                if (filepath != "\\")
                {
                    filepath = filepath.TrimStart('\\');
                    // && binds tighter than ||, so the path returns without a colon for the
                    // Helpdesk product with a Mac host, or for hostOsType "7" whatever the
                    // product.
                    if (strProductname == "Helpdesk" && ISHostMAC || hostOsType == "7")
                        return filepath;
                    else if (hostOsType != "4" && !filepath.Contains(':'))
                    {
                        // The colon goes right before the first backslash; paths that already
                        // contain a colon, and hostOsType "4", are left as they are.
                        var index = filepath.IndexOf('\\');
                        if (index != -1)
                            filepath = filepath.Insert(index, ":");
                        else
                        {
                            // A one-character path gets ":\" appended, while a longer path with no
                            // backslash is left unchanged.
                            if (filepath.Length == 1)
                            {
                                filepath = filepath.Insert(1, ":");
                                filepath = filepath.Insert(2, "\\");
                            }
                        }

                    }
                }
                return filepath;
            }
            #endregion
        }

        /// <summary>
        /// To send compressed json in chunks with length
        /// </summary>
        /// <param name="json"></param>
        /// <param name="con"></param>
        public bool SendJsonDataChunkWise(string json, int itansferindex, int con,bool bUDPtransfer,bool v2h)
        {
            bool result = true;
            try
            {
                #region compress

                var bytes = ZipStringToByteArray(json);
                RPCFTLog.WriteLogFile(con.ToString() + " -> Zip Json");
                #endregion

                // Example: 120000 compressed bytes give chunk = 2, so two full 51200-byte chunks
                // are sent and the remainder 120000 - 102400 = 17600 follows as a shorter final
                // chunk; an exact multiple sends no remainder.
                var chunkSize = 51200;
                var chunk = bytes.Length / chunkSize;

                for (int i = 0; i < chunk; i++)
                {
                    // The stop flag is checked before every chunk, so a stop between chunks ends
                    // the loop and leads to the -5 below.
                    if (!SendDataStopCheck(itansferindex,v2h))
                        break;
                    ArraySegment<byte> segment = new ArraySegment<byte>(bytes, i * chunkSize, chunkSize);
                    SocketCommunication.GetInstance.SendByteArrayWithLength(segment.ToArray(), con, bUDPtransfer);
                }
                if (SendDataStopCheck(itansferindex,v2h))
                {
                    var rem = bytes.Length - (chunk * chunkSize);
                    if (rem > 0)
                    {
                        ArraySegment<byte> segment = new ArraySegment<byte>(bytes, chunk * chunkSize, rem);
                        SocketCommunication.GetInstance.SendByteArrayWithLength(segment.ToArray(), con, bUDPtransfer);
                    }
                }

                int val = 0;//0 for no abort
                // A final stop check picks the trailing integer: 0 lets the reader finish
                // normally, while -5 makes ReadJsonDataChuckWise return false and this method
                // return false too.
                if (!SendDataStopCheck(itansferindex,v2h))
                {
                    RPCFTLog.WriteLogFile(con.ToString() + " -> SendJsonDataChunkWise - AbortFT : Send -5 to Viewer");
                    val = -5;//abort if false
                    result = false;
                }

                SocketCommunication.GetInstance.SendIntValue(val, con, bUDPtransfer);
                RPCFTLog.WriteLogFile(con.ToString() + " -> Sent Json");
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the connection number and rethrown, so socket
                // failures reach the caller.
                RPCFTLog.WriteLogFile(con.ToString() + $" -> E @ SendJsonDataChunkWise V2H : {ex.ToString()}");
                throw;
            }
            return result;
        }

        /// <summary>
        /// for transfer stop checks 
        /// </summary>
        private bool SendDataStopCheck(int itansferindex, bool v2h)
        {
            // Returns true while the transfer may continue; v2h selects App's GetstopFT flag and
            // otherwise GetH2VStop is used, both keyed by the transfer index.
            bool result = false;
            if (v2h)
            {
                if (!GetstopFT(itansferindex))
                    result = true;
            }
            else
            {
                if (!GetH2VStop(itansferindex))
                    result = true;
            }
            return result;
        }
        /// <summary>
        /// To read byte array and length
        /// </summary>
        public bool ReadJsonDataChuckWise(ref string json, int itansferindex, int con, bool bUDPtransfer)
        {
            bool result = true;
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile(con.ToString() + $" -> ReadJsonDataChuckWise() Executed itansferindex :{itansferindex.ToString()}");
            }
            json = string.Empty;
            MemoryStream ms = new MemoryStream();

            int length = 0;
            // Chunks are appended until the received length is zero or negative, and each one is
            // written only up to that length.
            do
            {
                var bytes = SocketCommunication.GetInstance.ReceiveByteArrayWithLength(con, bUDPtransfer, ref length);
                if (length > 0)
                    ms.Write(bytes, 0, length);
            } while (length > 0);
            // -5 yields false with json left empty even if chunks had arrived; any other
            // non-positive end counts as success, and an empty stream also leaves json empty.
            if (length == -5)
            {
                result = false;//abort if false
                RPCFTLog.WriteLogFile(con.ToString() + $" -> ReadJsonDataChuckWise stopped , recieved -5");
            }
            else
            {
                if (ms.Length > 0)
                {
                    json = UnZipByteArrayToString(ms.ToArray());
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// To zip string
        /// </summary>
        public byte[] ZipStringToByteArray(string str)
        {

            // Encodes as UTF-8 and then gzip-compresses the bytes.
            using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (MemoryStream compressStream = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray so that its final block and footer are
                // written into compressStream.
                using (var gzip = new GZipStream(compressStream, CompressionMode.Compress))
                {
                    CopyTo(input, gzip);
                }

                return compressStream.ToArray();
            }
        }

        /// <summary>
        /// To Copy To Stream
        /// </summary>
        public void CopyTo(Stream src, Stream dest)
        {
            // Copies in 51200-byte blocks until Read returns 0; each Write uses the count actually
            // read, which can be smaller than the buffer.
            byte[] bytes = new byte[51200];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// To unzip to string
        /// </summary>
        public string UnZipByteArrayToString(byte[] bytes)
        {
            string json = string.Empty;
            try
            {
                // Null or empty input returns an empty string; decompression or decoding errors
                // are logged and also return an empty string, so an empty result can mean either
                // case.
                if (bytes != null && bytes.Length > 0)
                {
                    using (MemoryStream compressStream = new MemoryStream(bytes))
                    using (var resultStream = new MemoryStream())
                    {
                        using (var gzip = new GZipStream(compressStream, CompressionMode.Decompress))
                        {
                            CopyTo(gzip, resultStream);
                        }
                        return Encoding.UTF8.GetString(resultStream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ UnZipByteArrayToString : {ex.ToString()}");
            }
            return json;

        }
        /// <summary>
        /// To Check file path is more than 248 bytes.
        /// </summary>
        public bool IsFilePathMoreThan248(string TempItem)
        {
            // Counts UTF-8 bytes, not characters, and compares them with App.iMaxFilePathLength
            // using >=, so a path of exactly that many bytes counts as too long; "é" adds two
            // bytes. Null or empty input gives false.
            bool blnIsMoreThanAppMaxFilePathLength = false;
            if (!string.IsNullOrEmpty(TempItem))
            {
                var bytelength = Encoding.UTF8.GetBytes(TempItem);
                if (bytelength != null && bytelength.Length >= App.iMaxFilePathLength)
                {
                    blnIsMoreThanAppMaxFilePathLength = true;
                }
            }
            return blnIsMoreThanAppMaxFilePathLength;
        }
        /// <summary>
        /// To Check Whether file Name has Special Chacracter..
        /// </summary>
        /// <param name="hostDes"></param>
        /// <param name="IsUnicodeSpecialString"></param>
        public bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {

            // The result is true when the name fails the pattern of ASCII letters, digits,
            // underscore, space, apostrophe and hyphen, or contains an OtherLetter or a letter
            // with diacritics, and the ref flag then matches it. "café" fails the pattern, so the
            // first loop pass sets both to true. An empty string runs no loop pass and returns
            // false, leaving the ref flag untouched.
            bool blnSpecialChar = false;
            bool blnResult = false;
            Regex s = new Regex("^[a-zA-Z0-9_ '-]+$");
            if (!s.IsMatch(hostDes))
            {
                blnSpecialChar = true;
            }
            foreach (char ch in hostDes.ToCharArray())
            {
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || blnSpecialChar || IsLetterWithDiacritics(ch))
                {
                    blnResult = true;
                    IsUnicodeSpecialString = true;
                    break;
                }
                else
                {
                    blnResult = false;
                    IsUnicodeSpecialString = false;
                }
            }
            return blnResult;
        }
        public bool IsSpecialCharacterS(string hostDes)
        {

            bool blnSpecialChar = false;
            bool blnResult = false;
            Regex s = new Regex("^[a-zA-Z0-9_ '-]+$");
            if (!s.IsMatch(hostDes))
            {
                blnSpecialChar = true;
            }
            foreach (char ch in hostDes.ToCharArray())
            {
                // The same test as IsSpecialCharacter, except that any name whose trimmed length
                // is exactly 8, such as "abcdefgh", also counts as special; an empty string again
                // returns false.
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || blnSpecialChar || IsLetterWithDiacritics(ch) || hostDes.Trim().Length == 8)
                {
                    blnResult = true;
                    break;
                }
                else
                {
                    blnResult = false;
                }
            }
            return blnResult;
        }

        public bool IsSpecialCharacterForPK(string PK)
        {

            bool blnSpecialChar = false;
            bool blnResult = false;
            // The pattern admits ASCII letters, digits and a wide set of punctuation. Anything
            // outside it, any OtherLetter or letter with diacritics, or a pipe anywhere makes the
            // result true; an empty string returns false.
            Regex s = new Regex("^[a-zA-Z0-9-/!/@/#/$/%/^/&/*\"/(/)/{/}/;/'\\/:/'/<\\[\\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!s.IsMatch(PK))
            {
                blnSpecialChar = true;
            }
            foreach (char ch in PK.ToCharArray())
            {
                if (char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter || blnSpecialChar || IsLetterWithDiacritics(ch) || PK.Contains("|"))
                {
                    blnResult = true;
                    break;
                }
                else
                {
                    blnResult = false;
                }
            }
            return blnResult;
        }

        public bool IsLetterWithDiacritics(char c)
        {
            // FormD splits a precomposed letter into its base letter plus combining marks: 'é'
            // becomes 'e' and a non-spacing acute mark, length 2, so the result is true, while a
            // plain 'e' stays length 1 and gives false.
            string normalizedString = c.ToString().Normalize(NormalizationForm.FormD);
            return normalizedString.Length > 1 && char.IsLetter(normalizedString[0]) &&
                   normalizedString.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
        }

        public void Send172AliveACK(int con, int timeout, bool bUDPtransfer, string log = "")
        {
            // Sends one byte and then waits on Receive, up to timeout, for a 4-byte reply; that
            // reply is read as an Int32 and used only for logging.
            byte[] bytes = new byte[1];
            bytes[0] = 0xAC;

            SocketCommunication.GetInstance.Send(bytes, (1), con, bUDPtransfer);

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile(con.ToString() + $" -> { log} - Send");
            }

            //Receive AliveAckResponse
            byte[] bytearray = new byte[4];
            SocketCommunication.GetInstance.Receive(ref bytearray, (4), timeout, con, bUDPtransfer);

            int intRes = BitConverter.ToInt32(bytearray, 0);

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile(con.ToString() + $" -> { log} - Received : " + intRes);
            }
        }

        /// <summary>
        /// To Update Lastest Transfer File Queue
        /// </summary>
        /// <param name="filedeatils"></param>
        /// <param name="con"></param>
        public void UpdateLatestTransferFilesQueue(LatestFileDetails filedeatils, int con)
        {
            try
            {
                // Each connection gets its own LimitedQueue of 11 entries on first use. A file
                // whose filepath is already queued is not added again, and once 11 are stored the
                // oldest one is dropped. Errors are logged and not rethrown.
                lock (_lockLatestFileUpdateObject)
                {
                    LimitedQueue que = null;

                    if (LatestFilesSentList.ContainsKey(con))
                    {
                        que = LatestFilesSentList[con];
                    }
                    else
                    {
                        que = new LimitedQueue(11);
                        LatestFilesSentList.Add(con, que);
                    }

                    if (que != null)
                        if (!que.Any(x => x.filepath == filedeatils.filepath))
                        {
                            que.Enqueue(filedeatils);
                        }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ UpdateLatestTransferFilesQueue : {ex.ToString()}");
            }
        }

        /// <summary>
        /// To Copy Lastest Transfer File Queue
        /// </summary>
        public List<LatestFileDetails> GetLatestTransferFilesFromQueue(int con)
        {
            List<LatestFileDetails> files = new List<LatestFileDetails>();
            try
            {
                // Copies the queue under the lock, so the caller gets a snapshot in oldest-first
                // order; an unknown connection gives an empty list.
                lock (_lockLatestFileUpdateObject)
                {
                    LimitedQueue que = null;
                    if (LatestFilesSentList.ContainsKey(con))
                    {
                        que = LatestFilesSentList[con];
                    }

                    if (que != null)
                        files = new List<LatestFileDetails>(que);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ GetLatestTransferFilesFromQueue : {ex.ToString()}");
            }
            return files;

        }

        /// <summary>
        /// To Clear Lastest Transfer File Queue
        /// </summary>
        /// <param name="con"></param>
        public void ClearLatestTransferFilesQueue(int con)
        {
            try
            {
                // Empties the connection's queue but keeps its dictionary entry.
                lock (_lockLatestFileUpdateObject)
                {
                    LimitedQueue que = null;

                    if (LatestFilesSentList.ContainsKey(con))
                    {
                        que = LatestFilesSentList[con];
                    }
                    if (que != null)
                        que.Clear();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile($"E @ ClearLatestTransferFilesQueue : {ex.ToString()}");
            }
        }


        /// <summary>
        /// One static lock guards the dictionary for all three queue methods; the dictionary is an
        /// instance field, but GetInstance creates only one instance.
        /// </summary>
        private static object _lockLatestFileUpdateObject = new object();
        Dictionary<int, LimitedQueue> LatestFilesSentList = new Dictionary<int, LimitedQueue>();

        /// <summary>
        /// To pend \\?\ prefix for paths > 248.
        /// source(ex) : \\server\share\dir\dir(...)\file.txt
        /// path(u)  :  \\?\UNC\server\share\dir\dir(...)\file.txt.
        /// Source(ex): C:\folder(...)\file.txt
        /// path(u)  : \\?\C:\folder(...)\file.txt.
        /// </summary>
        /// <param name="path"></param>
        public string NormalizeFilePath(string path)
        {
            // Null or empty paths are returned as they are, as are paths that already start with
            // \\?\.
            if (string.IsNullOrEmpty(path))
                return path;
            string normalizedPath = path;

            // Normalize if the path length is more than 248 or starts with backslashes (network path)
            if (normalizedPath.Length > 248 || normalizedPath.StartsWith(@"\\"))
            {
                // Add the extended-length prefix if not already present
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    // A UNC path keeps one leading backslash after Substring(1), so
                    // \\server\share\f becomes \\?\UNC\server\share\f. A local path longer than
                    // 248 characters just gets \\?\ in front; the length here is in characters,
                    // not the UTF-8 bytes used by IsFilePathMoreThan248.
                    if (normalizedPath.StartsWith(@"\\"))
                    {
                        // Network paths should be prefixed with \\?\UNC\
                        normalizedPath = @"\\?\UNC" + normalizedPath.Substring(1);
                    }
                    else
                    {
                        // Local paths should be prefixed with \\?\
                        normalizedPath = @"\\?\" + normalizedPath;
                    }
                }
            }
            return normalizedPath;
        }
    }


    /// <summary>
    /// Public lower-case fields, which Newtonsoft.Json serializes under these exact names by
    /// default.
    /// </summary>
    public class TransferFileDetails
    {
        public String filepath;
        public long size;
        public string lmd;
        public int type;
    }


    public class H2VEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<TransferFileDetails> h2v_items_details { get; set; }
        public List<TransferFileDetails> h2v_long_path_items_details { get; set; }
    }
    public class V2HEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<V2HEnumItemsInfo> v2h_items_details_for_existence_check { get; set; }
    }

    public class V2HEnumItemsInfo
    {
        public string filepath;
        public int type;
    }

    /// <summary>
    /// Enqueue hides Queue.Enqueue, so the cap applies only through a LimitedQueue reference, as in
    /// UpdateLatestTransferFilesQueue; through a Queue&lt;LatestFileDetails&gt; reference the queue
    /// grows without a cap.
    /// </summary>
    public class LimitedQueue : Queue<LatestFileDetails>
    {
        /// <summary>
        /// The constructor overwrites this initial value.
        /// </summary>
        private int limit = 11;

        public LimitedQueue(int limit) : base(limit)
        {
            this.limit = limit;
        }

        public new void Enqueue(LatestFileDetails item)
        {
            // With a limit of 11, the twelfth Enqueue drops the first item, so 11 remain.
            if (this.Count >= limit)
            {
                Dequeue();
            }
            base.Enqueue(item);
        }
    }

    public class LatestFileDetails
    {
        public string filepath { get; set; }

        public long size { get; set; }

        public string lmd { get; set; }
    }

    public class ExtendedFileInfo
    {
        public string FilePath { get; set; }
        public string LongFilePath { get; set; }

        public string FileName { get; set; }
        public long Size { get; set; }
        public string LastWriteTime { get; set; }

        public int Type { get; set; }

        public string CreationTime { get; set; }
        public string LastAccessTime { get; set; }

        public uint FileAttributes { get; set; }
        public bool IsDirectory { get; set; }

    }
}
