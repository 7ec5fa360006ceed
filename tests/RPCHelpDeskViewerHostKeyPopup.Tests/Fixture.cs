using System;
using System.IO;
using System.Text;
using ViewerHostKeyPopup;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RPCHelpDeskViewerHostKeyPopup.Tests
{
    // A data folder of its own for each test, holding RPCSettings.ini with the settings.json encryption key.
    public abstract class DataFolderTest : IDisposable
    {
        protected const string SeaKey = "0123456789abcdef0123456789abcdef";
        protected readonly string Folder;

        protected DataFolderTest()
        {
            Folder = Path.Combine(Path.GetTempPath(), "vhkp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            App.dataPath = Folder + Path.DirectorySeparatorChar;
            App.Settings_PVCodecpath = Path.Combine(Folder, "settings.json");
            File.WriteAllText(Path.Combine(Folder, "RPCSettings.ini"),
                "[General Settings]\r\nSeaPerformance=" + Convert.ToBase64String(Encoding.ASCII.GetBytes(SeaKey)) + "\r\n");
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
