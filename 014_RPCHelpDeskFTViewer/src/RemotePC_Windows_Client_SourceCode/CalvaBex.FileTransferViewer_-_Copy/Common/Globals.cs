/*
 * Posts a string body to a web API over HTTPS and reports the result through ref parameters. It
 * also defines the names of global events that the file-transfer processes share. A caller builds
 * WEBAPICALL with a timeout and then calls ExecutePostURL. That method reads proxy credentials and
 * the product version from RPCSettings.ini, sets process-wide TLS 1.2 and certificate-validation
 * options, sends the body as UTF-8, and returns true with the body in response only on HTTP 200.
 * On a WebException it parses the error body as WEBAPIExecptionClass to fill the status and first
 * error description; in every failure case it returns false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Policy;
using ObbeZa.Properties;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.InteropServices.ComTypes;
using Ninja.WebSockets;
using WebSocketClient;
using System.Windows;

namespace ObbeZa.Common
{
    /// <summary>
    /// Names for named kernel events. The Global\ prefix puts them in the namespace shared by all
    /// terminal sessions, so processes in different sessions open the same object. The values are
    /// built once, at type initialization, from ProductInfo.PrefixForGlobalEvents.
    /// </summary>
    static internal class PredefinedGlobalEvents
    {
        public static string EVENT_REMOTE_FT_RETRY = @"Global\" + ProductInfo.PrefixForGlobalEvents + @"FileTransferRetry";
        public static string EVENT_STOP_FT = @"Global\" + ProductInfo.PrefixForGlobalEvents + @"StopFileTransfer";
        public static string EVENT_UPDATE_FT_SESSION_START = @"Global\" + ProductInfo.PrefixForGlobalEvents + @"UpdateFileTransferSessionStartTime";
        public static string EVENT_UDP_FT_VIEWER = @"Global\" + ProductInfo.PrefixForGlobalEvents + @"UDPFTViewerEvent";
    }

    class WEBAPICALL
    {
        string AGENT = "RemotePC Windows:";

        /// <summary>
        /// Request timeout in milliseconds, copied into HttpWebRequest.Timeout. The constructor
        /// always overwrites this default of 12000 (12 seconds).
        /// </summary>
        public int HTTPTimeOut = 12000;
        /// <summary>
        /// Sent in the User-Agent after AGENT. ExecutePostURL replaces it with ProductVersion from
        /// RPCSettings.ini on every call, so this initial value only holds before the first post.
        /// </summary>
        public string Version = App.ProductVersion;
        public WEBAPICALL(int timeout)
        {
            HTTPTimeOut = timeout;
        }
        /// <summary>
        /// response is written only on an HTTP 200. webAPIExecptionStatus and webAPIExecptionError
        /// are written only on a non-200 result or a parsed WebException body, so in every other
        /// case they keep whatever the caller passed in.
        /// </summary>
        public bool ExecutePostURL(string url, string postData, string contenttype, ref string response, ref string webAPIExecptionStatus, ref string webAPIExecptionError)
        {
            bool bResult = false;
            try
            {
                string Proxy_Uname = "";
                string Proxy_password = "";

                GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);

                IniFile installsettings = new IniFile("RPCSettings.ini");
                Version = installsettings.Read("ProductVersion", "General Settings");

                RPCFTLog.WriteLogFile("ExecutePostURL URL : " + url);
                // ServicePointManager settings are process-wide, so these assignments affect every
                // later HttpWebRequest in the application, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                if (!App.bByPassCertificateValidation)
                {
                    ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = null;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = HTTPTimeOut;
                request.Method = "POST";

                var proxy = request.Proxy;
                request.Proxy = proxy;
                // Credentials go on the request's default proxy. When proxytype is not 1 or 2 they
                // are empty strings rather than absent.
                proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                request.ContentType = contenttype;
                // ContentLength must equal the UTF-8 byte count, not the string length: "é" is one
                // char but two bytes.
                request.ContentLength = byteArray.Length;

                request.UserAgent = AGENT + Version;
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                HttpWebResponse responseFRomServer;

                using (responseFRomServer = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 counts as success. Another success code such as 204 comes here and
                    // is reported as NO INTERNET, while error statuses such as 404 or 500 make
                    // GetResponse throw and go to the WebException branch.
                    if (responseFRomServer != null && responseFRomServer.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(responseFRomServer.GetResponseStream());
                        response = reader.ReadToEnd();

                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("ExecutePostURL response : " + response);
                        }

                        bResult = true;
                        responseFRomServer.Close();
                        reader.Close();
                    }
                    else
                    {
                        webAPIExecptionStatus = "NO INTERNET";
                        RPCFTLog.WriteLogFile("ExecutePostURL webAPIExecption 1 : " + webAPIExecptionStatus);
                    }
                }
            }
            catch (WebException ex)
            {
                RPCFTLog.WriteLogFile("ExecutePostURL WebException");
                try
                {
                    if (ex != null)
                    {
                        RPCFTLog.WriteLogFile("ExecutePostURL WebException : " + ex.ToString());

                        // Response is null when no HTTP reply arrived (DNS failure, timeout,
                        // refused connection). Then the ref outputs stay untouched and only a
                        // server-sent error body reaches the JSON parsing.
                        if (ex.Response != null)
                        {
                            using (var stream = ex.Response.GetResponseStream())
                            using (var sr = new StreamReader(stream))
                            {
                                string Responsedata = sr.ReadToEnd();
                                RPCFTLog.WriteLogFile("ExecutePostURL webAPIExecption 2 : " + Responsedata);
                                WEBAPIExecptionClass webSRApiExecpion = null;
                                try
                                {
                                    // A body that is not JSON throws here and a literal null
                                    // yields null; both leave the outputs unchanged. Only
                                    // errors[0] is kept:
                                    // {"status":"FAILED","errors":[{"description":"x"},{"description":"y"}]}
                                    // gives status FAILED and error x.
                                    webSRApiExecpion = Newtonsoft.Json.JsonConvert.DeserializeObject<WEBAPIExecptionClass>(Responsedata);
                                }
                                catch (Exception)
                                {

                                }
                                if (webSRApiExecpion != null)
                                {
                                    webAPIExecptionStatus = webSRApiExecpion.status;
                                    if (webSRApiExecpion.errors != null && webSRApiExecpion.errors.Count > 0)
                                    {
                                        webAPIExecptionError = webSRApiExecpion.errors[0].description;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    RPCFTLog.WriteLogFile("Exception @ ExecutePostURL 2 " + exp.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ExecutePostURL " + ex.ToString());
                return bResult;
            }
            return bResult;
        }

        /// <summary>
        /// Fills the credentials only when proxytype in the Proxy Settings section reads exactly
        /// "1" or "2". For any other value the caller's empty strings remain.
        /// </summary>
        private void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            IniFile installsettings = new IniFile("RPCSettings.ini");
            string Proxytype = installsettings.Read("proxytype", "Proxy Settings");
            if (Proxytype == "1" || Proxytype == "2")
            {
                Proxy_Uname = installsettings.Read("username", "Proxy Settings");
                Proxy_password = installsettings.Read("password", "Proxy Settings");
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the framework reported no policy errors. A name
        /// mismatch or an untrusted chain returns false, and the request then fails with a
        /// WebException.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                RPCFTLog.WriteLogFile("Certificate validation error - RPCWebC");
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }

    /// <summary>
    /// Shape of the JSON error body deserialized in ExecutePostURL; only status and errors are read
    /// there.
    /// </summary>
    public class WEBAPIExecptionClass
    {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        public List<WebAPIExecptionError> errors { get; set; }
    }

    public class WebAPIExecptionError
    {
        public string description { get; set; }
    }
}
