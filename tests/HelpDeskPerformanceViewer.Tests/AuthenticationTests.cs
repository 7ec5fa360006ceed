using CalvaBex.Common;
using IxvaVan.ViewModel;
using IxvaVan.Wrapper;
using System.Threading;
using Xunit;

namespace HelpDeskPerformanceViewer.Tests
{
    /// <summary>
    /// The host authentication dialog's view model as WindowNavigator.ShowAuthenticationWindow creates it.
    /// </summary>
    public class AuthenticationTests
    {
        private LoginCredentialWrapper connected;
        private bool cancelled;
        private bool closed;

        private AuthenticationViewModel open(bool personalKey, bool windows)
        {
            var credential = new LoginCredentialWrapper { IsPersonalKeyAuthRequired = personalKey, IsWindowsAuthRequired = windows, WindowsAuthExpanded = !personalKey, MachineId = "PH_H1" };
            var viewModel = new AuthenticationViewModel(null, credential, "Office PC", c => connected = c, () => cancelled = true, false, "");
            viewModel.CloseRequested += () => closed = true;
            return viewModel;
        }

        [Fact]
        public void PersonalKey_IsEncryptedAndHandedToTheConnection()
        {
            var dialog = open(true, false);
            dialog.Model.PersonalKey = "1234";

            dialog.ConnectCommand.Execute(null);

            Assert.Same(dialog.Model, connected);
            Assert.NotEqual("1234", connected.PersonalKeyEncrypted);
            Assert.Equal("1234", CredentialManager.Instance.decrypt(connected.PersonalKeyEncrypted));
            Assert.True(dialog.ShowWaitStatus);
        }

        [Fact]
        public void WindowsCredentials_AreEncryptedAfterSwitchingMethod()
        {
            var dialog = open(true, true);
            dialog.SwitchAuthenticationCommand.Execute(null);
            Assert.True(dialog.IsUserNameFocus);
            dialog.Model.UserName = "ann";
            dialog.Model.Password = "pw";

            dialog.ConnectCommand.Execute(null);

            Assert.Equal("ann", CredentialManager.Instance.decrypt(connected.UserNameEncrypted));
            Assert.Equal("pw", CredentialManager.Instance.decrypt(connected.PasswordEncrypted));
            Assert.True(string.IsNullOrEmpty(connected.PersonalKeyEncrypted));
        }

        [Theory]
        [InlineData(true, false, "Enter a valid personal key.")]
        [InlineData(false, true, "Enter valid Windows credentials.")]
        public void MissingInput_IsRefused(bool personalKey, bool windows, string expected)
        {
            var dialog = open(personalKey, windows);

            dialog.ConnectCommand.Execute(null);

            Assert.Null(connected);
            Assert.Equal(expected, dialog.ErrorMessage);
        }

        [Fact]
        public void LockedHost_BlocksConnectUntilTheWaitTimePassed()
        {
            var dialog = open(true, false);
            dialog.Model.PersonalKey = "1234";
            dialog.SetErrorWithWaitTime("Too many failed attempts. Try again in ", 1);

            dialog.ConnectCommand.Execute(null);
            Assert.Null(connected);
            Assert.StartsWith("Too many failed attempts", dialog.ErrorMessage);

            Thread.Sleep(2500);
            dialog.ConnectCommand.Execute(null);
            Assert.NotNull(connected);
        }

        [Fact]
        public void Close_CancelsTheConnectionButAuthenticatedDoesNot()
        {
            var dialog = open(true, false);
            dialog.CloseOnAuthenticated();
            Assert.True(closed);
            Assert.False(cancelled);

            dialog.CloseCommand.Execute(null);
            Assert.True(cancelled);
        }
    }
}
