using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    /// <summary>
    /// The main window's requests to the helpdesk web API. This slice names no WPF type, so the tests build it under Mono.
    /// </summary>
    public partial class IxvaVan
    {
        public bool ExecuteURL(string url, ref string response, string postData, string method)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            return new ServerCommunicator().Send(url, method, method == "POST" ? postData ?? string.Empty : null, out response);
        }

        public bool ExecuteGetURL(string url, ref string response)
        {
            return ExecuteURL(url, ref response, null, "GET");
        }

        /// <summary>Posts a form body (field=value&amp;...), as the invitation of InviteCustomer builds it.</summary>
        public bool ExecutePostURLNew(string url, string postData, ref string result)
        {
            return ExecuteURL(url, ref result, postData, "POST");
        }

        /// <summary>Posts a JSON body; false when the server is not reached or refuses it.</summary>
        internal bool PostJson(string url, string json, ref string result)
        {
            return new ServerCommunicator().Send(url, "POST", json, out result, "application/json; charset=utf-8");
        }

        internal string TokenJson(params object[] pairs)
        {
            JObject body = new JObject();
            body["proxy_topic"] = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT");
            body["token"] = ini.Read("ViewerAT", "AT");
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                body[(string)pairs[i]] = JToken.FromObject(pairs[i + 1] ?? string.Empty);
            return body.ToString(Formatting.None);
        }

        /// <summary>Adds or removes a customer from the favourites; returns the server's answer (SaveFavoritiesResopnse JSON), empty when there is none.</summary>
        internal string SaveFavouritiesHostList(string email, string date)
        {
            string result = string.Empty;
            return PostJson(APIURLS.HelpdeskAPI + "favorites/save", TokenJson("customer_email", email, "last_con_date_time", date), ref result) ? result : string.Empty;
        }
    }
}
