using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using ObriTo;
using ObriTo.RPC_Components;
using Stubs.HelpDeskApi;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    // The main window's requests to the helpdesk web API stand-in, signed in as the window leaves it
    // ([DesktopIconClick] Username, the account's token and topic; [General Settings] HelpdeskAPIURL points at the stand-in).
    public class WindowRequestsTests
    {
        static HelpDeskApiStandIn SignIn()
        {
            DataFolder.Use();
            var api = new HelpDeskApiStandIn().Start();
            var user = new HelpDeskApiUser { Email = "tech@example.com", Password = "right", ProxyTopic = "TOPIC-1" };
            user.Groups["7"] = "Sales";
            user.Hosts.Add(new HelpDeskApiHost { host_name = "100200300", machine_id = "M1", host_status = "1", customer_name = "Ann", group_info = "7", group_info_str = "Sales" });
            user.Hosts.Add(new HelpDeskApiHost { host_name = "100200301", machine_id = "M2", host_status = "0", customer_name = "Bob" });
            user.Hosts.Add(new HelpDeskApiHost { host_name = "100200302", machine_id = "M3", host_status = "2", customer_name = "Cy", group_info = "7", group_info_str = "Sales" });
            api.Users.Add(user);
            var ini = new IniFile("RPCSettings.ini");
            ini.Write("AuthenticateURL", api.AuthenticateUrl, "General Settings");
            ini.Write("HelpdeskAPIURL", api.BaseUrl, "General Settings");
            Assert.Equal(1, new ServerCommunicator().Login("MAC1", "tech@example.com", "right"));
            ini.Write("Username", "tech@example.com", "DesktopIconClick");
            return api;
        }

        // ProcessLoginResult's host list: GetHostList with the stored token, then RPCViewer's parse for an old account.
        static List<HostListData> HostList(out List<HostListData> online, out List<HostListData> insession, out List<HostListData> offline)
        {
            string publishTopic = "", hostList = "", parent = "";
            Assert.True(new ServerCommunicator().GetHostList(new IniFile("RPCSettings.ini").Read("ViewerAT", "AT"), "tech@example.com", "right", ref publishTopic, ref hostList, ref parent));
            Assert.Equal("TOPIC-1", publishTopic);
            List<HostListData> complete = new List<HostListData>();
            online = new List<HostListData>();
            insession = new List<HostListData>();
            offline = new List<HostListData>();
            bool refreshViewers = false, selfOnline = false;
            var status = new Dictionary<string, string>();
            new RPCViewer(null).PopulateAndDisplayHostList(hostList, ref online, ref insession, ref offline, ref complete, parent, ref refreshViewers, ref status, ref selfOnline);
            return complete;
        }

        [Fact]
        public void HostListAfterSignInIsSortedByStatus()
        {
            using (SignIn())
            {
                List<HostListData> online, insession, offline;
                Assert.Equal(3, HostList(out online, out insession, out offline).Count);

                Assert.Equal("100200300|Ann|Sales|#100-200-300", string.Join("|", online.Select(h => h.ConnectionID + "|" + h.ClientName + "|" + h.GroupInfoName + "|" + h.SessionID)));
                Assert.Equal("M2", offline.Single().MachineID);
                Assert.Equal("Cy", insession.Single().ClientName);
            }
        }

        // The create pane's body, as CreateBtn_Click builds it, gives a connection ID that the next host list holds.
        [Fact]
        public void CreatedConnectionIdIsInTheNextList()
        {
            using (SignIn())
            {
                var window = new IxvaVan();
                string result = string.Empty;
                Assert.True(window.PostJson(APIURLS.HelpdeskAPI + "connection", window.TokenJson("group_id", "7", "customer_name", "Dee", "customer_email", "dee@example.com",
                    "description", "printer", "remote_type", 0), ref result));
                ShareScreenModal response = JsonConvert.DeserializeObject<ShareScreenModal>(result);
                Assert.Equal("OK", response.status);

                List<HostListData> online, insession, offline;
                HostListData created = HostList(out online, out insession, out offline).Single(h => h.ConnectionID == response.message.connectionID);
                Assert.Equal("Dee|Sales|printer", created.ClientName + "|" + created.GroupInfoName + "|" + created.comments);
                Assert.Contains(created, offline);
            }
        }

        // The star's caller reads the answer as SaveFavoritiesResopnse JSON.
        [Fact]
        public void FavouriteStarGetsTheServersAnswer()
        {
            using (HelpDeskApiStandIn api = SignIn())
            {
                string answer = new IxvaVan().SaveFavouritiesHostList("customer@example.com", "2024-07-08 14:41");

                Assert.Equal("OK", JsonConvert.DeserializeObject<SaveFavoritiesResopnse>(answer).status);
                Assert.True(api.Users[0].Favorites.ContainsKey("customer@example.com"));
            }
        }

        // InviteCustomer.SendInvite's body, built as it builds it, reaches the server as the form it is.
        [Fact]
        public void InvitationIsPostedAsAForm()
        {
            using (SignIn())
            {
                var ini = new IniFile("RPCSettings.ini");
                string postData = "proxy_topic=" + HttpUtility.UrlEncode(ini.Read("tech@example.com", "AT")) + "&token=" + HttpUtility.UrlEncode(ini.Read("ViewerAT", "AT"))
                    + "&remote_type=" + HttpUtility.UrlEncode("1") + "&cust_email=" + HttpUtility.UrlEncode("customer@example.com");
                string response = string.Empty;

                Assert.True(new IxvaVan().ExecutePostURLNew(new IniFile("RPCSettings.ini").Read("HelpdeskAPIURL", "General Settings") + "sharescreen/user/invite/123456789", postData, ref response));
                Assert.Contains("\"email\":\"customer@example.com\"", response);
            }
        }
    }
}
