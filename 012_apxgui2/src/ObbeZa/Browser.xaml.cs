/*
 * Renames folders and files on the remote host over the shared SocketCommunication channel, with
 * two small helpers at the end. Each rename method sends a one-byte message identifier, then the
 * old name and the new name, each as a 4-byte length followed by its UTF-8 bytes, and then reads a
 * 4-byte response code. While the exchange runs, waitBeforeClose is held true. On SocketException
 * or ObjectDisposedException the methods close the current transport and mark the connection lost.
 * They may start a suite reconnection thread, then repeat the whole request until ExecuteWithDelay
 * tells them to stop.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Printing;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.PropertyGridInternal;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Forms;
// using NetworkSpeed;
using Path = System.IO.Path;
using GongSolutions.Wpf.DragDrop;

namespace ObbeZa
{
    public partial class Browser: Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Renames a remote folder using message identifier 3 and returns true only when the host
        /// answers 7. Any other answer, a clash prompt, or any non-socket exception ends with false
        /// and no retry. Socket-level failures loop back and resend the full request from the
        /// identifier byte, so a retry never continues a half-written message. Callers should
        /// expect a modal message box on most failure paths, since the method reports errors to the
        /// user itself rather than only through the return value.
        /// </summary>
        private bool RemoteRenameFolderAsync(string oldName, string newName)
        {
            // Stays false unless the response-7 branch runs, so every early exit from the loop
            // returns false.
            bool returnStatus = false;
            // Held true for the whole exchange and reset after the loop, so the window can tell
            // that a rename is in flight on the socket.
            waitBeforeClose = true;
            // The loop repeats only while this stays true; every path that reaches a response or a
            // non-socket exception sets it false, and socket failures leave it to
            // ExecuteWithDelay.
            bool cycle = true;
            // Passed by reference to ExecuteWithDelay together with cycle, so the retry
            // bookkeeping survives across loop passes.
            int count = 0;
            do
            {
                try
                {
                    // Identifier 3 marks a folder rename; the file variant below sends 2 through
                    // the same framing.
                    byte[] OldNamMSGIdentifier = new byte[1] { 3 };
                    byte[] returnCodeBytes;

                    //Getting Old Name
                    var a = Encoding.UTF8.GetBytes(oldName);
                    int a_len = a.Length;
                    // Order is fixed: identifier, old length, old bytes, new length, new bytes.
                    // Swapping or skipping any send shifts every later field in the stream.
                    SocketCommunication.GetInstance.Send(OldNamMSGIdentifier, 1);

                   
                    // BitConverter writes the int in the machine's byte order, which is
                    // little-endian on x86/x64, so 5 goes out as 05 00 00 00.
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(a_len), 4);
                    SocketCommunication.GetInstance.Send(a, a_len);

                    //Getting New Name
                    var b = Encoding.UTF8.GetBytes(newName);
                    int b_len = b.Length;
                  
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(b_len), 4);
                    SocketCommunication.GetInstance.Send(b, b_len);

                    //Response from Host
                    byte[] DownLoadRequestResp = new byte[4];
                    // The reply is exactly four bytes and is decoded with the same machine byte
                    // order used for the lengths.
                    SocketCommunication.GetInstance.Receive(ref DownLoadRequestResp, 4, 0);

                    int responseCode = BitConverter.ToInt32(DownLoadRequestResp, 0);
                    // Code 13 is treated as a name clash only while RemotefolderNewName is
                    // non-empty. With that field empty, a 13 falls through to the generic failure
                    // branch and shows the could-not-rename message instead.
                    if (responseCode == 13 && !string.IsNullOrEmpty(RemotefolderNewName))
                    {
                        // The clash prompt's answer decides the follow-up: true only logs that the
                        // rename was ignored, while false sends code 15 back to the host as
                        // another 4-byte int.
                        if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_Thisdestinationalreadycontainsafoldernamed + newName + Properties.strings.Message_OperationIgnored,
                            1, Properties.strings.Message_RenameError))
                        {
                            RPCFTLog.WriteLogFile("This destination already contains a folder named :'" + newName + "   Rename operation ignored.");
                        }
                        else
                        {
                            returnCodeBytes = BitConverter.GetBytes(15);
                            SocketCommunication.GetInstance.Send(returnCodeBytes, 4); ;
                        }
                    }
                    else if (responseCode == 7)
                    {
                        // Only response 7 is logged as a success and makes the method return true.
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        returnStatus = true;
                    }
                    else
                    {
                        // Any code other than 7 or a handled 13 is shown to the user and logged,
                        // but the loop still ends without retrying.
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder,
                            1, "");
                        RPCFTLog.WriteLogFile("RemoteRename Folder Failed: " + responseCode);
                        RPCFTLog.WriteLogFile("Acknowledgement Received: " + responseCode); 
                    }
                    // A response was read, so the exchange is complete whatever the code was. Edit
                    // mode is cleared here, and again in the exception handlers.
                    cycle = false;
                    this.IsFolderAndFileInEditMode = false;
                }
                catch (SocketException e)
                {
                    // Edit mode is cleared before the teardown so the UI leaves editing even when
                    // the request is retried.
                    this.IsFolderAndFileInEditMode = false;

                    // The pipe notice "105|network break down" is written only outside a suite
                    // launch. Suite launches instead rely on the reconnection thread started
                    // below.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + e.ToString());
                    }
                    // connType 1 or 3 uses the raw socket handler and 2 or 4 the web socket. Any
                    // other value closes neither transport before the status update.
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (handler != null)
                        {
                            try
                            {
                                // Shutdown failures are swallowed so that Close still runs on a
                                // socket that is already half-broken.
                                handler.Shutdown(SocketShutdown.Both);
                            }
                            catch (Exception)
                            { }
                            handler.Close();
                        }
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket Exception in RemoteRenameFolderAsync: " + e.ToString());

                    // The connection is marked lost before the live-socket check, so the status
                    // text reads failed even if reconnection later succeeds.
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    // This check decides whether a suite reconnection is needed. The thread is
                    // started only when the socket reports not connected.
                    bool isconnected = SocketCommunication.GetInstance.CheckIfConnected();

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + isconnected.ToString());
                    }

                    // A reconnection thread starts only for a suite launch that is not already
                    // reconnecting and has no connected socket.
                    if (App.suiteLaunch && !App.SuiteReconnect && !isconnected)
                    {
                        // A new thread is created when none exists or the previous one has
                        // finished. A live thread is left alone, so these paths never start a
                        // second concurrent reconnection.
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + e.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + e.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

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

                    // When ExecuteWithDelay returns true the loop is left at once with
                    // returnStatus still false. Otherwise the request is sent again from the
                    // start, as long as cycle remains true.
                    if (ExecuteWithDelay(ref cycle, ref count))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename Folder");
                        break;
                    }
                }
                catch(ObjectDisposedException e1)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + e1.ToString());
                    }
                    if (App.connType == 1 || App.connType == 3)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket Exception in RemoteRenameFolderAsync: " + e1.ToString());
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    bool isconnected = SocketCommunication.GetInstance.CheckIfConnected();

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + isconnected.ToString());
                    }

                    if (App.suiteLaunch && !App.SuiteReconnect && !isconnected)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + e1.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + e1.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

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

                    if (ExecuteWithDelay(ref cycle, ref count))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename Folder");
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Unexpected exceptions are reported and logged and end the loop without a
                    // retry, so the method returns false.
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder,
                        1, "");
                    cycle = false;
                    this.IsFolderAndFileInEditMode = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFolderAsync: " + e.ToString());
                }
            }
            while (cycle == true);

            // Reached after every loop exit, whether by break, completion or a non-socket
            // exception, so the in-flight flag is always released before returning.
            waitBeforeClose = false;
            return returnStatus;
        }

        /// <summary>
        /// Renames a remote file using message identifier 2, with the same framing, retry loop and
        /// teardown as the folder rename. It returns true only on response 7. Unlike the folder
        /// variant, it treats 13 as a clash without checking any other field, and it does not touch
        /// IsFolderAndFileInEditMode.
        /// </summary>
        private bool RemoteRenameFileAsync(string oldName, string newName)
        {
            bool returnStatus = false;
            waitBeforeClose = true;
            bool cycle = true;
            int count = 0;
            do
            {
                try
                {
                    // Identifier 2 selects the file rename; the bytes that follow match the folder
                    // layout exactly.
                    byte[] OldNamMSGIdentifier = new byte[1] { 2 };
                    byte[] returnCodeBytes;

                    //Getting Old Name
                    var a = Encoding.UTF8.GetBytes(oldName);
                    int a_len = a.Length;

                    // Old name first, then new name. Each is preceded by its UTF-8 byte length as
                    // a 4-byte int in machine byte order.
                    SocketCommunication.GetInstance.Send(OldNamMSGIdentifier, 1);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(a_len), 4);
                    SocketCommunication.GetInstance.Send(a, a_len);

                    //Getting New Name
                    var b = Encoding.UTF8.GetBytes(newName);
                    int b_len = b.Length;

                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(b_len), 4);
                    SocketCommunication.GetInstance.Send(b, b_len);
                    //Response from Host
                    byte[] DownLoadRequestResp = new byte[4];
                    // Blocks on the four-byte reply before any user prompt, so no message box
                    // appears until the host has answered.
                    SocketCommunication.GetInstance.Receive(ref DownLoadRequestResp, 4, 0);

                    int responseCode = BitConverter.ToInt32(DownLoadRequestResp, 0);
                    // Any 13 counts as a clash here. Declining the prompt sends code 15 back,
                    // while accepting it only writes the localized clash text to the log.
                    if (responseCode == 13)
                    {
                        if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_Thisdestinationalreadycontainsafilenamed + newName +
                            Properties.strings.Message_OperationIgnored,
                            1, Properties.strings.Message_RenameError))
                        {
                            RPCFTLog.WriteLogFile(Properties.strings.Message_Thisdestinationalreadycontainsafilenamed + newName + "   " +
                                Properties.strings.Message_Renameoperationignored);
                        }
                        else
                        {
                            returnCodeBytes = BitConverter.GetBytes(15);
                            SocketCommunication.GetInstance.Send(returnCodeBytes, 4);
                        }
                    }
                    else if (responseCode == 7)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName + "]");
                        returnStatus = true;
                    }
                    else
                    {
                        // Codes other than 7 and 13 show the could-not-rename-file message and log
                        // the code, with no retry.
                        CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile,
                            1, "");
                        RPCFTLog.WriteLogFile("Remote Rename File failed: " + responseCode);
                    }
                    // Set after any decoded response, so host-side refusals are final and only
                    // transport exceptions lead to a retry.
                    cycle = false;
                }
                catch (SocketException e)
                {
                    // The pipe notice is sent only outside a suite launch; suite launches rely on
                    // the reconnection logic below.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + e.ToString());
                    }
                    // Closes whichever transport matches connType before marking the connection
                    // lost.
                    if (App.connType == 1 || App.connType == 3)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile(" Socket Exception in RemoteRenameFile.... " + e.ToString());

                    // Cleared before the live-socket check, so the status shows the failure
                    // message even while reconnection is pending.
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    bool isconnected = SocketCommunication.GetInstance.CheckIfConnected();

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + isconnected.ToString());
                    }

                    // Starts a suite reconnection thread only if none is running and the socket
                    // reports not connected.
                    if (App.suiteLaunch && !App.SuiteReconnect && !isconnected)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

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

                    // A true result ends retries and the method returns false. A false result with
                    // cycle still true resends the whole rename.
                    if (ExecuteWithDelay(ref cycle, ref count))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename File");
                        break;
                    }
                }
                catch (ObjectDisposedException e)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + e.ToString());
                    }
                    if (App.connType == 1 || App.connType == 3)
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
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile(" Socket Exception in RemoteRenameFile.... " + e.ToString());

                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    bool isconnected = SocketCommunication.GetInstance.CheckIfConnected();

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + isconnected.ToString());
                    }

                    if (App.suiteLaunch && !App.SuiteReconnect && !isconnected)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));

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

                    if (ExecuteWithDelay(ref cycle, ref count))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename File");
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Non-transport failures are reported once and end the loop without a retry.
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile,
                        1, "");
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFile.... " + e.ToString());
                    cycle = false;
                }
            }
            while (cycle == true);

            // Released on every loop exit so the window no longer waits on this exchange.
            waitBeforeClose = false;
            return returnStatus;
        }

        /// <summary>
        /// Returns one less than the number of loop passes. For a positive value this is its
        /// decimal digit count minus one. Trace for 345: the quotients are 345, 34, 3 and then 0,
        /// giving four passes and a result of 3. For 7 the quotients are 7 and 0, giving a result
        /// of 1. For 0 the loop never runs and the result is 0.
        /// </summary>
        private int GetNoOfDigits(int len)
        {
            int count = 0;
            int divider = 1;
            int quotient = len;

            // The loop runs one extra pass, the one in which the quotient first reaches zero,
            // which is why the count is reduced by one at the end.
            while (quotient != 0)
            {
                // The quotient is always recomputed from the original len divided by the next
                // power of ten, rather than by dividing the previous quotient again.
                quotient = len;
                quotient = quotient / divider;
                count = count + 1;
                divider = divider * 10;
            }
            // Only len 0 skips the loop, and it returns 0 rather than -1.
            if(count == 0)
            {
                return 0;
            }
            return count - 1;
        }
    
        /// <summary>
        /// Returns true when the host meets a version floor for its OS type: version 2 or higher
        /// with hostOsType "1" or "6", or version 6 or higher with hostOsType "2". Any other OS
        /// type string returns false whatever the version. For example, version 5 with type "2" is
        /// false, and version 2 with type "6" is true.
        /// </summary>
        bool VersionCheckForListJson()
        {
            if ((App.m_iFTHostVersion >= 2 && App.hostOsType == "1") || (App.m_iFTHostVersion >= 6 && App.hostOsType == "2") || (App.m_iFTHostVersion >= 2 && App.hostOsType == "6"))
                return true;
            else
                return false;
        }
    }
}
