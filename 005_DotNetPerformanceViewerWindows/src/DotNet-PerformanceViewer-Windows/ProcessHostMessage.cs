/*
 * Data shapes for the performance viewer's launch arguments and for details in host messages:
 * authentication failure, session ID, starting the chat client and permission requests. Only
 * PerformanceAuthFailMsgDetails names its JSON keys through JsonProperty attributes; the other
 * classes use their property names as keys. The classes hold data only, with no defaults, so
 * missing values are null, false or zero.
 */
using Newtonsoft.Json;

namespace AlmeVio
{
    /// <summary>
    /// Launch settings for the viewer process. Switches are ints rather than bools, so their JSON
    /// carries numbers, not true or false. useSSL is an int here while PerformanceHostDetails has a
    /// bool; connectionId is a long and proxyIndex is text.
    /// </summary>
    public class PerformanceConnectionCommandLineArgs
    {
        public int enableConsole { get; set; }
        public string appMode { get; set; }
        public string url { get; set; }
        public int useSSL { get; set; }
        public string userName { get; set; }
        public string machineId { get; set; }
        public string machineDesc { get; set; }
        public string token { get; set; }
        public int enableUDP { get; set; }
        public int enableClipboard { get; set; }
        public int udpSwitchingDelay { get; set; }
        public int enableFileTransfer { get; set; }
        public int enableRemotePrint { get; set; }
        public string hostIP { get; set; }
        public string tokenOwner { get; set; }
        public string sessionKey { get; set; }
        public long connectionId { get; set; }
        public string remoteVersion { get; set; }
        public string viewerName { get; set; }
        public int parentProcessId { get; set; }
        public long hardwareStatus { get; set; }
        public int enableClassicFT { get; set; }
        public int enableClassicWhiteboard { get; set; }
        public int enableChat { get; set; }
        public int enableWhiteboard { get; set; }
        public int enableRecording { get; set; }
        public int enableBHS { get; set; }
        public int enableTakeScreenshot { get; set; }
        public int enableBlockRemoteInput { get; set; }
        public int enableRestart { get; set; }
        public int inactivityTimeout { get; set; }
        public int enableAutoLogin { get; set; }
        public int enableRemoteSound { get; set; }
        public int enableLockOnSessionEnd { get; set; }
        public int enableAutoRecording { get; set; }
        public int attendedAccess { get; set; }
        public string helpDeskConnectionId { get; set; }
        public string recordingPath { get; set; }
        public string encryptKeySelectMode { get; set; }
        public int uiProcessId { get; set; }
        public  string eventPrefix { get; set; }
        public string proxyIndex { get; set; }
    }
    public class PerformanceAuthFailMsgDetails
    {
        /// <summary>
        /// A key absent from incoming JSON leaves its property at the type default: false, 0, or
        /// null for authenticatedType. On writing, only authenticatedType can be null and so left
        /// out; the bool and int keys are always written.
        /// </summary>
        [JsonProperty("isAuthenticated", NullValueHandling = NullValueHandling.Ignore)]
        public bool isAuthenticated { get; set; }

        [JsonProperty("isLocked", NullValueHandling = NullValueHandling.Ignore)]
        public bool isLocked { get; set; }

        /// <summary>
        /// waitTime is a plain int, so incoming JSON must carry a number for it.
        /// </summary>
        [JsonProperty("waitTime", NullValueHandling = NullValueHandling.Ignore)]
        public int waitTime { get; set; }

        [JsonProperty("enablePersonalKeyAuth", NullValueHandling = NullValueHandling.Ignore)]
        public bool enablePersonalKeyAuth { get; set; }

        [JsonProperty("enableWindowsAuth", NullValueHandling = NullValueHandling.Ignore)]
        public bool enableWindowsAuth { get; set; }

        [JsonProperty("authenticatedType", NullValueHandling = NullValueHandling.Ignore)]
        public string authenticatedType { get; set; }

        [JsonProperty("fileTransferAuth", NullValueHandling = NullValueHandling.Ignore)]
        public bool fileTransferAuth { get; set; }

        [JsonProperty("hostLoggedInDifferentAccount", NullValueHandling = NullValueHandling.Ignore)]
        public bool hostLoggedInDifferentAccount { get; set; }
    }
    public class PerformanceSessionIDMsgDetails
    {
        public string sessionId { get; set; }
    }
    /// <summary>
    /// All fields, hostInitiated and connectionId included, are strings, unlike the long
    /// connectionId in PerformanceHostDetails.
    /// </summary>
    public class PerformanceStartChatClientMsgDetails
    {
        public string machineId { get; set; }
        public string serverUrl { get; set; }
        public string connectionId { get; set; }
        public string hostVersion { get; set; }
        public string hostInitiated { get; set; }
    }
    public class PerformanceRequestPermissionMsgDetails
    {
        public string permissionStatus { get; set; }
    }
}
