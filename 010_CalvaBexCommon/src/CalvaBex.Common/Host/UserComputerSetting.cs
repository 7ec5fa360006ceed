/*
 * Two JSON-mapped records: per-computer feature settings stored as strings, and user type details.
 * Each has a field-by-field Equals overload.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    public class UserComputerSetting
    {
        [JsonProperty("file_transfer")]
        public string FileTransfer { get; set; }
        [JsonProperty("hide_tray")]
        public string HideTray { get; set; }
        [JsonProperty("remote_print")]
        public string RemotePrint { get; set; }
        [JsonProperty("remote_reboot")]
        public string RemoteReboot { get; set; }
        [JsonProperty("sys_auth")]
        public string SysAuth { get; set; }
        [JsonProperty("session_recording")]
        public string SessionRecording { get; set; }

        /// <summary>
        /// Builds one line per setting, in the form "abbreviation:value,", with no comma on the
        /// last line. A null or blank value prints as "0", so a null FileTransfer gives
        /// "fTransfer:0,".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("fTransfer:" + setDefaultValue(FileTransfer) + ",");
            builder.AppendLine("hTray:" + setDefaultValue(HideTray) + ",");
            builder.AppendLine("rPrint:" + setDefaultValue(RemotePrint) + ",");
            builder.AppendLine("rReboot:" + setDefaultValue(RemoteReboot) + ",");
            builder.AppendLine("sAuth:" + setDefaultValue(SysAuth) + ",");
            builder.AppendLine("sRecording:" + setDefaultValue(SessionRecording));
            return builder.ToString();
        }

        private string setDefaultValue(string value) {
            if(!string.IsNullOrWhiteSpace(value)) {
                return value;
            }
            return "0";
        }
        /// <summary>
        /// This is an overload, not an override of object.Equals, so hash-based collections do not
        /// use it. Strings are compared exactly, so null and "" differ here even though ToString
        /// shows both as "0".
        /// </summary>
        public bool Equals(UserComputerSetting other)
        {
            if (this == null || other == null)
                return false;
            return string.Equals(FileTransfer, other.FileTransfer) && string.Equals(HideTray, other.HideTray) && string.Equals(RemotePrint, other.RemotePrint) && string.Equals(RemoteReboot, other.RemoteReboot) && string.Equals(SysAuth, other.SysAuth) && string.Equals(SessionRecording, other.SessionRecording);
        }

        /// <summary>
        /// Copies all six values into a new instance. Strings are immutable, so the copy and the
        /// original change independently.
        /// </summary>
        public UserComputerSetting copy()
        {
            return new UserComputerSetting { FileTransfer=FileTransfer, HideTray=HideTray, RemotePrint=RemotePrint, RemoteReboot=RemoteReboot,  SessionRecording=SessionRecording, SysAuth=SysAuth};          
        }
    }

    public class UserTypeInfo
    {
        [JsonProperty("topic")]
        public string Topic { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("plan_desc")]
        public string PlanDesc { get; set; }

        [JsonProperty("userType")]
        public string UserType { get; set; }

        /// <summary>
        /// Only Topic and PlanDesc are compared; FirstName and UserType do not affect the result.
        /// </summary>
        public bool Equals(UserTypeInfo other)
        {
            if (this == null || other == null)
                return false;
            return string.Equals(Topic, other.Topic) && string.Equals(PlanDesc, other.PlanDesc);
        }
    }
}
