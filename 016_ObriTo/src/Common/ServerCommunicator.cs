using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The viewer's calls to the account server: sign-in and access tokens (AuthenticateURLAll_post, form id / username /
    /// password), the host list, host records and the proxy of this PC. Every URL comes from RPCSettings.ini when set
    /// ([General Settings] AuthenticateURL, HostListURL, HostInfoURL, HostDeleteURL, HelpdeskAPIURL), else the product's own.
    /// </summary>
    public class ServerCommunicator
    {
        // Made by the main window (which shows the two-step verification and keeps the account's values in App).
        private readonly bool forWindow;
        public string AGENT = "HelpDesk Windows ";
        public string m_proxyName = string.Empty, m_proxyPort = string.Empty, m_proxyUsername = string.Empty, m_proxyPwd = string.Empty;
        private readonly IniFile ini = new IniFile("RPCSettings.ini");

        public ServerCommunicator()
        {
        }

        public ServerCommunicator(IxvaVan obj)
        {
            forWindow = obj != null;
        }

        public string AuthenticateURLAll_post
        {
            get { return Setting("AuthenticateURL", "https://web1.helpdesk.example/hd/api/login/validateLogin"); }
        }

        private string Setting(string key, string defaultValue)
        {
            string value = ini.Read(key, "General Settings");
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        #region Sign-in and tokens

        /// <summary>
        /// Signs in. Returns the code that the window's ProcessLoginResult shows: 1 signed in, 0 wrong e-mail or password
        /// (the server's -1), -1 no connection, -7 two-step window closed, -15 two-step failed, else the server's negative
        /// code. With two-step verification on, the Login2FAuthentication window asks for the code first.
        /// </summary>
        public int Login(string macID, string userName, string password)
        {
            Dictionary<string, object> data;
            if (!Authenticate(macID, userName, password, null, out data))
                return -1;
            string error = Value(data, "error");
            if (error.StartsWith("2fa", StringComparison.OrdinalIgnoreCase))
            {
                if (!VerifyTwoStep(macID, userName, password, error, Value(data, "mask_email"), out data))
                    return data == null ? -15 : -7;
                error = Value(data, "error");
            }
            if (error != "0")
            {
                int code;
                return int.TryParse(error, out code) && code < -1 ? code : 0;
            }
            StoreSignIn(userName, data);
            return 1;
        }

        /// <summary>SSO sign-in with the token of the SSO page; codes as Login (-12 SSO not enabled, -11 token refused or expired).</summary>
        public int SSOLogin(string macID, string userName, string ssoToken)
        {
            if (string.IsNullOrEmpty(ssoToken))
                return -12;
            Dictionary<string, object> data;
            if (!Authenticate(macID, userName, string.Empty, "sso_token=" + HttpUtility.UrlEncode(ssoToken), out data))
                return -1;
            string error = Value(data, "error");
            if (error != "0")
            {
                int code;
                return int.TryParse(error, out code) && code < -1 ? code : -11;
            }
            StoreSignIn(userName, data);
            return 1;
        }

        private bool VerifyTwoStep(string macID, string userName, string password, string twoFAType, string maskEmail, out Dictionary<string, object> data)
        {
            data = null;
            if (!forWindow)
                return false;
            App.sRetun2FA = string.Empty;
            App.oReturn2FA = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IxvaVan objIxvaVan = (IxvaVan)Application.Current.MainWindow;
                objIxvaVan.objLogin2FAuthentication = new Login2FAuthentication(macID, userName, password, m_proxyUsername, m_proxyPwd, twoFAType, maskEmail, false, false);
                objIxvaVan.objLogin2FAuthentication.Owner = objIxvaVan;
                objIxvaVan.objLogin2FAuthentication.ShowDialog();
                objIxvaVan.objLogin2FAuthentication = null;
            }));
            data = App.oReturn2FA as Dictionary<string, object>;
            if (data == null)
            {
                // closed by the user: an empty answer (Login returns -7); any other failure leaves data null (-15)
                data = App.sRetun2FA == "CLOSE_2FA_WIN" ? new Dictionary<string, object>() : null;
                return false;
            }
            data["error"] = App.sRetun2FA;
            return true;
        }

        private void StoreSignIn(string userName, Dictionary<string, object> data)
        {
            ini.Write("ViewerAT", Value(data, "access_token"), "AT");
            ini.Write("ViewerATExpiry", DateTime.UtcNow.AddSeconds(ExpiresIn(data)).ToString("o"), "AT");
            ini.Write(userName, Value(data, "proxy_topic"), "AT");
            ini.Write("PlanType", Value(data, "plan_type"), "General Settings");
            ini.Write("AccountStatus", Value(data, "account_status"), "General Settings");
            ini.Write("FreeTrailDays", Value(data, "trialDaysLeft"), userName);
            if (Value(data, "broker_server").Length > 0)
                ini.Write("WB", Value(data, "broker_server"), "Broker");
            int allowed;
            if (int.TryParse(Value(data, "hosts_allowed"), out allowed))
                Program.g_allowedHosts = allowed;
            APIURLS.IsNewAccountLogin = Value(data, "isLegacyUser").Equals("false", StringComparison.OrdinalIgnoreCase);
            if (forWindow)
                KeepInApp(data);
        }

        // The program-wide values of the signed-in account (a separate method: only the window's sign-in loads App).
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void KeepInApp(Dictionary<string, object> data)
        {
            App.nAllowedHostCount = Program.g_allowedHosts;
            App.UserPlantype = Value(data, "plan_type");
        }

        private static int ExpiresIn(Dictionary<string, object> data)
        {
            int seconds;
            return int.TryParse(Value(data, "expires_in"), out seconds) && seconds > 0 ? seconds : 3600;
        }

        /// <summary>POST id / username / password (and extra form fields) to AuthenticateURLAll_post; false when the server is not reached.</summary>
        private bool Authenticate(string macID, string userName, string password, string extra, out Dictionary<string, object> data)
        {
            data = null;
            string postData = "id=" + HttpUtility.UrlEncode(macID) + "&username=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(password);
            if (!string.IsNullOrEmpty(extra))
                postData += "&" + extra;
            string response;
            if (!Post(AuthenticateURLAll_post, postData, out response))
                return false;
            try
            {
                data = new JavaScriptSerializer().DeserializeObject(response) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Authenticate: unreadable answer [" + ex.Message + "]");
            }
            return data != null;
        }

        /// <summary>Whether the stored viewer token is still valid; accessToken gets it.</summary>
        public bool CheckIfATValid(ref string accessToken)
        {
            accessToken = ini.Read("ViewerAT", "AT");
            DateTime expiry;
            return !string.IsNullOrEmpty(accessToken)
                && DateTime.TryParse(ini.Read("ViewerATExpiry", "AT"), null, System.Globalization.DateTimeStyles.RoundtripKind, out expiry)
                && expiry > DateTime.UtcNow.AddMinutes(1);
        }

        /// <summary>New viewer token for the account; proxyTopic gets the account's topic.</summary>
        public string GetAccessTokenForViewer(string macID, string userName, string password, ref string proxyTopic)
        {
            Dictionary<string, object> data;
            if (!Authenticate(macID, userName, password, null, out data) || Value(data, "error") != "0")
                return string.Empty;
            StoreSignIn(userName, data);
            proxyTopic = Value(data, "proxy_topic");
            return Value(data, "access_token");
        }

        /// <summary>Token of the host service of this PC (host_description).</summary>
        public string GetAccessToken(string macID, string userName, string password, string hostDescription)
        {
            Dictionary<string, object> data;
            if (!Authenticate(macID, userName, password, "host_description=" + HttpUtility.UrlEncode(hostDescription), out data) || Value(data, "error") != "0")
                return string.Empty;
            return Value(data, "access_token");
        }

        /// <summary>
        /// SSO token of the account (POST sso/token, form email / id; answer UserSSODetailsJson), kept in [AT] SSOToken for
        /// the SSO sign-in; empty when the account has no SSO or the server is not reached.
        /// </summary>
        public string GetSSOToken(string macID, string userName)
        {
            string response, token = string.Empty;
            if (Post(APIURLS.HelpdeskAPI + "sso/token", "email=" + HttpUtility.UrlEncode(userName) + "&id=" + HttpUtility.UrlEncode(macID), out response))
            {
                try
                {
                    UserSSODetailsJson answer = new JavaScriptSerializer().Deserialize<UserSSODetailsJson>(response);
                    if (answer != null && answer.status == "OK" && answer.message != null)
                        token = answer.message.ssoToken ?? string.Empty;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("GetSSOToken: unreadable answer [" + ex.Message + "]");
                }
            }
            ini.Write("SSOToken", token, "AT");
            return token;
        }

        #endregion

        #region Hosts

        /// <summary>
        /// Host list of the account: hostList and parent both get the answer, which holds "hosts" (old accounts) and
        /// "host_details" (new accounts); publishTopic gets "publish_topic".
        /// </summary>
        public bool GetHostList(string accessToken, string userName, string password, ref string publishTopic, ref string hostList, ref string parent)
        {
            string postData = "token=" + HttpUtility.UrlEncode(accessToken) + "&proxy_topic=" + HttpUtility.UrlEncode(ini.Read(userName, "AT")) + "&username=" + HttpUtility.UrlEncode(userName);
            string response;
            if (!Post(Setting("HostListURL", APIURLS.HelpdeskAPI + "v1/hostList"), postData, out response))
                return false;
            hostList = parent = response;
            try
            {
                publishTopic = Value(new JavaScriptSerializer().DeserializeObject(response) as Dictionary<string, object>, "publish_topic");
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>Registers (register=true) or updates this PC's host record; result is 0 when the server took it, -1 otherwise.</summary>
        public void UpdateHostInfoScript(bool register, string accessToken, string hostDescription, ref int result)
        {
            string response;
            string url = Setting("HostInfoURL", "https://www1.helpdesk-service.example/cgi-bin/helpdesk/v1/update_host_info.cgi")
                + "?token=" + HttpUtility.UrlEncode(accessToken) + "&action=" + (register ? "1" : "2") + "&host_description=" + HttpUtility.UrlEncode(hostDescription);
            result = Get(url, out response) && !response.Contains("\"error\"") ? 0 : -1;
        }

        /// <summary>Removes a host from the account (host_description is the host's machine id, as the service-queue resolve sends it); res gets the answer.</summary>
        public void DeleteHostInfo(string machineID, string userName, string password, string connectionID, string hostOwner, ref string res)
        {
            string token = string.Empty;
            if (!CheckIfATValid(ref token))
            {
                string topic = string.Empty;
                token = GetAccessTokenForViewer(machineID, userName, password, ref topic);
            }
            string url = Setting("HostDeleteURL", "https://www1.helpdesk-service.example/cgi-bin/helpdesk/v1/delete_host_info.cgi") + "?token=" + HttpUtility.UrlEncode(token) + "&action=4&host_description=" + HttpUtility.UrlEncode(machineID);
            Get(url, out res);
        }

        /// <summary>1 when the account already has as many hosts as its plan allows.</summary>
        public int HasMaxHostReached(string errorMessage, string userName, string hostDescription, ref string password)
        {
            if (!string.IsNullOrEmpty(errorMessage))
                return 0;
            return App.nAllowedHostCount > 0 && App.CurrentHostCount >= App.nAllowedHostCount ? 1 : 0;
        }

        /// <summary>Reports a connection error code of this viewer to the server's log.</summary>
        public void UpdateErrorCodeIntoDB(string errorCode, string message)
        {
            RPCSuiteLog.WriteLogFile("Error code " + errorCode + " : " + message);
            string response;
            Post(APIURLS.HelpdeskAPI + "v1/errorCode", "token=" + HttpUtility.UrlEncode(ini.Read("ViewerAT", "AT")) + "&error_code=" + HttpUtility.UrlEncode(errorCode) + "&message=" + HttpUtility.UrlEncode(message), out response);
        }

        #endregion

        #region Two-step verification body

        /// <summary>Form body of the two-step verification request (validateLogin).</summary>
        public string GetAESGCMEncryption(string macID, string userName, string password, string msgID, string type, string twoFAType, int verify, string passcode, string resendType)
        {
            return "id=" + HttpUtility.UrlEncode(macID) + "&username=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(password)
                + "&msg_id=" + HttpUtility.UrlEncode(msgID) + "&type=" + HttpUtility.UrlEncode(type) + "&twofa_type=" + HttpUtility.UrlEncode(twoFAType)
                + "&verify=" + verify + "&passcode=" + HttpUtility.UrlEncode(passcode) + "&resend_type=" + HttpUtility.UrlEncode(resendType);
        }

        /// <summary>Form body of the SSO / third-party two-step request (v1/twofa).</summary>
        public string GetAESGCMEncryptionForSSO(string macID, string userName, string appPassword, string msgID, string type, string twoFAType, int verify, string passcode, string resendType)
        {
            return GetAESGCMEncryption(macID, userName, appPassword, msgID, type, twoFAType, verify, passcode, resendType) + "&sso=1";
        }

        #endregion

        #region Proxy and HTTP

        /// <summary>Proxy of this PC from RPCSettings.ini [Proxy] ProxyName, ProxyPort, ProxyUsername, ProxyPassword.</summary>
        public bool CheckIfThereIsLocalProxy(ref string proxyName, ref string proxyPort, ref string proxyUsername, ref string proxyPwd)
        {
            proxyName = ini.Read("ProxyName", "Proxy");
            proxyPort = ini.Read("ProxyPort", "Proxy");
            proxyUsername = ini.Read("ProxyUsername", "Proxy");
            proxyPwd = ini.Read("ProxyPassword", "Proxy");
            return !string.IsNullOrEmpty(proxyName);
        }

        public void PopulateLocalProxy(ref HttpWebRequest request, string proxyName, string proxyPort)
        {
            WebProxy proxy = string.IsNullOrEmpty(proxyPort) ? new WebProxy(proxyName) : new WebProxy(proxyName, int.Parse(proxyPort));
            if (!string.IsNullOrEmpty(m_proxyUsername))
                proxy.Credentials = new NetworkCredential(m_proxyUsername, m_proxyPwd);
            request.Proxy = proxy;
        }

        public void CheckProxy(ref HttpWebRequest request)
        {
            if (CheckIfThereIsLocalProxy(ref m_proxyName, ref m_proxyPort, ref m_proxyUsername, ref m_proxyPwd))
                PopulateLocalProxy(ref request, m_proxyName, m_proxyPort);
        }

        private bool Post(string url, string postData, out string response)
        {
            return Send(url, "POST", postData, out response);
        }

        private bool Get(string url, out string response)
        {
            return Send(url, "GET", null, out response);
        }

        internal bool Send(string url, string method, string postData, out string response, string contentType = "application/x-www-form-urlencoded")
        {
            response = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = 12000;
                request.UserAgent = AGENT + typeof(ServerCommunicator).Assembly.GetName().Version;
                CheckProxy(ref request);
                if (postData != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(postData);
                    request.ContentType = contentType;
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse result = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(result.GetResponseStream()))
                {
                    response = reader.ReadToEnd();
                    return result.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("NO INTERNET - " + url.Split('?')[0] + " [" + ex.Message + "]");
                return false;
            }
        }

        private static string Value(Dictionary<string, object> data, string key)
        {
            object value;
            return data != null && data.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
        }

        #endregion
    }
}
