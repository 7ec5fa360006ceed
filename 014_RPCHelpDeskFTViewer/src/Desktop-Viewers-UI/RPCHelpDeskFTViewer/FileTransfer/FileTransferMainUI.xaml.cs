/*
 * Runs the file-transfer viewer's authentication handshake with the remote host over the shared
 * SocketCommunication connection. For each try it sends a personal key, reads a 4-byte
 * acknowledgement and then either finishes, prompts for new credentials, waits for the remote user
 * to accept, or shuts the process down. Per-host failure counts and block windows are kept in
 * RPCSettings.ini under the host MAC id section, so limits carry over between launches. Remembered
 * keys and OS credentials are rewritten into HostDescriptions.xml under a lock. UI work is
 * marshalled through Dispatcher.Invoke, which blocks until it finishes, so the socket steps stay
 * in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using GongSolutions.Wpf.DragDrop;
//using RPCRegistry;

namespace ObbeZa
{
    public partial class FileTransferMainUI : System.Windows.Window, IDragSource, System.ComponentModel.INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Returns true when the key is accepted or the remote user allows the request, and false
        /// on the failure paths. Many of those paths end the whole process instead of returning.
        /// bReconnection only decides how a new attempt starts once the user switches to OS
        /// credentials: StartConnection(false), or a reconnection thread.
        /// </summary>
        private bool HostKeyAuthentication(bool bReconnection)
        {
            IniFile ini = new IniFile("RPCSettings.ini");

            // Dots are stripped before parsing, so a dotted value such as 4.5.0 becomes the string
            // 450 and then the number 450.
            string strHostVersion = App.hostVersion.Replace(".", "");

            // 450 stays in place when the host version cannot be parsed, which the log below
            // treats as the latest host.
            int iAppVersion = 450;

            // Threshold for the comparison below: a parsed version of 449 or lower switches to the
            // single-attempt code table.
            int iHostVersion = 449;

            // Holds the kind of the previous acknowledgement so the next iteration knows whether
            // to prompt; only the value 1 (key mismatch) triggers the personal-key prompt.
            int preverror = 0;
            bool bReturn = true;
            try
            {
                // This runs inside try because Trim on a null App.hostMacID throws; any exception
                // here is only logged.
                if (!string.IsNullOrEmpty(App.hostMacID.Trim()) && App.hostMacID.Contains(":"))
                {
                    iHostVersion = 449;
                }
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Couldn't check if mac before auth");
            }

            try
            {
                // Convert.ToInt32 throws on non-numeric text such as a suffix left after stripping
                // dots; the catch keeps the default 450.
                iAppVersion = Convert.ToInt32(strHostVersion.Trim());
            }
            catch (Exception)
            {
                RPCFTLog.WriteLogFile("Couldn't get host version. Assuming latest host...");
            }

            // Starts true so the first pass sends the key without a dialog; afterwards it changes
            // only through the value returned by LuanchFTHostAuthentication.
            bool cancel = true;

            //Default
            int AUTH_LIMIT = 3;
            // These are the values the host sends back in the 4-byte acknowledgement; the match
            // and mismatch codes can swap below.
            int PK_MATCHED = 0;
            int PK_MISMATCH = 1;
            int PK_CANCELLED = 2;
            int OSCRED_MISMATCH = 3;
            int TOO_MANY_ATTEMPTS = 4;
            int spl_condition = 5;
            int TOO_MANY_ATTEMPTS_CLOSE = 6;

            // Example: a parsed version of 449 gives 449 < 450, so one attempt is allowed, 1 means
            // matched and 0 means mismatch. A version of 450 keeps the defaults of three attempts,
            // 0 matched and 1 mismatch.
            if (iAppVersion < iHostVersion + 1)
            {
                AUTH_LIMIT = 1;
                PK_MATCHED = 1;
                PK_MISMATCH = 0;
            }
            // Host OS type "4" restores the default table whatever the version check above
            // decided.
            if (App.hostOsType == "4")
            {
                AUTH_LIMIT = 3;
                PK_MATCHED = 0;
                PK_MISMATCH = 1;
            }

            RPCFTLog.WriteLogFile("hostKey = ****, Username = " + App.hostOSUser + ", password = ****");
            // All three values are read from the section named by the host MAC id; SetRetryCount
            // writes them and a match clears them.
            string strImproperAttemptCount = ini.Read("FTRetryCount", App.hostMacID);
            string BlockTime = ini.Read("BlockTime", App.hostMacID);
            string StartTime = ini.Read("StartTime", App.hostMacID);

            int attempt;
            if (string.IsNullOrEmpty(strImproperAttemptCount) || !int.TryParse(strImproperAttemptCount, out attempt))
            {
                attempt = 0;
            }
            // The loop resumes partway through a cycle. For example, a stored count of 4 with a
            // limit of 3 starts at i = 1, so two sends remain; a stored 3 starts at 0. With
            // AUTH_LIMIT 1 the start is always 0.
            attempt = attempt % AUTH_LIMIT;
            RPCFTLog.WriteLogFile(string.Format("Attempts at start =  {0}, preveerror = {1} blocktime = {2} Start time = {3}", attempt, preverror, BlockTime, StartTime));

            // Each iteration sends one key and handles one acknowledgement. A match or an accepted
            // request breaks out with true; the failure branches return false, set false or end
            // the process.
            for (int i = attempt; i < AUTH_LIMIT; i++)
            {
                // Only on the first iteration, and only for newer hosts or OS types "6" and "4", a
                // missing key defaults to the first four characters of App.username. Substring
                // throws if the username is shorter than four characters.
                if ((iAppVersion > iHostVersion || App.hostOsType == "6" || App.hostOsType == "4") && i == 0)
                {
                    if (string.IsNullOrEmpty(App.hostkey))
                    {
                        App.hostkey = App.username.Substring(0, 4);
                    }
                    else if (App.hostkey == "0000" && ini.Read("ispkdefault", App.hostMacID) == "true")
                    {
                        App.hostkey = App.username.Substring(0, 4);
                    }
                }
                else if (preverror == 1)
                {
                    var AuthType = ConnectionAuthentication.None;
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        cancel = LuanchFTHostAuthentication("InvalidPersonalKey", ref AuthType);
                    }));

                    // Both OS username and password came back, so this key session is abandoned.
                    // The exit command is sent, AuthFailed is set, and a new connection starts:
                    // directly, or on a new STA thread (needed for WPF windows) when reconnecting.
                    if (!string.IsNullOrEmpty(App.hostOSUser) && !string.IsNullOrEmpty(App.hostOSPass))
                    {
                        RPCFTLog.WriteLogFile("Breaking the loop");
                        App.AuthFailed = true;
                        SendAuthExitCommand();
                        if (!bReconnection)
                        {
                            StartConnection(false);
                        }
                        else
                        {
                            Thread reconnecteAuth = new Thread(InitiateReconnectionAuthFailure);
                            reconnecteAuth.SetApartmentState(ApartmentState.STA);
                            reconnecteAuth.Start();
                        }
                        return false;
                    }
                }

                // cancel is true on every path shown, because LuanchFTHostAuthentication returns
                // true whenever it returns.
                if (cancel)
                {
                    // The ini flag is reset to "0" before every send; only an OS-credential
                    // mismatch sets it back to "1".
                    ini.Write("FTOSCred Valid", "0", App.hostMacID);
                    byte[] command = new byte[1];
                    command[0] = 222;

                    string strPersonalKey = string.Empty;
                    // Keeps the key as entered, before any Base64 conversion below; this is the
                    // value remembered on a match.
                    strPersonalKey = App.hostkey;
                    App.OrginalHostkey = strPersonalKey;
                    // The one-byte command goes first, followed by a 4-byte length and the UTF-8
                    // payload, the same framing SendAuthExitCommand uses.
                    SocketCommunication.GetInstance.Send(command, 1);
                    if (string.IsNullOrEmpty(App.hostkey))
                    {
                        App.hostkey = App.username.Substring(0, 4);
                    }

                    // Keys with special characters are Base64-encoded when
                    // VersionCheckForUnicodeSupport returns zero or more. App.hostkey itself is
                    // overwritten, while OrginalHostkey and strPersonalKey keep the entered form.
                    if (VersionCheckForUnicodeSupport() >= 0 && IsSpecialCharacterForPK(App.hostkey))
                    {
                        App.hostkey = ConvertToBase64(App.hostkey);
                    }

                    byte[] data = Encoding.UTF8.GetBytes(App.hostkey);
                    int Data_Size = data.Length;
                    // BitConverter uses the machine's byte order. For example, a 4-character ASCII
                    // key gives 4 payload bytes and the length 4 sent as a 4-byte integer.
                    byte[] dataToBeSend = BitConverter.GetBytes(Data_Size);

                    SocketCommunication.GetInstance.Send(dataToBeSend, 4);//FT Client sends the data size
                    SocketCommunication.GetInstance.Send(data, Data_Size);//FT Client sends the data

                    //Wait for acknowledgement
                    byte[] buffer = new byte[4];
                    // Blocks until the host's 4-byte acknowledgement arrives; the whole loop
                    // therefore waits on the network for each attempt.
                    SocketCommunication.GetInstance.Receive(ref buffer, 4, 0);
                    int PID_Ack = BitConverter.ToInt32(buffer, 0);
                    RPCFTLog.WriteLogFile("PK ACk : " + PID_Ack.ToString());
                    // The host reports a block. The stored key for this host is cleared from the
                    // XML and, for RPC and RD products, from the codec JSON, a message is shown,
                    // and the process is shut down and killed.
                    if (PID_Ack == TOO_MANY_ATTEMPTS)
                    {
                        AddToHostDescriptionXML(App.decodedhostdesc, "");
                        if (App.strProductname == "RPC" || App.strProductname == "RD")
                        {
                            UpdateHostKeyAtCodecJson(App.hostMacID, "");
                        }
                        UpdateMultipleTransferLogsUI(Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress);
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress, 1,
                                                                      string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                            System.Windows.Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();

                        }));
                    }
                    else if (PID_Ack == spl_condition)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                        {
                            this.ConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                            this.ConnectingGridRequest.Visibility = System.Windows.Visibility.Visible;
                        });
                        UpdateMultipleTransferLogsUI("Waiting for the remote user to respond to the connection request");
                        // Blocks until the remote user's 4-byte answer arrives and sets
                        // IsAllowedUser from it.
                        commandforallowdeny();
                        if (IsAllowedUser == true)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                this.ConnectingGridRequest.Visibility = System.Windows.Visibility.Collapsed;

                            });
                            bReturn = true;
                            break;
                        }
                        else
                        {
                            UpdateMultipleTransferLogsUI("The remote user has refused the connection");
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                this.ConnectingGridRequest.Visibility = System.Windows.Visibility.Collapsed;

                                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_Connectionfailedheremoteuserhasrefusedtheconnection, 1,
                                                                          string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                                System.Windows.Application.Current.Shutdown();
                                Process.GetCurrentProcess().Kill();

                            });
                        }
                    }
                    else if (PID_Ack == PK_MISMATCH)
                    {
                        // Setting preverror to 1 makes the next iteration show the invalid-key
                        // prompt. SetRetryCount bumps the persistent failure count and may start a
                        // block.
                        preverror = 1;
                        SetRetryCount();
                        // The remembered key is cleared at once, so a wrong stored key is not
                        // offered again on the next launch.
                        AddToHostDescriptionXML(App.decodedhostdesc, "");
                        if (App.strProductname == "RPC" || App.strProductname == "RD")
                        {
                            UpdateHostKeyAtCodecJson(App.hostMacID, "");
                        }
                        // Only the last allowed iteration ends the session; earlier ones fall
                        // through and loop back to the prompt.
                        if (i == AUTH_LIMIT - 1)
                        {
                            SendAuthExitCommand();
                            App.AuthFailed = true;
                            RPCFTLog.WriteLogFile("HostKey Mismatch");
                            UpdateMultipleTransferLogsUI("Enter a valid personal key/Personal key provided is invalid");
                            // Built after SetRetryCount so any block it just stored is reflected
                            // in the minutes or seconds shown.
                            string strMessage = GetRetryMessage();
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, strMessage, 6, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                                System.Windows.Application.Current.Shutdown();
                                Process.GetCurrentProcess().Kill();
                            });
                            bReturn = false;
                        }
                    }
                    else if (PID_Ack == PK_MATCHED)
                    {
                        // On a match, preverror is cleared; the log line only records which kind
                        // of credential succeeded.
                        preverror = 0;
                        if (string.IsNullOrEmpty(App.hostOSUser) && string.IsNullOrEmpty(App.hostOSPass))
                        {
                            RPCFTLog.WriteLogFile("Credentials Matched");
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("HostKey Matched");
                        }
                        // Clearing the counter and both block values resets the modulo start point
                        // and any block for the next connection to this host.
                        ini.Write("FTRetryCount", "0", App.hostMacID);
                        ini.Write("BlockTime", "", App.hostMacID);
                        ini.Write("StartTime", "", App.hostMacID);

                        // Key-only login: when the global RememberKey flag is "1", the key as
                        // entered (strPersonalKey) is stored for this host.
                        if (string.IsNullOrEmpty(App.hostOSUser) && string.IsNullOrEmpty(App.hostOSPass))
                        {
                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                            {
                                AddToHostDescriptionXML(App.decodedhostdesc, strPersonalKey);
                                if (App.strProductname == "RPC" || App.strProductname == "RD")
                                {
                                    UpdateHostKeyAtCodecJson(App.hostMacID, strPersonalKey);
                                }
                            }
                        }
                        else if (ini.Read("RememberKey", "Advanced Settings") == "1")
                        {
                            // OS-credential login: the XML entry gets the username and password
                            // with an empty key, while the codec JSON still receives
                            // strPersonalKey.
                            AddToHostDescriptionXML(App.decodedhostdesc, "", App.hostOSUser, App.hostOSPass);
                            if (App.strProductname == "RPC" || App.strProductname == "RD")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, strPersonalKey);
                            }
                        }

                        bReturn = true;
                        break;
                    }
                    else if (PID_Ack == PK_CANCELLED)
                    {
                        // preverror 2 matches neither prompt branch, so an earlier iteration just
                        // resends the current App.hostkey; only the last iteration clears stored
                        // data and ends.
                        preverror = PK_CANCELLED;
                        if (i == AUTH_LIMIT - 1)
                        {
                            AddToHostDescriptionXML(App.decodedhostdesc, "");
                            if (App.strProductname == "RPC" || App.strProductname == "RD")
                            {
                                UpdateHostKeyAtCodecJson(App.hostMacID, "");
                            }
                            SendAuthExitCommand();
                            App.AuthFailed = true;
                            RPCFTLog.WriteLogFile("HostKey Mismatch");
                            UpdateMultipleTransferLogsUI("Enter a valid personal key/Personal key provided is invalid");
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_InvalidPersonalKey, 0, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                                System.Windows.Application.Current.Shutdown();
                                Process.GetCurrentProcess().Kill();
                            });
                            bReturn = false;
                        }
                    }
                    else if (PID_Ack == OSCRED_MISMATCH)
                    {
                        // The host rejected the OS username or password. The flag is set to "1",
                        // all stored credentials for the host are cleared, and the failure counts
                        // toward the block.
                        preverror = OSCRED_MISMATCH;
                        RPCFTLog.WriteLogFile("OSCred mismatch");
                        ini.Write("FTOSCred Valid", "1", App.hostMacID);
                        AddToHostDescriptionXML(App.decodedhostdesc, "", "", "");
                        if (App.strProductname == "RPC" || App.strProductname == "RD")
                        {
                            UpdateHostKeyAtCodecJson(App.hostMacID, "");
                        }
                        SetRetryCount();
                        // With AUTH_LIMIT 1 this never holds, so a single-attempt host always goes
                        // on to the password prompt below instead of closing.
                        if (i == AUTH_LIMIT - 1 && AUTH_LIMIT != 1)
                        {
                            RPCFTLog.WriteLogFile("OSCred Mismatch closing the application");
                            UpdateMultipleTransferLogsUI("Enter a valid username or password/ Username or password is invalid");
                            string strMessage = GetRetryMessage();
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                CommonUtilityFunctions.ShowMsgBox(this, strMessage, 6, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                                System.Windows.Application.Current.Shutdown();
                                Process.GetCurrentProcess().Kill();
                            });
                            return false;
                        }

                        var AuthType = ConnectionAuthentication.None;
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            // The "IUOPassword" message asks for credentials again; the call is
                            // synchronous, so App credential fields are current afterwards.
                            cancel = LuanchFTHostAuthentication("IUOPassword", ref AuthType);
                        }));

                        // As after a key mismatch, entered OS credentials end this attempt with an
                        // exit command and start a fresh connection instead of resending here.
                        if (!string.IsNullOrEmpty(App.hostOSUser) && !string.IsNullOrEmpty(App.hostOSPass))
                        {
                            App.AuthFailed = true;
                            SendAuthExitCommand();
                            if (!bReconnection)
                            {
                                StartConnection(false);
                            }
                            else
                            {
                                Thread reconnecteAuth = new Thread(InitiateReconnectionAuthFailure);
                                reconnecteAuth.SetApartmentState(ApartmentState.STA);
                                reconnecteAuth.Start();
                            }
                            return false;
                        }

                    }
                    else if (PID_Ack == TOO_MANY_ATTEMPTS_CLOSE)
                    {
                        // The host asks the viewer to close: a too-many-attempts message is shown,
                        // then the process ends.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_TooManyAttempts_FT, 1, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                            System.Windows.Application.Current.Shutdown();
                            Process.GetCurrentProcess().Kill();
                        });
                    }
                    else
                    {
                        // Nothing changes here, so the loop moves on and the next iteration
                        // resends with preverror unchanged.
                        RPCFTLog.WriteLogFile("Unknown acknowledgement for Personal Key autentication");
                    }
                }
                else
                {
                    // Cancelled flow: the host is told to exit before the process is shut down;
                    // the break ensures nothing else is sent.
                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("User cancelled");
                    SendAuthExitCommand();
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                    {
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    });
                    bReturn = false;
                    break;
                }
            }
            // bReturn starts true and is set false only by the failure branches. Finishing the
            // loop without a break returns its last value.
            return bReturn;
        }

        /// <summary>
        /// Builds the closing message from the block stored for this host. Example: 240 seconds
        /// gives "4 minutes", 150 gives 2 (integer division), 90 gives the single-minute text, and
        /// 30 gives "30 seconds".
        /// </summary>
        public string GetRetryMessage()
        {
            int inTime = 0;
            // inTime is 0 unless a block is still active; then it holds the stored block length in
            // seconds, not the time left.
            IsBlockTimeExpired(ref inTime);
            if (inTime >= 120)  //check if more than or equal to 2 mins
            {
                int inMin = inTime / 60;    //calculate number of minutes
                return string.Format("{0} {1} {2}.\n{3}", Properties.strings.Text_TooManyAttempts_FT, inMin,
                                           Properties.strings.Text_Minutes, Properties.strings.Text_FTClosing);
            }
            else if (inTime >= 60) //if time is a min
            {
                return Properties.strings.Text_TooManyAttempts_FT + " " + Properties.strings.Text_Minute + ".\n" + Properties.strings.Text_FTClosing;
            }
            else //less than a minute
            {
                return string.Format("{0} {1} {2}.\n{3}", Properties.strings.Text_TooManyAttempts_FT, inTime,
                                        Properties.strings.String_Seconds, Properties.strings.Text_FTClosing);
            }
        }

        /// <summary>
        /// Sends the same one-byte command as a key send, then "EXIT" framed as a 4-byte length (4)
        /// and 4 UTF-8 bytes, so the host ends its authentication wait.
        /// </summary>
        private void SendAuthExitCommand()
        {
            //Send Command for Authentication
            byte[] command = new byte[1];
            command[0] = 222;
            SocketCommunication.GetInstance.Send(command, 1);

            //Exit when wrong PK is entered
            string exit = "EXIT";
            byte[] Dataexit = Encoding.UTF8.GetBytes(exit);
            int Data_Size = Dataexit.Length;
            byte[] dataToBeSend = BitConverter.GetBytes(Data_Size);

            SocketCommunication.GetInstance.Send(dataToBeSend, 4);//FT Client sends the data size
            SocketCommunication.GetInstance.Send(Dataexit, Data_Size);//FT Client sends the data
        }
        /// <summary>
        /// Returns true when there is no block, the stored values are unusable or the block has
        /// passed. It returns false only while a block is active, with iTimeRemaining set to the
        /// full stored block length. Any exception is logged and counted as expired.
        /// </summary>
        private bool IsBlockTimeExpired(ref int iTimeRemaining)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string strBlockTime = ini.Read("BlockTime", App.hostMacID);
                string strStartTime = ini.Read("StartTime", App.hostMacID);
                iTimeRemaining = 0;

                // An empty or "0" block time, or a missing start time, means no block was stored.
                if (string.IsNullOrEmpty(strBlockTime) || strBlockTime == "0" || string.IsNullOrEmpty(strStartTime))
                {
                    return true;
                }

                int blockTime;
                if (!int.TryParse(strBlockTime, out blockTime) || blockTime <= 0)
                {
                    return true;
                }

                DateTime startTime;
                // The format matches the one SetRetryCount writes. The text is read as UTC and the
                // expiry is compared with DateTime.Now.
                if (!DateTime.TryParseExact(strStartTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture,
                                           System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out startTime))
                {
                    return true; // Cannot parse start time
                }

                // Example: a start of 10:00:00 with a stored 120 gives an expiry of 10:02:00.
                DateTime blockExpiryTime = startTime.AddSeconds(blockTime);
                
                if (DateTime.Now >= blockExpiryTime)
                {
                    return true;
                }
                
                iTimeRemaining = blockTime;
                return false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("CoreViewer Pipe Message : E @ IsBlockExpired : " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Increments the persistent failure count for this host and returns it. Every third
        /// failure stores a block of 120 seconds times count/3: 3 gives 120, 6 gives 240 and 9
        /// gives 360, together with the current time as StartTime.
        /// </summary>
        private int SetRetryCount()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string strImproperAttemptCount = ini.Read("FTRetryCount", App.hostMacID);
            int intImproperAttemptCount;
            // Missing or non-numeric text counts as zero failures, so the first failure stores 1.
            if (string.IsNullOrEmpty(strImproperAttemptCount) || !int.TryParse(strImproperAttemptCount, out intImproperAttemptCount))
            {
                intImproperAttemptCount = 0;
            }
            intImproperAttemptCount++;

            RPCFTLog.WriteLogFile(string.Format("Retry count = {0}", intImproperAttemptCount));
            // The positive check excludes zero, which happens only when the stored value was -1
            // before the increment.
            if (intImproperAttemptCount % 3 == 0 && intImproperAttemptCount > 0)
            {
                int intBlockSeconds = 120 * (intImproperAttemptCount / 3);
                ini.Write("FTRetryCount", intImproperAttemptCount.ToString(), App.hostMacID);
                ini.Write("BlockTime", intBlockSeconds.ToString(), App.hostMacID);
                // Written with DateTime.Now in yyyyMMddHHmmss form, which IsBlockTimeExpired
                // parses back.
                ini.Write("StartTime", DateTime.Now.ToString("yyyyMMddHHmmss"), App.hostMacID);
                RPCFTLog.WriteLogFile(string.Format("Retry count = {0} Time = {1}", intImproperAttemptCount, DateTime.Now.ToString("yyyyMMddHHmmss")));
            }
            else
            {
                ini.Write("FTRetryCount", intImproperAttemptCount.ToString(), App.hostMacID);
            }
            return intImproperAttemptCount;
        }
        /// <summary>
        /// Reads this host's AuthType from the ini file and parses it case-insensitively.
        /// Enum.TryParse also accepts numeric strings. A missing value or text that does not parse
        /// gives None; the invalid case is written to the console, not the log file.
        /// </summary>
        public ConnectionAuthentication GetConnectionAuthenticationType()
        {
            IniFile iniFile = new IniFile("RPCSettings.ini");
            string authValue = iniFile.Read("AuthType", App.hostMacID);
            if (string.IsNullOrEmpty(authValue))
            {
                RPCFTLog.WriteLogFile("Authtype key is missing or empty in INI file. Defaulting to None.");
                return ConnectionAuthentication.None;
            }
            if (Enum.TryParse(authValue, true, out ConnectionAuthentication connectionType))
            {
                return connectionType;
            }
            Console.WriteLine("Invalid authtype '" + authValue + "' in INI file. Defaulting to None.");
            return ConnectionAuthentication.None;
        }
        /// <summary>
        /// Shows the credential dialog for the configured authentication type and copies what the
        /// user enters into App.hostkey, hostOSUser and hostOSPass. With AuthType None no dialog is
        /// shown and nothing changes. Cancelling ends the process, and the method returns true
        /// whenever it returns.
        /// </summary>
        public bool LuanchFTHostAuthentication(string strErrorMsg, ref ConnectionAuthentication AuthType)
        {
            AuthType = GetConnectionAuthenticationType();
            IniFile ini = new IniFile("RPCSettings.ini");
            if (AuthType != ConnectionAuthentication.None)
            {
                FTHostAuthentication win = new FTHostAuthentication(AuthType, strErrorMsg);
                // While the modal dialog is open, the main window is dimmed and stops taking
                // input. A minimized owner gets a screen-centred dialog, since centring on it
                // would not be visible.
                if (this == null)
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                else if (WindowState == System.Windows.WindowState.Minimized)
                {
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    win.Owner = this;
                    Opacity = 0.7;
                    IsHitTestVisible = false;
                }
                else
                {
                    win.Owner = this;
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    Opacity = 0.7;
                    IsHitTestVisible = false;
                }
                win.ShowInTaskbar = false;
                win.txtHostAuthenticationTitle.Text = App.hostdesc;
                Dictionary<string, string> dictHostDescPair = new Dictionary<string, string>();
                // The remember-me map is keyed by host description. "1" pre-ticks the box, other
                // non-empty values untick it, and a missing entry leaves the dialog's own default.
                ReadHostDescRMXML(out dictHostDescPair);
                string strRMKEY = string.Empty;
                if (dictHostDescPair.Count > 0)
                {
                    dictHostDescPair.TryGetValue(App.hostdesc, out strRMKEY);
                    RPCFTLog.WriteLogFile("hostdesc = " + App.hostdesc + " RMKEY = " + strRMKEY);
                    if (!string.IsNullOrEmpty(strRMKEY))
                    {
                        if (strRMKEY == "1")
                        {
                            win.bIsRememberMeTicked = true;
                        }
                        else
                        {
                            win.bIsRememberMeTicked = false;
                        }
                    }
                }

                // GetValueOrDefault turns a null result into false, so it takes the cancel path.
                if (win.ShowDialog().GetValueOrDefault())
                {
                    App.hostkey = win.HostAuthenticationCredentials.HostPersonalKeyEntered;
                    App.hostOSUser = win.HostAuthenticationCredentials.HostProfileUsernameEntered;
                    App.hostOSPass = win.HostAuthenticationCredentials.HostProfilePasswordEntered;
                    AuthType = win.AuthenticationType;
                    RPCFTLog.WriteLogFile(string.Format("host key {0} OS USer {1} OS password {2} Auth type {3}", "****", App.hostOSUser, "****", AuthType));
                    if (string.IsNullOrEmpty(App.hostkey))
                    {
                        // An empty key becomes "0000", the value HostKeyAuthentication checks
                        // against the ispkdefault ini setting.
                        App.hostkey = "0000";
                    }

                    Opacity = 1;
                    IsHitTestVisible = true;

                    // The global RememberKey flag read by HostKeyAuthentication after a match is
                    // set here, along with a per-host entry that pre-ticks the box next time.
                    ini.Write("RememberKey", win.bIsRememberMeTicked ? "1" : "0", "Advanced Settings");
                    if (win.bIsRememberMeTicked)
                    {
                        AddToHostDescriptionRMXML(App.hostdesc, "1");
                    }
                    else
                    {
                        AddToHostDescriptionRMXML(App.hostdesc, "0");
                    }
                    RPCFTLog.WriteLogFile("hostKey = **** Username = " + App.hostOSUser + " Paswword = ****");
                }
                else
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                    {
                        // The window's opacity is not restored on this path because the process
                        // ends right after.
                        System.Windows.Application.Current.Shutdown();
                        Process.GetCurrentProcess().Kill();
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the key prompt and returns the entered key. On cancel it returns an empty string
        /// with exit set to true. The main window is dimmed during the dialog and restored
        /// afterwards on both outcomes.
        /// </summary>
        public string EnterHostKey(string HostDesc, string error, ref bool exit)
        {
            exit = false;
            string key = string.Empty;
            PromptForHostKey win = new PromptForHostKey(HostDesc, error, this);
            if (this == null)
                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            else if (WindowState == System.Windows.WindowState.Minimized)
            {
                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                win.Owner = this;
                Opacity = 0.7;
                IsHitTestVisible = false;
            }
            else
            {
                win.Owner = this;
                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                Opacity = 0.7;
                IsHitTestVisible = false;
            }
            win.ShowInTaskbar = false;

            if (win.ShowDialog().Value)
            {
                key = win.NewHostKey;
            }
            else
            {
                exit = true;
            }

            if (this != null)
            {
                Opacity = 1;
                IsHitTestVisible = true;
            }
            return key;
        }

        public void commandforallowdeny()
        {
            byte[] Data = new byte[4];
            // Reads the remote user's 4-byte decision from the socket; this blocks until it
            // arrives.
            SocketCommunication.GetInstance.Receive(ref Data, 4);
            // 0 means allowed; any other value is treated as a refusal.
            if (BitConverter.ToInt32(Data, 0) == 0)
            {
                // IsAllowedUser is set inside a synchronous Invoke, so HostKeyAuthentication sees
                // the value as soon as this method returns.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                {
                    if (App.ViewerModule == ModuleType.CommandLine)
                    {
                        this.CmdConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;

                    }
                    else if (App.ViewerModule == ModuleType.HelpDesk)
                    {
                        this.ConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    NormalFT.Opacity = 1;
                    FTGrid.Opacity = 1;
                    IsAllowedUser = true;
                });
            }
            else
            {
                RPCFTLog.WriteLogFile("Deny");
                IsAllowedUser = false;
            }
        }

        /// <summary>
        /// Rewrites the current viewer user's host list in HostDescriptions.xml, setting this
        /// host's personal key (encrypted) or clearing it when Password is empty. Other hosts'
        /// stored keys or OS credentials are carried over. The collected lines go to
        /// WriteHostDescriptionsXML.
        /// </summary>
        public void AddToHostDescriptionXML(string HostDes, string Password)
        {
            // For the RemoteDesktop product type, entries are keyed by MAC id instead of the host
            // description.
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                HostDes = App.hostMacID;
            string strHostDescription = HostDes;
            // The lock keeps each read-modify-write of the XML file in one thread at a time within
            // this process.
            lock (_lockXMLObject)
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                List<String> hostLines = new List<string>();
                try
                {
                    System.Xml.XmlDocument objXmld = new System.Xml.XmlDocument();
                    if (System.IO.File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        objXmld.Load(App.dataPath + "HostDescriptions.xml");
                        // The root element is named after the product. The user element is the
                        // Base64 of the viewer email's UTF-8 bytes, passed through
                        // XmlConvert.EncodeName because Base64 '+', '/' and '=' are not valid in
                        // XML names.
                        System.Xml.XmlNodeList objNodes = objXmld.SelectNodes("/" + ProductInfo.Name);
                        System.Xml.XmlNode objViewerNode = objNodes[0];

                        string Email = App.ViewerEmailAddress;
                        string EmailBase64 = System.Convert.ToBase64String(UnicodeEncoding.UTF8.GetBytes(Email));
                        EmailBase64 = System.Xml.XmlConvert.EncodeName(EmailBase64);

                        System.Xml.XmlNode objXmlUserNode = objViewerNode.SelectSingleNode(EmailBase64);

                        bool found = false;
                        if (objXmlUserNode != null && objXmlUserNode.HasChildNodes)
                        {
                            foreach (System.Xml.XmlNode objChildNode in objXmlUserNode.ChildNodes)
                            {
                                // Entries with fewer than two attributes are skipped and therefore
                                // dropped from the rewritten list.
                                if (objChildNode.Attributes.Count >= 2)
                                {
                                    string data = string.Empty;
                                    // The current host gets a fresh line with the new key, or an
                                    // empty key. Any existing Windows user and password attributes
                                    // are appended, giving "host|key|user|pass".
                                    if (HostDes == objChildNode.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            // The key is converted by ConvertToBase64ForPK and
                                            // then encrypted, so the file never holds the entered
                                            // text directly.
                                            string pkPasswordEncrypted = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                            data = HostDes.Trim() + "|" + pkPasswordEncrypted;
                                        }
                                        else
                                        {
                                            string emptyhostkey = string.Empty;
                                            data = HostDes.Trim() + "|" + emptyhostkey;
                                        }
                                        var winUser = objChildNode.Attributes.GetNamedItem("Hostwinuser");
                                        if (winUser != null)
                                        {
                                            data += "|" + winUser.Value.Trim() + "|" + objChildNode.Attributes.GetNamedItem("Hostwinpass")?.Value.Trim();
                                        }

                                        found = true;
                                    }
                                    else if (objChildNode.Attributes.Count == 3 && !string.IsNullOrEmpty(objChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim())) //computer name + personal key
                                    {
                                        data = objChildNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + objChildNode.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                    }
                                    else if (objChildNode.Attributes.Count > 3) //computer name + username + password
                                    {
                                        if (!string.IsNullOrEmpty(objChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) ||
                                            !string.IsNullOrEmpty(objChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                        {
                                            data = objChildNode.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" +
                                                    objChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" +
                                                    objChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                        }
                                    }

                                    // A line stays empty, and is dropped, for other hosts whose
                                    // stored key and credentials are all empty.
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        hostLines.Add(data);
                                    }
                                }
                            }
                        }

                        // When the current host had no entry, one is appended, so the list always
                        // ends up containing it.
                        if (!found)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                string pkPasswordEncrypted = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                hostLines.Add(HostDes.Trim() + "|" + pkPasswordEncrypted);
                            }
                            else
                            {
                                 string emptyhostkey = string.Empty;
                                hostLines.Add(HostDes.Trim() + "|" + emptyhostkey);
                            }
                        }
                    }
                    else
                    {
                        // With no file yet, the list holds only this host's line.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            string pkPasswordEncrypted = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                            hostLines.Add(HostDes.Trim() + "|" + pkPasswordEncrypted);
                        }
                        else
                        {
                            string emptyhostkey = string.Empty;
                            hostLines.Add(HostDes.Trim() + "|" + emptyhostkey);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a failure while reading, the write below still runs with whatever
                    // lines were collected up to that point.
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 1:  " + ex.Message.ToString() + " ]");
                }
                try
                {
                    // "modifyUser" and the host description, which is the MAC id for
                    // RemoteDesktop, go to the writer along with the rebuilt lines.
                    WriteHostDescriptionsXML(hostLines, "modifyUser", strHostDescription);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 2:  " + ex.Message.ToString() + " ]");
                }
            }
        }
    }
}
