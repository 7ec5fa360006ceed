using System.Collections.Generic;
using System.Windows;
using IxvaVan.Common;

namespace IxvaVan.Wrapper
{
    /// <summary>
    /// A group of the machine list (a team, "Recently accessed" or the default group) with its rows.
    /// </summary>
    public class GroupWrapper : PropertyChangeBase
    {
        private List<ConnectionItemModelWrapper> machines = new List<ConnectionItemModelWrapper>();
        private bool isExpanded;
        private Visibility machineVisibility = Visibility.Collapsed;
        private string totalCount;

        public string Id { get; set; }

        public string Name { get; set; }

        public List<ConnectionItemModelWrapper> Machines
        {
            get { return machines; }
            set { machines = value; OnPropertyChanged("Machines"); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public Visibility MachineVisibility
        {
            get { return machineVisibility; }
            set { machineVisibility = value; OnPropertyChanged("MachineVisibility"); }
        }

        public string TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; OnPropertyChanged("TotalCount"); }
        }

        public GroupWrapper CopyFrom()
        {
            return new GroupWrapper
            {
                Id = Id,
                Name = Name,
                Machines = new List<ConnectionItemModelWrapper>(Machines),
                IsExpanded = IsExpanded,
                MachineVisibility = MachineVisibility,
                TotalCount = TotalCount
            };
        }

        /// <summary>
        /// The rows whose computer name contains the search text and that pass the filter ("all", "online" or "offline").
        /// </summary>
        public List<ConnectionItemModelWrapper> GetMachines(string search, string filter)
        {
            return Machines.FindAll(m =>
            {
                var item = m.ConnectionItem;
                bool found = string.IsNullOrWhiteSpace(search)
                    || (item.ComputerName ?? string.Empty).ToLower().Contains(search.Trim().ToLower());
                if (filter == "online")
                    return found && item.IsOnline;
                if (filter == "offline")
                    return found && !item.IsOnline;
                return found;
            });
        }
    }
}
