using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObriTo.Model;
using ObriTo.Service;
using Stubs.HelpDeskApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObriTo.Service.Tests
{
    public class CommunicationManagerTests : IDisposable
    {
        private readonly HelpDeskApiStandIn api = new HelpDeskApiStandIn().Start();
        private readonly CommunicationManager manager = CommunicationManager.Instance;
        private readonly CancellationToken none = CancellationToken.None;

        public CommunicationManagerTests()
        {
            Environment.SetEnvironmentVariable("HELPDESK_API_BASE_URL", api.BaseUrl);
            Environment.SetEnvironmentVariable("HELPDESK_SSO_BASE_URL", api.SsoBaseUrl);
            Environment.SetEnvironmentVariable("HELPDESK_BROKER_SCHEME", "http");
            api.Users.Add(new HelpDeskApiUser { Email = "tech@example.com", Password = "Secret#1", ProxyTopic = "topic1", FirstName = "Ann", PlanDesc = "Team",
                Groups = { { "g1", "Front desk" }, { "g2", "Lab" } }, ComputerSettings = { { "file_transfer", "1" }, { "remote_reboot", "0" } } });
            api.Users.Add(new HelpDeskApiUser { Email = "twostep@example.com", Password = "pw", ProxyTopic = "topic2", TwoFAType = "sms", Passcode = "123456", Phone = "5550199" });
            api.Users.Add(new HelpDeskApiUser { Email = "sso@example.com", ProxyTopic = "topic3", IsSso = true });
            api.Users.Add(new HelpDeskApiUser { Email = "sso2@example.com", ProxyTopic = "topic4", IsSso = true, TwoFAType = "sms", Passcode = "654321", Phone = "5550142" });
        }

        public void Dispose()
        {
            manager.SetAccessToken(null);
            api.Dispose();
        }

        private async Task<string> Login(string email, string password)
        {
            var response = (SuccessResponse)await manager.LoginAsync(new LoginInput { UserName = email, Password = password }, none);
            return response.GetResponse<LoginDirectResponse>().AccessToken;
        }

        [Fact]
        public async Task PasswordLoginSucceedsAndWrongPasswordIsRefused()
        {
            var response = await manager.LoginAsync(new LoginInput { UserName = "tech@example.com", Password = "Secret#1" }, none);
            Assert.True(response.IsSuccess());
            var success = (SuccessResponse)response;
            Assert.Equal(ResponseType.Login, success.GetResponseType());
            var login = success.GetResponse<LoginDirectResponse>();
            Assert.Equal("topic1", login.ProxyTopic);
            Assert.Equal(api.BrokerServer, login.BrokerServer);
            Assert.False(string.IsNullOrEmpty(login.AccessToken));

            var wrong = await manager.LoginAsync(new LoginInput { UserName = "tech@example.com", Password = "secret#1" }, none);
            Assert.False(wrong.IsSuccess());
            Assert.Equal(401, wrong.Code);
            Assert.Equal("Invalid username or password", ((ErrorResponse)wrong).GetErrorDescription());

            var ssoUser = await manager.LoginAsync(new LoginInput { UserName = "sso@example.com", Password = "x" }, none);
            Assert.Equal("SSO_USER", ((ErrorResponse)ssoUser).GetErrorDescription());
        }

        [Fact]
        public async Task TwoStepLoginIsResentAndVerified()
        {
            var first = (SuccessResponse)await manager.LoginAsync(new LoginInput { UserName = "twostep@example.com", Password = "pw" }, none);
            Assert.Equal(ResponseType.Login2FASecurityCode, first.GetResponseType());
            Assert.Equal("***99", first.GetResponse<Login2FAResponse>().MaskPhone);

            var resent = (SuccessResponse)await manager.Resend2FAPasscodeAsync(new Resend2FAPasscodeInput { UserName = "twostep@example.com", Password = "pw", ResendType = "email" }, none);
            Assert.Equal(ResponseType.Login2FAEmailCode, resent.GetResponseType());
            Assert.Equal("t***@example.com", resent.GetResponse<Login2FAResponse>().MaskEmail);

            var wrong = await manager.Verify2FAPasscodeAsync(new Verify2FAPasscodeInput { UserName = "twostep@example.com", Password = "pw", TwoFALoginType = "email", Passcode = "000000" }, none);
            Assert.Equal("Invalid verification code", ((ErrorResponse)wrong).GetErrorDescription());

            var verified = (SuccessResponse)await manager.Verify2FAPasscodeAsync(new Verify2FAPasscodeInput { UserName = "twostep@example.com", Password = "pw", TwoFALoginType = "email", Passcode = "123456" }, none);
            Assert.Equal(ResponseType.Login, verified.GetResponseType());
            Assert.Equal("topic2", verified.GetResponse<LoginDirectResponse>().ProxyTopic);
        }

        [Fact]
        public async Task SsoTokenThenLoginWithAndWithoutTwoStep()
        {
            var token = await manager.SsoGetTokenAsync(new SsoTokenInput { Email = "sso@example.com" }, none);
            string ssoToken = ((SuccessResponse)token).GetResponse<SsoDirectResponse>().SsoToken;
            var login = (SuccessResponse)await manager.SsoLoginsync(new SsoLoginInput { UserName = "sso@example.com", SsoToken = ssoToken }, none);
            Assert.Equal(ResponseType.LOGIN_NOW, login.GetResponseType());
            Assert.Equal("topic3", login.GetResponse<LoginDirectResponse>().ProxyTopic);

            var nonSso = await manager.SsoGetTokenAsync(new SsoTokenInput { Email = "tech@example.com" }, none);
            Assert.Equal("NON_SSO_USER", ((ErrorResponse)nonSso).GetErrorDescription());

            string ssoToken2 = ((SuccessResponse)await manager.SsoGetTokenAsync(new SsoTokenInput { Email = "sso2@example.com" }, none)).GetResponse<SsoDirectResponse>().SsoToken;
            var twoStep = (SuccessResponse)await manager.SsoLoginsync(new SsoLoginInput { UserName = "sso2@example.com", SsoToken = ssoToken2 }, none);
            Assert.Equal(ResponseType.LOGIN_2FA_PHONE, twoStep.GetResponseType());
            string appPassword = twoStep.GetResponse<Sso2FAEnabledResponse>().AppPassword;

            var resent = (SuccessResponse)await manager.SsoResend2FAPasscodeAsync(new SsoResend2FAPasscodeInput { UserName = "sso2@example.com", AppPassword = appPassword, ResendType = "email" }, none);
            Assert.Equal(ResponseType.LOGIN_2FA_EMAIL, resent.GetResponseType());
            var verified = (SuccessResponse)await manager.SsoVerify2FAPasscodeAsync(new SsoVerify2FAPasscodeInput { UserName = "sso2@example.com", AppPassword = appPassword, TwoFALoginType = "sms", Passcode = "654321" }, none);
            Assert.Equal(ResponseType.LOGIN_NOW, verified.GetResponseType());
        }

        [Fact]
        public async Task GroupsAndUserTypeUseTheCurrentAccessToken()
        {
            manager.SetAccessToken(null);
            var refused = await manager.GetGroupListAsync(new GetGroupInput(), none);
            Assert.Equal(401, refused.Code);

            manager.SetAccessToken(await Login("tech@example.com", "Secret#1"));
            var groups = ((SuccessResponse)await manager.GetGroupListAsync(new GetGroupInput { ProxyTopic = "topic1" }, none)).GetResponseList<GroupResponse>();
            Assert.Equal(new[] { "g1:Front desk", "g2:Lab" }, groups.Select(g => g.TeamId + ":" + g.TeamName));

            var userType = ((SuccessResponse)await manager.GetUserTypeAsync(new GetUserInput { ProxyTopic = "topic1" }, none)).GetResponse<UserTypeResponse>();
            Assert.Equal("Team", (string)JObject.Parse(userType.UserTypeInfo)["plan_desc"]);
            Assert.Equal("1", userType.ComputerSettings.FileTransfer);
            Assert.Equal("0", userType.ComputerSettings.RemoteReboot);
        }

        [Fact]
        public async Task SessionLogIsStartedTypedEndedAndReported()
        {
            string token = await Login("tech@example.com", "Secret#1");
            var started = (SuccessResponse)await manager.UpdateStartTimeAsync(new LogStartTimeInput { Token = token, MachineId = "H1", StartTime = "2026-01-01 10:00:00" }, none);
            string logId = (string)JObject.Parse(started.Message)["log_session_id"];

            Assert.True((await manager.UpdateConnectionTypeAsync(new LogConnectionTypeInput { SessionLogId = logId, Token = token, ConnectionType = "UDP" }, none)).IsSuccess());
            Assert.True((await manager.UpdateEndTimeAsync(new LogEndTimeInput { LogSesionID = logId, EndTime = "2026-01-01 10:30:00", Latency = "40" }, none)).IsSuccess());
            Assert.Equal("2026-01-01 10:00:00|2026-01-01 10:30:00|UDP", api.SessionLogs[logId]);
            Assert.False((await manager.UpdateEndTimeAsync(new LogEndTimeInput { LogSesionID = "nope", EndTime = "x" }, none)).IsSuccess());

            Assert.True((await manager.UpdateEndTimeBrowserAsync(new LogEndTimeBrowserInput { Token = token, LogSesionID = logId, Message = "closed" }, none)).IsSuccess());
            Assert.True((await manager.UpdateHostDetailsAsync(new HostDetails { BrokerServer = api.BrokerServer, Token = token, MachineId = "H1" }, none)).IsSuccess());
            var files = FileDetail.ToList(new[] { new { file_name = "report.pdf", file_size = 1200 } });
            Assert.True((await manager.UpdateFileTransferAsync(new LogFileTransfer { SessionId = "s1", Token = token, ProxyTopic = "topic1", Files = files }, none)).IsSuccess());
            Assert.Contains(api.Received, r => r.StartsWith("POST /helpdesk-api/api/v1/filetransfer/logs?") && r.Contains("\"files\":[{\"file_name\":\"report.pdf\",\"file_size\":1200}]"));
        }

        [Fact]
        public async Task RequestToNothingIsTheInternalError()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("HELPDESK_API_BASE_URL", "http://127.0.0.1:" + port + "/helpdesk-api/api/");

            foreach (var response in new[] { await manager.LoginAsync(new LoginInput { UserName = "a", Password = "b" }, none), await manager.GetUserTypeAsync(new GetUserInput { Token = "t" }, none),
                await manager.UpdateConnectionTypeAsync(new LogConnectionTypeInput { SessionLogId = "1" }, none) })
            {
                var error = Assert.IsType<ErrorResponse>(response);
                Assert.Equal(500, error.Code);
                Assert.Equal("HTTP Response was invalid or could not be deserialised.", error.GetErrorDescription());
            }
        }
    }
}
