// Constants and enums of the file-transfer viewer.
// Opcodes, acks and connection types are taken from the literals the same files send and test
// and from the same checks and switches written with literals in the older Browser slices of 012. Values no file of the
// repo holds are marked "not in the repo": they are the host's protocol numbers, set here in one place.
using System;
using System.Text;

namespace ObbeZa
{
    public static class RPCConstants
    {
        // Kind of the viewer's own message box (RPCFTViewer's MessageBox windows).
        public enum MessageBoxType
        {
            OKBOX = 0,
            RETRYBOX = 1,
            CANCELBOX = 2,
            YESNOBOX = 3
        }

        // Current local (left) and remote (right) folders of the window.
        public static string LeftSourcePath = string.Empty;
        public static string RightSourcePath = string.Empty;

        // Extensions sent without compression ("ext|" per entry: already compressed formats).
        public static string EXCLUDE_EXTN = ".zip|.rar|.7z|.gz|.tgz|.bz2|.xz|.cab|.jpg|.jpeg|.png|.gif|.mp3|.mp4|.avi|.mkv|.mov|.wmv|.docx|.xlsx|.pptx|.pdf|";

        // Values of FileDetails.transfer_status / transfer_type in the web transfer log, as the viewer's literals send them.
        public const string FT_SUCCESS = "SUCCESS";
        public const string FT_ABORTED = "ABORTED";
        public const string FT_UPLOAD = "UPLOAD";
        public const string FT_DOWNLOAD = "DOWNLOAD";

        public static class Filetype
        {
            public const int TYPE_FILE = 0;
            public const int TYPE_FOLDER = 1;
            public const int TYPE_DRIVE = 4;
        }

        // True when a host version such as "7.4" or "7.6.49" is later than minVersion; an empty or unreadable version is not
        public static bool IsHostVersionAbove(string hostVersion, string minVersion)
        {
            Version host;
            if (string.IsNullOrWhiteSpace(hostVersion) || !Version.TryParse(hostVersion.Trim().Contains(".") ? hostVersion.Trim() : hostVersion.Trim() + ".0", out host))
                return false;
            return host.CompareTo(new Version(minVersion)) > 0;
        }

        private static readonly Random _random = new Random();

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder sb = new StringBuilder(length);
            lock (_random)
            {
                for (int i = 0; i < length; i++)
                    sb.Append(chars[_random.Next(chars.Length)]);
            }
            return sb.ToString();
        }
    }

    public static class AppConstants
    {
        // App.hostOsType, read from the INI key HostOS ("2" Mac as ISHostMAC). The Chrome/Linux host is "6": the 012 Browser
        // runs the same version checks with "6" where these files name hostOsTypeChrome (ManyToOne and SessionId 4.6.0,
        // DualEngine, AckFix, ListJson), FileTransferMainUI.2 marks "6" bIsHostLinux, 016's OSType has Linux "6" and
        // Android "4" (App.xaml.cs's comment calls 6 Android and 4 iOS; the code's checks follow the values here).
        public const string hostOsTypeWindows = "1";
        public const string hostOsTypeMAC = "2";
        public const string hostOsTypeChrome = "6";
        public const string hostOsTypeAndroid = "4";
        // App.connType: 1 viewer LAN, 2 viewer websocket, 3 suite LAN, 4 suite websocket.
        public const int connType_viewerft = 2;
        public const int connType_suiteft = 4;
        // App.strProductname
        public const string strProductnameHelpdesk = "Helpdesk";
        public const string strProductnameRPC = "RPC";
        public const string strProductnameRD = "RD";
    }

    // App.connType values under the names the files use.
    public static class ConnectionType
    {
        public const int LAN = 1;
        public const int TCP = 2;
        public const int DirectBroker = 2;
        public const int WAN_TCP = 3;
        public const int LAN_WAN = 3;
        public const int WAN = 4;
        public const int INTERNET = 4;
        public const int FALLBACK = 4;
    }

    public static class ConnectionChoice
    {
        public const int TCP = 1;
        public const int WebSocket = 2;
        public const int WebSocket_Via_Proxy = 2;
        public const int UDT = 3;
        public const int WebSocketSSL = 4;
    }

    public enum ConnectType
    {
        Lan,
        Ws,
        generalConnType,
        SmartFT_4_2_Afterhost,
        SmartFT_Isec_Afterhost,
        rpcPrint,
        BridgeRc
    }

    // Host FT engine versions (App.m_iFTHostVersion, sent by the host in the version exchange) from which a feature is on.
    // Not in the repo (019's engines count another host's versions: its UDP check is Windows 3 where this part's is 5), so
    // these stay chosen values; big chunk follows the sibling JSON-listing literals (Windows 2, Mac 6, Linux 2, here and
    // in 012's VersionCheckForListJson).
    public enum HostDualEngineVersion
    {
        WIN_WEBRESUME = 2,
        MAC_WEBRESUME = 6,
        ANDROID_BIGCHUNK = 2,
        LINUX_BIGCHUNK = 2,
        ANDROID_JSON_LIST = 2,
        LINUX_UDPSUPPORT = 3,
        WIN_UDPDUALENGINE = 3,
        MAC_UDPDUALENGINE = 7,
        LINUX_UDPDUALENGINE = 3,
        ANDROID_UDPRECONNECTION = 3,
        LINUX_UDPRECONNECTION = 3,
        WIN_MULTIPLEFTLOGCONIDCHNAGE = 3,
        WIN_JSON_ENUM = 2,
        LINUX_JSONENUM = 2,
        WIN_PROXYLESSCONNECTION = 4,
        WIN_LANACKAFTERCONNECTION = 4
    }

    // Host product versions (digits of App.hostVersion, e.g. 7.6.6.3 -> 7663) from which a feature is on. Optimized delete is
    // 012's VersionCheckForOptimizedDeleteSupport (Windows, >= 7663); the multiple-transfer versions are not in the repo.
    public enum HostSupportingVersion
    {
        WIN_OPTIMIZED_DELETE = 7663,
        ATTENDED_MULTIPLETRANSFER_WIN = 7750,
        ATTENDED_MULTIPLETRANSFER_MAC = 7750,
        UNATTENDED_MULTIPLETRANSFER_WIN = 7750,
        UNATTENDED_MULTIPLETRANSFER_MAC = 7750,
        LINUX_UNATTENDED_MULTIPLETRANSFER = 4700,
        HELPDESK_MULTIPLETRANSFER_WIN = 7750,
        HELPDESK_MULTIPLETRANSFER_MAC = 7750
    }

    public enum FormatVersion
    {
        Version_1 = 1
    }

    // HOST_TYPE_* are compared with App.hostOsType (values as AppConstants); Desktop and VNCServer with RPC_FT_H_OSTYPE, the
    // FT engine's OS type from the 224 exchange (012 Browser: 1 gets the ack after 25 chunks, 7 skips the version checks).
    public enum HostType
    {
        HOST_TYPE_WIN = 1,
        HOST_TYPE_MAC = 2,
        HOST_TYPE_LINUX = 6,
        HOST_TYPE_ANDROID = 4,
        Desktop = 1,
        VNCServer = 7
    }

    // String-channel messages from the host (WebSockDataString.protocol).
    public enum RPC_FT_SCHEDULER_MESSAGE
    {
        RPC_FT_SEND_LAN_ENDPOINTS_TO_EACH_OTHER = 137,
        RPC_FT_PORT_CONNECTION_FAILED = 138
    }

    // Commands of the host during a download (int32 on the data channel), as 012's Browser (CrossLaunch)
    // ReceiveCommandFromHost switches on them: 22 file, 34 file exists (answered 31/32), 26 folder, 36 resume, 46 skipped,
    // 29 and 70 nothing to do.
    public enum H2VFT
    {
        RPCFT_H2V_NEWFILE = 22,
        RPCFT_H2V_ASKING_PERMISSION = 34,
        RPCFT_H2V_CREATE_FOLDER = 26,
        RPCFT_H2V_RESUME = 36,
        RPCFT_H2V_FILE_NOT_EXIST = 46,
        RPCFT_H2V_STOP = 29,
        RPCFT_FTP_CLOSE = 70
    }

    // One-byte messages of the command-line (console) and credential exchange. 222 (credentials, 012 Browser.3) and 47
    // (close, this part's literals) are in the repo; the console messages 150-159 are not.
    public enum MessageInfo
    {
        RPC_CREDENTIAL = 222,
        RPC_USER_CLOSE = 47,
        COMMANDLINE_START = 150,
        COMMANDLINE_INPUT = 151,
        COMMANDLINE_RESPONSE = 152,
        COMMANDLINE_USER_EXITED_SUCCESSFULLY = 153,
        REMOTE_ADMIN_CMD_UTLITY_USER_CLOSED = 154,
        RECEIVE_RESPONSE_CMD_UTLITY = 155,
        RPC_CMD_UTLITY_PROMPT = 156,
        RPC_CMD_UTLITY_CANCEL_PROCESS = 157,
        RPC_SINGLE_CONN_BLOCK = 158,
        RPC_MAC_FDA_PERMISSION_FAILED = 159
    }

    // HostDiscovery.m_msgType of the LAN request to the host service (the Browser's request sets 1 and m_ViewerType 2);
    // MessageConfirmation is a message-box type.
    public enum MessageType
    {
        MessageConfirmation = 1,
        CONNC_REQ_FILETRANSFER = 1
    }

    public enum ModuleIntType
    {
        FileTransfer = 2
    }

    // Channel (Con) of the main file-transfer websocket.
    public enum WEBSOCK_TYPE
    {
        File_Transfer = 0
    }

    // HostFileDetails.nType
    public enum FileImageType
    {
        Others = 0,
        Folder = 1,
        Drive = 4
    }

    // Command opcodes of the listing channel.
    public enum OpCode
    {
        GET_FILESINFOLDERJSON = 0xEE
    }

    // nType of a record of the binary listing (HtoVStruct); the end record closes the listing.
    public static class FileListType
    {
        public const int DIRECTORY_COMPELTE_FLAG = -1;
        public const int TYPE_FILES = 0;
        public const int TYPE_FOLDERS = 1;
        public const int TYPE_FOLDERSYMLNK = 2;
    }

    public static class FileTransferDataTypes
    {
        // Replies of the host to rename (2, 3) and new folder (40).
        public enum ComConstants
        {
            ACK_RENAMESUCCESS = 7,
            ACK_REMOTENEWFOLDERSUCCESS = 11,
            ACK_REMOTEFOLDERPRESENT = 13,
            ACK_REMOTERENAMING_OVERWRITE = 15,
            DIRECTORY_ACCESS_DENIED = -1
        }
    }
}

namespace ObbeZa.Common
{
    public enum COMMUNICATION_CODES
    {
        DELETEFILE = 4,
        DELETEFOLDER = 5,
        LISTFILES = 6
    }
}
