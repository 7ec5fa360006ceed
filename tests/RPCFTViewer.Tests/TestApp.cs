using System;
using System.IO;

// The settings of ObbeZa.App that the plain classes read (the real App derives from WPF's Application).
namespace ObbeZa
{
    public partial class App
    {
        // A data folder of the tests' own, written the way the viewer's Path.INI gives it (PerformanceCodecJson takes two levels up)
        public static string dataPath = Path.Combine(Path.GetTempPath(), "rpcft-tests-" + Guid.NewGuid().ToString("N")) + "\\Data\\";
        public static int connType = (int)ConnectionTypes.LAN_FULL_MODE;
        public static bool TestingLogEnable = false;
    }
}
