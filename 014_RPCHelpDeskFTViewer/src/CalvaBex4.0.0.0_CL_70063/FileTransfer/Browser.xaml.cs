/*
 * Reports file-transfer session activity from this WPF window to a remote web API.
 * HttpRequestforStartTimeAPI, reached through UpdateSessionStartTime, gathers credentials and
 * machine details from RPCSettings.ini and posts a form-encoded start-time record. On a SUCCESS
 * reply it stores the returned unique_id as FTSessionID, which UploadFTLog later reads back to
 * post a JSON log body from disk, so a start-time call has to succeed before an upload log can
 * carry a session ID. Both requests install ValidateServerCertificate as the process-wide
 * certificate callback, take proxy credentials from GetProxyCredentials, and turn a server error
 * status into a log line and a false result. GetMACAddress supplies the machine ID when the
 * settings file has none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Printing;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using Spire.Pdf;
using Spire.Pdf.Graphics;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    /// 
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {

      
        /// <summary>
        /// Starts as false, since new bool() is the default value. UpdateSessionStartTime sets it
        /// to true after the start-time request returns, whatever that request's result was.
        /// </summary>
        public bool IsStartSession = new bool();

        /// <summary>
        /// Returns false only on a timeout or on the FORBIDDEN, UNAUTHORIZED or
        /// INTERNAL_SERVER_ERROR error statuses. Every other path falls through to return true,
        /// including a success, BAD_REQUEST, an unknown status and any exception caught by the
        /// outer handler.
        /// </summary>
        private bool UploadFTLog()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            // Reads FTSessionID with App.hostMacID, the same arguments HttpRequestforStartTimeAPI
            // passes when it writes the server's unique_id. A value is therefore only present here
            // after a successful start-time call.
            string sessionId = ini.Read("FTSessionID", App.hostMacID);

            // Two-step lookup: the stored viewer name is used as the key under which that viewer's
            // own auth token is read.
            string viewerName = ini.Read("Username", "DesktopIconClick");
            string authToken = ini.Read(viewerName, "AT");

            string viewerAuthToken = ini.Read("ViewerAT", "AT");

            // These parameters travel in the query string, because the request body is the JSON
            // file. The token field carries the viewer token and proxy_topic carries the per-user
            // token. The transfer type and status are always sent as UPLOAD and SUCCESS.
            string encodePostData = HttpUtility.UrlEncode("session_id") + "=" + HttpUtility.UrlEncode(sessionId) + "&"
                                  + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerAuthToken) + "&"
                                  + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(authToken) + "&"
                                  + HttpUtility.UrlEncode("transfer_type") + "=" + HttpUtility.UrlEncode("UPLOAD") + "&"
                                  + HttpUtility.UrlEncode("Trasnfer_status") + "=" + HttpUtility.UrlEncode("SUCCESS");

            try
            {
                try
                {
                    // Assigning to ServicePointManager replaces the callback for every later HTTPS
                    // request in the process, not just this one. The empty catch means a failure
                    // here does not stop the request.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                            new System.Net.Security.RemoteCertificateValidationCallback
                            (
                                ValidateServerCertificate
                            );
                }
                catch (Exception e)
                {

                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://web1.example/rpcnew/api/v1/filetransfer/logs?" + encodePostData);
                // 12000 ms is 12 seconds. If the wait runs past it, a WebException with Status
                // Timeout is raised, and the catch below turns that into a false result.
                request.Timeout = 12000;
                request.Method = "POST";
                // Keeps the request's default proxy and only attaches credentials to it. When
                // GetProxyCredentials finds no proxy type 1 or 2, both strings stay empty and an
                // empty NetworkCredential is set.
                IWebProxy proxy = request.Proxy;
                string proxy_uname = string.Empty;
                string proxy_password = string.Empty;
                GetProxyCredentials(ref proxy_uname, ref proxy_password);
                proxy.Credentials = new NetworkCredential(proxy_uname, proxy_password);
                request.Proxy = proxy;
                // The body comes from a fixed path. If the file is missing, the exception is not a
                // WebException, so it reaches the outer catch and the method returns true.
                string body = File.ReadAllText("C:\\ProgramData\\CalvaBex\\a.json");
                RPCFTLog.WriteLogFile(body);
                byte[] buffer = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json";
                // ContentLength must be the UTF-8 byte count rather than the character count (an
                // "é" counts as 2 bytes), and it must be set before GetRequestStream is called.
                request.ContentLength = buffer.Length;
                // A fixed three-part Version formats back unchanged, so the user agent ends in
                // ":7.6.39" no matter what the settings file says.
                Version appVersion = new Version("7.6.39");
                request.UserAgent = "CalvaBex Windows:" + appVersion;
                // Writing and closing the request stream sends the body. GetResponse then throws a
                // WebException for non-success HTTP statuses, so server error replies go to the
                // catch below rather than the code here.
                Stream postStream = request.GetRequestStream();
                postStream.Write(buffer, 0, buffer.Length);
                postStream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                // This branch only writes a log line. Execution continues and the response body is
                // read either way.
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    if (response != null)
                    {
                        RPCFTLog.WriteLogFile("NO INTERNET: UploadFTLog - " + response.StatusCode);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("NO INTERNET: UploadFTLog : response null");
                    }
                }
                string authResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                RPCFTLog.WriteLogFile("UploadFTLog - authResult - [" + authResult + "]");

                // JavaScriptSerializer returns a JSON object as Dictionary<string, object>, and
                // the as-cast yields null for any other top-level shape. MaxJsonLength is raised
                // so a large reply is not rejected.
                JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var collection = js.DeserializeObject(authResult) as Dictionary<string, object>;


                object code = new object();
                string viewerusername = string.Empty, viewerpasswrd = string.Empty, codestatus = string.Empty;
                // The code value is compared as text, so a numeric 200 in the JSON becomes "200"
                // through ToString.
                if (collection.TryGetValue("code", out code))
                {
                    codestatus = code.ToString();
                }
                if (codestatus == "200")
                {
                    if (collection.TryGetValue("message", out code))
                    {
                        string codeString = code.ToString();
                        // The cast requires message to be a JSON object. If it is a string
                        // instead, the InvalidCastException goes to the outer catch.
                        Dictionary<string, object> messageData = (Dictionary<string, object>)code;

                        object total = new object(), failures = new object(), successFull = new object();
                        string totalCount = string.Empty, failureCount = string.Empty, successFullCount = string.Empty;
                        if (messageData.TryGetValue("total", out total))
                        {
                            totalCount = total.ToString();
                        }

                        if (messageData.TryGetValue("failures", out failures))
                        {
                            failureCount = failures.ToString();
                        }


                        // The key is spelled successfull and must match the reply exactly, or the
                        // count stays empty.
                        if (messageData.TryGetValue("successfull", out successFull))
                        {
                            successFullCount = successFull.ToString();
                        }

                    }
                }
                else
                {
                    // Logged whenever the reply's code is not "200", including when the code key
                    // is absent.
                    RPCFTLog.WriteLogFile("Start time api given wrong result");
                }

            }
            catch (WebException ex)
            {
                // A timeout is handled before ex.Response is touched, because a timed-out request
                // has no response to read.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    RPCFTLog.WriteLogFile("UploadFTLog - WebRequest timeout[" + ex.ToString() + "]");
                    return false;
                }

                try
                {
                    // When ex.Response is null, as after a connection failure, the resulting
                    // exception is caught at the inner handler and the method still returns true.
                    using (Stream stream = ex.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string status = string.Empty;
                            string error = string.Empty;
                            try
                            {
                                // The error body is expected to be an object with a status field
                                // and an errors array whose first entry has a description.
                                String responseFromServer = reader.ReadToEnd();
                                var jSerializer = new JavaScriptSerializer();
                                jSerializer.MaxJsonLength = Int32.MaxValue;
                                var collection = jSerializer.DeserializeObject(responseFromServer) as Dictionary<string, object>;

                                object checkStatus = new object();
                                if (collection.TryGetValue("status", out checkStatus))
                                {
                                    status = checkStatus.ToString();

                                    // The same text is parsed a second time into the typed
                                    // RootObject so the errors list can be read with its
                                    // description field. The error text is taken only from the
                                    // first entry.
                                    RootObject root = jSerializer.Deserialize<RootObject>(responseFromServer);

                                    var tempcontainer = root.errors.FirstOrDefault();
                                    if (tempcontainer != null)
                                    {
                                        error = tempcontainer.description;
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                // A parse failure leaves status empty, so the switch falls to its
                                // default branch and the method returns true.
                                RPCFTLog.WriteLogFile(" UploadFTLog - WebException [ " + ex1);

                            }

                            // Maps the server's status to a result. FORBIDDEN, UNAUTHORIZED and
                            // INTERNAL_SERVER_ERROR return false, while BAD_REQUEST and any other
                            // value only log and continue to return true.
                            switch (status)
                            {
                                case "FORBIDDEN":
                                    RPCFTLog.WriteLogFile(" UploadFTLog - FORBIDDEN [ " + error);

                                    return false;
                                case "UNAUTHORIZED":

                                    // All three UNAUTHORIZED branches log and return false. They
                                    // differ only in the exact message text they match.
                                    if (error == "Canceled User")
                                    {
                                        RPCFTLog.WriteLogFile(" UploadFTLog - UNAUTHORIZED [ " + error);

                                        return false;
                                    }
                                    else if (error == "Invalid username or password")
                                    {
                                        RPCFTLog.WriteLogFile("UploadFTLog - UNAUTHORIZED [ " + error);


                                        return false;
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile("UploadFTLog - UNAUTHORIZED " + error);

                                        return false;
                                    }
                                case "INTERNAL_SERVER_ERROR":
                                    RPCFTLog.WriteLogFile("UploadFTLog - INTERNAL_SERVER_ERROR [" + error + "]");

                                    return false;
                                case "BAD_REQUEST":
                                    RPCFTLog.WriteLogFile("BAD_REQUEST [" + error + "]");
                                    break;
                                default:
                                    RPCFTLog.WriteLogFile("Error occured error type [" + error + "]");
                                    break;
                            }
                        }
                }
                catch (Exception exc)
                {
                    RPCFTLog.WriteLogFile("Exception @ UploadFTLog Inner :  Exception [" + exc + "]");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ UploadFTLog Outer :  Exception [" + ex + "]");
            }
            return true;
        }

        /// <summary>
        /// The boolean result of the request is ignored. IsStartSession is set after the call
        /// returns, so it becomes true whether or not a session ID was stored.
        /// </summary>
        private void UpdateSessionStartTime()
        {
            HttpRequestforStartTimeAPI();

            IsStartSession = true;// To update start time 
        }

        /// <summary>
        /// Writes to the ref parameters only when the proxy type is "1" or "2". Otherwise the
        /// caller's values are left unchanged, which is why both callers start with empty strings.
        /// </summary>
        public void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string proxytype = ini.Read("proxytype", "Proxy Settings");

            if (proxytype == "1" || proxytype == "2")// NON  or Auth Proxy , no need to get cred in NON proxy environment
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }



        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None. Any policy error, such
        /// as a name mismatch or an untrusted chain, is logged and rejected, which makes the
        /// request fail with a WebException. The try block only guards the logging.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                 System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    RPCFTLog.WriteLogFile("Certificate validation success");
                    return true;
                }
                else
                {
                    RPCFTLog.WriteLogFile("Certificate validation error");
                    return false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ValidateServerCertificate [" + ex.ToString() + "]");
            }

            return false;
        }

        /// <summary>
        /// Returns an adapter MAC address as hex digits without separators, or an empty string when
        /// none is found. PrevMACID must not be null, because it is trimmed before any other check.
        /// A non-blank PrevMACID is searched for exactly, with the first candidate kept as a
        /// fallback; a blank one simply takes the first adapter found.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        {
            string macaddress = string.Empty;

            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string tempmacaddress = string.Empty;
                try
                {
                    //get the mac address of those pci devices whose pnpdeviceid contains pci\
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    System.Management.ManagementObjectCollection collection = searcher.Get();
                    foreach (System.Management.ManagementObject mo in collection)
                    {
                        // Keeps only adapters whose PNPDeviceID contains PCI\, meaning devices on
                        // the PCI bus. WMI reports a MAC as, for example, 00:1A:2B:3C:4D:5E, and
                        // removing the colons gives 001A2B3C4D5E, the same format used for
                        // comparison.
                        if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            macaddress = mo["MACAddress"].ToString();
                            macaddress = macaddress.Replace(":", String.Empty);
                            // An exact match with the stored ID wins and ends the search.
                            // Otherwise the first PCI address is remembered, and macaddress is
                            // cleared so that, without an exact match, it is empty after the loop
                            // and the interface scan below runs.
                            if (PrevMACID == macaddress)
                            {
                                tempmacaddress = macaddress;
                                break;//its the exact mac id
                            }
                            if (string.IsNullOrEmpty(tempmacaddress.Trim()))
                            {
                                tempmacaddress = macaddress;
                            }
                            macaddress = string.Empty;
                        }

                    }

                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                //if MAC Address core is empty then check interface properties
                if (string.IsNullOrEmpty(macaddress.Trim()))
                {
                    // For gettingthe current MACadress fromtthe Local system
                    // For Emded & 3rd party solutions with loopback, we need to get the Physical interface MAC
                    NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                    foreach (NetworkInterface adapter in nics)
                    {
                        if (macaddress != String.Empty)
                        {
                            break;
                        }
                        IPInterfaceProperties properties = adapter.GetIPProperties();

                        // GetPhysicalAddress().ToString() yields uppercase hex without separators,
                        // so it compares directly with the WMI form. Because tempmacaddress
                        // already holds the first PCI address when one exists, this scan can only
                        // replace it through an exact match.
                        macaddress = adapter.GetPhysicalAddress().ToString();
                        if (PrevMACID == macaddress)
                        {
                            tempmacaddress = macaddress;
                            break; // its the exact mac id
                        }
                        if (string.IsNullOrEmpty(tempmacaddress.Trim()))
                        {
                            tempmacaddress = macaddress;
                        }
                        macaddress = string.Empty;
                    }
                }
                // If there was no exact match, the first candidate found, whether from PCI or from
                // the interface list, is returned.
                if (!string.IsNullOrEmpty(tempmacaddress.Trim()))
                {
                    macaddress = tempmacaddress;
                }
            }
            else
            {
                #region
                try
                {
                    //get the mac address of those pci devices whose pnpdeviceid contains pci\
                    System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    System.Management.ManagementObjectCollection collection = searcher.Get();
                    foreach (System.Management.ManagementObject mo in collection)
                    {
                        // In this mode the first PCI adapter reported by WMI is taken without any
                        // comparison.
                        if (mo["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            macaddress = mo["MACAddress"].ToString();
                            macaddress = macaddress.Replace(":", String.Empty);
                            break;
                        }

                    }

                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                //if MAC Address core is empty then check interface properties
                if (string.IsNullOrEmpty(macaddress.Trim()))
                {
                    // For gettingthe current MACadress fromtthe Local system
                    // For Emded & 3rd party solutions with loopback, we need to get the Physical interface MAC
                    NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                    // Takes the first interface with a non-empty physical address. A loopback
                    // interface reports an empty address, so the loop moves past it, and the check
                    // at the top breaks on the iteration after an address is found.
                    foreach (NetworkInterface adapter in nics)
                    {
                        if (macaddress != String.Empty)
                        {
                            break;
                        }
                        IPInterfaceProperties properties = adapter.GetIPProperties();

                        macaddress = adapter.GetPhysicalAddress().ToString();
                    }
                }
                #endregion
            }



            return macaddress;
        }


        /// <summary>
        /// Returns false on a timeout or on the FORBIDDEN, UNAUTHORIZED or INTERNAL_SERVER_ERROR
        /// statuses, and true otherwise. On a SUCCESS reply it stores the returned unique_id for
        /// UploadFTLog. For three specific UNAUTHORIZED messages it also closes this window.
        /// </summary>
        private bool HttpRequestforStartTimeAPI()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string viewerName = ini.Read("Username", "DesktopIconClick");
            string authToken = ini.Read(viewerName, "AT");
            string viewerAuthToken = ini.Read("ViewerAT", "AT");
            // The machine ID comes from the settings file first. Only when it is blank is
            // GetMACAddress called, and since it is passed that same blank value it runs in
            // first-adapter mode.
            App.viewermacid = ini.Read("ID", "General Settings").Trim();
            if (string.IsNullOrEmpty(App.viewermacid))
            {
                App.viewermacid = GetMACAddress(ini.Read("ID", "General Settings").Trim());

                if (!string.IsNullOrEmpty(App.viewermacid))
                {
                    // A found address is written back so later calls read it from the settings
                    // file instead of querying adapters again.
                    ini.Write("ID", App.viewermacid, "General Settings");
                }
                else
                {
                    App.viewermacid = ini.Read("ID", "General Settings").Trim();
                }
            }
            string viewerip = ini.Read("IP", "General Settings");
            string productversion = ini.Read("ProductVersion", "General Settings");
            string connectedhost = ini.Read("ConnectedHost", "General Settings");
            string proxyServer = ini.Read("Connected Best Proxy", "General Settings");
            string hostip = ini.Read("hostpublicIP", App.hostMacID);
            string encodePostData = string.Empty;
            // Connection types 2 and 4 send the IP stored in settings as viewer_ip, while other
            // types send App.ViewerLocalIP. That is the only difference between the two payloads.
            // start_time and latency are always sent empty.
            if (App.connType == 2 || App.connType == 4)
            {
                 encodePostData = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(authToken) + "&"
                                    + HttpUtility.UrlEncode("start_time") + "=" + HttpUtility.UrlEncode("") + "&"
                                    + HttpUtility.UrlEncode("host_name") + "=" + HttpUtility.UrlEncode(App.decodedhostdesc) + "&"
                                    + HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(App.viewermacid) + "&"
                                    + HttpUtility.UrlEncode("host_ip") + "=" + HttpUtility.UrlEncode(hostip) + "&"
                                    + HttpUtility.UrlEncode("viewer_ip") + "=" + HttpUtility.UrlEncode(viewerip) + "&"
                                    + HttpUtility.UrlEncode("viewer_type") + "=" + HttpUtility.UrlEncode("1") + "&"
                                    + HttpUtility.UrlEncode("proxy_server") + "=" + HttpUtility.UrlEncode(proxyServer) + "&"
                                    + HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("") + "&"
                                    + HttpUtility.UrlEncode("ft_log") + "=" + HttpUtility.UrlEncode("yes");
            }
            else
            {
                encodePostData = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(authToken) + "&"
                                    + HttpUtility.UrlEncode("start_time") + "=" + HttpUtility.UrlEncode("") + "&"
                                    + HttpUtility.UrlEncode("host_name") + "=" + HttpUtility.UrlEncode(App.decodedhostdesc) + "&"
                                    + HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(App.viewermacid) + "&"
                                    + HttpUtility.UrlEncode("host_ip") + "=" + HttpUtility.UrlEncode(hostip) + "&"
                                    + HttpUtility.UrlEncode("viewer_ip") + "=" + HttpUtility.UrlEncode(App.ViewerLocalIP) + "&"
                                    + HttpUtility.UrlEncode("viewer_type") + "=" + HttpUtility.UrlEncode("1") + "&"
                                    + HttpUtility.UrlEncode("proxy_server") + "=" + HttpUtility.UrlEncode(proxyServer) + "&"
                                    + HttpUtility.UrlEncode("latency") + "=" + HttpUtility.UrlEncode("") + "&"
                                    + HttpUtility.UrlEncode("ft_log") + "=" + HttpUtility.UrlEncode("yes");
            }

            try
            {
                try
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                            new System.Net.Security.RemoteCertificateValidationCallback
                            (
                                ValidateServerCertificate
                            );
                }
                catch (Exception e)
                {

                }
                // Unlike UploadFTLog, the parameters go in the form-encoded body, and the URL
                // carries no query after its question mark.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://web1.example/rpcnew/api/v1/updateStartTime?");
                request.Timeout = 12000;
                request.Method = "POST";
                IWebProxy proxy = request.Proxy;
                string proxy_uname = string.Empty;
                string proxy_password = string.Empty;
                GetProxyCredentials(ref proxy_uname, ref proxy_password);
                proxy.Credentials = new NetworkCredential(proxy_uname, proxy_password);
                request.Proxy = proxy;
                byte[] buffer = Encoding.UTF8.GetBytes(encodePostData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = buffer.Length;
                // Here the user agent takes ProductVersion from the settings file rather than a
                // fixed version.
                request.UserAgent = "CalvaBex Windows:" + productversion;
                Stream postStream = request.GetRequestStream();
                postStream.Write(buffer, 0, buffer.Length);
                postStream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    if (response != null)
                    {
                        RPCFTLog.WriteLogFile("NO INTERNET: URL status code - " + response.StatusCode);
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("NO INTERNET: response null");
                    }
                }
                string authResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                RPCFTLog.WriteLogFile("authResult - [" + authResult + "]");

                JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                var collection = js.DeserializeObject(authResult) as Dictionary<string, object>;


                object code = new object();
                string viewerusername = string.Empty, viewerpasswrd = string.Empty, codestatus = string.Empty;
                // Success is judged by the message field equalling SUCCESS, not by a numeric code
                // as in UploadFTLog.
                if (collection.TryGetValue("message", out code))
                {
                    codestatus = code.ToString();
                }
                if (codestatus == "SUCCESS")
                {
                    if (collection.TryGetValue("unique_id", out code))
                    {
                        string uniqueId = code.ToString();

                        // Stores the ID under the host's section, which is where UploadFTLog reads
                        // FTSessionID from.
                        ini.Write("FTSessionID", uniqueId, App.hostMacID);
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("Start time api given wrong result");
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    RPCFTLog.WriteLogFile("WebRequest timeout[" + ex.ToString() + "]");

                    return false;
                }
                try
                {
                    using (Stream stream = ex.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string status = string.Empty;
                            string error = string.Empty;
                            try
                            {
                                String responseFromServer = reader.ReadToEnd();


                                var jSerializer = new JavaScriptSerializer();
                                jSerializer.MaxJsonLength = Int32.MaxValue;
                                var collection = jSerializer.DeserializeObject(responseFromServer) as Dictionary<string, object>;

                                object checkStatus = new object();
                                if (collection.TryGetValue("status", out checkStatus))
                                {
                                    status = checkStatus.ToString();

                                    RootObject root = jSerializer.Deserialize<RootObject>(responseFromServer);

                                    var tempcontainer = root.errors.FirstOrDefault();
                                    if (tempcontainer != null)
                                    {
                                        error = tempcontainer.description;
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                RPCFTLog.WriteLogFile(" WebException [ " + ex1);
                            }

                            switch (status)
                            {
                                // FORBIDDEN returns false without writing a log line.
                                case "FORBIDDEN":
                                    {
                                        return false;
                                    }
                                case "UNAUTHORIZED":
                                    // For these three messages, Close() shuts this window before
                                    // returning false. Close is a WPF window call that must run on
                                    // the window's dispatcher thread.
                                    if (error == "2FA Status has been changed.")
                                    {
                                        Close();

                                        return false;
                                    }
                                    else if (error == "Canceled User")
                                    {
                                        Close();

                                        return false;
                                    }
                                    else if (error == "Invalid username or password")
                                    {
                                        Close();

                                        return false;
                                    }
                                    else
                                    {
                                        // Any other UNAUTHORIZED message is only logged, and the
                                        // window stays open.
                                        RPCFTLog.WriteLogFile(error);
                                        return false;
                                    }
                                case "INTERNAL_SERVER_ERROR":
                                    RPCFTLog.WriteLogFile("INTERNAL_SERVER_ERROR [" + error + "]");

                                    return false;
                                case "BAD_REQUEST":
                                    RPCFTLog.WriteLogFile("BAD_REQUEST [" + error + "]");
                                    break;
                                default:
                                    RPCFTLog.WriteLogFile("Error occured error type [" + error + "]");
                                    break;
                            }
                        }

                }
                catch (Exception exc)
                {
                    // Reading or parsing the error response failed here, for example because
                    // ex.Response was null. The method still returns true.
                    RPCFTLog.WriteLogFile("Exception @ HttpWebResponseHandle 1 :  Exception [" + exc + "]");
                }

            }
            catch (Exception ex)
            {
                // Any non-web exception, such as a failed cast of the reply, is logged and the
                // method returns true.
                RPCFTLog.WriteLogFile("Exception @ HttpWebResponseHandle 2 :  Exception [" + ex + "]");
            }
            return true;
        }  
    }
}
