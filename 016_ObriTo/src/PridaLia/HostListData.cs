using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// One row of the host lists (service queue, sessions): the host record of the web API (HostListProperties) with the
    /// values the lists show and the window reads. RPCViewer fills the display values from the record.
    /// </summary>
    public class HostListData : HostListProperties, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public string ConnectionID { get; set; } = string.Empty;
        public string SessionID { get; set; } = string.Empty;
        public string MachineID { get; set; } = string.Empty;
        public string CIDText { get; set; } = string.Empty;
        public string HostKey { get; set; } = string.Empty;
        public string HostOSDetail { get; set; } = string.Empty;
        public string ClientName { get; set; } = string.Empty;
        public string AllowPasswordChange { get; set; } = string.Empty;
        public string UserTopic { get; set; } = string.Empty;
        public string HostPublicIP { get; set; } = string.Empty;
        public string HostProxyAddress { get; set; } = string.Empty;
        public string GroupInfoName { get; set; } = string.Empty;
        public string AssignmeTopicID { get; set; } = string.Empty;
        public string Topic { get; set; } = string.Empty;
        public string CreatedUserName { get; set; } = string.Empty;
        public string SessionType { get; set; } = string.Empty;
        public string CustomeNameOrEmail { get; set; } = string.Empty;
        public string CustomerStatus { get; set; } = string.Empty;
        public string SortByDateTime { get; set; } = string.Empty;
        public int MachineOS { get; set; }
        public bool NewAccountPropertiesModified { get; set; }
        public Visibility SelfComputer { get; set; } = Visibility.Collapsed;

        private int machineStatus;
        public int MachineStatus { get { return machineStatus; } set { Set(ref machineStatus, value); } }

        private string displayState = string.Empty;
        public string DisplayState { get { return displayState; } set { Set(ref displayState, value); } }

        private string connectionStatus = string.Empty;
        public string ConnectionStatus { get { return connectionStatus; } set { Set(ref connectionStatus, value); } }

        private string sessionText = string.Empty;
        public string SessionText { get { return sessionText; } set { Set(ref sessionText, value); } }

        private string newAccConnectionStatus = string.Empty;
        public string NewAccConnectionStatus { get { return newAccConnectionStatus; } set { Set(ref newAccConnectionStatus, value); } }

        private Visibility sessionVisibilty = Visibility.Collapsed, connectionStatusVisibilty = Visibility.Collapsed,
            sessionsContextMenuVisibilty = Visibility.Visible, tecnicianStartButtonVisibilty = Visibility.Collapsed,
            tecnicianJoinButtonVisibilty = Visibility.Collapsed, dummyColumnVisibilty = Visibility.Collapsed,
            showOnlineText = Visibility.Collapsed, showActiveText = Visibility.Collapsed, showInsessionText = Visibility.Collapsed,
            showOfflineText = Visibility.Collapsed;

        public Visibility SessionVisibilty { get { return sessionVisibilty; } set { Set(ref sessionVisibilty, value); } }
        public Visibility ConnectionStatusVisibilty { get { return connectionStatusVisibilty; } set { Set(ref connectionStatusVisibilty, value); } }
        public Visibility SessionsContextMenuVisibilty { get { return sessionsContextMenuVisibilty; } set { Set(ref sessionsContextMenuVisibilty, value); } }
        public Visibility TecnicianStartButtonVisibilty { get { return tecnicianStartButtonVisibilty; } set { Set(ref tecnicianStartButtonVisibilty, value); } }
        public Visibility TecnicianJoinButtonVisibilty { get { return tecnicianJoinButtonVisibilty; } set { Set(ref tecnicianJoinButtonVisibilty, value); } }
        public Visibility DummyColumnVisibilty { get { return dummyColumnVisibilty; } set { Set(ref dummyColumnVisibilty, value); } }
        public Visibility ShowOnlineText { get { return showOnlineText; } set { Set(ref showOnlineText, value); } }
        public Visibility ShowActiveText { get { return showActiveText; } set { Set(ref showActiveText, value); } }
        public Visibility ShowInsessionText { get { return showInsessionText; } set { Set(ref showInsessionText, value); } }
        public Visibility ShowOfflineText { get { return showOfflineText; } set { Set(ref showOfflineText, value); } }
    }

    /// <summary>One row of the History tab.</summary>
    public class HistoryHostList : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string CustomerEmail { get; set; } = string.Empty;
        public string SessionType { get; set; } = string.Empty;
        public string LastConDateTime { get; set; } = string.Empty;
        public string ResolvedDate { get; set; } = string.Empty;
        public string Duration { get; set; } = string.Empty;

        private Visibility historyDummyColumnVisibilty = Visibility.Collapsed;
        public Visibility HistoryDummyColumnVisibilty
        {
            get { return historyDummyColumnVisibilty; }
            set { historyDummyColumnVisibilty = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HistoryDummyColumnVisibilty))); }
        }
    }
}
