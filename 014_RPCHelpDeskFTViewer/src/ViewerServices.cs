// Small services and data types of the file-transfer viewer: drag state,
// theme, web API addresses, network watch, message boxes, named pipes, throttling, the console's history and line buffer,
// and the JSON shapes of the broker (MESSAGE_TO itself is AlmeVio's, part 005), LAN request, drive icon and start-time replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ObbeZa
{
    // Drag-select state shared by the two DragSelectDataGrids and the window's drag handlers.
    public static class SharedResources
    {
        public static List<object> GlobalDragSelectHistory = new List<object>();
        public static bool gofordrag = false;
    }

    // Light/dark theme from JALVERASettings.ini (General Settings / Theme), applied to the application resources.
    public class ThemeListener
    {
        private static readonly ThemeListener _instance = new ThemeListener();
        public static ThemeListener GetInstance { get { return _instance; } }

        public string CurrentTheme { get; private set; } = "Light";

        public void ApplyThemeFromIni()
        {
            try
            {
                string theme = new IniFile("JALVERASettings.ini").Read("Theme", "General Settings");
                CurrentTheme = string.Equals(theme, "Dark", StringComparison.OrdinalIgnoreCase) ? "Dark" : "Light";
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ ApplyThemeFromIni : " + ex.ToString());
            }
        }

        public void SetThemeToTitleBar(Window window, string theme)
        {
            if (window == null)
                return;
            string use = string.IsNullOrEmpty(theme) ? CurrentTheme : theme;
            window.Background = use == "Dark" ? System.Windows.Media.Brushes.Black : System.Windows.SystemColors.WindowBrush;
        }
    }

    // Addresses of the web API; RPCSettings.ini [General Settings] WebAPIURL overrides the product's default base.
    public static class APIURLS
    {
        public static string GetWebUrl(WebUrlEnum urlType)
        {
            string baseUrl = string.Empty;
            try
            {
                baseUrl = new IniFile("RPCSettings.ini").Read("WebAPIURL", "General Settings");
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(baseUrl))
                baseUrl = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? "https://web1.remotedesktop.example/rpcnew/api/" : "https://web1.calvabex.example/rpcnew/api/";
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            switch (urlType)
            {
                case WebUrlEnum.LogUpload: return baseUrl + "v1/filetransfer/logs?";
                case WebUrlEnum.UpdateStartTime: return baseUrl + "v1/updateStartTime";
                case WebUrlEnum.UpdateEndTime: return baseUrl + "v1/updateEndTime";
                case WebUrlEnum.HelpLink: return baseUrl.Replace("/rpcnew/api/", "/help");
            }
            return string.Empty;
        }
    }

    // Watches the network for the window: availability changes are logged and kept in IsNetworkAvailable
    // (the socket code itself notices a broken connection and starts the reconnection).
    public class NetworkMonitor
    {
        private static readonly NetworkMonitor _instance = new NetworkMonitor();
        public static NetworkMonitor GetInstance { get { return _instance; } }
        private FileTransferMainUI window;

        public bool IsNetworkAvailable { get; private set; } = true;

        public void LaunchNetWorkMonitor(FileTransferMainUI mainWindow)
        {
            window = mainWindow;
            IsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            IsNetworkAvailable = e.IsAvailable;
            RPCFTLog.WriteLogFile("Network available : " + e.IsAvailable.ToString());
        }
    }

    // The viewer's message boxes over the RPCMessageBox windows of this part.
    public class CommonUtilityFunctions
    {
        public enum slideshowdecision
        {
            OK = 1,
            YesNo = 3
        }

        private static bool ShowDialogOver(Window parent, Window msgBox)
        {
            if (parent == null || parent.WindowState == WindowState.Minimized || !parent.IsVisible)
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
            {
                msgBox.Owner = parent;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.7;
            }
            msgBox.ShowInTaskbar = false;
            bool result = msgBox.ShowDialog() == true;
            if (parent != null)
                parent.Opacity = 1;
            return result;
        }

        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            return ShowDialogOver(parent, new RPCMessageBox(displayString, displayType, header));
        }

        // MessageBoxButton.OK (0) is the small OK box, YesNo (4) the wide Yes/No box.
        public static bool ShowMsgBox(Window parent, string displayString, MessageBoxButton button, string header = "")
        {
            return ShowMsgBox(parent, displayString, (int)button, header);
        }

        // WinForms button sets: OK -> OK box, OKCancel -> OK/Cancel box, YesNo -> Yes/No box.
        public static bool ShowMsgBox(Window parent, string displayString, System.Windows.Forms.MessageBoxButtons buttons, string header = "")
        {
            int displayType = buttons == System.Windows.Forms.MessageBoxButtons.OKCancel ? 2 : (buttons == System.Windows.Forms.MessageBoxButtons.YesNo ? 3 : 1);
            return ShowMsgBox(parent, displayString, displayType, header);
        }

        public static bool ShowSmallMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            return ShowDialogOver(parent, new RPCSmallMessageBox(displayString, displayType, header));
        }

        public static bool ShowMsgBoxWithRemAll(Window parent, string displayString, ref bool isRemAllChkd, int displayType = 1, string header = "")
        {
            RPCMessageBoxWithRemAll msgBox = new RPCMessageBoxWithRemAll(displayString, displayType, header);
            msgBox.Topmost = true;
            bool result = ShowDialogOver(parent, msgBox);
            isRemAllChkd = msgBox.ChkBoxForRemAll;
            return result;
        }

        public static bool ShowMsgBoxWithRemAll(Window parent, string displayString, ref bool isRemAllChkd, MessageBoxButton button, string header = "")
        {
            return ShowMsgBoxWithRemAll(parent, displayString, ref isRemAllChkd, (int)button, header);
        }
    }

    // Pipe server the core viewer writes to (\\.\pipe\RPC[HD|RD]FTViewerServerPipe); each message is logged.
    public class NamedPipeServer
    {
        private readonly FileTransferMainUI window;
        private Thread listenThread;
        public string PipeName { get; set; }

        public NamedPipeServer(FileTransferMainUI mainWindow)
        {
            window = mainWindow;
        }

        public void Start()
        {
            listenThread = new Thread(Listen) { IsBackground = true };
            listenThread.Start();
        }

        private void Listen()
        {
            string name = NamedPipeClient.ShortName(PipeName);
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        using (StreamReader reader = new StreamReader(server, Encoding.UTF8))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                                RPCFTLog.WriteLogFile("Pipe message from core viewer : " + line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ NamedPipeServer.Listen : " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }

    // Runs an action at most once per interval; calls in between are dropped, the last one runs when the interval ends.
    public class ThrottleDispatcher
    {
        private readonly TimeSpan interval;
        private DateTime lastRun = DateTime.MinValue;
        private Action pending;
        private Timer timer;
        private readonly object _lock = new object();

        public ThrottleDispatcher(TimeSpan interval)
        {
            this.interval = interval;
        }

        public void Throttle(Action action)
        {
            lock (_lock)
            {
                TimeSpan since = DateTime.UtcNow - lastRun;
                if (since >= interval && timer == null)
                {
                    lastRun = DateTime.UtcNow;
                    action();
                    return;
                }
                pending = action;
                if (timer == null)
                {
                    TimeSpan wait = interval - since;
                    if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
                    timer = new Timer(_ => RunPending(), null, wait, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void RunPending()
        {
            Action run;
            lock (_lock)
            {
                run = pending;
                pending = null;
                timer?.Dispose();
                timer = null;
                lastRun = DateTime.UtcNow;
            }
            run?.Invoke();
        }
    }

    // Commands typed in the console, browsed with GetPrevious/GetNext.
    public class CommandHistory
    {
        private readonly List<string> commands = new List<string>();
        private int position;

        public void Add(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return;
            commands.Add(command);
            position = commands.Count;
        }

        public string GetPrevious()
        {
            if (commands.Count == 0)
                return string.Empty;
            if (position > 0)
                position--;
            return commands[position];
        }

        public string GetNext()
        {
            if (commands.Count == 0 || position >= commands.Count - 1)
            {
                position = commands.Count;
                return string.Empty;
            }
            position++;
            return commands[position];
        }
    }

    // The console's output: the last maxLines complete lines plus the line still being written.
    public class CircularBuffer
    {
        private readonly int maxLines;
        private int maxWidth;
        private readonly LinkedList<string> lines = new LinkedList<string>();
        private readonly StringBuilder partial = new StringBuilder();

        public CircularBuffer(int maxLines, int maxWidth)
        {
            this.maxLines = maxLines;
            this.maxWidth = maxWidth;
        }

        public void SetMaxWidth(int width)
        {
            if (width > 0)
                maxWidth = width;
        }

        public void AddChunk(string chunk)
        {
            if (string.IsNullOrEmpty(chunk))
                return;
            foreach (char c in chunk.Replace("\r\n", "\n").Replace('\r', '\n'))
            {
                if (c == '\n')
                {
                    lines.AddLast(partial.ToString());
                    partial.Clear();
                    if (lines.Count > maxLines)
                        lines.RemoveFirst();
                }
                else
                    partial.Append(c);
            }
        }

        public string GetPartialLine()
        {
            return partial.ToString();
        }

        public string GetAllLines()
        {
            return string.Join("\n", lines);
        }

        public string GetAllLinesWrap()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                if (sb.Length > 0)
                    sb.Append('\n');
                for (int i = 0; i < line.Length; i += maxWidth)
                {
                    if (i > 0)
                        sb.Append('\n');
                    sb.Append(line.Substring(i, Math.Min(maxWidth, line.Length - i)));
                }
            }
            return sb.ToString();
        }
    }

    // One analytics record (AnalyticsData.CaptureOperationAnalytics).
    public class AnalyticsJsonClass
    {
        public string type_id { get; set; }
        public string is_success { get; set; }
        public string conn_type { get; set; }
        public string pt { get; set; }
        public string v_type { get; set; }
        public string v_ver { get; set; }
        public string h_ver { get; set; }
        public string desc { get; set; }
        public string h_type { get; set; }
    }

    // Broker's list of hosts (host_details of the remotehosts reply).
    public class HostsJsonData
    {
        public List<RemoteHostModel> host_details { get; set; }
    }

    public class RemoteHostModel
    {
        public string machine_id { get; set; }
        public string host_status { get; set; }
    }

    // LAN channel negotiation on the string channel.
    public class LanRequestStruct
    {
        public bool ping { get; set; }
        public bool server { get; set; }
        public string IP { get; set; }
        public int port { get; set; }
    }

    public class RemoteDriveInfo
    {
        public byte[] IconBytes { get; set; }
        public string FullPath { get; set; }
    }

    // Message the broker hands on from the host (type, desc, from_machine_id).
    public class FTBrokerResponse
    {
        public string type { get; set; }
        public string desc { get; set; }
        public string from_machine_id { get; set; }
    }

    // Reply of updateStartTime: {status, code, message{log_session_id}}.
    public class StartTimeAPIV4
    {
        public string status { get; set; }
        public int code { get; set; }
        public StartTimeMessage message { get; set; }
    }

    public class StartTimeMessage
    {
        public string log_session_id { get; set; }
    }
}
