using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RPCHelpdeskViewer.Tests
{
    // The viewer's INI and log files go to AlmeVio.App.dataPath, HostDescriptions.xml to App.dataPath; each test gets its own folder.
    static class DataFolder
    {
        public static string Use()
        {
            string folder = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            AlmeVio.App.dataPath = folder;
            ObriTo.App.dataPath = folder;
            return folder;
        }
    }
}
