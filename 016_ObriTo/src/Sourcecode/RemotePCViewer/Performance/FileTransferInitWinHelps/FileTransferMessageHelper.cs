/*
 * Prepares everything needed to start a separate file-transfer viewer process for one remote host:
 * a JSON "MESSAGE_TO" payload, a space-separated command line of mostly Base64-encoded fields, and
 * per-host entries in an INI settings file. Callers reach one shared instance through Instance and
 * pass an FTConnectionDetails that carries all host and viewer data. The payload path runs
 * GetViewerPayLoadForTCP into GetViewerPayLoadMessageDetails, where version checks on the host OS
 * code and version strings decide which fields are filled. LaunchFileTransfer takes the string
 * built by GetFTCommandLineParameters and starts the executable that sits beside this assembly.
 * The payload, INI and launch methods catch exceptions, log them and return an empty or partial
 * result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ObriTo.Performance
{
        // This class is Singleton           
        public class FilleTransferMessageTo
        {
            /// <summary>
            /// Stays null until the first read of Instance creates the object.
            /// </summary>
            private static FilleTransferMessageTo _singletonInstance = null;
            /// <summary>
            /// Guards creation so that two threads reading Instance at the same moment cannot both
            /// construct an instance.
            /// </summary>
            private static object _lockObjectFT = new object();
            public static FilleTransferMessageTo Instance
            {
                get
                {
                    // Double-checked locking: once the instance exists, the outer test skips the
                    // lock. The test is repeated inside the lock because another thread may have
                    // created the instance between the first test and taking the lock.
                    if (_singletonInstance == null)
                    {
                        lock (_lockObjectFT)
                        {
                            if (_singletonInstance == null)
                            {
                                _singletonInstance = new FilleTransferMessageTo();
                            }
                        }
                    }
                    return _singletonInstance;
                }
            }
            /// <summary>
            /// Json.NET serializes the envelope, so the lowercase, underscored property names
            /// become the JSON keys exactly as written. On any exception, including one from the
            /// version checks, this logs the error and returns an empty string, so callers must
            /// treat "" as a failure.
            /// </summary>
            public string GetViewerPayLoadForTCP(FTConnectionDetails hostItem)
            {
                string Jsondata = string.Empty;
                try
                {
                    FTMessageTO oFTMessageTo = new FTMessageTO();
                    oFTMessageTo.message_type = "MESSAGE_TO";
                    oFTMessageTo.to_machine_id = hostItem.hostMachineID;
                    oFTMessageTo.to_username = hostItem.hostUserTopic;
                    // Builds the nested connect details that sit under message_details in the
                    // JSON.
                    FTMessageToDetails MessageDetails = GetViewerPayLoadMessageDetails(hostItem);
                    oFTMessageTo.message_details = MessageDetails;
                    Jsondata = JsonConvert.SerializeObject(oFTMessageTo);
                    Log.WriteLogFile("FT Payload prepared for : " + oFTMessageTo.to_machine_id);

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("File Transfer : E @ GetViewerPayLoadForTCP : " + ex.ToString());
                }
                return Jsondata;
            }

            /// <summary>
            /// Field positions are fixed, and the receiving viewer reads them by index: 0 through
            /// 11 are always present, while 12 (Windows user name) and 13 (password) are appended
            /// only when non-empty. So if the user name is empty but a password is set, the
            /// password lands at position 12. Every field except the access token is Base64, so no
            /// field holds a space and the receiver can split on single spaces. This method has no
            /// try/catch, so exceptions reach the caller.
            /// </summary>
            public string GetFTCommandLineParameters(FTConnectionDetails hostItem)
            {
                string CmdLine = string.Empty;
                List<string> paraList = new List<string>();
                // The encoding of the host key depends on the OS code string and the integer host
                // version (see GetEncrHostKey), and an empty key becomes the literal "0".
                string encrHostkey = GetEncrHostKey(hostItem.machineOS, hostItem.iHostVersion, hostItem.hostKey);

                // The proxy-topic field at position 10 is the Base64 form of machineName.
                string encrProxyTopic = EncryptCommandLinePara(hostItem.machineName);

                paraList.Add(EncryptCommandLinePara(hostItem.hostIPAddress));//0 - Target machine IP
                paraList.Add(EncryptCommandLinePara("0"));//1 - WindowsOS or not
                // Positions 2 and 3 come from two flags and give four combinations: LAN with the
                // performance viewer gives "1" and "11", LAN without it gives "1" and "3", non-LAN
                // with it gives "0" and "12", and non-LAN without it gives "0" and "4".
                if (hostItem.isLanConnection)
                {
                    paraList.Add(EncryptCommandLinePara("1"));//2 - is LanConnect
                    if (hostItem.isPerformanceViewerFT)
                        paraList.Add(EncryptCommandLinePara("11"));//3 - Connection type-SuiteFTLanPV
                    else
                        paraList.Add(EncryptCommandLinePara("3"));//LAN-SuiteFTDirect
                }
                else
                {
                    paraList.Add(EncryptCommandLinePara("0"));//2 - is LanConnect
                    if (hostItem.isPerformanceViewerFT)
                        paraList.Add(EncryptCommandLinePara("12"));//3 - Connection type
                    else
                        paraList.Add(EncryptCommandLinePara("4"));//NAT-SuiteFTWS
                }

                paraList.Add(EncryptCommandLinePara(hostItem.hostUserTopic));// 4 - username
                paraList.Add(EncryptCommandLinePara(hostItem.hostMachineID));//5 - Target machine ID
                paraList.Add(EncryptCommandLinePara(hostItem.machineName));//6 - Machine name
                paraList.Add(encrHostkey);//7 - Encoded Host key
                paraList.Add(EncryptCommandLinePara(hostItem.hostVersion));//8 - Host Version
                paraList.Add(EncryptCommandLinePara(hostItem.brokerIP));//9 - Broker IP address
                paraList.Add(encrProxyTopic);//10 - Viewer proxy topic
                // Added as-is, without Base64, so the token text enters the command line
                // unchanged.
                paraList.Add(hostItem.accessToken);//11 - Access Token
                if (!String.IsNullOrEmpty(hostItem.hostWinUserName))
                {
                    hostItem.hostWinUserName = GetDomainName(hostItem.hostWinUserName);
                    paraList.Add(EncryptCommandLinePara(hostItem.hostWinUserName));//12 - Winows Username
                }
                if (!String.IsNullOrEmpty(hostItem.hostWinPassword))
                {
                    paraList.Add(EncryptCommandLinePara(hostItem.hostWinPassword));//13 - Winows Password
                }
                // Joins with single spaces, the same result as string.Join(" ", paraList). At
                // least twelve entries are always added, so index 0 exists.
                CmdLine = paraList[0];
                for (int iLoop = 1; iLoop < paraList.Count; iLoop++)
                {
                    CmdLine = CmdLine + " " + paraList[iLoop];
                }
                return CmdLine;
            }
            /// <summary>
            /// Each setting is written under the host machine ID, and several are also written a
            /// second time under the converted machine name, so readers keyed by either value find
            /// them. Exceptions outside the public-IP block abort the remaining writes and are only
            /// logged.
            /// </summary>
            public void PopulateIniValuesForFileTransferLaunch(FTConnectionDetails hostListItem)
            {
                try
                {
                    IniFile oIniFile = new IniFile("RPCSettings.ini");
                    // The name is kept as-is when it holds only ASCII letters, digits, underscore,
                    // space, apostrophe or hyphen. Otherwise it becomes Base64 of its UTF-8 bytes.
                    string hostDescriptionBase64 = ConvertToBase64(hostListItem.machineName);
                    try
                    {
                        if (!string.IsNullOrEmpty(hostListItem.hostPublicIp))
                        {
                            string pubIp = hostListItem.hostPublicIp.Split(':')[0];
                            oIniFile.Write("hostpublicIP", pubIp, hostDescriptionBase64);
                            oIniFile.Write("hostpublicIP", pubIp, hostListItem.hostMachineID);
                        }
                        else
                        {
                            Log.WriteLogFile("File Transfer : Host public ip empty");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("File Transfer : Exception @ hostgetting public ip [" + ex.ToString() + "]");
                    }
                    
                    oIniFile.Write("ispkdefault", "true", hostListItem.hostMachineID);
                    oIniFile.Write("HostOS", hostListItem.machineOS, hostDescriptionBase64);
                    oIniFile.Write("HostOS", hostListItem.machineOS, hostListItem.hostMachineID);
                    oIniFile.Write("Attended", "0", hostListItem.hostMachineID);
                    oIniFile.Write("HostOSDetails", hostListItem.hostOSVersion, hostListItem.hostMachineID);
                    // FT
                    oIniFile.Write("FTHostIPAddress", hostListItem.hostIPAddress, hostListItem.hostMachineID);
                    // "1" exactly when EncryptHostKey takes its double-Base64 branch for this key,
                    // which tells the reader how many times to decode it.
                    string HostPKUnicode = IsSpecialCharacterForPK(hostListItem.hostKey) == true ? "1" : "0";
                    oIniFile.Write("IsHostPKUnicode", HostPKUnicode , hostListItem.hostMachineID);
                    oIniFile.Write("MessageToViaSuiteForFT", "1", hostListItem.hostMachineID);
                    oIniFile.Write("MessageToViaSuiteForFTBestProxy", hostListItem.bestProxy, hostListItem.hostMachineID);

                    // hostProxyAddress is a comma-separated list, and each entry gets its own
                    // numbered key.
                    WriteBestProxies(hostListItem.hostProxyAddress, hostListItem.machineName, hostListItem.hostMachineID, hostDescriptionBase64);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("File Transfer : E @ PopulateIniValuesForFileTransferLaunch : " + ex.ToString());
                }
            }
            /// <summary>
            /// The path is the folder of this assembly plus the executable name: a Location of
            /// "C:\App\Viewer.dll" keeps everything through the last backslash, "C:\App\", and
            /// appends the file name. The using block disposes only the Process handle after
            /// reading Id, and the child process keeps running. Returns "" if starting fails.
            /// </summary>
            public string LaunchFileTransfer(string cmdLine , string hostMachineID)
            {
                string pid = string.Empty;
                try
                {
                    string sCurrentDirPath = Assembly.GetExecutingAssembly().Location.ToString();
                    string ftViewerPath = sCurrentDirPath.Substring(0, sCurrentDirPath.LastIndexOf('\\')+1) + "RPCHelpDeskFTViewer.exe";
                    Log.WriteLogFile("File Transfer : RPCFTViewer exe path : " + ftViewerPath);
                    using (var proc = Process.Start(new ProcessStartInfo(ftViewerPath, cmdLine)))
                    {
                        pid = proc.Id.ToString();
                        Log.WriteLogFile("File Transfer : RPCFTViewer Launched with pid : " + proc.Id.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("File Transfer : E @ LaunchFileTransfer : " + ex.ToString());
                }
                return pid;
            }
            #region helper methods
            /// <summary>
            /// Fixed values are type "connect", conntype "2" and reconnect "0". The unicode level
            /// is "2" if the many-to-one check passes, otherwise "1" if the unicode-support check
            /// passes, otherwise "0". Which viewer fields (local IP, public IP, email) are included
            /// depends on the version checks below. Malformed version strings throw from these
            /// checks, and the exception propagates to GetViewerPayLoadForTCP.
            /// </summary>
            private FTMessageToDetails GetViewerPayLoadMessageDetails(FTConnectionDetails fTConnectionDetails)
            {
                FTMessageToDetails hostWSDetails = new FTMessageToDetails();
                string viewerPublicIP = fTConnectionDetails.viewerPublicIP;
                string emailId = fTConnectionDetails.emailID;
                // Resolves the local host name through DNS on every call.
                string viewerLocalIP = GetLocalIPAddress();
                bool isVersionCheckForUnicodeSupport = VersionCheckForUnicodeSupport(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion, fTConnectionDetails.hostOSVersion);
                string hostOSname = fTConnectionDetails.hostWinUserName;
                string hostOSPass = fTConnectionDetails.hostWinPassword;
                string unicode = "0";
                if (VersionCheckForManyToOne(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion, fTConnectionDetails.hostOSVersion))
                    unicode = "2";
                else if (isVersionCheckForUnicodeSupport)
                    unicode = "1";
                // Null values are turned into empty strings so the JSON carries "" instead of null
                // and GetDomainName is never called with null.
                if (hostOSname == null)
                {
                    hostOSname = String.Empty;
                }
                if (hostOSPass == null)
                {
                    hostOSPass = String.Empty;
                }

                if (!String.IsNullOrEmpty(hostOSname))
                {
                    hostOSname = GetDomainName(hostOSname);
                }
                hostWSDetails.type = "connect";
                hostWSDetails.hostdesc = fTConnectionDetails.machineName;
                hostWSDetails.conntype = "2";
                hostWSDetails.vproxy = fTConnectionDetails.bestProxy;
                hostWSDetails.hostOsname = hostOSname;
                hostWSDetails.hostOspass = hostOSPass;
                hostWSDetails.reconnect = "0";

                // Hosts with unicode support get every viewer field plus unicode and
                // viewer_u_desc. Otherwise allow_deny is "1" only when the allow-deny check
                // passes; in that branch, HostOS 2 gets the viewer fields only if the session-id
                // check also passes. Example for HostOS 2 with version "7.6.32": unicode needs
                // 7.6.34 (false), allow-deny needs 7.6.30 (true), session-id needs 7.6.31 (true),
                // so allow_deny is "1" and the viewer fields are set.
                if (isVersionCheckForUnicodeSupport)
                {
                    hostWSDetails.allow_deny = "1";
                    hostWSDetails.localip = viewerLocalIP;
                    hostWSDetails.ip = viewerPublicIP;
                    hostWSDetails.emailid = emailId;
                    hostWSDetails.unicode = unicode;
                    hostWSDetails.viewer_u_desc = fTConnectionDetails.viewerMachineID;
                }
                else
                {
                    if (VersionCheckForAllowDeny(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion))
                    {
                        hostWSDetails.allow_deny = "1";
                        if (fTConnectionDetails.HostOS != 2)
                        {
                            hostWSDetails.localip = viewerLocalIP;
                            hostWSDetails.ip = viewerPublicIP;
                            hostWSDetails.emailid = emailId;
                        }
                        else if (VersionCheckForSessionId(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion))
                        {
                            hostWSDetails.localip = viewerLocalIP;
                            hostWSDetails.ip = viewerPublicIP;
                            hostWSDetails.emailid = emailId;
                        }
                    }
                    else
                    {
                        hostWSDetails.localip = viewerLocalIP;
                        hostWSDetails.ip = viewerPublicIP;
                        hostWSDetails.emailid = emailId;
                    }
                }
                // Case-sensitive exact match, so "Enterprise" does not set firstname.
                if (fTConnectionDetails.userPlanType == "enterprise")
                {
                    hostWSDetails.firstname = fTConnectionDetails.firstName;
                }
                // For every other HostOS, use_old_websocket keeps its default "" in the JSON.
                if (fTConnectionDetails.HostOS == 1)
                {
                    hostWSDetails.use_old_websocket = "0";
                }
                return hostWSDetails;
            }
            /// <summary>
            /// "a,b,c" writes HostBestProxy1 through HostBestProxy3 and HostBestProxyCount=3, each
            /// under both the Base64 description and the machine ID. Split always returns at least
            /// one element, so an empty string writes a single empty entry with count 1. A null
            /// list throws and is caught by the outer handler.
            /// </summary>
            private void WriteBestProxies(string hostProxyAddress, string machineName, string machineID, string  base64hostDesc)
            {
                try
                {
                    IniFile oIniFile = new IniFile("RPCSettings.ini");
                    string[] split = hostProxyAddress.Split(',');
                    if (split.Length > 0)
                    {
                        try
                        {
                            // The numbered entries are not trimmed, so "a, b" stores " b" as the
                            // second entry.
                            for (int i = 1; i <= split.Length; i++)
                            {
                                oIniFile.Write("HostBestProxy" + i.ToString(), split[i - 1], base64hostDesc);
                                oIniFile.Write("HostBestProxy" + i.ToString(), split[i - 1], machineID);
                            }
                            oIniFile.Write("HostBestProxyCount", split.Length.ToString(), base64hostDesc);
                            oIniFile.Write("HostBestProxyCount", split.Length.ToString(), machineID);
                        }
                        catch (Exception ex)
                        {
                            // The fallback writes only the first two entries, trimmed, under the
                            // unnumbered keys.
                            Log.WriteLogFile("CoreViewer Launch : Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");
                            string hostBestProxy = "";
                            string hostSecondBestProxy = "";
                            hostBestProxy = split[0].Trim();
                            if (split.Length > 1)
                            {
                                hostSecondBestProxy = split[1].Trim();
                            }
                            oIniFile.Write("HostBestProxy", hostBestProxy, base64hostDesc);
                            oIniFile.Write("HostSecondBestProxy", hostSecondBestProxy, base64hostDesc);

                            oIniFile.Write("HostBestProxy", hostBestProxy, machineID);
                            oIniFile.Write("HostSecondBestProxy", hostSecondBestProxy, machineID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Launch : E @ WriteBestProxies : " + ex.ToString());
                }
            }
            /// <summary>
            /// Every address is visited and each IPv4 match overwrites the last one, so the result
            /// is the last IPv4 address DNS lists for this host. Returns "" when there is none or
            /// when the lookup throws.
            /// </summary>
            private string GetLocalIPAddress()
            {
                string localIP = string.Empty;
                try
                {
                    foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIP = ip.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception while fetching local ip address: " + ex.ToString());
                }

                return localIP;
            }
            /// <summary>
            /// OS code 1 needs an OS version whose major part is above 5 and is not 6.0 ("6.1" and
            /// "10.0" pass, "6.0" and "5.1" fail), and then a host version of at least 7.6.49. OS
            /// code 2 needs at least 7.6.34, codes 4 and 6 always pass, and any other code fails. A
            /// major of exactly 6 with no minor part, such as "6", throws IndexOutOfRange, and
            /// non-numeric parts throw from int.Parse.
            /// </summary>
            private bool VersionCheckForUnicodeSupport(int hostOS, string hostVersion, string hostOSVersion)
            {
                
                if (hostOS == 1)
                {
                    string[] args = hostOSVersion.Split('.');
                    if (int.Parse(args[0]) > 5 && (int.Parse(args[0]) != 6 || int.Parse(args[1]) > 0))
                    {
                        Version Hostver = new Version("7.6.49");
                        // Version compares parts numerically and left to right: "7.10.0" is newer
                        // than "7.6.49" because 10 > 6. An empty string or a single number with no
                        // dot throws.
                        Version viewerver = new Version("" + hostVersion + "");
                        return viewerver.CompareTo(Hostver) >= 0;
                    }
                    return false;
                }
                else if (hostOS == 2)
                {
                    Version Hostver = new Version("7.6.34");
                    Version viewerver = new Version("" + hostVersion + "");
                    return viewerver.CompareTo(Hostver) >= 0;
                }
                else if (hostOS == 4)
                {
                    return true;
                }
                else if (hostOS == 6)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// The default threshold is 7.6.63, and OS code 1 must first pass the same OS-version
            /// gate as the unicode check. OS code 2 uses 7.7.10 and code 6 uses 4.6.0, while code 4
            /// and any other code keep 7.6.63. The host version is parsed before the OS branch, so
            /// a malformed version throws even for an old OS-1 host.
            /// </summary>
            private bool VersionCheckForManyToOne(int hostOS, string hostVersion, string hostOSVersion)
            {
                Version Hostver = new Version("7.6.63");
                Version viewerver = new Version("" + hostVersion + "");
                if (hostOS == 1)
                {
                    string[] args = hostOSVersion.Split('.');
                    if (!(int.Parse(args[0]) > 5 && (int.Parse(args[0]) != 6 || int.Parse(args[1]) > 0)))
                    {
                        return false;
                    }
                }
                else if (hostOS == 2)
                {
                    Hostver = new Version("7.7.10");
                }
                else if (hostOS == 6)
                {
                    Hostver = new Version("4.6.0");
                }
                return viewerver.CompareTo(Hostver) >= 0;
            }
            /// <summary>
            /// The threshold is 7.6.44 by default and 7.6.30 for OS code 2, and the comparison is
            /// inclusive.
            /// </summary>
            private bool VersionCheckForAllowDeny(int hostOS, string hostVersion)
            {
                Version Hostver = new Version("7.6.44");
                Version viewerver = new Version("" + hostVersion + "");
                if (hostOS == 2)
                {
                    Hostver = new Version("7.6.30");
                }
                return viewerver.CompareTo(Hostver) >= 0;
            }
            /// <summary>
            /// The threshold is 7.6.45 by default, 4.6.0 for OS code 6, 7.6.31 for code 2 and 1.0.5
            /// for code 4, and the comparison is inclusive.
            /// </summary>
            private bool VersionCheckForSessionId(int hostOS, string hostVersion)
            {
                Version Hostver = new Version("7.6.45");
                Version viewerver = new Version("" + hostVersion + "");
                if (hostOS == 6)
                {
                    Hostver = new Version("4.6.0");
                }
                else if (hostOS == 2)
                {
                    Hostver = new Version("7.6.31");
                }
                else if (hostOS == 4)
                {
                    Hostver = new Version("1.0.5");
                }
                return viewerver.CompareTo(Hostver) >= 0;
            }
            private string GetDomainName(string hostWinUserNameInput)
            {
                string TerminalServerAddress = hostWinUserNameInput;
                try
                {
                    string patternWithEscapedBackslash = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$";
                    string patternWithoutEscapedBackslash = @"^(?<domain>[^\\]+)\\(?<username>.+)$";
                    string patternEmail = @"^(?<username>[^@]+)@(?<domain>.+)$";

                    Match match = Regex.Match(hostWinUserNameInput, patternWithEscapedBackslash);
                    if (!match.Success)
                    {
                        // If the string with escaped backslashes doesn't match, try the string without escaped backslashes
                        match = Regex.Match(hostWinUserNameInput, patternWithoutEscapedBackslash);
                    }
                    if (!match.Success)
                    {
                        // If neither backslash form matches, try the email form
                        match = Regex.Match(hostWinUserNameInput, patternEmail);
                    }

                    if (match.Success)
                    {
                        // Extract the domain and username 

                        string domain = match.Groups["domain"].Value;
                        string username = match.Groups["username"].Value;
                        TerminalServerAddress = domain + @"\" + username;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("File Transfer : E @ GetDomainName : " + ex.ToString());
                }
                return TerminalServerAddress;
            }
            /// <summary>
            /// An empty key gives the literal "0" rather than a Base64 value. For the listed OS
            /// codes at or above their integer version thresholds, EncryptHostKey is used. A key
            /// without special characters encodes the same way in either branch, so only keys with
            /// special characters differ.
            /// </summary>
            private string GetEncrHostKey(string machineOS , int hostVersion , string hostKey)
            {
                string encrHostkey = string.Empty;
                if (string.IsNullOrEmpty(hostKey))
                {
                    Log.WriteLogFile("GetEncrHostKey : host key is empty");
                    encrHostkey = "0";
                }
                else if ((machineOS == "1" && hostVersion >= 7649) || (machineOS == "2" && hostVersion >= 7634) || (machineOS == "6" && hostVersion >= 440))
                {
                    EncryptHostKey(hostKey, ref encrHostkey);
                }
                else
                {
                    encrHostkey = EncryptCommandLinePara(hostKey);
                }
                return encrHostkey;
            }
            /// <summary>
            /// Base64 of the UTF-8 bytes, with no line breaks and no spaces: "hello" becomes
            /// "aGVsbG8=". A null argument throws.
            /// </summary>
            private string EncryptCommandLinePara(string plainPwd)
            {
                string base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainPwd), Base64FormattingOptions.None);
                return base64String;
            }
            /// <summary>
            /// Reverses EncryptCommandLinePara, and throws FormatException on text that is not
            /// valid Base64.
            /// </summary>
            public string DecryptCommandLinePara(string encPwd)
            {
                byte[] bytes = Convert.FromBase64String(encPwd);
                string enPwd = Encoding.UTF8.GetString(bytes);
                return enPwd;
            }
            /// <summary>
            /// A key with special characters is encoded twice (Base64 of its Base64 text), so the
            /// receiver must decode twice; the IsHostPKUnicode INI flag records which form was
            /// used. Any other key is encoded once.
            /// </summary>
            public void EncryptHostKey(string Hostkey, ref string encPwd)
            {
                if (IsSpecialCharacterForPK(Hostkey))
                {
                    string base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostkey));
                    byte[] cmdLineByte = Encoding.UTF8.GetBytes(base64String);
                    encPwd = Convert.ToBase64String(cmdLineByte, Base64FormattingOptions.None);
                }
                else
                {
                    byte[] cmdLineByte = Encoding.UTF8.GetBytes(Hostkey);
                    encPwd = Convert.ToBase64String(cmdLineByte, Base64FormattingOptions.None);
                }
            }
            /// <summary>
            /// True when the whole key fails the allowed-character pattern (ASCII letters, digits
            /// and a listed set of punctuation and space), contains "|", or has a character in the
            /// OtherLetter category or a letter with diacritics. An empty key fails the pattern,
            /// because "+" needs at least one character, but the loop never runs, so the result is
            /// false. A null key throws.
            /// </summary>
            public bool IsSpecialCharacterForPK(string PK)
            {
                bool result = false;
                bool regexcheck = false;

                Regex objAlphaNumericPattern = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");
                if (!objAlphaNumericPattern.IsMatch(PK))
                {
                    regexcheck = true;
                }
                foreach (char c in PK.ToCharArray())
                {
                    if ((char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter) || regexcheck || IsLetterWithDiacritics(c) || PK.Contains("|"))
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }
            /// <summary>
            /// Same approach with a narrower allowed set of ASCII letters, digits, underscore,
            /// space, apostrophe and hyphen: "Host 1" gives false, while "Host.1" gives true
            /// because "." is outside the set. An empty string gives false, because the loop does
            /// not run.
            /// </summary>
            public bool IsSpecialCharacter(string hostDes)
            {
                bool result = false;
                bool regexcheck = false;

                Regex objAlphaNumericPattern = new Regex(@"^[a-zA-Z0-9_ '-]+$");
                if (!objAlphaNumericPattern.IsMatch(hostDes))
                {
                    regexcheck = true;
                }
                foreach (char c in hostDes.ToCharArray())
                {
                    if ((char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter) || regexcheck || IsLetterWithDiacritics(c))
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        result = false;
                    }
                }
                return result;
            }
            /// <summary>
            /// FormD splits a precomposed letter into its base letter and marks: "é" becomes "e"
            /// followed by a combining acute accent, with length 2 and a trailing NonSpacingMark,
            /// so it returns true. A plain "e" stays length 1 and returns false.
            /// </summary>
            private bool IsLetterWithDiacritics(char c)
            {
                // Decompose the character into its base and diacritic
                string normalized = c.ToString().Normalize(NormalizationForm.FormD);

                // Check that the normalized string consists of one letter followed by one or more diacritics
                return normalized.Length > 1 && char.IsLetter(normalized[0]) &&
                       normalized.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == System.Globalization.UnicodeCategory.NonSpacingMark);
            }
            /// <summary>
            /// The output alone does not show whether encoding happened. A name passes through
            /// unchanged only when it contains allowed characters and is non-empty, and an empty
            /// name is returned as "".
            /// </summary>
            public string ConvertToBase64(string HostDes)
            {
                if (IsSpecialCharacter(HostDes))
                {
                    string base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(HostDes));
                    return base64String;
                }
                else
                {
                    return HostDes;
                }
            }

            #endregion
        }

        /// <summary>
        /// The JSON envelope sent to the target host, and its property names are the wire keys.
        /// </summary>
        public class FTMessageTO
        {
            public string message_type { get; set; } = string.Empty;
            public string to_machine_id { get; set; } = string.Empty;
            public string to_username { get; set; } = string.Empty;
            /// <summary>
            /// Has no default, so it serializes as null unless set. GetViewerPayLoadForTCP always
            /// sets it.
            /// </summary>
            public FTMessageToDetails message_details { get; set; }
        }
        /// <summary>
        /// Every field defaults to "", so fields that the version checks leave unset serialize as
        /// empty strings rather than null.
        /// </summary>
        public class FTMessageToDetails
        {
            public string type { get; set; } = string.Empty;
            public string hostdesc { get; set; } = string.Empty;
            public string conntype { get; set; } = string.Empty;
            public string vproxy { get; set; } = string.Empty;
            public string firstname { get; set; } = string.Empty;
            public string hostOsname { get; set; } = string.Empty;
            public string hostOspass { get; set; } = string.Empty;
            public string localip { get; set; } = string.Empty;
            public string ip { get; set; } = string.Empty;
            public string emailid { get; set; } = string.Empty;
            public string allow_deny { get; set; } = string.Empty;
            public string reconnect { get; set; } = string.Empty;
            public string unicode { get; set; } = string.Empty;
            public string viewer_u_desc { get; set; } = string.Empty;
            public string use_old_websocket { get; set; } = string.Empty;
        }

        /// <summary>
        /// HostOS (an int) drives the payload version checks, while machineOS (a string) drives
        /// host-key encoding and the INI entries, so the two are set separately.
        /// </summary>
        public class FTConnectionDetails 
        {
            public bool isLanConnection { get; set; }
            public bool isPerformanceViewerFT { get; set; }
            public string hostKey { get; set; } = string.Empty;
            public string hostMachineID { get; set; } = string.Empty;
            public string machineName { get; set; } = string.Empty;
            public string hostWinUserName { get; set; } = string.Empty;
            public string hostWinPassword { get; set; } = string.Empty;
            public string machineOS { get; set; } = string.Empty;
            /// <summary>
            /// The default of 1 sends an unset object through the OS-1 checks, which parse
            /// hostOSVersion. Its default "" makes int.Parse throw there.
            /// </summary>
            public int HostOS { get; set; } = 1;
            /// <summary>
            /// Integer form of the host version, compared against the integer thresholds in
            /// GetEncrHostKey. The dotted hostVersion string is what the Version-based checks
            /// parse.
            /// </summary>
            public int iHostVersion { get; set; }
            public string hostVersion { get; set; } = string.Empty;
            public string hostUserTopic { get; set; } = string.Empty;
            public string hostPublicIp { get; set; } = string.Empty;
            public string hostIPAddress { get; set; } = string.Empty;
            public string hostProxyAddress { get; set; } = string.Empty;
            public string hostOSVersion { get; set; } = string.Empty;
            public string bestProxy { get; set; } = string.Empty;
            public string accessToken { get; set; } = string.Empty;
            public string brokerIP { get; set; } = string.Empty;
            public string viewerProxyTopic { get; set; } = string.Empty;
            public string viewerMachineID { get; set; } = string.Empty;
            public string emailID { get; set; } = string.Empty;
            public string viewerPublicIP { get; set; } = string.Empty;
            public string firstName { get; set; } = string.Empty;
            public string userPlanType { get; set; } = string.Empty;
        }
}
