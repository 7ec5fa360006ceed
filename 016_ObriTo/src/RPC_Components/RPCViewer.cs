using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;

namespace ObriTo.RPC_Components
{
    /// <summary>
    /// Turns the host lists of the server (host list answer, .rpc / .rpc_inc files of the host-list service) into the
    /// HostListData rows that the window shows, and hands them to the window.
    /// </summary>
    public class RPCViewer
    {
        public enum NotifyIconState
        {
            Active = 0,
            NotActive = 3
        }

        private readonly IxvaVan objIxvaVan;
        public List<HostListData> ComleteListViewer = new List<HostListData>();

        public RPCViewer(IxvaVan obj)
        {
            objIxvaVan = obj;
        }

        /// <summary>Old accounts: the "host_details" of hostList, sorted into online, in-session and offline lists.</summary>
        public void PopulateAndDisplayHostList(string hostList, ref List<HostListData> onlineList, ref List<HostListData> insessionList,
            ref List<HostListData> offlineList, ref List<HostListData> completeList, string parent, ref bool refreshViewers,
            ref Dictionary<string, string> status, ref bool selfComputerOnline)
        {
            List<HostListData> hosts = ParseHostDetails(hostList);
            onlineList.Clear();
            insessionList.Clear();
            offlineList.Clear();
            refreshViewers = hosts.Count != completeList.Count;
            string selfID = new IniFile("RPCSettings.ini").Read("ID", "General Settings");
            foreach (HostListData host in hosts)
            {
                SetDisplayValues(host);
                string previous;
                if (!status.TryGetValue(host.MachineID, out previous) || previous != host.host_status)
                    refreshViewers = true;
                status[host.MachineID] = host.host_status;
                if (host.MachineStatus == (int)MachineStatus.INSESSION)
                    insessionList.Add(host);
                else if (host.MachineStatus == (int)MachineStatus.ONLINE)
                    onlineList.Add(host);
                else
                    offlineList.Add(host);
                if (host.MachineID == selfID && !string.IsNullOrEmpty(selfID))
                {
                    host.SelfComputer = Visibility.Visible;
                    selfComputerOnline = host.MachineStatus != (int)MachineStatus.OFFLINE;
                }
            }
            completeList.Clear();
            completeList.AddRange(hosts);
            ComleteListViewer = new List<HostListData>(hosts);
        }

        /// <summary>
        /// New accounts: the sessions of rawJson ({"host_details":[...]}). A full list replaces the rows; an incremental one
        /// updates the rows with the same connection and adds the others. The window then shows the rows.
        /// </summary>
        public void PopulateAndDisplayNewAccountHostList(string rawJson, ref List<HostListData> completeList, bool fullList)
        {
            List<HostListData> hosts = ParseHostDetails(rawJson);
            foreach (HostListData host in hosts)
                SetDisplayValues(host);
            if (fullList)
            {
                completeList.Clear();
                completeList.AddRange(hosts);
            }
            else
            {
                foreach (HostListData host in hosts)
                {
                    int index = completeList.FindIndex(x => x.ConnectionID == host.ConnectionID);
                    if (index >= 0)
                        completeList[index] = host;
                    else
                        completeList.Add(host);
                }
            }
            ComleteListViewer = new List<HostListData>(completeList);
            if (objIxvaVan != null)
                ShowInWindow(completeList);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowInWindow(List<HostListData> hosts)
        {
            objIxvaVan.RefreshViewForNewAccounts(new List<HostListData>(hosts));
        }

        /// <summary>Remote sound needs a host of version 7.6.30 or later on Windows (1) or Mac (2).</summary>
        public bool CheckForSoundSupport(int hostVersion, int machineOS)
        {
            return (machineOS == 1 || machineOS == 2) && hostVersion >= 7630;
        }

        public static List<HostListData> ParseHostDetails(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return new List<HostListData>();
            HostListModelNew model = JsonConvert.DeserializeObject<HostListModelNew>(json);
            return model?.host_details?.Where(x => x != null).ToList() ?? new List<HostListData>();
        }

        /// <summary>Fills the display values of a row from the server's record.</summary>
        public static void SetDisplayValues(HostListData host)
        {
            int status;
            int.TryParse(host.host_status, out status);
            host.MachineStatus = status;
            int os;
            host.MachineOS = int.TryParse(host.host_os, out os) ? os : 1;
            host.MachineID = host.machine_id ?? string.Empty;
            host.ConnectionID = host.host_name ?? string.Empty;
            string digits = host.ConnectionID.Replace("-", "");
            host.SessionID = "#" + string.Join("-", Enumerable.Range(0, (digits.Length + 2) / 3).Select(i => digits.Substring(i * 3, Math.Min(3, digits.Length - i * 3))));
            host.CIDText = host.SessionID;
            host.ClientName = host.customer_name ?? string.Empty;
            host.CustomeNameOrEmail = string.IsNullOrEmpty(host.customer_name) ? host.customer_email ?? string.Empty : host.customer_name;
            host.Topic = host.title ?? string.Empty;
            host.CreatedUserName = host.created_username_str ?? host.created_username ?? string.Empty;
            host.GroupInfoName = host.group_info_str ?? string.Empty;
            host.AssignmeTopicID = host.assignee_username ?? string.Empty;
            host.UserTopic = host.username ?? string.Empty;
            host.HostPublicIP = host.flag2 ?? string.Empty;
            host.HostProxyAddress = host.proxy ?? string.Empty;
            host.HostOSDetail = host.host_os_version ?? string.Empty;
            host.AllowPasswordChange = host.flag1 ?? string.Empty;
            host.SessionType = host.host_type == "1" ? "Share My Screen" : "Access Customer Device";
            host.SortByDateTime = string.IsNullOrEmpty(host.scheduled_date) ? host.created_at ?? string.Empty : host.scheduled_date;
            host.SessionText = string.IsNullOrEmpty(host.scheduled_date) ? string.Empty : "Scheduled " + host.scheduled_date;
            host.SessionVisibilty = string.IsNullOrEmpty(host.SessionText) ? Visibility.Collapsed : Visibility.Visible;
            host.ShowOnlineText = status == (int)MachineStatus.ONLINE ? Visibility.Visible : Visibility.Collapsed;
            host.ShowInsessionText = status == (int)MachineStatus.INSESSION ? Visibility.Visible : Visibility.Collapsed;
            host.ShowOfflineText = status == (int)MachineStatus.OFFLINE ? Visibility.Visible : Visibility.Collapsed;
            host.ShowActiveText = Visibility.Collapsed;
            host.DisplayState = status == (int)MachineStatus.ONLINE ? ObriTo.Properties.strings.Online
                : status == (int)MachineStatus.INSESSION ? ObriTo.Properties.strings.InSession : ObriTo.Properties.strings.Offline;
            host.CustomerStatus = host.DisplayState;
            host.TecnicianStartButtonVisibilty = status == (int)MachineStatus.ONLINE || status == 0 || status == 3 ? Visibility.Visible : Visibility.Collapsed;
            host.TecnicianJoinButtonVisibilty = status == (int)MachineStatus.INSESSION ? Visibility.Visible : Visibility.Collapsed;
            host.NewAccountPropertiesModified = true;
        }
    }
}
