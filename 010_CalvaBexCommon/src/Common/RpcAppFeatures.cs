/*
 * Holds the per-session feature switches exchanged as JSON, most of them on by default, and offers
 * value comparison, a readable summary and a full copy. Newtonsoft maps each property to its
 * JsonProperty key. Because the parameterless constructor sets the defaults before deserialization
 * fills in the keys that are present, a key missing from the JSON keeps its constructor value.
 * RpcAppStartParam.GetAppCommand reads these switches to build command-line flags.
 */
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    public class RpcAppFeatures
    {
        [JsonProperty(PropertyName = "enableRecording")]
        public bool    EnableRecording { get; set; }

        [JsonProperty(PropertyName = "enableFileTransfer")]
        public bool    EnableFileTransfer { get; set; }

        [JsonProperty(PropertyName = "enableBHS")]
        public bool    EnableBHS { get; set; }

        [JsonProperty(PropertyName = "enableChat")]
        public bool    EnableChat { get; set; }

        [JsonProperty(PropertyName = "enableBlockInput")]
        public bool    EnableBlockInput { get; set; }


        [JsonProperty(PropertyName = "enableUDP")]
        public bool    EnableUDP { get; set; }

        [JsonProperty(PropertyName = "enableHideWallPaper")]
        public bool    EnableHideWallpaper { get; set; }

        [JsonProperty(PropertyName = "enableWhiteboard")]
        public bool    EnableWhiteboard { get; set; }

        [JsonProperty(PropertyName = "enableTakeScreenshot")]
        public bool    EnableTakeScreenshot { get; set; }

        [JsonProperty(PropertyName = "enableClipboard")]
        public bool    EnableClipboard { get; set; }

        [JsonProperty(PropertyName = "enableRestart")]
        public bool    EnableRestart { get; set; }

        [JsonProperty(PropertyName = "showAccessDetails")]
        public bool ShowAccessDetails { get; set; }

        [JsonProperty(PropertyName = "enableWindowsAuthentication")]
        public bool    EnableWindowsAuthentication { get; set; }

        [JsonProperty(PropertyName = "enableRemotePrint")]
        public bool    EnableRemotePrint { get; set; }

        [JsonProperty(PropertyName = "enable_RemoteSound")]
        public bool    EnableRemoteSound { get; set; }

        [JsonProperty(PropertyName = "Lock_on_session_end")]
        public bool    LockOnSessionEnd { get; set; }

        [JsonProperty(PropertyName = "deployement_id")]
        public string  DeploymentId { get; set; }

        [JsonProperty(PropertyName = "Idle_timeout_status")]
        public bool IdleTimeoutStatus { get; set; }

        /// <summary>
        /// The timeout arrives as a string; GetAppCommand uses it only when IdleTimeoutStatus is
        /// true and the text parses to a positive integer.
        /// </summary>
        [JsonProperty(PropertyName = "Idle_timeout_minute")]
        public string IdleTimeoutMinute { get; set; }

        [JsonProperty(PropertyName = "policy_unique_id")]
        public string PolicyUniqueId { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft uses the property name itself. This
        /// integer, not EnableFileTransfer, becomes the --enableFileTransfer flag, and it defaults
        /// to 0.
        /// </summary>
        public int EnableFileTransferMode { get; set; }

        /// <summary>
        /// Turns every switch on except hide-wallpaper, lock-on-session-end, access details and
        /// idle timeout. EnableWindowsAuthentication, EnableFileTransferMode and the strings keep
        /// their type defaults of false, 0 and null.
        /// </summary>
        public RpcAppFeatures()
        {
            EnableUDP = true;
            EnableRecording = true;
            EnableFileTransfer = true;
            EnableBHS = true;
            EnableChat = true;
            EnableBlockInput = true;
            EnableHideWallpaper = false;
            EnableWhiteboard = true;
            EnableTakeScreenshot = true;
            EnableClipboard = true;
            EnableRestart = true;
            EnableRemotePrint = true;
            EnableRemoteSound = true;
            LockOnSessionEnd = false;
            ShowAccessDetails = false;
            IdleTimeoutStatus = false;
        }

        /// <summary>
        /// Compares 20 properties by value but leaves out EnableFileTransferMode, so two objects
        /// that differ only in that mode count as equal. Returns false for a null argument. Because
        /// this is an overload rather than an override of Equals(object), it is not used by == or
        /// by collections that rely on default equality.
        /// </summary>
        public bool Equals(RpcAppFeatures other)
        {
            if (this == null || other == null) return false;
            // The static object.Equals compares the boxed bools by value and the strings with
            // case-sensitive string equality; two null strings count as equal.
            return Equals(EnableRecording, other.EnableRecording)
                  && Equals(EnableFileTransfer, other.EnableFileTransfer)
                  && Equals(EnableBHS, other.EnableBHS)
                  && Equals(EnableChat, other.EnableChat)
                  && Equals(EnableBlockInput, other.EnableBlockInput)
                  && Equals(EnableUDP, other.EnableUDP)
                  && Equals(EnableHideWallpaper, other.EnableHideWallpaper)
                  && Equals(EnableWhiteboard, other.EnableWhiteboard)
                  && Equals(EnableTakeScreenshot, other.EnableTakeScreenshot)
                  && Equals(EnableClipboard, other.EnableClipboard)
                  && Equals(EnableRestart, other.EnableRestart)
                  && Equals(EnableRemoteSound, other.EnableRemoteSound)
                  && Equals(LockOnSessionEnd, other.LockOnSessionEnd)
                  && Equals(ShowAccessDetails, other.ShowAccessDetails)
                  && Equals(EnableRemotePrint, other.EnableRemotePrint)
                  && Equals(EnableWindowsAuthentication, other.EnableWindowsAuthentication)
                  && Equals(DeploymentId, other.DeploymentId)
                  && Equals(IdleTimeoutStatus, other.IdleTimeoutStatus)
                  && Equals(IdleTimeoutMinute, other.IdleTimeoutMinute)
                  && Equals(PolicyUniqueId, other.PolicyUniqueId);
        }

        /// <summary>
        /// Lists 15 boolean switches as lowercase true or false, starting UDP: true, Recording:
        /// false. The string settings, idle timeout, Windows authentication and file-transfer mode
        /// are left out.
        /// </summary>
        public override string ToString()
        {
            return "UDP: " + EnableUDP.ToString().ToLower() + ", Recording: " + EnableRecording.ToString().ToLower()
                + ", File Transfer: " + EnableFileTransfer.ToString().ToLower() + ", BHS: " + EnableBHS.ToString().ToLower()
                + ", Chat: " + EnableChat.ToString().ToLower() + ", BlockInput: " + EnableBlockInput.ToString().ToLower()
                + ", Hide Wallpaper: " + EnableHideWallpaper.ToString().ToLower()
                + ", Whiteboard: " + EnableWhiteboard.ToString().ToLower()
                + ", Take Screenshot: " + EnableTakeScreenshot.ToString().ToLower()
                + ", Clipboard: " + EnableClipboard.ToString().ToLower()
                + ", Restart: " + EnableRestart.ToString().ToLower()
                + ", AccessDetails: " + ShowAccessDetails.ToString().ToLower()
                + ", RemoteSound: " + EnableRemoteSound.ToString().ToLower()
                + ", LockOnSessionEnd: " + LockOnSessionEnd.ToString().ToLower()
                + ", RemotePrint: " + EnableRemotePrint.ToString().ToLower();
        }

        /// <summary>
        /// Returns a new object with all 21 properties copied, including EnableFileTransferMode.
        /// The initializer overwrites every constructor default, and the string values are shared
        /// with the source.
        /// </summary>
        public RpcAppFeatures Copy()
        {
            return new RpcAppFeatures()
            {
                DeploymentId = DeploymentId,
                EnableBHS = EnableBHS,
                EnableBlockInput = EnableBlockInput,
                EnableChat = EnableChat,
                EnableClipboard = EnableClipboard,
                EnableFileTransfer = EnableFileTransfer,
                EnableFileTransferMode = this.EnableFileTransferMode,
                EnableHideWallpaper = EnableHideWallpaper,
                EnableRecording = EnableRecording,
                EnableRemotePrint = EnableRemotePrint,
                EnableRemoteSound = EnableRemoteSound,
                EnableRestart = EnableRestart,
                EnableTakeScreenshot = EnableTakeScreenshot,
                EnableUDP = EnableUDP,
                EnableWhiteboard = EnableWhiteboard,
                EnableWindowsAuthentication = EnableWindowsAuthentication,
                IdleTimeoutMinute = IdleTimeoutMinute,
                IdleTimeoutStatus = IdleTimeoutStatus,
                LockOnSessionEnd = LockOnSessionEnd,
                PolicyUniqueId = PolicyUniqueId,
                ShowAccessDetails = ShowAccessDetails
            };
        }
    }
}
