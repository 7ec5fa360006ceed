// The settings of ViewerHostKeyPopup.App that the plain classes read (the real App derives from WPF's Application).
namespace ViewerHostKeyPopup
{
    public class App
    {
        public static string dataPath = string.Empty;
        public static string Settings_PVCodecpath = string.Empty;
        public static string Version = "7.6.43";
    }
}
