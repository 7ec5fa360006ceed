using System.Web;
using Newtonsoft.Json;
using ObriTo;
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
            api.Users.Add(new HelpDeskApiUser { Email = "tech@example.com", Password = "right", ProxyTopic = "TOPIC-1" });
            var ini = new IniFile("RPCSettings.ini");
            ini.Write("AuthenticateURL", api.AuthenticateUrl, "General Settings");
            ini.Write("HelpdeskAPIURL", api.BaseUrl, "General Settings");
            Assert.Equal(1, new ServerCommunicator().Login("MAC1", "tech@example.com", "right"));
            ini.Write("Username", "tech@example.com", "DesktopIconClick");
            return api;
        }

        // The star's caller reads the answer as SaveFavoritiesResopnse JSON.
        [Fact]
        public void FavouriteStarGetsTheServersAnswer()
        {
            using (HelpDeskApiStandIn api = SignIn())
            {
                string answer = new IxvaVan().SaveFavouritiesHostList("customer@example.com", "2024-07-08 14:41");

                Assert.Equal("OK", JsonConvert.DeserializeObject<SaveFavoritiesResopnse>(answer).status);
                Assert.Contains("customer@example.com", api.Users[0].Favorites);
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
