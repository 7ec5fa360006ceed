using System;
using ObriTo;
using Stubs.HelpDeskApi;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class ServerCommunicatorTests
    {
        // The helpdesk web API stand-in on 127.0.0.1, holding one account; [General Settings] AuthenticateURL points the viewer at it.
        static HelpDeskApiStandIn Start()
        {
            DataFolder.Use();
            var api = new HelpDeskApiStandIn().Start();
            api.Users.Add(new HelpDeskApiUser { Email = "tech@example.com", Password = "right", ProxyTopic = "TOPIC-1", PlanDesc = "Team" });
            new IniFile("RPCSettings.ini").Write("AuthenticateURL", api.AuthenticateUrl, "General Settings");
            return api;
        }

        [Fact]
        public void SignInStoresTheTokensOfTheAccount()
        {
            using (HelpDeskApiStandIn api = Start())
            {
                Assert.Equal(1, new ServerCommunicator().Login("MAC1", "tech@example.com", "right"));

                var ini = new IniFile("RPCSettings.ini");
                Assert.Contains(api.Received, r => r.StartsWith("POST /hd/api/login/validateLogin id=MAC1&"));
                Assert.Equal("TOPIC-1", ini.Read("tech@example.com", "AT"));
                Assert.Equal("Team", ini.Read("PlanType", "General Settings"));
                Assert.Equal(api.BrokerServer, ini.Read("WB", "Broker"));
                string token = null;
                Assert.True(new ServerCommunicator().CheckIfATValid(ref token));
                Assert.Equal(32, token.Length);
                Assert.Equal(token, ini.Read("ViewerAT", "AT"));
            }
        }

        // The codes that the window's ProcessLoginResult shows: a rejected password 0 (invalid e-mail or password, no token
        // stored), no server at all -1 (unable to connect).
        [Fact]
        public void RejectedOrUnreachableSignIn()
        {
            using (Start())
            {
                Assert.Equal(0, new ServerCommunicator().Login("MAC1", "tech@example.com", "wrong"));
                string token = null;
                Assert.False(new ServerCommunicator().CheckIfATValid(ref token));
            }
            new IniFile("RPCSettings.ini").Write("AuthenticateURL", "http://127.0.0.1:9/none", "General Settings");
            Assert.Equal(-1, new ServerCommunicator().Login("MAC1", "tech@example.com", "right"));
        }

        // A trial-ended account signs in, and the keys that the window checks before a connection say so.
        [Fact]
        public void SignInStoresTheAccountStatusForTheTrialCheck()
        {
            using (HelpDeskApiStandIn api = Start())
            {
                api.Users.Add(new HelpDeskApiUser { Email = "ended@example.com", Password = "pw", ProxyTopic = "TOPIC-2", AccountStatus = "T", TrialDaysLeft = "0" });
                Assert.Equal(1, new ServerCommunicator().Login("MAC1", "ended@example.com", "pw"));

                var ini = new IniFile("RPCSettings.ini");
                Assert.Equal("T", ini.Read("AccountStatus", "General Settings"));
                Assert.Equal("0", ini.Read("FreeTrailDays", "ended@example.com"));
            }
        }
    }
}
