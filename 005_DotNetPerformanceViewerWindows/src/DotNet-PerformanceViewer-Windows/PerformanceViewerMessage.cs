/*
 * Shapes of JSON messages for the performance viewer, serialized with Newtonsoft.Json. None
 * carries attributes, so each JSON key is exactly the property name, which keeps spellings such as
 * message_type and from_machine_id. PerformanceViewerMsgToClass uses the same envelope keys as
 * FTMessageTO but has no defaults.
 */
using Newtonsoft.Json;

namespace AlmeVio
{
    public class PerformanceViewerMsgToClass
    {
        public string message_type { get; set; }
        /// <summary>
        /// Null until assigned; Newtonsoft writes null values by default, so an unset value goes
        /// out as null.
        /// </summary>
        public PerformanceViewerMsgToMessageDetailsClass message_details { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
   
    }
    /// <summary>
    /// Defaults to empty strings, so unset fields serialize as "".
    /// </summary>
    public class PerformanceViewerMsgToMessageDetailsClass
    {
        public string msg { get; set; } = string.Empty;
        public string viewer_username { get; set; } = string.Empty;
        public string viewer_topicid { get; set; } = string.Empty;
    }


    /// <summary>
    /// Every field is a string, including isReconnection, so flags and numbers must be formatted as
    /// text by whoever fills it.
    /// </summary>
    public class PerformanceViewerMsgToMessageDetails
    {
        public string machineId { get; set; }
        public string userName { get; set; }
        public string viewerVersion { get; set; }
        public string remoteOS { get; set; }
        public string viewerIp { get; set; }
        public string hostName { get; set; }
        public string viewerName { get; set; }
        public string registeredEmailId { get; set; }
        public string fileTransferAuth { get; set; }
        public string connectionId { get; set; }
        public string browserId { get; set; }
        public string isReconnection { get; set; }
        public string sessionKey { get; set; }
        public string proxyIndex { get; set; }
        public string vproxy { get; set; }
    }
    public class PerformanceHostWebsocketJson
    {
        public string msg { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
    }
    public class PerformanceHostDetails
    {
        public string serverUrl { get; set; }
        public string serverLatency { get; set; }
        public bool enableUDP { get; set; }
        public int udpSwitchingDelay { get; set; }
        public bool enableFT { get; set; }
        /// <summary>
        /// When incoming JSON lacks useSSL, Newtonsoft keeps the initializer's value, so it reads
        /// as true; the other missing flags read as false.
        /// </summary>
        public bool useSSL { get; set; } = true;
        public bool enableBHS { get; set; }
        public bool enableChat { get; set; }
        public bool enableClipboard { get; set; }
        public bool enableBlockInput { get; set; }
        public bool enableTakeScreenshot { get; set; }
        public bool enableWhiteboard { get; set; }
        public bool enableRecording { get; set; }
        public bool enableRestart { get; set; }
        public bool enableRemoteSound { get; set; }
        public bool lockOnSessionEnd { get; set; }
        public string sessionKey { get; set; }
        /// <summary>
        /// A number here, while connectionId in PerformanceViewerMsgToMessageDetails is a string.
        /// </summary>
        public long connectionId { get; set; }
        public string hostPublicIp { get; set; }
        public string hostVersion { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
        public string proxyIndex { get; set; }
    }
}
