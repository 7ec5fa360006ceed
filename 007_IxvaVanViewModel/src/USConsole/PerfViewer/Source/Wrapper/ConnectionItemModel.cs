using System;
using System.IO.Pipes;
using System.Windows;
using IxvaVan.Common;

namespace IxvaVan.Wrapper
{
    /// <summary>
    /// A host of the machine list with the state of the viewer's codec, chat and file-transfer sessions to it.
    /// </summary>
    public class ConnectionItemModel : PropertyChangeBase
    {
        private HostDetail hostDetail;
        private int connectionStatus;
        private int connectionIndication;
        private string connectionProgressMessage;
        private string computerName;
        private bool isOnline;
        private bool isMyComputer;
        private bool isSelect;
        private bool isShowPermissionMsg;
        private string permissionStatus;
        private bool isChatShow;
        private bool isFTUShow;
        private bool isRestartShow;
        private bool isDisableNow;
        private bool ftuConnectionInProgress;
        private bool chatConnectionInProgress;
        private bool isFTUConnected;
        private bool isChatConnected;
        private Visibility connectionButtonVisibility = Visibility.Visible;

        public HostDetail HostDetail
        {
            get { return hostDetail; }
            set { hostDetail = value; OnPropertyChanged("HostDetail"); }
        }

        /// <summary>0 not connected, 1 connecting, 2 connected.</summary>
        public int ConnectionStatus
        {
            get { return connectionStatus; }
            set { connectionStatus = value; OnPropertyChanged("ConnectionStatus"); }
        }

        public int ConnectionIndication
        {
            get { return connectionIndication; }
            set { connectionIndication = value; OnPropertyChanged("ConnectionIndication"); }
        }

        public string ConnectionProgressMessage
        {
            get { return connectionProgressMessage; }
            set { connectionProgressMessage = value; OnPropertyChanged("ConnectionProgressMessage"); }
        }

        public string ComputerName
        {
            get { return computerName; }
            set { computerName = value; OnPropertyChanged("ComputerName"); }
        }

        public bool IsOnline
        {
            get { return isOnline; }
            set { isOnline = value; OnPropertyChanged("IsOnline"); }
        }

        public bool IsMyComputer
        {
            get { return isMyComputer; }
            set { isMyComputer = value; OnPropertyChanged("IsMyComputer"); }
        }

        public bool IsSelect
        {
            get { return isSelect; }
            set { isSelect = value; OnPropertyChanged("IsSelect"); }
        }

        public bool IsShowPermissionMsg
        {
            get { return isShowPermissionMsg; }
            set { isShowPermissionMsg = value; OnPropertyChanged("IsShowPermissionMsg"); }
        }

        public string PermissionStatus
        {
            get { return permissionStatus; }
            set { permissionStatus = value; OnPropertyChanged("PermissionStatus"); }
        }

        public bool IsChatShow
        {
            get { return isChatShow; }
            set { isChatShow = value; OnPropertyChanged("IsChatShow"); }
        }

        public bool IsFTUShow
        {
            get { return isFTUShow; }
            set { isFTUShow = value; OnPropertyChanged("IsFTUShow"); }
        }

        public bool IsRestartShow
        {
            get { return isRestartShow; }
            set { isRestartShow = value; OnPropertyChanged("IsRestartShow"); }
        }

        public bool IsDisableNow
        {
            get { return isDisableNow; }
            set { isDisableNow = value; OnPropertyChanged("IsDisableNow"); }
        }

        public bool FTUConnectionInProgress
        {
            get { return ftuConnectionInProgress; }
            set { ftuConnectionInProgress = value; OnPropertyChanged("FTUConnectionInProgress"); }
        }

        public bool ChatConnectionInProgress
        {
            get { return chatConnectionInProgress; }
            set { chatConnectionInProgress = value; OnPropertyChanged("ChatConnectionInProgress"); }
        }

        public bool IsFTUConnected
        {
            get { return isFTUConnected; }
            set { isFTUConnected = value; OnPropertyChanged("IsFTUConnected"); }
        }

        public bool IsChatConnected
        {
            get { return isChatConnected; }
            set { isChatConnected = value; OnPropertyChanged("IsChatConnected"); }
        }

        public Visibility ConnectionButtonVisibility
        {
            get { return connectionButtonVisibility; }
            set { connectionButtonVisibility = value; OnPropertyChanged("ConnectionButtonVisibility"); }
        }

        /// <summary>A codec, chat or file-transfer session to this host is open.</summary>
        public bool IsConnected
        {
            get { return ConnectionStatus == 2 || IsChatConnected || IsFTUConnected; }
        }

        public string ConnectionType { get; set; }

        public string ConnectionId { get; set; }

        public int ProcessId { get; set; }

        public NamedPipeServerStream PipeServerStream { get; set; }

        public bool IsPipeThreadExit { get; set; }

        public bool IsResponseAwaiting { get; set; }

        public DateTime SendTime { get; set; }

        public DateTime FTUSendTime { get; set; }

        public DateTime ChatSendTime { get; set; }

        public bool IsAuthRequiredFTU { get; set; }

        public bool IsAuthRequiredCodec { get; set; }

        public bool IsPolicy { get; set; }

        public bool EnableFileTransfer { get; set; }

        public string HostPublicIP { get; set; }

        public string ProxyServer { get; set; }

        public int Latency { get; set; }

        public string StartTime { get; set; }

        public string LogSesionId { get; set; }
    }
}
