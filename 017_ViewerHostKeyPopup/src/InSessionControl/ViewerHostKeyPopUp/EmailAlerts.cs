/*
 * Sends a computer-restart alert to a web endpoint as a form-encoded HTTP POST, taking its inputs
 * from RPCSettings.ini. RestartComputer is the entry point. It takes an access token from the ini
 * file, falling back first to a per-user host token and then to CheckValidAccessToken. It builds
 * the body with EncodeData and posts it. Both network calls look up the optional local proxy
 * through CheckIfThereIsLocalProxy, which writes the instance's proxy fields, and
 * PopulateLocalProxy applies those fields to the request. Failures are reported through the bool
 * return value, the ref result string and the log rather than by throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace ViewerHostKeyPopup
{
    public class EmailAlerts
    {
        /// <summary>
        /// Proxy settings, filled by reference from the LocalProxy ini section whenever a request
        /// finds the proxy enabled; PopulateLocalProxy reads the username and password from these
        /// fields.
        /// </summary>
        public string m_proxyname = "";
        public int m_proxyport;
        public string m_proxyusername = "";
        public string m_proxypassword = "";

        /// <summary>
        /// Prefix of the User-Agent header; App.Version is appended to it on each request.
        /// </summary>
        public string AGENT = "CalvaBex Windows:";
        /// <summary>
        /// Timeout in milliseconds applied to each request: 12 * 1000 = 12 seconds.
        /// </summary>
        public int HTTPTIMEOUT = 12 * 1000;

        /// <summary>
        /// Alert endpoints, one per computer event; RestartComputer posts to RestartComputerURL.
        /// </summary>
        public const string AddComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/added";
        public const string RemoveComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/removed";
        public const string RenameComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/renamed";
        public const string DisabledComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/disabled";
        public const string UninstallComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/uninstalled";
        public const string RestartComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/restarted";
        public const string MoveComputerURL = "https://web1.helpdesk.example/rpcnew/api/emailAlerts/computer/moved";

        /// <summary>
        /// Endpoint that CheckValidAccessToken posts a token to in order to check it.
        /// </summary>
        public const string GetHostListURL_post = "https://www1.helpdesk.example/cgi-bin/rpc/v1/insession_indicator_new.cgi";

        /// <summary>
        /// ServicePointManager.SecurityProtocol is process-wide, so this setting applies to every
        /// later request made through ServicePointManager in the process, not only to this class's
        /// requests.
        /// </summary>
        public EmailAlerts()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11
                                        | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Posts a restart alert for computerName and returns true only when the server answers 200
        /// OK, with the response body placed in result; any other outcome sets result to "Error"
        /// and returns false.
        /// </summary>
        public bool RestartComputer(string computerName, string viewer_pt, ref string result)
        {
            bool bStatus = false;
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                // The username names the ini section that holds this user's host token and proxy
                // topic.
                string iniUsername = iniFile.Read("Username", "RegSettings");

                string accessToken = GetAccessToken();

                // Token fallback order: ViewerAT in section AT, then HostAT in the user's section,
                // then the token that CheckValidAccessToken gets the server to accept.
                if (string.IsNullOrEmpty(accessToken))
                {
                    accessToken = iniFile.Read("HostAT", iniUsername);
                }
                string proxy_topic = iniFile.Read("HostPT", iniUsername);


                string at = (!string.IsNullOrEmpty(accessToken)) ? accessToken : string.Empty;
                if(string.IsNullOrEmpty(at))
                {
                    // CheckValidAccessToken leaves at unchanged when the server rejects the token
                    // or the call throws, so in that case the body is built with an empty token.
                    CheckValidAccessToken(ref at);
                }

                string postData = string.Empty;
                postData = EncodeData(at, viewer_pt,proxy_topic, computerName);
                Log.WriteLogFile("EMAIL : PostData length : " + postData.Length);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(RestartComputerURL);
                webRequest.Timeout = HTTPTIMEOUT;
                webRequest.Method = "POST";

                // Proxy settings are re-read from the ini file on every call; an unparsable port
                // throws, and the catch below treats that as a failed request.
                if (CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword))
                {
                    PopulateLocalProxy(ref webRequest, m_proxyname, m_proxyport);
                }

                // URL-encoded text is pure ASCII, so the byte count equals the character count and
                // ContentLength matches the body.
                byte[] data = Encoding.ASCII.GetBytes(postData);

                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = data.Length;
                webRequest.UserAgent = AGENT + App.Version;

                Stream stream = webRequest.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                // GetResponse throws WebException for error statuses (4xx, 5xx), so those reach
                // the catch block; the else branch sees only other non-200 responses.
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    System.IO.StreamReader reader = new System.IO.StreamReader(httpWebResponse.GetResponseStream());
                    result = reader.ReadToEnd();
                    Log.WriteLogFile("EMAIL : SendEmail Alert - Restart Result [" + result + "]");
                    httpWebResponse.Close();
                    reader.Close();
                    bStatus = true;
                }
                else
                {
                    result = "Error";
                    Log.WriteLogFile("EMAIL : Error while sending restart computer request.");
                }
            }
            catch (Exception ex)
            {
                result = "Error";
                Log.WriteLogFile("EMAIL : Exception @ SendEmail Alert - Restart  [" + ex.ToString() + "]");
            }

            return bStatus;
        }

        /// <summary>
        /// Reads ViewerAT from section AT and posts it to the host-list endpoint. If the reply is
        /// 200 OK and lacks the no-such-active-token error text, the trimmed token is written to
        /// accessToken and the method returns true. Otherwise, including on any exception,
        /// accessToken is left untouched and the method returns false.
        /// </summary>
        public bool CheckValidAccessToken(ref string accessToken)
        {
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string token = iniFile.Read("ViewerAT", "AT");
                
                string postData = "";
                // The body carries a single field; for example, a token "ab cd" becomes
                // token=ab+cd.
                postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token);

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(GetHostListURL_post);
                webRequest.Timeout = HTTPTIMEOUT;
                webRequest.Method = "POST";

                if (CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword))
                {
                    PopulateLocalProxy(ref webRequest, m_proxyname, m_proxyport);
                }
                byte[] data = Encoding.ASCII.GetBytes(postData);

                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = data.Length;
                webRequest.UserAgent = AGENT + App.Version;

                System.IO.Stream stream = webRequest.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse())

                if (httpWebResponse != null)
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        System.IO.StreamReader reader = new System.IO.StreamReader(httpWebResponse.GetResponseStream());
                        string result = reader.ReadToEnd();
                        // The server reports an unknown token in the body text rather than through
                        // the status code, so the body has to be searched.
                        if (!result.Contains("Error: No such Active Token Found"))
                        {
                            accessToken = token.Trim();
                        }
                        else
                        {
                            return false;
                        }                                                                        
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Routes the request through proxyIp:poxyPort, and attaches credentials only when the
        /// proxy username field is non-empty.
        /// </summary>
        private void PopulateLocalProxy(ref HttpWebRequest webRequest, string proxyIp, int poxyPort)
        {
            webRequest.Proxy = new WebProxy(proxyIp, poxyPort);
            if (!string.IsNullOrEmpty(m_proxyusername))
            {
                webRequest.Proxy.Credentials = new NetworkCredential(m_proxyusername, m_proxypassword);
            }
        }

        /// <summary>
        /// Returns true when enableProxy is "1" in the LocalProxy section, writing the address and
        /// port into the ref arguments. Username and password are written only when Authentication
        /// is also "1". int.Parse throws on a missing or non-numeric port, and both callers catch
        /// that exception.
        /// </summary>
        private bool CheckIfThereIsLocalProxy(ref string proxyName, ref int proxyPort, ref string proxyUsername, ref string proxyPwd)
        {
            bool isProxyEnabled = false;
            IniFile iniFile = new IniFile("RPCSettings.ini");
            if (iniFile != null)
            {
                if (iniFile.Read("enableProxy", "LocalProxy").Equals("1"))
                {
                    proxyName = iniFile.Read("IPAddress", "LocalProxy");
                    string proxyPortStr = iniFile.Read("ProxyPort", "LocalProxy");
                    proxyPort = int.Parse(proxyPortStr);
                    if (iniFile.Read("Authentication", "LocalProxy").Equals("1"))
                    {
                        proxyUsername = iniFile.Read("ProxyUsername", "LocalProxy");
                        proxyPwd = iniFile.Read("ProxyPassword", "LocalProxy");
                    }
                    isProxyEnabled = true;
                }
                else
                {
                    isProxyEnabled = false;
                }
            }//iniFile!=null
            return isProxyEnabled;
        }

        /// <summary>
        /// Returns the ViewerAT value from section AT, or an empty string if reading throws.
        /// </summary>
        private string GetAccessToken()
        {
            string accessToken = string.Empty;
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");

                accessToken = iniFile.Read("ViewerAT", "AT");

            }
            catch (Exception)
            {
                
            }
            return accessToken;
        }


        /// <summary>
        /// Looks up the username stored under DesktopIconClick, then returns the value kept under
        /// that username as a key in section AT; returns an empty string if reading throws.
        /// </summary>
        private string GetProxyTopic()
        {
            string proxy_topic = string.Empty;
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                string iniUsername = iniFile?.Read("Username", "DesktopIconClick");
                proxy_topic = iniFile?.Read(iniUsername, "AT");
            }
            catch (Exception)
            {

            }
            return proxy_topic;
        }

        /// <summary>
        /// Builds the form body with every name and value URL-encoded, in the order token,
        /// proxy_topic (taken from host_pt), viewer_pt, computer_name, plus new_computer_name when
        /// one is given. For example, token "t 1", host_pt "h", viewer_pt "v" and computerName "PC"
        /// give token=t+1&amp;proxy_topic=h&amp;viewer_pt=v&amp;computer_name=PC.
        /// </summary>
        private string EncodeData(string accessToken, string viewer_pt, string host_pt, string computerName, string newcomputername = null)
        {
            string postData = string.Empty;
            try
            {
                postData = postData + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(accessToken) +
                                      "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(host_pt) +
                                      "&" + HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(viewer_pt) +
                                "&" + HttpUtility.UrlEncode("computer_name") + "=" + HttpUtility.UrlEncode(computerName);

                // A null or empty newcomputername drops the field entirely rather than sending an
                // empty value.
                if (!string.IsNullOrEmpty(newcomputername))
                    postData = postData + "&" + HttpUtility.UrlEncode("new_computer_name") + "=" + HttpUtility.UrlEncode(newcomputername);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("EMAIL : Email Alert status for restart computer ,Result : " + ex.ToString());
            }
            return postData;
        }
    }
}
