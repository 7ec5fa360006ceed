// What CommonUtilityFunctions, CodecJson and PerformanceCodecJson read of the viewer's WPF classes, which Mono cannot load
// (nor can the test runner list a class whose methods take a WPF Window): the App setting, and the window types that the
// message-box helpers name, found here before System.Windows, and the main window's settings field `ini` that its request
// slice reads. No test shows a message box.
namespace ObriTo
{
    public class App
    {
        public static string dataPath = string.Empty;
    }

    public enum WindowState { Normal, Minimized, Maximized }

    public enum Visibility { Visible, Hidden, Collapsed }

    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }

    public class Window
    {
        public WindowState WindowState;
        public WindowStartupLocation WindowStartupLocation;
        public Window Owner;
        public double Opacity;
        public bool IsHitTestVisible, ShowInTaskbar, Topmost;
        public bool? ShowDialog() { return false; }
        public bool Focus() { return false; }
        public void BringIntoView() { }
    }

    public class RPCMessageBox : Window
    {
        public RPCMessageBox(string text, int displayType, string header) { }
    }

    // The main window's web requests (its slice IxvaVan.Requests.cs) with the settings field of the window that they read,
    // and the sessions view that RPCViewer hands a new account's list to.
    public partial class IxvaVan
    {
        public IniFile ini = new IniFile("RPCSettings.ini");

        public void RefreshViewForNewAccounts(System.Collections.Generic.List<HostListData> hostList) { }
    }
}
