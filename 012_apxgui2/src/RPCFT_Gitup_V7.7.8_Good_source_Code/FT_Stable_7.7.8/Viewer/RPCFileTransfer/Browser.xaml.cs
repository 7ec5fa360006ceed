/*
 * Sets up and runs the viewer side of a file-transfer session with a remote host, over either a
 * raw LAN socket or a websocket chosen by App.connType. A family of static checks compares
 * App.hostVersion, App.hostOsType and App.ISHostMAC against per-platform minimum versions, and
 * most return the sign of Version.CompareTo so that callers can test for a result of at least
 * zero. Single-byte command codes go through the SocketCommunication singleton. The host OS type
 * byte stored in RPC_FT_H_OSTYPE during negotiation then changes how later lengths are
 * byte-ordered and which checks short-circuit. A second connection is read on its own loop for
 * stop and close commands, while host-to-viewer downloads resolve a local destination, report any
 * partial temp file for resuming, and hand off to the restore engine. Connection failures share
 * one recovery path: it marks the window disconnected, updates the status text and, in suite
 * launches, starts a reconnection thread only when none is alive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebSocketClient;
using Microsoft.Win32;
using System.Windows.Resources;
using System.Net.NetworkInformation;
using GongSolutions.Wpf.DragDrop;
using System.Printing;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Requests a session id from the host and stores it in RPCSettings.ini under FTSessionID
        /// together with App.hostMacID. It runs only for connType 1 or 2. It sends the one-byte
        /// code 233, then blocks on connection 0 for a 4-byte length followed by that many UTF-8
        /// bytes.
        /// </summary>
        private void SendFTLogSessionID()
        {
            if ((App.connType == 2) || (App.connType == 1))
            {
                byte[] sBuf = new byte[1];
                sBuf[0] = 233;

                SocketCommunication.GetInstance.Send(sBuf, 1, 0);
                RPCFTLog.WriteLogFile("Sent Session Id Protocol");

                string sessionid = string.Empty;
                int rLen = 0;
                byte[] rLenBuffer = new byte[4];
                SocketCommunication.GetInstance.Receive(ref rLenBuffer, 4, 0, 0);
                rLen = BitConverter.ToInt32(rLenBuffer, 0);
                // RPC_FT_H_OSTYPE is assigned in SendViewer_OSType, so the byte order chosen here
                // depends on that exchange having run first. For every host type except 7, the raw
                // length goes through SwapInt32 before use.
                if (RPC_FT_H_OSTYPE != 7)
                {
                    rLen = SwapInt32(rLen);
                }
                if (App.TestingLogEnable) RPCFTLog.WriteLogFile("Recive Session Id Len: " + rLen);
                // The length sizes the buffer directly. A negative value throws here, and zero
                // produces an empty session id, which is still written to the ini file.
                byte[] tempBuffer = new byte[rLen];
                SocketCommunication.GetInstance.Receive(ref tempBuffer, rLen, 0, 0);
                sessionid = Encoding.UTF8.GetString(tempBuffer, 0, rLen);
                RPCFTLog.WriteLogFile("Recive Session Id: " + sessionid);

                IniFile iniPath1 = new IniFile("RPCSettings.ini");
                iniPath1.Write("FTSessionID", sessionid, App.hostMacID);
            }
        }

        /// <summary>
        /// Reads the last logged-in user name from Username/DesktopIconClick, then reads plan_desc
        /// using that name and lowercases it. A missing plan value yields an empty string rather
        /// than null.
        /// </summary>
        private string GetUserPlanTye()
        {
            string LastLoggedin = iniPath.Read("Username", "DesktopIconClick");
            return iniPath.Read("plan_desc", LastLoggedin)?.ToLower() ?? string.Empty;
        }

        /// <summary>
        /// Exchanges OS types with the host: sends code 224 and one byte of RPC_FT_V_OSTYPE, then
        /// stores the host's one-byte reply in RPC_FT_H_OSTYPE. If none of the conditions below
        /// holds, RPC_FT_H_OSTYPE keeps its previous value. Any failure, including an
        /// App.hostVersion that Version cannot parse, is logged and swallowed.
        /// </summary>
        private void SendViewer_OSType()
        {
            try
            {
                Version ostypevec = new Version("7.6.21");
                Version hostvec = new Version(App.hostVersion);

                // Mac hosts have a lower minimum (7.6.15) than other hosts (7.6.21).
                if (App.ISHostMAC)
                    ostypevec = new Version("7.6.15");

                // CompareTo is negative, zero or positive. For example, host 7.6.20 against 7.6.21
                // gives a negative result, which skips the exchange unless the product-name or
                // hostOsType "6" condition holds.
                int OSTypeResult = hostvec.CompareTo(ostypevec);

                RPCFTLog.WriteLogFile("Sent OS type " + hostvec + " " + ostypevec);

                if ((OSTypeResult >= 0) || (App.strProductname == "Helpdesk") || (App.hostOsType == "6"))
                {
                    byte[] sBuf = new byte[1];
                    sBuf[0] = 224;

                    SocketCommunication.GetInstance.Send(sBuf, 1, 0);
                    // BitConverter.GetBytes returns several bytes, but only the first is sent; on
                    // a little-endian machine that is the low-order byte of RPC_FT_V_OSTYPE.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(RPC_FT_V_OSTYPE), 1, 0);
                    RPCFTLog.WriteLogFile("Sent OS type");

                    byte[] rBuf = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref rBuf, 1, 0, 0);
                    RPC_FT_H_OSTYPE = Convert.ToInt32(rBuf[0]);

                    RPCFTLog.WriteLogFile("OS type Received");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewer_OSType : " + ex);
            }
        }

        /// <summary>
        /// Checks whether the host version supports unicode file names.
        /// </summary>
        /// <returns> 
        ///   Comparison of the host version with the minimum supported version; -1 for Windows hosts older than 6.1
        /// </returns>
        public static int VersionCheckForUnicodeSupport()
        {
            // The baseline is 7.6.49 by default and drops to 7.6.34 for Mac or hostOsType "2"
            // hosts. A host at 7.6.40 therefore compares below on the first and above on the
            // second.
            Version unicodeCheckVersion = new Version("7.6.49");
            Version hostvec = new Version(App.hostVersion);

            if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                unicodeCheckVersion = new Version("7.6.34");
            }

            IniFile iniPath = new IniFile("RPCSettings.ini");
            // For hostOsType "1", the stored OS version string is checked before the app version.
            // "6.0.6002" splits to 6 and 0 and returns -1; "6.1.7601" passes and falls through to
            // the comparison. Both [0] and [1] are indexed and parsed, so a value without a dot,
            // or with non-numeric parts, throws out of this method.
            if (App.hostOsType == "1")
            {
                string winOSVersion = iniPath.Read("HostOSDetails", App.hostMacID);
                string[] splitOSversion = winOSVersion.Split('.');

                if (Int32.Parse(splitOSversion[0]) < 6 ||
                    (Int32.Parse(splitOSversion[0]) == 6 && Int32.Parse(splitOSversion[1]) < 1))
                {
                    RPCFTLog.WriteLogFile("HostOS outside [" + winOSVersion + " ] " + splitOSversion[0] + " " + splitOSversion[1]);
                    return -1;
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostOS  [" + winOSVersion + " ] " + splitOSversion[0] + " " + splitOSversion[1]);

                }
            }

            return (hostvec.CompareTo(unicodeCheckVersion));
        }


        /// <summary>
        /// Has the same shape as the unicode check, with its own baselines: 7.6.63 by default,
        /// 4.6.0 for hostOsType "6", and 7.7.10 for Mac or type "2" hosts. Type "6" is tested
        /// first, so it wins even when ISHostMAC is also set. Type "1" hosts still return -1 when
        /// their stored OS version is below 6.1, whatever their app version.
        /// </summary>
        public static int VersionCheckForManyToOne()
        {
            Version m2oCheckVersion = new Version("7.6.63");
            Version hostvec = new Version(App.hostVersion);

            Version LinM2OCheckVersion = new Version("7.7.10");
            if (App.hostOsType == "6")
            {
                m2oCheckVersion = new Version("4.6.0");
            }
            else if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                m2oCheckVersion = LinM2OCheckVersion;
            }

            IniFile iniPath = new IniFile("RPCSettings.ini");
            if (App.hostOsType == "1")
            {
                string winOSVersion = iniPath.Read("HostOSDetails", App.hostMacID);
                string[] splitOSversion = winOSVersion.Split('.');

                if (Int32.Parse(splitOSversion[0]) < 6 ||
                    (Int32.Parse(splitOSversion[0]) == 6 && Int32.Parse(splitOSversion[1]) < 1))
                {
                    RPCFTLog.WriteLogFile("HostOS outside [" + winOSVersion + " ] " + splitOSversion[0] + " " + splitOSversion[1]);
                    return -1;
                }
                else
                {
                    RPCFTLog.WriteLogFile("HostOS  [" + winOSVersion + " ] " + splitOSversion[0] + " " + splitOSversion[1]);

                }
            }

            return (hostvec.CompareTo(m2oCheckVersion));
        }

        /// <summary>
        /// Returns 1 outright for host OS type 7 or hostOsType "6", without parsing
        /// App.hostVersion. Otherwise it compares against 7.6.24, or 7.6.17 for Mac hosts. Because
        /// RPC_FT_H_OSTYPE is read, the answer can change once SendViewer_OSType has stored the
        /// host's type.
        /// </summary>
        public static int VersionCheckForAckFix() // for individual ack packet
        {
            if (RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6")
            {
                return 1;
            }

            Version ackCheckVersion = new Version("7.6.24");
            Version hostvec = new Version(App.hostVersion);

            if (App.ISHostMAC)
            {
                ackCheckVersion = new Version("7.6.17");
            }

            return (hostvec.CompareTo(ackCheckVersion));
        }

        /// <summary>
        /// The baseline is 7.6.44, or 7.6.30 for Mac and type "2" hosts. The comparison is
        /// evaluated once for the log line and again for the return; both give the same value.
        /// </summary>
        public static int VersionCheckForAllowDeny()
        {
            Version allowDenyCheckVersion = new Version("7.6.44");

            Version hostvec = new Version(App.hostVersion);

            if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                allowDenyCheckVersion = new Version("7.6.30");
            }

            RPCFTLog.WriteLogFile("Host Type " + App.ISHostMAC.ToString() + App.hostOsType + "result" + hostvec.CompareTo(allowDenyCheckVersion));

            return (hostvec.CompareTo(allowDenyCheckVersion));
        }
        /// <summary>
        /// The baseline is 7.6.45 by default, 4.6.0 for hostOsType "6" (checked first), and 7.6.31
        /// for Mac or type "2". For example, a Mac host at exactly 7.6.31 compares equal and
        /// returns 0.
        /// </summary>
        public static int VersionCheckForSessionId()
        {
            Version sessionIdVersion = new Version("7.6.45");
            Version LinRFTSessionIdVersion = new Version("7.6.31");
            Version OrahostvesSessionIdVersion = new Version("4.6.0");
            Version hostvec = new Version(App.hostVersion);

            if (App.hostOsType == "6")
            {
                sessionIdVersion = OrahostvesSessionIdVersion;
            }
            else if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                sessionIdVersion = LinRFTSessionIdVersion;
            }

            return (hostvec.CompareTo(sessionIdVersion));
        }

        /// <summary>
        /// The baseline is 7.6.48, or 7.6.33 for Mac and type "2" hosts. Unlike the unicode and
        /// many-to-one checks, no OS-version gate applies here.
        /// </summary>
        public static int VersionCheckForLanValidation()
        {
            Version allowLanPortValidationChkVersion = new Version("7.6.48");
            Version hostvec = new Version(App.hostVersion);

            if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                allowLanPortValidationChkVersion = new Version("7.6.33");
            }

            return (hostvec.CompareTo(allowLanPortValidationChkVersion));
        }

        /// <summary>
        /// Only Mac or type "2" hosts are compared, against 7.7.16. Every other host gets -1
        /// without App.hostVersion being parsed at all.
        /// </summary>
        public static int VersionCheckForRemoveEncryption() // check for old version host
        {
            if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                Version hostvec = new Version(App.hostVersion);
                Version removeEncChkVersion = new Version("7.7.16");
                return hostvec.CompareTo(removeEncChkVersion);
            }
            return -1;
        }
        /// <summary>
        /// Returns 1 for host OS type 7 or hostOsType "6". Otherwise it compares against 7.6.33, or
        /// 7.6.25 for Mac and type "2" hosts. initializeSocketForLan uses a result of at least 0 to
        /// decide whether to start the second LAN connection.
        /// </summary>
        public static int VersionCheckForDualEngine()
        {
            if (RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6")
            {
                return 1;
            }

            Version dualEngineCheckVersion = new Version("7.6.33");
            Version hostvec = new Version(App.hostVersion);

            if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                dualEngineCheckVersion = new Version("7.6.25");
            }

            return (hostvec.CompareTo(dualEngineCheckVersion));
        }
        /// <summary>
        /// Mac hosts and host OS type 7 get -1 before any parsing, which is the opposite of the ack
        /// and dual-engine checks, where type 7 gets 1. All remaining hosts share the single
        /// baseline 7.6.45.
        /// </summary>
        public static int VersionCheckForAckAfter25Chunk()
        {
            if (App.ISHostMAC || RPC_FT_H_OSTYPE == 7)
            {
                return -1;
            }
            Version dualAfterEngineCheckVersion = new Version("7.6.45");
            Version hostvec = new Version(App.hostVersion);

            return (hostvec.CompareTo(dualAfterEngineCheckVersion));
        }
        public static bool VersionCheckForOptimizedDeleteSupport()
        {
            // Flattens the version by deleting dots and parsing the digits as one integer:
            // "7.6.63" becomes 7663 and passes, "7.6.62" becomes 7662 and fails. A non-numeric
            // string throws FormatException, and the exception is not caught here. Only hostOsType
            // "1" can return true.
            Int32 iHostVersionNumeric = Convert.ToInt32(App.hostVersion.Replace(".", "").Trim());
            if (App.hostOsType == "1" && iHostVersionNumeric >= 7663)
                return true;
            return false;
        }

        /// <summary>
        /// Loops reading one command at a time from the second connection until it closes,
        /// disconnects or the thread is aborted. LAN types (1, 3) read a byte from LANSecondSocket;
        /// websocket types (2, 4) read a string from webSock and parse it as an int. Code 44 saves
        /// the directory and closes the window, 45 stops the transfer, and anything else is logged
        /// and ignored.
        /// </summary>
        private void ReceiveForSecondConn()
        {
            while (true)
            {
                try
                {
                    if ((App.connType == 1) || (App.connType == 3))
                    {
                        if (LANSecondSocket.Connected)
                        {
                            byte[] msg1 = new byte[1];
                            RPCFTLog.WriteLogFile("FT-Initiator :: LAN :: Ready to read CMD.");
                            // This is a partial-read loop for a one-byte message. OffSet = 1 -
                            // remaining keeps the write position after bytes already received, so
                            // with 1 byte remaining it writes at index 0.
                            int totalBytesToRecv = 1, OffSet = 0;
                            do
                            {
                                OffSet = 1 - totalBytesToRecv;
                                int currentRecvBytes = LANSecondSocket.Receive(msg1, OffSet, totalBytesToRecv, SocketFlags.None);
                                // A zero-byte Receive means the peer closed the connection
                                // gracefully, so the method returns instead of treating it as
                                // data.
                                if (currentRecvBytes == 0)
                                {
                                    RPCFTLog.WriteLogFile("LAN Second connection closed by host.");
                                    return;
                                }
                                totalBytesToRecv -= currentRecvBytes;
                                if (App.TestingLogEnable) RPCFTLog.WriteLogFile("LAN : R: " + currentRecvBytes.ToString() +
                                                                                " TBR: " + totalBytesToRecv.ToString());
                            }
                            while (totalBytesToRecv > 0);

                            int questionType = (int)msg1[0];

                            switch (questionType)
                            {
                                case 44:
                                    SaveDirectory();
                                    CloseFTWindow(true);
                                    RPCFTLog.WriteLogFile("Stop request From Host.");
                                    break;
                                case 45:
                                    StopFileTransfer();
                                    break;
                                default:
                                    RPCFTLog.WriteLogFile("Unknown Message in second communication");
                                    break;
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("LAN Second not connected.");
                            break;
                        }
                    }
                    else if ((App.connType == 2) || (App.connType == 4))
                    {
                        if (webSock != null)
                        {
                            if (webSock.isConnected)
                            {
                                RPCFTLog.WriteLogFile("FT-Initiator :: WEBSOCK :: Ready to read CMD.");
                                // Convert.ToInt32 throws FormatException on a non-numeric string;
                                // the general catch below logs it, and the loop then reads again.
                                int questionType = Convert.ToInt32(webSock.RecieveDataAsString(0));
                                switch (questionType)
                                {
                                    case 44:
                                        SaveDirectory();
                                        CloseFTWindow(true);
                                        RPCFTLog.WriteLogFile("Stop request From Host.");
                                        break;
                                    case 45:
                                        StopFileTransfer();
                                        break;
                                    default:
                                        RPCFTLog.WriteLogFile("Unknown type in second conn received.");
                                        break;
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("websock not connected.");
                                break;
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    RPCFTLog.WriteLogFile("Second connection was forcefully closed");
                    break;
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in ReceiveForSecondConn " + ex.ToString());
                }
            }
        }


        /// <summary>
        /// Builds six letters (i runs from 1 to 6). NextDouble is in [0,1), so 26 * x + 65 floors
        /// to 65..90, the character codes of A..Z, and the result is lowercased. For example, 0.5
        /// gives 78, 'N', stored as 'n'. If anything throws, the fixed fallback name is returned so
        /// the caller still gets a suffix.
        /// </summary>
        private string RandomString()
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                Random random = new Random();
                for (int i = 1; i < 7; i++)
                {
                    char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    builder.Append(ch);
                }
                return builder.ToString().ToLower();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while creating random string [" + ex.ToString() + "]");
                return "rpctemp1";
            }
        }

        /// <summary>
        /// Receives one host-to-viewer file header on connection con: an 8-byte file length, a
        /// 4-byte name length and the UTF-8 name. All three are read with BitConverter in machine
        /// order, with no SwapInt32 step. It then maps the resume path onto the local target
        /// folder, sends the size of any existing partial .rpctemp file, and runs the restore
        /// engine while the caller's stopwatch is running. Afterwards, if more than 2000 JSON
        /// entries have accumulated in App.JsonArray, they are written to a file and posted on a
        /// background thread.
        /// </summary>
        private void StartFTH2V(ref System.Diagnostics.Stopwatch stopwatch, int con)
        {
            byte[] rBuf = new byte[8];

            SocketCommunication.GetInstance.Receive(ref rBuf, 8, 0, con);
            Int64 fileLength = BitConverter.ToInt64(rBuf, 0);

            byte[] lenBuffer = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lenBuffer, 4, 0, con);
            int fileNameLength = BitConverter.ToInt32(lenBuffer, 0);

            byte[] fileNameBuffer = new byte[fileNameLength];
            SocketCommunication.GetInstance.Receive(ref fileNameBuffer, fileNameLength, 0, con);
            string fileName = Encoding.UTF8.GetString(fileNameBuffer, 0, fileNameLength);

            string fpath = string.Empty;
            // Connection 0 uses strH2VResumeFilePath and any other value uses the _Con2 path; the
            // RightSourcePath prefix is cut off by length. For example, RightSourcePath "C:\Share"
            // with resume path "C:\Share\docs\a.txt" leaves "\docs\a.txt". A resume path shorter
            // than the prefix throws here.
            if (con == 0)
            {
                fpath = strH2VResumeFilePath.Substring(RPCConstants.RightSourcePath.Length);
            }
            else
            {
                fpath = strH2VResumeFilePath_Con2.Substring(RPCConstants.RightSourcePath.Length);
            }

            string destFilePath = string.Empty;
            // All leading backslashes are removed so the join below never doubles the separator.
            // LeftSourcePath "D:\Recv" plus "docs\a.txt" gives "D:\Recv\docs\a.txt", whether or
            // not LeftSourcePath ends with a backslash.
            if (fpath.StartsWith("\\"))
            {
                fpath = fpath.TrimStart('\\');
            }

            if (RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                destFilePath = RPCConstants.LeftSourcePath + fpath;
            }
            else
            {
                destFilePath = RPCConstants.LeftSourcePath + "\\" + fpath;
            }

            FileInfo fi = new FileInfo(destFilePath);
            // Parent folders are created when the file is absent; CreateDirectory does nothing for
            // folders that already exist.
            if (!fi.Exists)
            {
                Directory.CreateDirectory(fi.Directory.FullName);
            }

            long FileSizeTemp = 0;
            string destfilePathTemp = string.Empty;
            destfilePathTemp = destFilePath;
            // Removes control characters and the characters Windows rejects in names from the
            // whole path. ':' and '\' are kept because drive and folder syntax needs them. '/' is
            // removed rather than converted, so "a/b.txt" becomes "ab.txt". The Contains chain
            // only lets the path skip the Replace chain when nothing matches.
            if (destfilePathTemp.Contains("\a") || destfilePathTemp.Contains("\b") || destfilePathTemp.Contains("\f") || destfilePathTemp.Contains("\n") || destfilePathTemp.Contains("\r") || destfilePathTemp.Contains("\t") || destfilePathTemp.Contains("\v") || destfilePathTemp.Contains("\0") || destfilePathTemp.Contains("/") || destfilePathTemp.Contains("*") || destfilePathTemp.Contains("?") || destfilePathTemp.Contains("\"") || destfilePathTemp.Contains("<") || destfilePathTemp.Contains(">") || destfilePathTemp.Contains("|"))
            {
                destfilePathTemp = destfilePathTemp.Replace("\a", "").Replace("\b", "").Replace("\f", "").Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\v", "").Replace("\0", "").Replace("*", "").Replace("?", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("/", "");
            }
            destFilePath = destfilePathTemp;

            // An existing "<dest>.rpctemp" is treated as partial data and its length is reported.
            // If its size cannot be read, a random suffix gives a new temp name and 0 is reported,
            // so the file starts over.
            string tempFile = destFilePath + ".rpctemp";
            if (System.IO.File.Exists(tempFile))
            {
                try
                {
                    FileInfo fi1 = new FileInfo(tempFile);
                    FileSizeTemp = fi1.Length;
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception while deleting tempfile [" + ex.ToString() + "]");
                    tempFile = destFilePath + "." + RandomString();
                    FileSizeTemp = 0;
                }
            }
            else
            {
                FileSizeTemp = 0;
            }

            // This 8-byte value is sent on the same connection before the restore engine reads the
            // file body; 0 means nothing is reused.
            byte[] tmpsbuf = BitConverter.GetBytes(FileSizeTemp);
            SocketCommunication.GetInstance.Send(tmpsbuf, 8, con);

            // Only the restore engine is timed, not the header exchange. Start resumes without
            // resetting, so the caller's stopwatch accumulates time across files.
            stopwatch.Start();
            StartRestoreEngine(destFilePath, fileLength, fileName, tempFile, ref stopwatch, con);
            stopwatch.Stop();

            // The list is copied before joining, and the entries are wrapped as "[a,b,...]" with
            // the trailing comma trimmed. The file gets a random 4-character name plus "_ft.json"
            // under the path read from Path.INI. That path is concatenated without a separator, so
            // the stored value must end with one. StartFTLOgAPI receives the file path on a new
            // thread, then the shared list is cleared.
            if (App.JsonArray.Count > 2000)
            {
                List<String> copy = new List<String>(App.JsonArray);
                string callGroup = "[";
                foreach (var item in copy)
                {
                    callGroup += item + ",";
                }
                callGroup = callGroup.TrimEnd(',') + "]";

                IniFile LanfilePath = new IniFile("Path.INI");
                string feedBkPath = LanfilePath.Read("path", "Path");
                string tempTxtFileName = RPCConstants.RandomString(4) + "_ft.json";
                string FeedBackfilePath = feedBkPath + tempTxtFileName;
                File.WriteAllText(FeedBackfilePath, callGroup);

                System.Threading.Thread MInvokeThread_FTLOgAPI = new System.Threading.Thread(StartFTLOgAPI);
                MInvokeThread_FTLOgAPI.Start(FeedBackfilePath);
                App.JsonArray.Clear();
            }
        }

        /// <summary>
        /// Opens a TCP listener on App.IP:App.port and starts an asynchronous accept handled by
        /// AcceptCallback. The accept completes later, so returning from here does not mean a host
        /// has connected. Nothing happens when IP is empty or the port is 0. Whatever the listener
        /// outcome, hosts passing VersionCheckForDualEngine get StartParallel_SecLANConnection on a
        /// new thread.
        /// </summary>
        public void initializeSocketForLan()
        {
            App.suiteLaunch = false;

            if ((App.IP != string.Empty) && (App.port != 0))
            {
                IPEndPoint ipEnd = new IPEndPoint(IPAddress.Parse(App.IP), App.port);
                RPCFTLog.WriteLogFile("Ip " + App.IP + "port" + App.port);

                SocketPermission perm = new SocketPermission(NetworkAccess.Accept, TransportType.All, "", SocketPermission.AllPorts);
                sListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

                if (sListener != null)
                {
                    try
                    {
                        sListener.Bind(ipEnd);
                        RPCFTLog.WriteLogFile("Listening for LAN Connection");
                        // The backlog is 10 pending connections. BeginAccept takes one connection,
                        // and the listener itself is passed as the callback state.
                        sListener.Listen(10);
                        AsyncCallback callback = new AsyncCallback(AcceptCallback);
                        sListener.BeginAccept(callback, sListener);
                        RPCFTLog.WriteLogFile("LAN Connection Established");
                    }
                    catch (SocketException socketException)
                    {
                        RPCFTLog.WriteLogFile("Socket Exception in initializeSocketForLan.... " + socketException.ToString());

                        // A bind or listen failure marks the window disconnected and shows the
                        // connection-failed text before any reconnection is considered.
                        Connectionestablished = false;
                        UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                        // A new reconnection thread starts only when none exists or the previous
                        // one has finished; a live one is left running and just logged. When
                        // App.SuiteReconnect is already true, this block is skipped entirely.
                        if (App.suiteLaunch)
                        {
                            if (!App.SuiteReconnect)
                            {
                                if (SuiteReconnectionThread == null)
                                {
                                    RPCFTLog.WriteLogFile("Suite Reconnection...");

                                    SuiteReconnectionThread = new Thread(StartSuiteReconnection);

                                    if (SuiteReconnectionThread != null)
                                    {
                                        SuiteReconnectionThread.Start();
                                    }
                                }
                                else
                                    if (!SuiteReconnectionThread.IsAlive)
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection...");

                                    SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                    if (SuiteReconnectionThread != null)
                                    {
                                        SuiteReconnectionThread.Start();
                                    }
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection - Active");
                                }
                            }
                        }

                        // The "105|network break down" notice goes through ClientPipe only when no
                        // drag-and-drop, copy-and-paste, H2V copy-and-paste or suite launch is
                        // active.
                        if ((!App.dragAndDrop) && (!App.CopyAndPaste) && (!App.H2VCopyAndPaste) && (!App.suiteLaunch))
                        {
                            ClientPipe.WriteMessage("105|network break down");
                            RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                        }
                    }
                    catch (ObjectDisposedException objectDisposedException)
                    {
                        RPCFTLog.WriteLogFile("Socket Exception in initializeSocketForLan.... " + objectDisposedException.ToString());

                        Connectionestablished = false;
                        UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                        if (App.suiteLaunch)
                        {
                            if (!App.SuiteReconnect)
                            {
                                if (SuiteReconnectionThread == null)
                                {
                                    RPCFTLog.WriteLogFile("Suite Reconnection...");

                                    SuiteReconnectionThread = new Thread(StartSuiteReconnection);

                                    if (SuiteReconnectionThread != null)
                                    {
                                        SuiteReconnectionThread.Start();
                                    }
                                }
                                else
                                    if (!SuiteReconnectionThread.IsAlive)
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection...");

                                    SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                    if (SuiteReconnectionThread != null)
                                    {
                                        SuiteReconnectionThread.Start();
                                    }
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection - Active");
                                }
                            }
                        }

                        if ((!App.dragAndDrop) && (!App.CopyAndPaste) && (!App.H2VCopyAndPaste) && (!App.suiteLaunch))
                        {
                            ClientPipe.WriteMessage("105|network break down");
                            RPCFTLog.WriteLogFile("network break down....." + objectDisposedException.ToString());
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any other exception is only logged; Connectionestablished and the status
                        // text stay as they were.
                        RPCFTLog.WriteLogFile("Exception in initializeSocketForLan.... " + exception.ToString());
                    }
                }

                if (VersionCheckForDualEngine() >= 0)
                {
                    Thread MInvokeThread1 = new Thread(StartParallel_SecLANConnection);
                    MInvokeThread1.Start();
                }
            }
        }

        /// <summary>
        /// Reads and drops one byte at a time from connection 0 while handler is set. Its real work
        /// happens when a read throws: it reports the break, tears down the transport, marks the
        /// window disconnected and may start suite reconnection. Exceptions other than
        /// SocketException and ObjectDisposedException are only logged.
        /// </summary>
        private void ReceiveFromClient()
        {
            try
            {
                while (handler != null)
                {
                    byte[] msg1 = new byte[1];

                    SocketCommunication.GetInstance.Receive(ref msg1, 1, 0, 0);
                }
            }
            catch (SocketException socketException)
            {
                if ((!App.dragAndDrop) && (!App.CopyAndPaste) && (!App.H2VCopyAndPaste) && (!App.suiteLaunch))
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down....." + socketException.ToString());
                }

                // Teardown matches the transport. LAN types close handler after a best-effort
                // Shutdown, which throws on an already-disconnected socket, hence the empty catch;
                // websocket types close webSock.
                if ((App.connType == 1) || (App.connType == 3))
                {
                    if (handler != null)
                    {
                        try
                        {
                            handler.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        { }
                        handler.Close();
                    }
                }
                else if ((App.connType == 2) || (App.connType == 4))
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                RPCFTLog.WriteLogFile("Socket Exception in RecieveFromClient.... " + socketException.ToString());

                // The status update and reconnection steps follow the same rules as in
                // initializeSocketForLan.
                Connectionestablished = false;
                UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                if (App.suiteLaunch)
                {
                    if (!App.SuiteReconnect)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");

                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);

                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");

                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                }
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                if ((!App.dragAndDrop) && (!App.CopyAndPaste) && (!App.H2VCopyAndPaste) && (!App.suiteLaunch))
                {
                    ClientPipe.WriteMessage("105|network break down");
                    RPCFTLog.WriteLogFile("network break down....." + objectDisposedException.ToString());
                }

                if ((App.connType == 1) || (App.connType == 3))
                {
                    if (handler != null)
                    {
                        try
                        {
                            handler.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        { }
                        handler.Close();
                    }
                }
                else if ((App.connType == 2) || (App.connType == 4))
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                RPCFTLog.WriteLogFile("Socket Exception in RecieveFromClient.... " + objectDisposedException.ToString());

                Connectionestablished = false;
                UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                if (App.suiteLaunch)
                {
                    if (!App.SuiteReconnect)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");

                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);

                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                            if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");

                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RPCFTLog.WriteLogFile("Exception in RecieveFromClient.... " + exception.ToString());
            }
        }

        /// <summary>
        /// Creates a UDP socket and connects it to App.IP:App.port. For UDP, Connect only fixes the
        /// default remote endpoint and sends nothing. IPAddress.Parse throws on an empty or
        /// malformed App.IP, and nothing here catches it.
        /// </summary>
        public void initializeClientSocketForUdp()
        {
            SocketPermission perm = new SocketPermission(NetworkAccess.Connect, TransportType.Udp, "", SocketPermission.AllPorts);
            IPEndPoint ipEnd = new IPEndPoint(IPAddress.Parse(App.IP), App.port);

            sListener = new Socket(ipEnd.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

            if (sListener != null)
            {
                sListener.Connect(ipEnd);
            }
        }

        /// <summary>
        /// Opens or reuses the print websocket and blocks the calling thread until it connects or
        /// WSFailed is set. On success the socket is handed to SocketCommunication, so later
        /// Send/Receive calls use it, and a disconnect handler is attached. On failure
        /// App.SuiteReconnect and Connectionestablished are cleared.
        /// </summary>
        public void InitializeRPCPrintClientSocketForWebSocket(bool Suitelaunch = false)
        {
            // Both flags are reset so that results from an earlier attempt do not end this wait
            // early.
            IsWSConnSuccess = false;
            WSFailed = false;

            // Callers passing true keep App.suiteLaunch as it is; the default clears it.
            if (!Suitelaunch)
                App.suiteLaunch = false;

            string con_websocket = string.Empty;

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("proxy: " + App.proxy);
                RPCFTLog.WriteLogFile("pt: " + App.proxyTopic);
                RPCFTLog.WriteLogFile("hostdesc: " + App.hostdesc);
                // The token is masked in this log; only whether it is present shows.
                RPCFTLog.WriteLogFile("token: " + (string.IsNullOrEmpty(App.token) ? string.Empty : "****"));
            }

            // With no proxy host no URL can be built, so the attempt fails at once: WSFailed is
            // set and no socket is created.
            if (App.proxy == String.Empty)
            {
                WSFailed = true;
                return;
            }

            if (App.TestingLogEnable) RPCFTLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
            // The product-name branch differs from the other only by one extra query flag. In
            // both, the plain URL is used when proxyTopic equals hostdesc, or when OwnerTopicID is
            // empty or equals proxyTopic; otherwise token_owner=OwnerTopicID is added. For
            // example, proxyTopic "u1", hostdesc "h1" and OwnerTopicID "u2" give the token_owner
            // form. The machine id is URL-escaped and suffixed with "_print".
            if (App.strProductname == "Helpdesk")
            {
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                {
                    con_websocket = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&helpdesk=yes&auth=true&token={2}", App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                }
                else
                {
                    if ((string.Compare(OwnerTopicID, App.proxyTopic) == 0) || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        con_websocket = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&helpdesk=yes&auth=true&token={2}", App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else
                    {
                        con_websocket = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_print&ping=yes&helpdesk=yes&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                }
            }
            else
            {
                if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                {
                    con_websocket = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&auth=true&token={2}", App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                }
                else
                {
                    if ((string.Compare(OwnerTopicID, App.proxyTopic) == 0) || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        con_websocket = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&action=connect_to_host_machine&machine_id={1}_print&ping=yes&auth=true&token={2}", App.proxyTopic, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                    else
                    {
                        con_websocket = string.Format("wss://" + App.proxy + "/proxy/connect?username={0}&token_owner={1}&action=connect_to_host_machine&machine_id={2}_print&ping=yes&auth=true&token={3}", App.proxyTopic, OwnerTopicID, Uri.EscapeDataString(App.connFromMacIdOrHostdesc), App.token);
                    }
                }
            }
            // Every occurrence of the token in the logged URL is replaced with asterisks.
            if (App.TestingLogEnable) RPCFTLog.WriteLogFile(string.IsNullOrEmpty(App.token) ? con_websocket : con_websocket.Replace(App.token, "****"));

            IniFile iniSettings = new IniFile("RPCSettings.ini");
            string proxyipaddress = string.Empty;
            string proxyport = string.Empty;
            string proxyuser = string.Empty;
            string proxypassword = string.Empty;
            string proxyURL = string.Empty;
            string eProxytype = iniSettings.Read("proxytype", "Proxy Settings");
            // Proxy type 1 or 2 loads the address, port and credentials. proxyURL is built only
            // when an address is present, so other types, or a blank address, pass an empty
            // proxyURL to the client.
            if (eProxytype == "1" || eProxytype == "2")
            {
                proxyipaddress = iniSettings.Read("proxyip", "Proxy Settings");
                proxyport = iniSettings.Read("proxyport", "Proxy Settings");
                proxyuser = iniSettings.Read("username", "Proxy Settings");
                proxypassword = iniSettings.Read("password", "Proxy Settings");

                if (proxyipaddress != null && proxyipaddress != "")
                {
                    proxyURL = "http://" + proxyipaddress + ":" + proxyport;
                }
            }
            // An existing connected webSock is reused. A missing or disconnected one is replaced
            // with a new client built from this URL and proxy.
            if (webSock == null)
            {
                webSock = new RPCWebSocketClient(con_websocket, proxyURL, proxyuser, proxypassword, false);
                RPCFTLog.WriteLogFile("new websocket for print.");
            }
            else if (!webSock.isConnected)
            {
                webSock = new RPCWebSocketClient(con_websocket, proxyURL, proxyuser, proxypassword, false);
                RPCFTLog.WriteLogFile("print websocket reconnection.");
            }
            else
            {
                RPCFTLog.WriteLogFile("print old websocket connection.");
            }

            RPCFTLog.WriteLogFile("Waiting for print websocket connection.");
            // The timer is set to 30000 ms (30 s) and started before the polling loop.
            if (printTimer != null)
            {
                RPCFTLog.WriteLogFile("printTimer Initialised");
                printTimer.Interval = TimeSpan.FromMilliseconds(30000);
                printTimer.IsEnabled = true;
                printTimer.Tick += PrintTimer_Tick;
            }
            printTimer.Start();

            // Polls every 150 ms. The loop ends only when isConnected becomes true or WSFailed is
            // set; within this method, WSFailed is set only for an empty proxy.
            while (webSock.isConnected != true)
            {
                if (WSFailed) break;
                Thread.Sleep(150);
            }

            if (!WSFailed)
            {
                if (printTimer != null)
                    printTimer.Stop();
                IsWSConnSuccess = true;
                RPCFTLog.WriteLogFile("Print Websocket connection established.");
                // From here on, the SocketCommunication singleton sends and receives through this
                // websocket.
                SocketCommunication.GetInstance.SetSocketObject(webSock);

                Connectionestablished = true;
                UpdateConnectionStatus("");
                // The disconnect handler is attached only after a successful connect.
                webSock.onDisconnected += webSock_onDisconnected;
            }
            else
            {
                RPCFTLog.WriteLogFile("SuiteReconnect: false - WS Failed for Print");
                App.SuiteReconnect = false;
                Connectionestablished = false;
            }
        }
    }
}
