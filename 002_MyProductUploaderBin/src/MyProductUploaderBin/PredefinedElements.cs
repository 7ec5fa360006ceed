namespace LordeFen
{
    static class PredefinedElements
    {
        public const string REMOTEPC = "RemotePC";
        public const string REMOTEPCVIWER = "RemotePC Viewer";
        public const string REMOTEPCHOST = "RemotePC Host";
        public const string MIRRORREMOTEACCESSHOST = "Mirror Remote Access";
        public const string REMOTEDESKTOP = "RemoteDesktop Client";
        public const string REMOTEDESKTOPVIEWER = "RemoteDesktop Viewer";
        public const string REMOTEDESKTOPHOST = "RemoteDesktop Host";
        public const string HELPDESKVIEWER = "HelpDesk Viewer";
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_INI_HOSTDESC_NAME = "HostDesc.ini";
        public const string EVENTPREFIX = "EventPrefix";
        public const string RPC_INI_SEC_GEN = "General Settings";
    }
}
