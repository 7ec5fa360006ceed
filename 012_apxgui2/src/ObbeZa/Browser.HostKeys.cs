/*
 * Runs the personal-key handshake a viewer performs with a remote host over the shared
 * SocketCommunication connection. It also keeps the per-user remembered keys in
 * HostDescriptions.xml and the codec JSON settings in step with the result. HostKeyAuthentication
 * loops over attempts, takes the key from App state or from a modal prompt (EnterHostKey, run on
 * the UI thread), sends it, and branches on the host's four-byte reply. A match may store the key
 * through AddToHostDescriptionXML and UpdateHostKeyAtCodecJson; a final failure clears it there,
 * sends an EXIT frame and shuts the app down. The XML helpers find the current user's element by a
 * Base64, XML-name-encoded form of the INI username, and those that take _lockObject serialize
 * that file work within this process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using ObbeZa.Properties;
using System.IO;
using System.ComponentModel;
using GongSolutions.Wpf.DragDrop;
using System.Xml;
using System.Xml.Linq;
using PerformanceCodec;


namespace ObbeZa
{
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// returnValue is the result handed back when no attempt settles the outcome. A match or an
        /// allowed access request returns true; the failing branches set false and end the process.
        /// Each UI step goes through the synchronous Dispatcher.Invoke, so the loop waits for a
        /// prompt or message to close before it reads cancel or sends anything.
        /// </summary>
        private bool HostKeyAuthentication(bool returnValue)
        {
            // Dots are dropped so the version compares as a number: for example "4.5.0" becomes
            // 450. If the result can't be parsed, the 450 default below stays in place.
            string version = App.hostVersion.Replace(".", "");
            int intVersion = 450;
            int hostOSVersion = 449;
            // Carries the previous reply into the next prompt. A value of 1 (set after a key
            // mismatch) makes the prompt show the invalid-key error; 0 or 2 opens it without one.
            int PrimaryAuthFlowIndication = 0;

            try
            {
                if (!string.IsNullOrEmpty(App.hostMacID.Trim()))
                {
                    if (App.hostMacID.Contains(":")) { hostOSVersion = 449; }
                }
            }
            catch (Exception) { RPCFTLog.WriteLogFile("Couldn't check if mac before auth"); }

            // On a parse failure intVersion keeps 450, so the host is handled as newer than 449:
            // it gets up to three attempts, and the first one may reuse the stored key.
            try { intVersion = Convert.ToInt32(version.Trim()); }
            catch (Exception) { RPCFTLog.WriteLogFile("Couldn't get host version. Assuming latest host..."); }

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Version: " + App.hostVersion);
            }

            bool cancel = false;
            // These are the reply codes the host returns as a four-byte integer. Hosts at version
            // 449 or below get a single attempt, and the meanings of 0 and 1 are swapped for them,
            // as set just below.
            int authRetryCount = 3;
            int HostKeyMatch = 0;
            int HostKeyMismach = 1;
            int HostPK_OS_Mismatch = 2;
            int HostOSCredMismatch = 3;
            int HostAuthErr = 4;
            int HostAccessRequest = 5;
            // hostOSVersion is 449, so this branch holds for versions up to 449. Example: "4.4.9"
            // gives 449, so one attempt is made, and a reply of 1 means the key matched while 0
            // means it did not.
            if (intVersion < hostOSVersion + 1)
            {
                authRetryCount = 1;
                HostKeyMatch = 1;
                HostKeyMismach = 0;
            }
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("Retries: " + authRetryCount);
            }

            // Each pass sends one key and reads one reply. Success or cancel breaks out; a failure
            // on the last pass ends the process.
            for (int i = 0; i < authRetryCount; i++)
            {
                // Only the first attempt reuses the key already in App.hostkey without asking, and
                // only for hosts newer than 449 or of OS type "6". An empty key or "0000" is
                // replaced by the first four characters of App.username. Every later attempt, and
                // every attempt on older hosts, prompts the user.
                if ((intVersion > hostOSVersion || App.hostOsType == "6") && i == 0)
                {
                    if (string.IsNullOrEmpty(App.hostkey) || App.hostkey == "0000")
                        App.hostkey = App.username.Substring(0, 4);
                }
                else
                {
                    // PrimaryAuthFlowIndication is 1 only right after a key mismatch, so only then
                    // does the retry prompt carry the invalid-key message.
                    if (PrimaryAuthFlowIndication == 1)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                           delegate
                           {
                               App.hostkey = EnterHostKey(App.hostdesc, Properties.strings.Error_EntervalidPersonalKey, ref cancel);
                           }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            App.hostkey = EnterHostKey(App.hostdesc, "", ref cancel);
                        }));
                    }
                }

                // EnterHostKey sets cancel when the dialog closes without confirming. Because
                // Invoke is synchronous, the value is already current here.
                if (cancel != true)
                {
                    IniFile settingsIni = new IniFile("RPCSettings.ini");
                    // This flag is reset before every attempt. Only an OS-credential mismatch
                    // reply sets it to 1, so a stored 1 means the last reply was that case.
                    settingsIni.Write("FTOSCred Valid", "0", "General Settings");

                    byte[] protocolByte = new byte[1] { 222 };
                    string strHK = string.Empty;

                    // Captured before the possible Base64 step below. On a match, the key is
                    // remembered as the user entered it, not in the form sent on the wire.
                    strHK = App.hostkey;

                    // Wire order for one attempt: the byte 222, then the key's byte length as four
                    // BitConverter bytes in the machine's byte order, then the UTF-8 key bytes,
                    // then a four-byte reply is read back. The failure branches reuse the same
                    // frame with the payload "EXIT".
                    SocketCommunication.GetInstance.Send(protocolByte, 1);

                    // A key containing special characters is sent Base64-encoded when
                    // VersionCheckForUnicodeSupport returns a non-negative value. App.hostkey
                    // itself is overwritten with the encoded form.
                    if ((VersionCheckForUnicodeSupport() >= 0) && (IsSpecialCharacterForPK(App.hostkey)))
                    {
                        App.hostkey = ConvertToBase64(App.hostkey);
                    }

                    byte[] Password = Encoding.UTF8.GetBytes(App.hostkey);
                    int intPasswordLen = Password.Length;
                    // Example: the key "abcd" is four UTF-8 bytes, so on a little-endian machine
                    // 04 00 00 00 goes out, followed by the four key bytes. The length counts
                    // bytes, not characters, so multi-byte characters make it larger.
                    byte[] bIntPasswordLen = BitConverter.GetBytes(intPasswordLen);

                    SocketCommunication.GetInstance.Send(bIntPasswordLen, 4);
                    SocketCommunication.GetInstance.Send(Password, intPasswordLen);

                    byte[] resultBytes = new byte[4];

                    SocketCommunication.GetInstance.Receive(ref resultBytes, 4);

                    // Decoded with the same BitConverter byte order that was used for the length
                    // sent above.
                    int intResult = BitConverter.ToInt32(resultBytes, 0);

                    // Code 4 means the host blocks this contact or address. The message is shown,
                    // then the app shuts down and the process is killed, all inside the same UI
                    // delegate.
                    if (intResult == HostAuthErr)
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress, 1, "RemotePC");
                            Application.Current.Shutdown();
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }));
                    }
                    else if (intResult == HostAccessRequest)
                    {
                        // Code 5 means the host asks its user to allow or deny. The connecting
                        // panel is swapped for the request panel while commandforallowdeny runs,
                        // and IsAllowedUser is read right after it returns.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            ConnectingGrid.Visibility = Visibility.Hidden;
                            ConnectingGridRequest.Visibility = Visibility.Visible;

                        }));

                        commandforallowdeny();
                        if (IsAllowedUser == true)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                            delegate
                            {
                                ConnectingGridRequest.Visibility = Visibility.Hidden;
                            }));
                            // Allowed access counts as success without any key match and ends the
                            // loop.
                            returnValue = true;
                            break;
                        }
                        else
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                            delegate
                            {
                                ConnectingGridRequest.Visibility = Visibility.Hidden;
                                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Connectionfailedheremoteuserhasrefusedtheconnection, 1, "RemotePC");
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }));
                        }

                    }
                    else if (intResult == HostKeyMismach)
                    {
                        // Key mismatch: earlier attempts loop back to a prompt that shows the
                        // invalid-key error, and only the last attempt gives up.
                        PrimaryAuthFlowIndication = 1;

                        // On the last attempt, the remembered key for this host is blanked in both
                        // stores before the EXIT frame is sent, so a rejected key is not kept for
                        // later.
                        if (i == authRetryCount - 1)
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, "");
                            if (App.strProductname == "RPC")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, "");
                            }
                            byte[] EXITProtocol = new byte[1];
                            EXITProtocol[0] = 222;
                            SocketCommunication.GetInstance.Send(EXITProtocol, 1);

                            // "EXIT" is four UTF-8 bytes, so the length word sent before it is 4.
                            string strHostOSNamePW = "EXIT";
                            byte[] HostOSNamePW = Encoding.UTF8.GetBytes(strHostOSNamePW);
                            int intHostOSNamePW = HostOSNamePW.Length;
                            byte[] bIntHostOSNamePW = BitConverter.GetBytes(intHostOSNamePW);
                            SocketCommunication.GetInstance.Send(bIntHostOSNamePW, 4);
                            SocketCommunication.GetInstance.Send(HostOSNamePW, intHostOSNamePW);

                            // The failure is marked before the UI call, because the delegate ends
                            // the process.
                            App.AuthFailed = true;
                            RPCFTLog.WriteLogFile("HostKey Mismatch");

                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                            delegate
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_InvalidPersonalKey, 0, "RemotePC");
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }));
                            returnValue = false;

                        }
                    }
                    else if (intResult == HostKeyMatch)
                    {
                        // On a match the prompt flag is reset, and the loop ends with true further
                        // down.
                        PrimaryAuthFlowIndication = 0;

                        if (string.IsNullOrEmpty(App.hostOSUser) && string.IsNullOrEmpty(App.hostOSPass))
                        {
                            RPCFTLog.WriteLogFile("Credentials Matched");
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("HostKey Matched");
                        }

                        // A new settingsIni is created here only to read RememberKey. The instance
                        // from the start of the attempt is the one the OS-credential branch writes
                        // through.
                        settingsIni = new IniFile("RPCSettings.ini");
                        // The key is remembered only when no OS user and password are in use and
                        // RememberKey in Advanced Settings is "1". strHK, the unencoded key, is
                        // what gets stored (AddToHostDescriptionXML encrypts it). The codec JSON
                        // is updated only for the product "RPC".
                        if (string.IsNullOrEmpty(App.hostOSUser) && string.IsNullOrEmpty(App.hostOSPass) && settingsIni.Read("RememberKey", "Advanced Settings") == "1")
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, strHK);
                            if (App.strProductname == "RPC")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, strHK);
                            }
                        }

                        returnValue = true;
                        break;
                    }
                    else if (intResult == HostPK_OS_Mismatch)
                    {
                        // Code 2 sets the flag to 2, so a retry prompt opens without the
                        // invalid-key text. On the last attempt it fails exactly like a key
                        // mismatch, with the same log text and message.
                        PrimaryAuthFlowIndication = 2;
                        if (i == authRetryCount - 1)
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, "");
                            if (App.strProductname == "RPC")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, "");
                            }
                            byte[] EXITProtocol = new byte[1];
                            EXITProtocol[0] = 222;
                            SocketCommunication.GetInstance.Send(EXITProtocol, 1);

                            string strHostOSNamePW = "EXIT";
                            byte[] HostOSNamePW = Encoding.UTF8.GetBytes(strHostOSNamePW);
                            int intHostOSNamePW = HostOSNamePW.Length;
                            byte[] bIntHostOSNamePW = BitConverter.GetBytes(intHostOSNamePW);
                            SocketCommunication.GetInstance.Send(bIntHostOSNamePW, 4);
                            SocketCommunication.GetInstance.Send(HostOSNamePW, intHostOSNamePW);

                            App.AuthFailed = true;
                            RPCFTLog.WriteLogFile("HostKey Mismatch");

                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                            delegate
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_InvalidPersonalKey, 0, "RemotePC");
                                Application.Current.Shutdown();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }));
                            returnValue = false;
                        }
                    }
                    else if (intResult == HostOSCredMismatch)
                    {
                        // Code 3 fails at once, whatever attempt this is. This is the only place
                        // the INI flag becomes 1, and the stored key for the host is cleared as
                        // well.
                        settingsIni.Write("FTOSCred Valid", "1", "General Settings");

                        AddToHostDescriptionXML(App.decodedhostdesc, "");
                        if (App.strProductname == "RPC")
                        {
                            UpdateHostKeyAtCodecJson(App.hostMacID, "");
                        }

                        byte[] EXITProtocol = new byte[1];
                        EXITProtocol[0] = 222;
                        SocketCommunication.GetInstance.Send(EXITProtocol, 1);

                        string strHostOSNamePW = "EXIT";
                        byte[] HostOSNamePW = Encoding.UTF8.GetBytes(strHostOSNamePW);
                        int intHostOSNamePW = HostOSNamePW.Length;
                        byte[] bIntHostOSNamePW = BitConverter.GetBytes(intHostOSNamePW);
                        SocketCommunication.GetInstance.Send(bIntHostOSNamePW, 4);
                        SocketCommunication.GetInstance.Send(HostOSNamePW, intHostOSNamePW);

                        App.AuthFailed = true;
                        RPCFTLog.WriteLogFile("OSCred Mismatch");
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                               delegate
                               {
                                   CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Invalidusernameorpassword, 1, "RemotePC");
                                   Application.Current.Shutdown();
                                   System.Diagnostics.Process.GetCurrentProcess().Kill();
                               }));
                        returnValue = false;
                    }
                    else
                    {
                        // An unrecognized reply neither breaks nor fails: the loop moves on to a
                        // prompt. If this was the last attempt, the method returns the returnValue
                        // it was given.
                        RPCFTLog.WriteLogFile("Unknown acknowledgement for Personal Key autentication");
                    }
                }
                else
                {
                    // Cancelling the prompt ends the session at once. The same EXIT frame as in
                    // the failure branches is sent, then the app shuts down without showing a
                    // message.
                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("User cancelled");
                    byte[] EXITProtocol = new byte[1];
                    EXITProtocol[0] = 222;
                    SocketCommunication.GetInstance.Send(EXITProtocol, 1);

                    string strHostOSNamePW = "EXIT";
                    byte[] HostOSNamePW = Encoding.UTF8.GetBytes(strHostOSNamePW);
                    int intHostOSNamePW = HostOSNamePW.Length;
                    byte[] bIntHostOSNamePW = BitConverter.GetBytes(intHostOSNamePW);
                    SocketCommunication.GetInstance.Send(bIntHostOSNamePW, 4);
                    SocketCommunication.GetInstance.Send(HostOSNamePW, intHostOSNamePW);

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                    delegate
                    {
                        Application.Current.Shutdown();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }));
                    returnValue = false;
                    break;
                }
            }
            // Reached after a break on success or cancel, or when the loop runs out after
            // unrecognized replies; in that last case the caller's value comes back unchanged.
            return returnValue;
        }

        /// <summary>
        /// Writes PK as the personal key of every session setting whose machineID equals HostMacID
        /// exactly (case-sensitive); callers pass an empty PK to clear it. A null or empty list,
        /// including the null GetSessionSettingList returns after an error, leaves the JSON
        /// untouched.
        /// </summary>
        public static void UpdateHostKeyAtCodecJson(string HostMacID, string PK)
        {
            List<PerformanceCodec.SessionSettings> sessionSettingsList = new List<SessionSettings>();
            sessionSettingsList = GetSessionSettingList();

            if (sessionSettingsList != null && sessionSettingsList.Count > 0)
            {
                sessionSettingsList.ForEach(s =>
                {
                    if (s.machineID != null && s.machineID.Equals(HostMacID))
                    {
                        PerformanceCodecJson.Instance.UpdateJsonSettingPersonalKey(s.machineID, PK);
                    }
                });
            }
        }

        /// <summary>
        /// Reads the codec JSON settings and returns their sessionSettings, discarding the
        /// first-access flag. Any failure is logged and turned into null, which callers have to
        /// check.
        /// </summary>
        public static List<PerformanceCodec.SessionSettings> GetSessionSettingList()
        {
            try
            {
                bool isFirstAccess = false;
                PerformanceCodec.PerformanceSettingsJsonData performanceCodecJson = PerformanceCodec.PerformanceCodecJson.Instance.ReadJsonSettingsFile(out isFirstAccess);
                return performanceCodecJson.sessionSettings;
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Exception @ GetSessionSettingList - PHK");
            }
            return null;
        }

        /// <summary>
        /// Shows the key prompt modally. Returns the entered key, or an empty string with exit set
        /// to true when the dialog is not confirmed. While the prompt is open this window is dimmed
        /// to 0.7 opacity and ignores clicks; both are restored either way. It touches this
        /// window's properties, so it runs on the UI thread, which HostKeyAuthentication reaches
        /// through Dispatcher.Invoke.
        /// </summary>
        public string EnterHostKey(string HostDesc, string error, ref bool exit)
        {
            exit = false;
            string hostkeyTemp = string.Empty;
            PromptForHostKey PromptForHostKeyWindow = new PromptForHostKey(HostDesc, error);
            if (this == null)
            {
                PromptForHostKeyWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // When this window is minimized, the prompt centers on the screen instead of over
                // the owner. Ownership and dimming are the same in both cases.
                if (this.WindowState == System.Windows.WindowState.Minimized)
                {
                    PromptForHostKeyWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    PromptForHostKeyWindow.Owner = this;
                    this.Opacity = .7;
                    this.IsHitTestVisible = false;
                }
                else
                {
                    PromptForHostKeyWindow.Owner = this;
                    PromptForHostKeyWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = .7;
                    this.IsHitTestVisible = false;
                }
            }

            PromptForHostKeyWindow.ShowInTaskbar = false;
            // ShowDialog returns a nullable bool, and both false and null count as cancel here.
            if (PromptForHostKeyWindow.ShowDialog() == true)
            {
                hostkeyTemp = PromptForHostKeyWindow.NewHostKey;
            }
            else
            {
                exit = true;
            }
            if (this != null)
            {
                this.Opacity = 1;
                this.IsHitTestVisible = true;
            }

            return hostkeyTemp;
        }

        /// <summary>
        /// Protocol handshake: sends the byte 223, then the integer 1 as four bytes, and reads a
        /// four-byte reply. 0 is a protocol mismatch that shows an error and shuts the app down; 2
        /// also sets App.ISHostMAC; any other value passes. Returns false only in the 0 case.
        /// </summary>
        private bool AuthenticationForViewerLaunch()
        {
            bool returnValue = true;

            byte[] bytProtocol = new byte[1];
            bytProtocol[0] = 223;
            SocketCommunication.GetInstance.Send(bytProtocol, 1);

            int intProtocol = 1;
            byte[] bProtocol = BitConverter.GetBytes(intProtocol);
            SocketCommunication.GetInstance.Send(bProtocol, 4);

            RPCFTLog.WriteLogFile("FT-Initiator : Protocol Value [" + intProtocol + "]");
            byte[] Result = new byte[4];
            SocketCommunication.GetInstance.Receive(ref Result, 4);
            int NoResult = BitConverter.ToInt32(Result, 0);
            RPCFTLog.WriteLogFile("FT-Initiator : AuthenticationForViewerLaunch : Host Protocol Value : " + NoResult);

            if (NoResult == 0)
            {
                App.AuthFailed = true;
                RPCFTLog.WriteLogFile("Protocol Mismatch");
                // Shown directly rather than through the dispatcher, so it runs on the calling
                // thread before shutdown is queued.
                MessageBox.Show(Properties.strings.Message_AnerroroccurredTryagain);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                delegate
                {
                    Application.Current.Shutdown();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();

                }));
                returnValue = false;
            }
            else
            {
                if (NoResult == 2)
                {
                    App.ISHostMAC = true;
                    RPCFTLog.WriteLogFile("MAC Host");
                }

                RPCFTLog.WriteLogFile("FT-Initiator : Protocol Matched");

            }
            return returnValue;
        }

        /// <summary>
        /// Rebuilds the current user's host list as pipe-joined strings. HostDes takes the new key,
        /// or an empty key, in place of its old entry, or is added when absent. The list goes to
        /// WriteHostDescriptionsXML, which rewrites only the HostDes entry. A non-empty Password
        /// passes through ConvertToBase64ForPK and RPCRegitryAPIs.AesHostKeyEncrypt before it is
        /// stored. Runs under _lockObject, and any exception is swallowed.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password)
        {
            string filePassword = String.Empty;
            // filePassword holds HostDes and tells the writer which entry to replace.
            filePassword = HostDes;
            lock (_lockObject)
            {
                IniFile settingsIni = new IniFile("RPCSettings.ini");
                List<string> hDList = new List<string>();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        // Only the first RemotePC element found is used as the root.
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList rootNode = doc.SelectNodes("/RemotePC");
                        XmlNode root = rootNode[0];
                        // The user element's name is Base64 of the UTF-8 INI username passed
                        // through XmlConvert.EncodeName, because Base64 can contain '=', '+' or
                        // '/', which are not legal in XML names. Example: "ab" becomes "YWI=",
                        // which is stored as "YWI_x003D_".
                        string UserName = settingsIni.Read("Username", "DesktopIconClick");
                        byte[] UserNameBytes = System.Text.Encoding.UTF8.GetBytes(UserName);
                        string strUserName = System.Convert.ToBase64String(UserNameBytes);
                        strUserName = System.Xml.XmlConvert.EncodeName(strUserName);
                        XmlNode userNameNode = root.SelectSingleNode(strUserName);
                        bool value = false;
                        if ((userNameNode != null) && userNameNode.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in userNameNode.ChildNodes)
                            {
                                // Nodes with fewer than two attributes are skipped.
                                if (hostDescNode.Attributes.Count >= 2)
                                {
                                    string hdString = String.Empty;
                                    // Matching is exact and case-sensitive against the trimmed
                                    // stored name.
                                    if (HostDes == hostDescNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            string PK = Password;
                                            PK = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(PK));
                                            hdString = HostDes.Trim() + "|" + PK;
                                        }
                                        else
                                        {
                                            string PK = string.Empty;
                                            hdString = HostDes.Trim() + "|" + PK;
                                        }
                                        // Stored Windows credentials survive a key change. With
                                        // them the string becomes "host|key|user|pass" (four
                                        // fields), which the writer maps to all four attributes.
                                        XmlNode winUser = hostDescNode.Attributes.GetNamedItem("Hostwinuser");
                                        if (winUser != null)
                                        {
                                            hdString += "|" + winUser.Value + "|" + hostDescNode.Attributes.GetNamedItem("Hostwinpass")?.Value;
                                        }
                                        value = true;
                                    }
                                    else if (hostDescNode.Attributes.Count == 3)
                                    {
                                        // Other hosts with exactly three attributes keep
                                        // "host|key" only when their key is non-empty. The third
                                        // attribute is not carried into the string.
                                        if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {
                                            hdString = hostDescNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                            + "|"
                                            + hostDescNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                    }
                                    else if (hostDescNode.Attributes.Count > 3)
                                    {
                                        // Hosts with more than three attributes keep
                                        // "host|user|pass" when either credential is non-empty;
                                        // their key is left out of the string.
                                        if (!string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(hostDescNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                        {
                                            hdString = hostDescNode.Attributes.GetNamedItem("Hostname").Value.Trim()
                                        + "|"
                                        + hostDescNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()
                                        + "|"
                                        + hostDescNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }
                                    // Hosts whose string stayed empty are dropped from the list.
                                    if (!string.IsNullOrEmpty(hdString))
                                        hDList.Add(hdString);
                                }
                            }
                        }
                        // No existing entry matched HostDes, so one is appended with the new or
                        // empty key.
                        if (value == false)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                string PK = Password;
                                PK = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(PK));
                                hDList.Add(HostDes.Trim() + "|" + PK);
                            }
                            else
                            {
                                string PK = string.Empty;
                                hDList.Add(HostDes.Trim() + "|" + PK);
                            }
                        }
                    }
                    else
                    {
                        // Without the file, the list holds only the entry for HostDes.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string PK = Password;
                            PK = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(PK));
                            hDList.Add(HostDes.Trim() + "|" + PK);
                        }
                        else
                        {
                            string PK = string.Empty;
                            hDList.Add(HostDes.Trim() + "|" + PK);
                        }
                    }
                }
                catch (Exception)
                {

                }
                // The list is written even if reading failed part way, with whatever it holds by
                // then.
                try
                {
                    WriteHostDescriptionsXML(hDList, "modifyUser", filePassword);
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Fills HostDic from HostDescRM.xml, mapping each host name of the current user to its
        /// RememberKey attribute value. HostDic is created before any file access, so the caller
        /// always gets a dictionary; a missing file or user element leaves it empty. Any error,
        /// including a repeated host name that makes Add throw, stops the read and keeps what was
        /// added up to that point.
        /// </summary>
        public static void ReadHostDescRMXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockObject)
            {
                HostDic = new Dictionary<string, string>();
                IniFile settingsIni = new IniFile("RPCSettings.ini");
                string UserName = settingsIni.Read("Username", "DesktopIconClick");
                byte[] UserNameBytes = System.Text.Encoding.UTF8.GetBytes(UserName);
                string strUserName = System.Convert.ToBase64String(UserNameBytes);
                strUserName = System.Xml.XmlConvert.EncodeName(strUserName);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescRM.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescRM.xml");
                        XmlNodeList rootNode = doc.SelectNodes("/RemotePC");
                        string hostDescription = string.Empty;
                        string rememberkey = string.Empty;
                        XmlNode root = rootNode[0];
                        XmlNode userNameNode = root.SelectSingleNode(strUserName);
                        if ((userNameNode != null) && userNameNode.HasChildNodes)
                        {
                            foreach (XmlNode hostDescNode in userNameNode.ChildNodes)
                            {
                                if (hostDescNode.Attributes.Count >= 2)
                                {
                                    // A node without a RememberKey attribute throws here, which
                                    // ends the read through the catch below.
                                    hostDescription = hostDescNode.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    rememberkey = hostDescNode.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    HostDic.Add(hostDescription, rememberkey);
                                }
                            }
                        }
                    }
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the whole file: deletes it, then writes one HostDesc per list item under the
        /// current user's element, with IsEnabled always "1". An empty list writes a single NoHosts
        /// element instead. Elements of any other user are not rewritten. Errors in either step are
        /// swallowed.
        /// </summary>
        public static void WriteHostDescriptionsXMLOLD(List<string> hDList)
        {
            string filePath = App.dataPath + @"\HostDescriptions.xml";

            IniFile settingsIni = new IniFile("RPCSettings.ini");
            string UserName = settingsIni.Read("Username", "DesktopIconClick");
            byte[] UserNameBytes = System.Text.Encoding.UTF8.GetBytes(UserName);
            string strUserName = System.Convert.ToBase64String(UserNameBytes);
            strUserName = System.Xml.XmlConvert.EncodeName(strUserName);

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception)
            { }

            try
            {
                XmlTextWriter xtw = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                xtw.WriteStartDocument();
                xtw.WriteStartElement("RemotePC");
                xtw.WriteStartElement(strUserName);
                foreach (string item in hDList)
                {
                    string[] temp = null;

                    // The field count picks the attributes: "h|k" gives Hostkey, "h|u|p" gives
                    // Hostwinuser and Hostwinpass, and "h|k|u|p" gives all three. Any other count
                    // writes only Hostname and IsEnabled.
                    temp = item.Split('|');
                    xtw.WriteStartElement("HostDesc");
                    xtw.WriteAttributeString("Hostname", temp[0]);
                    if (temp.Length == 4)
                    {
                        xtw.WriteAttributeString("Hostkey", temp[1]);
                        xtw.WriteAttributeString("Hostwinuser", temp[2]);
                        xtw.WriteAttributeString("Hostwinpass", temp[3]);
                    }
                    if (temp.Length == 3)
                    {
                        xtw.WriteAttributeString("Hostwinuser", temp[1]);
                        xtw.WriteAttributeString("Hostwinpass", temp[2]);
                    }
                    if (temp.Length == 2)
                    {
                        xtw.WriteAttributeString("Hostkey", temp[1]);
                    }
                    xtw.WriteAttributeString("IsEnabled", "1");

                    xtw.WriteEndElement();
                }
                if (hDList.Count == 0)
                {
                    xtw.WriteStartElement("NoHosts");
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();
                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Updates one HostDesc under the current user's element in place. With "modifyUser" it
        /// picks the list item for hostDesc, removes the stored node with that exact Hostname and
        /// adds a new one built from the item's fields. "deleteUser" removes the user's whole
        /// element instead. If the file does not exist, it is created with an empty RemotePC and
        /// user element. Only the picked item is written; the rest of hDList serves only to find
        /// it.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList, string modifyValue, string hostDesc)
        {
            string filePath = App.dataPath + "HostDescriptions.xml";
            IniFile settingsIni = new IniFile("RPCSettings.ini");
            string UserName = settingsIni.Read("Username", "DesktopIconClick");
            byte[] UserNameBytes = System.Text.Encoding.UTF8.GetBytes(UserName);
            string strUserName = System.Convert.ToBase64String(UserNameBytes);
            strUserName = System.Xml.XmlConvert.EncodeName(strUserName);

            String[] temp = null;

            // The loop breaks on the first item whose name equals hostDesc, ignoring case. If none
            // does, temp keeps the last item's fields. With an empty list, or any other
            // modifyValue, temp stays null, giving FieldLength 0, so nothing is added.
            if (modifyValue == "modifyUser")
            {
                foreach (string item in hDList)
                {
                    temp = item.Split('|');
                    if (!string.IsNullOrEmpty(hostDesc) && temp[0].ToLower() == hostDesc.ToLower())
                    {
                        break;
                    }
                }
            }

            int FieldLength = temp == null ? 0 : temp.Length;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            try
            {
                // A missing file is first created with the empty structure, because the
                // XDocument.Load below reads from disk, not from this XmlDocument.
                if (File.Exists(filePath))
                {
                    xmlDocument.Load(filePath);
                }
                else
                {
                    XmlElement xmlelement = xmlDocument.CreateElement(String.Empty, "RemotePC", String.Empty);
                    xmlDocument.AppendChild(xmlelement);
                    XmlElement UserNamexmlelement = xmlDocument.CreateElement(String.Empty, strUserName, String.Empty);
                    xmlelement.AppendChild(UserNamexmlelement);
                    xmlDocument.Save(filePath);
                }
            }
            catch (Exception hdFail)
            {
                RPCFTLog.WriteLogFile("Exception @ writehostdesc: " + hdFail.ToString());
            }
            try
            {
                XmlNode rootNode = xmlDocument.DocumentElement;
                if ((xmlDocument.SelectNodes(rootNode.Name.ToString()) != null))
                {
                    // The file is reloaded as an XDocument, and every change below is saved
                    // straight back to filePath.
                    XDocument doc = XDocument.Load(filePath);
                    XElement UserNameNode = doc.Descendants("RemotePC").Descendants(strUserName).FirstOrDefault();

                    if (UserNameNode != null)
                    {
                        // "deleteUser" removes the user's entire element, with all its hosts, and
                        // returns.
                        if (modifyValue == "deleteUser")
                        {
                            UserNameNode.Remove();
                            doc.Save(filePath);
                            return;
                        }
                        else
                        {
                            // Hostname is compared exactly here, unlike the case-insensitive pick
                            // above, and only the first matching node is removed.
                            XElement FavUserNode = doc.Descendants("RemotePC").Descendants(strUserName).Descendants("HostDesc").Where(c => (string)c.Attribute("Hostname") == temp[0]).FirstOrDefault();
                            if (FavUserNode != null)
                            {
                                FavUserNode.Remove();
                                doc.Save(filePath);
                            }
                        }
                    }

                    if (UserNameNode != null)
                    {
                        try
                        {
                            // Example: "Office|k1" has two fields and becomes a HostDesc with
                            // Hostname "Office", Hostkey "k1" and IsEnabled "1". Field counts
                            // other than 2, 3 or 4 add nothing.
                            switch (FieldLength)
                            {
                                case 4:
                                    doc.Descendants("RemotePC").Descendants(strUserName).FirstOrDefault().Add(new XElement("HostDesc",
                                new XAttribute("Hostname", temp[0]),
                                new XAttribute("Hostkey", temp[1]),
                                new XAttribute("Hostwinuser", temp[2]),
                                new XAttribute("Hostwinpass", temp[3]),
                                new XAttribute("IsEnabled", "1")));
                                    doc.Save(filePath);
                                    break;
                                case 3:
                                    doc.Descendants("RemotePC").Descendants(strUserName).FirstOrDefault().Add(new XElement("HostDesc",
                               new XAttribute("Hostname", temp[0]),
                               new XAttribute("Hostwinuser", temp[1]),
                               new XAttribute("Hostwinpass", temp[2]),
                               new XAttribute("IsEnabled", "1")));
                                    doc.Save(filePath);
                                    break;
                                case 2:
                                    doc.Descendants("RemotePC").Descendants(strUserName).FirstOrDefault().Add(new XElement("HostDesc",
                               new XAttribute("Hostname", temp[0]),
                               new XAttribute("Hostkey", temp[1]),
                               new XAttribute("IsEnabled", "1")));
                                    doc.Save(filePath);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Inner exception @ WriteHost if:" + ex.ToString());
                        }
                    }
                    else
                    {
                        // When the user has no element yet, one is created holding the new
                        // HostDesc, using the same field mapping as above.
                        try
                        {
                            switch (FieldLength)
                            {
                                case 4:
                                    doc.Descendants("RemotePC").FirstOrDefault().Add(new XElement(strUserName,
                                        new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("Hostkey", temp[1]),
                        new XAttribute("Hostwinuser", temp[2]),
                        new XAttribute("Hostwinpass", temp[3]),
                                new XAttribute("IsEnabled", "1"))));

                                    doc.Save(filePath);
                                    break;
                                case 3:
                                    doc.Descendants("RemotePC").FirstOrDefault().Add(new XElement(strUserName,
                                new XElement("HostDesc",
                               new XAttribute("Hostname", temp[0]),
                               new XAttribute("Hostwinuser", temp[1]),
                               new XAttribute("Hostwinpass", temp[2]),
                               new XAttribute("IsEnabled", "1"))));

                                    doc.Save(filePath);
                                    break;
                                case 2:
                                    doc.Descendants("RemotePC").FirstOrDefault().Add(new XElement(strUserName,
                               new XElement("HostDesc",
                               new XAttribute("Hostname", temp[0]),
                               new XAttribute("Hostkey", temp[1]),
                               new XAttribute("IsEnabled", "1"))));

                                    doc.Save(filePath);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Inner exception @ WriteHost else:" + ex.ToString());
                        }
                    }

                }
            }
            catch (Exception)
            {

            }
        }

    }
}
