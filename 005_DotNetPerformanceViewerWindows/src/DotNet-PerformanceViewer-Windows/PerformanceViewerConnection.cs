/*
 * Two plain data holders, one for the viewer side and one for the host side of a performance
 * viewer connection. They have no logic or defaults, so unset strings are null, flags false and
 * numbers zero. HostInfo.HostOS is an int like HostOS in FTConnectionDetails, while BestProxyIndex
 * is text.
 */
namespace AlmeVio
{
    public class ViewerInfo
    {
        public string MachineID { get; set; }
        public string UserName { get; set; }
        public string PublicIP { get; set; }
        public string EmailID { get; set; }
        public string MachineName { get; set; }
        public string AccessToken { get; set; }
        public bool EnableUDP { get; set; }
        public long HardwareStatus { get; set; }
        public int InactivityTimeout { get; set; }
        public string RecordingPath { get; set; }
        public string BrowserID { get; set; }
        public bool EnableAutoSessionRecording { get; set; }
    }
    public class HostInfo
    {
        public string HelpDeskID { get; set; }
        public string UserName { get; set; }
        public int HostOS { get; set; }
        public string PublicIP { get; set; }
        public string Proxy { get; set; }
        public bool IsReconnection { get; set; }
        public string ReconnectionSessionKey { get; set; }
        public string ReconnectionConnectionId { get; set; }
        public string BestProxyIndex { get; set; }
        public string BestProxy { get; set; }

    }
}
