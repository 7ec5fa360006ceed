using System;
using System.Linq;

namespace ZalleRix.CommonClasses
{
    // Values shared by the window and the transfer engines.
    public class RPCConstants
    {
        public static int m_iFTHostVersion = 0;         // file-transfer protocol version sent by the host
        public static string LeftSourcePath = string.Empty;  // viewer-side folder
        public static string RightSourcePath = string.Empty; // host-side folder
        // Extensions of files that are already compressed: their chunks are sent without zlib.
        public static string EXCLUDE_EXTN = ".zip|.rar|.7z|.gz|.cab|.msi|.jpg|.jpeg|.png|.gif|.mp3|.mp4|.avi|.mkv|.mov|.wmv|";

        private static readonly Random random = new Random();

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            lock (random)
            {
                return new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());
            }
        }
    }

    // The name the 015 engine uses for the same values.
    public class JALVERAConstants : RPCConstants
    {
    }

    // One-byte commands of the older viewer-to-host upload (015 FTSubSet); the values are those 019 FileTransferV2H sends
    // as literals, except UPLOAD_STARTED and UPLOAD_STARTED_FOR_COPYPASTE, which no caller shows (chosen free values).
    public static class SocketOperations
    {
        public const int CreateRemoteFolderV2H = 1;
        public const int RPC_FT_CMD_UPLOAD_STARTED = 16;
        public const int RPC_FT_CMD_UPLOADING = 17;
        public const int RPC_FT_CMD_UPLOAD_ACK = 18;
        public const int RPC_FT_CMD_UPLOAD_ACK_END = 19;
        public const int RPC_FT_CMD_UPLOADING_RESUME = 35;
        public const int RPC_FT_CMD_SKIPITEM = 48;
        public const int RPC_UPLOAD_COMPLETED = 53;
        public const int RPC_FT_CMD_UPLOAD_STARTED_FOR_DRAGNDROP = 60;
        public const int RPC_FT_CMD_UPLOAD_STARTED_FOR_COPYPASTE = 61;
        public const int CreateRemoteFolderV2HForDnD = 62;
    }

    // Four-byte answers of the host.
    public static class SockErrors
    {
        public const int ERR_FT_STOPPED = -5;
        public const int ERR_SUCCESS = 11;
    }
}

namespace ZalleRix
{
    // Host OS byte sent in the handshake (224); App.host_OSType holds the same numbers as text.
    public enum OSTYPE
    {
        OSTYPE_WINDOWS = 1,
        OSTYPE_OSX = 2,
        OSTYPE_UBUNTU = 7
    }

    // One-byte commands on the data channel.
    public enum Protocol
    {
        ABORT_FTP = 45,
        CLOSE_REQUEST_FROM_HOST = 47,
        UDP_RTT = 170,
        DUMMY_READ = 171
    }

    // "protocol" of the WebSockDataString text messages.
    public enum WebSocketProtocol
    {
        LOCAL_PAIRINFO = 137,
        UDP_KILL = 138,
        UDP_CONNECTED = 139
    }

    // Host-to-viewer transfer commands and acks.
    public enum CommandId
    {
        NMsgError = -5,
        NMsgHost2VRestoreH = 22,
        NMsgHost2VCreateFolder = 26,
        NMsgHost2VCreateFolderSuccess = 27,
        NMsgHost2VCreateFolderFailure = 28,
        NMsgH2VBackupFailed = 29,
        NMsgHost2VOverWrite = 31,
        NMsgHost2VNoOverWrite = 32,
        NMsgHost2VFileExists = 34,
        NMsgHost2VBackup = 36,
        NMsgHost2VHostBackUp = 42,
        NMsgHost2VHostResumeBackup = 43,
        NMsgHost2VSkippedFile = 46,
        NMsgSwitchToUdp = 50,
        NMsgAckAfterHTransferH = 52,
        NMsgAck = 68,
        NMsgH2VBlockEnd = 69,
        NMsgH2VRestoreFailed = 70
    }

    // Timeouts handed to SocketCommunication.Receive: 0 = the default wait, -1 = no time limit.
    public enum RecvErrStatus
    {
        RECV_NONBLOCKING_MODE = -1,
        RECV_ERR_DONE = 0
    }
}
