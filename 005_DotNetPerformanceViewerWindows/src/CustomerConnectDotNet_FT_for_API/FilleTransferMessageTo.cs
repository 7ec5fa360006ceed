/*
 * Prepares everything a separate file-transfer viewer process needs to connect to a remote host,
 * then starts that process. One FTConnectionDetails feeds each step. GetViewerPayLoadForTCP turns
 * it into a MESSAGE_TO JSON envelope. PopulateIniValuesForFileTransferLaunch records host settings
 * in JALVERASettings.ini. GetFTCommandLineParameters builds the Base64 argument string that
 * LaunchFileTransfer passes to the executable beside this assembly. Version helpers compare the
 * host's version text against per-OS thresholds to decide which optional payload fields are sent
 * and how the host key is encoded; the payload, INI and launch steps log their own exceptions,
 * while GetFTCommandLineParameters lets them reach the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AlmeVio
{
    public class FilleTransferMessageTo
    {
        public FilleTransferMessageTo()
        {

        }
        static FilleTransferMessageTo _singletonInstance = null;
        static object _lockObjectFT = new object();
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the outer test from each creating one.
        /// </summary>
        public static FilleTransferMessageTo Instance
        {
            get
            {
                if (_singletonInstance == null)
                {
                    lock(_lockObjectFT)
                    {
                        if (_singletonInstance == null)
                            _singletonInstance = new FilleTransferMessageTo();
                    }
                }
                return _singletonInstance;
            }
        }

        /// <summary>
        /// Builds the MESSAGE_TO envelope addressed to the host's machine ID and user topic, with
        /// details from GetViewerPayLoadMessageDetails, and returns its JSON. Any exception,
        /// including unparsable version text in the details step, is logged and yields an empty
        /// string.
        /// </summary>
        public string GetViewerPayLoadForTCP(FTConnectionDetails hostItem)
        {

            string messageString = string.Empty;
            try
            {
                FTMessageTO messageTo = new FTMessageTO();
                messageTo.message_type = "MESSAGE_TO";
                messageTo.to_machine_id = hostItem.hostMachineID;
                messageTo.to_username = hostItem.hostUserTopic;
                FTMessageToDetails fTMessageToDetails = GetViewerPayLoadMessageDetails(hostItem);
                messageTo.message_details = fTMessageToDetails;
                messageString = JsonConvert.SerializeObject(messageTo);
                // Masks the Windows password only in the logged copy. The password is serialized
                // on its own, quotes included, and that exact text is replaced, so a password abc
                // turns "abc" in the JSON into "****", while the returned messageString keeps the
                // real value.
                string logMessage = string.IsNullOrEmpty(fTMessageToDetails.hostOspass) ? messageString : messageString.Replace(JsonConvert.SerializeObject(fTMessageToDetails.hostOspass), "\"****\"");
                Log.WriteLogFile("FT Payload : " + logMessage);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ GetViewerPayLoadForTCP : " + ex.ToString());
            }
            return messageString;
        }

        /// <summary>
        /// Builds the space-separated positional argument list for the file-transfer viewer, where
        /// order matters: host IP, a constant 0, a LAN flag, a mode value, user topic, machine ID,
        /// machine name, host key, version, broker IP, machine name again and the access token,
        /// then the Windows user name and password only when each is non-empty, giving 12 to 14
        /// entries. A null string field makes Encoding.GetBytes throw, and this method does not
        /// catch it.
        /// </summary>
        public string GetFTCommandLineParameters(FTConnectionDetails hostItem)
        {
            string commandLineParameters = string.Empty;
            List<string> fTCommandLineParameters = new List<string>();

            // Computed up front: "0" for an empty key, otherwise one of the two Base64 forms
            // chosen by machineOS and iHostVersion.
            string hostAccessKeyEncrypted = GetEncrHostKey(hostItem.machineOS, hostItem.iHostVersion, hostItem.hostKey);

            // Base64 of machineName, placed in the eleventh slot after brokerIP.
            string hostIPAddressEncoded = EncryptCommandLinePara(hostItem.machineName);

            fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.hostIPAddress));

            fTCommandLineParameters.Add(EncryptCommandLinePara("0"));

            // Slots three and four. LAN connections get 1 followed by 11 or 3, others get 0
            // followed by 12 or 4, and the first value of each pair is used when
            // isPerformanceViewerFT is set.
            if (hostItem.isLanConnection)
            {
                fTCommandLineParameters.Add(EncryptCommandLinePara("1"));
                if (hostItem.isPerformanceViewerFT)
                {
                    fTCommandLineParameters.Add(EncryptCommandLinePara("11")); //performance viewer FT
                }
                else
                fTCommandLineParameters.Add(EncryptCommandLinePara("3"));

            }
            else
            {
                fTCommandLineParameters.Add(EncryptCommandLinePara("0"));
                if (hostItem.isPerformanceViewerFT)
                {
                    fTCommandLineParameters.Add(EncryptCommandLinePara("12")); //performance viewer FT
                }
                else
                fTCommandLineParameters.Add(EncryptCommandLinePara("4"));

            }
            
            fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.hostUserTopic));
            fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.hostMachineID));
            fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.machineName));
            fTCommandLineParameters.Add(hostAccessKeyEncrypted);
            fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.hostVersion));
            fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.brokerIP));
            fTCommandLineParameters.Add(hostIPAddressEncoded);
            // The access token is appended as given, without Base64.
            fTCommandLineParameters.Add(hostItem.accessToken);

            if (!string.IsNullOrEmpty(hostItem.hostWinUserName))
            {                
                hostItem.hostWinUserName = GetDomainName(hostItem.hostWinUserName);
                fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.hostWinUserName));
            }

            if (!string.IsNullOrEmpty(hostItem.hostWinPassword))
            {
                fTCommandLineParameters.Add(EncryptCommandLinePara(hostItem.hostWinPassword));
            }

            // The list always has at least twelve entries here, so index 0 exists; the loop joins
            // the entries with single spaces.
            commandLineParameters = fTCommandLineParameters[0];
            for (int i = 1; i < fTCommandLineParameters.Count; i++)
            {
                commandLineParameters = commandLineParameters + " " + fTCommandLineParameters[i];
            }
            return commandLineParameters;
        }

        /// <summary>
        /// Writes host settings for the launched viewer into JALVERASettings.ini. Several values
        /// are written twice, once with the host description (raw, or Base64 when it has special
        /// characters) and once with the machine ID as the third Write argument; the last two
        /// writes use the fixed HelpDeskLauncher instead. Any exception is logged and skips the
        /// remaining writes, except a public-IP failure, which has its own catch.
        /// </summary>
        public void PopulateIniValuesForFileTransferLaunch(FTConnectionDetails hostListItem)
        {
            try
            {
                IniFile settingIniFile = new IniFile("JALVERASettings.ini"); 
                string hostDesc64 = ConvertToBase64(hostListItem.machineName);
                try
                {
                    string hostPublicIP = hostListItem.hostPublicIp;
                	if(!string.IsNullOrEmpty(hostPublicIP))
                    {
                    	// Keeps the text before the first colon, so a value in host:port form
                    	// stores only the host part.
                    	hostPublicIP = hostPublicIP.Split(new char[] { ':' })[0];
                    	settingIniFile.Write("hostpublicIP", hostPublicIP, hostDesc64);
                    	settingIniFile.Write("hostpublicIP", hostPublicIP, hostListItem.hostMachineID);	
                    }
                    else
                    {
                    	Log.WriteLogFile("File Transfer : Host public ip empty");
                    }
                    
                }
                catch(Exception ex)
                {
                    Log.WriteLogFile("File Transfer : Exception @ hostgetting public ip [" + ex.ToString() + "]");
                }

                settingIniFile.Write("ispkdefault", "true", hostListItem.hostMachineID);

                settingIniFile.Write("HostOS", hostListItem.machineOS, hostDesc64);
                settingIniFile.Write("HostOS", hostListItem.machineOS, hostListItem.hostMachineID);

                settingIniFile.Write("Attended", "0", hostListItem.hostMachineID);
                settingIniFile.Write("HostOSDetails", hostListItem.hostOSVersion, hostListItem.hostMachineID);
                settingIniFile.Write("FTHostIPAddress", hostListItem.hostIPAddress, hostListItem.hostMachineID);
                // Records 1 when the key needs the double-Base64 form that EncryptHostKey uses,
                // else 0. A null key throws here and ends the method through the outer catch.
                string isPKUnicode = IsSpecialCharacterForPK(hostListItem.hostKey) ? "1" : "0";
                settingIniFile.Write("IsHostPKUnicode", isPKUnicode, hostListItem.hostMachineID);

                settingIniFile.Write("MessageToViaSuiteForFT", "1", hostListItem.hostMachineID);
                settingIniFile.Write("MessageToViaSuiteForFTBestProxy", hostListItem.bestProxy, hostListItem.hostMachineID);

                // Opens its own IniFile on the same file name and logs its own failures, so a bad
                // proxy list does not stop the writes after it.
                WriteBestProxies(hostListItem.hostProxyAddress, hostListItem.machineName, hostListItem.hostMachineID, hostDesc64);

                settingIniFile.Write("FTAppLauncher", "1", hostListItem.hostMachineID);
                settingIniFile.Write("FTAppLauncherEmailID", hostListItem.emailID, hostListItem.hostMachineID);
                settingIniFile.Write("LaunchedFromWeb", "TRUE", "HelpDeskLauncher");
                settingIniFile.Write("TokenOwner", hostListItem.viewerProxyTopic, "HelpDeskLauncher");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ PopulateIniValuesForFileTransferLaunch : " + ex.ToString());
            }
        }
        /// <summary>
        /// Starts JALVERAHelpDeskFTViewer.exe from the folder holding this assembly, with cmdLine
        /// as its arguments, and returns the new process ID as text. On any failure it logs and
        /// returns an empty string; this includes Process.Start returning null, which makes the Id
        /// access throw.
        /// </summary>
        public string LaunchFileTransfer(string cmdLine, string hostMachineID)
        {
            string pid = string.Empty;
            try
            {
            	string res = Assembly.GetExecutingAssembly().Location.ToString();
                // Keeps everything up to and including the last backslash, so C:\App\x.dll yields
                // C:\App\ and the file name can be appended directly.
                string initialStartupPath = res.Substring(0, res.LastIndexOf('\\') + 1);
                string ftViewerExePath = initialStartupPath + "JALVERAHelpDeskFTViewer.exe";
                
                Log.WriteLogFile("File Transfer : RPCFTViewer exe path : " + ftViewerExePath);
                
                // Disposing the Process object releases only this handle; the started viewer keeps
                // running.
                using (var app = Process.Start(new ProcessStartInfo(){ FileName = ftViewerExePath, Arguments = cmdLine}))
                {
                    pid = app.Id.ToString();
                    Log.WriteLogFile("File Transfer : RPCFTViewer Launched with pid : " + app.Id.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ LaunchFileTransfer : " + ex.ToString());
            }
            return pid;
        }

        #region Private methods

        /// <summary>
        /// Fills the connect details for the payload, and version gates on the host decide which
        /// fields are set. Fields left unset serialize as empty strings because FTMessageToDetails
        /// defaults them. Invalid hostVersion or hostOSVersion text throws out of this method.
        /// </summary>
        private FTMessageToDetails GetViewerPayLoadMessageDetails(FTConnectionDetails fTConnectionDetails)
        {
            FTMessageToDetails fTMessageToDetails = new FTMessageToDetails();
            string viewerPublicIP = fTConnectionDetails.viewerPublicIP;
            string browserID = fTConnectionDetails.emailID;
            string consoleTopicIP = GetLocalIPAddress();
            bool isVersionHigher = VersionCheckForUnicodeSupport(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion, fTConnectionDetails.hostOSVersion);
            string hostWinUserName = fTConnectionDetails.hostWinUserName;
            string hostWinPassword = fTConnectionDetails.hostWinPassword;
            // unicode is 2 when the many-to-one threshold is met, else 1 when unicode support is
            // met, else 0; it is copied into the message only in the isVersionHigher branch below.
            // Example: HostOS 2 at 7.7.10 meets both 7.6.34 and 7.7.10, so unicode is 2.
            string unicode = "0";
            if (VersionCheckForManyToOne(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion, fTConnectionDetails.hostOSVersion))
                unicode = "2";
            else if (isVersionHigher)
                unicode = "1";

            // Nulls become empty, so GetDomainName only sees real text and the JSON carries ""
            // rather than null.
            if (hostWinUserName == null)
                hostWinUserName = string.Empty;

            if (hostWinPassword == null)
                hostWinPassword = string.Empty;

            if (!string.IsNullOrEmpty(hostWinUserName))
            {
                hostWinUserName = GetDomainName(hostWinUserName);
            }


            fTMessageToDetails.type = "connect";
            fTMessageToDetails.hostdesc = fTConnectionDetails.machineName;
            fTMessageToDetails.conntype = "2"; //FT indicator
            fTMessageToDetails.vproxy = fTConnectionDetails.bestProxy;
            fTMessageToDetails.hostOsname = hostWinUserName;
            fTMessageToDetails.hostOspass = hostWinPassword;
            fTMessageToDetails.reconnect = "0";
            if (isVersionHigher)
            {
                fTMessageToDetails.allow_deny = "1";
                fTMessageToDetails.localip = consoleTopicIP;
                fTMessageToDetails.ip = viewerPublicIP;
                fTMessageToDetails.emailid = browserID;
                fTMessageToDetails.unicode = unicode;
                fTMessageToDetails.viewer_u_desc = fTConnectionDetails.viewerMachineID;
            }
            else
            {
                // When the allow/deny threshold is met, allow_deny is set and the address fields
                // are added unless HostOS is 2 and below the session threshold; below the
                // allow/deny threshold only the address fields are set. Example: HostOS 2 at
                // 7.6.30 misses 7.6.34 for unicode, meets 7.6.30 for allow/deny and misses 7.6.31
                // for session, so localip, ip and emailid stay empty.
                if (VersionCheckForAllowDeny(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion))
                {
                    fTMessageToDetails.allow_deny = "1";
                    if (fTConnectionDetails.HostOS != 2 || VersionCheckForSessionId(fTConnectionDetails.HostOS, fTConnectionDetails.hostVersion))
                    {
                        fTMessageToDetails.localip = consoleTopicIP;
                        fTMessageToDetails.ip = viewerPublicIP;
                        fTMessageToDetails.emailid = browserID;
                    }
                }
                else
                {
                    fTMessageToDetails.localip = consoleTopicIP;
                    fTMessageToDetails.ip = viewerPublicIP;
                    fTMessageToDetails.emailid = browserID;
                }
            }

            // Only an exact, case-sensitive "enterprise" plan adds the first name.
            if (fTConnectionDetails.userPlanType == "enterprise")
            {
                fTMessageToDetails.firstname = fTConnectionDetails.firstName;
            }

            // use_old_websocket is set to 0 only for HostOS 1; for other hosts it stays empty.
            if (fTConnectionDetails.HostOS == 1)
                fTMessageToDetails.use_old_websocket = "0";

            
            return fTMessageToDetails;
        }      
             
        /// <summary>
        /// Stores the comma-separated proxy list as numbered keys plus a count, each written under
        /// both the host description and the machine ID. Example: "p1,p2" writes HostBestProxy1=p1,
        /// HostBestProxy2=p2 and HostBestProxyCount=2, with entries left untrimmed. A null list
        /// throws in Split and is only logged by the outer catch.
        /// </summary>
        void WriteBestProxies(string hostProxyAddress, string machineName, string machineID, string base64hostDesc)
        {
            
            try
            {
                IniFile settingIniFile = new IniFile("JALVERASettings.ini");
                string[] proxyAddresses = hostProxyAddress.Split(",".ToCharArray());

                if (proxyAddresses.Length == 0)
                    return;

                try
                {
                    // Numbering starts at 1, so key i holds element i-1.
                    for (int i = 1; i <= proxyAddresses.Length; i++)
                    {
                        settingIniFile.Write("HostBestProxy" + i.ToString(), proxyAddresses[i - 1], base64hostDesc);
                        settingIniFile.Write("HostBestProxy" + i.ToString(), proxyAddresses[i - 1], machineID);

                    }

                    settingIniFile.Write("HostBestProxyCount", proxyAddresses.Length.ToString(), base64hostDesc);
                    settingIniFile.Write("HostBestProxyCount", proxyAddresses.Length.ToString(), machineID);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");

                    // Fallback when a numbered write fails. It writes only the first two entries,
                    // trimmed, as HostBestProxy and HostSecondBestProxy, and leaves the second
                    // empty for a one-entry list. A failure here reaches the outer catch.
                    string hostBestProxy = "", hostSecondBestProxy = "";
                    hostBestProxy = proxyAddresses[0].Trim();

                    if (proxyAddresses.Length > 1)
                    {
                        hostSecondBestProxy = proxyAddresses[1].Trim();
                    }

                    settingIniFile.Write("HostBestProxy", hostBestProxy, base64hostDesc);
                    settingIniFile.Write("HostSecondBestProxy", hostSecondBestProxy, base64hostDesc);
                    settingIniFile.Write("HostBestProxy", hostBestProxy, machineID);
                    settingIniFile.Write("HostSecondBestProxy", hostSecondBestProxy, machineID);


                }


            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ WriteBestProxies : " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns the last IPv4 address in the local host's DNS entry, since each match overwrites
        /// the one before. IPv6 addresses are skipped, and the result is empty when no IPv4 address
        /// is found or the lookup throws.
        /// </summary>
        string GetLocalIPAddress()
        {
            string LocalIP = string.Empty;
            try
            {
                IPAddress[] iPAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                foreach (IPAddress ip in iPAddress)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        LocalIP = ip.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception while fetching local ip address: " + ex.ToString());
            }
            return LocalIP;
        }       
        /// <summary>
        /// Unicode-support gate. HostOS 1 needs hostOSVersion above 6.0 and then hostVersion of at
        /// least 7.6.49; HostOS 2 needs at least 7.6.34; HostOS 4 and 6 always pass, and any other
        /// value fails. Version compares numerically, so 7.6.5 is below 7.6.49.
        /// </summary>
        bool VersionCheckForUnicodeSupport(int hostOS, string hostVersion, string hostOSVersion)
        {
            if (hostOS == 1)
            {
                string[] splitOSVersion = hostOSVersion.Split('.');
                // && binds tighter than ||. "5.2" returns false, "6.1" continues because its minor
                // part is above 0, and "10.0" skips the minor check because 10 is not 6. A major
                // of 6 with no minor part throws IndexOutOfRangeException.
                if (Int32.Parse(splitOSVersion[0]) <= 5 || Int32.Parse(splitOSVersion[0]) == 6 && Int32.Parse(splitOSVersion[1]) <= 0)
                    return false;
                else
                {
                    Version version49 = new Version("7.6.49");
                    Version hostVersionNumber = new Version(hostVersion);
                    return hostVersionNumber.CompareTo(version49) >= 0;
                }
            }
            else if (hostOS == 2)
            {
                Version version34 = new Version("7.6.34");
                Version hostVersionNumber = new Version(hostVersion);
                return hostVersionNumber.CompareTo(version34) >= 0;
            }
            else if (hostOS == 4)
            {
                return true;
            }
            else if (hostOS == 6)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Many-to-one gate. The threshold is 7.6.63 by default, 7.7.10 for HostOS 2 and 4.6.0 for
        /// HostOS 6, and HostOS 1 also needs hostOSVersion above 6.0. hostVersion is parsed before
        /// any branch, so bad text throws for every OS.
        /// </summary>
        bool VersionCheckForManyToOne(int hostOS, string hostVersion, string hostOSVersion)
        {
            Version ver763 = new Version("7.6.63");

            Version hostVersionNumber = new Version(hostVersion);

            if (hostOS == 1)
            {
                string[] splitOSVersion = hostOSVersion.Split('.');
                if (Int32.Parse(splitOSVersion[0]) <= 5 || Int32.Parse(splitOSVersion[0]) == 6 && Int32.Parse(splitOSVersion[1]) <= 0)
                    return false;
            }
            else if (hostOS == 2)
                ver763 = new Version("7.7.10");
            else if (hostOS == 6)
                ver763 = new Version("4.6.0");

            return hostVersionNumber.CompareTo(ver763) >= 0;
        }
        /// <summary>
        /// Allow/deny gate: at least 7.6.44, or at least 7.6.30 when HostOS is 2. For example,
        /// 7.6.44 on HostOS 1 passes and 7.6.43 fails.
        /// </summary>
        bool VersionCheckForAllowDeny(int hostOS, string hostVersion)
        {
            Version ver = new Version("7.6.44");

            Version hostVersionNumber = new Version(hostVersion);

            if (hostOS == 2)
                ver = new Version("7.6.30");

            return hostVersionNumber.CompareTo(ver) >= 0;
        }

        /// <summary>
        /// Session gate: at least 7.6.45 by default, 4.6.0 for HostOS 6, 7.6.31 for HostOS 2 and
        /// 1.0.5 for HostOS 4. In GetViewerPayLoadMessageDetails it is only reached for HostOS 2,
        /// because the HostOS != 2 test short-circuits for the others.
        /// </summary>
        bool VersionCheckForSessionId(int hostOS, string hostVersion)
        {
            Version verno = new Version("7.6.45");

            Version hostVersionNumber = new Version(hostVersion);

            if (hostOS == 6)
                verno = new Version("4.6.0");
            else if (hostOS == 2)
                verno = new Version("7.6.31");
            else if (hostOS == 4)
                verno = new Version("1.0.5");

            return hostVersionNumber.CompareTo(verno) >= 0;
        }
        string GetDomainName(string hostWinUserNameInput)
        {
            string hostWinUserName = hostWinUserNameInput;
            try
            {
                string doublebackslashpattern = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$";
                string singlebackslashpattern = @"^(?<domain>[^\\]+)\\(?<username>.+)$";
                string atpattern = @"^(?<username>[^@]+)@(?<domain>.+)$";


                Match match = Regex.Match(hostWinUserNameInput, doublebackslashpattern);

                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, singlebackslashpattern);
                }

                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, atpattern);
                }


                if (match.Success)
                {
                    string domainPart = match.Groups["domain"].Value;
                    string usernamePart = match.Groups["username"].Value;
                    string modifiedinput = domainPart + @"\" + usernamePart;
                    hostWinUserName = modifiedinput;

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ GetDomainName : " + ex.ToString());
            }
            return hostWinUserName;
        }
        /// <summary>
        /// Chooses the host-key argument. An empty key gives "0". EncryptHostKey is used when
        /// machineOS is "1" with iHostVersion at least 7649, "2" with at least 7634, or "6" with at
        /// least 440, and plain Base64 otherwise, so machineOS "2" at 7633 gets plain Base64.
        /// machineOS is compared as text, apart from the integer HostOS.
        /// </summary>
        string GetEncrHostKey(string machineOS, int hostVersion, string hostKey)
        {
            string hostAccessKeyEncrypted = string.Empty;

            if (string.IsNullOrEmpty(hostKey))
            {
                Log.WriteLogFile("GetEncrHostKey : host key is empty");
                hostAccessKeyEncrypted = "0";
            }
            else if (machineOS == "1" && hostVersion >= 7649 || machineOS == "2" && hostVersion >= 7634 || machineOS == "6" && hostVersion >= 440)
            {
                EncryptHostKey(hostKey, ref hostAccessKeyEncrypted);
            }
            else
            {
                hostAccessKeyEncrypted = EncryptCommandLinePara(hostKey);
            }
            return hostAccessKeyEncrypted;
        }

        #endregion

        #region Common methods

        /// <summary>
        /// UTF-8 Base64 with no line breaks, reversed by DecryptCommandLinePara; a null input
        /// throws ArgumentNullException.
        /// </summary>
        string EncryptCommandLinePara(string plainPwd)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainPwd), Base64FormattingOptions.None);

        }

        /// <summary>
        /// Inverse of EncryptCommandLinePara; text that is not valid Base64 throws FormatException.
        /// </summary>
        public string DecryptCommandLinePara(string encPwd)
		{
			
			byte[] data = Convert.FromBase64String(encPwd);
			string decodedStr = System.Text.Encoding.UTF8.GetString(data);
			
			return decodedStr;
		}

        /// <summary>
        /// Returns its result through encPwd. Keys flagged by IsSpecialCharacterForPK are
        /// Base64-encoded twice, as the Base64 of their UTF-8 Base64 text; other keys are encoded
        /// once, the same as EncryptCommandLinePara.
        /// </summary>
        public void EncryptHostKey(string Hostkey, ref string encPwd)
        {
            if (IsSpecialCharacterForPK(Hostkey))
            {
                string base64data = Convert.ToBase64String(Encoding.UTF8.GetBytes(Hostkey));
                byte[] newdata = Encoding.UTF8.GetBytes(base64data);
                encPwd = Convert.ToBase64String(newdata, Base64FormattingOptions.None);
            }
            else
            {
                byte[] data = Encoding.UTF8.GetBytes(Hostkey);
                encPwd = Convert.ToBase64String(data, Base64FormattingOptions.None);
            }
        }

        /// <summary>
        /// True when the key has a character outside the regex set, a |, an OtherLetter character
        /// such as a CJK ideograph, or a letter with a diacritic. The regex and | tests do not
        /// depend on c, so they decide at the first character. An empty key fails the regex but
        /// never enters the loop, so it returns false; a null key throws in IsMatch.
        /// </summary>
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool isSpecialChar = false;
            bool isRestrictedCharPresent = false;

            Regex regex = new Regex(@"^[a-zA-Z0-9-/!/@/#/$/%/^/&/*""/(/)/{/}/;/'\/:/'/<\[\]/,/>/?/ /./=/+/`/~/_//-s]+$");

            if (!regex.IsMatch(PK))
            {
                isRestrictedCharPresent = true;
            }

            foreach (char c in PK.ToCharArray())
            {
                if (Char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter || isRestrictedCharPresent || IsLetterWithDiacritics(c) || PK.Contains("|"))
                {
                    isSpecialChar = true;
                    break;
                }
                else
                    isSpecialChar = false;

            }
            return isSpecialChar;
        }
        /// <summary>
        /// Same scheme as IsSpecialCharacterForPK with a narrower set: only ASCII letters, digits,
        /// underscore, space, apostrophe and hyphen count as plain, and | has no separate test.
        /// Example: "Office PC-1" is plain and "Büro" is special. Empty input returns false.
        /// </summary>
        public bool IsSpecialCharacter(string hostDes)
        {
            bool isSpecialChar = false;
            bool isRestrictedCharPresent = false;
            Regex r = new Regex(@"^[a-zA-Z0-9_ '-]+$");
            if (!r.IsMatch(hostDes))
            {
                isRestrictedCharPresent = true;
            }

            foreach (char c in hostDes.ToCharArray())
            {
                if (Char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter || isRestrictedCharPresent || IsLetterWithDiacritics(c))
                {
                    isSpecialChar = true;
                    break;
                }
                else
                    isSpecialChar = false;

            }
            return isSpecialChar;
        }
        /// <summary>
        /// FormD splits é into e plus a combining accent, so é returns true; plain e stays one
        /// character and returns false.
        /// </summary>
        bool IsLetterWithDiacritics(char c)
        {
            // Normalize the character to decompose diacritics
            string normalized = c.ToString().Normalize(NormalizationForm.FormD);

            // Check for base letter followed by diacritics
            return normalized.Length > 1 && Char.IsLetter(normalized[0]) &&
                   normalized.Skip(1).All(c2 => Char.GetUnicodeCategory(c2) == System.Globalization.UnicodeCategory.NonSpacingMark);
        }
        /// <summary>
        /// Gives the host description as stored in the INI file: unchanged when plain, or UTF-8
        /// Base64 when IsSpecialCharacter flags it, so one identifier can take either form.
        /// </summary>
        public string ConvertToBase64(string HostDes)
        {

            if (IsSpecialCharacter(HostDes))
            {
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(HostDes));
            }
            return HostDes;

        }

        #endregion

    }

    /// <summary>
    /// Outgoing envelope serialized by GetViewerPayLoadForTCP, with JSON keys equal to the property
    /// names. Strings default to empty so they serialize as "" rather than null; message_details
    /// has no default.
    /// </summary>
    public class FTMessageTO
    {
        public string message_type { get; set; } = string.Empty;
        public FTMessageToDetails message_details { get; set; }
        public string to_machine_id { get; set; } = string.Empty;
        public string to_username { get; set; } = string.Empty;
    }
    /// <summary>
    /// Connect details; any field that GetViewerPayLoadMessageDetails leaves unset goes out as an
    /// empty string.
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
    /// Input for every step above. machineOS, as text, drives GetEncrHostKey and the INI HostOS
    /// value, while HostOS, an int defaulting to 1, drives the version gates. iHostVersion is the
    /// integer compared in GetEncrHostKey, and hostVersion is the dotted text parsed by
    /// System.Version.
    /// </summary>
    public class FTConnectionDetails
    {

        public bool isLanConnection { get; set; }
        public bool isPerformanceViewerFT { get; set; } = false;
        public int iHostVersion { get; set; }
        public string hostKey { get; set; } = string.Empty;
        public string hostMachineID { get; set; } = string.Empty;
        public string machineName { get; set; } = string.Empty;
        public string hostWinUserName { get; set; } = string.Empty;
        public string hostWinPassword { get; set; } = string.Empty;
        public string machineOS { get; set; } = string.Empty;
        public int HostOS { get; set; } = 1;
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
        public string  firstName { get; set; } = string.Empty;
        public string userPlanType { get; set; } = string.Empty;

    }
}
