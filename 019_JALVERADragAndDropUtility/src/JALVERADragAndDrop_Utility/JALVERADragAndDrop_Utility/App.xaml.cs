using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace ZalleRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Process-wide state shared by every window. Application_Startup fills most of these from
        /// decoded command line arguments and INI files.
        /// </summary>
        public static string strProductname = string.Empty; //product name
        /// <summary>
        /// Folder for INI and log files, read from Path.INI. WriteLogFile appends file names with
        /// no separator, so this value should end with a backslash.
        /// </summary>
        public static string AppDataPath = string.Empty;
        public static int NoOfArguements = 0;
        public static string IP = string.Empty;
        /// <summary>
        /// Holds the launch argument minus 1000 when it is nonzero, for example 6001 becomes 5001.
        /// </summary>
        public static int port = 0;
        public static bool IsServer = false;
        /// <summary>
        /// Set to 1 to 5 from the launch value. Any other launch value gives 0.
        /// </summary>
        public static int connType = 0;
        public static string username = string.Empty;
        public static string hostMacID = string.Empty;
        public static string connFromMacIdOrHostdesc = string.Empty;
        public static string hostdesc = string.Empty;
        public static string multipleCount = string.Empty;
        public static string hostkey = string.Empty;
        public static string proxyTopic = string.Empty;
        public static string token = string.Empty;
        public static string proxy = string.Empty;
        public static string scriptHostDesc = string.Empty;
        public static string WebSocketBroker = string.Empty;
        /// <summary>
        /// Must parse as System.Version. VersionCheck throws on an empty or malformed value.
        /// </summary>
        public static string hostVersion = string.Empty;
        public static string host_OSType = string.Empty;
        public static bool V2HDestPerIssue = false;   //#22811: The destination folder of the host does not have the required permission. Do you wish to put the access privilege as full control and retry? Yes/No
        public static bool V2HPartialTransferFailure = false;   // Task C : 9
        public static bool H2VPartialTransferFailure = false;   // Task C : 9
        public static bool V2HReadFailure = false;
        public static bool abortFT = false;
        public static bool stopFT = false; //#19858 - We need to pop-up a status window when we do a copy/paste
        public static bool H2VStop = false;
        /// <summary>
        /// Set only when host_OSType is "2". It makes VersionCheck compare against the Mac
        /// threshold.
        /// </summary>
        public static bool ISHostMAC = false; //#25812: Host OS hase to be taken care for DnD cases also
        public static bool IsHostLinux = false; //#25812: Host OS hase to be taken care for DnD cases also
        public static bool abortInsufficientSpace = false;
        public static bool CheckForInsufficientSpace = true;
        public static bool error = false; // Task C : 13

        public static bool dragAndDrop = false;
        public static bool H2VdragAndDrop = false;
        public static string dragDropPath = string.Empty;
        public static string CopiedItemsPath = string.Empty;

        public static bool suiteLaunch = true;
        public static bool SuiteReconnect = false;
        public static bool AuthFailed = false; //JALVERA Website integration
        public static bool TestingLogEnable = false;


        public static bool CopyAndPaste = false;
        public static bool H2VCopyAndPaste = false;

        public static bool bFipsAlgorithm = false;
        public static bool IsWindows8orAbove = false; //#27858 - to find if the viewer OS is Win 8 or greater targetted for Upgraded Webclient OS crash issues
        public static string MACID = string.Empty;        //#22907: Create own unique msg slot for each item that gets transferred

        public static string strDnDNumber = string.Empty;

        public static string CurrentPath = string.Empty;
        public static bool stopProgressOnstopClickFlag = false;

        /// <summary>
        /// CheckIsUdpConnection always sets these two flags to opposite values.
        /// </summary>
        public static bool IsWebSocket1Free = false ;
        public static bool IsUdpSocket1Free = false ;
        public static bool IsUdpConnection = false;
        public static bool IsEnableUdpConnection = false;
        public static bool bSwitchToUdp = false;
        public static bool H2VFTClose = false;

        /* Url Mapping */
        public static string readPathList = string.Empty;
        public static string dropPath = string.Empty;

        public static string ViewerLocalIP = string.Empty;
        public static string ViewerPublicIP = string.Empty;
        public static string HostPublicIP = string.Empty;
        public static string ViewerHostDec = string.Empty; 
        public static string encodinghostdesc = string.Empty;
        public static string decodedhostdesc = string.Empty;
        public static List<string> JsonArray = new List<string>();
        //DataIV and Keys(to support new LAN protocol
        public static string LanDataIV = string.Empty;
        public static string LanDatayek = string.Empty;
        public static bool bUseOldWebsocket = false;
        public static bool bByPassCertificateValidation = false;
    }
}
