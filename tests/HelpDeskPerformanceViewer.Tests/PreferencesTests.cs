using CalvaBex.Common;
using IxvaVan.Common;
using IxvaVan.ViewModel;
using Xunit;

namespace HelpDeskPerformanceViewer.Tests
{
    /// <summary>
    /// The preferences view as the main window opens it from the title bar.
    /// </summary>
    public class PreferencesTests
    {
        private object[] redirect;
        private bool titleBarNotified;

        public PreferencesTests()
        {
            TestStorage.UseFreshSettings();
        }

        private PreferencesViewModel open()
        {
            return new PreferencesViewModel(p => redirect = p, () => titleBarNotified = true);
        }

        [Fact]
        public void ChangedTimeoutAndFolder_AreSavedAndReadBack()
        {
            var preferences = open();
            preferences.InactivityTimeout = 15;
            preferences.InactivityTimeoutChangedCommand.Execute(null);
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "recordings");
            preferences.RecordingFilePath = folder;
            preferences.SaveCommand.Execute(null);

            ViewerStorageFactory.DefaultStorage.LoadSettings();
            var reopened = open();
            Assert.Equal(15, ViewerStorageFactory.DefaultStorage.InactivityTimeout());
            Assert.Equal(15, reopened.InactivityTimeout);
            Assert.Equal(folder, reopened.RecordingFilePath);
        }

        [Theory]
        [InlineData(0, "Off")]
        [InlineData(60, "1 hr")]
        [InlineData(30, "30 min")]
        public void TimeoutDisplay(double minutes, string expected)
        {
            var preferences = open();
            preferences.InactivityTimeout = minutes;
            Assert.Equal(expected, preferences.InactivityTimeoutDisplay);
        }

        [Fact]
        public void GoBack_ReturnsToMachinesAndResetsTheTitleBar()
        {
            var preferences = open();
            preferences.GeneralAdvancedCommand.Execute("advanced");
            Assert.False(preferences.IsGeneral);

            preferences.GoBackCommand.Execute(null);

            Assert.True(titleBarNotified);
            Assert.Equal(ViewType.Machines, redirect[0]);
        }
    }
}
