using IxvaVan.Common;

namespace IxvaVan.Wrapper
{
    /// <summary>
    /// A row of the machine list: the host and the row's own view state.
    /// </summary>
    public class ConnectionItemModelWrapper : PropertyChangeBase
    {
        private bool showExtra;
        private bool showConnectionProgressMessage;

        public ConnectionItemModelWrapper(ConnectionItemModel connectionItem)
        {
            ConnectionItem = connectionItem;
        }

        public ConnectionItemModel ConnectionItem { get; private set; }

        public string MachineId
        {
            get { return ConnectionItem?.HostDetail?.machine_id; }
        }

        public bool ShowExtra
        {
            get { return showExtra; }
            set { showExtra = value; OnPropertyChanged("ShowExtra"); }
        }

        public bool ShowConnectionProgressMessage
        {
            get { return showConnectionProgressMessage; }
            set { showConnectionProgressMessage = value; OnPropertyChanged("ShowConnectionProgressMessage"); }
        }
    }
}
