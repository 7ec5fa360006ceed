/*
 * Moves JSON text over the SocketCommunication singleton and maps file paths between a host root
 * and a viewer root. The senders GZip the UTF-8 text, split it into 51200-byte chunks that each
 * follow a 4-byte length, and end with a 4-byte 0, or with -5 when App.stopFT is set.
 * ReadJsonDataChuckWise mirrors this: it collects chunks until a non-positive length and unzips
 * them unless that length is -5. Remote paths go through WindowsPath, whose rewriting depends on
 * App.host_OSType, and then through ValidateFilePath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using ZalleRix.CommonClasses;

namespace ZalleRix
{
    class CommonEnum
    {
        /// <summary>
        /// Guards only the creation of the singleton in GetInstance.
        /// </summary>
        private static object _lockMoveObject = new object();

        private static CommonEnum instance = null;
        /// <summary>
        /// Double-checked: the outer test skips the lock once the instance exists, and the inner
        /// test keeps two threads that both passed the outer test from each creating one.
        /// </summary>
        public static CommonEnum GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockMoveObject)
                    {
                        if (instance == null)
                        {
                            instance = new CommonEnum();
                        }
                    }
                }
                return instance;
            }
        }


        /// <summary>
        /// Private, so GetInstance is the only way to obtain an instance.
        /// </summary>
        private CommonEnum()
        {
        }

        /// <summary>
        /// Convert the Remote path to Local Path
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="HostPath"></param>
        /// <param name="ViewerPath"></param>
        /// <returns></returns>
        public string RemoteToLocalPath(string filepath, string HostPath, string ViewerPath)
        {
            string localPath = string.Empty;
            // The remote path is normalised first, so HostPath must be given in WindowsPath's
            // output form for the cut below to line up.
            filepath = WindowsPath(filepath);
            // Cuts by length only and does not check that the path really starts with HostPath; a
            // normalised path shorter than HostPath makes Substring throw. Example, with
            // WindowsPath leaving the path unchanged: "C:\Share\a\b.txt" with HostPath "C:\Share"
            // leaves "\a\b.txt", the trim gives "a\b.txt", and ViewerPath "D:\Recv\" then yields
            // "D:\Recv\a\b.txt".
            string actRemoteFalfpath = filepath.Substring(HostPath.Length);
            if (actRemoteFalfpath.StartsWith("\\"))
                actRemoteFalfpath = actRemoteFalfpath.TrimStart(new char[] { '\\' });

            // Plain concatenation, so ViewerPath needs its own trailing separator.
            localPath = ViewerPath + actRemoteFalfpath;
            // Only the joined local path is cleaned; ValidateFilePath keeps ':' and '\', so a
            // drive prefix survives.
            localPath = ValidateFilePath(localPath);
            return localPath;
        }
        /// <summary>
        /// Convert the Local Path to Remote Path
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="HostPath"></param>
        /// <param name="ViewertPath"></param>
        /// <returns></returns>
        public string LocalToRemotePath(string filepath, string HostPath, string ViewertPath)
        {
            string remotePath = string.Empty;
            // Reverse of RemoteToLocalPath but without WindowsPath or ValidateFilePath, so the
            // relative part is copied as it is; the same length-only cut applies, here against
            // ViewertPath. Example: "D:\Recv\a\b.txt" with ViewertPath "D:\Recv" and HostPath
            // "C:\Share\" gives "C:\Share\a\b.txt".
            string actLocalFilepath = filepath.Substring(ViewertPath.Length);
            if (actLocalFilepath.StartsWith("\\"))
                actLocalFilepath = actLocalFilepath.TrimStart(new char[] { '\\' });

            remotePath = HostPath + actLocalFilepath;
            return remotePath;
        }
        /// <summary>
        /// Validate the file path
        /// </summary>
        /// <param name="tempPath"></param>
        /// <returns></returns>
        public string ValidateFilePath(string tempPath)
        {
            // The Contains checks only decide whether the Replace chain runs. Together they strip
            // the control characters \a \b \f \n \r \t \v \0 and the characters / * ? " < > |,
            // while ':' and '\' stay. Example: "a*b?.txt" becomes "ab.txt"; a path made only of
            // these characters becomes empty.
            if (tempPath.Contains("\a") || tempPath.Contains("\b") || tempPath.Contains("\f") ||
                tempPath.Contains("\n") || tempPath.Contains("\r") || tempPath.Contains("\t") ||
                tempPath.Contains("\v") || tempPath.Contains("\0") || tempPath.Contains("/") ||
                tempPath.Contains("*") || tempPath.Contains("?") || tempPath.Contains("\"") ||
                tempPath.Contains("<") || tempPath.Contains(">") || tempPath.Contains("|")
                    )
                tempPath = tempPath.Replace("\a", "").Replace("\b", "").Replace("\f", "")
                                       .Replace("\n", "").Replace("\r", "").Replace("\t", "")
                                       .Replace("\v", "").Replace("\0", "").Replace("*", "")
                                       .Replace("?", "").Replace("\"", "").Replace("<", "")
                                       .Replace(">", "").Replace("|", "").Replace("/", "");

            return tempPath;
        }

        public string WindowsPath(string filepath)
        {
            // For host type "1" the path is returned untouched; every other type goes through the
            // rewriting below.
            if(App.host_OSType== "1")
            {
                return filepath;
            }
            // In a path that contains '/', existing backslashes and colons are dropped before '/'
            // becomes '\', so mixed separators collapse to the forward-slash structure.
            if (filepath.Contains('/'))
                filepath = filepath.Replace("\\", "").Replace(":", "");
            filepath = filepath.Replace('/', '\\');
            // A lone root "\" is kept as is; any other path loses its leading backslashes.
            if (filepath != @"\")
            {
                filepath = filepath.TrimStart(new char[] { '\\' });
                if (App.host_OSType == "7")
                {
                    return filepath;
                }
                else if ((App.host_OSType != "4") && !filepath.Contains(':'))
                {
                    int index = filepath.IndexOf('\\');
                    if (index != -1)
                    {
                        filepath = filepath.Insert(index, ":");
                    }
                    else if (filepath.Length == 1)
                    {
                        filepath = filepath.Insert(1, ":");
                        filepath = filepath.Insert(2, @"\");
                    }
                }
            }
            return filepath;
        }

        /// <summary>
        /// Sends the compressed JSON as length-prefixed chunks followed by a closing length. It
        /// returns false only when App.stopFT ended the transfer; any exception is logged and
        /// rethrown. Example: 120000 zipped bytes give two full 51200-byte chunks, then a
        /// 17600-byte chunk, then the length 0.
        /// </summary>
        public bool Sendh2vJsonDataChunkWise(string json ,bool bUDPtransfer=false)
        {
            bool isFTSuccess = true;
            try
            {
                    byte[] toSendZipped = ZipStringToByteArray(json);
                    if (App.TestingLogEnable)
                        RPCViewerDnDLog.WriteLogFile(" Zip Json");
                int chunkSize = 51200;
                List<byte> bytesToSend = new List<byte>(toSendZipped);

                // count_1 is the number of full chunks; the remainder is sent separately below.
                int count_1 = bytesToSend.Count / chunkSize;
                for (int counter = 0; counter < count_1; counter++)
                {
                    // App.stopFT is checked before each chunk, so a stop mid-transfer skips the
                    // rest, while chunks already sent stay sent.
                    if (!App.stopFT)
                    {
                        byte[] bytBehindSmall = bytesToSend.GetRange(counter * chunkSize, chunkSize).ToArray();
                        // Each chunk follows its length as 4 bytes from BitConverter, in this
                        // machine's byte order; ReadJsonDataChuckWise decodes it the same way.
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bytBehindSmall.Length), 4, bUDPtransfer);
                        SocketCommunication.GetInstance.Send(bytBehindSmall, bytBehindSmall.Length, bUDPtransfer);
                    }
                }
                if (!App.stopFT)
                {
                    int count_2 = bytesToSend.Count - (count_1 * chunkSize);
                    if (count_2 > 0)
                    {
                        byte[] bytBehindSmall = bytesToSend.GetRange(count_1 * chunkSize, count_2).ToArray();
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bytBehindSmall.Length), 4, bUDPtransfer);
                        SocketCommunication.GetInstance.Send(bytBehindSmall, bytBehindSmall.Length, bUDPtransfer);
                    }
                }
                int length = 0;
                // The closing length is sent on every path that gets here: 0 marks a complete
                // transfer and -5 an aborted one, and the reader needs it to leave its loop.
                if (App.stopFT)
                {
                    RPCViewerDnDLog.WriteLogFile(" SendJsonDataChunkWise - AbortFT H2V : Send -5 to Viewer");
                    length = -5;
                    isFTSuccess = false;
                }
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4, bUDPtransfer);
                json = string.Empty;
                Array.Clear(toSendZipped, 0, toSendZipped.Length);
                    if (App.TestingLogEnable)
                        RPCViewerDnDLog.WriteLogFile(" Sent Json");
             }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile(" E @ Sendh2vJsonDataChunkWise H2V : " +ex.ToString());
                throw;
            }
            return isFTSuccess;
        }

        /// <summary>
        /// Same wire format and stop handling as Sendh2vJsonDataChunkWise; only the log text
        /// differs.
        /// </summary>
        public bool SendJsonDataChunkWise(string json, bool bUDPtransfer=false)
        {
            bool isFTSuccess = true;
            try
            {
                byte[] toSendZipped = ZipStringToByteArray(json);
                if (App.TestingLogEnable)
                    RPCViewerDnDLog.WriteLogFile(" Zip Json");
                int chunkSize = 51200;
                List<byte> bytesToSend = new List<byte>(toSendZipped);

                int count_1 = bytesToSend.Count / chunkSize;
                for (int counter = 0; counter < count_1; counter++)
                {
                    if (!App.stopFT)
                    {
                        byte[] bytBehindSmall = bytesToSend.GetRange(counter * chunkSize, chunkSize).ToArray();
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bytBehindSmall.Length), 4, bUDPtransfer);
                        SocketCommunication.GetInstance.Send(bytBehindSmall, bytBehindSmall.Length, bUDPtransfer);
                    }
                }
                if (!App.stopFT)
                {
                    int count_2 = bytesToSend.Count - (count_1 * chunkSize);
                    if (count_2 > 0)
                    {
                        byte[] bytBehindSmall = bytesToSend.GetRange(count_1 * chunkSize, count_2).ToArray();
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bytBehindSmall.Length), 4, bUDPtransfer);
                        SocketCommunication.GetInstance.Send(bytBehindSmall, bytBehindSmall.Length, bUDPtransfer);
                    }
                }
                int length = 0;
                if (App.stopFT)
                {
                    RPCViewerDnDLog.WriteLogFile(" SendJsonDataChunkWise - AbortFT V2H : Send -5 to Viewer");
                    length = -5;
                    isFTSuccess = false;
                }
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(length), 4, bUDPtransfer);
                json = string.Empty;
                Array.Clear(toSendZipped, 0, toSendZipped.Length);
                if (App.TestingLogEnable)
                    RPCViewerDnDLog.WriteLogFile(" Sent Json");
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile(" E @ SendJsonDataChunkWise V2H : " + ex.ToString());
                throw;
            }
            return isFTSuccess;
        }

        /// <summary>
        /// Reads the stream written by the Send methods and returns the unzipped text through json.
        /// </summary>
        public bool ReadJsonDataChuckWise(ref string json, bool bUDPtransfer=false)
        {
            if (App.TestingLogEnable)
                RPCViewerDnDLog.WriteLogFile(" ReadJsonDataChuckWise() Executed");
            bool bReturn = false;
            json = string.Empty;
            List<byte> lstBytes = new List<byte>();
            byte[] bytLen = new byte[4];
            // The first length may already be the terminator, in which case no chunk is read.
            SocketCommunication.GetInstance.Receive(ref bytLen, 4, 0, bUDPtransfer);
            int length = BitConverter.ToInt32(bytLen, 0);
            // Any length of 0 or below ends the loop; each chunk gets a buffer of exactly its
            // announced size.
            while (length > 0)
            {
                byte[] bytBehindSmal = new byte[length];


                SocketCommunication.GetInstance.Receive(ref bytBehindSmal, length, 0, bUDPtransfer);

                lstBytes.AddRange(bytBehindSmal);

                byte[] bytLen1 = new byte[4];

                SocketCommunication.GetInstance.Receive(ref bytLen1, 4, 0, bUDPtransfer);
                length = BitConverter.ToInt32(bytLen1, 0);
            }
            // -5 returns false and leaves json empty even if chunks arrived; 0 or any other
            // non-positive value returns true.
            if (length == -5)
            {
                bReturn = false;
                RPCViewerDnDLog.WriteLogFile(" ReadJsonDataChuckWise stopped , recieved -5");
            }
            else
            {
                // With no chunks json stays empty. If unzipping fails, UnZipByteArrayToString logs
                // it and returns an empty string, so the result is still true.
                if (lstBytes.Count > 0)
                    json = UnZipByteArrayToString(lstBytes.ToArray());
                bReturn = true;
            }

            return bReturn;
        }
        /// <summary>
        /// To zip the string bytes
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public byte[] ZipStringToByteArray(string str)
        {
            // The input is encoded as UTF-8, and UnZipByteArrayToString decodes with the same
            // encoding.
            using (System.IO.MemoryStream msi = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                using (System.IO.MemoryStream mso = new System.IO.MemoryStream())
                {
                    // The GZipStream is disposed before mso.ToArray, which writes out its final
                    // block and footer; ToArray still works after the GZipStream has closed mso.
                    using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(mso, System.IO.Compression.CompressionMode.Compress))
                    {
                        CopyTo(msi, gs);
                    }

                    return mso.ToArray();
                }
            }

        }

        public void CopyTo(System.IO.Stream src, System.IO.Stream dest)
        {
            // Copies in 51200-byte blocks until Read returns 0, writing only the cnt bytes
            // actually read.
            byte[] bytes = new byte[51200];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
        public string UnZipByteArrayToString(byte[] bytes)
        {
            string strReturn = string.Empty;
            try
            {
                // Null or empty input returns string.Empty without touching GZip.
                if (bytes != null)
                {
                    if (bytes.Length > 0)
                    {
                        using (System.IO.MemoryStream msi = new System.IO.MemoryStream(bytes))
                        {
                            using (System.IO.MemoryStream mso = new System.IO.MemoryStream())
                            {
                                using (System.IO.Compression.GZipStream gs = new System.IO.Compression.GZipStream(msi, System.IO.Compression.CompressionMode.Decompress))
                                {
                                    CopyTo(gs, mso);
                                }

                                return Encoding.UTF8.GetString(mso.ToArray());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Invalid or truncated data is logged and answered with string.Empty, so callers
                // cannot tell a failure from empty text.
                RPCViewerDnDLog.WriteLogFile("E @ UnZipByteArrayToString : " +ex.ToString());
            }
            return strReturn;
        }

        /// <summary>
        /// Counts UTF-8 bytes, not characters, and a count of exactly 248 already returns true;
        /// null or empty returns false. Example: 124 copies of 'é' are 124 characters but 248
        /// bytes, so the result is true.
        /// </summary>
        public bool IsFilePathMoreThan248(string TempItem)
        {
            bool bReturn = false;

            if (!string.IsNullOrEmpty(TempItem))
            {
                byte[] bufferString = Encoding.UTF8.GetBytes(TempItem);

                if (bufferString != null)
                {
                    if (bufferString.Length >= 248)
                        bReturn = true;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Returns true when hostDes is non-empty and has a character other than a-z, A-Z, digits,
        /// underscore, space, apostrophe and hyphen, and sets IsUnicodeSpecialString to the same
        /// value. For the empty string the pattern fails, but the loop never runs, so the result is
        /// false and IsUnicodeSpecialString is left as it was.
        /// </summary>
        public bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
        {
            bool special = false;
            bool UnicodeSpecial =false;
            var alphaNumSpecialChr = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9_ '-]+$");
            if (!alphaNumSpecialChr.IsMatch(hostDes))
                special = true;
            var charsInDescription = hostDes.ToCharArray();
            // Once special is set, the first character already meets the condition. When the
            // pattern matched, every character is ASCII from the allowed set, which is neither
            // OtherLetter nor decomposable, so the loop ends with false.
            foreach (char charAtDescription in charsInDescription)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(charAtDescription) == System.Globalization.UnicodeCategory.OtherLetter || special == true || IsLetterWithDiacritics(charAtDescription))
                {
                    UnicodeSpecial = true;
                    IsUnicodeSpecialString = UnicodeSpecial;
                    special = UnicodeSpecial;
                    break;
                }
                UnicodeSpecial = false;
                special = UnicodeSpecial;
                IsUnicodeSpecialString = UnicodeSpecial;
            }
            return UnicodeSpecial;
        }

        /// <summary>
        /// Same test as IsSpecialCharacter without the ref result, and also true for any non-empty
        /// string whose trimmed length is 8, e.g. "ABCD1234".
        /// </summary>
        public bool IsSpecialCharacterS(string hostDes)
        {
            bool special = false;
            bool UnicodeSpecial = false;
            var alphaNumSpecialChr = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9_ '-]+$");
            if (!alphaNumSpecialChr.IsMatch(hostDes))
                special = true;
            var charsInDescription = hostDes.ToCharArray();
            foreach (char charAtDescription in charsInDescription)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(charAtDescription) == System.Globalization.UnicodeCategory.OtherLetter || special == true || IsLetterWithDiacritics(charAtDescription) || hostDes.Trim().Length == 8)
                {
                    UnicodeSpecial = true;
                    special = UnicodeSpecial;
                    break;
                }
                UnicodeSpecial = false;
                special = UnicodeSpecial;
            }
            return UnicodeSpecial;
        }

        /// <summary>
        /// Returns true when PK fails the pattern, contains '|', or has an OtherLetter or
        /// decomposable letter; the '|' test is made apart from the pattern. An empty PK returns
        /// false because the loop never runs.
        /// </summary>
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool special = false;
            bool UnicodeSpecial = false;
            var alphaNumSpecialChr = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!alphaNumSpecialChr.IsMatch(PK))
                special = true;
            var charsInDescription = PK.ToCharArray();
            foreach (char charAtDescription in charsInDescription)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(charAtDescription) == System.Globalization.UnicodeCategory.OtherLetter | special == true || IsLetterWithDiacritics(charAtDescription) || PK.Contains("|"))
                {
                    UnicodeSpecial = true;
                    special = UnicodeSpecial;
                    break;
                }
                UnicodeSpecial = false;
                special = UnicodeSpecial;
            }
            return UnicodeSpecial;
        }

        public bool IsLetterWithDiacritics(char c)
        {
            // FormD splits a precomposed letter into its base and combining marks. Example: 'é'
            // becomes 'e' plus a non-spacing acute accent, length 2, so the result is true; 'a'
            // stays one character, so the result is false.
            string normalized = c.ToString().Normalize(System.Text.NormalizationForm.FormD);

            if (normalized.Length > 1 && char.IsLetter(normalized[0]))
            {
                // If there are any non-spacing marks after the first char, it's a diacritic
                return normalized.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark);
            }

            return false;
        }

        /// <summary>
        /// Sends the single byte 172, then reads a 4-byte reply through Receive with the given
        /// timeout; both steps are logged with the given prefix.
        /// </summary>
        public void Send172AliveACK(int timeout, bool bUDPtransfer , string log = "")
        {
            byte[] sendData = new byte[1];
            sendData[0] = 172;
            SocketCommunication.GetInstance.Send(sendData, 1, bUDPtransfer);
            RPCViewerDnDLog.WriteLogFile(log + " - Send");
            byte[] rcvdData = new byte[4];
            SocketCommunication.GetInstance.Receive(ref rcvdData, 4, timeout, bUDPtransfer);
            int nRecSize = BitConverter.ToInt32(rcvdData, 0);
            RPCViewerDnDLog.WriteLogFile(log + " - Received");
        }
    }
}
