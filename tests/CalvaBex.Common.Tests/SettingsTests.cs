using System;
using System.IO;
using System.Threading;
using CalvaBex.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaBex.Common.Tests
{
    public class SettingsTests
    {
        static string ProductFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), RpcAppDef.GetProductName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        static RegistrationData Registration(string token)
        {
            return new RegistrationData { EmailAddress = "tech@example.com", UserName = "topic1", BrokerServer = "wss://127.0.0.1", Token = token, MachineID = "AABBCC" };
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            ProductFolder();
            var storage = new FileStorage();
            Assert.True(storage.RegisterHost(Registration("t1")));
            Assert.True(storage.RegisterAsHost(true));
            Assert.True(storage.EnableHost(true));
            Assert.True(storage.SetRegistrationValidHost(true));
            Assert.True(storage.SetUDPEnabled(true));
            Assert.True(storage.SetUDPSwitchingDelay(7));
            Assert.True(storage.SetPersonalKey("pk1"));
            Assert.True(storage.EnableWindowsAuthentication(true));
            Assert.True(storage.SetNearestServers(new ProxyServers { new ProxyServerModel { Name = "relay1", Domain = "127.0.0.1" } }));
            Assert.True(storage.SetConnectionSettings("M1", new ConnectionInfo()));

            var reread = new FileStorage();
            RegistrationData data;
            Assert.True(reread.GetRegistrationDataHost(out data));
            Assert.Equal(Registration("t1"), data);
            Assert.True(reread.IsRegisteredAsHost() && reread.IsHostEnabled() && reread.IsRegistrationValidHost());
            Assert.True(reread.GetFeatures().EnableUDP);
            Assert.Equal(7, reread.GetUDPSwitchingDelay());
            Assert.Equal("pk1", reread.GetAccessControlSettings().PersonalKey);
            Assert.True(reread.GetAccessControlSettings().EnableWindowsAuthentication);
            Assert.Equal("relay1", reread.NearestServers()[0].Name);
            ConnectionInfo info;
            Assert.True(reread.GetConnectionSettings("M1", out info));
            Assert.False(reread.GetConnectionSettings("M2", out info));
        }

        [Fact]
        public void MonitorNoticesRegistrationAndFeatureChanges()
        {
            ProductFolder();
            var writer = new FileStorage();
            writer.RegisterHost(Registration("t1"));
            writer.RegisterAsHost(true);
            writer.SetRegistrationValidHost(false);

            var registration = new ManualResetEventSlim();
            var feature = new ManualResetEventSlim();
            Action onRegistration = () => registration.Set();
            Action onFeature = () => feature.Set();
            CalvaBexNotifier.Instance.RegistrationStatusUpdated += onRegistration;
            CalvaBexNotifier.Instance.FeatureStatusUpdated += onFeature;
            try
            {
                SettingsFileMonitor.Instance.Start();
                Assert.False(SettingsFileMonitor.Instance.IsRegistrationValid);

                writer.SetRegistrationValidHost(true);
                Assert.True(registration.Wait(10000), "registration change not noticed");
                Assert.True(SettingsFileMonitor.Instance.IsRegistrationValid);
                Assert.False(feature.IsSet);

                writer.SetRemoveWallpaperEnabled(!writer.GetFeatures().EnableHideWallpaper);
                Assert.True(feature.Wait(10000), "feature change not noticed");
            }
            finally
            {
                SettingsFileMonitor.Instance.Stop();
                CalvaBexNotifier.Instance.RegistrationStatusUpdated -= onRegistration;
                CalvaBexNotifier.Instance.FeatureStatusUpdated -= onFeature;
            }
        }

        [Fact]
        public void ViewerSettingsAreWrittenAndReadBack()
        {
            var storage = ViewerStorageFactory.DefaultStorage;
            Assert.True(storage.Register(Registration("v1")));
            storage.AddGroup("g1", true);
            storage.SetSessionSetting("H1", new SessionSetting { MachineName = "H1", Authentication = new SessionSettingAuthentication { Remember = true, PersonalKey = "k" } });

            var reread = new ViewerFileStorage();
            RegistrationData data = null;
            Assert.True(reread.GetRegistrationData(ref data));
            Assert.Equal("v1", data.Token);
            Assert.Contains(reread.GetGroups(), g => g.Id == "g1" && g.IsExpanded);
            SessionSetting setting = null;
            Assert.True(reread.GetSessionSetting("H1", ref setting));
            Assert.Equal("k", setting.Authentication.PersonalKey);
            Assert.Equal("PV_AABBCC", SystemUtils.GetViewerRegisteredMachineID());
        }
    }
}
