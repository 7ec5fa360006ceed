using CalvaBex.Common;
using IxvaVan.Common;
using IxvaVan.ViewModel;
using IxvaVan.Wrapper;
using Stubs.HelpDeskApi;
using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelpDeskPerformanceViewer.Tests
{
    /// <summary>
    /// The login view as the main window creates it, against the web API stand-in (HELPDESK_API_BASE_URL);
    /// its redirections go to the callback the main window hands in.
    /// </summary>
    public class LoginTests : IDisposable
    {
        private readonly HelpDeskApiStandIn api = new HelpDeskApiStandIn().Start();
        private object[] redirect;
        private object loginNotified;
        private readonly ManualResetEventSlim redirected = new ManualResetEventSlim();

        public LoginTests()
        {
            Environment.SetEnvironmentVariable("HELPDESK_API_BASE_URL", api.BaseUrl);
            Environment.SetEnvironmentVariable("HELPDESK_BROKER_SCHEME", "http");
            api.Users.Add(new HelpDeskApiUser { Email = "ann@example.com", Password = "secret", ProxyTopic = "topic-ann" });
            TestStorage.UseFreshSettings();
        }

        public void Dispose()
        {
            api.Dispose();
        }

        private LoginViewModel login(string email, string password)
        {
            var viewModel = new LoginViewModel(p => { redirect = p; redirected.Set(); }, p => loginNotified = p);
            viewModel.Model.EmailAddress = email;
            viewModel.Model.Password = password;
            viewModel.LoginCommand.Execute(null);
            return viewModel;
        }

        private static void waitUntil(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Under Mono the success branch stops where it saves the registration (its MessageBox needs WPF);
        /// what it does before that is checked here: the access token of the answer is handed to the web API client.
        /// The save, the Machines view and the title bar notice follow on Windows (LoginBaseViewModel.OnSuccessLogin).
        /// </summary>
        [Fact]
        public void Login_KnownUser_TakesTheSuccessBranch()
        {
            ObriTo.Service.CommunicationManager.Instance.SetAccessToken(null);

            var viewModel = login("ann@example.com", "secret");

            waitUntil(() => ObriTo.Service.CommunicationManager.Instance.CurrentAccessToken != null);
            Assert.False(string.IsNullOrEmpty(ObriTo.Service.CommunicationManager.Instance.CurrentAccessToken));
            waitUntil(() => !viewModel.ShowWaitStatus);
            Assert.True(redirect == null || (ViewType)redirect[0] == ViewType.Machines);
            Assert.False(viewModel.IsTrustedLogin);
            Assert.True(string.IsNullOrEmpty(viewModel.ErrorMessage));
        }

        [Theory]
        [InlineData("sms", ViewType.Login2Step, true, false)]
        [InlineData("email", ViewType.Login2Step, false, false)]
        [InlineData("google", ViewType.Login2StepGoogle, false, true)]
        public void Login_TwoStepUser_OpensVerificationView(string twoFAType, ViewType expectedView, bool isMobile, bool isGoogle)
        {
            api.Users.Add(new HelpDeskApiUser { Email = "bob@example.com", Password = "pw", ProxyTopic = "topic-bob", TwoFAType = twoFAType, Passcode = "123456", Phone = "5550199" });

            var viewModel = login("bob@example.com", "pw");

            Assert.True(redirected.Wait(15000), viewModel.ErrorMessage);
            Assert.Equal(expectedView, redirect[0]);
            var wrapper = (LoginTwoStepWrapper)redirect[1];
            Assert.Equal("bob@example.com", wrapper.EmailAddress);
            Assert.Equal("pw", wrapper.Password);
            Assert.Equal(isMobile, wrapper.IsMobile);
            Assert.Equal(isGoogle, wrapper.IsGoogle);
            Assert.False(string.IsNullOrEmpty(isMobile ? wrapper.MobileNoMasked : wrapper.EmailAddressMasked));
            Assert.False(ViewerStorageFactory.DefaultStorage.IsRegistrationValid());
        }

        [Fact]
        public void Login_WrongPassword_ShowsTheServerError()
        {
            var viewModel = login("ann@example.com", "wrong");

            waitUntil(() => !string.IsNullOrEmpty(viewModel.ErrorMessage) && !viewModel.ShowWaitStatus);
            Assert.Equal("Invalid username or password", viewModel.ErrorMessage);
            Assert.Null(redirect);
            Assert.False(ViewerStorageFactory.DefaultStorage.IsRegistrationValid());
        }

        [Theory]
        [InlineData("", "secret", "Please enter your email address.")]
        [InlineData("ann@example.com", "", "Please enter your email address and password.")]
        public void Login_MissingInput_IsRefusedWithoutARequest(string email, string password, string expected)
        {
            var viewModel = login(email, password);

            waitUntil(() => !string.IsNullOrEmpty(viewModel.ErrorMessage));
            Assert.Equal(expected, viewModel.ErrorMessage);
            Assert.Empty(api.Received);
        }

        [Fact]
        public void CachedAccounts_AreFilteredAsTypedAndPicked()
        {
            ViewerStorageFactory.DefaultStorage.AddAccount("bob@example.com");
            ViewerStorageFactory.DefaultStorage.AddAccount("ann@example.com");
            var viewModel = new LoginViewModel(p => redirect = p, p => { });
            Assert.Equal(2, viewModel.CachedUsers.Count);

            viewModel.EmailAddressChangeCommand.Execute("An");
            Assert.Equal(new[] { "ann@example.com" }, viewModel.CachedUsers);
            Assert.True(viewModel.ShowEmailAddressPopup);
            viewModel.EmailAddressChangeCommand.Execute("carl");
            Assert.False(viewModel.ShowEmailAddressPopup);

            viewModel.CachedUserSelectionCommand.Execute("ann@example.com");
            Assert.Equal("ann@example.com", viewModel.Model.EmailAddress);
            Assert.False(viewModel.ShowEmailAddressPopup);
            Assert.True(viewModel.IsPasswordBoxFocus);
        }
    }
}
