using CalvaBex.Common;
using CalvaBex.Host;
using System;
using System.IO;
using System.Reflection;

namespace HelpDeskPerformanceServiceUAC.Tests
{
    /// <summary>
    /// Points the host's settings store (and the monitor of its file), the host's session access logs and the viewer's settings
    /// store at a fresh folder in the temp folder. The host's paths are fixed in its code to the machine's shared
    /// application-data folder, so they are set here.
    /// </summary>
    public static class TestStorage
    {
        public static void UseFreshSettings(MainService host)
        {
            string folder = Path.Combine(Path.GetTempPath(), "PerfHostTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string field in new[] { "settingsPath", "proxySettingsPath", "connectionSettingsPath" })
                SetPath(typeof(FileStorage), field, folder);
            SetPath(typeof(SettingsFileMonitor), "settingsPath", folder);
            StorageFactory.DefaultStorage.LoadSettings();
            object sessionLog = typeof(MainService).GetField("sessionLog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);
            typeof(RemotePCSessionLog).GetField("accessLogPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sessionLog, Path.Combine(folder, "AccessLogs"));

            ViewerFileStorage.SettingsPath = Path.Combine(folder, "viewerSettings.json");
            File.WriteAllText(ViewerFileStorage.SettingsPath, "{}");
            ViewerStorageFactory.DefaultStorage.LoadSettings();
        }

        private static void SetPath(Type type, string field, string folder)
        {
            FieldInfo path = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
            path.SetValue(null, Path.Combine(folder, Path.GetFileName((string)path.GetValue(null))));
        }
    }
}
