using System.Collections.Generic;

namespace IxvaVan.Common
{
    /// <summary>
    /// A host as the broker lists it.
    /// </summary>
    public class HostDetail
    {
        public string machine_id { get; set; }
        public string username { get; set; }
        public string host_name { get; set; }
        public string host_os { get; set; }
        public string host_status { get; set; }
        public string group_info { get; set; }
        public string flag3 { get; set; }
        public string flag10 { get; set; }
        public string viewer_last_session_time { get; set; }
    }

    /// <summary>
    /// The broker's full host list: {"host_details":[...]}.
    /// </summary>
    public class HostMachineModel
    {
        public List<HostDetail> host_details { get; set; }

        public virtual bool isValid()
        {
            return host_details != null;
        }
    }

    /// <summary>
    /// The broker's changed hosts: {"incremental_host_details":[...]}, read into host_details.
    /// </summary>
    public class IncrementalHostMachineModel : HostMachineModel
    {
        public List<HostDetail> incremental_host_details
        {
            get { return host_details; }
            set { host_details = value; }
        }
    }

    /// <summary>
    /// The broker's push of the user's computer settings: {"update_user_computer_settings":{...}} flattened.
    /// </summary>
    public class UserComputerSettingModel
    {
        public string message_type { get; set; }
        public string file_transfer { get; set; }
        public string hide_tray { get; set; }
        public string remote_print { get; set; }
        public string remote_reboot { get; set; }
        public string sys_auth { get; set; }
        public string session_recording { get; set; }

        public bool isValid()
        {
            return message_type == "update_user_computer_settings";
        }
    }

    /// <summary>
    /// An error from the broker: {"error_code":"406","desc":"invalid token", "status":"error"}.
    /// </summary>
    public class ErrorMessageModel
    {
        public string status { get; set; }
        public string error_code { get; set; }
        public string desc { get; set; }

        public bool isValid()
        {
            return !string.IsNullOrWhiteSpace(error_code);
        }

        public bool isError()
        {
            return status == null || status.ToLower() == "error";
        }
    }

    /// <summary>
    /// The broker's notice that the account's password was reset: {"message_type":"password_reset"}.
    /// </summary>
    public class PasswordMessageModel
    {
        public string message_type { get; set; }

        public bool isValid()
        {
            return message_type == "password_reset";
        }
    }
}
