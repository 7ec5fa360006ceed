/*
 * Runs the viewer side of host-to-viewer file transfer and printing, as part of a window class.
 * ReceiveCommandFromHost reads one 4-byte command from a socket connection and dispatches it. It
 * can restore a file through RestoreFromHost, which builds a local path, reads the length and
 * last-modified string, and hands off to StartRestoreEngine. It can also ask about overwriting,
 * create folders through CreateNewRemoteFolder, or write App.JsonArray to a JSON file that
 * StartFTLOgAPI uploads on its own thread. Failed sends are retried through ExecuteWithDelay,
 * which finally sets App.abortFT and closes the window. StartPrintEngine receives length-prefixed
 * chunks into a file and prints it, while static App flags and RPCConstants paths carry state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using File = System.IO.File;
using Net = System.Net;

namespace ObbeZa
{
	/// <summary>
	/// Interaction logic for Browser.xaml
	/// </summary>
	public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Thread entry point that takes the JSON log file path as its object argument. It reads
        /// settings from RPCSettings.ini and posts the file contents to the logs endpoint, with the
        /// session details in the query string. It deletes the file once any response arrives, then
        /// parses the reply. Failures inside the request block are only logged, never rethrown to
        /// the caller.
        /// </summary>
        private void StartFTLOgAPI(object obj)
        {
            // The upload happens only when VersionCheckForSessionId returns zero or more and the
            // product name is not "Helpdesk". Otherwise the JSON file written by the caller is
            // left on disk untouched.
            if (VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
            {
                String strjsonPath = obj.ToString();
                RPCFTLog.WriteLogFile("Json Filename - [" + strjsonPath + "]");
                IniFile iniFT = new IniFile("RPCSettings.ini");
                // The channel value is looked up using the user name read on the next line, so
                // these reads must keep this order. An empty user name changes which entry gives
                // the channel.
                string sessionId = iniFT.Read("FTSessionID", App.hostMacID);
                string userName = iniFT.Read("Username", "DesktopIconClick");
                string strChannel = iniFT.Read(userName, "AT");
                string viewerAccessToken = iniFT.Read("ViewerAT", "AT");
                string strProductVersion = iniFT.Read("ProductVersion", "General Settings");

                // These form-style pairs go into the URL query string, not the body. The body
                // carries the JSON file contents, and every key and value is URL-encoded
                // separately.
                string post_parameters = (HttpUtility.UrlEncode("session_id") + "=" + HttpUtility.UrlEncode(sessionId) + "&"
                                    + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAccessToken) + "&"
                                    + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(strChannel) + "&"
                                    + HttpUtility.UrlEncode("transfer_type") + "=" + HttpUtility.UrlEncode("DOWNLOAD") + "&" + HttpUtility.UrlEncode("Trasnfer_status") + "=" + HttpUtility.UrlEncode("SUCCESS"));

                try
                {
                    try
                    {
                        // This sets the process-wide ServicePointManager callback, so it affects
                        // every later HttpWebRequest in the app domain. It accepts a certificate
                        // only when there are no SSL policy errors.
                        System.Net.ServicePointManager.ServerCertificateValidationCallback =
                (se, cert, chain, sslerror) =>
                {
                    return sslerror == System.Net.Security.SslPolicyErrors.None;
                };
                    }
                    catch (Exception Error)
                    {
                    }

                    var url = "https://web1.service.example/rpcnew/api/v1/filetransfer/logs?" + post_parameters;
                    Net.HttpWebRequest request = (Net.HttpWebRequest)Net.WebRequest.Create(url);
                    // The timeout is 12000 ms. When it expires, GetRequestStream or GetResponse
                    // throws a WebException with Status Timeout, which the catch below logs.
                    request.Timeout = 12000;
                    request.Method = "POST";

                    // The request's default proxy is reused, and GetProxyCredentials fills in the
                    // user name and password through ref. Both start as empty strings before that
                    // call.
                    Net.IWebProxy proxy = request.Proxy;
                    string p_username = String.Empty, p_password = String.Empty;
                    GetProxyCredentials(ref p_username, ref p_password);

                    proxy.Credentials = new Net.NetworkCredential(p_username, p_password);
                    request.Proxy = proxy;

                    // The file is read only after the request is set up. If the file is gone, the
                    // exception reaches the outer catch before the delete step, so nothing is
                    // uploaded.
                    string result = File.ReadAllText(strjsonPath);
                    RPCFTLog.WriteLogFile("REadJSON" + result);
                    Byte[] post_data = System.Text.Encoding.UTF8.GetBytes(result);

                    request.ContentType = "application/json";
                    // ContentLength must equal the encoded byte count, not the string length,
                    // because UTF-8 can use several bytes per character.
                    request.ContentLength = post_data.Length;
                    request.UserAgent = "RemotePC Windows:" + strProductVersion;

                    Stream send_stream = request.GetRequestStream();
                    send_stream.Write(post_data, 0, post_data.Length);
                    send_stream.Close();

                    // HttpWebRequest throws a WebException for 4xx and 5xx replies, so this branch
                    // only sees replies that came back without error but were not 200. Such
                    // replies are logged, and the method still goes on to delete the file and
                    // parse the body.
                    Net.HttpWebResponse resp = (Net.HttpWebResponse)request.GetResponse();
                    if (resp == null || resp.StatusCode != Net.HttpStatusCode.OK)
                    {
                        if (resp != null)
                        {
                            RPCFTLog.WriteLogFile("NO INTERNET: UploadFTLog - " + resp.StatusCode.ToString());
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("NO INTERNET: UploadFTLog : response null");
                        }
                    }

                    // The JSON file is deleted as soon as any non-exception response arrives,
                    // whatever its status, so a batch is sent at most once. A failed delete is
                    // logged and does not stop the parsing of the reply.
                    try
                    {
                        RPCFTLog.WriteLogFile("Json File path ["+strjsonPath+"]");

                        File.Delete(strjsonPath);
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception while deleting json file [" + ex.ToString() + "]");
                    }
                    string authResult = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                    RPCFTLog.WriteLogFile("UploadFTLog - authResult - [" + authResult + "]");
                    // MaxJsonLength is raised to int.MaxValue so large reply bodies are not
                    // rejected by the serializer's default size limit.
                    var serializer2 = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    // For a JSON object, DeserializeObject returns a Dictionary<string, object>,
                    // which the casts below depend on. A body that is a JSON array makes the later
                    // cast throw, and the outer catch logs it.
                    var dic1 = serializer2.DeserializeObject(authResult) as System.Collections.ICollection;
                    object val;
                    object message;
                    object total;
                    object failures;
                    object successfull;
                    string code = string.Empty;
                    string message1 = string.Empty;
                    string total1 = string.Empty;
                    string failures1 = string.Empty;
                    string successfull1 = string.Empty;
                    // The code is compared as text. A numeric 200 deserializes to an int whose
                    // ToString is "200", so both numeric and string codes match.
                    if (((Dictionary<string, object>)dic1).TryGetValue("code", out val))
                    {
                        code = val.ToString();
                    }

                    if (code == "200")
                    {
                        if (((Dictionary<string, object>)dic1).TryGetValue("message", out message))
                        {
                            message1 = message.ToString();

                            // "message" is expected to be a nested object holding total, failures
                            // and successfull. If it is a plain string, this cast throws and the
                            // outer catch logs it.
                            if (((Dictionary<string, object>)message).TryGetValue("total", out total))
                                total1 = total.ToString();

                            if (((Dictionary<string, object>)message).TryGetValue("failures", out failures))
                                failures1 = failures.ToString();

                            if (((Dictionary<string, object>)message).TryGetValue("successfull", out successfull))
                                successfull1 = successfull.ToString();
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Start time api given wrong result");
                    }
                }
                catch (WebException ex)
                {
                    // A timed-out request has no Response, so reading the body below fails. Only
                    // the inner catch then logs it.
                    if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        RPCFTLog.WriteLogFile("UploadFTLog - WebRequest timeout[" + ex.ToString() + "]");
                    }
                    try
                    {
                        // Error replies are read as JSON with a "status" string and an "errors"
                        // array. The first description in that array becomes comm_error1.
                        using (Stream stream = ex.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string STATUS = string.Empty;
                            String comm_error1 = string.Empty;
                            try
                            {
                                string html_result = reader.ReadToEnd();
                                var serializer = new JavaScriptSerializer();
                                serializer.MaxJsonLength = System.Int32.MaxValue;
                                var dic = serializer.DeserializeObject(html_result) as System.Collections.ICollection;
                                object val;
                                // RootObject is deserialized only when "status" is present.
                                // FirstOrDefault together with ?. leaves comm_error1 null when the
                                // errors array is empty.
                                if (((Dictionary<string, object>)dic).TryGetValue("status", out val))
                                {
                                    STATUS = val.ToString();
                                    var JsonObject = serializer.Deserialize<RootObject>(html_result);
                                    comm_error1 = JsonObject.errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (System.Exception ex1)
                            {
                                RPCFTLog.WriteLogFile(" UploadFTLog - WebException [ " + ex1);
                            }
                            // Every branch only writes a log line. Nothing is retried, no UI is
                            // updated, and the JSON file stays on disk when the request failed
                            // before a response.
                            switch (STATUS)
                            {
                                case "FORBIDDEN":
                                    RPCFTLog.WriteLogFile(" UploadFTLog - FORBIDDEN [ " + comm_error1);
                                    break;

                                case "UNAUTHORIZED":
                                    if (comm_error1 == "Canceled User")
                                    {
                                        RPCFTLog.WriteLogFile(" UploadFTLog - UNAUTHORIZED [ " + comm_error1);
                                        break;
                                    }
                                    if (comm_error1 == "Invalid username or password")
                                    {
                                        RPCFTLog.WriteLogFile("UploadFTLog - UNAUTHORIZED [ " + comm_error1);
                                        break;
                                    }
                                    RPCFTLog.WriteLogFile("UploadFTLog - UNAUTHORIZED " + comm_error1);
                                    break;

                                case "INTERNAL_SERVER_ERROR":
                                    RPCFTLog.WriteLogFile("UploadFTLog - INTERNAL_SERVER_ERROR [" + comm_error1 + "]");
                                    break;

                                case "BAD_REQUEST":
                                    RPCFTLog.WriteLogFile("BAD_REQUEST [" + comm_error1 + "]");
                                    break;

                                default:
                                    RPCFTLog.WriteLogFile("Error occured error type [" + comm_error1 + "]");
                                    break;
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        RPCFTLog.WriteLogFile("Exception @ UploadFTLog Inner :  Exception [" + ex2 + "]");
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Exception @ UploadFTLog Outer :  Exception [" + e + "]");
                }
            }
        }

        /// <summary>
        /// Reads and handles exactly one command per call from connection con. The stopwatch is
        /// passed by ref, so a timer started here keeps running across calls and into the restore
        /// code. cfilename is the host-side path, used both for restores and for skip messages.
        /// </summary>
        void ReceiveCommandFromHost(ref Stopwatch stopwatch, String cfilename, Int32 con)
        {
            Int32 recvCmdMsg = 0;
            Byte[] nSendBuf = new Byte[4];
            // The command is 4 bytes in native byte order. If Receive leaves the buffer null,
            // recvCmdMsg stays 0, which falls to the default case and aborts the transfer.
            SocketCommunication.GetInstance.Receive(ref nSendBuf, 4, 0, con);
            if (nSendBuf != null)
                recvCmdMsg = BitConverter.ToInt32(nSendBuf, 0);

            RPCFTLog.WriteLogFile("Received command : " + recvCmdMsg + "with Con : " + con);

            switch (recvCmdMsg)
            {
                // Command 22 starts the timer only on its first use, then restores the file named
                // by cfilename.
                case 22:
                    if (!stopwatch.IsRunning)
                    {
                        stopwatch.Start();
                    }
                    RestoreFromHost(ref stopwatch, cfilename, con);
                    break;
                // Dispatcher.Invoke is synchronous, so bMsgResult is set by the UI-thread prompt
                // before the check below reads it.
                case 34:
                    bool bMsgResult = false;
                    Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                    {
                        System.Windows.Window context = null;
                        // The prompt is owned by this window only when no drag-and-drop or
                        // copy-and-paste mode flag is set. In those modes it gets a null owner.
                        if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                        {
                            context = this;
                        }
                        else
                        {
                            context = null;
                        }
                        bMsgResult = CommonUtilityFunctions.ShowMsgBox(context, Properties.strings.Message_FileexitsinRemoteComputerDoyouwanttooverwritetheexistingfile, (int)UtilityMessageBoxButtons.OKCancel, "RemotePC");
                    });
                    // Pressing OK sends 31 and then restores the file. Cancel sends 32 and reads
                    // nothing more for this file.
                    if (bMsgResult == true)
                    {
                        bool retry1 = false;
                        int nRetryCount = 0;
                        do
                        {
                            try
                            {
                                // Each failed Send goes to ExecuteWithDelay, which sets retry1 and
                                // sleeps before the next try. After 100 retries it aborts and
                                // returns true, so this method returns without restoring.
                                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(31), 4, con);
                                retry1 = false;
                            }
                            catch (Exception ex)
                            {
                                if (ExecuteWithDelay(ref retry1, ref nRetryCount))
                                    return;
                            }
                        }
                        while (retry1);

                        if (!stopwatch.IsRunning)
                        {
                            stopwatch.Start();
                        }
                        RestoreFromHost(ref stopwatch, cfilename, con);
                    }
                    else
                    {
                        bool retry1 = false;
                        int nRetryCount = 0;
                        do
                        {
                            try
                            {
                                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(32), 4, con);
                                retry1 = false;
                            }
                            catch (Exception ex)
                            {
                                if (ExecuteWithDelay(ref retry1, ref nRetryCount))
                                    return;
                            }
                        }
                        while (retry1);
                    }
                    break;
                case 26:
                    // When folder creation fails, CreateNewRemoteFolder has already replied to the
                    // host. Setting abortFT here tells the transfer loop to stop.
                    if (!CreateNewRemoteFolder(con))
                    {
                        App.abortFT = true;
                        return;
                    }
                    break;
                case 36:
                    if (!stopwatch.IsRunning)
                    {
                        stopwatch.Start();
                    }
                    // Command 36 runs StartFTH2V, then flushes the transfer log entries collected
                    // in App.JsonArray, if there are any.
                    StartFTH2V(ref stopwatch,con);
                    if (App.JsonArray.Count > 0)
                    {
                        // The entries are copied first and joined as raw JSON text into an array.
                        // For example, {"a":1} and {"b":2} become [{"a":1},{"b":2}] once the
                        // trailing comma is trimmed.
                        List<String> jsonLog = new List<String>(App.JsonArray);
                        string strArray = "[";
                        foreach (var logobj in jsonLog)
                        {
                            strArray = strArray + logobj + ",";
                        }
                        strArray = strArray.TrimEnd(',') + "]";
                        IniFile ini_File = new IniFile("Path.INI");
                        string jsonFolderPath = ini_File.Read("path", "Path");
                        string strjsonName = RPCConstants.RandomString(4) + "_ft.json";
                        // The folder from Path.INI is joined without a separator, so the stored
                        // path must end with one. The file name is four random characters plus
                        // "_ft.json".
                        string strjsonPath = jsonFolderPath + strjsonName;
                        System.IO.File.WriteAllText(strjsonPath, strArray);
                        // The upload runs on its own thread so this command handler is not blocked
                        // by the 12-second request. The list can be cleared right away because the
                        // thread reads the file, not the list.
                        Thread thread = new Thread(new ParameterizedThreadStart(StartFTLOgAPI));
                        thread.Start(strjsonPath);
                        App.JsonArray.Clear();
                    }
                    break;
                case 46:
                    if (cfilename != String.Empty)
                    {
                        RPCFTLog.WriteLogFile(cfilename + " skipped.");
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("a file was skipped.");
                    }
                    break;
                // Commands 29 and 70 are accepted with no action and do not abort the transfer.
                case 29:
                case 70:
                    break;

                default:
                    // Any command not handled above stops the whole transfer through App.abortFT.
                    App.abortFT = true;
                    RPCFTLog.WriteLogFile("Unknown Msg Received at ReceiveCommandFromHost: " + recvCmdMsg.ToString() + "from con : " +con);
                    break;
            }
        }

        /// <summary>
        /// Retry helper for failed socket sends. It returns false when the caller should try again
        /// and true when it must give up. Each retry closes handler and sleeps 5 seconds, so with
        /// 100 retries the caller waits about 500 seconds before the abort path runs.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {
            {
                // nRetryCount values 0 to 99 lead to another try. On the call where it is already
                // 100, the abort path runs.
                if (nRetryCount < 100)
                {
                    nRetryCount += 1;
                    Retry = true;
                    if (handler != null)
                    {
                        handler.Close();
                    }
                    Thread.Sleep(5000);
                    return false;
                }
				else
				{
					// Giving up sets abortFT, closes both handler and webSock, shows error text on
					// the progress and copy-paste displays, and closes the window through OnClose.
					Retry = false;
					App.abortFT = true;
					if (handler != null)
					{
						handler.Close();
					}
					if(webSock != null)
					{
						webSock.CloseConnection();
					}
					RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
					UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
					UpdateDnDnCnPErrorMessage(Properties.strings.Error_UnabletocopyfileTryagain);

					OnClose();
					return true;
				}
            }
        }

        /// <summary>
        /// Reads a folder path sent by the host, maps it under the viewer's local root and creates
        /// it. It replies 27 on success. It replies 28 on failure, sets abortFT and returns false
        /// so the caller can stop.
        /// </summary>
        bool CreateNewRemoteFolder(int con)
        {
            Int32 pathSize = 0;
            Byte[] pathBuf = new Byte[VER_SUITE_BLADE];
            Byte[] pathLen = new Byte[4];

            // The path comes as a 4-byte length followed by that many UTF-8 bytes.
            SocketCommunication.GetInstance.Receive(ref pathLen, 4, 0, con);
            pathSize = BitConverter.ToInt32(pathLen, 0);
            SocketCommunication.GetInstance.Receive(ref pathBuf, pathSize, 0, con);
            String pathFolder = Encoding.UTF8.GetString(pathBuf, 0, pathSize);
            pathFolder = WindowsPath(pathFolder);
            // The host root is removed by length, so the received path must start with
            // RightSourcePath. For example, with root "C:\Src" and local root "D:\Dst", the path
            // "C:\Src\a\b" becomes "a\b" and then "D:\Dst\a\b".
            String remoteItemRelativePath = pathFolder.Substring(RPCConstants.RightSourcePath.Length);
            String destDirPath = string.Empty;
            if (remoteItemRelativePath.StartsWith("\\"))
            {
                remoteItemRelativePath = remoteItemRelativePath.TrimStart('\\');
            }
            if (RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                destDirPath = RPCConstants.LeftSourcePath + remoteItemRelativePath;
            }
            else
            {
                destDirPath = RPCConstants.LeftSourcePath + "\\" + remoteItemRelativePath;
            }
            bool bCreateDir = false;
            try
            {
                // GetFullPath resolves ".." segments, and adding a trailing backslash to both
                // sides stops "D:\Dst2" from counting as inside "D:\Dst". A path outside the root
                // is treated as a creation failure, and the comparison ignores case.
                string rootFull = Path.GetFullPath(RPCConstants.LeftSourcePath).TrimEnd('\\') + "\\";
                if (!(Path.GetFullPath(destDirPath).TrimEnd('\\') + "\\").StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
                {
                    bCreateDir = true;
                }
                else if (!Directory.Exists(destDirPath))
                {
                    Directory.CreateDirectory(destDirPath);
                }
            }
            catch (Exception e)
            {
                // Any exception, such as invalid characters or denied access, also leads to reply
                // 28 and an abort.
                bCreateDir = true;
            }
            if (bCreateDir == false)
            {
                Byte[] sendBuf = BitConverter.GetBytes(27);
                SocketCommunication.GetInstance.Send(sendBuf, 4, con);
                return true;
            }
            else
            {
                Byte[] sendBuf = BitConverter.GetBytes(28);
                SocketCommunication.GetInstance.Send(sendBuf, 4, con);
                App.abortFT = true;
                UpdateProgress(destDirPath + " " + Properties.strings.Message_couldnotbecreatedAbortingfiletransfer);
                return false;
            }
        }

        /// <summary>
        /// Computes the local file path for a host file, cleans it, picks a temp file name, and
        /// reads the file length and last-modified string from the socket. It then passes
        /// everything to StartRestoreEngine. The order of socket reads here must match what the
        /// host sends.
        /// </summary>
        void RestoreFromHost(ref Stopwatch stopwatch, String tempFilePath, int con)
        {
            RPCFTLog.WriteLogFile("H2V: Source filepath: " + tempFilePath);
            string destFilePath = string.Empty;
            RPCFTLog.WriteLogFile("H2V: RestoreFromHost : Source len: " + RPCConstants.RightSourcePath.Length);
            RPCFTLog.WriteLogFile("H2V: RestoreFromHost : Source  " + RPCConstants.RightSourcePath);
            string remoteItemRelativePath = string.Empty;
            if (App.H2VdragAndDrop)
            {
                // In drag-and-drop mode, the first parent path contained anywhere in the source
                // path is cut off by its length. If none matches, the relative path stays empty
                // and the destination is the drop folder itself.
                if (RemoteItemsParentPathList.Count > 0)
                {
                    foreach (string item in RemoteItemsParentPathList)
                    {
                        if (tempFilePath.Contains(item))
                        {
                            remoteItemRelativePath = tempFilePath.Substring(item.Length);
                            RPCFTLog.WriteLogFile("H2V: RestoreFromHost : Item Parent Path  " + item.ToString());
                            break;
                        }
                    }
                }
                else
                {
                    remoteItemRelativePath = tempFilePath.Substring(RPCConstants.RightSourcePath.Length);
                }
            }
            else
            {
                remoteItemRelativePath = tempFilePath.Substring(RPCConstants.RightSourcePath.Length);
            }

            // Leading ':' and '\' characters are trimmed so the relative part can be joined under
            // the local root with a single separator.
            remoteItemRelativePath = remoteItemRelativePath.TrimStart(':');
            if (remoteItemRelativePath.StartsWith("\\"))
            {
                remoteItemRelativePath = remoteItemRelativePath.TrimStart('\\');
            }
            try
            {
                if (App.H2VdragAndDrop)
                {
                    IniFile iniFT = new IniFile("RPCSettings.ini");
                    // The drop folder comes from the ini file. When that value is empty or "<not a
                    // directory>", the current process user's Desktop is used instead.
                    RPCConstants.LeftSourcePath = iniFT.Read("H2VCopiedDestinationPath", "General Settings");
                    if (string.IsNullOrEmpty(RPCConstants.LeftSourcePath) || (RPCConstants.LeftSourcePath == "<not a directory>"))
                        RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                    RPCFTLog.WriteLogFile(" H2V :  RestoreFromHost : Drop Path: " + RPCConstants.LeftSourcePath);
                    if (string.IsNullOrEmpty(RPCConstants.LeftSourcePath.Trim()))
                    {
                            string winPath = string.Empty;
                            string currUsername = Machine.getInstance().getUsername();
                            using (RegistryKey localKeyBase = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
                            {
                                winPath = localKeyBase.GetValue("Default").ToString();
                            }
                            String strDesktopDropPath = RPCConstants.LeftSourcePath = winPath.Substring(0, winPath.LastIndexOf('\\')) + "\\" + currUsername + "\\" + "Desktop";
                            RPCFTLog.WriteLogFile("H2V: RestoreFromHost : Construct Source filepath: " + strDesktopDropPath);
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("H2V: RestoreFromHost : Exception while getting LoggedinUserDesktop [" + e.ToString() + "]");
            }
            if (string.IsNullOrEmpty(RPCConstants.LeftSourcePath.ToString()))
            {
                RPCFTLog.WriteLogFile("H2V: RestoreFromHost : Source filepath: " + RPCConstants.LeftSourcePath);
            }

            if (RPCConstants.LeftSourcePath.EndsWith("\\"))
            {
                destFilePath = RPCConstants.LeftSourcePath + remoteItemRelativePath;
            }
            else
            {
                destFilePath = RPCConstants.LeftSourcePath + "\\" + remoteItemRelativePath;
            }
            // A destination that IsUnderViewerRoot rejects aborts the whole transfer instead of
            // skipping one file. No socket data for this file is read.
            if (!IsUnderViewerRoot(destFilePath))
            {
                App.abortFT = true;
                UpdateProgress(destFilePath + " " + Properties.strings.Message_couldnotbecreatedAbortingfiletransfer);
                return;
            }

            // A missing file gets its parent folder created. For a path ending in "\" that parent
            // is the folder itself, so folder entries are created and the method returns before
            // any socket read.
            FileInfo fi = new FileInfo(destFilePath);
            if (!fi.Exists)
            {
                Directory.CreateDirectory(fi.Directory.FullName);
            }

            //if it is a folder, return
            if (destFilePath.EndsWith("\\"))
            {
                return;
            }

            string resource_path = string.Empty;
            resource_path = destFilePath;
            // Control characters and characters not allowed in Windows file names are removed,
            // along with '/'. Backslash and ':' stay so the folders and drive letter survive; for
            // example "D:\Dst\a?b.txt" becomes "D:\Dst\ab.txt".
            if (resource_path.Contains("\a") || resource_path.Contains("\b") || resource_path.Contains("\f") || resource_path.Contains("\n") || resource_path.Contains("\r") || resource_path.Contains("\t") || resource_path.Contains("\v") || resource_path.Contains("\0") || resource_path.Contains("/") || resource_path.Contains("*") || resource_path.Contains("?") || resource_path.Contains("\"") || resource_path.Contains("<") || resource_path.Contains(">") || resource_path.Contains("|"))
            {
                resource_path = resource_path.Replace("\a", "");
                resource_path = resource_path.Replace("\b", "");
                resource_path = resource_path.Replace("\f", "");
                resource_path = resource_path.Replace("\n", "");
                resource_path = resource_path.Replace("\r", "");
                resource_path = resource_path.Replace("\t", "");
                resource_path = resource_path.Replace("\v", "");
                resource_path = resource_path.Replace("\0", "");
                resource_path = resource_path.Replace("*", "");
                resource_path = resource_path.Replace("?", "");
                resource_path = resource_path.Replace("\"", "");
                resource_path = resource_path.Replace("<", "");
                resource_path = resource_path.Replace(">", "");
                resource_path = resource_path.Replace("|", "");
                resource_path = resource_path.Replace("/", "");
            }
            destFilePath = resource_path;
            RPCFTLog.WriteLogFile("final path: " + destFilePath);
            // Data goes to a ".rpctemp" file beside the destination first. An old temp file is
            // removed before the transfer starts.
            string tempFile = destFilePath + ".rpctemp";
            if (File.Exists(tempFile))
            {
                try
                {
                    File.SetAttributes(destFilePath, FileAttributes.Normal);
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Couldnot delete " + destFilePath + "[" + ex.ToString() + "]");
                    // When the old temp file cannot be handled, a random suffix from RandomString
                    // gives this transfer a different temp name.
                    tempFile = destFilePath + "." + RandomString();
                }

            }

            RPCFTLog.WriteLogFile("RFH Starting Download for " + destFilePath + "in con : " + con);
            Byte[] fileLenBuf = new Byte[8];
            // The file length is 8 bytes in native byte order and is also kept in m_Size.
            SocketCommunication.GetInstance.Receive(ref fileLenBuf, 8, 0, con);
            Int64 fileLen = m_Size = BitConverter.ToInt64(fileLenBuf, 0);

            // With a newer host version on a non-Mac host, a negative length means nothing more
            // follows for this file. A length of 0 goes on to read the last-modified string and
            // restore an empty file.
            if (fileLen < 0 && VersionCheckForAckFix() >= 0 && !App.ISHostMAC)
            {
                RPCFTLog.WriteLogFile("Entered into new 0 kb flow");
                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile("fileLen < 0");
                return;
            }

            // For older host versions or Mac hosts, any length below 1, including 0, ends the file
            // here without reading more from the socket.
            if (fileLen < 1 && VersionCheckForAckFix() < 0 || (fileLen < 1 && App.ISHostMAC))
            {
                RPCFTLog.WriteLogFile("Entered into old 0 kb flow");
                if (App.TestingLogEnable)
                    RPCFTLog.WriteLogFile("fileLen < 1");
                return;
            }

            // The last-modified string is read as a 4-byte length followed by that many UTF-8
            // bytes, and is also kept in m_strLMD.
            Byte[] strLMDLen = new Byte[4];
            SocketCommunication.GetInstance.Receive(ref strLMDLen, 4, 0, con);
            Int32 strLMDLenValue = BitConverter.ToInt32(strLMDLen, 0);

            Byte[] strLMD = new Byte[strLMDLenValue];
            SocketCommunication.GetInstance.Receive(ref strLMD, strLMDLenValue, 0, con);
            String strLMDValueString = m_strLMD = Encoding.UTF8.GetString(strLMD, 0, strLMDLenValue);
            StartRestoreEngine(destFilePath, fileLen, strLMDValueString, tempFile, ref stopwatch, con);
        }
        /// <summary>
        /// Prints a PDF by starting the executable registered under the App Paths key read here,
        /// with "/p /h" and the quoted file name. It polls once a second for up to five seconds,
        /// then closes and kills the process if it is still running. A missing registry key or a
        /// failed start is only logged.
        /// </summary>
        public void Printpdf(string pdfFileName)
        {
            try
            {
                string adobePath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("App Paths").OpenSubKey("AcroRd32.exe").GetValue(string.Empty).ToString();
                Process proPrintFile = Process.Start(new ProcessStartInfo()
                {
                    Verb = "print",
                    FileName = adobePath,
                    Arguments = string.Format("/p /h \"{0}\"", pdfFileName),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                });
                proPrintFile.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Each loop sleeps 1000 ms. When loopcount reaches 5, about five seconds have
                // passed, the loop breaks, and the kill step runs.
                int loopcount = 0;
                while (!proPrintFile.HasExited)
                {
                    Thread.Sleep(1000);
                    loopcount++;
                    if (loopcount == 5)
                    {
                        break;
                    }
                }
                if (!proPrintFile.HasExited)
                {
                    proPrintFile.CloseMainWindow();
                    proPrintFile.Kill();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in Printpdf.[" + e.ToString() + "]");
            }
        }
        /// <summary>
        /// Receives print data from connection 0 into a file under App.dataPath, then prints it
        /// through PrintImage and reports the result in Progress. A socket failure closes the file
        /// and rethrows, so printing is skipped.
        /// </summary>
        private void StartPrintEngine(String ext, String name)
        {
            ext = ext.Trim();
            String tempFile = string.Empty;
            RPCFTLog.WriteLogFile("datapath " + App.dataPath);
            string data = string.Empty;
            data = (App.dataPath).TrimEnd('\\');
            if (!Directory.Exists(data + @"\RemotePC"))
            {
                Directory.CreateDirectory(data + @"\RemotePC");
            }
            // A non-empty name always wins. ext is used only for the default name, giving
            // "rpc.<ext>", or "rpc.tif" when ext is empty.
            if (string.IsNullOrEmpty(ext))
            {
                if (string.IsNullOrEmpty(name))
                {
                    tempFile = data + @"\RemotePC\rpc.tif";
                }
                else
                {
                    tempFile = data + @"\RemotePC\" + name;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(name))
                {
                    tempFile = data + @"\RemotePC\rpc." + ext;
                }
                else
                {
                    tempFile = data + @"\RemotePC\" + name;
                }
            }
            RPCFTLog.WriteLogFile("FilePath: " + tempFile);
            FileStream fileout = null;

            try
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while deleting the file " + tempFile + ex.ToString());
                // When the old file cannot be deleted, a new random 10-character name with ".pdf"
                // is used, whatever ext was.
                tempFile = data + @"\RemotePC\" + GenerateRandomName() + ".pdf";
                RPCFTLog.WriteLogFile("FilePath: " + tempFile);
            }

            // Append mode adds to any file that still exists at this path. After a successful
            // delete, the file starts out empty.
            fileout = new FileStream(tempFile, System.IO.FileMode.Append, FileAccess.Write);
            try
            {
                // Each chunk is a 4-byte length followed by that many bytes, and a length below 1
                // ends the data. For example, chunks of 1024, 1024 and 300 followed by 0 write
                // 2348 bytes.
                while (true)
                {
                    byte[] initial = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref initial, 4, 0, 0);
                    int initialLen = BitConverter.ToInt32(initial, 0);
                    if (initialLen < 1)
                    {
                        RPCFTLog.WriteLogFile("initialLen < 1 :" + initialLen.ToString());
                        break;
                    }

                    byte[] NormalData = new byte[initialLen];
                    SocketCommunication.GetInstance.Receive(ref NormalData, initialLen, 0, 0);
                    if (NormalData == null)
                    {
                        RPCFTLog.WriteLogFile("NormalData is null");
                    }
                    if (NormalData.Length != 0)
                    {
                        // A failed write is logged and that chunk is dropped, but receiving goes
                        // on. The printed file can then be shorter than what was sent.
                        try
                        {
                            fileout.Write(NormalData, 0, NormalData.Length);
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("Couldnot write the file at " + tempFile + "\n e: " + e.Message.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The file is flushed and closed before rethrowing so its handle is not left open.
                // The caller still gets the receive exception.
                if (fileout != null)
                {
                    fileout.Flush(true);
                    fileout.Close();
                    fileout = null;
                    RPCFTLog.WriteLogFile("Exception StartPrintEngine" + e.ToString());
                }

                throw e;
            }

            if (fileout != null)
            {
                fileout.Flush(true);
                fileout.Close();
                fileout = null;
            }
            RPCFTLog.WriteLogFile("Yet to print ");
            
            try
            {
                if (!string.IsNullOrEmpty(tempFile))
                {
                    if (File.Exists(tempFile))
                    {
                        // Progress belongs to the UI thread, so its text is set through its
                        // Dispatcher. Invoke waits until the text has been updated.
                        Progress.Dispatcher.Invoke(DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                        {
                            Progress.Text = Properties.strings.Text_Printing;
                        });

                        PrintImage(tempFile);

                        // App.bCancel is checked only after PrintImage returns, to choose between
                        // the cancelled and completed messages.
                        if (App.bCancel)
                        {
                            Progress.Dispatcher.Invoke(DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                            {
                                Progress.Text = Properties.strings.Text_RemotePCprintingcancelled;
                            });
                        }
                        else
                        {
                            Progress.Dispatcher.Invoke(DispatcherPriority.DataBind, (System.Windows.Forms.MethodInvoker)delegate
                            {
                                Progress.Text = Properties.strings.Text_RemotePCprintingcompleted;
                            });
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(tempFile + " - file not found");
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("RemoteFile not transffered, no printing.");
                }
            }
            catch (Exception pe)
            {
                RPCFTLog.WriteLogFile("Could not load file or assembly 'Spire.Pdf, Opening pdf file with default viewer [" + pe.ToString() + "]");
                // When printing throws, the file is opened with the shell's default handler
                // instead. .NET Framework starts processes with UseShellExecute true by default.
                // This happens only when IsPrintedDocument accepts the file.
                ProcessStartInfo pInfo = new ProcessStartInfo { FileName = tempFile.Trim() };
                Process pro = new Process { StartInfo = pInfo };
                if (IsPrintedDocument(tempFile))
                    pro.Start();
            }
        }
		/// <summary>
		/// Returns the first 10 hex characters of a new GUID with its dashes removed, such as
		/// "3f2a9c01b7". It is used as a fallback print file name.
		/// </summary>
		public string GenerateRandomName()
        {
            return System.Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 10);
        }
    }
}
