using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AlmeVio.Tests
{
    // Each test class gets its own data folder for the INI and log files.
    static class DataFolder
    {
        public static string Use()
        {
            string folder = Path.Combine(Path.GetTempPath(), "almevio-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            App.dataPath = folder;
            return folder;
        }
    }
}
