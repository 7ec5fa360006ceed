// Stand-in for the helpdesk web API, its SSO host and the broker's update_host_details (servers not in the first commit).
// An HttpListener on 127.0.0.1 that answers the paths ObriTo.Service calls, computed from the request and the users it holds.
// Point the client at it with HELPDESK_API_BASE_URL, HELPDESK_SSO_BASE_URL and HELPDESK_BROKER_SCHEME=http (see BaseUrl, SsoBaseUrl, BrokerServer).
// 016's viewer (ServerCommunicator) signs in at AuthenticateUrl, set as RPCSettings.ini [General Settings] AuthenticateURL; its host
// list, host records (HostInfoUrl, HostDeleteUrl), connection IDs, favourites, history, user type and groups are answered from the
// hosts, favourites and session logs held here, in the shapes of 016's own models; an old account's role at UserTypeUrl.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs.HelpDeskApi
{
    public class HelpDeskApiUser
    {
        public string Email;
        public string Password;
        public string ProxyTopic;
        public string FirstName = "";
        public string PlanDesc = "";
        public string UserType = "";
        public string GroupId = "", ParentProxyTopic = "";   // an old account's group (a key of Groups) and its parent account's topic
        public bool IsSso;
        public string TwoFAType;          // null, "sms", "email" or "google"
        public string Passcode;
        public string Phone = "";
        public string AccountStatus = "Y";     // 016's sign-in answer: "S" suspended, "T" trial
        public string TrialDaysLeft = "";      // "0": the trial has ended
        public bool IsLegacy = true;           // 016's sign-in answer isLegacyUser; false: the new sessions dashboard
        public List<HelpDeskApiHost> Hosts = new List<HelpDeskApiHost>();                        // 016's host list
        public Dictionary<string, string> Favorites = new Dictionary<string, string>();          // customer e-mail -> last connection time
        public Dictionary<string, string> Groups = new Dictionary<string, string>();              // id -> name
        public Dictionary<string, string> ComputerSettings = new Dictionary<string, string>();
    }

    // A host record of 016's host list, its fields named as the API's host_details (HostListProperties).
    public class HelpDeskApiHost
    {
        public string host_name, machine_id, host_status = "0", host_os = "1", host_type = "0", customer_name, customer_email, comments, title,
            group_info, group_info_str, assignee_username, assignee_username_str, created_username, created_at, scheduled_date;
    }

    public class HelpDeskApiStandIn : IDisposable
    {
        private const string KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";   // the key ObriTo.Service.EncryptHelper uses
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, HelpDeskApiUser> tokens = new Dictionary<string, HelpDeskApiUser>();
        private readonly Dictionary<string, HelpDeskApiUser> ssoTokens = new Dictionary<string, HelpDeskApiUser>();
        private readonly Dictionary<string, HelpDeskApiUser> appPasswords = new Dictionary<string, HelpDeskApiUser>();
        private readonly Dictionary<string, HelpDeskApiUser> logUsers = new Dictionary<string, HelpDeskApiUser>();   // log id -> account
        private readonly Dictionary<string, string> logHosts = new Dictionary<string, string>();                     // log id -> host name
        private int nextLogId = 1000, nextConnectionId = 100000000;
        private readonly Random random = new Random();

        public List<HelpDeskApiUser> Users = new List<HelpDeskApiUser>();
        public Dictionary<string, string> SessionLogs = new Dictionary<string, string>();   // log id -> "start|end|connection type"
        public List<string> Received = new List<string>();                                  // "METHOD path?query body"
        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/helpdesk-api/api/"; } }
        public string SsoBaseUrl { get { return "http://127.0.0.1:" + Port + "/rpcnew/api/"; } }
        public string BrokerServer { get { return "127.0.0.1:" + Port; } }
        public string AuthenticateUrl { get { return "http://127.0.0.1:" + Port + "/hd/api/login/validateLogin"; } }
        public string HostInfoUrl { get { return "http://127.0.0.1:" + Port + "/cgi-bin/helpdesk/v1/update_host_info.cgi"; } }
        public string HostDeleteUrl { get { return "http://127.0.0.1:" + Port + "/cgi-bin/helpdesk/v1/delete_host_info.cgi"; } }
        public string UserTypeUrl { get { return "http://127.0.0.1:" + Port + "/rpchd/api/userType"; } }

        public HelpDeskApiStandIn Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                int status = 200;
                string body;
                try
                {
                    string content = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (Received) Received.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + content);
                    body = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString, content, context.Request.ContentType ?? "", context.Request.UserAgent ?? "", ref status);
                }
                catch (Exception e)
                {
                    status = 500;
                    body = Error(e.Message);
                }
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(string path, NameValueCollection q, string content, string contentType, string userAgent, ref int status)
        {
            const string api = "/helpdesk-api/api/";
            string viewerAnswer = ViewerAnswer(path.StartsWith(api) ? path.Substring(api.Length) : path, q, content, userAgent, ref status);
            if (viewerAnswer != null)
                return viewerAnswer;
            if (path == api + "login/v3/validateLogin")
            {
                string email = Decrypt(q["username"], q["id"]);
                HelpDeskApiUser user = Users.FirstOrDefault(u => u.Email == email);
                if (user != null && user.IsSso) return Fail(ref status, 401, "SSO_USER");
                if (user == null || user.Password != Decrypt(q["password"], q["id"])) return Fail(ref status, 401, "Invalid username or password");
                return TwoStep(user, q, false, ref status);
            }
            if (path == api + "sso/token")
            {
                // ObriTo.Service asks with the e-mail encrypted in the query; 016's viewer posts it as a form and reads UserSSODetailsJson.
                bool viewer = q["email"] == null;
                string email = viewer ? Form(content)["email"] : Decrypt(q["email"], q["id"]);
                HelpDeskApiUser user = Users.FirstOrDefault(u => u.Email == email);
                if (user == null || !user.IsSso) return Fail(ref status, 401, "NON_SSO_USER");
                string ssoToken = Guid.NewGuid().ToString("N");
                ssoTokens[ssoToken] = user;
                if (viewer)
                    return "{\"status\":\"OK\",\"code\":200,\"message\":{\"email\":" + Quote(email) + ",\"ssoToken\":" + Quote(ssoToken) + ",\"from\":\"sso\",\"legacyUser\":\"true\"}}";
                return Ok("{\"sso_token\":" + Quote(ssoToken) + "}", true);
            }
            if (path == api + "favorites/save")
            {
                // 016's favourite star: a JSON body; the customer is added, or removed when already a favourite.
                HelpDeskApiUser user = UserOf(JsonField(content, "token"));
                string customer = JsonField(content, "customer_email");
                if (user == null || string.IsNullOrEmpty(customer)) return Fail(ref status, 401, "Invalid token");
                bool removed = user.Favorites.Remove(customer);
                if (!removed) user.Favorites[customer] = JsonField(content, "last_con_date_time") ?? "";
                return "{\"status\":\"OK\",\"code\":200,\"message\":" + Quote(removed ? "Removed from favorites" : "Added to favorites") + "}";
            }
            if (path.StartsWith(api + "sharescreen/user/invite/"))
            {
                // 016's e-mail invitation: a form (proxy_topic, token, remote_type, cust_email).
                NameValueCollection form = contentType.StartsWith("application/x-www-form-urlencoded") ? Form(content) : new NameValueCollection();
                if (UserOf(form["token"]) == null || string.IsNullOrEmpty(form["cust_email"])) return Fail(ref status, 400, "Invalid invitation");
                return "{\"status\":\"OK\",\"code\":200,\"message\":{\"message\":\"success\",\"email\":" + Quote(form["cust_email"]) + "}}";
            }
            if (path.StartsWith("/rpcnew/api/sso/token/"))
            {
                HelpDeskApiUser user;
                string email = Decrypt(q["username"], q["id"]);
                if (!ssoTokens.TryGetValue(path.Substring("/rpcnew/api/sso/token/".Length), out user) || user.Email != email) return Fail(ref status, 401, "Invalid SSO token");
                if (user.TwoFAType == null) return Ok(LoginMessage(user, "LOGIN_NOW"), false);
                string appPassword = Guid.NewGuid().ToString("N");
                appPasswords[appPassword] = user;
                return Ok(TwoStepMessage(user, true, appPassword), false);
            }
            if (path == api + "login/v1/twofa")
            {
                HelpDeskApiUser user;
                if (!appPasswords.TryGetValue(q["app_password"] ?? "", out user) || user.Email != Decrypt(q["username"], q["id"])) return Fail(ref status, 401, "Invalid app password");
                return TwoStep(user, q, true, ref status);
            }
            if (path == api + "computer/groups")
            {
                HelpDeskApiUser user = UserOf(q["token"]);
                if (user == null) return Fail(ref status, 401, "Invalid token");
                return Ok("[" + string.Join(",", user.Groups.Select(g => "{\"team_id\":" + Quote(g.Key) + ",\"team_name\":" + Quote(g.Value) + "}")) + "]", false);
            }
            if (path == api + "v1/userType")
            {
                HelpDeskApiUser user = UserOf(q["token"]);
                if (user == null) return Fail(ref status, 401, "Invalid token");
                string info = "{\"topic\":" + Quote(user.ProxyTopic) + ",\"first_name\":" + Quote(user.FirstName) + ",\"plan_desc\":" + Quote(user.PlanDesc) + ",\"userType\":" + Quote(user.UserType) + "}";
                string settings = "{" + string.Join(",", user.ComputerSettings.Select(s => Quote(s.Key) + ":" + Quote(s.Value))) + "}";
                return Ok("{\"user_type_info\":" + Quote(info) + ",\"computer_settings\":" + settings + "}", true);
            }
            if (path == api + "logs/updateStartTime" || path == api + "v1/logs/updateStartTime")
            {
                if (UserOf(q["token"]) == null) return Fail(ref status, 401, "Invalid token");
                string id = (nextLogId++).ToString();
                SessionLogs[id] = q["start_time"] + "||";
                logUsers[id] = UserOf(q["token"]);
                logHosts[id] = q["host_name"] ?? "";
                return Ok("{\"log_session_id\":" + Quote(id) + "}", true);
            }
            if (path.StartsWith(api + "v1/log/connection/add/"))
            {
                string id = path.Substring((api + "v1/log/connection/add/").Length);
                if (!SessionLogs.ContainsKey(id)) return Fail(ref status, 404, "Unknown session log");
                string[] parts = SessionLogs[id].Split('|');
                SessionLogs[id] = parts[0] + "|" + parts[1] + "|" + q["connection_type"];
                return "";
            }
            if (path == api + "v1/logs/updateEndTime")
            {
                string id = q["log_session_id"] ?? "";
                if (!SessionLogs.ContainsKey(id)) return Fail(ref status, 404, "Unknown session log");
                string[] parts = SessionLogs[id].Split('|');
                SessionLogs[id] = parts[0] + "|" + q["end_time"] + "|" + parts[2];
                return Ok("{\"log_session_id\":" + Quote(id) + "}", true);
            }
            if (path == api + "access/log/message" || path == "/proxy/update_host_details" || path == api + "v1/filetransfer/logs")
            {
                if (UserOf(q["token"]) == null) return Fail(ref status, 401, "Invalid token");
                return path.EndsWith("logs") ? Ok("{\"session_id\":" + Quote(q["session_id"]) + "}", true) : "";
            }
            if (path == "/rpchd/api/userType")
            {
                // 016's old-account role at sign-in: a form with the token; message is a JSON text of the account's group, parent, status and role
                HelpDeskApiUser user = UserOf(Form(content)["token"]);
                if (user == null) return Fail(ref status, 401, "Invalid token");
                return Ok("{\"groupid\":" + Quote(user.GroupId) + ",\"groupname\":" + Quote(user.Groups.ContainsKey(user.GroupId) ? user.Groups[user.GroupId] : "") + ",\"parent_proxytopic\":"
                    + Quote(user.ParentProxyTopic) + ",\"account_status\":" + Quote(user.AccountStatus) + ",\"usertype\":" + Quote(user.UserType) + "}", false);
            }
            if (path == "/hd/api/login/validateLogin")
            {
                // 016's sign-in form (id, username, password); "error" is "0" signed in, "-1" refused, "2fa <type> enabled" asks for the code.
                // With sso_token (016's SSO sign-in) the token that sso/token gave the same user stands for the password.
                NameValueCollection form = Form(content);
                HelpDeskApiUser user = Users.FirstOrDefault(u => u.Email == form["username"]), ssoUser;
                bool ssoSignIn = form["sso_token"] != null;
                if (ssoSignIn && !(ssoTokens.TryGetValue(form["sso_token"], out ssoUser) && ssoUser == user)) user = null;
                if (user == null || (!ssoSignIn && user.Password != form["password"])) return "{\"error\":\"-1\"}";
                if (user.TwoFAType != null && form["passcode"] != user.Passcode)
                    return "{\"error\":" + Quote("2fa " + user.TwoFAType + " enabled") + ",\"mask_email\":" + Quote(user.Email.Substring(0, 1) + "***" + user.Email.Substring(user.Email.IndexOf('@'))) + "}";
                string token = Guid.NewGuid().ToString("N");
                lock (tokens) tokens[token] = user;
                return "{\"error\":\"0\",\"access_token\":" + Quote(token) + ",\"proxy_topic\":" + Quote(user.ProxyTopic) + ",\"plan_type\":" + Quote(user.PlanDesc)
                    + ",\"broker_server\":" + Quote(BrokerServer) + ",\"expires_in\":\"3600\",\"account_status\":" + Quote(user.AccountStatus)
                    + ",\"trialDaysLeft\":" + Quote(user.TrialDaysLeft) + ",\"isLegacyUser\":" + Quote(user.IsLegacy ? "true" : "false") + "}";
            }
            return Fail(ref status, 404, "Not found: " + path);
        }

        // 016's viewer calls (JSON or form bodies, or the token in the query of its host-record scripts); null for any other call.
        private string ViewerAnswer(string call, NameValueCollection q, string content, string userAgent, ref int status)
        {
            string[] calls = { "v1/hostList", "v1/userType", "computer/groups", "connection", "connection/schedule", "connection/delete", "resolveSQ",
                "connection/history", "favorites", "/cgi-bin/helpdesk/v1/update_host_info.cgi", "/cgi-bin/helpdesk/v1/delete_host_info.cgi" };
            // 004's ObriTo.Service asks for the user type and the groups with the token in the query; so does 016 for the groups,
            // known by its user agent (HelpDesk Windows and the viewer's version)
            if (!calls.Contains(call) || (call == "v1/userType" && q["token"] != null) || (call == "computer/groups" && !userAgent.StartsWith("HelpDesk Windows ")))
                return null;
            NameValueCollection form = Form(content);
            HelpDeskApiUser user = UserOf(q["token"] ?? JsonField(content, "token") ?? form["token"]);
            if (user == null) return Fail(ref status, 401, "Invalid token");
            string id = (JsonField(content, "connection_id") ?? JsonField(content, "connectionId") ?? form["connectionId"] ?? "").Replace("-", "");
            HelpDeskApiHost host = user.Hosts.FirstOrDefault(h => h.host_name == id || (call.EndsWith(".cgi") && h.machine_id == q["host_description"]));
            switch (call)
            {
                case "v1/hostList":
                    return "{\"type\":\"host_details\",\"publish_topic\":" + Quote(user.ProxyTopic) + ",\"host_details\":[" + string.Join(",", user.Hosts.Select(HostJson)) + "]}";
                case "v1/userType":
                    return Ok("{\"account_Status\":" + Quote(user.AccountStatus) + ",\"subscription_info\":{\"plan_name\":" + Quote(user.PlanDesc) + ",\"trialDaysLeft\":" + Quote(user.TrialDaysLeft)
                        + "},\"topic\":" + Quote(user.ProxyTopic) + ",\"first_name\":" + Quote(user.FirstName) + ",\"userType\":" + Quote(user.UserType) + "}", true);
                case "computer/groups":
                    return Ok("[" + string.Join(",", user.Groups.Select(g => "{\"team_id\":" + Quote(g.Key) + ",\"team_name\":" + Quote(g.Value) + "}")) + "]", true);
                case "connection":
                case "connection/schedule":
                    // a new connection ID, or the one named by connection_id edited
                    if (id.Length > 0 && host == null) return Fail(ref status, 404, "Unknown connection ID");
                    if (host == null)
                    {
                        host = new HelpDeskApiHost { host_name = (++nextConnectionId).ToString(), created_username = user.Email, created_at = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                        user.Hosts.Add(host);
                    }
                    host.host_type = JsonField(content, "remote_type") ?? host.host_type;
                    host.customer_name = JsonField(content, "customer_name") ?? host.customer_name;
                    host.customer_email = JsonField(content, "customer_email") ?? host.customer_email;
                    host.comments = JsonField(content, "description") ?? host.comments;
                    host.title = JsonField(content, "title") ?? host.title;
                    host.group_info = JsonField(content, "group_id") ?? host.group_info;
                    host.group_info_str = user.Groups.ContainsKey(host.group_info ?? "") ? user.Groups[host.group_info] : null;
                    if (JsonField(content, "scheduled_date") != null)
                        host.scheduled_date = JsonField(content, "scheduled_date") + " " + JsonField(content, "scheduled_time");
                    string link = "https://app.helpdesk.example/hd-app/help?id=" + System.Text.RegularExpressions.Regex.Replace(host.host_name, "(?<=^.{3}|^.{6})(?=.)", "-");
                    return Ok("{\"connectionID\":" + Quote(host.host_name) + ",\"remote_type\":" + host.host_type + ",\"con_link\":" + Quote(link)
                        + ",\"host_key\":" + Quote(random.Next(100000, 1000000).ToString()) + "}", true);
                case "connection/delete":
                case "resolveSQ":
                case "/cgi-bin/helpdesk/v1/delete_host_info.cgi":
                    if (host == null) return Fail(ref status, 404, "Unknown connection ID");
                    user.Hosts.Remove(host);
                    return Ok(call == "resolveSQ" ? "Resolved" : "Deleted", false);
                case "/cgi-bin/helpdesk/v1/update_host_info.cgi":
                    // action 1 registers this PC (its description stands as its name and machine id), 2 updates it; it is online
                    if (host == null && q["action"] == "1") user.Hosts.Add(host = new HelpDeskApiHost { host_name = q["host_description"], machine_id = q["host_description"] });
                    if (host == null) return Fail(ref status, 404, "Unknown host");
                    host.host_status = "1";
                    return Ok("Updated", false);
                case "connection/history":
                    // the account's ended sessions, from the session logs, of the group asked for (all when none)
                    string group = JsonField(content, "group_id") ?? "";
                    var rows = new List<string>();
                    foreach (string log in logUsers.Where(l => l.Value == user).Select(l => l.Key))
                    {
                        string[] times = SessionLogs[log].Split('|');
                        HelpDeskApiHost logged = user.Hosts.FirstOrDefault(h => h.host_name == logHosts[log] || h.machine_id == logHosts[log]) ?? new HelpDeskApiHost { host_name = logHosts[log] };
                        DateTime start, end;
                        if (times[1].Length == 0 || (group.Length > 0 && logged.group_info != group)) continue;
                        string duration = DateTime.TryParse(times[0], out start) && DateTime.TryParse(times[1], out end) ? (end - start).ToString("hh\\:mm\\:ss") : "";
                        rows.Add("{\"connection_id\":" + Quote(logged.host_name) + ",\"customer_name\":" + Quote(logged.customer_name) + ",\"customer_email\":" + Quote(logged.customer_email)
                            + ",\"creation_date\":" + Quote(times[0]) + ",\"resolved_date\":" + Quote(times[1]) + ",\"remoteType\":" + logged.host_type + ",\"duration\":" + Quote(duration) + "}");
                    }
                    return Ok("[" + string.Join(",", rows) + "]", true);
                default:
                    return Ok("{\"favoriteList\":[" + string.Join(",", user.Favorites.Select(f => "{\"customer_email\":" + Quote(f.Key) + ",\"last_con_date_time\":" + Quote(f.Value) + ",\"status\":1}"))
                        + "],\"total_count\":" + user.Favorites.Count + "}", true);
            }
        }

        private static string HostJson(HelpDeskApiHost host)
        {
            return "{" + string.Join(",", typeof(HelpDeskApiHost).GetFields().Where(f => f.GetValue(host) != null).Select(f => Quote(f.Name) + ":" + Quote((string)f.GetValue(host)))) + "}";
        }

        private static NameValueCollection Form(string content)
        {
            var form = new NameValueCollection();
            foreach (string pair in content.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        // The string (or number) value of a key of a flat JSON body.
        private static string JsonField(string json, string key)
        {
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(json ?? "", "\"" + key + "\"\\s*:\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|(-?\\d+))");
            return m.Success ? System.Text.RegularExpressions.Regex.Unescape(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
        }

        // A 2FA user gets the two-step answer until the right passcode comes; a resend answers the two-step again.
        private string TwoStep(HelpDeskApiUser user, NameValueCollection q, bool sso, ref int status)
        {
            if (user.TwoFAType == null) return Ok(LoginMessage(user, sso ? "LOGIN_NOW" : "Login"), false);
            if (!string.IsNullOrEmpty(q["resend_type"]))
            {
                return Ok(sso ? TwoStepMessage(user, true, q["app_password"], q["resend_type"]) : TwoStepMessage(user, false, null, q["resend_type"]), false);
            }
            if (string.IsNullOrEmpty(q["passcode"])) return Ok(TwoStepMessage(user, sso, sso ? q["app_password"] : null), false);
            if (q["passcode"] != user.Passcode) return Fail(ref status, 401, "Invalid verification code");
            return Ok(LoginMessage(user, sso ? "LOGIN_NOW" : "Login"), false);
        }

        private string TwoStepMessage(HelpDeskApiUser user, bool sso, string appPassword, string type = null)
        {
            type = type ?? user.TwoFAType;
            string responseType = type == "google" ? (sso ? "LOGIN_2FA_GOOGLE" : "Login2FAGoogleCode")
                : type == "email" ? (sso ? "LOGIN_2FA_EMAIL" : "Login2FAEmailCode") : (sso ? "LOGIN_2FA_PHONE" : "Login2FASecurityCode");
            string maskEmail = user.Email.Substring(0, 1) + "***" + user.Email.Substring(user.Email.IndexOf('@'));
            string maskPhone = user.Phone.Length > 2 ? "***" + user.Phone.Substring(user.Phone.Length - 2) : "";
            return "{\"type\":" + Quote(responseType) + ",\"mask_email\":" + Quote(maskEmail) + ",\"mask_phone\":" + Quote(maskPhone)
                + (appPassword != null ? ",\"app_password\":" + Quote(appPassword) : "") + "}";
        }

        private string LoginMessage(HelpDeskApiUser user, string type)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (tokens) tokens[token] = user;
            return "{\"type\":" + Quote(type) + ",\"username\":" + Quote(user.Email) + ",\"proxy_topic\":" + Quote(user.ProxyTopic)
                + ",\"broker_server\":" + Quote(BrokerServer) + ",\"access_token\":" + Quote(token) + "}";
        }

        private HelpDeskApiUser UserOf(string token)
        {
            HelpDeskApiUser user;
            lock (tokens) return token != null && tokens.TryGetValue(token, out user) ? user : null;
        }

        private static string Ok(string message, bool asJson)
        {
            return "{\"status\":\"OK\",\"code\":200,\"message\":" + (asJson ? message : Quote(message)) + "}";
        }

        private static string Fail(ref int status, int code, string description)
        {
            status = code;
            return "{\"status\":\"error\",\"code\":" + code + ",\"errorsCount\":1,\"errors\":[{\"description\":" + Quote(description) + "}]}";
        }

        private static string Error(string description)
        {
            int status = 500;
            return Fail(ref status, 500, description);
        }

        private static string Quote(string text)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        // Undoes EncryptHelper.Encrypt: AES-256-CBC (IV = first 16 chars of the sent machine id, '0'-padded),
        // then base64 of "<hash count><10-digit zero-padded length><4-char blocks rotated right by one>".
        public static string Decrypt(string cipherText, string machineId)
        {
            if (string.IsNullOrEmpty(cipherText)) return null;
            byte[] key = new byte[32], iv = new byte[16];
            Array.Copy(Encoding.UTF8.GetBytes(KEY), key, 32);
            string ivText = (machineId ?? "").Length > 16 ? machineId.Substring(0, 16) : (machineId ?? "").PadRight(16, '0');
            Array.Copy(Encoding.UTF8.GetBytes(ivText), iv, 16);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                byte[] cipher = Convert.FromBase64String(cipherText);
                string encoded = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
                int length = int.Parse(text.Substring(1, 10));
                var plain = new StringBuilder();
                for (int i = 11; i + 4 <= text.Length; i += 4)
                {
                    plain.Append(text.Substring(i + 1, 3)).Append(text[i]);
                }
                return plain.ToString().Substring(0, length);
            }
        }
    }
}
