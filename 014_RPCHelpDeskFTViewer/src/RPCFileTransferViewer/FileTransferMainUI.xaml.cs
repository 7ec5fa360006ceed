/*
 * Runs the command-line side of a remote session over the shared SocketCommunication instance.
 * AdminCredAuthentication sends a credential request and the length-prefixed host key, then reads
 * a 4-byte reply that leads to success, waiting for the remote user's approval, a new credential
 * prompt or ending the process. ReceiveDataFromWebSocketHostForCommandLineViewer then loops on
 * one-byte message types: it reads length-prefixed UTF-8 output, queues it and releases a
 * semaphore for a separate writer thread, and tears down the socket on close messages. WriteOutput
 * appends text under lockObj to a StringBuilder and to logBuffer and clears bIsSynced. A
 * DispatcherTimer starts a BackgroundWorker that copies the buffer into the bound LogText
 * property. Typed commands and Ctrl+C leave as frames made of a type byte, a 4-byte length and a
 * UTF-8 body.
 */
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Ninja.WebSockets;
using ObbeZa.Properties;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region Credential Authentication
        /// <summary>
        /// Sends RPC_CREDENTIAL and the host key, then branches on the single int reply. It returns
        /// true on reply 0, on approval in the permission flow, and on any reply outside the listed
        /// codes. It returns false on the cancel, resend and OS-credential paths. Several branches
        /// close the application from the UI thread. The reconnection flag decides whether a
        /// credential retry restarts through StartConnection(false) or through a new STA thread
        /// that runs InitiateReconnectionAuthFailure.
        /// </summary>
        private bool AdminCredAuthentication(bool reconnection = false)
        {
            IniFile IniFile = new IniFile("RPCSettings.ini");
            bool bCancel = false;
            // Limit for App.iAuthRetry: once the OS-credential failure count reaches 3, the host
            // MAC is marked blocked in the INI file and the application exits.
            int RETRYCREDENTIAL = 3;

            // Reply codes the host can send. Any other value falls through every branch to the
            // final return true.
            int INVALIDCREDENTIALS = 0, USRCANCELLED = 1, RESENDCREDENTIALS = 2, OSCREDENTIAL = 3, USRDENIED = 4, USRPERMISSIONDENIED = 5, ACKTIMEOUTCREDENTIAL = 6;
            int returnValue = 0;
            string allowdenydata = string.Empty;

            // The host must read the frames in the order they are sent here: the type byte, a
            // 4-byte key length, then the key bytes.
            byte[] authenticationInfo = new byte[1] { (byte)MessageInfo.RPC_CREDENTIAL };
            string hostKey = App.hostkey;
            SocketCommunication.GetInstance.Send(authenticationInfo, 1, 0);
            // App.hostkey itself is replaced with its Base64 form, so later readers of App.hostkey
            // see the encoded key. This happens only when the version check is non-negative and
            // the key contains special characters.
            if (VersionCheckForUnicodeSupport() >= 0)
            {
                if (IsSpecialCharacterForPK(App.hostkey))
                {
                    App.hostkey = ConvertToBase64(App.hostkey);
                }

            }
            // The length prefix counts UTF-8 bytes, not characters: a 3-character key with one
            // euro sign is sent as length 5.
            byte[] hostKeybytes = Encoding.UTF8.GetBytes(App.hostkey);
            int hostKeybytesLength = hostKeybytes.Length;
            byte[] hostKeybytesLen = BitConverter.GetBytes(hostKeybytesLength);
            SocketCommunication.GetInstance.Send(hostKeybytesLen, 4, 0);
            SocketCommunication.GetInstance.Send(hostKeybytes, hostKeybytesLength, 0);
            byte[] readBuffer = new byte[4];
            // The reply is four bytes turned into an int by BitConverter in platform byte order.
            // Its value picks one of the branches below.
            SocketCommunication.GetInstance.Receive(ref readBuffer, 4, 0, 0);
            int iNoOfBytes = BitConverter.ToInt32(readBuffer, 0);
            RPCFTLog.WriteLogFile("Cred ACk : " + iNoOfBytes.ToString());
            // On a denied reply, the saved host description entry is cleared, and so is the stored
            // host key for the two product names checked. The user then sees the block message and
            // the process ends.
            if (iNoOfBytes == USRDENIED)
            {
                AddToHostDescriptionXML(App.decodedhostdesc, "");

                if (App.strProductname == "RPC" || App.strProductname == "RD")
                {
                    UpdateHostKeyAtCodecJson(App.hostMacID, "");
                }
                UpdateMultipleTransferLogsUI(Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {

                    // Shutdown is followed by Kill so the process ends at once, including any
                    // threads that Shutdown alone would leave running.
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_RemoteconnectiontothiscomputerisblockedforthiscontactorIPaddress, 1, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                    Application.Current.Shutdown();
                    Process proc = Process.GetCurrentProcess();
                    proc.Kill();
                }));


            }
            else if (iNoOfBytes == USRPERMISSIONDENIED)
            {
                // This reply means the remote user has to approve the session, so the connecting
                // panel is swapped for the request panel while waiting.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    CmdConnectingGrid.Visibility = Visibility.Collapsed;
                    ConnectingGridRequest.Visibility = Visibility.Visible;
                }));
                // This INI key holds the save-credentials choice that EnterAdminCreds writes with
                // bool.ToString(). The upper-case compare therefore matches "True".
                string strConnectionsCheck = IniFile.Read(App.hostMacID + "WinReme", "CmdUtility_Settings");
                RPCFTLog.WriteLogFile("Allow deny permission denied Check value to save = " + strConnectionsCheck);
                if (!string.IsNullOrEmpty(strConnectionsCheck) && strConnectionsCheck.ToUpper() == "TRUE")
                {
                    AddCmdHostDescToXML(App.hostOSUser, App.hostOSPass, strConnectionsCheck, App.EnteredUserName);
                    AddToHostDescriptionRMXML(App.hostdesc, "1");
                }
                else
                {
                    AddToHostDescriptionRMXML(App.hostdesc, "0");
                }
                UpdateMultipleTransferLogsUI("Waiting for the remote user to respond to the connection request");
                // IsAllowedUser is checked only after commandforallowdeny returns. Its value
                // decides between continuing and shutting down.
                commandforallowdeny();

                if (IsAllowedUser)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        ConnectingGridRequest.Visibility = Visibility.Collapsed;
                    }));
                    return true;
                }
                UpdateMultipleTransferLogsUI("The remote user has refused the connection.");
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    ConnectingGridRequest.Visibility = Visibility.Collapsed;
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_Connectionfailedheremoteuserhasrefusedtheconnection, 1, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                    Application.Current.Shutdown();
                    Process proc = Process.GetCurrentProcess();
                    proc.Kill();
                }));

            }
            else if (iNoOfBytes == USRCANCELLED)
            {
                // Both outcomes of this branch return false to the caller.
                if (returnValue == RETRYCREDENTIAL - 1 && RETRYCREDENTIAL != 1)
                {
                    AddToHostDescriptionXML(App.decodedhostdesc, "");

                    if (App.strProductname == "RPC" || App.strProductname == "RD")
                    {
                        UpdateHostKeyAtCodecJson(App.hostMacID, "");
                    }
                    // RPC_USER_CLOSE tells the host to end the session before the local message
                    // box and shutdown.
                    byte[] bytes = new byte[1];
                    bytes[0] = (byte)MessageInfo.RPC_USER_CLOSE;
                    SocketCommunication.GetInstance.Send(bytes, 1, 0);
                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("HostKey Mismatch");
                    UpdateMultipleTransferLogsUI("Enter a valid personal key/Personal key provided is invalid");
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_InvalidPersonalKey, 0, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                        Application.Current.Shutdown();
                        Process proc = Process.GetCurrentProcess();
                        proc.Kill();
                    }));
                    return false;
                }

                return false;
            }
            else if (iNoOfBytes == INVALIDCREDENTIALS)
            {
                // Reply 0 is the success path. When both OS user and password are set, they are
                // saved again if the save option is TRUE. The "1" or "0" stored by
                // AddToHostDescriptionRMXML later presets the checkbox in EnterAdminCreds.
                if (string.IsNullOrEmpty(App.hostOSUser) == false && string.IsNullOrEmpty(App.hostOSPass) == false)
                {
                    RPCFTLog.WriteLogFile("Credentials Matched");
                    string strConnectionsCheck = IniFile.Read(App.hostMacID + "WinReme", "CmdUtility_Settings");
                    if (!string.IsNullOrEmpty(strConnectionsCheck) && strConnectionsCheck.ToUpper() == "TRUE")
                    {
                        AddCmdHostDescToXML(App.hostOSUser, App.hostOSPass, strConnectionsCheck, App.EnteredUserName);
                        AddToHostDescriptionRMXML(App.hostdesc, "1");
                    }
                    else
                    {
                        AddToHostDescriptionRMXML(App.hostdesc, "0");
                    }
                }
                // Resetting the retry counter means a later failure counts from 1 of 3 again.
                App.AuthFailed = false;
                App.iAuthRetry = 0;
                return true;
            }
            else if (iNoOfBytes == RESENDCREDENTIALS)
            {
                // Both outcomes of this branch return false. The inner path also sends a close
                // message and exits the process.
                if (returnValue == RETRYCREDENTIAL - 1)
                {
                    AddToHostDescriptionXML(App.decodedhostdesc, "");

                    if (App.strProductname == "RPC" || App.strProductname == "RD")
                    {
                        UpdateHostKeyAtCodecJson(App.hostMacID, "");
                    }
                    byte[] bytes = new byte[1];
                    bytes[0] = (byte)MessageInfo.RPC_USER_CLOSE;
                    SocketCommunication.GetInstance.Send(bytes, 1, 0);
                    App.AuthFailed = true;
                    RPCFTLog.WriteLogFile("HostKey Mismatch");

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_InvalidPersonalKey, 0, string.Format(Properties.strings.RemotePCHeader, ProductInfo.Name));
                        Application.Current.Shutdown();
                        Process proc = Process.GetCurrentProcess();
                        proc.Kill();
                    }));
                    return false;
                }
                return false;
            }
            else if (iNoOfBytes == OSCREDENTIAL || iNoOfBytes == ACKTIMEOUTCREDENTIAL)
            {
                // An OS-credential mismatch and an ack timeout both count toward the limit. For
                // example, the third such reply raises iAuthRetry to 3, which meets
                // RETRYCREDENTIAL and triggers the block.
                App.iAuthRetry++;
                RPCFTLog.WriteLogFile("Sending user close");
                byte[] bytes = new byte[1];
                bytes[0] = (byte)MessageInfo.RPC_USER_CLOSE;
                SocketCommunication.GetInstance.Send(bytes, 1, 0);
                // The one-second pause comes after RPC_USER_CLOSE is sent and before the next
                // attempt starts.
                System.Threading.Thread.Sleep(1000);
                App.AuthFailed = true;
                RPCFTLog.WriteLogFile("OSCred Mismatch");

                if (App.iAuthRetry >= RETRYCREDENTIAL)
                {
                    // The block time is written to the key hostMacID + "Blocked." in
                    // dd:MM:yyyy:HH:mm:ss form.
                    RPCFTLog.WriteLogFile("User entered invalid creds for more than 3 times");
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        WriteOutput("\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + Properties.strings.Text_TooManyAttempts, Colors.White);
                        WriteOutput("\r\n[" + DateTime.Now.ToString("HH:mm") + "]: " + Properties.strings.Text_Closing, Colors.White);
                        CmdConnectingGrid.Visibility = Visibility.Collapsed;
                        IniFile.Write(App.hostMacID + "Blocked.", DateTime.Now.ToString("dd:MM:yyyy:HH:mm:ss"), "CmdUtility_Settings");
                    }));

                    // This wait runs on the calling thread, so the two console messages stay
                    // visible for five seconds before the dispatcher shuts the application down.
                    System.Threading.Thread.Sleep(5000);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {
                        Application.Current.Shutdown();
                        Process proc = Process.GetCurrentProcess();
                        proc.Kill();
                    }));
                }
                // Ask User To enter the valid Cred

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {

                    // The credential dialog is modal, so it runs on the UI thread through a
                    // synchronous Invoke. bCancel is captured by the lambda and set through the
                    // ref parameter.
                    EnterAdminCreds(App.hostdesc, Properties.strings.Text_EnterValidCredentials, ref bCancel);
                    if (bCancel == true)
                    {
                        RPCFTLog.WriteLogFile("User cancelled");
                        Application.Current.Shutdown();
                        Process proc = Process.GetCurrentProcess();
                        proc.Kill();
                    }
                }));
                // A first connection restarts directly. A reconnection instead starts an STA
                // thread, which waits a second and then calls InitiateReconnection.
                if (!reconnection)
                {
                    StartConnection(false);
                }
                else
                {
                    Thread CloseSocketAfterCredFailreconn = new Thread(InitiateReconnectionAuthFailure);
                    CloseSocketAfterCredFailreconn.SetApartmentState(ApartmentState.STA);
                    CloseSocketAfterCredFailreconn.Start();
                }
                // This returns false even though a new attempt has already been started.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits one second, then hands off to InitiateReconnection with the "Authentication"
        /// reason and a note to retry with new admin credentials.
        /// </summary>
        public void InitiateReconnectionAuthFailure()
        {
            System.Threading.Thread.Sleep(1000);
            InitiateReconnection("Authentication", 0, "Retry with new admin credentials");
        }
        #endregion

        /// <summary>
        /// Reads host messages until a close message sets webSock to null. It starts the writer
        /// thread that drains responseQue. A SocketException starts reconnection unless a close
        /// message has already set bCmdForExit.
        /// </summary>
        private void ReceiveDataFromWebSocketHostForCommandLineViewer()
        {

            RPCFTLog.WriteLogFile("WEBSOCK: Receive Data: Start");
            try
            {
                // Any earlier writer thread is aborted first, so only one consumer waits on the
                // semaphore.
                if (WriteOutputThread != null && WriteOutputThread.IsAlive)
                {
                    WriteOutputThread.Abort();
                }

                bRunWriteOutputThread = true;
                // WriteOutputToConsole is the consumer. Each item enqueued below is paired with
                // exactly one semaphore release.
                WriteOutputThread = new System.Threading.Thread(new System.Threading.ThreadStart(WriteOutputToConsole));
                if (WriteOutputThread != null)
                {
                    WriteOutputThread.Start();
                }

                // A fresh queue is created for every run of this loop.
                responseQue = new ConcurrentQueue<string>();
                while (webSock != null)
                {
                    if (webSock.isConnected)
                    {
                        RPCFTLog.WriteLogFile("WEBSOCK: Ready to Receive Data");

                        byte[] tempbuffer = new byte[1];
                        // Each host message starts with one type byte. The payload that follows,
                        // if any, depends on that type.
                        SocketCommunication.GetInstance.Receive(ref tempbuffer, 1, -1, 0);

                        RPCFTLog.WriteLogFile("message type from server : " + tempbuffer[0]);

                        // App.objLock is held while the whole payload is read and handled. Other
                        // code taking the same lock therefore cannot run in the middle of a
                        // message.
                        lock (App.objLock)
                        {
                            switch (tempbuffer[0])
                            {
                                case (byte)MessageInfo.COMMANDLINE_RESPONSE:
                                    {
                                        //Read the no of bytes that need to be received
                                        byte[] lenBuffer = new byte[4];
                                        SocketCommunication.GetInstance.Receive(ref lenBuffer, 4, 0, 0);
                                        int iBufferOfData = BitConverter.ToInt32(lenBuffer, 0);
                                        RPCFTLog.WriteLogFile("ResponseLen output = " + iBufferOfData);

                                        // A negative length throws here. It is caught by the
                                        // general handler below, which only logs it and ends the
                                        // loop without reconnecting.
                                        if (iBufferOfData < 0)
                                        {
                                            throw new InvalidOperationException("Invalid response length: " + iBufferOfData);
                                        }

                                        byte[] commandOutputbuffer;
                                        using (System.IO.MemoryStream responseStream = new System.IO.MemoryStream())
                                        {
                                            // Payloads are read in chunks of at most 64 KiB. For
                                            // example, 150000 bytes arrive as reads of 65536,
                                            // 65536 and 18928. A length of 0 skips the loop and
                                            // yields an empty string.
                                            byte[] chunkBuffer = new byte[Math.Min(iBufferOfData, 65536)];
                                            int remaining = iBufferOfData;
                                            while (remaining > 0)
                                            {
                                                int toRead = Math.Min(remaining, chunkBuffer.Length);
                                                SocketCommunication.GetInstance.Receive(ref chunkBuffer, toRead, 0, 0);
                                                responseStream.Write(chunkBuffer, 0, toRead);
                                                remaining -= toRead;
                                            }
                                            commandOutputbuffer = responseStream.ToArray();
                                        }
                                        // Decoding runs only after the full payload is collected,
                                        // so a multi-byte UTF-8 character split across chunk
                                        // boundaries still decodes correctly.
                                        string response = Encoding.UTF8.GetString(commandOutputbuffer, 0, commandOutputbuffer.Length);
                                        // When the writer thread is not alive, the output is
                                        // dropped instead of queued. This keeps the semaphore
                                        // count equal to the queue length.
                                        if (WriteOutputThread != null && WriteOutputThread.IsAlive)
                                        {
                                            responseQue.Enqueue(response);
                                            semaphore.Release(1);
                                        }

                                    }
                                    break;
                                
                                // Each close message sets bCmdForExit before dropping the socket,
                                // so a SocketException raised afterwards does not trigger
                                // reconnection. Setting webSock to null ends the while loop.
                                case (byte)MessageInfo.REMOTE_ADMIN_CMD_UTLITY_USER_CLOSED:
                                    {
                                        bCmdForExit = true;
                                        webSock.CloseConnection();
                                        webSock = null;
                                        System.Threading.Thread.Sleep(1000);
                                        UpdateCMDUIOnConnectionLost(Properties.strings.Text_ConnectionTerminated);
                                        UpdateSessionEndTime();
                                    }
                                    break;

                                // This case and the two that follow differ from the previous one
                                // only in the message shown: session ended instead of connection
                                // terminated.
                                case (byte)MessageInfo.COMMANDLINE_USER_EXITED_SUCCESSFULLY:
                                    {
                                        bCmdForExit = true;
                                        webSock.CloseConnection();
                                        webSock = null;
                                        System.Threading.Thread.Sleep(1000);
                                        UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                        UpdateSessionEndTime();
                                    }
                                    break;

                                case (byte)MessageInfo.RPC_USER_CLOSE:
                                    {
                                        bCmdForExit = true;
                                        webSock.CloseConnection();
                                        webSock = null;
                                        System.Threading.Thread.Sleep(1000);
                                        UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                        UpdateSessionEndTime();
                                    }
                                    break;
                                case (byte)MessageInfo.RPC_SINGLE_CONN_BLOCK:
                                    {
                                        bCmdForExit = true;
                                        webSock.CloseConnection();
                                        webSock = null;
                                        System.Threading.Thread.Sleep(1000);
                                        UpdateCMDUIOnConnectionLost(Properties.strings.Text_SessionEnded);
                                        UpdateSessionEndTime();
                                    }
                                    break;
                                case (byte)MessageInfo.RECEIVE_RESPONSE_CMD_UTLITY:
                                    // This reply only sets App.bDummyThreadResponse. Nothing is
                                    // written to the console.
                                    App.bDummyThreadResponse = true;

                                    break;

                                case (byte)MessageInfo.RPC_CMD_UTLITY_PROMPT:
                                    {
                                        // The prompt is built locally from the host description. A
                                        // host described as HOST shows "\r\nHOST $ ".
                                        string  Prompt = "\r\n" + App.hostdesc + " $ ";
                                        if (WriteOutputThread != null && WriteOutputThread.IsAlive)
                                        {
                                            responseQue.Enqueue(Prompt);
                                            semaphore.Release(1);
                                        }
                                        break;
                                    }
                                case (byte)MessageInfo.RPC_MAC_FDA_PERMISSION_FAILED:
                                    {
                                        // Invoke is synchronous, so this loop stays blocked, still
                                        // holding App.objLock, until the message box is closed.
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_MacFDAPremissionFailed, 1, Properties.strings.RemotePCHeader);
                                        }));
                                    }
                                    break;

                                default:
                                    RPCFTLog.WriteLogFile("Unknown message type from server : " + tempbuffer[0]);
                                    break;
                            }
                        }
                    }
                }

            }

            catch (SocketException ex)
            {
                RPCFTLog.WriteLogFile("E @ ReceiveDataFromWebSocketHostForCommandLineViewer: " + ex.ToString());
                // Reconnection starts only when the session was not closed on purpose by one of
                // the close messages above.
                if (!bCmdForExit)
                {
                    UpdateCMDUIOnDisconnection();
                    InitiateReconnection("ReceiveDataFromWebSocketHostForCommandLineViewer", 0, ex.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any other error, including an invalid length, is only logged, and the receive
                // loop ends.
                RPCFTLog.WriteLogFile(String.Format("WEBSOCK: Error receiving data: {0}", ex));
            }
        }

        /// <summary>
        /// Fills App.hostOSUser, App.hostOSPass and App.EnteredUserName from saved data or from a
        /// modal dialog. When saved credentials exist and no error text is given, it returns
        /// without showing the dialog. exit becomes true only when the dialog is dismissed without
        /// confirming.
        /// </summary>
        public void EnterAdminCreds(string HostDesc, string error, ref bool exit)
        {
            IniFile IniFile = new IniFile("RPCSettings.ini");
            string strOSUser = string.Empty;
            string strOSPass = string.Empty;
            exit = false;

            string decodehostdesc = string.Empty;

            bool bCredentialsPresent = false;

            string savedUserName = string.Empty;
            string savedPassword = string.Empty;

            string savedDomain = string.Empty;
            string EnteredUserName = string.Empty;
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                // For the RemoteDesktop product type, saved entries are looked up by the host MAC
                // ID instead of the description.
                HostDesc = App.hostMacID;
            }
            bool bAlways = false;
            AdminCredAuthentication EnterCredWindow = new AdminCredAuthentication();
            var dict = new Dictionary<string, string>();
            // The dictionary maps a host key to "1" or "0" as written by
            // AddToHostDescriptionRMXML. A missing or empty entry defaults the save checkbox to
            // checked.
            ReadHostDescRMXML(out dict);
            string remoteCheck = string.Empty;
            if (dict.Count > 0)
            {
                dict.TryGetValue(HostDesc, out remoteCheck);
                if (!string.IsNullOrEmpty(remoteCheck))
                {
                    if (remoteCheck == "1")
                    {
                        EnterCredWindow.SaveCredentials_CheckBox.IsChecked = true;
                    }
                    else
                    {
                        EnterCredWindow.SaveCredentials_CheckBox.IsChecked = false;
                    }
                }
                else
                {
                    EnterCredWindow.SaveCredentials_CheckBox.IsChecked = true;
                }

            }

            // When a domain is saved, it is joined with a backslash: domain CORP and user admin
            // give "CORP\admin".
            bCredentialsPresent = ReadCmdHostDescFromXml(out savedUserName, out savedPassword, out savedDomain, out EnteredUserName);

            if (bCredentialsPresent)
            {
                if (string.IsNullOrEmpty(savedDomain) == false)
                {
                    App.hostOSUser = savedDomain + "\\" + savedUserName;
                }
                else
                {
                    App.hostOSUser = savedUserName;
                }
                App.hostOSPass = savedPassword;
                App.EnteredUserName = EnteredUserName;
            }

            string ReadCheck = IniFile.Read(App.hostdesc + "ReadXML", "CmdUtility_Settings");
            RPCFTLog.WriteLogFile("Read admin creds from HostDesc = " + ReadCheck);

            // The host description XML is used as a fallback only when the INI flag hostdesc +
            // "ReadXML" is exactly "1".
            if (!bCredentialsPresent && ReadCheck == "1")
            {
                bCredentialsPresent = ReadHostDescriptionsXML(HostDesc);
            }

            // Saved credentials with no error text mean a silent return. Passing an error forces
            // the dialog even when saved credentials exist.
            if (bCredentialsPresent && string.IsNullOrEmpty(error))
            {
                return;
            }

            string strConnectionsCheck = IniFile.Read(App.hostMacID + "WinReme", "CmdUtility_Settings");
            if (!string.IsNullOrEmpty(strConnectionsCheck))
            {
                // The INI value overrides the checkbox state taken from the XML. Convert.ToBoolean
                // accepts only "True" or "False" regardless of case and throws on anything else.
                bAlways = Convert.ToBoolean(strConnectionsCheck);
                EnterCredWindow.SaveCredentials_CheckBox.IsChecked = bAlways;
            }
            else
            {
                EnterCredWindow.SaveCredentials_CheckBox.IsChecked = true;
            }
            if (this == null)
            {
                EnterCredWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (this.WindowState == WindowState.Minimized)
            {
                // The owner is dimmed and made non-clickable while the dialog is open. Both
                // changes are undone at the end of the method.
                EnterCredWindow.Owner = this;
                EnterCredWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Opacity = 0.7;
                this.IsHitTestVisible = false;
            }
            else
            {
                EnterCredWindow.Owner = this;
                EnterCredWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.7;
                this.IsHitTestVisible = false;
            }

            EnterCredWindow.ShowInTaskbar = false;
            // On a retry, the fields are cleared and the header shows the error in red.
            if (string.IsNullOrEmpty(error) == false)
            {
                EnterCredWindow.WAUsernameTB.Text = "";
                EnterCredWindow.WAPasswordTB.Password = "";
                EnterCredWindow.WAHeader.Text = error;
                EnterCredWindow.WAHeader.Foreground = new SolidColorBrush(Colors.Red);
                EnterCredWindow.bError = true;
            }

            if (EnterCredWindow.ShowDialog() == true)
            {
                App.hostOSUser = EnterCredWindow.NewWinUser;
                App.hostOSPass = EnterCredWindow.NewWinPass;
                App.EnteredUserName = EnterCredWindow.strEnteredUserName;
                bAlways = EnterCredWindow.bAlways;
                this.Opacity = 1;
                // The save choice is written back to the INI key that AdminCredAuthentication
                // reads after the host replies.
                IniFile.Write(App.hostMacID + "WinReme", bAlways.ToString(), "CmdUtility_Settings");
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
        }

        /// <summary>
        /// Raises PropertyChanged for bindings. An exception from a handler is logged and swallowed
        /// instead of reaching the caller.
        /// </summary>
        protected virtual void OnPropertyChanged(string strPropertyName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
                RPCFTLog.WriteLogFile("Property changed called " + strPropertyName);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ OnPropertyChanged " + ex.ToString());
            }
        }
        /// <summary>
        /// Bound through DataContext = this. The change notification fires only when the new text
        /// differs from the current text.
        /// </summary>
        public string LogText
        {
            get
            {
                return _logText;
            }
            set
            {
                if (_logText != value)
                {
                    _logText = value;
                    OnPropertyChanged(nameof(LogText));
                }
            }
        }

        /// <summary>
        /// Runs only in the CommandLine module. InitializeComponent has to come first because the
        /// lines after it use named controls such as InputCommandTextBox and richTextBoxConsole.
        /// </summary>
        private void UpdateCommandlineUIEventsOnStart()
        {
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                InitializeComponent();
                InitializeUpdateTimer();

                this.DataContext = this;
                InputCommandTextBox.ContextMenuOpening += ContextMenu_Opening;
                LogText = " ";
                WriteOutput("[" + DateTime.Now.ToString("HH:mm") + "]: " + Properties.strings.Text_Establishing + "\r\n", Colors.White);
                UpdateWrapLength();
                // The worker copies the buffer on a pool thread. Its completed handler moves the
                // result to the UI through RunOnUIDispatcher.
                retainLinesWorker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
                retainLinesWorker.DoWork += RetainLinesWorker_DoWork;
                retainLinesWorker.RunWorkerCompleted += RetainLinesWorker_RunWorkerCompleted;
            }
        }

        /// <summary>
        /// Returns the horizontal device scale: for example 1.5 at 144 DPI, or 1 when the console
        /// has no presentation source yet.
        /// </summary>
        private double GetDpiFactor()
        {
            var presentationSource = PresentationSource.FromVisual(richTextBoxConsole);
            return presentationSource?.CompositionTarget?.TransformToDevice.M11 ?? 1;
        }

        /// <summary>
        /// Estimates the console line length from the width of one "A" in the console font. For
        /// example, an 800-unit-wide box with 8-unit characters fits 100, so logBuffer wraps at 96.
        /// </summary>
        private void UpdateWrapLength()
        {
            var typeface = new Typeface(
                       richTextBoxConsole.FontFamily,
                       richTextBoxConsole.FontStyle,
                       richTextBoxConsole.FontWeight,
                       richTextBoxConsole.FontStretch);

            var formattedText = new FormattedText(
                "A",  // A sample text to measure
                Thread.CurrentThread.CurrentCulture,
                richTextBoxConsole.FlowDirection,
                typeface,
                richTextBoxConsole.FontSize,
                richTextBoxConsole.Foreground);
            // Calculate the approximate number of characters that can fit in the TextBox width
            double charWidth = formattedText.WidthIncludingTrailingWhitespace;
            if (charWidth > 0)
            {
                int maxCharacters = (int)(richTextBoxConsole.ActualWidth / charWidth);
                logBuffer.SetMaxWidth(maxCharacters - 4);
                RPCFTLog.WriteLogFile("maxCharacters = " + maxCharacters);
            }
        }

        private void UpdateTextBox()
        {
            // This view joins the wrapped lines and the unfinished last line with a blank line.
            // The background worker uses the unwrapped lines and a single newline instead.
            LogText = logBuffer.GetAllLinesWrap() + "\n\n" + logBuffer.GetPartialLine();
        }

        /// <summary>
        /// Runs the action inline when already on the UI thread. Otherwise it waits for the
        /// dispatcher to run it at Background priority.
        /// </summary>
        private void RunOnUIDispatcher(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action, DispatcherPriority.Background);
            }
        }
        /// <summary>
        /// Applies the worker's snapshot to LogText and scrolls to the end. Errors are logged, and
        /// a null result (nothing new) is ignored because it is not a string.
        /// </summary>
        private void RetainLinesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                RPCFTLog.WriteLogFile("E @ RetainLinesWorker_RunWorkerCompleted " + e.Error?.ToString());
                return;
            }

            // Get the result from the BackgroundWorker
            object result = e.Result;

            // Check if the result is a string
            if (result is string logTextResult)
            {
                // Update the LogText property with the retained lines
                RunOnUIDispatcher(() =>
                {
                    // LogText is set under lockObj, the same lock WriteOutput takes, so the text
                    // is never swapped while output is being appended.
                    lock (lockObj)
                    {
                        LogText = logTextResult;
                    }

                    // Scroll to the bottom of the TextBox
                    TextBoxScrollViewer.ScrollToBottom();
                });
            }
        }

        /// <summary>
        /// Builds a new snapshot only when WriteOutput has added text since the last one. bIsSynced
        /// is set inside the lock, so output arriving during the copy clears it again for the next
        /// tick.
        /// </summary>
        private void RetainLinesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }
            try
            {
                if (!bIsSynced)
                {
                    lock (lockObj)
                    {
                        bIsSynced = true;

                        string logTextResult = logBuffer.GetAllLines() + "\n" + logBuffer.GetPartialLine();

                        // Set the UI-involved portion as the result of the background task
                        e.Result = logTextResult;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ RetainLast500Lines " + ex.ToString());
            }
        }

        /// <summary>
        /// Suppresses the echo of the last command: if lastInput is "dir", an output of "dir" or
        /// "dir\r\n" is dropped. After cls, a bare "\r\n" or form feed is dropped, and text before
        /// the first drive path is removed.
        /// </summary>
        public void WriteOutput(string Output, Color color)
        {
            try
            {
                if (!string.IsNullOrEmpty(Output))
                {
                    if (!string.IsNullOrEmpty(lastInput))
                    {
                        if (Output == lastInput || Output.Replace("\r\n", "") == lastInput)
                        {
                            return;
                        }
                    }
                    if (lastInput == "cls" || lastInput == "CLS")
                    {
                        if (Output == "\r\n" || Output == "\f")
                        {
                            return;
                        }
                    }
                    if (lastInput == "cls" || lastInput == "CLS")
                    {
                        // The lazy match in single-line mode spans newlines. "junk\r\nC:\Users>"
                        // becomes "C:\Users>", and text with no drive path is left unchanged.
                        Output = Regex.Replace(Output, @"^.*?(?=[A-Za-z]:[\\/])", "", RegexOptions.Singleline);
                    }
                    lock (lockObj)
                    {
                        // sbConsoleText keeps the full history for GetFullConsoleText. logBuffer
                        // feeds the displayed text.
                        sbConsoleText.Append(Output);

                        logBuffer.AddChunk(Output);
                        bIsSynced = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ WriteOutput " + ex.ToString());
            }
        }

        /// <summary>
        /// The timer ticks on the UI thread. Its interval is copied from iTimerInterval when the
        /// timer is built here.
        /// </summary>
        private void InitializeUpdateTimer()
        {
            _updateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(iTimerInterval)
            };
            _updateTimer.Tick += UpdateLogText;
            _updateTimer.Start();
        }

        private void UpdateLogText(object sender, EventArgs e)
        {
            TriggerRetainLinesProcessing();
        }

        /// <summary>
        /// A tick that arrives while a copy is still running is skipped rather than queued.
        /// </summary>
        public void TriggerRetainLinesProcessing()
        {
            if (!retainLinesWorker.IsBusy)
            {
                retainLinesWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Both history calls return whatever commandHistory provides for the next or previous
        /// entry.
        /// </summary>
        public string GetNextCommand()
        {
            return commandHistory.GetNext();
        }
        public string GetPreviousCommand()
        {
            return commandHistory.GetPrevious();
        }

        /// <summary>
        /// Sends a command as the COMMANDLINE_INPUT byte, a 4-byte byte count and the UTF-8 text:
        /// "ls" becomes the type byte, the int 2, then 'l' and 's'. lastInput is stored first so
        /// WriteOutput can drop the echo.
        /// </summary>
        public void WriteInput(string input, Color color, bool echo, string WholeLine)
        {

            try
            {
                lastInput = input;
                // The command "top", in any case, sets the interval to 1500 ms. Every other
                // command sets it to 300 ms.
                if (string.Compare(input, "top", true) == 0)
                {
                    iTimerInterval = 1500;
                }
                else
                {
                    iTimerInterval = 300;
                }
                string message = string.Empty;
                byte[] cmdLength = new byte[8];

                byte[] inputInfo = new byte[1] { (byte)MessageInfo.COMMANDLINE_INPUT };
                byte[] data = Encoding.UTF8.GetBytes(input);
                int size = data.Length;
                SocketCommunication.GetInstance.Send(inputInfo, 1, 0);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(size), 4, 0);
                SocketCommunication.GetInstance.Send(data, size, 0);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error While writing the command -WriteInput " + ex?.ToString());
            }
        }

        /// <summary>
        /// Focuses the input box and sends COMMANDLINE_START. For hostOsType "1", a newline is
        /// written to the console first.
        /// </summary>
        internal void LoadWelcome()
        {
            InputCommandTextBox.Focus();
            //Send Command to cli port

            byte[] bytes = new byte[1] { (byte)MessageInfo.COMMANDLINE_START };
            if (App.hostOsType == "1")
            {
                WriteOutput("\n", Colors.White);
            }
            SocketCommunication.GetInstance.Send(bytes, 1, 0);
            RPCFTLog.WriteLogFile("Load Welcome : Sent Start command");
        }

        public string GetFullConsoleText()
        {
            return sbConsoleText.ToString();
        }
        /// <summary>
        /// Sends a cancel frame using the same layout as WriteInput: the type byte, the length 1
        /// and the single character "C".
        /// </summary>
        internal void CancelProcess()
        {
            byte[] bytes = new byte[1];
            bytes[0] = (byte)MessageInfo.RPC_CMD_UTLITY_CANCEL_PROCESS;
            SocketCommunication.GetInstance.Send(bytes, 1, 0);

            byte[] data = Encoding.UTF8.GetBytes("C");
            int size = data.Length;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(size), 4, 0);
            SocketCommunication.GetInstance.Send(data, size, 0);
        }

        /// <summary>
        /// Adjusts the input box menu. Paste is read from menu index 1, while Select All is found
        /// by its command. A read-only box disables Paste and leaves Select All unchanged. Empty
        /// text or the placeholder text disables Select All.
        /// </summary>
        private void ContextMenu_Opening(object sender, ContextMenuEventArgs e)
        {
            TextBox textBox = e.Source as TextBox;
            RPCFTLog.WriteLogFile("Context menu opening");
            if (textBox != null)
            {
                textBox.Focus();
                MenuItem pasteContextMenu = textBox.ContextMenu.Items[1] as MenuItem;
                MenuItem selectAllContextMenu = textBox.ContextMenu.Items.OfType<MenuItem>().FirstOrDefault(item => item.Command == ApplicationCommands.SelectAll);
                RPCFTLog.WriteLogFile("Context menu text " + textBox.Text);

                if (textBox.IsReadOnly)
                {
                    pasteContextMenu.IsEnabled = false;
                    return;
                }
                else
                {
                    pasteContextMenu.IsEnabled = true;
                }

                if (string.IsNullOrEmpty(textBox.Text) || string.Compare(textBox.Text, Properties.strings.Text_Entercommand, true) == 0)
                {
                    selectAllContextMenu.IsEnabled = false;
                }
                else
                {
                    selectAllContextMenu.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Tag carries the placeholder text. It is cleared on focus when the box has text.
        /// </summary>
        private void InputCommandTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (InputCommandTextBox.Text != "")
            {
                InputCommandTextBox.Tag = string.Empty;
            }
        }

        /// <summary>
        /// When the box loses focus while empty, the placeholder text goes back into Tag.
        /// </summary>
        private void InputCommandTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (InputCommandTextBox.Text == "")
            {
                InputCommandTextBox.Tag = Properties.strings.Text_Entercommand;
            }
        }

        /// <summary>
        /// Ctrl+C sends a cancel to the host. Ctrl+Z is marked handled.
        /// </summary>
        private void InputCommandTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {


            // Check if Ctrl+C is pressed
            if (e.Key == System.Windows.Input.Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                CancelProcess();
            }

            if (e.Key == System.Windows.Input.Key.Z && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                e.Handled = true;
            }
        }
    }
}
