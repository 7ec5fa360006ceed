using CalvaBex.Common;
using System;
using System.IO;

namespace HelpDeskPerformanceViewer.Tests
{
    /// <summary>
    /// Points the viewer's settings store at a fresh file in the temp folder.
    /// </summary>
    public static class TestStorage
    {
        public static void UseFreshSettings()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PerfViewerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ViewerFileStorage.SettingsPath = Path.Combine(folder, "settings.json");
            File.WriteAllText(ViewerFileStorage.SettingsPath, "{}");
            ViewerStorageFactory.DefaultStorage.LoadSettings();
        }
    }
}
